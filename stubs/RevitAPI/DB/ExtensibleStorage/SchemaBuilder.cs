// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage): SchemaBuilder, plain, for running the add-in outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class SchemaBuilder
    {
        private readonly Guid guid;
        private readonly List<string> fields = new List<string>();
        private string name = "";

        public SchemaBuilder(Guid guid) { this.guid = guid; }

        public SchemaBuilder SetSchemaName(string schemaName) { name = schemaName; return this; }
        /// <summary>
        /// This stub ignores access levels and the vendor id, so nothing limits reads or writes,
        /// unlike Revit, which enforces them.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetVendorId(string vendorId) => this;
        public SchemaBuilder SetDocumentation(string documentation) => this;
        public void AddSimpleField(string fieldName, Type fieldType) => fields.Add(fieldName);
        public Schema Finish() => Schema.Register(new Schema(guid, name, fields));
    }
}
