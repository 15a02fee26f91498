// Stand-in for the Revit API (Autodesk.Revit.DB.Electrical): CableTrayType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Electrical
{
    public class CableTrayType : MEPCurveType
    {
        protected internal CableTrayType() { }
    }
}
