// Stand-in for the Revit API (Autodesk.Revit.DB): SpatialElementGeometryCalculator, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Works out the solid a room fills; here the room's box (its outline, from its level up its height).</summary>
    public class SpatialElementGeometryCalculator
    {
        public SpatialElementGeometryCalculator(Document document) { }

        public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement)
        {
            var box = spatialElement.get_BoundingBox(null);
            return new SpatialElementGeometryResults(Solid.Box(box.Min, box.Max, spatialElement));
        }
    }
}
