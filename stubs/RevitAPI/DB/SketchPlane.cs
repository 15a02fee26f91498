// Stand-in for the Revit API (Autodesk.Revit.DB): SketchPlane, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A work plane.</summary>
    public class SketchPlane : Element
    {
        private XYZ origin = XYZ.Zero, normal = XYZ.BasisZ;

        protected internal SketchPlane() { }

        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(normal, origin);

        public static SketchPlane Create(Document document, Plane plane)
        {
            var s = new SketchPlane { origin = plane.Origin, normal = plane.Normal };
            document.AddElement(s);
            return s;
        }

        protected internal override void Read(JObject o) { base.Read(o); origin = ModelJson.Point(o["origin"]) ?? XYZ.Zero; normal = ModelJson.Point(o["normal"]) ?? XYZ.BasisZ; }
        protected internal override void Write(JObject o) { base.Write(o); o["origin"] = ModelJson.Write(origin); o["normal"] = ModelJson.Write(normal); }
    }
}
