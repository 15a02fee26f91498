// Stand-in for the Revit API (Autodesk.Revit.DB): BuiltInParameterGroup, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameterGroup { INVALID = -1, PG_TEXT = -5000000, PG_DATA = -5000001, PG_IDENTITY_DATA = -5000002 }
}
