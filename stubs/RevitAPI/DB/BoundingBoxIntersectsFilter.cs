// Stand-in for the Revit API (Autodesk.Revit.DB): BoundingBoxIntersectsFilter, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Passes elements whose bounding box meets an outline.</summary>
    public class BoundingBoxIntersectsFilter : ElementQuickFilter
    {
        private readonly Outline outline;
        public BoundingBoxIntersectsFilter(Outline outline) { this.outline = outline; }
        public BoundingBoxIntersectsFilter(Outline outline, bool inverted) { this.outline = outline; Inverted = inverted; }

        internal override bool Test(Element e)
        {
            var b = e.get_BoundingBox(null);
            if (b == null) return false;
            XYZ lo = outline.MinimumPoint, hi = outline.MaximumPoint;
            return b.Min.X <= hi.X && b.Max.X >= lo.X && b.Min.Y <= hi.Y && b.Max.Y >= lo.Y && b.Min.Z <= hi.Z && b.Max.Z >= lo.Z;
        }
    }
}
