// Stand-in for the Revit API (Autodesk.Revit.DB): FloorType, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A floor type with its layers ("layers": [{"width", "function"}] in the model file, top first).</summary>
    public class FloorType : ElementType
    {
        private JArray layers = new JArray();

        protected internal FloorType() { CategoryValue = BuiltInCategory.OST_Floors; }

        public CompoundStructure GetCompoundStructure() =>
            new CompoundStructure(layers.Cast<JObject>().Select(l => new CompoundStructureLayer((double?)l["width"] ?? 0,
                ModelJson.Enum(l["function"], MaterialFunctionAssignment.Structure))).ToList());

        protected internal override void Read(JObject o) { base.Read(o); layers = (JArray)(o["layers"] as JArray)?.DeepClone() ?? new JArray(); }
        protected internal override void Write(JObject o) { base.Write(o); if (layers.Count > 0) o["layers"] = layers.DeepClone(); }
    }
}
