// Stand-in for the Revit API (Autodesk.Revit.DB): ConnectorProfileType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum ConnectorProfileType { Invalid = -1, Round = 0, Rectangular = 1, Oval = 2 }
}
