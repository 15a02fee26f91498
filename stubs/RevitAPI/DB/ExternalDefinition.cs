// Stand-in for the Revit API (Autodesk.Revit.DB): ExternalDefinition, plain, for running the add-in outside Revit.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>A parameter definition of a shared parameter file.</summary>
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ParameterType type, Guid guid, DefinitionGroup group) : base(name)
        {
            ParameterType = type; GUID = guid; OwnerGroup = group;
        }

        public Guid GUID { get; }
        public ParameterType ParameterType { get; }
        public DefinitionGroup OwnerGroup { get; }

        internal StorageType StorageType =>
            ParameterType == ParameterType.Text || ParameterType == ParameterType.URL ? StorageType.String
            : ParameterType == ParameterType.Integer || ParameterType == ParameterType.YesNo ? StorageType.Integer
            : ParameterType == ParameterType.Material ? StorageType.ElementId : StorageType.Double;
        internal ExternalDefinition(string name, ParameterType type) : base(name) { ParameterType = type; }
    }
}
