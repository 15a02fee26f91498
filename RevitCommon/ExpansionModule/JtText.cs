using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtText
    {
        /// <summary>
        /// The drawing text type of a size (mm) and font, named "DF-&lt;font&gt;-&lt;size&gt;mm": made, when
        /// missing, as a copy of the document's first text type with "文字大小" and "文字字体" set (in a
        /// transaction of its own when none is open). Null, with the reason in message, when the document has no text type.
        /// </summary>
        public static TextNoteType DFTextNode(Document document, out StringBuilder message, double textsize = 3.5, FontType fontType = FontType.宋体)
        {
            message = new StringBuilder();
            var name = "DF-" + fontType + "-" + textsize + "mm";
            var types = new FilteredElementCollector(document).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().ToList();
            var type = types.FirstOrDefault(t => t.Name == name);
            if (type != null) return type;
            if (types.Count == 0)
            {
                message.AppendLine("文档中没有文字类型");
                return null;
            }
            Transaction t0 = document.IsModifiable ? null : new Transaction(document, "创建文字类型");
            t0?.Start();
            type = (TextNoteType)types[0].Duplicate(name);
            type.LookupParameter("文字大小")?.Set(textsize / 304.8);
            type.LookupParameter("文字字体")?.Set(FontName(fontType));
            t0?.Commit();
            return type;
        }

        /// <summary>The font face a FontType stands for.</summary>
        public static string FontName(FontType fontType)
        {
            switch (fontType)
            {
                case FontType.宋体: case FontType.Simsun: case FontType.TextFonts: return "宋体";
                case FontType.FangSong: case FontType.Type_chinese_fs: case FontType.宋体_仿宋_GB2312: return "仿宋_GB2312";
                case FontType.HEIGI: return "黑体";
                case FontType.黄体: return "黄体";
                default: return fontType.ToString();
            }
        }

        /// <summary>A text note centred on a point of a view, made in a transaction of its own when none is open.</summary>
        public static TextNote CreateCenterTextNode(this Document document, XYZ point, string text, View view, TextNoteType textNoteType)
        {
            Transaction t = document.IsModifiable ? null : new Transaction(document, "创建文字");
            t?.Start();
            var note = TextNote.Create(document, view.Id, point, text, textNoteType.Id);
            note.HorizontalAlignment = HorizontalTextAlignment.Center;
            t?.Commit();
            return note;
        }
    }
}

