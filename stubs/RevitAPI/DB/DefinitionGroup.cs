// Stand-in for the Revit API (Autodesk.Revit.DB): DefinitionGroup, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }
}
