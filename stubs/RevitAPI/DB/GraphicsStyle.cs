// Stand-in for the Revit API (Autodesk.Revit.DB): GraphicsStyle, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A line style: the graphics style of a subcategory (of Lines), by its name.</summary>
    public class GraphicsStyle : Element
    {
        protected internal GraphicsStyle() { CategoryValue = BuiltInCategory.OST_Lines; }

        public Category GraphicsStyleCategory => new Category(CategoryValue, this);
    }
}
