// Stand-in for the Revit API (Autodesk.Revit.DB): LeaderEndCondition, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum LeaderEndCondition { Attached, Free }
}
