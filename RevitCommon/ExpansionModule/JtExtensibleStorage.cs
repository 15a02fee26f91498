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
    public static class JtExtensibleStorage
    {
        private const string Field = "Data";

        /// <summary>
        /// Keeps the values on the element, under the schema named setting.EntityName (its GUID is derived from
        /// that name): the value tree is XML-serialized into the schema's "Data" field, replacing what was there.
        /// </summary>
        public static void SetStoreDataEnitys(Document document, Element element, List<ModelData> datas, StoreDataSetting setting)
        {
            Guid guid;
            using (var md5 = MD5.Create()) guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(setting.EntityName)));
            var schema = Schema.Lookup(guid);
            if (schema == null)
            {
                var builder = new SchemaBuilder(guid);
                builder.SetSchemaName(setting.EntityName);
                builder.SetDocumentation(setting.SetDocumentation);
                builder.SetReadAccessLevel(setting.SetReadAccessLevel);
                builder.SetWriteAccessLevel(setting.SetWriteAccessLevel);
                builder.AddSimpleField(Field, typeof(string));
                schema = builder.Finish();
            }
            var entity = new StorageEntity(schema);
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(List<ModelData>)).Serialize(writer, datas);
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

        /// <summary>The values kept on the element under the schema named entityName (see SetStoreDataEnitys); empty when none are.</summary>
        public static List<ModelData> GetStoreDataEnitys(Element element, string entityName)
        {
            Guid guid;
            using (var md5 = MD5.Create()) guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(entityName)));
            var schema = Schema.Lookup(guid);
            var entity = schema == null ? null : element.GetEntity(schema);
            if (entity == null || !entity.IsValid()) return new List<ModelData>();
            using (var reader = new StringReader(entity.Get<string>(Field)))
                return (List<ModelData>)new XmlSerializer(typeof(List<ModelData>)).Deserialize(reader);
        }
    }
}
