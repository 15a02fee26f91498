// Stand-in for the Revit API (Autodesk.Revit.DB): Level, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        private double elevation;

        protected internal Level() { CategoryValue = BuiltInCategory.OST_Levels; }

        /// <summary>Elevation in feet.</summary>
        public double Elevation { get => elevation; set { Touch(); elevation = value; } }
        public double ProjectElevation => elevation;

        public static Level Create(Document document, double elevation) =>
            document.AddElement(new Level { elevation = elevation, Name = "标高 " + (elevation * 304.8 / 1000).ToString("0.###") });

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.LEVEL_ELEV, "立面", StorageType.Double, () => elevation, v => elevation = (double)v) { IsLength = true });
        }

        protected internal override void Read(JObject o) { base.Read(o); elevation = (double?)o["elevation"] ?? 0; extent = o["extent"] as JArray; }
        protected internal override void Write(JObject o) { base.Write(o); o["elevation"] = elevation; if (extent != null) o["extent"] = extent.DeepClone(); }

        /// <summary>The ends of the level's line in plan ("extent" in the model file: two points, their heights ignored); none when the model gives none.</summary>
        private JArray extent;

        /// <summary>The box of the level's line at its elevation; none for a level without an extent.</summary>
        protected internal override BoundingBoxXYZ GetBox()
        {
            if (extent == null) return null;
            XYZ a = ModelJson.Point(extent[0]), b = ModelJson.Point(extent[1]);
            return new BoundingBoxXYZ { Min = new XYZ(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), elevation), Max = new XYZ(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), elevation) };
        }
    }
}
