// Stand-in for the Revit API (Autodesk.Revit.DB): DefinitionFile, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>The shared parameter file of the session (kept in memory here).</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string filename) { Filename = filename; }
        public string Filename { get; }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }
}
