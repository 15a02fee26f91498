// Stand-in for the Revit API (Autodesk.Revit.DB): SpatialElementBoundaryLocation, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }
}
