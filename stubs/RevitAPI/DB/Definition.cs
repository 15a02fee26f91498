// Stand-in for the Revit API (Autodesk.Revit.DB): Definition, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>The name of a parameter.</summary>
    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }
}
