// Stand-in for the Revit API (Autodesk.Revit.DB): SpatialElementBoundaryOptions, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
        public bool StoreFreeBoundaryFaces { get; set; }
    }
}
