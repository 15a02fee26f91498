// Stand-in for the Revit API (Autodesk.Revit.DB): TextElementType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A type of texts.</summary>
    public class TextElementType : ElementType
    {
        protected internal TextElementType() { }
    }
}
