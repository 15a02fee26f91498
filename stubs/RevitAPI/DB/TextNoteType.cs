// Stand-in for the Revit API (Autodesk.Revit.DB): TextNoteType, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
namespace Autodesk.Revit.DB
{
    /// <summary>A type of text notes (text size, font, colour... as its parameters).</summary>
    public class TextNoteType : TextElementType
    {
        protected internal TextNoteType() { }
        private double size = 3.5 / 304.8, widthScale = 1;
        private int color, background, border;
        private string font = "Arial";

        internal double TextSize => size;

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.TEXT_SIZE, "文字大小", StorageType.Double, () => size, v => size = (double)v) { IsLength = true });
            list.Add(new Parameter(this, BuiltInParameter.TEXT_WIDTH_SCALE, "宽度系数", StorageType.Double, () => widthScale, v => widthScale = (double)v));
            list.Add(new Parameter(this, BuiltInParameter.LINE_COLOR, "颜色", StorageType.Integer, () => color, v => color = (int)v));
            list.Add(new Parameter(this, BuiltInParameter.TEXT_BACKGROUND, "背景", StorageType.Integer, () => background, v => background = (int)v));
            list.Add(new Parameter(this, BuiltInParameter.TEXT_FONT, "文字字体", StorageType.String, () => font, v => font = (string)v));
            list.Add(new Parameter(this, BuiltInParameter.TEXT_BOX_VISIBILITY, "显示边框", StorageType.Integer, () => border, v => border = (int)v));
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            size = (double?)o["size"] ?? size;
            widthScale = (double?)o["widthScale"] ?? 1;
            color = (int?)o["color"] ?? 0;
            background = (int?)o["background"] ?? 0;
            font = (string)o["font"] ?? "Arial";
            border = (int?)o["border"] ?? 0;
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["size"] = size;
            o["widthScale"] = widthScale;
            o["color"] = color;
            o["background"] = background;
            o["font"] = font;
            o["border"] = border;
        }
    }
}

