// Stand-in for the Revit API (Autodesk.Revit.DB): Categories, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class Categories
    {
        private readonly Document document;

        internal Categories(Document document) { this.document = document; }

        public Category get_Item(BuiltInCategory categoryId) => Category.Of(categoryId);

        /// <summary>A new subcategory; only line styles (subcategories of Lines) are kept.</summary>
        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory == null || parentCategory.Id.IntegerValue != (int)BuiltInCategory.OST_Lines)
                throw new Exceptions.ArgumentException("Only subcategories of Lines are supported.");
            var style = document.AddElement(new GraphicsStyle());
            style.Name = name;
            return Category.Sub(style);
        }
    }
}
