/*
 * Finds where room boundary segments coincide with dividing curves, then tries to place one fire
 * hydrant family instance along such a segment. GetPlaceEntity picks the dividing curves according
 * to restPlace and matches them to the room's curve-and-wall entities. It trims each matched
 * entity's RemainCurves to the part that lies under a dividing curve, and reports a dividing curve
 * that matched nothing. HalfSpaceOpen walks one entity's remaining curves and walls and creates a
 * trial instance inside a transaction group. It rejects a try whose outline meets door lines or
 * the unmatched curve's arc, and keeps the first accepted try with its pipe and looping points.
 * Both methods rely on the shared static restPlace, Doc, document and Z.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.RevitCommon.Command;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.ui;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.EntityModule;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class AutoPlaceFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// 文档
        /// </summary>

        /// <summary>
        /// 获取消火栓安放的实体
        /// </summary>
        /// <param name="room"></param>
        /// <param name="level"></param>
        /// <param name="winInstances"></param>
        /// <param name="noAdjoinCurve"></param>
        /// <param name="getDoorWindows"></param>
        /// <returns></returns>
        public static List<RoomCurveAndWallEntity> GetPlaceEntity(Room room, Level level,
            List<FamilyInstance> winInstances, out Curve noAdjoinCurve, out List<FamilyInstance> getDoorWindows,
            out List<RoomCurveAndWallEntity> roomCurveAndWallEntities)
        {
            // Stays null when the dividing-curve step reports a message, so in that case callers
            // get null rather than an empty list.
            List<RoomCurveAndWallEntity> repeatCurves = null;
            noAdjoinCurve = null;
            getDoorWindows = null;
            roomCurveAndWallEntities = null;
            StringBuilder stringBuilder = new StringBuilder();
            List<Curve> curvesByStatus = new List<Curve>();
            // When restPlace is 0 the dividing curves come from HalfSpaceCurves; any other value
            // takes them from AccessPlatform. Either call replaces stringBuilder with its own
            // message builder.
            if (restPlace == 0)
            {
                //获取分隔线
                curvesByStatus = FireHydrantUtil.HalfSpaceCurves(room, level, Doc, Z, out stringBuilder);
            }
            else
            {
                //不移动临空面
                StringBuilder tipMessage;
                // tipMessage is discarded; only stringBuilder decides whether the method goes on.
                curvesByStatus = FireHydrantUtil.AccessPlatform(room, Doc, Z, out tipMessage, out stringBuilder);
            }


            // Any text in stringBuilder skips the matching, which leaves every out parameter and
            // the return value null.
            if (stringBuilder.Length == 0)
            {
                // The room's doors and windows, taken from the caller's winInstances, feed the
                // entity builder and are also handed back to the caller.
                getDoorWindows = room.GetDoorWindows(winInstances);

                //获取分隔线和墙关系
                roomCurveAndWallEntities =
                    FireHydrantUtil.FillRoomCurveAndWallEntity(document, room, getDoorWindows, null, Z);

                //Get repeatCurves
                repeatCurves = new List<RoomCurveAndWallEntity>();
                // Each dividing curve is compared with every entity. One curve may match several
                // entities, and one entity may be matched, and so added to the result, more than
                // once.
                foreach (Curve curve in curvesByStatus)
                {
                    Line line1 = curve.GetLine();
                    bool has = false;
                    foreach (RoomCurveAndWallEntity roomCurveAndWallEntity in roomCurveAndWallEntities)
                    {
                        // A match needs parallel lines less than 0.1 internal units apart. In
                        // Revit's feet that is about 30 mm, so a dividing curve lying along a
                        // boundary edge counts as that edge.
                        if (line1.IsParallel(roomCurveAndWallEntity.Line) &&
                            roomCurveAndWallEntity.Line.GetDistance(line1) < 0.1)
                        {
                            // has is set even when the entity has no remaining curves. Such an
                            // entity still keeps the curve from being reported as unmatched, but
                            // it is not added to the result.
                            has = true;
                            List<Curve> orLines = new List<Curve>();
                            if (roomCurveAndWallEntity.RemainCurves != null &&
                                roomCurveAndWallEntity.RemainCurves.Count > 0)
                            {
                                foreach (Curve remainCurve in roomCurveAndWallEntity.RemainCurves)
                                {
                                    Line remainCurveLine = remainCurve.GetLine();
                                    // Any exception from ToLineVector is swallowed. distanceVector
                                    // then stays null and this curve goes to the projection branch
                                    // below.
                                    XYZ distanceVector = null;
                                    try
                                    {
                                        distanceVector = line1.ToLineVector(remainCurveLine);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    Line movedLine = null;
                                    if (distanceVector == null)
                                    {
                                        // Without a vector, both ends of the remaining curve are
                                        // projected onto the dividing line. The overlap of that
                                        // projected span with the dividing line is kept, so the
                                        // result lies on the dividing line itself.
                                        XYZ point1 = remainCurveLine.GetEndPoint(0).GetProject(line1);
                                        XYZ point2 = remainCurveLine.GetEndPoint(1).GetProject(line1);
                                        var line2 = Line.CreateBound(point1, point2);
                                        //获取主线重合的边
                                        movedLine = JtLine.GetOverlappingLine(line1, line2);
                                    }
                                    else
                                    {
                                        // With a vector, the dividing line is shifted along
                                        // distanceVector by the gap between the two parallel lines
                                        // and its overlap with the remaining curve is taken there.
                                        // The result therefore lies where the remaining curve is.
                                        var distance = line1.GetDistance(remainCurveLine);
                                        var movedLine1 = line1.Move(distanceVector, distance);
                                        movedLine = JtLine.GetOverlappingLine(movedLine1, remainCurveLine);
                                    }

                                    // A null overlap means the two spans share no length, and that
                                    // remaining curve is dropped.
                                    if (movedLine != null)
                                    {
                                        orLines.Add(movedLine);
                                    }
                                }

                                // Clear empties the old list object itself before the property is
                                // pointed at the trimmed list, so any other holder of the old list
                                // also sees it empty. When no overlap was found the entity ends
                                // with an empty list but is still returned.
                                roomCurveAndWallEntity.RemainCurves.Clear();
                                roomCurveAndWallEntity.RemainCurves = orLines;
                                repeatCurves.Add(roomCurveAndWallEntity);
                            }
                        }
                    }

                    // When several dividing curves match nothing, the last one checked is the one
                    // reported.
                    if (!has)
                    {
                        noAdjoinCurve = curve;
                    }
                }
            }
            return repeatCurves;
        }

        /// <summary>
        /// Tries to place one hydrant along the given entity's remaining curves and reports through
        /// ref parameters. placeXyz ends non-null, and fireHydrantClass is replaced, only on an
        /// accepted try. lines holds the outline of the last trial instance, even one that was
        /// rolled back. singleOrDoube values 1 and 3 choose how LoopingPipeXyz is found; other
        /// values leave it null.
        /// </summary>
        public static void HalfSpaceOpen(RoomCurveAndWallEntity roomCurveAndWallEntity,
            ref XYZ placeXyz, bool symbolType, int singleOrDoube, ref List<Line> lines,
            List<Line> doorLines1, FamilySymbol familySymbol,
            Curve noAdjoinCurve, ref FireHydrantClass fireHydrantClass,
            List<RoomCurveAndWallEntity> roomCurveAndWallEntities,
            Room room, List<FamilyInstance> winInstances,
            List<ElementId> liftWalls, List<ElementId> publicRoomIds,
            List<ElementId> roomElds)
        {
            FamilyInstance instance = null;
            Level level = room.Level;
            // A null or empty RemainCurves list means nothing is tried and every ref output stays
            // as passed in.
            if (roomCurveAndWallEntity.RemainCurves != null && roomCurveAndWallEntity.RemainCurves.Count > 0)
            {
                foreach (Curve remainCurve in roomCurveAndWallEntity.RemainCurves)
                {
                    // Curves of 900 mm or less are skipped; 900 mm is about 2.95 ft in Revit's
                    // internal units.
                    if (remainCurve.Length > 900.MmToFoot())
                    {
                        XYZ point = remainCurve.GetEndPoint(0);
                        XYZ point1 = remainCurve.GetEndPoint(1);

                        // Every wall behind the entity is tried in turn until one gives an
                        // accepted placement.
                        foreach (ElementId wallId in roomCurveAndWallEntity.Walls)
                        {
                            // The wall's location curve is taken as a line. Both ends of the
                            // remaining curve are projected onto it so the cases below can test
                            // which end lies over the wall segment.
                            Wall wall = document.GetElement(wallId) as Wall;
                            Line wallLine = wall.GetCurve().GetLine();
                            XYZ wallPoint = point.GetProject(wallLine);
                            XYZ wallPoint1 = point1.GetProject(wallLine);

                            //裁剪的部分
                            XYZ finalPoint = null;
                            XYZ extendDir = null;
                            XYZ cutDir = null;

                            bool isEnd = false;
                            // A wall is used only when it overlaps the remaining curve by more
                            // than 700 mm. For a shorter overlap none of the four cases runs and
                            // placeXyz is left as it was.
                            Line overlappingLine = WaterLine.GetOverlappingLine2(wallLine, remainCurve.GetLine());
                            if (overlappingLine != null && overlappingLine.Length > 700.MmToFoot())
                            {
                                // project is the remaining curve moved to the wall's height, so
                                // that the wall's ends can be projected onto it in the same plane.
                                Line project = remainCurve.GetLine().UniteZ(wallPoint.Z);
                                XYZ projectPointa = wallLine.GetEndPoint(0).GetProject(project);
                                XYZ projectPointb = wallLine.GetEndPoint(1).GetProject(project);

                                // The four cases are tried in order and the first whose point lies
                                // on its segment wins: the curve's start over the wall, the
                                // curve's end over the wall, the wall's start over the curve, then
                                // the wall's end over the curve. In each case cutDir points from
                                // the curve side toward the wall and is passed to CreateInstance.
                                if (wallPoint.IsInLine(wallLine))
                                {
                                    // Direction from the curve's start, lifted to the wall's
                                    // height, toward its projection on the wall.
                                    cutDir =
                                        Line.CreateBound(point.UniteZ(wallPoint.Z), wallPoint)
                                            .Direction.GetNormal();
                                    var nonCoveredLine = Line.CreateBound(wallPoint, wallPoint1);
                                    extendDir = nonCoveredLine.Direction.GetNormal();
                                    // The start case always places the hydrant 630 mm (about 2.07
                                    // ft) from the curve start along the wall. It is the only case
                                    // that sets isEnd, which allows one retry from the other end.
                                    placeXyz = point.GetExtendPoint(extendDir, 630.MmToFoot());
                                    isEnd = true;
                                    finalPoint = point;
                                }
                                else if (wallPoint1.IsInLine(wallLine))
                                {
                                    cutDir =
                                        Line.CreateBound(point1.UniteZ(wallPoint.Z), wallPoint1)
                                            .Direction.GetNormal();
                                    var lineSource = Line.CreateBound(wallPoint1, wallPoint);
                                    extendDir = lineSource.Direction.GetNormal();
                                    // A long span puts the hydrant at its midpoint: a 1500 mm span
                                    // places it 750 mm from point1. A 1000 mm span is at most 1100
                                    // mm and uses the fixed 630 mm instead.
                                    if (lineSource.Length > 1100.MmToFoot())
                                    {
                                        placeXyz = point1.GetExtendPoint(extendDir, lineSource.Length / 2);
                                    }
                                    else
                                    {
                                        placeXyz = point1.GetExtendPoint(extendDir, 630.MmToFoot());
                                    }

                                    finalPoint = point1;
                                }
                                else if (projectPointa.IsInLine(project))
                                {
                                    // Here the wall's start lies inside the curve's span. The span
                                    // runs from the projection of that wall end toward the
                                    // projection of the other wall end, and the same
                                    // midpoint-or-630 rule applies.
                                    cutDir =
                                        Line.CreateBound(projectPointa, wallLine.GetEndPoint(0))
                                            .Direction.GetNormal();
                                    var line = Line.CreateBound(projectPointa, projectPointb);
                                    extendDir = line.Direction.GetNormal();
                                    if (line.Length > 1100.MmToFoot())
                                    {
                                        placeXyz = projectPointa.GetExtendPoint(extendDir, line.Length / 2);
                                    }
                                    else
                                    {
                                        placeXyz = projectPointa.GetExtendPoint(extendDir, 630.MmToFoot());
                                    }

                                    finalPoint = projectPointa;
                                }
                                else if (projectPointb.IsInLine(project))
                                {
                                    // Mirror of the previous case, starting from the wall's end
                                    // point instead.
                                    cutDir =
                                        Line.CreateBound(projectPointb, wallLine.GetEndPoint(1))
                                            .Direction.GetNormal();
                                    var spanLine = Line.CreateBound(projectPointb, projectPointa);
                                    extendDir = spanLine.Direction.GetNormal();

                                    if (spanLine.Length > 1100.MmToFoot())
                                    {
                                        placeXyz = projectPointb.GetExtendPoint(extendDir, spanLine.Length / 2);
                                    }
                                    else
                                    {
                                        placeXyz = projectPointb.GetExtendPoint(extendDir, 630.MmToFoot());
                                    }
                                    finalPoint = projectPointb;
                                }
                            }

                            // Each pass of this loop is one placement try. It runs at most twice,
                            // and the second pass happens only after a start-case try was
                            // rejected.
                            if (placeXyz != null)
                            {
                                int addNumber = 0;
                                while (true)
                                {
                                    // The group wraps the creating transaction. A rejected try can
                                    // then be rolled back as a whole, which removes the trial
                                    // instance, and an accepted one is merged into a single undo
                                    // step.
                                    using (TransactionGroup transactionGroup = new TransactionGroup(document))
                                    {
                                        transactionGroup.Start("Transaction");
                                        var offsetAngle = 0.0;
                                        using (Transaction transaction = new Transaction(document))
                                        {
                                            transaction.Start("Transaction");
                                            transaction.HandleError();
                                            // The instance must be committed before its facing,
                                            // connectors, outline and room can be read below.
                                            instance = FireHydrantUtil.CreateInstance(document, placeXyz, level,
                                                cutDir, true, familySymbol, ref offsetAngle);
                                            transaction.Commit();
                                        }

                                        // The facing direction is kept so that connectors pointing
                                        // the same way as the front can be excluded later.
                                        XYZ fireHydrantXyz = instance.FacingOrientation.GetNormal();
                                        // symbolType chooses the outline used for collision tests:
                                        // lines of the named line style taken from the family, or
                                        // otherwise the instance's box lines.
                                        if (symbolType)
                                        {
                                            var lineStyleNames = new List<string>();
                                            lineStyleNames.Add("大风_单双栓专用线");
                                            lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(document,
                                                instance, lineStyleNames, "辅助线");
                                        }
                                        else
                                        {
                                            lines = instance.GetBoxLines(document);
                                        }

                                        // All outline lines are set to the shared Z so that they
                                        // can be compared with the door lines in one plane.
                                        WaterLine.SetCurvesZ(lines, Z);

                                        // A try is blocked when the outline crosses any door line.
                                        // Failing that, it is also blocked when the instance's
                                        // insertion point falls inside one of the groups that
                                        // CombinationLine builds from the door lines.
                                        bool isInterSect = WaterLine.IsIntersetLines(lines, doorLines1);

                                        if (!isInterSect)
                                        {
                                            List<List<Line>> lineses = doorLines1.CombinationLine();
                                            foreach (List<Line> lines1 in lineses)
                                            {
                                                var insertPoint = instance.GetPoint().UniteZ(Z);
                                                bool isIn = insertPoint.IsInPolygon(lines1.GetCurvesByLines());
                                                if (isIn)
                                                {
                                                    isInterSect = true;
                                                    break;
                                                }
                                            }
                                        }

                                        //Judge is exist distance adjoin line
                                        bool isGorwRedLine = false;
                                        // When restPlace is 2 the unmatched-curve check is skipped
                                        // entirely.
                                        if (restPlace != 2)
                                        {
                                            if (!isInterSect)
                                            {
                                                // The arc is centred on the point that GetEvaluate
                                                // gives on the unmatched curve, with a radius of
                                                // half that curve's length. For a 2000 mm curve the
                                                // radius is 1000 mm, and any outline line touching
                                                // the arc rejects the try.
                                                Arc arc = WaterLine.CreateArc(document,
                                                    noAdjoinCurve.GetEvaluate().UniteZ(Z), noAdjoinCurve.Length / 2);
                                                foreach (Line line in lines)
                                                {
                                                    if (arc.IsIntersect(line))
                                                    {
                                                        isGorwRedLine = true;
                                                        break;
                                                    }
                                                }
                                            }
                                             
                                        }

                                        // Both flags are already computed here, so the single bar
                                        // gives the same result as a short-circuit OR.
                                        if (isInterSect | isGorwRedLine)
                                        {
                                            // Rolling back the group deletes the trial instance.
                                            transactionGroup.RollBack();
                                            if (isEnd)
                                            {
                                                // Retry from the curve's other end, 630 mm back
                                                // along the reversed extend direction. Clearing
                                                // isEnd prevents a third try.
                                                placeXyz = point1.GetExtendPoint(
                                                    extendDir.Negate(), 630.MmToFoot());
                                                isEnd = false;
                                                continue;
                                            }
                                            // A null placeXyz, followed by the break below, tells
                                            // the outer loops to move on to the next wall or
                                            // curve.
                                            placeXyz = null;
                                        }
                                        else
                                        {
                                            List<XYZ> xyzs = new List<XYZ>();
                                            // Pipe connector candidates are those not pointing up
                                            // or down and not facing the same way as the instance
                                            // front.
                                            foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
                                            {
                                                XYZ basisZ = connector.CoordinateSystem.BasisZ;
                                                // An absolute BasisZ.Z between 0.99 and 1 means the
                                                // connector is within roughly eight degrees of
                                                // vertical, so it is skipped.
                                                if (1 >= Math.Abs(basisZ.Z) && 0.99 <= Math.Abs(basisZ.Z))
                                                {
                                                    continue;
                                                }
                                                if (!basisZ.IsVectorsEqual(fireHydrantXyz,false))
                                                {
                                                    xyzs.Add(connector.Origin);
                                                }
                                            }
                                            //开始判断管道连接在哪个方向
                                            XYZ pipeXyz = null;

                                            // a is the pipe point, b the connector direction and c
                                            // the connector that gave a. a stays null when no
                                            // connector passes, and the try is then dropped as a
                                            // blocked cabinet is.
                                            XYZ a = null, b = null, c = null;
                                            // Origins are tried in connector order. The first one
                                            // whose probe clears the door lines becomes the pipe
                                            // point.
                                            foreach (XYZ xyz in xyzs)
                                            {
                                                //获取连接口的Z轴方向
                                                foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
                                                {
                                                    // b is re-read from the connector whose origin
                                                    // matches this point within 0.001 internal units.
                                                    if (xyz.IsEqual(connector.Origin, 0.001))
                                                    {
                                                        b = connector.CoordinateSystem.BasisZ;
                                                        break;
                                                    }
                                                }

                                                //获取当前点的管道点位
                                                c = xyz;
                                                // The probe is a circle of 55 mm radius centred 200
                                                // mm out from the connector along its own direction.
                                                // The circle must not cross the door lines, and the
                                                // connector origin must not lie inside the door
                                                // outline.
                                                var dirPoint = xyz.GetExtendPoint(b, 200.MmToFoot());
                                                Curve curve = JtArc.CreateRound(dirPoint, 55.MmToFoot());
                                                List<Curve> curves = new List<Curve> { curve };
                                                bool isCrocess1 =
                                                    curves.IsCrocess(JtCurve.UniteZ(
                                                        doorLines1.GetCurvesByLines(), xyz.Z));
                                                if (!isCrocess1)
                                                {
                                                    bool isIn = xyz.IsInPolygon(
                                                        doorLines1.UniteZ(xyz.Z),
                                                        false);
                                                    if (!isIn)
                                                    {
                                                        // a is the probe centre, not the connector origin,
                                                        // so the recorded pipe point sits 200 mm out from
                                                        // the connector.
                                                        a = dirPoint;
                                                        break;
                                                    }
                                                }
                                            }

                                            // With no clear connector the try is treated like a
                                            // blocked one: it is rolled back and, in the start
                                            // case only, retried once from the other end. The
                                            // break leaves the loop before the code below would
                                            // build fireHydrantClass.
                                            if (a == null)
                                            {
                                                transactionGroup.RollBack();
                                                if (isEnd)
                                                {
                                                    placeXyz = point1.GetExtendPoint(
                                                        extendDir.Negate(), 630.MmToFoot());
                                                    isEnd = false;
                                                    continue;
                                                }
                                                placeXyz = null;
                                                break;
                                            }

                                            // A new object replaces the caller's one only on an
                                            // accepted try.
                                            fireHydrantClass = new FireHydrantClass();
                                            //获取环网机构点位
                                            if (singleOrDoube == 1)
                                            {
                                                // Single case: a curve longer than 1100 mm takes the
                                                // looping point from the connector origins. A 1500
                                                // mm curve leaves 600 mm over 900 and takes that
                                                // path, while a 1000 mm curve leaves only 100 mm and
                                                // goes to the corner search.
                                                XYZ xyz1 = null;
                                                if (remainCurve.Length - 900.MmToFoot() > 200.MmToFoot())
                                                {
                                                    // Uses the origin that GetFarPointByPoint picks from
                                                    // xyzs relative to a, moved 150 mm along b.
                                                    xyz1 = WaterXyz.GetFarPointByPoint(a, xyzs);
                                                    xyz1 = xyz1.GetExtendPoint(b, 150.MmToFoot());
                                                }
                                                else
                                                {
                                                    // Corner search: look for two remaining curves from
                                                    // different entities, neither on a lift wall nor on
                                                    // this hydrant's own walls, whose lines intersect.
                                                    bool has = false;
                                                    for (int j = 0; j < roomCurveAndWallEntities.Count; j++)
                                                    {
                                                        RoomCurveAndWallEntity roomCurveAndWallEntity1 =
                                                            roomCurveAndWallEntities[j];
                                                        if (roomCurveAndWallEntity1.liftOnWall ||
                                                            roomCurveAndWallEntity1.Walls.IsEquals(
                                                                roomCurveAndWallEntity.Walls))
                                                        {
                                                            continue;
                                                        }

                                                        foreach (Curve remainCurve1 in roomCurveAndWallEntity1.RemainCurves)
                                                        {
                                                            for (int k = 0; k < roomCurveAndWallEntities.Count; k++)
                                                            {
                                                                RoomCurveAndWallEntity roomCurveAndWallEntity2 =
                                                                    roomCurveAndWallEntities[k];
                                                                // Entity k must not be on a lift wall, must differ
                                                                // from j, and must not share this hydrant's walls.
                                                                if (!(roomCurveAndWallEntity2.liftOnWall == false &&
                                                                    j != k) ||
                                                                    roomCurveAndWallEntity2.Walls.IsEquals(
                                                                        roomCurveAndWallEntity.Walls))
                                                                {
                                                                    continue;
                                                                }

                                                                foreach (Curve otherCurve in
                                                                    roomCurveAndWallEntity2.RemainCurves)
                                                                {
                                                                    XYZ intersectionPoint =
                                                                        remainCurve1.GetLine()
                                                                            .GetIntersectionPoint(
                                                                                otherCurve.GetLine());
                                                                    if (intersectionPoint != null)
                                                                    {
                                                                        // Both curves must be longer than 200 mm, which
                                                                        // rules out short stubs meeting at a corner.
                                                                        if (otherCurve.Length >
                                                                            200.MmToFoot() &&
                                                                            remainCurve1.Length >
                                                                            200.MmToFoot())
                                                                        {
                                                                            var line = remainCurve1.GetLine();
                                                                            var otherLine = otherCurve.GetLine();
                                                                            // UniteInsterLine takes both lines by ref and
                                                                            // returns the corner point. The offset direction
                                                                            // then comes from GetVectorByLines on the lines it
                                                                            // leaves.
                                                                            var unitIntersectionPoint =
                                                                                JtLine.UniteInsterLine(
                                                                                    ref line, ref otherLine);
                                                                            var vectorByLines =
                                                                                line.GetVectorByLines(
                                                                                    otherLine);
                                                                            // The looping point sits 184 mm from the corner, at
                                                                            // the height of the room's point, and is accepted
                                                                            // only when it is inside the room. A point outside
                                                                            // leaves has false and the search goes on.
                                                                            xyz1 = unitIntersectionPoint
                                                                                .GetExtendPoint(
                                                                                    vectorByLines,
                                                                                    184.MmToFoot()).
                                                                                UniteZ(
                                                                                    room.GetPoint().Z);
                                                                            if (room.IsPointInRoom(xyz1))
                                                                            {
                                                                                has = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                if (has)
                                                                {
                                                                    break;
                                                                }
                                                            }

                                                            if (has)
                                                            {
                                                                break;
                                                            }
                                                        }

                                                        if (has)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    // When no corner gives a point inside the room, xyz1
                                                    // comes from LoopingPipe instead.
                                                    if (!has)
                                                    {
                                                        xyz1 = LoopingPipe(room, publicRoomIds, roomElds,
                                                            winInstances, liftWalls);
                                                    }
                                                }

                                                fireHydrantClass.LoopingPipeXyz = xyz1;
                                            }
                                            else if (singleOrDoube == 3)
                                            {
                                                // Double case: the looping point starts from the
                                                // first origin other than c, the connector already
                                                // used for a. It is taken at a's height and moved
                                                // 200 mm against b.
                                                XYZ xyz1 = null;
                                                foreach (XYZ xyz in xyzs)
                                                {
                                                    if (!xyz.IsEqual(c, 0.001))
                                                    {
                                                        XYZ uniteZ = xyz.UniteZ(a.Z);
                                                        xyz1 = uniteZ + 200.MmToFoot() * b.Negate();
                                                        break;
                                                    }
                                                }

                                                // The point is checked with the same 55 mm probe.
                                                // statu counts a door-line crossing and containment
                                                // in the door outline, and any nonzero count sends
                                                // it to the same corner search and LoopingPipe
                                                // fallback as the single case.
                                                Curve curve = JtArc.CreateRound(xyz1, 55.MmToFoot());
                                                List<Curve> curves = new List<Curve> { curve };
                                                int statu = 0;
                                                bool isCrocess1 =
                                                    curves.IsCrocess(JtCurve.UniteZ(
                                                        doorLines1.GetCurvesByLines(), xyz1.Z));
                                                if (isCrocess1)
                                                {
                                                    statu++;
                                                }

                                                if (xyz1.IsInPolygon(
                                                        doorLines1.UniteZ(xyz1.Z),
                                                        false))
                                                {
                                                    statu++;
                                                }

                                                if (statu != 0)
                                                {
                                                    bool has = false;
                                                    for (int j = 0; j < roomCurveAndWallEntities.Count; j++)
                                                    {
                                                        RoomCurveAndWallEntity roomCurveAndWallEntity1 =
                                                            roomCurveAndWallEntities[j];
                                                        if (roomCurveAndWallEntity1.liftOnWall ||
                                                            roomCurveAndWallEntity1.Walls.IsEquals(
                                                                roomCurveAndWallEntity.Walls))
                                                        {
                                                            continue;
                                                        }

                                                        foreach (Curve remainCurve1 in roomCurveAndWallEntity1.RemainCurves)
                                                        {
                                                            for (int k = 0; k < roomCurveAndWallEntities.Count; k++)
                                                            {
                                                                RoomCurveAndWallEntity roomCurveAndWallEntity2 =
                                                                    roomCurveAndWallEntities[k];
                                                                if (!(roomCurveAndWallEntity2.liftOnWall == false &&
                                                                    j != k) ||
                                                                    roomCurveAndWallEntity2.Walls.IsEquals(
                                                                        roomCurveAndWallEntity.Walls))
                                                                {
                                                                    continue;
                                                                }

                                                                foreach (Curve otherCurve in
                                                                    roomCurveAndWallEntity2.RemainCurves)
                                                                {
                                                                    XYZ intersectionPoint =
                                                                        remainCurve1.GetLine()
                                                                            .GetIntersectionPoint(
                                                                                otherCurve.GetLine());
                                                                    if (intersectionPoint != null)
                                                                    {
                                                                        if (otherCurve.Length >
                                                                            200.MmToFoot() &&
                                                                            remainCurve1.Length >
                                                                            200.MmToFoot())
                                                                        {
                                                                            var line = remainCurve1.GetLine();
                                                                            var otherLine = otherCurve.GetLine();
                                                                            var unitIntersectionPoint =
                                                                                JtLine.UniteInsterLine(
                                                                                    ref line, ref otherLine);
                                                                            var vectorByLines =
                                                                                line.GetVectorByLines(
                                                                                    otherLine);
                                                                            xyz1 = unitIntersectionPoint
                                                                                .GetExtendPoint(
                                                                                    vectorByLines,
                                                                                    184.MmToFoot()).
                                                                                UniteZ(
                                                                                    room.GetPoint().Z);
                                                                            if (room.IsPointInRoom(xyz1))
                                                                            {
                                                                                has = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                if (has)
                                                                {
                                                                    break;
                                                                }
                                                            }

                                                            if (has)
                                                            {
                                                                break;
                                                            }
                                                        }

                                                        if (has)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    if (!has)
                                                    {
                                                        xyz1 = LoopingPipe(room, publicRoomIds, roomElds,
                                                            winInstances, liftWalls);
                                                    }
                                                }

                                                fireHydrantClass.LoopingPipeXyz = xyz1;

                                                // Only the double case sets IsTransfer, and it
                                                // always sets it to false.
                                                fireHydrantClass.IsTransfer = false;
                                            }
                                            else
                                            {
                                                // Any other singleOrDoube value stores no looping
                                                // point.
                                                fireHydrantClass.LoopingPipeXyz = null;
                                            }

                                            fireHydrantClass.familyInstance = instance;
                                            // VerticalRooms comes from GetListRoom on the room
                                            // that the placed instance reports.
                                            fireHydrantClass.VerticalRooms = GetListRoom(Doc, instance.Room);
                                            fireHydrantClass.PipeXyz = a;

                                            // Assimilate keeps the instance and merges the
                                            // committed transaction into one undo step.
                                            transactionGroup.Assimilate();
                                        }

                                        // Every path that does not continue ends here, so the
                                        // while loop never runs past the second try.
                                        break;
                                    }
                                }

                                // placeXyz is non-null here only after an accepted try, so the
                                // first success stops the wall loop.
                                if (placeXyz != null)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // The same test stops the remaining-curve loop, so at most one hydrant is left
                    // in the model by each call.
                    if (placeXyz != null)
                    {
                        break;
                    }
                }
            }
        }
    }
}
