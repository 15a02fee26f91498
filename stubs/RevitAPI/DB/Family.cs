// Stand-in for the Revit API (Autodesk.Revit.DB): Family, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A loaded family; its types are the FamilySymbols that name it.</summary>
    public class Family : Element
    {
        protected internal Family() { }

        public Category FamilyCategory => Category;

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id));

        /// <summary>
        /// Creates a family and its types from a placeholder family file:
        /// {"family", "category", "connectors": [...], "instanceParameters": {...}, "types": [{"name", "parameters"}]}.
        /// </summary>
        internal static Family Load(Document doc, string name, JObject o)
        {
            var family = doc.AddElement(new Family());
            family.Name = name;
            family.CategoryValue = ModelJson.Enum(o["category"], BuiltInCategory.OST_GenericModel);
            var types = (o["types"] as JArray) ?? new JArray(new JObject { ["name"] = name });
            foreach (JObject t in types)
            {
                var symbol = new FamilySymbol();
                var def = new JObject
                {
                    ["name"] = t["name"], ["category"] = family.CategoryValue.ToString(), ["family"] = family.Id.IntegerValue,
                    ["parameters"] = t["parameters"], ["connectors"] = t["connectors"] ?? o["connectors"], ["references"] = t["references"] ?? o["references"],
                    ["instanceParameters"] = t["instanceParameters"] ?? o["instanceParameters"], ["lines"] = t["lines"] ?? o["lines"]
                };
                family.LoadLineStyles(def["lines"] as JArray);
                symbol.Read(def);
                doc.AddElement(symbol);
            }
            return family;
        }

        /// <summary>
        /// The line styles the family's drawn lines name come into the document with it, as subcategories of the
        /// family's category (graphics styles), unless the document already holds them.
        /// </summary>
        private void LoadLineStyles(JArray lines)
        {
            foreach (var name in (lines ?? new JArray()).Select(l => (string)l["style"]).Where(n => n != null).Distinct())
            {
                if (Document.Elements.OfType<GraphicsStyle>().Any(s => s.Name == name && s.CategoryValue == CategoryValue)) continue;
                var style = Document.AddElement(new GraphicsStyle());
                style.Name = name;
                style.CategoryValue = CategoryValue;
            }
        }
    }
}




