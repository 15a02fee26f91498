/*
 * Finds stair outlines and candidate placement points for rooms. GetStairsRunCurve matches each
 * staircase room to a stair on the first room's plan level. It reads the run paths through
 * GetStairsCurve and builds a set of lines from the room boundary and the first path line.
 * JudgeAccordWithByCurve tests whether an arc stays clear of the boundary of the public room that
 * holds a point. getPoint searches pairs of remaining wall curves for an offset corner point that
 * passes IsPipePoint, and falls back to LoopingPipe otherwise.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class AutoPlaceFireHydrantCmd : YjBaseCommand
    {
        private DebugLog debugLog = new DebugLog("消火栓自动放置", SoftWareType.Water);

        /// <summary>
        ///  按名称分组，从众多楼层中只用得到标准层。
        /// </summary>
        public Dictionary<string, List<Level>> keyValuePairs = new Dictionary<string, List<Level>>();

        /// <summary>
        /// Static, so every instance and every call append their exception messages to this one
        /// shared builder.
        /// </summary>
        public static StringBuilder cathMessage = new StringBuilder();
        public static StringBuilder userMessage = new StringBuilder();
        public static double Z = -1;
        public static Autodesk.Revit.ApplicationServices.Application app = null;//外部调用赋值

        /// <summary>
        /// Holds only the wall category.
        /// </summary>
        private BuiltInCategory[] structureWall = { BuiltInCategory.OST_Walls };

        //轮询的消火栓数量记录
        private static int restPlace = 0;

        public Dictionary<string, List<Level>> levelPartition = new Dictionary<string, List<Level>>();

        /// <summary>
        /// Returns true only when the point lies inside one of the given rooms and the arc crosses
        /// none of that room's boundary curves. The first room in list order that contains the
        /// point is the one tested.
        /// </summary>
        public static bool JudgeAccordWithByCurve(List<ElementId> publicRoomIds, XYZ getPipeXyz, Arc arc)
        {
            // Stays false when no listed room contains the point, so a point outside every public
            // room is rejected.
            bool flag = false;
            var processingCurveRemain = new List<Curve>();
            foreach (var ro in publicRoomIds)
            {
                var room = Doc.GetElement(ro) as Room;
                var cs = room.GetCurve().MergeCollection();
                // Lifting the boundary to the point's height puts both in one plane, so the
                // polygon test compares them at equal Z.
                cs.SetCurvesZ(getPipeXyz.Z);//认为所有被检测到的Z点平面都在房间平面里面
                if (getPipeXyz.IsInPolygon(cs, false))
                {
                    processingCurveRemain = cs;
                    break;
                }
            }

            if (processingCurveRemain != null && processingCurveRemain.Count > 0)
            {
                //计算该范围内是否出现相交
                bool intersects = false;
                // One intersecting boundary curve is enough to reject the arc, so the scan stops
                // at the first hit.
                foreach (var curve in processingCurveRemain)
                {
                    if (curve.IsIntersect(arc))
                    {
                        intersects = true;
                        break;
                    }
                }
                if (intersects)
                {
                    flag = false;
                }
                else
                {
                    flag = true;
                }
            }

            return flag;
        }
        /// <summary>
        /// 获取基本楼梯的剖断坡前缘线与休息平台的边缘线
        /// </summary>
        public static Dictionary<ElementId, List<Autodesk.Revit.DB.Line>> GetStairsRunCurve(List<Autodesk.Revit.DB.Architecture.Room> rooms)
        {
            var Doc = YjBaseCommand.Doc;
            // The plan view and level come from the first room alone. Stairs are then kept only if
            // they are visible in that view, have a name containing the given character and have a
            // base-level parameter equal to that level.
            var viewPlan = rooms.FirstOrDefault().GetViewPlan(Doc, null, "建筑建模平面");
            var level = viewPlan.GenLevel;
            var stairsWhere = (from Autodesk.Revit.DB.Architecture.Stairs a1 in new FilteredElementCollector(Doc, viewPlan.Id).OfCategory(BuiltInCategory.OST_Stairs).OfClass(typeof(Autodesk.Revit.DB.Architecture.Stairs))
                               where a1.Name.Contains("梯") && a1.GetParameter("底部标高").AsElementId() == level.Id
                               select a1).ToList();
            Dictionary<ElementId, List<Autodesk.Revit.DB.Line>> stairsRunCurves = new Dictionary<ElementId, List<Autodesk.Revit.DB.Line>>();
            foreach (var room in rooms)
            {
                if (room.IsStaircase())
                {
                    var stair = GetRoomStairs(stairsWhere, room);
                    // All run paths are gathered, but only the first path line is used below, both
                    // as the reference for the vertical test and as the source of the projected
                    // endpoints.
                    var curveLines = GetStairsCurve(stair).Cast<Autodesk.Revit.DB.Line>().ToList();//楼梯梯段的路径线
                    // A stair with no readable path (for example after GetStairsCurve caught an
                    // exception) leaves the room out of the result.
                    if (curveLines.Count == 0)
                    {
                        continue;
                    }
                    var points = new List<Autodesk.Revit.DB.Line>();
                    var spoints = new List<Autodesk.Revit.DB.Line>();
                    // Only the room's first boundary loop is used.
                    var curves = room.GetCurve().FirstOrDefault();//房间的所有墙的边缘Line
                    JtCurve.Merge(ref curves, 0.001);
                    // The boundary is flattened to the start height of the path so the projections
                    // below land in the path's plane.
                    curves.SetCurvesZ(curveLines.FirstOrDefault().GetEndPoint(0).Z);
                    List<Autodesk.Revit.DB.Line> opaPoints = new List<Autodesk.Revit.DB.Line>();
                    // Straight boundary edges are split by whether they pass IsVertical against the stair
                    // path. Only the edges that do not pass are projected afterwards.
                    foreach (var curve in curves)
                    {
                        var line = curve as Autodesk.Revit.DB.Line;
                        if (line == null)
                        {
                            continue;
                        }
                        if (!line.IsVertical(curveLines.FirstOrDefault()))
                        {
                            spoints.Add(line);
                        }
                        else if (line.IsVertical(curveLines.FirstOrDefault()))
                        {
                            points.Add(line);
                        }
                    }

                    // Both endpoints of the first path line are mapped by GetProject onto each
                    // kept edge, so each projected line spans the path's extent along that edge.
                    var clist = curveLines[0];
                    foreach (var item in spoints)
                    {
                        var p1 = clist.GetEndPoint(0).GetProject(item);
                        var p2 = clist.GetEndPoint(1).GetProject(item);
                        Autodesk.Revit.DB.Line projectLine = Autodesk.Revit.DB.Line.CreateBound(p1, p2);
                        opaPoints.Add(projectLine);
                    }
                    // The next steps need at least two projected edges, and only the first two in
                    // boundary order take part in the closing lines.
                    var fl = opaPoints[0];
                    var sl = opaPoints[1];
                    var a1 = fl.GetEndPoint(0);
                    var b1 = sl.GetEndPoint(0);
                    // With projected lines A0–A1 and B0–B1, the lines A0–B0 and A1–B1 are added.
                    // When exactly two edges were projected, these four lines close a
                    // quadrilateral around the run.
                    opaPoints.Add(Autodesk.Revit.DB.Line.CreateBound(a1, b1));
                    var c1 = fl.GetEndPoint(1);
                    var d1 = sl.GetEndPoint(1);
                    opaPoints.Add(Autodesk.Revit.DB.Line.CreateBound(c1, d1));
                    // Keyed by room Id, so each staircase room contributes one entry.
                    stairsRunCurves.Add(room.Id, opaPoints);
                }
            }
            return stairsRunCurves;
        }
        /// <summary>
        /// 获取选中楼梯的包络线
        /// </summary>
        public static List<Curve> GetStairsCurve(Autodesk.Revit.DB.Architecture.Stairs stair1)
        {
            var post = new List<Curve>();
            // A failure on any run is recorded in cathMessage. The caller then gets whatever paths were
            // collected before it, possibly an empty list, which the caller skips.
            try
            {
                var stairsRuns = stair1.GetStairsRuns().ToList();
                foreach (var stairsRunId in stairsRuns)
                {
                    var run = Doc.GetElement(stairsRunId) as Autodesk.Revit.DB.Architecture.StairsRun;
                    var curveLoop = run.GetStairsPath();
                    var curveLines = new List<Autodesk.Revit.DB.Curve>();
                    foreach (var curve in curveLoop)
                    {
                        curveLines.Add(curve);
                    }
                    post.AddRange(curveLines);
                }
            }
            catch (Exception ex)
            {
                cathMessage.AppendLine(ex.Message);
            }
            return post;
        }

        /// <summary>
        /// Tries every ordered pair of entities that are not lift walls, crossing each remaining
        /// curve of one with each remaining curve of the other. For intersecting pairs it builds a
        /// point offset from their corner into the room. The first point inside the room that
        /// IsPipePoint accepts is returned; otherwise LoopingPipe supplies the result.
        /// </summary>
        public static XYZ getPoint(
    List<RoomCurveAndWallEntity> roomCurveAndWallEntities, Autodesk.Revit.DB.Architecture.Room room, FamilyInstance familyInstance,
    List<ElementId> publicRoomIds, List<ElementId> roomElds, List<FamilyInstance> winInstances, List<ElementId> liftWalls)
        {
            bool found = false;
            XYZ xyz = null;
            // Because i and j each run over the whole list, every pair is tried in both orders.
            // The vector derived from the two lines can therefore differ between the two passes.
            for (int i = 0; i < roomCurveAndWallEntities.Count; i++)
            {
                var entity = roomCurveAndWallEntities[i];
                if (entity.liftOnWall)
                {
                    continue;
                }
                if (entity.RemainCurves != null && entity.RemainCurves.Count > 0)
                {
                    foreach (var remainCurve in entity.RemainCurves)
                    {
                        for (int j = 0; j < roomCurveAndWallEntities.Count; j++)
                        {
                            var entity1 = roomCurveAndWallEntities[j];
                            // Skipping i == j keeps a curve from being paired with its own entity.
                            if (entity1.liftOnWall || i == j)
                            {
                                continue;
                            }
                            if (entity1.RemainCurves != null && entity1.RemainCurves.Count > 0)
                            {
                                foreach (var remainCurve1 in entity1.RemainCurves)
                                {
                                    if (remainCurve.GetLine().GetIntersectionPoint(remainCurve1.GetLine()) != null)
                                    {
                                        // Both curves must be longer than 200 mm, so short wall
                                        // stubs never produce a corner.
                                        if (remainCurve1.Length > JtUnitConversion.MmToFoot(200) && remainCurve.Length > JtUnitConversion.MmToFoot(200))
                                        {
                                            var line = remainCurve.GetLine();
                                            var line1 = remainCurve1.GetLine();
                                            // The lines are passed by reference, so the call may
                                            // alter them before GetVectorByLines reads them on the
                                            // next line.
                                            var point23 = line.UniteInsterLine(ref line, ref line1);
                                            var vector = line.GetVectorByLines(line1);
                                            // The corner is moved 184 mm along the vector from the
                                            // two lines, then set to the height of the room's
                                            // point so it can be tested against the room.
                                            xyz = point23.GetExtendPoint(vector, JtUnitConversion.MmToFoot(184)).UniteZ(room.GetPoint().Z);
                                            // A candidate outside the room is dropped and the
                                            // search goes on with the next curve pair.
                                            if (room.IsPointInRoom(xyz))
                                            {
                                                // The first candidate that passes IsPipePoint stops
                                                // every enclosing loop through the chain of found
                                                // checks below.
                                                bool isPipePoint = IsPipePoint(AutoPlaceFireHydrantCmd.Doc, xyz, familyInstance, room, null);
                                                if (isPipePoint)
                                                {
                                                    found = true;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }

                                if (found)
                                { break; }
                            }
                        }
                        if (found)
                        { break; }
                    }

                    if (found)
                    { break; }
                }
            }

            // When nothing passed, xyz may still hold the last rejected candidate, and it is
            // replaced here by the result of LoopingPipe.
            if (!found)
            {
                xyz = LoopingPipe(room, publicRoomIds, roomElds, winInstances, liftWalls);
            }

            return xyz;
        }
    }
}
