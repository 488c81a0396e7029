using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace editor
{
    /// <summary>
    /// Draws one module: one ElementView per element, placed from the element's millimetres on the
    /// module's size (90 mm per slot) and scaled to the size the view is given. A click selects one
    /// element and reports it to the module.
    /// </summary>
    public class ModuleView : ViewContainer
    {
        private Module _module;

        private List<ElementView> elementViews;

        private List<Element> selectedElements;

        public Module module
        {
            get
            {
                return _module;
            }
            set
            {
                _module = value;
            }
        }

        /// <summary>
        /// Called in drawing order, so later elements lie above earlier ones. Disabled elements are
        /// drawn but take no clicks; invisible ones take clicks but are not painted.
        /// </summary>
        public void addElement(Element element)
        {
            ElementView elementView = new ElementView();
            elementView.element = element;
            elementView.dimensionMM = element.dimensionMM;
            elementView.radiusMM = element.radiusMM;
            elementView.isColorizable = element.isColorizable;
            elementView.invisible = element.invisible;
            elementView.type_petal = element.type_petal;
            elementView.enabled = !element.disabled;
            elementView.selectingColor = Colors.Black;
            elementView.borderColor = Colors.Gray;
            elementView.onElementSelected += onElementSelected;
            elementView.onElementUnselected += onElementUnselected;
            elementViews.Add(elementView);
            grid.Children.Add(elementView);
        }

        /// <summary>
        /// Selects the first element of the module that takes clicks, so a proxy such as ALL_PADS
        /// is chosen while the elements it stands for are disabled.
        /// </summary>
        public void selectDefault()
        {
            foreach (Element element in module.elementList)
            {
                if (element.disabled == false)
                {
                    elementViews.Find(view => view.element == element).selected = true;
                    return;
                }
            }
            module.selectionDidChange(selectedElements);
        }

        /// <summary>
        /// One click raises this twice (ElementView's grid.MouseUp and OnMouseUp), so a report of
        /// the current selection is ignored. The list is replaced before the other views are
        /// unselected, so their unselected events find nothing to remove.
        /// </summary>
        private void onElementSelected(ElementView elementView)
        {
            if (selectedElements.Count == 1 && selectedElements[0] == elementView.element)
            {
                return;
            }
            selectedElements = new List<Element>();
            selectedElements.Add(elementView.element);
            foreach (ElementView view in elementViews)
            {
                if (view != elementView && view.selected)
                {
                    view.selected = false;
                }
            }
            module.selectionDidChange(selectedElements);
        }

        private void onElementUnselected(ElementView elementView)
        {
            if (selectedElements.Remove(elementView.element))
            {
                module.selectionDidChange(selectedElements);
            }
        }

        /// <summary>
        /// Places the element views for the size given. Geometry points are view pixels with y up
        /// from the bottom edge, as ViewContainer.updateGeometry and ElementView.drawPies read
        /// them; a rectangle is given by two opposite corners.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            double scaleX = arrangeBounds.Width / module.sizeMM.Width;
            double scaleY = arrangeBounds.Height / module.sizeMM.Height;
            foreach (ElementView elementView in elementViews)
            {
                List<GeometryPoint> points = new List<GeometryPoint>();
                if (elementView.element.geometryMM.Count > 0)
                {
                    foreach (GeometryPoint point in elementView.element.geometryMM)
                    {
                        points.Add(new GeometryPoint(new Point(point.x * scaleX, point.y * scaleY)));
                    }
                }
                else
                {
                    Rect rect = elementView.dimensionMM;
                    points.Add(new GeometryPoint(new Point(rect.X * scaleX, rect.Y * scaleY)));
                    points.Add(new GeometryPoint(new Point((rect.X + rect.Width) * scaleX, (rect.Y + rect.Height) * scaleY)));
                }
                elementView.geometry = points;
                elementView.updateGeometry();
                elementView.radius = elementView.radiusMM * scaleY;
                if (elementView.invisible)
                {
                    elementView.color = Colors.Transparent;
                }
                else if (elementView.isColorizable)
                {
                    elementView.color = color;
                }
                else
                {
                    elementView.color = Colors.White;
                }
            }
            return base.ArrangeOverride(arrangeBounds);
        }

        public ModuleView()
        {
            elementViews = new List<ElementView>();
            selectedElements = new List<Element>();
        }
    }
}
