// Stand-in for the Revit API (Autodesk.Revit.DB): GraphicsStyle, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A line style (its name is the style's name).</summary>
    public class GraphicsStyle : Element
    {
        protected internal GraphicsStyle() { }

        public Category GraphicsStyleCategory => Category;
    }
}

