/*
 * Places a WPF user control over a set of points. updateGeometry sets its left and bottom margins
 * and its size from the points' bounding box, and the borderSize setter widens it on every side.
 * The constructor sets the alignment those margins rely on and puts a transparent grid in as
 * content.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace editor
{
    public class ViewContainer : UserControl
    {
        /// <summary>
        /// Points the bounds are computed from; the constructor starts it as an empty list.
        /// </summary>
        private List<GeometryPoint> _geometry;

        protected Grid grid;

        private Color _color;

        protected Color _borderColor;

        private double _radius;

        protected double _borderSize;

        public List<GeometryPoint> geometry
        {
            get
            {
                return _geometry;
            }
            set
            {
                _geometry = value;
            }
        }

        public Color color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        public Color borderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
            }
        }

        public double radius
        {
            get{ return _radius; }
            set{ _radius = value; }
        }

        public double borderSize
        {
            get{ return _borderSize; }
            set
            {
                // Each assignment widens the current margin and size rather than replacing an
                // earlier border: a 10 by 10 control at left 5, bottom 0, given 2, ends at left 3,
                // bottom -2, size 14 by 14.
                _borderSize = value;

                this.Margin = new Thickness(this.Margin.Left - value, this.Margin.Top, this.Margin.Right, this.Margin.Bottom - value); //move left and up to "border" the element
                this.Width += 2 * value;
                this.Height += 2 * value;
            }
        }

        //updates container position and size based on geometry points
        public void updateGeometry()
        {
            // With no points there is no box to compute, so only the border growth is applied to
            // the existing margin and size.
            if(geometry.Count == 0)
            {
                this.Margin = new Thickness(this.Margin.Left - borderSize, this.Margin.Top, this.Margin.Right, this.Margin.Bottom - borderSize); //move left and up to "border" the element
                this.Width += 2 * borderSize;
                this.Height += 2 * borderSize;

                return;
            }

            double minX = geometry.First().x;
            double minY = geometry.First().y;
            double width = 0;
            double height = 0;

            // Starting from the first point, width and height track the extent past minX and minY,
            // growing by the shift when a point lies below the minimum. For x values 5, 2, 9:
            // after 2, width is 3 and minX is 2; 9 gives 9 - 2 = 7.
            for (int i = 1; i < geometry.Count; i++)
            {
                GeometryPoint point = geometry[i];

                if(point.x < minX)
                {
                    width += minX - point.x;
                    minX = point.x;
                }
                else if(point.x - minX > width)
                {
                    width = point.x - minX;
                }

                if(point.y < minY)
                {
                    height += minY - point.y;
                    minY = point.y;
                }
                else if(point.y - minY > height)
                {
                    height = point.y - minY;
                }
            }

            // A fresh Thickness zeroes the top and right margins; only left and bottom carry the
            // position.
            Thickness margin = new Thickness(0);
            margin.Left = minX;
            margin.Bottom = minY;
            this.Margin = margin;
            this.Width = width;
            this.Height = height;
        }

        public ViewContainer()
        {
            geometry = new List<GeometryPoint>();

            this.HorizontalAlignment = HorizontalAlignment.Left;
            // Left and bottom alignment make Margin.Left and Margin.Bottom the offset from the
            // parent's lower-left corner, which updateGeometry relies on.
            this.VerticalAlignment = VerticalAlignment.Bottom;

            grid = new Grid();
            grid.Background = Brushes.Transparent;
            this.Content = grid;
        }
    }
}
