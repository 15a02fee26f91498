using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class TagHelp
    {
        /// <summary>The line style of that name (a subcategory of 线 / Lines), made in the colour when missing.</summary>
        public static GraphicsStyle GetOrCreateGraphicsStyle(Document document, string name, Color color)
        {
            var existing = new FilteredElementCollector(document).OfClass(typeof(GraphicsStyle)).Cast<GraphicsStyle>().FirstOrDefault(s => s.Name == name);
            if (existing != null) return existing;
            Category lines = document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
            Category style = document.Settings.Categories.NewSubcategory(lines, name);
            style.LineColor = color;
            return style.GetGraphicsStyle(GraphicsStyleType.Projection);
        }
    }
}
