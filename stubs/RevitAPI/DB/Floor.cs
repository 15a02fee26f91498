// Stand-in for the Revit API (Autodesk.Revit.DB): Floor, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A floor slab on its level (its thickness in the parameter 厚度).</summary>
    public class Floor : Element
    {
        protected internal Floor() { CategoryValue = BuiltInCategory.OST_Floors; }
    }
}
