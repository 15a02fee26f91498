// Stand-in for the Revit API (Autodesk.Revit.DB): TextElement, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A text placed in a view: its text, its point and its type.</summary>
    public class TextElement : Element
    {
        private string text = "";

        protected internal TextElement() { CategoryValue = BuiltInCategory.OST_TextNotes; }

        public string Text { get => text; set { Touch(); text = value ?? ""; } }

        public XYZ Coord
        {
            get => ((LocationPoint)Location).Point;
            set => ((LocationPoint)Location).Point = value;
        }

        public HorizontalTextAlignment HorizontalAlignment { get => align; set { Touch(); align = value; } }
        private HorizontalTextAlignment align = HorizontalTextAlignment.Left;

        public TextElementType Symbol => Document.GetElement(TypeId) as TextElementType;
        public TextNoteType TextNoteType => Document.GetElement(TypeId) as TextNoteType;

        /// <summary>
        /// In a plan, the text's extent: from its point (top left, top centre or top right as aligned) one text
        /// height (its type's size at the view's scale) down and that width for each character across; elsewhere its point.
        /// </summary>
        protected internal override BoundingBoxXYZ GetBox()
        {
            var view = Document?.GetElement(OwnerViewId) as ViewPlan;
            if (view == null || TextNoteType == null) return new BoundingBoxXYZ { Min = Coord, Max = Coord };
            double h = TextNoteType.TextSize * view.Scale, w = h * text.Length;
            double left = align == HorizontalTextAlignment.Center ? -w / 2 : align == HorizontalTextAlignment.Right ? -w : 0;
            return new BoundingBoxXYZ { Min = Coord + new XYZ(left, -h, 0), Max = Coord + new XYZ(left + w, 0, 0) };
        }

        protected internal override void Read(JObject o) { base.Read(o); text = (string)o["text"] ?? ""; align = ModelJson.Enum(o["align"], HorizontalTextAlignment.Left); }
        protected internal override void Write(JObject o) { base.Write(o); o["text"] = text; if (align != HorizontalTextAlignment.Left) o["align"] = align.ToString(); }

        /// <summary>The direction the text runs (its rotation about the view's normal; plan views here).</summary>
        public XYZ BaseDirection
        {
            get { var r = ((LocationPoint)Location).Rotation; return new XYZ(System.Math.Cos(r), System.Math.Sin(r), 0); }
        }
    }
}
