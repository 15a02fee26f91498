// Stand-in for the Revit API (Autodesk.Revit.DB): DefinitionGroup, plain, for running the add-in outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name) { Name = name; Definitions = new Definitions(file, this); }
        public string Name { get; }
        public Definitions Definitions { get; }
        internal DefinitionGroup(string name) { Name = name; }
    }
}
