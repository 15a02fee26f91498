// Stand-in for the Revit API (Autodesk.Revit.DB): ElementIntersectsElementFilter, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Passes the elements whose solid overlaps the given element's. Here solids are the elements'
    /// boxes: two elements clash when their boxes overlap with some volume. Rooms, types and views
    /// have no solid, and the element never clashes with itself.
    /// </summary>
    public class ElementIntersectsElementFilter : ElementSlowFilter
    {
        private readonly Element element;

        public ElementIntersectsElementFilter(Element element) : this(element, false) { }

        public ElementIntersectsElementFilter(Element element, bool inverted)
        {
            this.element = element;
            Inverted = inverted;
        }

        internal override bool Test(Element e)
        {
            if (e.Id == element.Id || e is SpatialElement || e is ElementType || e is View) return false;
            BoundingBoxXYZ a = element.get_BoundingBox(null), b = e.get_BoundingBox(null);
            if (a == null || b == null) return false;
            const double eps = 1e-9;
            return a.Min.X < b.Max.X - eps && b.Min.X < a.Max.X - eps
                && a.Min.Y < b.Max.Y - eps && b.Min.Y < a.Max.Y - eps
                && a.Min.Z < b.Max.Z - eps && b.Min.Z < a.Max.Z - eps;
        }
    }
}
