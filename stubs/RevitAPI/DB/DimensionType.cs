// Stand-in for the Revit API (Autodesk.Revit.DB): DimensionType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class DimensionType : ElementType
    {
        protected internal DimensionType() { CategoryValue = BuiltInCategory.OST_Dimensions; }
    }
}
