// Stand-in for the Revit API (Autodesk.Revit.DB): ExternalDefinition, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A shared parameter's definition: its name and type.</summary>
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ParameterType type) : base(name) { ParameterType = type; }
        public ParameterType ParameterType { get; }
    }
}
