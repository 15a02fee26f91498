// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage): Schema, plain, for running the add-in outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>The layout of data stored on elements: a GUID, a name and named fields.</summary>
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();

        internal Schema(Guid guid, string name, IEnumerable<string> fields) { GUID = guid; SchemaName = name; FieldNames = fields.ToList(); }

        public Guid GUID { get; }
        public string SchemaName { get; }
        internal List<string> FieldNames { get; }

        public static Schema Lookup(Guid guid) { lock (registry) return registry.TryGetValue(guid, out var s) ? s : null; }
        public static IList<Schema> ListSchemas() { lock (registry) return registry.Values.ToList(); }

        internal static Schema Register(Schema s) { lock (registry) registry[s.GUID] = s; return s; }
    }
}
