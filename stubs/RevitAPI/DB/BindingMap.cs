// Stand-in for the Revit API (Autodesk.Revit.DB): BindingMap, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The project parameters: binding one gives every instance of its categories the parameter (empty).</summary>
    public class BindingMap
    {
        private readonly Document document;
        internal BindingMap(Document document) { this.document = document; }

        public bool Contains(Definition definition) => document.Elements.Any(e => e.stored.Any(p => p.Definition.Name == definition.Name));

        public bool Insert(Definition definition, Binding binding, BuiltInParameterGroup parameterGroup)
        {
            var type = (definition as ExternalDefinition)?.ParameterType == ParameterType.Text ? StorageType.String
                : (definition as ExternalDefinition)?.ParameterType == ParameterType.Integer || (definition as ExternalDefinition)?.ParameterType == ParameterType.YesNo ? StorageType.Integer : StorageType.Double;
            var categories = ((ElementBinding)binding).Categories.items.Select(c => c.Id.IntegerValue).ToList();
            bool added = false;
            foreach (var e in document.Elements.Where(e => !(e is ElementType) && categories.Contains((int)e.CategoryValue)).ToList())
            {
                if (e.LookupParameter(definition.Name) != null) continue;
                e.Touch();
                e.AddParameter(definition.Name, type, type == StorageType.String ? null : (object)(type == StorageType.Integer ? 0 : 0.0));
                added = true;
            }
            return added;
        }

        public bool Insert(Definition definition, Binding binding) => Insert(definition, binding, BuiltInParameterGroup.INVALID);
    }
}
