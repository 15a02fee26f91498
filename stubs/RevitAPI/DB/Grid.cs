// Stand-in for the Revit API (Autodesk.Revit.DB): Grid, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class Grid : Element
    {
        protected internal Grid() { CategoryValue = BuiltInCategory.OST_Grids; }
        public Curve Curve => ((LocationCurve)Location).Curve;
    }
}
