// Stand-in for the Revit API (Autodesk.Revit.DB): SketchPlane, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The horizontal plane model curves are drawn on, at a level's elevation.</summary>
    public class SketchPlane : Element
    {
        private double elevation;

        protected internal SketchPlane() { }

        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, elevation));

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
    }
}
