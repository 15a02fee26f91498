using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    /// <summary>
    /// 井到户: on the active view's level, routes a supply branch from each supply riser in a water shaft
    /// (a room whose name holds "水") out through the shaft door and along the room outside it to the entry
    /// door of every dwelling that opens onto that room (doors with a "所属户型" value). Each dwelling has its
    /// own branch; the branches of one riser run one above the other, BranchSpacingMm apart.
    /// </summary>
    public static class WellToHouse
    {
        /// <summary>Height of the branches above the level, in mm.</summary>
        public const double BranchOffsetMm = 300;

        /// <summary>Vertical distance between the branches of one riser, in mm.</summary>
        public const double BranchSpacingMm = 100;

        /// <summary>Clear width the search keeps from walls, in mm.</summary>
        public const double ClearWidthMm = 100;

        /// <summary>
        /// Creates the branch pipes (with elbows at their bends) and returns the ids of the new elements;
        /// problems are written to message. The progress window (progressExe) is not shown outside Revit, and
        /// the water heating kind only tells which systems the risers serve: every riser whose system name
        /// holds "给水" is routed.
        /// </summary>
        public static List<ElementId> Fromwelltohousehold(Document document, WaterHeating waterHeating, string progressExe, bool showProgress, out StringBuilder message)
        {
            message = new StringBuilder();
            var created = new List<ElementId>();
            var viewPlan = document.ActiveView as ViewPlan;
            var level = document.ActiveView.GenLevel;
            if (viewPlan == null || level == null)
            {
                message.AppendLine("当前视图不是平面视图");
                return created;
            }
            var z = level.Elevation + BranchOffsetMm / 304.8;
            var rooms = new FilteredElementCollector(document).OfClass(typeof(Room)).Cast<Room>().Where(r => r.LevelId == level.Id).ToList();
            var shafts = rooms.Where(r => (r.Name ?? "").Contains("水")).ToList();
            if (shafts.Count == 0)
            {
                message.AppendLine("未找到水管井");
                return created;
            }
            var doors = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(d => d.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Doors && d.LevelId == level.Id).ToList();
            var pipes = new FilteredElementCollector(document).OfClass(typeof(Pipe)).Cast<Pipe>().ToList();
            using (var transaction = new Transaction(document, "井到户"))
            {
                transaction.Start();
                foreach (var shaft in shafts)
                {
                    var risers = pipes.Where(p => IsRiserIn(p, shaft, z)).ToList();
                    if (risers.Count == 0)
                    {
                        message.AppendLine(shaft.Name + ":管井内没有给水立管");
                        continue;
                    }
                    var shaftDoor = doors.FirstOrDefault(d => SideIn(d, shaft) != 0);
                    if (shaftDoor == null)
                    {
                        message.AppendLine(shaft.Name + ":管井没有门");
                        continue;
                    }
                    var doorPoint = ((LocationPoint)shaftDoor.Location).Point;
                    var outward = shaftDoor.FacingOrientation.Multiply(-SideIn(shaftDoor, shaft));
                    var hallPoint = doorPoint + outward.Multiply(ClearWidthMm / 304.8 * 4);
                    var hall = rooms.FirstOrDefault(r => r.IsPointInRoom(new XYZ(hallPoint.X, hallPoint.Y, level.Elevation + 1 / 304.8)));
                    if (hall == null)
                    {
                        message.AppendLine(shaft.Name + ":管井门外没有房间");
                        continue;
                    }
                    var houseDoors = doors.Where(d => d.Id != shaftDoor.Id && !string.IsNullOrEmpty(d.LookupParameter("所属户型")?.AsString()) && SideIn(d, hall) != 0).ToList();
                    if (houseDoors.Count == 0)
                    {
                        message.AppendLine(hall.Name + ":没有户门");
                        continue;
                    }
                    var shaftMap = SafePath.GetMapData(document, viewPlan, Outline(shaft), ClearWidthMm);
                    var hallMap = SafePath.GetMapData(document, viewPlan, Outline(hall), ClearWidthMm);
                    var shaftSide = doorPoint - outward.Multiply(ClearWidthMm / 304.8 * 4);
                    foreach (var riser in risers)
                    {
                        var riserPoint = riser.GetCurveOf().Evaluate(0, false);
                        for (int i = 0; i < houseDoors.Count; i++)
                        {
                            var houseDoor = houseDoors[i];
                            var zi = z + i * BranchSpacingMm / 304.8;
                            var inShaft = SafePath.GetPath(document, new XYZ(riserPoint.X, riserPoint.Y, zi), new XYZ(shaftSide.X, shaftSide.Y, zi), shaftMap, ClearWidthMm);
                            var target = ((LocationPoint)houseDoor.Location).Point;
                            var inHall = SafePath.GetPath(document, new XYZ(hallPoint.X, hallPoint.Y, zi), new XYZ(target.X, target.Y, zi), hallMap, ClearWidthMm);
                            if (inShaft == null || inHall == null)
                            {
                                message.AppendLine(houseDoor.Id + ":管井到户门无路径");
                                continue;
                            }
                            var points = new List<XYZ> { inShaft[0].Start };
                            points.AddRange(inShaft.Select(l => l.End));
                            points.AddRange(inHall.Select(l => l.Start));
                            points.Add(inHall[inHall.Count - 1].End);
                            created.AddRange(CreateRun(document, riser, level, Simplify(points)));
                        }
                    }
                }
                transaction.Commit();
            }
            return created;
        }

        private static Curve GetCurveOf(this Pipe pipe) => ((LocationCurve)pipe.Location).Curve;

        /// <summary>A vertical supply pipe whose foot stands in the room and which spans the branch height.</summary>
        private static bool IsRiserIn(Pipe pipe, Room room, double z)
        {
            var curve = pipe.GetCurveOf();
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            var system = pipe.Document.GetElement(pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId())?.Name ?? "";
            return system.Contains("给水") && Math.Abs(a.X - b.X) < 1e-6 && Math.Abs(a.Y - b.Y) < 1e-6
                && Math.Min(a.Z, b.Z) <= z && Math.Max(a.Z, b.Z) >= z
                && room.IsPointInRoom(new XYZ(a.X, a.Y, room.Level.Elevation + 1 / 304.8));
        }

        /// <summary>+1 when the door's facing side lies in the room, -1 when its back does, 0 when neither.</summary>
        private static int SideIn(FamilyInstance door, Room room)
        {
            var p = ((LocationPoint)door.Location).Point;
            var probe = door.FacingOrientation.Multiply(ClearWidthMm / 304.8 * 4);
            var z = room.Level.Elevation + 1 / 304.8;
            if (room.IsPointInRoom(new XYZ(p.X + probe.X, p.Y + probe.Y, z))) return 1;
            if (room.IsPointInRoom(new XYZ(p.X - probe.X, p.Y - probe.Y, z))) return -1;
            return 0;
        }

        private static List<Curve> Outline(Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l).Select(s => s.GetCurve()).ToList();

        /// <summary>Drops repeated points and the middle points of straight runs.</summary>
        private static List<XYZ> Simplify(List<XYZ> points)
        {
            var result = new List<XYZ>();
            foreach (var p in points)
            {
                if (result.Count > 0 && result[result.Count - 1].DistanceTo(p) < 1 / 304.8) continue;
                if (result.Count > 1)
                {
                    var d1 = (result[result.Count - 1] - result[result.Count - 2]).Normalize();
                    var d2 = (p - result[result.Count - 1]).Normalize();
                    if (d1.IsAlmostEqualTo(d2, 1e-6)) result.RemoveAt(result.Count - 1);
                }
                result.Add(p);
            }
            return result;
        }

        /// <summary>Pipes of the riser's type and system along the points, joined by elbows.</summary>
        private static List<ElementId> CreateRun(Document document, Pipe riser, Level level, List<XYZ> points)
        {
            var ids = new List<ElementId>();
            Pipe previous = null;
            for (int i = 1; i < points.Count; i++)
            {
                var pipe = Pipe.Create(document, riser.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId(), riser.PipeType.Id, level.Id, points[i - 1], points[i]);
                pipe.Diameter = riser.Diameter;
                ids.Add(pipe.Id);
                if (previous != null)
                {
                    var elbow = document.Create.NewElbowFitting(previous.ConnectorManager.Lookup(1), pipe.ConnectorManager.Lookup(0));
                    ids.Add(elbow.Id);
                }
                previous = pipe;
            }
            return ids;
        }
    }
}
