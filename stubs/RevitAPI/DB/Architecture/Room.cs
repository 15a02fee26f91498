// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): Room, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A room: boundary loops on its level, from the level up to its height.</summary>
    public class Room : SpatialElement
    {
        private double height = 3000 / 304.8;

        protected internal Room() { CategoryValue = BuiltInCategory.OST_Rooms; }

        public Level Level => Document.GetElement(LevelId) as Level;
        public double UnboundedHeight => height;
        private double Bottom => Level?.Elevation ?? 0;

        /// <summary>
        /// Unlike Revit, which tests the room's computed volume, this stub checks only a band from
        /// the level's elevation up by the unbounded height, plus the plan outline.
        /// </summary>
        public bool IsPointInRoom(XYZ point) => point.Z >= Bottom - 1e-6 && point.Z <= Bottom + height + 1e-6 && ContainsInPlan(point);

        protected internal override BoundingBoxXYZ GetBox()
        {
            if (Loops.Count == 0) return null;
            double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
            foreach (var s in Loops[0])
                foreach (var p in s.GetCurve().Tessellate())
                { x0 = System.Math.Min(x0, p.X); y0 = System.Math.Min(y0, p.Y); x1 = System.Math.Max(x1, p.X); y1 = System.Math.Max(y1, p.Y); }
            return new BoundingBoxXYZ { Min = new XYZ(x0, y0, Bottom), Max = new XYZ(x1, y1, Bottom + height) };
        }

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.ROOM_AREA, "面积", StorageType.Double, () => Area) { Display = () => System.Math.Round(Area * 0.09290304).ToString(System.Globalization.CultureInfo.InvariantCulture) });
            list.Add(new Parameter(this, BuiltInParameter.ROOM_LEVEL_ID, "标高", StorageType.ElementId, () => LevelId));
        }

        protected internal override void Read(JObject o) { base.Read(o); height = (double?)o["height"] ?? height; }
        protected internal override void Write(JObject o) { base.Write(o); o["height"] = height; }
    }
}
