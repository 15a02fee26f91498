using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class TagHelp
    {
        /// <summary>
        /// The text type of that name; made, when missing, as a copy of the first text type with
        /// the text size (mm), colour, background (0 opaque, 1 transparent) and width factor given.
        /// </summary>
        public static TextNoteType GetOrCreateTextNoteType(Document document, string name, double textSizeMm, Color color, int background, double widthScale)
        {
            var types = new FilteredElementCollector(document).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().ToList();
            var type = types.FirstOrDefault(t => t.Name == name);
            if (type != null) return type;
            type = (TextNoteType)types.First().Duplicate(name);
            type.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(textSizeMm / 304.8);
            type.get_Parameter(BuiltInParameter.LINE_COLOR).Set(color.Red + color.Green * 256 + color.Blue * 65536);
            type.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(background);
            type.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(widthScale);
            return type;
        }

        /// <summary>
        /// The line style (a subcategory of Lines) of that name, made when missing, with the
        /// colour, line weight and line pattern given.
        /// </summary>
        public static GraphicsStyle GetOrCreateGraphicsStyle(Document document, string name, Color color, int lineWeight = 1,
            GraphicsStyleType styleType = GraphicsStyleType.Projection, ElementId linePatternId = null)
        {
            var style = new FilteredElementCollector(document).OfClass(typeof(GraphicsStyle)).Cast<GraphicsStyle>()
                .FirstOrDefault(s => s.Name == name && s.GraphicsStyleType == styleType);
            if (style != null) return style;
            var categories = document.Settings.Categories;
            var sub = categories.NewSubcategory(categories.get_Item(BuiltInCategory.OST_Lines), name);
            sub.LineColor = color;
            sub.SetLineWeight(lineWeight, styleType);
            return sub.GetGraphicsStyle(styleType);
        }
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

