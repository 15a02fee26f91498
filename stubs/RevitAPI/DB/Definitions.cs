// Stand-in for the Revit API (Autodesk.Revit.DB): Definitions, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The definitions of a shared parameter group.</summary>
    public class Definitions
    {
        private readonly List<ExternalDefinition> items = new List<ExternalDefinition>();
        public Definition get_Item(string name) => items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            var d = new ExternalDefinition(options.Name, options.Type);
            items.Add(d);
            return d;
        }
    }
}
