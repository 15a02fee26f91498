// Stand-in for the Revit API (Autodesk.Revit.DB): Floor, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A floor slab: the box between two corners ("box" in the model file), of a floor type.</summary>
    public class Floor : HostObject
    {
        private XYZ min = XYZ.Zero, max = XYZ.Zero;

        protected internal Floor() { CategoryValue = BuiltInCategory.OST_Floors; }

        public FloorType FloorType => Document.GetElement(TypeId) as FloorType;

        protected internal override BoundingBoxXYZ GetBox() => new BoundingBoxXYZ { Min = min, Max = max };

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            if (o["box"] is JArray b) { min = ModelJson.Point(b[0]); max = ModelJson.Point(b[1]); }
        }

        protected internal override void Write(JObject o) { base.Write(o); o["box"] = new JArray(ModelJson.Write(min), ModelJson.Write(max)); }
    }
}

