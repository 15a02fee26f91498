// Stand-in for the Revit API (Autodesk.Revit.DB): BuiltInParameterGroup, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000100, PG_TEXT = -5000101, PG_MECHANICAL = -5000102, PG_GEOMETRY = -5000103 ,PG_IDENTITY_DATA = -5000002 }
}

