// Stand-in for the Revit API (Autodesk.Revit.DB): TextElement, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A text placed in a view: its text, its point and its type.</summary>
    public class TextElement : Element
    {
        private string text = "";

        protected internal TextElement() { CategoryValue = BuiltInCategory.OST_TextNotes; }

        public string Text { get => text; set { Touch(); text = value; } }

        public XYZ Coord
        {
            get => ((LocationPoint)Location).Point;
            set => ((LocationPoint)Location).Point = value;
        }

        public HorizontalTextAlignment HorizontalAlignment { get => align; set { Touch(); align = value; } }
        private HorizontalTextAlignment align = HorizontalTextAlignment.Left;

        public TextElementType Symbol => Document.GetElement(TypeId) as TextElementType;
        public TextNoteType TextNoteType => Document.GetElement(TypeId) as TextNoteType;

        protected internal override BoundingBoxXYZ GetBox() => new BoundingBoxXYZ { Min = Coord, Max = Coord };

        protected internal override void Read(JObject o) { base.Read(o); text = (string)o["text"] ?? ""; align = ModelJson.Enum(o["align"], HorizontalTextAlignment.Left); }
        protected internal override void Write(JObject o) { base.Write(o); o["text"] = text; if (align != HorizontalTextAlignment.Left) o["align"] = align.ToString(); }

        /// <summary>The direction the text runs (its rotation about the view's normal; plan views here).</summary>
        public XYZ BaseDirection
        {
            get { var r = ((LocationPoint)Location).Rotation; return new XYZ(System.Math.Cos(r), System.Math.Sin(r), 0); }
        }
    }
}
