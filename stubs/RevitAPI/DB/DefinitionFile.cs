// Stand-in for the Revit API (Autodesk.Revit.DB): DefinitionFile, plain, for running the add-in outside Revit.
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
}
