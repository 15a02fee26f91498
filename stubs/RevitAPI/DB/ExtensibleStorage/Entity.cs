// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage): Entity, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>Field values of one schema, as stored on an element.</summary>
    public class Entity
    {
        public Entity() { }
        public Entity(Schema schema) { Schema = schema; Data = new JObject(); }
        internal Entity(Schema schema, JObject data) { Schema = schema; Data = (JObject)data.DeepClone(); }

        public Schema Schema { get; }
        internal JObject Data { get; }
        public bool IsValid() => Schema != null;

        public void Set<T>(string fieldName, T value)
        {
            if (!Schema.FieldNames.Contains(fieldName)) throw new Exceptions.ArgumentException("The schema has no field " + fieldName + ".");
            Data[fieldName] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        public T Get<T>(string fieldName) => Data[fieldName] == null ? default(T) : Data[fieldName].ToObject<T>();
    }
}
