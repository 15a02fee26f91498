// Stand-in for the Revit API (Autodesk.Revit.DB): WallType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class WallType : ElementType
    {
        protected internal WallType() { CategoryValue = BuiltInCategory.OST_Walls; }
    }
}
