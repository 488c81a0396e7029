/*
 * Draws a horizontal slider on a track inset by margin, with a value grip and label, and in
 * two-grip mode a lower grip and label as well. Values live in the min and max dependency
 * properties and are bounded by limitMin and limitMax. Any change to these values, a size change
 * or Loaded runs update, which turns the values into pixel positions for the grips, labels and
 * three track segments. Dragging a grip sets min or max from the pixel offset, and typing a whole
 * number in a label sets the value on Return or focus loss. Both paths raise the bubbling
 * onSliderValueChanged event once the edit ends.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using Shapes = System.Windows.Shapes;
using System.Text.RegularExpressions;


namespace editor
{
    public class Slider : UserControl
    {

        /// <summary>
        /// Registered as bubbling, so a parent element can listen for value changes from any slider
        /// inside it.
        /// </summary>
        public static readonly RoutedEvent _onSliderValueChanged = EventManager.RegisterRoutedEvent(
            "onSliderValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserControl));
        public event RoutedEventHandler onSliderValueChanged
        {
            add { AddHandler(_onSliderValueChanged, value); }
            remove { RemoveHandler(_onSliderValueChanged, value); }
        }

        /// <summary>
        /// No default is given, so min and max start at 0.0 and the limits at 0. The change
        /// callback runs update and the setter calls it again, so a set from code lays out twice
        /// when the value changes.
        /// </summary>
        public static readonly DependencyProperty _min =
            DependencyProperty.Register("min", typeof(double), typeof(UserControl), new PropertyMetadata(new PropertyChangedCallback(onUpdate)));

        public double min
        {
            get { return (double)GetValue(_min); }
            set { SetValue(_min, value); update(); }
        }

        public static readonly DependencyProperty _max =
            DependencyProperty.Register("max", typeof(double), typeof(UserControl), new PropertyMetadata(new PropertyChangedCallback(onUpdate)));

        public double max
        {
            get { return (double)GetValue(_max); }
            set { SetValue(_max, value); update(); }
        }

        public static readonly DependencyProperty _limitMin =
            DependencyProperty.Register("limitMin", typeof(int), typeof(UserControl), new PropertyMetadata(new PropertyChangedCallback(onUpdate)));

        public int limitMin
        {
            get { return (int)GetValue(_limitMin); }
            set { SetValue(_limitMin, value); update(); }
        }

        public static readonly DependencyProperty _limitMax =
            DependencyProperty.Register("limitMax", typeof(int), typeof(UserControl), new PropertyMetadata(new PropertyChangedCallback(onUpdate)));

        public int limitMax
        {
            get { return (int)GetValue(_limitMax); }
            set { SetValue(_limitMax, value); update(); }
        }






        static void onUpdate(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            (dependencyObject as Slider).update();
        }

        private void update()
        {
            bool negativeInfinity = false;
            bool positiveInfinity = false;

            // Returns at once while ActualWidth is 0, before the first layout; the Loaded handler
            // and OnRenderSizeChanged run update again once a width exists.
            if (ActualWidth == 0)
                return;

            // Displayed values are clamped into the limits. A min below limitMin or a max above
            // limitMax is drawn at the track end with a "-" label instead of a number.
            double actualMin = min;
            double actualMax = max;
            if (actualMin < limitMin)
            {
                actualMin = limitMin;
                negativeInfinity = true;
            }
            if (actualMin > limitMax)
                actualMin = limitMax;
            if (actualMax < limitMin)
                actualMax = limitMin;
            if (actualMax > limitMax)
            {
                actualMax = limitMax;
                positiveInfinity = true;
            }

            // spaceMin is the pixel distance from the track's left end to min, and spaceMax is the
            // distance from max to the right end. With ActualWidth 260, margin 30, limits 0 to
            // 100, min 25 and max 75, the track is 200 wide and both distances are 50. The divisor
            // is limitMax - limitMin, so the two limits must differ.
            double spaceMin = (actualMin - limitMin) * (ActualWidth - 2 * margin) / (limitMax - limitMin);
            double spaceMax = (limitMax - actualMax) * (ActualWidth - 2 * margin) / (limitMax - limitMin);

            // Placing gripMin at margin + spaceMin minus its width puts its right edge on the min
            // position, at 72 in the example. In two-grip mode gripMax's left edge sits on the max
            // position, at 180, so the grips meet back to back; with one grip it is centred on
            // that position, at 176.
            gripMin.Margin = new Thickness(margin + spaceMin - buttonSize.Width, 0, 0, 0);
            if (doubleSlider == true)
                gripMax.Margin = new Thickness(ActualWidth - margin - spaceMax, 0, 0, 0);
            else
                gripMax.Margin = new Thickness(ActualWidth - margin - spaceMax - buttonSize.Width / 2, 0, 0, 0);

            if (negativeInfinity == false)
                labelMin.Text = ((int)actualMin).ToString();
            else
                labelMin.Text = "-";
                
            if (positiveInfinity == false)
                labelMax.Text = ((int)actualMax).ToString();
            else
                labelMax.Text = "-";

            // Labels sit above the grips. The min label's right edge lines up with its grip, and
            // so does the max label's left edge in two-grip mode, while a single grip has its
            // label centred over it.
            labelMin.Margin = new Thickness(margin + spaceMin - labelMin.ActualWidth + 2, -buttonSize.Height - 24, 0, 0);
            if (doubleSlider == true)
                labelMax.Margin = new Thickness(ActualWidth - margin - spaceMax - 2, -buttonSize.Height - 24, 0, 0);
            else
                labelMax.Margin = new Thickness(ActualWidth - margin - spaceMax - labelMax.ActualWidth / 2, -buttonSize.Height - 24, 0, 0);

            if (doubleSlider == true)
            {
                // In two-grip mode the active segment is widened by one grip width and shifted
                // left by half of it, so it spans the grips instead of ending at their edges.
                areaMin.Margin = new Thickness(margin - buttonSize.Width / 2, 0, 0, 0);
                areaMin.Width = spaceMin;

                areaActive.Margin = new Thickness(margin + spaceMin - buttonSize.Width / 2, 0, 0, 0);
                areaActive.Width = ActualWidth - 2 * margin - spaceMin - spaceMax +
                buttonSize.Width;

                areaMax.Margin = new Thickness(ActualWidth - margin - spaceMax + buttonSize.Width / 2, 0, 0, 0);
                areaMax.Width = spaceMax;
            }
            else
            {
                // With one grip, the three segments split the track exactly at the value
                // positions.
                areaMin.Margin = new Thickness(margin, 0, 0, 0);
                areaMin.Width = spaceMin;

                areaActive.Margin = new Thickness(margin + spaceMin, 0, 0, 0);
                areaActive.Width = ActualWidth - 2 * margin - spaceMin - spaceMax;

                areaMax.Margin = new Thickness(ActualWidth - margin - spaceMax, 0, 0, 0);
                areaMax.Width = spaceMax;
            }
        }

        //--------------------------------------------------------------------
        // UI
        //--------------------------------------------------------------------

        private Grid grid;

        private Shapes.Rectangle areaMin;
        private Shapes.Rectangle areaActive;
        private Shapes.Rectangle areaMax;

        protected Shapes.Rectangle gripMin;
        private Shapes.Rectangle gripMax;

        protected TextBox labelMin;
        private TextBox labelMax;

        /// <summary>
        /// False for a one-grip slider; the derived DoubleSlider sets it to true and shows the min
        /// grip and label.
        /// </summary>
        protected bool doubleSlider;

        /// <summary>
        /// Horizontal inset of the track at each end, in pixels; drag distance is also converted to
        /// a value over the width left between the two insets.
        /// </summary>
        private double margin = 30;
        private double height = 6;
        private double borderSize;
        private double radius = 3;
        private Color backgroundColor;
        private Color activeColor;
        private Color buttonColor;
        private Color buttonBorderColor;

        /// <summary>
        /// Width and height of each grip; update uses the width to offset grip and segment
        /// positions.
        /// </summary>
        private Size buttonSize = new Size(8, 16);
        private double markSize = 2;

        private double textSize = 14;

        //--------------------------------------------------------------------
        // Mouse
        //--------------------------------------------------------------------

        private bool movingMin;
        private bool movingMax;

        /// <summary>
        /// Mouse position and value when a drag began. Moves are measured from these, so the value
        /// follows the total drag distance instead of adding up per event.
        /// </summary>
        private Point originMin;
        private Point originMax;
        private double originMinValue;
        private double originMaxValue;

        private void onMouseDown(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(this);

            if (doubleSlider == true)
            {
                if (gripMin.IsMouseOver)
                {
                    // Capturing the grid keeps move and up events arriving while the pointer is
                    // outside the slider.
                    Mouse.Capture(grid);

                    // -10000 is the value Utils writes as "-inf". Grabbing the grip while min
                    // holds it first resets both values to the limits, so the drag starts from a
                    // finite number.
                    if (min == -10000)
                    {
                        min = limitMin;
                        max = limitMax;
                    }

                    originMin = point;
                    originMinValue = min;
                    movingMin = true;
                }
            }

            // Checked in both modes, since the max grip is the only grip of a one-grip slider.
            if (gripMax.IsMouseOver)
            {
                // Likewise, a max of 10000, which Utils writes as "inf", resets both values before
                // the drag starts.
                if (max == 10000)
                {
                    min = limitMin;
                    max = limitMax;
                }

                Mouse.Capture(grid);

                originMax = point;
                originMaxValue = max;

                movingMax = true;
            }
        }

        private void onMouseUp(object sender, MouseEventArgs e)
        {
            // The change event is raised once, on release, and only if a grip was being dragged,
            // not for each move.
            if (movingMin == true || movingMax == true)
            {
                Mouse.Capture(null);
                RaiseEvent(new RoutedEventArgs(_onSliderValueChanged));
            }
            movingMin = false;
            movingMax = false;
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (IsEnabled == false)
                return;

            Point point = e.GetPosition(this);

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.OverrideCursor = null;

                if (IsEnabled == false)
                    return;

                if (doubleSlider == true && movingMin == true)
                {
                    // The pixel delta is scaled by value range over track width: with a 200 pixel
                    // track and limits 0 to 100, 10 pixels move the value by 5. min is then held
                    // between limitMin and max.
                    double width = (point.X - originMin.X);
                    double newMin = originMinValue + width * (limitMax - limitMin) / (ActualWidth - 2 * margin);
                    if (newMin > max)
                        newMin = max;
                    if (newMin < limitMin)
                        newMin = limitMin;

                    min = newMin;
                }
                if (movingMax == true)
                {
                    double width = (point.X - originMax.X);
                    double newMax = originMaxValue + width * (limitMax - limitMin) / (ActualWidth - 2 * margin);
                    // max is held between min and limitMax, so the two grips cannot cross.
                    if (newMax < min)
                        newMax = min;
                    if (newMax > limitMax)
                        newMax = limitMax;

                    max = newMax;
                    return;
                }
            }
            else
            {
                // With no button pressed, the pointer shows a hand over either grip.
                // OverrideCursor applies to the whole application, so it is cleared everywhere
                // else.
                if (IsEnabled == true)
                {
                    if (gripMin.IsMouseOver || gripMax.IsMouseOver)
                    {
                        Mouse.OverrideCursor = Cursors.Hand;
                        return;
                    }
                }

                Mouse.OverrideCursor = null;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            update();
        }

        public Slider()
        {
            grid = new Grid();
            grid.MouseDown += new MouseButtonEventHandler(onMouseDown);
            grid.MouseUp += new MouseButtonEventHandler(onMouseUp);
            grid.MouseMove += new MouseEventHandler(onMouseMove);

            // A transparent background, unlike no background, makes the empty parts of the grid
            // hit-testable, so the mouse handlers fire over the whole control.
            grid.Background = Brushes.Transparent;

            Content = grid;

            Loaded += (object c, RoutedEventArgs e) =>
            {
                update();
            };


            backgroundColor = Color.FromArgb(255, 200, 200, 200);
            activeColor = Color.FromArgb(255, 255, 255, 255);
            buttonColor = Color.FromArgb(255, 134, 134, 134);
            buttonBorderColor = Color.FromArgb(255, 116, 116, 116);

            // Children are added in drawing order: the three track segments first, then the grips
            // on top of them, then the labels.
            areaMin = new Shapes.Rectangle();
            areaMin.HorizontalAlignment = HorizontalAlignment.Left;
            areaMin.VerticalAlignment = VerticalAlignment.Center;
            areaMin.Margin = new Thickness(0);
            areaMin.Width = 0;
            areaMin.Height = height;
            areaMin.RadiusX = radius;
            areaMin.RadiusY = radius;
            areaMin.Stroke = null;
            areaMin.Fill = new SolidColorBrush(backgroundColor);

            grid.Children.Add(areaMin);

            areaActive = new Shapes.Rectangle();
            areaActive.HorizontalAlignment = HorizontalAlignment.Left;
            areaActive.VerticalAlignment = VerticalAlignment.Center;
            areaActive.Margin = new Thickness(0);
            areaActive.Width = 0;
            areaActive.Height = height;
            areaActive.RadiusX = radius;
            areaActive.RadiusY = radius;
            areaActive.Stroke = null;
            areaActive.Fill = new SolidColorBrush(activeColor);

            grid.Children.Add(areaActive);

            areaMax = new Shapes.Rectangle();
            areaMax.HorizontalAlignment = HorizontalAlignment.Left;
            areaMax.VerticalAlignment = VerticalAlignment.Center;
            areaMax.Margin = new Thickness(0);
            areaMax.Width = 0;
            areaMax.Height = height;
            areaMax.RadiusX = radius;
            areaMax.RadiusY = radius;
            areaMax.Stroke = null;
            areaMax.Fill = new SolidColorBrush(backgroundColor);

            grid.Children.Add(areaMax);

            gripMin = new Shapes.Rectangle();
            gripMin.HorizontalAlignment = HorizontalAlignment.Left;
            gripMin.VerticalAlignment = VerticalAlignment.Center;
            gripMin.Height = buttonSize.Height;
            gripMin.Width = buttonSize.Width;
            gripMin.Stroke = new SolidColorBrush(buttonBorderColor);
            gripMin.Fill = new SolidColorBrush(buttonColor);

            grid.Children.Add(gripMin);

            gripMax = new Shapes.Rectangle();
            gripMax.HorizontalAlignment = HorizontalAlignment.Left;
            gripMax.VerticalAlignment = VerticalAlignment.Center;
            gripMax.Height = buttonSize.Height;
            gripMax.Width = buttonSize.Width;
            gripMax.Height = buttonSize.Height;
            gripMax.Width = buttonSize.Width;
            gripMax.Stroke = new SolidColorBrush(buttonBorderColor);
            gripMax.Fill = new SolidColorBrush(buttonColor);

            grid.Children.Add(gripMax);

            // Labels are editable text boxes; their input is filtered to digits and committed by
            // onEndEditing.
            labelMin = new TextBox();
            labelMin.HorizontalAlignment = HorizontalAlignment.Left;
            labelMin.VerticalAlignment = VerticalAlignment.Center;
            labelMin.Background = Brushes.Transparent;
            labelMin.BorderThickness = new Thickness(0);
            labelMin.FontSize = textSize;
            labelMin.Text = min.ToString();
            labelMin.PreviewTextInput += textBoxNumberValidation;
            labelMin.LostFocus += textBoxLostFocus;
            labelMin.KeyDown += textBoxKeyDown;

            grid.Children.Add(labelMin);

            labelMax = new TextBox();
            labelMax.HorizontalAlignment = HorizontalAlignment.Left;
            labelMax.VerticalAlignment = VerticalAlignment.Center;
            labelMax.Background = Brushes.Transparent;
            labelMax.BorderThickness = new Thickness(0);
            labelMax.FontSize = textSize;
            labelMax.Text = max.ToString();
            labelMax.PreviewTextInput += textBoxNumberValidation;
            labelMax.LostFocus += textBoxLostFocus;
            labelMax.KeyDown += textBoxKeyDown;

            grid.Children.Add(labelMax);

            Style textBoxStyle = (Style)Application.Current.Resources["TextBoxStyle"];
            labelMin.Style = textBoxStyle;
            labelMax.Style = textBoxStyle;

            // The default is a one-grip slider that shows only the max grip and label.
            doubleSlider = false;
            gripMin.Visibility = Visibility.Hidden;
            labelMin.Visibility = Visibility.Hidden;
        }

        private void textBoxNumberValidation(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Rejects a typed piece of text if it holds any non-digit, so a minus sign or decimal
            // point cannot be typed.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void textBoxLostFocus(object sender, RoutedEventArgs e)
        {
            onEndEditing(sender);
        }

        private void textBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                onEndEditing(sender);
        }

        /// <summary>
        /// Text that does not parse as an int leaves the value unchanged and raises no event.
        /// Otherwise max is clamped to the range min through limitMax, and min to limitMin through
        /// max. With min 20 and limitMax 100, typing 150 for max gives 100 and typing 5 gives 20.
        /// </summary>
        private void onEndEditing(object sender)
        {
            if (sender == labelMax)
            {
                int hold;
                if (!int.TryParse(labelMax.Text, out hold))
                    return;
                if (hold < min)
                    hold = (int)min;
                if (hold > limitMax)
                    hold = limitMax;

                max = hold;
            }
            else if (sender == labelMin)
            {
                int hold;
                if (!int.TryParse(labelMin.Text, out hold))
                    return;
                if (hold > max)
                    hold = (int)max;
                if (hold < limitMin)
                    hold = limitMin;

                min = hold;
            }

            // Raised after any parsed entry, even when clamping leaves the value as it was.
            RaiseEvent(new RoutedEventArgs(_onSliderValueChanged));
        }
    }
}
