// Stand-in for the Revit API (Autodesk.Revit.DB): TextNote, plain, for running the add-in outside Revit.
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

        /// <summary>Height of the text on paper (feet): the type's text size a line.</summary>
        public double Height => (TextNoteType?.TextSize ?? 0) * (Text.Split('\n').Length);
    }
}

