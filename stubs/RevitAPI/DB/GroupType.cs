// Stand-in for the Revit API (Autodesk.Revit.DB): GroupType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>The type of a group; its name is the group's name.</summary>
    public class GroupType : ElementType
    {
        protected internal GroupType() { CategoryValue = BuiltInCategory.OST_IOSModelGroups; }
    }
}
