/*
 * Places fire hydrant cabinet families on building levels and works out the wall boundary lines
 * that face into a group of rooms. CreateInstanceBesen activates two family symbols once. For each
 * requested point it finds the containing room, takes the room boundary line nearest the cabinet's
 * box lines, and places the instance facing against that line's room vector. GetInSideBounds calls
 * GetMaxCurves to collect per-room wall side curves and filters them through SetCurves. It then
 * uses GetHollowRooms to find other rooms enclosed by the result and appends their inner curves.
 * Inside GetMaxCurves, open line ends are paired with GetPointLineByPoint, and the lines are
 * reconciled with ChangeLine before being joined.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using System.Collections.Generic;
using System;
using ObnoRex.RevitCommon.FrameworkModule.JtRevit;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System.Text;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using Autodesk.Revit.DB.Plumbing;
using System.Linq;
namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils
{
    public static partial class FireHydrantUtil
    {
        /// <summary>
        /// 创建系统
        /// </summary>
        /// <param name="guiEntitys"></param>
        ///  <param name="Doc"></param>
        public static void CreateInstanceBesen(Document Doc, ExternalCommandData commandData, List<AutoPlaceFireHydrantEntity> autoPlaceFireHydrantEntitys, out StringBuilder userMessage, out StringBuilder cathMessage)
        {
            // Both builders are created before the try block so the out parameters are assigned
            // even when an exception is caught below.
            userMessage = new StringBuilder();
            cathMessage = new StringBuilder();
            try
            {
                // The vertical cabinet symbol is found by category and one name, while the
                // horizontal one is found by category with two name arguments.
                FamilySymbol familySymbolFireHydrantBesen_Vertical = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_FireAlarmDevices, "消火栓箱");
                FamilySymbol familySymbolFireHydrantBesen_Horizontal = WaterFamilySymbol.GetSymbolByCategoryByName(Doc, BuiltInCategory.OST_FireAlarmDevices, "700", "消防柜");
                // Revit requires a FamilySymbol to be activated inside a transaction before
                // instances of it are placed, so both are activated once here, ahead of the
                // placement loop.
                using (Transaction trans = new Transaction(Doc, "Transaction"))
                {
                    trans.Start();
                    JtTransaction.HandleError(trans);
                    if (!familySymbolFireHydrantBesen_Vertical.IsActive)
                        familySymbolFireHydrantBesen_Vertical.Activate();
                    if (!familySymbolFireHydrantBesen_Horizontal.IsActive)
                        familySymbolFireHydrantBesen_Horizontal.Activate();
                    trans.Commit();
                }
                // Each entity carries a level id and a list of points, and each point has a type
                // tag and box lines.
                foreach (var item in autoPlaceFireHydrantEntitys)
                {
                    var level = Doc.GetElement(item.LevelId) as Level;
                    // The plan view is looked up by name on this level and is used only to gather
                    // the candidate rooms for this entity's points.
                    var viewPlan = level.GetViewPlan(Doc, null, "给排水建模平面");
                    var levelHeight = level.Elevation;
                    var publicRoom = GetPublicRooms(Doc, viewPlan);
                    foreach (var itemi in item.XyzsAndType)
                    {
                        var xyz = itemi.XYZ;
                        FamilySymbol familySymbol = null;
                        // The tag "familySymbolUtensil" selects the horizontal symbol and
                        // "familySymbol" selects the vertical one; any other tag leaves
                        // familySymbol null when CreateInstance is called.
                        if (itemi.Type.Equals("familySymbolUtensil"))
                        {
                            familySymbol = familySymbolFireHydrantBesen_Horizontal;
                        }
                        else if (itemi.Type.Equals("familySymbol"))
                        {
                            familySymbol = familySymbolFireHydrantBesen_Vertical;
                        }
                        Room fireRoom = null;
                        foreach (Room unitRoom in publicRoom)
                        {
                            // The point's Z is replaced by the room point's Z, so containment is
                            // tested at the room's height rather than at the point's own
                            // elevation; the first matching room wins.
                            if (unitRoom.IsPointInRoom(xyz.UniteZ(unitRoom.GetPoint().Z)))
                            {
                                fireRoom = unitRoom;
                                break;
                            }
                        }
                        if (fireRoom == null)
                        {
                            // Used only when no public room contains the point.
                            fireRoom = GetFireRoom(Doc, publicRoom, xyz, commandData);
                        }
                        // Box lines and room curves are both flattened to the level elevation so
                        // the nearest-line search compares them in one plane.
                        var boxLines = GetInstanceLines(itemi.BoxLines);
                        WaterLine.SetCurvesZ(boxLines, levelHeight);
                        // The room boundary curves are merged into one collection before
                        // flattening and conversion to lines.
                        var roomCurves = fireRoom.GetCurve().MergeCollection();
                        WaterLine.SetCurvesZ(roomCurves, levelHeight);
                        var roomLines = WaterLine.GetLinesByCurves(roomCurves);
                        // The room line nearest the box lines is treated as the wall the cabinet
                        // sits on, and its room vector gives the facing direction.
                        var roomLine = GetnearLine(boxLines, roomLines);
                        var vector = WaterLine.GetVectorByRoom(roomLine, fireRoom);
                        FamilyInstance instance = null;
                        // Each placement is committed in its own transaction, so instances placed
                        // earlier remain if a later point throws.
                        using (Transaction trans = new Transaction(Doc, "Transaction"))
                        {
                            trans.Start();
                            JtTransaction.HandleError(trans);
                            // The negated room vector is passed as the instance direction.
                            instance = CreateInstance(Doc, xyz, level, vector.Negate(), familySymbol);
                            trans.Commit();
                        }
                        // A null result only records a per-level message, and the loop continues
                        // with the next point.
                        if (instance == null)
                            userMessage.AddLine(level.Name + "未找到房间布置消火栓");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole placement loop, including remaining entities; the
                // user gets a generic message and the exception text goes to cathMessage.
                userMessage.AddLine("消火栓创建失败");
                cathMessage.AddLine(ex.ExceptionMessage());
            }
        }
        /// <summary>
        /// 获取房间面向户内侧线段
        /// </summary>
        /// <param name="rooms"></param>
        /// <param name="inOutType"></param>
        /// <param name="Doc"></param>
        /// <param name="commandData"></param>
        /// <returns></returns>
        public static List<Curve> GetInSideBounds(List<Room> rooms, InOutType inOutType, Document Doc, ExternalCommandData commandData)
        {
            // The walls returned through innerWalls are not used by this method.
            var resultCurves = GetMaxCurves(rooms, inOutType, Doc, commandData, out List<Wall> innerWalls);
            // The level comes from the first room, so an empty rooms list makes First() throw
            // InvalidOperationException.
            Level level = Doc.GetElement(rooms.First().LevelId) as Level;
            var ckLines = new List<Line>();
            resultCurves.ForEach(x => ckLines.Add(x.GetLine()));
            // The curves are reduced to the lines SetCurves keeps, based on the layout in this
            // level's plan view.
            resultCurves = SetCurves(ckLines, level, Doc);
            // Rooms outside the input list whose location point lies inside the polygon of the
            // current curves count as hollow areas.
            var hollowRooms = GetHollowRooms(resultCurves, level.GetViewPlan(Doc), rooms, Doc);
            if (hollowRooms.Count > 0)
            {
                // Hollow rooms are always processed with InOutType.内侧, whatever inOutType was
                // requested, and their lines are appended without passing through SetCurves.
                var newLines = GetMaxCurves(hollowRooms, InOutType.内侧, Doc, commandData, out List<Wall> wallsHh);
                resultCurves.AddRange(newLines);
            }
            return resultCurves;
        }
        /// <summary>
        /// 获取房间面向户内侧线段
        /// </summary>
        /// <param name="rooms"></param>
        /// <param name="inOutType"></param>
        /// <param name="Doc"></param>
        /// <param name="commandData"></param>
        /// <returns></returns>
        public static List<Curve> GetMaxCurves(List<Room> rooms, InOutType inOutType, Document Doc, ExternalCommandData commandData, out List<Wall> innerWalls)
        {
            // Collects walls for which no curve could be produced for a room.
            innerWalls = new List<Wall>();
            var curveWallDic = new Dictionary<Curve, Wall>();
            //获取墙线集合
            foreach (var room in rooms)
            {
                // elementIds is reset per room, so a wall shared by two rooms can contribute one
                // curve for each room but only one within a room.
                var walls = room.GetBoundsIsWall(Doc).MergeCollection();
                var elementIds = new List<ElementId>();
                foreach (var wall in walls)
                {
                    if (elementIds.IsContains(wall.Id))
                        continue;
                    elementIds.Add(wall.Id);
                    Curve curve = null;
                    // With 内侧 the inner curve is used directly. Otherwise the 外侧 curve is taken
                    // only when the wall also yields a 内侧 curve for this room, so a wall without
                    // an inner side goes to innerWalls.
                    if (inOutType == InOutType.内侧)
                    {
                        curve = wall.GetInOutCurve(commandData, Doc, room, InOutType.内侧);
                    }
                    else
                    {
                        var innerCurve = wall.GetInOutCurve(commandData, Doc, room, InOutType.内侧);
                        if (innerCurve != null)
                            curve = wall.GetInOutCurve(commandData, Doc, room, InOutType.外侧);
                    }
                    if (curve == null)
                        innerWalls.Add(wall);
                    else
                        curveWallDic.Add(curve, wall);
                }
            }
            //去掉同一墙上不共线的线段
            var isRecurves = new List<Curve>();
            // Pairwise pass over all curves: when two different curves come from the same wall,
            // are both lines and are not collinear, both are marked for removal. Curves already
            // marked are skipped.
            foreach (var keyValue in curveWallDic)
            {
                var curve = keyValue.Key;
                var wallId = keyValue.Value.Id;
                if (isRecurves.IsContains(curve))
                    continue;
                foreach (var keyValue2 in curveWallDic)
                {
                    var curveF = keyValue2.Key;
                    var wallFlo2Id = keyValue2.Value.Id;
                    if (isRecurves.IsContains(curveF))
                        continue;
                    // A 0.01 tolerance skips comparing a curve with itself or with a
                    // near-identical curve.
                    if (curve.IsEqual(curveF, 0.01))
                        continue;
                    if (wallId.IsEquals(wallFlo2Id))
                    {
                        var lineOne = curve as Line;
                        if (lineOne != null)
                        {
                            var lineTwo = curveF as Line;
                            if (lineTwo != null)
                            {
                                if (!lineOne.IsCollinear(lineTwo))
                                {
                                    isRecurves.Add(curve);
                                    isRecurves.Add(curveF);
                                }
                            }
                        }
                    }
                }
            }
            // Removal happens after the scan because changing a Dictionary while enumerating it
            // throws.
            foreach (var item in isRecurves)
            {
                curveWallDic.Remove(item);
            }
            var level = Doc.GetElement(rooms.First().LevelId) as Level;
            var levelHeight = level.Elevation;
            // The surviving curves are flattened to the level elevation, and ckLines is built from
            // them in the same order. That keeps line indices in ckLines valid as indices into
            // curves.
            var curves = curveWallDic.Keys.ToList().UniteZ(levelHeight);
            var ckLines = new List<Line>();
            curves.ForEach(x => ckLines.Add(x.GetLine()));
            // For 递增 entries only the first point of each value is registered, while for 递减
            // entries every point is. Together they map candidate open endpoints to the line they
            // belong to.
            var graduallyChangeLines = ckLines.GetTypeLines(ConnectType.递增);
            var lyingGraduallyChangeLines = ckLines.GetTypeLines(ConnectType.递减);
            var pointAcLines = new Dictionary<XYZ, Line>();
            foreach (var keyValue in graduallyChangeLines)
            {
                pointAcLines.Add(keyValue.Value.First(), keyValue.Key);
            }
            foreach (var keyValue in lyingGraduallyChangeLines)
            {
                foreach (var item in keyValue.Value)
                {
                    pointAcLines.Add(item, keyValue.Key);
                }
            }
            // Records endpoints that have already been paired, so each pair is joined once.
            var circulePoints = new List<XYZ>();
            foreach (var item in pointAcLines)
            {
                var point = item.Key;
                var line = item.Value;
                // Endpoints are paired only when they are mutually nearest. For example, if A and
                // B are 100 mm apart and C is 300 mm from B, then A↔B pair; C's nearest is B, but
                // B's nearest is A, so C is not paired with B.
                GetPointLineByPoint(point, pointAcLines, out XYZ nearPoint, out Line nearLine);
                GetPointLineByPoint(nearPoint, pointAcLines, out XYZ nearPoint2, out Line nearLine2);
                if (nearPoint2.IsEqual(point))
                {
                    if (circulePoints.IsContains(point))
                        continue;
                    circulePoints.Add(point);
                    // Once point is recorded, an already recorded nearPoint skips the join.
                    if (circulePoints.IsContains(nearPoint))
                        continue;
                    circulePoints.Add(nearPoint);
                    // Indices are taken before any edit; lines added in the parallel branch are
                    // appended at the end, so earlier indices stay valid.
                    var curveId = WaterLine.GetLineIndex(line, ckLines);
                    var nearCurveId = WaterLine.GetLineIndex(nearLine, ckLines);
                    // Each line is swapped for the current curve that overlaps it collinearly, so
                    // edits made by earlier pairs are built on rather than overwritten with stale
                    // geometry.
                    ChangeLine(curves, ref line);
                    ChangeLine(curves, ref nearLine);
                    if (line.IsParallel(nearLine))
                    {
                        //平行情况
                        if (line.IsCollinear(nearLine))
                        {
                            //共线情况
                            var farPoint = point.GetFarPointByPoint(line.Tessellate().ToList());
                            // If the far end already coincides with nearPoint within 0.7 mm, no
                            // line is built, which avoids creating a degenerate line.
                            if (farPoint.IsEqual(nearPoint, JtUnitConversion.MmToFoot(0.7)))
                            {
                                continue;
                            }
                            // Collinear gap: the line is rebuilt from its end farthest from point
                            // out to nearPoint, bridging the gap.
                            curves[curveId] = Line.CreateBound(farPoint, nearPoint);
                        }
                        else
                        {
                            // Parallel offset lines: a 3-foot probe is cast from point along the
                            // first perpendicular direction. Its intersection with nearLine
                            // becomes the end of a new connector line, and nearLine is rebuilt
                            // from its far end to that intersection.
                            var vectors = line.Direction.GetNormal().GetVertical();
                            var virtualLine = Line.CreateBound(point, point.GetExtendPoint(vectors.First(), 3));
                            var interPoint = virtualLine.GetInterPoint(nearLine);
                            curves.Add(Line.CreateBound(point, interPoint));
                            var farPoint = interPoint.GetFarPointByPoint(nearLine.Tessellate().ToList());
                            curves[nearCurveId] = Line.CreateBound(farPoint, interPoint);
                        }
                    }
                    else
                    {
                        // Non-parallel lines: both are rebuilt from their ends farthest from the
                        // intersection to the intersection itself, forming a corner.
                        var interPoint = line.GetInterPoint(nearLine);
                        var farPoint = interPoint.GetFarPointByPoint(line.Tessellate().ToList());
                        var farPoint2 = interPoint.GetFarPointByPoint(nearLine.Tessellate().ToList());
                        curves[curveId] = Line.CreateBound(farPoint, interPoint);
                        curves[nearCurveId] = Line.CreateBound(farPoint2, interPoint);
                    }
                }
            }
            SplitRectangle.HandleCurves(curves);
            ckLines = new List<Line>();
            curves.ForEach(x => ckLines.Add(x.GetLine()));
            // After HandleCurves the lines are reclassified, and the lines reported under 递减 are
            // dropped from the result.
            var lyingGraduallyChangeLines2 = ckLines.GetTypeLines(ConnectType.递减);
            //删除垂直方面多余的横线
            foreach (var item in lyingGraduallyChangeLines2)
            {
                curves.Remove(item.Key);
            }
            return curves;
        }
        /// <summary>
        /// 按平面图上布置的类型整理线段
        /// </summary>
        /// <param name="ckLines"></param>
        /// <param name="level"></param>
        /// <param name="Doc"></param>
        /// <returns></returns>
        public static List<Curve> SetCurves(List<Line> ckLines, Level level, Document Doc)
        {
            var ckCurves = new List<Curve>();
            // Only the gradualChangeLines output is returned, converted to curves.
            ckLines.GetTypeLinesByGroup(Doc, level.GetViewPlan(Doc), out List<Line> gradualChangeLines, out List<List<Line>> allCollinearLines);
            ckCurves = new List<Curve>();
            gradualChangeLines.ForEach(x => ckCurves.Add(x));
            return ckCurves;
        }
        /// <summary>
        /// 获取距离某点最近的点及其所在线段
        /// </summary>
        /// <param name="basePoint"></param>
        /// <param name="pointAcLines"></param>
        /// <returns></returns>
        public static void GetPointLineByPoint(XYZ basePoint, Dictionary<XYZ, Line> pointAcLines,
            out XYZ getNearPoint, out Line getNearLine)
        {
            // Both outputs stay null when no key differs from basePoint. Ties keep the first point
            // found, because the comparison is strict.
            getNearPoint = null;
            getNearLine = null;
            var nearDiss = double.MaxValue;
            foreach (var item in pointAcLines)
            {
                var curPo = item.Key;
                // Skips basePoint itself and any point equal to it.
                if (basePoint.IsEqual(curPo))
                    continue;
                var dis = basePoint.DistanceTo(curPo);
                if (dis < nearDiss)
                {
                    nearDiss = dis;
                    getNearPoint = curPo;
                    getNearLine = item.Value;
                }
            }
        }
        /// <summary>
        /// 获取和线段共线且重叠的线
        /// </summary>
        /// <param name="ckCurves"></param>
        /// <param name="baseLine"></param>
        /// <returns></returns>
        public static void ChangeLine(List<Curve> ckCurves, ref Line baseLine)
        {
            // baseLine is replaced by the first collinear curve that overlaps it; if none does, it
            // is left unchanged.
            foreach (var item in ckCurves)
            {
                var curLine = item.GetLine();
                if (curLine.IsCollinear(baseLine))
                {
                    var overlappingCurves = item.GetOverlappingCurve(baseLine);
                    if (overlappingCurves != null)
                    {
                        baseLine = item.GetLine();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 查找平面图中空心区域
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="viewPlan"></param>
        /// <returns></returns>
        public static List<Room> GetHollowRooms(List<Curve> curves, ViewPlan viewPlan, List<Room> unitRooms, Document Doc)
        {
            var hollowRooms = new List<Room>();
            var alwasIds = unitRooms.Select(x => x.Id).ToList();
            var filters = new Type[] { typeof(SpatialElement) };
            // Collects the plan view's spatial elements, keeps Rooms only, and excludes the input
            // unit rooms.
            var rooms = Doc.GetFilter(filters, viewPlan.Id).OfType<Room>().Where(x => !alwasIds.IsContains(x.Id)).ToList();
            foreach (var room in rooms)
            {
                // A room counts as hollow when its location point lies inside the polygon formed
                // by curves.
                if (room.GetPoint().IsInPolygon(curves))
                {
                    hollowRooms.Add(room);
                }
            }
            return hollowRooms;
        }
    }
}
