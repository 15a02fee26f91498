// Stand-in for the Revit API (Autodesk.Revit.DB): Categories, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>The document's categories; a new subcategory is a graphics style element of the document.</summary>
    public class Categories
    {
        private readonly Document document;

        internal Categories(Document document) { this.document = document; }

        public Category get_Item(BuiltInCategory categoryId) => Category.Of(categoryId);

        public Category NewSubcategory(Category parentCategory, string name)
        {
            var style = new GraphicsStyle { CategoryValue = parentCategory.BuiltInCategory };
            style.Name = name;
            document.AddElement(style);
            return style.GraphicsStyleCategory;
        }
    }
}
