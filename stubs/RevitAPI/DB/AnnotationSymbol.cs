// Stand-in for the Revit API (Autodesk.Revit.DB): AnnotationSymbol, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>An instance of an annotation family (generic annotation) placed in a view.</summary>
    public class AnnotationSymbol : FamilyInstance
    {
        protected internal AnnotationSymbol() { }
    }
}

