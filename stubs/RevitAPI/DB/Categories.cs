// Stand-in for the Revit API (Autodesk.Revit.DB): Categories, plain, for running the add-in outside Revit.
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The document's categories; a new subcategory of Lines is a line style (a GraphicsStyle element).</summary>
    public class Categories
    {
        private readonly Document document;

        internal Categories(Document document) { this.document = document; }

        public Category get_Item(BuiltInCategory category) => Category.Of(category);

        /// <summary>Adds a subcategory (a line style when the parent is Lines) of that name.</summary>
        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (document.Elements.OfType<GraphicsStyle>().Any(s => s.Name == name && s.CategoryValue == parentCategory.BuiltInCategory))
                throw new Exceptions.ArgumentException("The name is already in use.");
            var style = document.AddElement(new GraphicsStyle());
            style.Name = name;
            style.CategoryValue = parentCategory.BuiltInCategory;
            return Category.OfStyle(style);
        }
    }
}


