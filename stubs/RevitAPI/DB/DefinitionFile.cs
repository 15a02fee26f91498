// Stand-in for the Revit API (Autodesk.Revit.DB): DefinitionFile, DefinitionGroups, DefinitionGroup, Definitions, plain, for running the add-in outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A shared parameter file: groups of definitions, kept in a tab-separated text file
    /// ("GROUP id name" and "PARAM guid name type group" lines, as Revit writes them).
    /// </summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
            var groups = new Dictionary<string, DefinitionGroup>();
            foreach (var line in File.ReadAllLines(filename, Encoding.UTF8).Select(l => l.Split('\t')))
            {
                if (line[0] == "GROUP" && line.Length >= 3) groups[line[1]] = Groups.Add(line[2]);
                else if (line[0] == "PARAM" && line.Length >= 5 && groups.TryGetValue(line[4], out var g))
                    g.Definitions.Add(new ExternalDefinition(line[2], (ParameterType)Enum.Parse(typeof(ParameterType), line[3]), Guid.Parse(line[1]), g));
            }
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal void Save()
        {
            var text = new StringBuilder("# This is a Revit shared parameter file.\n");
            var groups = Groups.Cast<DefinitionGroup>().ToList();
            for (var i = 0; i < groups.Count; i++) text.Append("GROUP\t" + (i + 1) + "\t" + groups[i].Name + "\n");
            for (var i = 0; i < groups.Count; i++)
                foreach (ExternalDefinition d in groups[i].Definitions)
                    text.Append("PARAM\t" + d.GUID + "\t" + d.Name + "\t" + d.ParameterType + "\t" + (i + 1) + "\n");
            File.WriteAllText(Filename, text.ToString(), Encoding.UTF8);
        }
    }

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

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name) { Name = name; Definitions = new Definitions(file, this); }
        public string Name { get; }
        public Definitions Definitions { get; }
        internal DefinitionGroup(string name) { Name = name; }
    }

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




