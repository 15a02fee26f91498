// Stand-in for the Revit API (Autodesk.Revit.DB): Definitions, plain, for running the add-in outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public class Definitions : IEnumerable
    {
        private readonly DefinitionFile file;
        private readonly DefinitionGroup group;
        private readonly List<Definition> items = new List<Definition>();

        internal Definitions(DefinitionFile file, DefinitionGroup group) { this.file = file; this.group = group; }

        public int Size => items.Count;
        public Definition get_Item(string name) => items.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions option)
        {
            if (get_Item(option.Name) != null) throw new Exceptions.ArgumentException("A definition named " + option.Name + " already exists.");
            var d = new ExternalDefinition(option.Name, option.Type, option.GUID, group);
            items.Add(d);
            file.Save();
            return d;
        }

        internal void Add(Definition d) => items.Add(d);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
