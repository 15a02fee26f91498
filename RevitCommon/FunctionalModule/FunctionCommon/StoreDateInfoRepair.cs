using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using StorageEntity = Autodesk.Revit.DB.ExtensibleStorage.Entity;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon
{
    /// <summary>
    /// Keeps lists of records in the model: the records of one type are XML-serialized into the
    /// "Data" field of that type's extensible-storage schema on the project information element.
    /// </summary>
    public static class StoreDateInfoRepair
    {
        private const string Field = "Data";

        /// <summary>Adds the records of type T stored in the model to the list.</summary>
        public static void RevitDateGet<T>(Document document, List<T> list)
        {
            var entity = document.ProjectInformation?.GetEntity(SchemaOf<T>());
            if (entity == null || !entity.IsValid()) return;
            var xml = entity.Get<string>(Field);
            if (string.IsNullOrEmpty(xml)) return;
            using (var reader = new StringReader(xml))
                list.AddRange((List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(reader));
        }

        /// <summary>Replaces the records of type T stored in the model with the list.</summary>
        public static void RevitDateSet<T>(Document document, List<T> list) =>
            SetXml(document, document.ProjectInformation, SchemaOf<T>(), Field, list, typeof(List<T>));

        /// <summary>Fills the record with the values of its type stored on the element (left as it is when none are).</summary>
        public static void RevitDateGet<T>(Document document, ElementId elementId, T record)
        {
            var entity = document.GetElement(elementId)?.GetEntity(SchemaOf<T>());
            if (entity == null || !entity.IsValid()) return;
            var xml = entity.Get<string>(Field);
            if (string.IsNullOrEmpty(xml)) return;
            T stored;
            using (var reader = new StringReader(xml)) stored = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            foreach (var property in typeof(T).GetProperties())
                if (property.CanRead && property.CanWrite) property.SetValue(record, property.GetValue(stored));
        }

        /// <summary>Stores the record (XML-serialized) on the element, in place of one of its type stored before.</summary>
        public static void RevitDateSet<T>(Document document, ElementId elementId, T record) =>
            SetXml(document, document.GetElement(elementId), SchemaOf<T>(), Field, record, typeof(T));

        /// <summary>Stores the value, XML-serialized as the type, in the schema's field on the element (in a transaction of its own when none is open).</summary>
        internal static void SetXml(Document document, Element element, Schema schema, string field, object value, Type type)
        {
            var entity = new StorageEntity(schema);
            using (var writer = new StringWriter())
            {
                new XmlSerializer(type).Serialize(writer, value);
                entity.Set(field, writer.ToString());
            }
            if (document.IsModifiable)
            {
                element.SetEntity(entity);
                return;
            }
            using (var transaction = new Transaction(document, "保存数据"))
            {
                transaction.Start();
                element.SetEntity(entity);
                transaction.Commit();
            }
        }

        /// <summary>The schema of a record type; its GUID is derived from the type's name, so it is the same in every session.</summary>
        private static Schema SchemaOf<T>()
        {
            var name = typeof(T).FullName;
            Guid guid;
            using (var md5 = MD5.Create()) guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            var schema = Schema.Lookup(guid);
            if (schema != null) return schema;
            var builder = new SchemaBuilder(guid);
            builder.SetSchemaName(typeof(T).Name);
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            builder.AddSimpleField(Field, typeof(string));
            return builder.Finish();
        }

        /// <summary>Fills the record with the values of its type stored on the project information (left as it is when none are).</summary>
        public static void RevitDateGet<T>(Document document, T record) => RevitDateGet(document, document.ProjectInformation.Id, record);
    }
}
