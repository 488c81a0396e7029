/*
 * Turns the one-grip Slider into a two-grip range slider by enabling the lower grip and label.
 */
using System.Windows;

namespace editor
{
    public class DoubleSlider : Slider
    {
        public DoubleSlider() : base()
        {
            doubleSlider = true;
            gripMin.Visibility = Visibility.Visible;
            labelMin.Visibility = Visibility.Visible;
        }
    }
}
