// Stand-in for the Revit API (Autodesk.Revit.DB): SketchPlane, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;
namespace Autodesk.Revit.DB
{
    /// <summary>The plane that sketched lines lie in.</summary>
    public class SketchPlane : Element
    {
        protected internal SketchPlane() { }
        public Plane GetPlane() => Plane;
        internal Plane Plane { get; set; }
        private double elevation;

        internal static SketchPlane OnLevel(Document document, Level level)
        {
            var plane = document.AddElement(new SketchPlane());
            plane.Name = level.Name;
            plane.LevelId = level.Id;
            plane.elevation = level.Elevation;
            return plane;
        }

        protected internal override void Read(JObject o) { base.Read(o); elevation = (double?)o["elevation"] ?? 0; }
        protected internal override void Write(JObject o) { base.Write(o); o["elevation"] = elevation; }
        private XYZ origin = XYZ.Zero, normal = XYZ.BasisZ;

        public static SketchPlane Create(Document document, Plane plane)
        {
            var s = new SketchPlane { origin = plane.Origin, normal = plane.Normal };
            document.AddElement(s);
            return s;
        }
    }
}



