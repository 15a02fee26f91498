// Stand-in for the Revit API (Autodesk.Revit.DB): BoundingBoxIntersectsFilter, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Passes elements whose bounding box meets the outline.</summary>
    public class BoundingBoxIntersectsFilter : ElementQuickFilter
    {
        private readonly Outline outline;
        public BoundingBoxIntersectsFilter(Outline outline) { this.outline = outline; }

        internal override bool Test(Element e)
        {
            var box = e.get_BoundingBox(null);
            return box != null && new Outline(box.Min, box.Max).Intersects(outline, 0);
        }
        private readonly double tolerance;
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) : this(outline, tolerance, false) { }
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance, bool inverted) { this.outline = outline; this.tolerance = tolerance; Inverted = inverted; }
        public BoundingBoxIntersectsFilter(Outline outline, bool inverted) { this.outline = outline; Inverted = inverted; }
    }
}




