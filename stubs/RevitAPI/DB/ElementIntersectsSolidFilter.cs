// Stand-in for the Revit API (Autodesk.Revit.DB): ElementIntersectsSolidFilter, plain, for running the add-in outside Revit.
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Passes the elements whose solid overlaps the given solid. Here solids are boxes: the solid's
    /// corners span one box, an element's box is its extent. Rooms, types and views have no solid.
    /// </summary>
    public class ElementIntersectsSolidFilter : ElementSlowFilter
    {
        private readonly XYZ min, max;

        public ElementIntersectsSolidFilter(Solid solid)
        {
            var corners = solid.Faces.items.SelectMany(f => f.Corners).ToList();
            min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z));
            max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z));
        }

        internal override bool Test(Element e)
        {
            if (e is SpatialElement || e is ElementType || e is View) return false;
            BoundingBoxXYZ b = e.get_BoundingBox(null);
            if (b == null) return false;
            const double eps = 1e-9;
            return min.X < b.Max.X - eps && b.Min.X < max.X - eps
                && min.Y < b.Max.Y - eps && b.Min.Y < max.Y - eps
                && min.Z < b.Max.Z - eps && b.Min.Z < max.Z - eps;
        }
    }
}
