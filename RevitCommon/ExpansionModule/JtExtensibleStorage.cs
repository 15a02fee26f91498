using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using StorageEntity = Autodesk.Revit.DB.ExtensibleStorage.Entity;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>
    /// Keeps lists of ModelData on an element: one extensible-storage schema an entity name (its
    /// GUID derived from the name), the list XML-serialized in its "Data" field.
    /// </summary>
    public static class JtExtensibleStorage
    {
        private const string Field = "Data";

        /// <summary>Replaces what the element stores under the setting's entity name with the values.</summary>
        public static void SetStoreDataEnitys(Document document, Element element, List<ModelData> modelDatas, StoreDataSetting setting)
        {
            var entity = new StorageEntity(SchemaOf(setting.EntityName, setting));
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(List<ModelData>)).Serialize(writer, modelDatas);
                entity.Set(Field, writer.ToString());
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

        /// <summary>The values the element stores under the entity name (empty when none).</summary>
        public static List<ModelData> GetStoreDataEnitys(this Element element, string entityName)
        {
            var entity = element.GetEntity(SchemaOf(entityName, null));
            if (entity == null || !entity.IsValid()) return new List<ModelData>();
            var xml = entity.Get<string>(Field);
            if (string.IsNullOrEmpty(xml)) return new List<ModelData>();
            using (var reader = new StringReader(xml))
                return (List<ModelData>)new XmlSerializer(typeof(List<ModelData>)).Deserialize(reader);
        }

        private static Schema SchemaOf(string entityName, StoreDataSetting setting)
        {
            Guid guid;
            using (var md5 = MD5.Create()) guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("JtExtensibleStorage." + entityName)));
            var schema = Schema.Lookup(guid);
            if (schema != null) return schema;
            var builder = new SchemaBuilder(guid);
            builder.SetSchemaName(entityName);
            builder.SetReadAccessLevel(setting?.SetReadAccessLevel ?? AccessLevel.Public);
            builder.SetWriteAccessLevel(setting?.SetWriteAccessLevel ?? AccessLevel.Public);
            if (setting?.SetVendorId != null) builder.SetVendorId(setting.SetVendorId);
            if (setting?.SetDocumentation != null) builder.SetDocumentation(setting.SetDocumentation);
            builder.AddSimpleField(Field, typeof(string));
            return builder.Finish();
        }
    }
}
