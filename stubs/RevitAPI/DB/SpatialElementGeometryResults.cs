// Stand-in for the Revit API (Autodesk.Revit.DB): SpatialElementGeometryResults, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class SpatialElementGeometryResults
    {
        private readonly Solid solid;

        internal SpatialElementGeometryResults(Solid solid) { this.solid = solid; }

        public Solid GetGeometry() => solid;
    }
}
