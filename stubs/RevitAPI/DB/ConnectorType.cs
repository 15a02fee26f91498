// Stand-in for the Revit API (Autodesk.Revit.DB): ConnectorType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 19, Logical = 128 }
}
