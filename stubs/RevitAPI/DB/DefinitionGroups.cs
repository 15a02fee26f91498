// Stand-in for the Revit API (Autodesk.Revit.DB): DefinitionGroups, plain, for running the add-in outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public class DefinitionGroups : IEnumerable
    {
        private readonly DefinitionFile file;
        private readonly List<DefinitionGroup> items = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file) { this.file = file; }

        public int Size => items.Count;
        public DefinitionGroup get_Item(string name) => items.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            var group = get_Item(name) ?? Add(name);
            file.Save();
            return group;
        }

        internal DefinitionGroup Add(string name) { var g = new DefinitionGroup(file, name); items.Add(g); return g; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
