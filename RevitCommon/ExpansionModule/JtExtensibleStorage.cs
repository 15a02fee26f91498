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
    /// Keeps lists of ModelData on elements: each named set is XML-serialized into the "Data" field
    /// of an extensible-storage schema of that name (its GUID derived from the name).
    /// </summary>
    public static class JtExtensibleStorage
    {
        private const string Field = "Data";

        /// <summary>The values stored on the element under the name (an empty list when none are).</summary>
        public static List<ModelData> GetStoreDataEnitys(this Element element, string entityName)
        {
            var entity = element?.GetEntity(SchemaOf(entityName, null));
            if (entity == null || !entity.IsValid()) return new List<ModelData>();
            var xml = entity.Get<string>(Field);
            if (string.IsNullOrEmpty(xml)) return new List<ModelData>();
            using (var reader = new StringReader(xml)) return (List<ModelData>)new XmlSerializer(typeof(List<ModelData>)).Deserialize(reader);
        }

        /// <summary>Stores the values on the element under the setting's name, in place of those stored before (in a transaction of its own when none is open).</summary>
        public static void SetStoreDataEnitys(Document document, Element element, List<ModelData> modelDatas, StoreDataSetting setting) =>
            FunctionalModule.FunctionCommon.StoreDateInfoRepair.SetXml(document, element, SchemaOf(setting.EntityName, setting), Field, modelDatas, typeof(List<ModelData>));

        private static Schema SchemaOf(string name, StoreDataSetting setting)
        {
            Guid guid;
            using (var md5 = MD5.Create()) guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("ObnoRex.ModelData." + name)));
            var schema = Schema.Lookup(guid);
            if (schema != null) return schema;
            var builder = new SchemaBuilder(guid);
            builder.SetSchemaName(name);
            if (setting?.SetDocumentation != null) builder.SetDocumentation(setting.SetDocumentation);
            builder.SetReadAccessLevel(setting?.SetReadAccessLevel ?? AccessLevel.Public);
            builder.SetWriteAccessLevel(setting?.SetWriteAccessLevel ?? AccessLevel.Public);
            builder.AddSimpleField(Field, typeof(string));
            return builder.Finish();
        }
    }
}


