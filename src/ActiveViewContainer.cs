/*
 * Wraps a ViewContainer as a clickable, selectable tile whose four corner brackets show its state.
 * The mouse overrides set mouseOver and mouseDown, and each change calls updateBorder, which picks
 * the bracket brush by checking selected first, then press, then hover. A press followed by a
 * release on the same tile, without leaving it in between, sets selected, and the selected setter
 * raises onSelectionChanged. The borderSize setter sizes the brackets and grows the tile outward
 * so its content stays in place, which relies on the left and bottom alignment set in the
 * constructor.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace editor
{
    public class ActiveViewContainer : ViewContainer
    {
        private bool _enabled;
    
        private bool _selected;

        /// <summary>
        /// selectingColor and borderColor are read only by updateBorder, so a new value shows after
        /// the next state change rather than at once.
        /// </summary>
        public Color selectingColor;

        protected bool mouseOver;

        protected bool mouseDown;

        /// <summary>
        /// The four corner brackets: borderSize gives each a border on its two outer sides only,
        /// and OnRenderSizeChanged makes each one square.
        /// </summary>
        private Border selectingBorderTopLeft;

        private Border selectingBorderTopRight;

        private Border selectingBorderBottomLeft;

        private Border selectingBorderBottomRight;

        public Color borderColor;

        public delegate void OnSelectionChanged(ActiveViewContainer activeViewContainer, bool state);
        public event OnSelectionChanged onSelectionChanged;

        public bool enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Turning this off disables hit testing on the tile and on each child of the
                // inherited grid, so a disabled tile gets no mouse events and cannot be hovered,
                // pressed or selected.
                _enabled = value;
                foreach (UIElement child in grid.Children)
                    child.IsHitTestVisible = value;
                IsHitTestVisible = value;
            }
        }

        public bool selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Every assignment clears any pending press, redraws and raises
                // onSelectionChanged, even when the value does not change; the constructor's
                // assignment runs before any handler can be attached.
                _selected = value;
                mouseDown = false;
                updateBorder();

                if (onSelectionChanged != null)
                    onSelectionChanged(this, value);
            }
        }

        /// <summary>
        /// Write-only: true is ignored, because hover comes only from the mouse handlers, while
        /// false clears both hover and press so the tile drops to its idle look.
        /// </summary>
        public bool highlighted
        {
            set
            {
                if (value == false)
                {
                    mouseDown = false;
                    mouseOver = false;
                    updateBorder();
                }
            }
        }

        public double borderSize
        {
            get
            {
                return _borderSize;
            }
            set
            {
                _borderSize = value;
                // Each bracket draws only its two outer edges, so the top-left one gets left and
                // top thickness and forms an L.
                selectingBorderTopLeft.BorderThickness = new Thickness(value, value, 0.0, 0.0);
                selectingBorderTopRight.BorderThickness = new Thickness(0.0, value, value, 0.0);
                selectingBorderBottomLeft.BorderThickness = new Thickness(value, 0.0, 0.0, value);
                selectingBorderBottomRight.BorderThickness = new Thickness(0.0, 0.0, value, value);

                // Because the tile is aligned left and bottom, growing Width and Height extends it
                // right and up, and moving the left and bottom margins out by value makes it grow
                // evenly on all sides. Each assignment adds to the current margin and size, so
                // assigning 2 and then 3 widens the tile by 4 and then by 6.
                Margin = new Thickness(this.Margin.Left - value, this.Margin.Top,
                                        this.Margin.Right, this.Margin.Bottom - value);
                Width += 2 * value;
                Height += 2 * value;
            }
        }


        /// <summary>
        /// Tests whether segment A to C crosses segment B to D and, if it does, writes the crossing
        /// point into intersec. s and t are the positions along B-D and A-C scaled by det, and the
        /// sign tests check that both lie between 0 and det without dividing. For A(0,0), C(2,2),
        /// B(0,2) and D(2,0), det is -8 and s and t are both -4, so r is 0.5 and intersec is (1,1).
        /// </summary>
        static bool get_line_intersection(Point A, Point B, Point C, Point D, ref Point intersec)
        {
            // direction of segment AC
            double acX = C.X - A.X;
            double acY = C.Y - A.Y;
            // direction of segment BD
            double bdX = D.X - B.X;
            double bdY = D.Y - B.Y;

            double det = acX * bdY - bdX * acY;

            // Parallel or collinear segments have det 0 and are reported as not crossing.
            if (det == 0.0)
            {
                return false;
            }

            bool signDet = det > 0.0;

            double dX = A.X - B.X;
            double dY = A.Y - B.Y;

            double s = acX * dY - acY * dX;

            if ((s < 0.0) == signDet)
            {
                return false;
            }

            double t = bdX * dY - bdY * dX;

            if ((t < 0.0) == signDet)
            {
                return false;
            }

            if ((s > det) == signDet || (t > det) == signDet)
            {
                return false;
            }

            double r = t / det;
            intersec.X = A.X + r * acX;
            intersec.Y = A.Y + r * acY;

            return true;
        }

        private void updateBorder()
        {
            // Selected is checked first, so it overrides press and hover. A press shows
            // selectingColor opaque, hover shows borderColor opaque, and the idle state uses
            // borderColor fully transparent.
            if (selected == true)
            {
                selectingBorderTopLeft.BorderBrush = new SolidColorBrush(Color.FromArgb(0, selectingColor.R, selectingColor.G, selectingColor.B));
                selectingBorderTopRight.BorderBrush = new SolidColorBrush(Color.FromArgb(0, selectingColor.R, selectingColor.G, selectingColor.B));
                selectingBorderBottomLeft.BorderBrush = new SolidColorBrush(Color.FromArgb(0, selectingColor.R, selectingColor.G, selectingColor.B));
                selectingBorderBottomRight.BorderBrush = new SolidColorBrush(Color.FromArgb(0, selectingColor.R, selectingColor.G, selectingColor.B));
            }
            else if (mouseDown == true)
            {
                selectingBorderTopLeft.BorderBrush = new SolidColorBrush(Color.FromArgb(255, selectingColor.R, selectingColor.G, selectingColor.B));
                selectingBorderTopRight.BorderBrush = new SolidColorBrush(Color.FromArgb(255, selectingColor.R, selectingColor.G, selectingColor.B));
                selectingBorderBottomLeft.BorderBrush = new SolidColorBrush(Color.FromArgb(255, selectingColor.R, selectingColor.G, selectingColor.B));
                selectingBorderBottomRight.BorderBrush = new SolidColorBrush(Color.FromArgb(255, selectingColor.R, selectingColor.G, selectingColor.B));
            }
            else if (mouseOver == true)
            {
                selectingBorderTopLeft.BorderBrush = new SolidColorBrush(Color.FromArgb(255, borderColor.R, borderColor.G, borderColor.B));
                selectingBorderTopRight.BorderBrush = new SolidColorBrush(Color.FromArgb(255, borderColor.R, borderColor.G, borderColor.B));
                selectingBorderBottomLeft.BorderBrush = new SolidColorBrush(Color.FromArgb(255, borderColor.R, borderColor.G, borderColor.B));
                selectingBorderBottomRight.BorderBrush = new SolidColorBrush(Color.FromArgb(255, borderColor.R, borderColor.G, borderColor.B));
            }
            else
            {
                selectingBorderTopLeft.BorderBrush = new SolidColorBrush(Color.FromArgb(0, borderColor.R, borderColor.G, borderColor.B));
                selectingBorderTopRight.BorderBrush = new SolidColorBrush(Color.FromArgb(0, borderColor.R, borderColor.G, borderColor.B));
                selectingBorderBottomLeft.BorderBrush = new SolidColorBrush(Color.FromArgb(0, borderColor.R, borderColor.G, borderColor.B));
                selectingBorderBottomRight.BorderBrush = new SolidColorBrush(Color.FromArgb(0, borderColor.R, borderColor.G, borderColor.B));
            }

            InvalidateVisual();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            mouseOver = true;

            updateBorder();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Leaving the tile cancels a press, so dragging off it and releasing elsewhere does
            // not select it.
            mouseOver = false;
            mouseDown = false;

            updateBorder();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            mouseDown = true;

            updateBorder();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // Releases whatever mouse capture is held before deciding on selection.
            Mouse.Capture(null);

            // Only a press that started on this tile and was not cancelled by leaving it becomes a
            // selection; the selected setter also clears mouseDown and redraws.
            if (mouseDown == true)
            {
                mouseDown = false;
                selected = true;

                updateBorder();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Brackets are one sixth of the shorter side, so a 120 by 60 tile gets 10 by 10
            // corners.
            double cornerSize = sizeInfo.NewSize.Width < sizeInfo.NewSize.Height ? sizeInfo.NewSize.Width / 6 : sizeInfo.NewSize.Height / 6;

            selectingBorderTopLeft.Width = cornerSize;
            selectingBorderTopLeft.Height = cornerSize;

            selectingBorderTopRight.Width = cornerSize;
            selectingBorderTopRight.Height = cornerSize;

            selectingBorderBottomLeft.Width = cornerSize;
            selectingBorderBottomLeft.Height = cornerSize;

            selectingBorderBottomRight.Width = cornerSize;
            selectingBorderBottomRight.Height = cornerSize;
        }


        public ActiveViewContainer()
        {
            // The borderSize setter's margin math assumes this left and bottom alignment.
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Bottom;

            selectingBorderTopLeft = new Border();
            selectingBorderTopLeft.VerticalAlignment = VerticalAlignment.Top;
            selectingBorderTopLeft.HorizontalAlignment = HorizontalAlignment.Left;

            selectingBorderTopRight = new Border();
            selectingBorderTopRight.VerticalAlignment = VerticalAlignment.Top;
            selectingBorderTopRight.HorizontalAlignment = HorizontalAlignment.Right;

            selectingBorderBottomLeft = new Border();
            selectingBorderBottomLeft.VerticalAlignment = VerticalAlignment.Bottom;
            selectingBorderBottomLeft.HorizontalAlignment = HorizontalAlignment.Left;

            selectingBorderBottomRight = new Border();
            selectingBorderBottomRight.VerticalAlignment = VerticalAlignment.Bottom;
            selectingBorderBottomRight.HorizontalAlignment = HorizontalAlignment.Right;



            color = Colors.Transparent;

            // Assigning through the property rather than the field turns on hit testing for the
            // tile and for the inherited grid's children.
            enabled = true;

            selected = false;

            updateBorder();
        }
    }
}
