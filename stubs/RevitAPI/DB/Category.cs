// Stand-in for the Revit API (Autodesk.Revit.DB): Category, plain, for running the add-in outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A category; its id is the value of its BuiltInCategory, as in Revit.</summary>
    public class Category
    {
        private static readonly Dictionary<BuiltInCategory, Category> all = new Dictionary<BuiltInCategory, Category>();

        private Category(BuiltInCategory c) { BuiltInCategory = c; Id = new ElementId(c); }

        internal BuiltInCategory BuiltInCategory { get; }
        public ElementId Id { get; }
        /// <summary>The category's API name without its OST_ prefix.</summary>
        public string Name => BuiltInCategory.ToString().Replace("OST_", "");
        public Color LineColor { get; set; } = new Color(0, 0, 0);

        internal static Category Of(BuiltInCategory c)
        {
            if (c == BuiltInCategory.INVALID) return null;
            lock (all)
            {
                if (!all.TryGetValue(c, out var cat)) all[c] = cat = new Category(c);
                return cat;
            }
        }

        public static Category GetCategory(Document document, BuiltInCategory categoryId) => Of(categoryId);
        public static Category GetCategory(Document document, ElementId categoryId) => Of((BuiltInCategory)categoryId.IntegerValue);
    

        // ---- subcategories (line styles) ----

        private Category(GraphicsStyle style) : this(style.CategoryValue) { Style = style; }

        /// <summary>The line style this subcategory stands for (null for a top-level category).</summary>
        internal GraphicsStyle Style { get; }

        internal static Category OfStyle(GraphicsStyle style) => new Category(style);

        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType type) => Style;

        // ---- line styles: subcategories of Lines, each held by its GraphicsStyle element ----

        private GraphicsStyle style;

        internal static Category Sub(GraphicsStyle style) => new Category(style);

        public Category Parent => style == null ? null : Of(BuiltInCategory.OST_Lines);

        public void SetLineWeight(int lineWeight, GraphicsStyleType graphicsStyleType)
        {
            if (style != null) style.LineWeight = lineWeight;
        }

        /// <summary>A subcategory of the category, standing for the line style element.</summary>
        internal Category(BuiltInCategory parent, GraphicsStyle style) { BuiltInCategory = parent; Id = style.Id; this.style = style; }
    }
}


