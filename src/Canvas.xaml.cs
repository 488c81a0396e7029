/*
 * Shows one module's view under its info panel and scales the view so the module's slots stay
 * square and fit the control. Setting module swaps in the new view and panel. Every resize
 * recomputes the sizes from the new control size, keeping 70 pixels at the top for the panel.
 */
using MidiController;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace editor
{
    public partial class Canvas : UserControl
    {
        private string draggingModuleDescription;
        private ModuleView moduleView;
        private Module _module;
        public Module module
        {
            get
            {
                return _module;
            }
            set
            {
                // The previous view is detached before another is shown. Assigning null leaves the
                // canvas empty with the info panel collapsed.
                if (moduleView != null)
                {
                    grid.Children.Remove(moduleView);
                    moduleInfoView.Visibility = Visibility.Collapsed;
                }

                _module = value;
                if (_module != null)
                {
                    moduleInfoView.module = _module;
                    moduleInfoView.Visibility = Visibility.Visible;

                    moduleView = module.moduleView;

                    moduleView.Margin = new Thickness(0, 70, 0, 0);
                    moduleView.VerticalAlignment = VerticalAlignment.Center;
                    moduleView.HorizontalAlignment = HorizontalAlignment.Center;

                    // Sizing uses the grid's current actual size and is done before the view is
                    // added.
                    updateSize(new Size(grid.ActualWidth, grid.ActualHeight));

                    grid.Children.Add(moduleView);
                }
            }
        }

        private void updateSize(Size size)
        {
            if (module == null)
                return;

            // update sizes
            double pixelSize;
            Size moduleAreaSize;

            if (size.Height > 70)
                moduleAreaSize = new Size(size.Width, size.Height - 70);
            else
                moduleAreaSize = new Size(0, 0);

            // pixelSize is the side of one slot. Example with 4 slots: a 1000x300 area is not
            // wider than 4 x 300, so each slot is 250 and the view is 1000x250. A 1600x300 area is
            // wider, so the height wins and each slot is 300.
            if (moduleAreaSize.Width > (moduleAreaSize.Height * module.slotNbr))
                pixelSize = moduleAreaSize.Height;
            else
                pixelSize = moduleAreaSize.Width / module.slotNbr;

            // Slots never grow past 300 pixels, so a large window leaves space around the centered
            // view.
            if (pixelSize > 300)
                pixelSize = 300;

            moduleView.Width = pixelSize * module.slotNbr;
            moduleView.Height = pixelSize;
            moduleView.InvalidateVisual();

            moduleInfoView.Width = moduleView.Width;

            // Both widths are equal here, so the left margin is 0 and the bottom margin lifts the
            // panel by the view's height.
            moduleInfoView.Margin = new Thickness(moduleInfoView.Width - moduleView.Width, 0, 0, moduleView.Height);
        }

        private void onResize(object sender, SizeChangedEventArgs e)
        {
            updateSize(e.NewSize);
        }


        public Canvas()
        {
            InitializeComponent();
        }
    }
}
