// Stand-in for the Revit API (Autodesk.Revit.DB): GraphicsStyle, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A line style (named in the model file), which detail lines take.</summary>
    public class GraphicsStyle : Element
    {
        protected internal GraphicsStyle() { }
    }
}
