// Stand-in for the Revit API (Autodesk.Revit.DB): MEPCurveType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class MEPCurveType : ElementType
    {
        protected internal MEPCurveType() { }
    }
}
