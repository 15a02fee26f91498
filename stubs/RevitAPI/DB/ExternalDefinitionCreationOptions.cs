// Stand-in for the Revit API (Autodesk.Revit.DB): ExternalDefinitionCreationOptions, plain, for running the add-in outside Revit.
using System;

namespace Autodesk.Revit.DB
{
    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public bool Visible { get; set; } = true;
    }
}
