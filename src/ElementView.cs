/*
 * Draws one element on the editor surface and reports selection changes. A mouse-up on the grid
 * and the base class's selection-change notice both raise onElementSelected or onElementUnselected
 * for this view. OnRender picks the shape by type_petal: 0 draws a rounded rectangle, 1 to 5 a
 * corner leaf, and 6 to 9 a side arc with strokes and a drop, built from the first four geometry
 * points. In every shape the selected state outranks mouse-down, which outranks mouse-over, when
 * the highlight is chosen.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace editor
{
    public class ElementView : ActiveViewContainer
    {
        public delegate void ElementSelection(ElementView elementView);

        /// <summary>
        /// Subscribers receive this view; either event can be raised even when the selection has
        /// not changed.
        /// </summary>
        public event ElementSelection onElementSelected;
        public event ElementSelection onElementUnselected;

		public Element element;
		public System.Windows.Rect dimensionMM;
		public double radiusMM;
		public bool isColorizable;
		public bool invisible;
		public int type_petal;

		/// <summary>
		/// Reports the current selected flag on every mouse-up, so a click that leaves the
		/// selection unchanged still raises an event.
		/// </summary>
		void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (selected)
            {
                if (onElementSelected != null)
                    onElementSelected(this);
            }
            else
            {
                if (onElementUnselected != null)
                    onElementUnselected(this);
            }
        }

        /// <summary>
        /// Uses the state carried by the notice rather than reading selected.
        /// </summary>
        void onClick(ActiveViewContainer sender, bool state)
        {
            if (state)
            {
                if (onElementSelected != null)
                    onElementSelected(this);
            }
            else
            {
                if (onElementUnselected != null)
                    onElementUnselected(this);
            }
        }

        public ElementView()
        {
            grid.MouseUp += onMouseUp;
            onSelectionChanged += onClick;
        }

		/// <summary>
		/// Returns A plus percentage times the vector from A to B: 0.5 is the midpoint, and values
		/// above 1 go past B. Example: A (0,0), B (10,0) and 1.3 give (13,0). When A equals B the
		/// distance is 0 and the coordinates come out as NaN.
		/// </summary>
		public System.Windows.Point newPointOnSameLine(Point pointA, Point pointB, double percentage)
		{
			double ab_distance = Math.Sqrt(Math.Pow(pointB.X - pointA.X, 2) + Math.Pow(pointB.Y - pointA.Y, 2));
			double newPointDistance = ab_distance * percentage;
			return new Point(pointA.X + (newPointDistance * (pointB.X - pointA.X)) / ab_distance,
							pointA.Y + (newPointDistance * (pointB.Y - pointA.Y)) / ab_distance);
		}

		/// <summary>
		/// The fill is inset by twice borderSize on every side. A selection outline is drawn
		/// halfway into that inset, around the fill, while mouse-down and mouse-over outlines sit
		/// on the fill's edge. Example: borderSize 2 and Width 100 put the fill at 4 with width 92,
		/// and the selection ring at 2 with width 96.
		/// </summary>
		protected void drawClassicShapes(DrawingContext dc)
        {
            double t_borderWidth = borderSize + borderSize;

            System.Windows.Rect rect = new System.Windows.Rect(t_borderWidth,
                                        t_borderWidth,
                                        this.Width - (t_borderWidth * 2),
                                        this.Height - (t_borderWidth * 2));

            dc.DrawRoundedRectangle(new SolidColorBrush(color), null, rect, radius, radius);
            if (selected)
            {
                System.Windows.Rect rect2 = new System.Windows.Rect(t_borderWidth / 2,
                                                     t_borderWidth / 2,
                                                     this.Width - t_borderWidth,
                                                     this.Height - t_borderWidth);

                dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(selectingColor), 4), rect2, radius, radius);
            }
            else if (mouseDown)
            {
                dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(selectingColor), 4), rect, radius, radius);
            }
            else if (mouseOver)
            {
                dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(borderColor), 4), rect, radius, radius);
            }
        }

		protected void drawPies(DrawingContext dc)
        {
            // Stroke width scales with the view: a Width of 90 gives 5.
            double t_borderWidth = this.Width / 18;

            // geometry must hold at least four points here, or indexing throws.
            System.Windows.Point point0 = geometry[0].point;
            System.Windows.Point point1 = geometry[1].point;
            System.Windows.Point point2 = geometry[2].point;
            System.Windows.Point point3 = geometry[3].point;

            // Moves each point into view coordinates: x loses Margin.Left and y is mirrored as
            // Margin.Bottom + Height - y, so larger y values are drawn higher. Example: Left 100,
            // Bottom 50 and Height 40 turn (120,60) into (20,30).
            point0.X = point0.X - this.Margin.Left;
            point0.Y = this.Margin.Bottom - point0.Y + this.Height;

            point1.X = point1.X - this.Margin.Left;
            point1.Y = this.Margin.Bottom - point1.Y + this.Height;

            point2.X = point2.X - this.Margin.Left;
            point2.Y = this.Margin.Bottom - point2.Y + this.Height;

            point3.X = point3.X - this.Margin.Left;
            point3.Y = this.Margin.Bottom - point3.Y + this.Height;

            // Values 1 to 5 take the corner branch and 6 to 9 the side branch; any other non-zero
            // value draws nothing.
            int PieCorner = 1;
            int PieCornerExposed = 5;
            int PieSide = 6;
            int PieSideExposed = 9;
            
            if (type_petal >= PieCorner && type_petal <= PieCornerExposed)
            {
                StreamGeometry t_geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = t_geometry.Open())
                {
                    // Closed leaf: it starts 0.7 along edge 0-3, bends through corner 0 to 0.7
                    // along edge 0-1, then returns with control points 1.3 along each edge, so the
                    // outer side bulges past points 1 and 3.
                    Point point3half1 = newPointOnSameLine(point0, point3, 0.7);
                    Point point3half2 = newPointOnSameLine(point0, point3, 1.3);

                    Point point1half1 = newPointOnSameLine(point0, point1, 0.7);
                    Point point1half2 = newPointOnSameLine(point0, point1, 1.3);

                    ctx.BeginFigure(point3half1, true, true);
                    ctx.BezierTo(point0, point0, point1half1, true, true);
                    ctx.BezierTo(point1half2, point3half2, point3half1, true, true);
                }
                t_geometry.Freeze();
                dc.DrawGeometry(new SolidColorBrush(color), null, t_geometry);

                if (selected)
                {
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(selectingColor), 4), t_geometry);
                }
                else if (mouseDown)
                {
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(selectingColor), 4), t_geometry);
                }
                else if (mouseOver)
                {
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(borderColor), 4), t_geometry);
                }
            }

            if (type_petal >= PieSide && type_petal <= PieSideExposed)
            {
                StreamGeometry t_arc = new StreamGeometry();
                using (StreamGeometryContext ctx = t_arc.Open())
                {
                    // Open arc from point 1 to point 3 whose control points lie 0.55 of the way
                    // toward point 2 from each end.
                    Point middlePointOutcurve = newPointOnSameLine(point1, point2, 0.55);
                    Point middlePointIncurve = newPointOnSameLine(point3, point2, 0.55);

                    ctx.BeginFigure(point1, true, false);
                    ctx.BezierTo(middlePointOutcurve, middlePointIncurve, point3, true, true);
                }

                // With 0.4, each short stroke covers the middle fifth of its edge, from 0.4 to 0.6
                // of the way along; on an edge 50 long that is 20 to 30.
                double gapSpace = 0.4;
                Point point03 = newPointOnSameLine(point0, point3, gapSpace);
                Point point30 = newPointOnSameLine(point0, point3, 1 - gapSpace);
                Point point01 = newPointOnSameLine(point0, point1, gapSpace);
                Point point10 = newPointOnSameLine(point0, point1, 1 - gapSpace);

                StreamGeometry t_aug1 = new StreamGeometry();
                using (StreamGeometryContext ctx = t_aug1.Open())
                {
                    ctx.BeginFigure(point03, true, false);
                    ctx.LineTo(point30, true, false);
                }

                StreamGeometry t_aug2 = new StreamGeometry();
                using (StreamGeometryContext ctx = t_aug2.Open())
                {
                    ctx.BeginFigure(point01, true, false);
                    ctx.LineTo(point10, true, false);
                }

                // Drop shape running from 0.1 along 1-3 to 0.1 along 3-1, with control points
                // halfway toward the point 0.1 along 2-0, then a line to 0.1 along 0-2. It is
                // marked filled, so the open figure is closed for filling, and it is drawn only
                // when highlighted.
                StreamGeometry t_goutte = new StreamGeometry();
                using (StreamGeometryContext ctx = t_goutte.Open())
                {
                    Point point3half = newPointOnSameLine(point0, point2, 0.1);
                    Point point1half = newPointOnSameLine(point1, point3, 0.1);
                    Point point2half = newPointOnSameLine(point2, point0, 0.1);
                    Point point4half = newPointOnSameLine(point3, point1, 0.1);

                    Point point21half = newPointOnSameLine(point1half, point2half, 0.5);
                    Point point34half = newPointOnSameLine(point4half, point2half, 0.5);

                    ctx.BeginFigure(point1half, true, false);
                    ctx.BezierTo(point21half, point34half, point4half, true, true);
                    ctx.LineTo(point3half, true, false);
                }

                // The plain strokes are drawn first; a highlight then repaints the same geometries
                // on top with the same width in its own colour.
                dc.DrawGeometry(null, new Pen(new SolidColorBrush(color), t_borderWidth), t_arc);
                dc.DrawGeometry(null, new Pen(new SolidColorBrush(color), t_borderWidth), t_aug1);
                dc.DrawGeometry(null, new Pen(new SolidColorBrush(color), t_borderWidth), t_aug2);

                if (selected)
                {
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(selectingColor), t_borderWidth), t_arc);
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(selectingColor), t_borderWidth), t_aug1);
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(selectingColor), t_borderWidth), t_aug2);
                    dc.DrawGeometry(new SolidColorBrush(selectingColor), null, t_goutte);
                }
                else if (mouseDown)
                {
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(selectingColor), t_borderWidth), t_arc);
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(selectingColor), t_borderWidth), t_aug1);
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(selectingColor), t_borderWidth), t_aug2);
                    dc.DrawGeometry(new SolidColorBrush(selectingColor), null, t_goutte);
                }
                else if (mouseOver)
                {
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(borderColor), t_borderWidth), t_arc);
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(borderColor), t_borderWidth), t_aug1);
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(borderColor), t_borderWidth), t_aug2);
                    dc.DrawGeometry(new SolidColorBrush(borderColor), null, t_goutte);
                }
                
            }
        }

		/// <summary>
		/// A view with zero width or height draws nothing.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
        {
            double width = this.Width;
            double height = this.Height;

            if (width == 0 || height == 0)
                return;

            if (type_petal == 0)
            {
                drawClassicShapes(dc);
            }
            else
            {
                drawPies(dc);
            }
        }

    }
}
