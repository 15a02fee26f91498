// Stand-in for the Revit API (Autodesk.Revit.DB): DimensionType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A type of dimensions (text size, font... as its parameters).</summary>
    public class DimensionType : ElementType
    {
        protected internal DimensionType() { }
    }
}

