using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtText
    {
        /// <summary>The font name of a font type.</summary>
        private static string FontName(FontType font)
        {
            switch (font)
            {
                case FontType.SongTi: return "宋体";
                case FontType.FangSong: return "仿宋";
                default: return font.ToString();
            }
        }

        /// <summary>
        /// The add-in's text type for a text size (mm) and font, named "DF_" + font + size; made
        /// from the first text type when missing.
        /// </summary>
        public static TextNoteType DFTextNode(Document document, out StringBuilder message, double textSizeMm, FontType font)
        {
            message = new StringBuilder();
            var name = "DF_" + FontName(font) + "_" + textSizeMm + "mm";
            var types = new FilteredElementCollector(document).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().ToList();
            var type = types.FirstOrDefault(t => t.Name == name);
            if (type != null) return type;
            if (types.Count == 0)
            {
                message.AppendLine("文档中没有文字类型");
                return null;
            }
            // Opens its own transaction when called outside one.
            var transaction = document.IsModifiable ? null : new Transaction(document, "创建文字类型");
            transaction?.Start();
            type = (TextNoteType)types[0].Duplicate(name);
            type.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(textSizeMm / 304.8);
            type.get_Parameter(BuiltInParameter.TEXT_FONT).Set(FontName(font));
            transaction?.Commit();
            return type;
        }

        /// <summary>A text note in the view at the point, in the text type (in its own transaction when called outside one).</summary>
        public static TextNote CreateCenterTextNode(Document document, XYZ point, string text, View view, TextNoteType textNoteType)
        {
            var transaction = document.IsModifiable ? null : new Transaction(document, "创建文字");
            transaction?.Start();
            var note = TextNote.Create(document, view.Id, point, text, textNoteType.Id);
            transaction?.Commit();
            return note;
        }
    }
}
