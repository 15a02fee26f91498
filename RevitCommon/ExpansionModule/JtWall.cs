using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtWall
    {
        /// <summary>Whether the list holds the wall (by id).</summary>
        public static bool IsContains(this List<Wall> walls, Wall wall) => walls.Any(w => w.Id == wall.Id);
        /// <summary>
        /// The outer walls the plan shows: straight walls of its level with a room on one side of
        /// them and none on the other. Each with its outer face, as a line at the level's height.
        /// </summary>
        public static Dictionary<ElementId, Curve> GetOutWallIdAndCurves(this Document document, View view)
        {
            var result = new Dictionary<ElementId, Curve>();
            var level = view.GenLevel;
            var rooms = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().Where(r => r.LevelId == level.Id && r.Area > 0).ToList();
            foreach (var wall in new FilteredElementCollector(document, view.Id).OfClass(typeof(Wall)).Cast<Wall>())
            {
                if (!(wall.GetCurve() is Line line)) continue;
                var middle = line.Evaluate(0.5, true).UniteZ(level.Elevation + 1 / 304.8);
                var side = line.Direction.UniteZ(0).Normalize().CrossProduct(XYZ.BasisZ);
                var reach = wall.Width / 2 + 100 / 304.8;
                bool RoomAt(XYZ p) => rooms.Any(r => r.IsPointInRoom(p));
                bool left = RoomAt(middle - side * reach), right = RoomAt(middle + side * reach);
                if (left == right) continue;
                var outward = right ? side.Negate() : side;
                var offset = outward * (wall.Width / 2);
                result[wall.Id] = Line.CreateBound((line.GetEndPoint(0) + offset).UniteZ(level.Elevation), (line.GetEndPoint(1) + offset).UniteZ(level.Elevation));
            }
            return result;
        }

        /// <summary>
        /// The exterior walls the plan shows, by their location curve (so that neighbouring walls
        /// meet at their ends and the curves close into the building's outline), each with its
        /// wall's id: a wall is exterior when, from its midpoint, one side of it meets no other
        /// wall. Unlike GetOutWallIdAndCurves this needs no rooms: a plan whose rooms are not all
        /// placed still gives its whole outline.
        /// </summary>
        public static Dictionary<Curve, ElementId> GetCurvesAndOutWallId(this Document document, ViewPlan view)
        {
            var walls = new FilteredElementCollector(document, view.Id).OfClass(typeof(Wall)).Cast<Wall>()
                .Where(w => w.Location is LocationCurve).ToList();
            var result = new Dictionary<Curve, ElementId>();
            foreach (var wall in walls)
            {
                var curve = ((LocationCurve)wall.Location).Curve;
                XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1), mid = (a + b) / 2;
                var d = (b - a).Normalize();
                var normal = new XYZ(-d.Y, d.X, 0);
                bool Open(XYZ dir) => !walls.Where(o => o.Id != wall.Id).Any(o =>
                {
                    var c = ((LocationCurve)o.Location).Curve;
                    var start = new XYZ(mid.X, mid.Y, 0) + dir * (wall.Width / 2);
                    var ray = Line.CreateBound(start, start + dir * 10000);
                    var flat = Line.CreateBound(c.GetEndPoint(0).UniteZ(), c.GetEndPoint(1).UniteZ());
                    return ray.Intersect(flat) == SetComparisonResult.Overlap;
                });
                if (Open(normal) || Open(normal.Negate())) result[curve] = wall.Id;
            }
            return result;
        }
        /// <summary>The four plan edges of the wall's bounding box, at its bottom.</summary>
        public static List<Line> GetBoundingBoxLines(this Wall wall, ExternalCommandData commandData, Document document)
        {
            var box = wall.get_BoundingBox(document.ActiveView);
            double z = box.Min.Z;
            var p = new[] { new XYZ(box.Min.X, box.Min.Y, z), new XYZ(box.Max.X, box.Min.Y, z), new XYZ(box.Max.X, box.Max.Y, z), new XYZ(box.Min.X, box.Max.Y, z) };
            var lines = new List<Line>();
            for (int i = 0; i < 4; i++) lines.Add(Line.CreateBound(p[i], p[(i + 1) % 4]));
            return lines;
        }
        /// <summary>The faces of a wall's solids.</summary>
        public static List<Face> GetAllFaces(Wall wall) =>
            wall.get_Geometry(JtOptions.SetOptions(true, false, ViewDetailLevel.Fine, null)).OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()).ToList();

        /// <summary>The exterior walls a plan shows: the walls that bound a room on one side only (no room behind them).</summary>
        public static List<ElementId> GetOutWallIds(Document document, ViewPlan viewPlan)
        {
            var rooms = JtRoom.GetRooms(document, viewPlan);
            var result = new List<ElementId>();
            foreach (var wall in new FilteredElementCollector(document, viewPlan.Id).OfClass(typeof(Wall)).Cast<Wall>())
            {
                var c = wall.GetCurve();
                var mid = c.Evaluate(0.5, true);
                var n = wall.Orientation * (wall.Width / 2 + 0.1);
                bool a = rooms.Any(r => r.IsPointInRoomZ(mid + n)), b = rooms.Any(r => r.IsPointInRoomZ(mid - n));
                if (a != b) result.Add(wall.Id);
            }
            return result;
        }

        /// <summary>The doors hosted by the wall that the view shows.</summary>
        public static List<FamilyInstance> GetDoors(this Wall wall, Document document, View view) => Hosted(wall, document, view, BuiltInCategory.OST_Doors);

        /// <summary>The windows hosted by the wall that the view shows.</summary>
        public static List<FamilyInstance> GetWindows(this Wall wall, Document document, View view) => Hosted(wall, document, view, BuiltInCategory.OST_Windows);

        private static List<FamilyInstance> Hosted(Wall wall, Document document, View view, BuiltInCategory category) =>
            new FilteredElementCollector(document, view.Id).OfClass(typeof(FamilyInstance)).OfCategory(category).Cast<FamilyInstance>()
                .Where(f => f.Host?.Id == wall.Id).ToList();

        /// <summary>The walls that are structural (WALL_STRUCTURAL_SIGNIFICANT set), or with false those that are not.</summary>
        public static List<Wall> GetWallByStructuralType(this List<Wall> walls, bool structural) =>
            walls.Where(w => (w.get_Parameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT)?.AsInteger() == 1) == structural).ToList();

        /// <summary>
        /// The wall's location line moved half its width to one face: the face toward the room (内侧) or the one away
        /// from it (外侧), in plan at the line's height. Null when the room lies on neither side of the wall.
        /// </summary>
        public static Curve GetInOutCurve(this Wall wall, ExternalCommandData commandData, Document document, Room room, Entity.RevitEnum.InOutType inOutType)
        {
            var line = wall.GetCurve()?.GetLine();
            if (line == null || room?.Level == null) return null;
            var normal = XYZ.BasisZ.CrossProduct(line.Direction).Normalize();
            var half = wall.Width / 2;
            var mid = line.GetEvaluate().UniteZ(room.Level.Elevation + 0.01);
            XYZ towardRoom;
            if (room.IsPointInRoom(mid + normal * (half + 0.1))) towardRoom = normal;
            else if (room.IsPointInRoom(mid - normal * (half + 0.1))) towardRoom = normal.Negate();
            else return null;
            var side = inOutType == Entity.RevitEnum.InOutType.内侧 ? towardRoom : towardRoom.Negate();
            return Line.CreateBound(line.GetEndPoint(0) + side * half, line.GetEndPoint(1) + side * half);
        }
    }
}
