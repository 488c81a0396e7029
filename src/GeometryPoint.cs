/*
 * Holds a mutable x and y pair that converts to and from a WPF Point; each read of point builds a
 * new Point, so changing that Point does not write back.
 */
using System.Windows.Controls;
using System.Windows;

namespace editor
{
    public class GeometryPoint
    {
        public double x;
        public double y;

        public Point point
        {
            get
            {
                return new Point(x, y);
            }
            set
            {
                x = value.X;
                y = value.Y;
            }
        }

        public GeometryPoint(Point point)
        {
            x = point.X;
            y = point.Y;
        }
    }
}
