// Stand-in for the Revit API (Autodesk.Revit.DB): Face, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A face of a solid, with the reference a dimension can take.</summary>
    public abstract class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
        public double Area { get; internal set; }
    }
}
