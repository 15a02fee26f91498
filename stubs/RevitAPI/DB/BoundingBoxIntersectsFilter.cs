// Stand-in for the Revit API (Autodesk.Revit.DB): BoundingBoxIntersectsFilter, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Passes the elements whose bounding box meets the outline.</summary>
    public class BoundingBoxIntersectsFilter : ElementQuickFilter
    {
        private readonly Outline outline;

        public BoundingBoxIntersectsFilter(Outline outline) { this.outline = outline; }

        internal override bool Test(Element e)
        {
            var box = e.get_BoundingBox(null);
            return box != null && outline.Intersects(new Outline(box.Min, box.Max), 0);
        }
    }
}
