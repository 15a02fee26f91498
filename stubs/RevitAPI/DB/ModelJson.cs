// Stand-in for the Revit API (Autodesk.Revit.DB): ModelJson, the reader and writer of the plain JSON model file that stands in for .rvt and .rfa files.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Reads and writes points, curves and ids in the JSON model form (lengths in feet).</summary>
    internal static class ModelJson
    {
        public static XYZ Point(JToken t) => t == null || t.Type == JTokenType.Null ? null : new XYZ((double)t[0], (double)t[1], t.Count() > 2 ? (double)t[2] : 0);

        public static JArray Write(XYZ p) => new JArray(Math.Round(p.X, 9), Math.Round(p.Y, 9), Math.Round(p.Z, 9));

        /// <summary>
        /// A curve: {"line":[p0,p1]}, {"arc":[p0,p1,pointOnArc]} or {"circle":[center,radius]} (a closed arc in plan).
        /// A closed arc is written with both: it is an arc (its ends meet), and the circle is what reads it back.
        /// </summary>
        public static Curve Curve(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return null;
            if (t["line"] is JArray l) return Line.CreateBound(Point(l[0]), Point(l[1]));
            if (t["circle"] is JArray o) return Arc.Create(Point(o[0]), (double)o[1], 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
            if (t["arc"] is JArray a) return Arc.Create(Point(a[0]), Point(a[1]), Point(a[2]));
            throw new FormatException("Unknown curve: " + t);
        }

        public static JObject Write(Curve c)
        {
            if (c is Arc circle && c.GetEndPoint(0).IsAlmostEqualTo(c.GetEndPoint(1)))
                return new JObject
                {
                    ["arc"] = new JArray(Write(c.GetEndPoint(0)), Write(c.GetEndPoint(1)), Write(c.Evaluate(0.5, true))),
                    ["circle"] = new JArray(Write(circle.Center), circle.Radius),
                };
            if (c is Arc) return new JObject { ["arc"] = new JArray(Write(c.GetEndPoint(0)), Write(c.GetEndPoint(1)), Write(c.Evaluate(0.5, true))) };
            return new JObject { ["line"] = new JArray(Write(c.GetEndPoint(0)), Write(c.GetEndPoint(1))) };
        }

        public static ElementId Id(JToken t) => t == null || t.Type == JTokenType.Null ? ElementId.InvalidElementId : new ElementId((int)t);

        public static JToken Write(ElementId id) => id == null || id == ElementId.InvalidElementId ? null : new JValue(id.IntegerValue);

        public static T Enum<T>(JToken t, T fallback) where T : struct => t == null ? fallback : (T)System.Enum.Parse(typeof(T), (string)t);
    }
}
