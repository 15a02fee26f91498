// Stand-in for the Revit API (Autodesk.Revit.DB): TextNote, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
namespace Autodesk.Revit.DB
{
    /// <summary>A text note in a view.</summary>
    public class TextNote : TextElement
    {
        protected internal TextNote() { }

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            if (string.IsNullOrEmpty(text)) throw new Exceptions.ArgumentException("The text is empty.");
            var note = new TextNote();
            note.Location = new LocationPoint(note, position, 0);
            note.TypeId = typeId;
            note.OwnerViewId = viewId;
            document.AddElement(note);
            note.Text = text;
            return note;
        }
        private string text = "";

        public string Text { get => text; set { Touch(); text = value ?? ""; } }
        public XYZ Coord => (Location as LocationPoint)?.Point;
        public TextNoteType TextNoteType => Document?.GetElement(TypeId) as TextNoteType;
        public TextNoteType Symbol => TextNoteType;

        /// <summary>Height of the text on paper (feet): the type's text size a line.</summary>
        public double Height => (TextNoteType?.TextSize ?? 0) * (text.Split('\n').Length);

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
        }

        protected internal override void Read(JObject o) { base.Read(o); text = (string)o["text"] ?? ""; }
        protected internal override void Write(JObject o) { base.Write(o); o["text"] = text; }

        /// <summary>The direction the text runs (turned with the note).</summary>
        public XYZ BaseDirection => Transform.CreateRotation(XYZ.BasisZ, (Location as LocationPoint)?.Rotation ?? 0).OfVector(XYZ.BasisX);
    }
}

