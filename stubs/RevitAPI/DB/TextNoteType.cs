// Stand-in for the Revit API (Autodesk.Revit.DB): TextNoteType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A type of text notes (text size, font, colour... as its parameters).</summary>
    public class TextNoteType : TextElementType
    {
        protected internal TextNoteType() { }
    }
}
