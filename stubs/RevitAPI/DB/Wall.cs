// Stand-in for the Revit API (Autodesk.Revit.DB): Wall, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A wall along its location line, with a width and a height above its level.</summary>
    public class Wall : Element
    {
        private double width = 200 / 304.8, height = 3000 / 304.8;

        protected internal Wall() { CategoryValue = BuiltInCategory.OST_Walls; }

        public double Width => width;
        public WallType WallType => Document.GetElement(TypeId) as WallType;
        public XYZ Orientation
        {
            get
            {
                var c = ((LocationCurve)Location).Curve;
                var d = (c.GetEndPoint(1) - c.GetEndPoint(0)).Normalize();
                // This is the right-hand normal of the location line's start-to-end direction, and
                // this stub never flips it, unlike Revit, whose Orientation turns round when the
                // wall is flipped.
                return new XYZ(d.Y, -d.X, 0);
            }
        }

        protected internal override BoundingBoxXYZ GetBox()
        {
            var c = ((LocationCurve)Location).Curve;
            XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
            double z = (Document.GetElement(LevelId) as Level)?.Elevation ?? 0, w = width / 2;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(System.Math.Min(a.X, b.X) - w, System.Math.Min(a.Y, b.Y) - w, z),
                Max = new XYZ(System.Math.Max(a.X, b.X) + w, System.Math.Max(a.Y, b.Y) + w, z + height)
            };
        }

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.WALL_ATTR_WIDTH_PARAM, "宽度", StorageType.Double, () => width) { IsLength = true });
        }

        protected internal override void Read(JObject o) { base.Read(o); width = (double?)o["width"] ?? width; height = (double?)o["height"] ?? height; }
        protected internal override void Write(JObject o) { base.Write(o); o["width"] = width; o["height"] = height; }
    }
}
