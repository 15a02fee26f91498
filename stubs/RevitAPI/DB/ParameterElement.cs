// Stand-in for the Revit API (Autodesk.Revit.DB): ParameterElement, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A project parameter: its name, storage type and the categories it is bound to. Elements
    /// created in those categories get the parameter, empty.
    /// </summary>
    public class ParameterElement : Element
    {
        internal StorageType StorageType { get; private set; } = StorageType.String;
        internal List<BuiltInCategory> Categories { get; } = new List<BuiltInCategory>();

        protected internal ParameterElement() { }

        /// <summary>Gives a new element of a bound category the project parameters bound to it.</summary>
        internal static void Bind(Element element)
        {
            foreach (var p in element.Document.Elements.OfType<ParameterElement>().Where(p => p.Categories.Contains(element.CategoryValue)))
                if (element.LookupParameter(p.Name) == null) element.AddParameter(p.Name, p.StorageType, null);
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            StorageType = ModelJson.Enum(o["storage"], StorageType.String);
            Categories.Clear();
            foreach (var c in (o["categories"] as JArray) ?? new JArray()) Categories.Add(ModelJson.Enum(c, BuiltInCategory.INVALID));
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["storage"] = StorageType.ToString();
            o["categories"] = new JArray(Categories.Select(c => c.ToString()));
        }
    }
}
