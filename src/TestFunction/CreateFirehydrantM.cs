/*
 * Places fire-hydrant cabinets in a Revit model and then copies them from a fire plan view to a
 * stair plan view. DoWork loads and activates the cabinet families, picks a reference elevation,
 * level and view, and calls the view-level CreateFireHydrant. That method groups rooms by unit,
 * sorts each unit's rooms into front rooms, staircases and corridors, and sends each room to
 * CreateFireHydrantStandard or CreateHalfSpaceFireHydrant. Those place an instance on a boundary
 * segment chosen by isYJPublicRoom or isYJofesst, and reject spots that clash with door swings
 * from GetDoorCurves or with nearby cabinets. The list of placed hydrants, the SJRooms list and
 * the two ref hydrant slots are shared by all rooms of one unit, so results from earlier rooms
 * limit later ones.
 */
#region
using Autodesk.Revit.Attributes;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Transaction = Autodesk.Revit.DB.Transaction;
using TransactionGroup = Autodesk.Revit.DB.TransactionGroup;
#endregion

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// Manual mode: every model change below opens its own Transaction. The placement passes sit
    /// inside one TransactionGroup that is assimilated, so they are undone as a single step.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class CreateFirehydrantM : YjBaseCommand
    {
        /// <summary>
        /// Placement runs on the lowest level of the largest level group, in the view found for the
        /// fire-plan keyword. The returned ids are copied to the stair-plan view of the same level.
        /// Each copy is then matched to a public room there, and that room's name is shown.
        /// Exceptions are not caught here.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region 计时器

            DebugLog debugLog = new DebugLog("创建管道并连接", SoftWareType.JT);

            #endregion

            #region 放置消火栓

            StringBuilder resultMsg = new StringBuilder();
            StringBuilder errorMsg = new StringBuilder();

            //如果没有消防柜、消火栓族则加载
            StringBuilder r;
            // The four loads share r as their out message, so after the last call r holds only
            // that call's message.
            JtFamily.Load(YjBaseCommand.Doc, "单栓带灭火器箱组合式消防柜",
                $@"{BPath.ProgramPath}\FamilyLib\2018\AutoPlaceFireHydrantFamily\单栓带灭火器箱组合式消防柜.rfa", out r);
            JtFamily.Load(YjBaseCommand.Doc, "单栓室内消火栓箱",
                $@"{BPath.ProgramPath}\FamilyLib\2018\AutoPlaceFireHydrantFamily\单栓室内消火栓箱.rfa", out r);
            JtFamily.Load(YjBaseCommand.Doc, "消火栓兼做试验消火栓",
                $@"{BPath.ProgramPath}\FamilyLib\2018\AutoPlaceFireHydrantFamily\消火栓兼做试验消火栓.rfa", out r);
            JtFamily.Load(YjBaseCommand.Doc, "试验消火栓",
                $@"{BPath.ProgramPath}\FamilyLib\2018\AutoPlaceFireHydrantFamily\试验消火栓.rfa", out r);
            // gateValveSymbol is looked up by category and one name keyword. chuTuiSymbol also has
            // to match the "700" keyword. chuTuiSymbol goes to the first hydrant slot of each unit
            // and gateValveSymbol to the second.
            FamilySymbol gateValveSymbol = WaterFamilySymbol.GetSymbolByCategory(YjBaseCommand.Doc, BuiltInCategory.OST_FireAlarmDevices, "消火栓箱");
            FamilySymbol chuTuiSymbol = WaterFamilySymbol.GetSymbolByCategoryByName(YjBaseCommand.Doc, BuiltInCategory.OST_FireAlarmDevices, "700", "消防柜");

            #region 激活族

            // Revit only lets an active FamilySymbol be used to place instances, so both symbols
            // are activated and committed before any placement transaction starts.
            using (Transaction ts = new Transaction(YjBaseCommand.Doc, "激活族"))
            {
                ts.Start();
                JtTransaction.HandleError(ts);

                // Both symbols are dereferenced here, so both lookups above must have found a
                // symbol.
                if (!chuTuiSymbol.IsActive) chuTuiSymbol.Activate();
                if (!gateValveSymbol.IsActive) gateValveSymbol.Activate();

                ts.Commit();
            }

            #endregion

            //获取标高
            List<Level> levels = JtLevel.GetLevels(YjBaseCommand.Doc).Cast<Level>().ToList();
            // Despite its name, this becomes the lowest elevation, in metres, among levels whose
            // name has one of the three keywords. If no level matches, it stays at
            // Double.MaxValue. Example: roof levels at 180.45 ft and 190 ft give 55.0 m, so the
            // later height test against 54 requires two hydrants per unit.
            double maxElevation = Double.MaxValue;
            foreach (var v in levels)
            {
                if (v.Name.Contains("屋顶") || v.Name.Contains("机房") || v.Name.Contains("屋面"))
                {
                    // Elevation is in Revit's internal feet, so it is converted to metres before
                    // the comparison. The stored value is metres too, to match the 54 threshold
                    // used later.
                    if (JtUnitConversion.FootToM(v.Elevation) < maxElevation)
                    {
                        maxElevation = JtUnitConversion.FootToM(v.Elevation);
                    }
                }
            }

            //在有视图的标高中找到标高的个数最多的值
            Dictionary<string, List<Level>> levelInfo = JtLevel.GetEntityLevels(YjBaseCommand.Doc);
            // Only a strictly larger count replaces the current pick, so when two groups tie the
            // one enumerated first wins. If levelInfo is empty, resultLevels stays empty and
            // resultLevel stays null.
            int max = Int32.MinValue;
            List<Level> resultLevels = new List<Level>();
            foreach (var v in levelInfo)
            {
                if (v.Value.Count > max)
                {
                    resultLevels = v.Value;
                    max = v.Value.Count;
                }
            }

            //最大个数的视图中标高最低的标高
            double minLevelElevation = Double.MaxValue;
            Level resultLevel = null;
            // The lowest level in the chosen group becomes the base level. This comparison stays
            // in feet because it only ranks levels of the same document against each other.
            foreach (var v in resultLevels)
            {
                if (v.Elevation < minLevelElevation)
                {
                    resultLevel = v;
                    minLevelElevation = v.Elevation;
                }
            }

            //获取标高对应的平面视图

            ViewPlan selectViewPlan = (ViewPlan)JtElement.GetViewPlan(resultLevel, YjBaseCommand.Doc, null, "消防", null);//消火栓平面

            //创建消火栓
            List<ElementId> ids = CreateFireHydrant(YjBaseCommand.Doc, selectViewPlan, maxElevation, chuTuiSymbol, gateValveSymbol);

            //复制到楼梯平面
            ViewPlan nextViewPlan = (ViewPlan)JtElement.GetViewPlan(resultLevel, YjBaseCommand.Doc, null, "楼梯平面", null);//1楼梯平面
            // CopyElements with a null transform and null options copies the placed hydrants from
            // the fire view into the stair view at the same place. It needs its own transaction
            // because it changes the model.
            var ids2 = new List<ElementId>();
            using (Transaction ts = new Transaction(YjBaseCommand.Doc, "复制消火栓"))
            {
                ts.Start();
                ids2 = ElementTransformUtils.CopyElements(selectViewPlan, ids, nextViewPlan, null, null).ToList();
                ts.Commit();
            }


            // Each copied instance is located in the stair view's rooms. Its room's first boundary
            // loop is merged and lifted to the hydrant's height, and the room name is shown in a
            // dialog.
            foreach (var id2 in ids2)
            {
                FamilyInstance fireHydrant = YjBaseCommand.Doc.GetElement(id2) as FamilyInstance;

                XYZ point = fireHydrant.GetPoint();
                // The public-room list is rebuilt on every pass of this loop, although it depends
                // only on nextViewPlan.
                var fireRooms = FireHydrantUtil.GetPublicRooms(YjBaseCommand.Doc, nextViewPlan);
                Room fireRoom = FireHydrantUtil.GetFireRoom(YjBaseCommand.Doc, fireRooms, point, commandData);

                // GetCurve returns loops of curves, and only the first loop is kept.
                List<Curve> curves = fireRoom.GetCurve().FirstOrDefault();

                // The 0.001 tolerance joins collinear pieces, so later checks work with one line
                // per straight side.
                JtCurve.Merge(ref curves, 0.001);
                WaterLine.SetCurvesZ(curves, point.Z);

                JtTaskDialog.Show(YjBaseCommand.TaskDialog, fireRoom.Name);
            }

            #endregion

            // Success is returned whether or not any hydrant was placed or copied.
            return Result.Succeeded;
        }

        /// <summary>  
        /// 遍历前室的所有边界线，获取符合条件的创建消火栓的位置线，如果找到，则创建消火栓  
        /// </summary>  
        /// <param name="Doc"></param>  
        /// <param name="curveWalls">存放房间中的所有边界线信息的集合</param>  
        /// <param name="level"></param>  
        /// <param name="room"></param>  
        /// <param name="rooms"></param>  
        /// <param name="fireHydrants"></param>  
        /// <param name="fireHydrant"></param>  
        /// <param name="gateValveSymbol"></param>  
        public void CreateFireHydrant(Document Doc, List<RoomCurveAndWallEntity> curveWalls, Level level,
            Room room,
            List<Room> rooms, ref List<Room> SJRooms, List<Stairs> stairs, ref List<FamilyInstance> fireHydrants,
            ref FamilyInstance fireHydrant, FamilySymbol gateValveSymbol)
        {
            //获取前室的所有边界线
            List<Curve> roomCurves = (room.GetCurve()).MergeCollection();//获取房间的所有边界线

            //对curveWalls排序降序 边界线剩余长度
            curveWalls = curveWalls.OrderByDescending(x => x.RemainCurveLength).ToList();
            // Entities are visited longest-remaining-boundary first. The first entity whose
            // remaining curves yield a hydrant ends both loops through the fireHydrant checks at
            // the bottom.
            foreach (var curveWall in curveWalls)
            {
                // The walls behind this boundary entity are passed to isYJPublicRoom. It looks for
                // a neighbouring room that has one of them in its first boundary loop.
                List<ElementId> wallIds = curveWall.Walls;
                List<Wall> wallList = new List<Wall>();
                foreach (ElementId eleId in wallIds) // 可以同时找到一个前室的多个门连接的公共房间
                {
                    wallList.Add(Doc.GetElement(eleId) as Wall);
                }

                // Entities with liftOnWall set are skipped in this pass. CreateFireHydrantM skips
                // them as well.
                if (!curveWall.liftOnWall)
                {
                    foreach (Curve curve in curveWall.RemainCurves)
                    {
                        // roomCurves is lifted to this curve's height and merged again on every
                        // pass. The in-polygon test in isYJofesst then compares points and polygon
                        // at the same Z.
                        WaterLine.SetCurvesZ(roomCurves, curve.GetEvaluate().Z);
                        JtCurve.Merge(ref roomCurves, 0.001);
                        Line roomLine = curve as Line;
                        // The returned line is a piece of this boundary that overlaps a shared
                        // wall by more than 700 mm. The out values say what the neighbour is:
                        // SJRoom for an SJ room, lineList and starisRoom for a staircase,
                        // otherwise neither.
                        Line yjLine = isYJPublicRoom(Doc, curveWalls, roomLine, roomCurves, wallList, rooms, ref SJRooms, room,
                            out Room SJRoom,
                            out List<Line> lineList, out Room starisRoom, stairs); //符合条件的所有外面的线

                        if (yjLine != null)
                        {
                            // i picks the end of yjLine that the candidate is measured from: 0 for
                            // the start, 1 for the end. It moves to 1 when the start is rejected.
                            int i = 0;
                            // The wall line's start is dropped to yjLine's height so the
                            // projection and the direction below stay in one horizontal plane.
                            XYZ wallLineStartPoint = curveWall.WallLine.GetEndPoint(0).UniteZ(yjLine.GetEndPoint(0).Z);
                            XYZ projectPoint = wallLineStartPoint.GetProject(yjLine);
                            // The facing is the unit vector from the projection on yjLine toward
                            // the wall line's start. CreateFireHydrantM builds the same direction
                            // from the reversed pair without Negate. Line.CreateBound throws if
                            // the two points coincide, so the wall line's start must lie off
                            // yjLine.
                            XYZ fireHydrantVector = Line.CreateBound(wallLineStartPoint, projectPoint).Direction.GetNormal().Negate();
                            // In the SJ case, hasDoor true means the end far from the SJ room's
                            // door is tried first. After a clash it becomes false and the near end
                            // is used instead.
                            bool hasDoor = true;

                            // The label sits before the while, so each goto from inside the clash
                            // loop leaves that loop and rebuilds the candidate with the new i or
                            // hasDoor.
                            ContinueWhile:
                            while (true)
                            {
                                XYZ fireHydrantPoint = null;
                                XYZ point1 = null;
                                XYZ point2 = null;
                                // SJ-room case: i is ignored, and the choice is between points 400
                                // mm in from each end. Example: on a 2000 mm yjLine with the door
                                // near the end, point1 at 400 mm is farther from the door and is
                                // taken first. After a clash, point2 at 1600 mm is used.
                                if (SJRoom != null)
                                {
                                    #region 保险间情况
                                    // The first door returned for the SJ room is the reference for
                                    // which end counts as near.
                                    FamilyInstance door = SJRoom.GetDoors(Doc).FirstOrDefault();
                                    XYZ doorPoint =
                                        door.GetPoint().UniteZ(yjLine.GetEndPoint(0).Z); //保险间一侧的门   
                                    // Both candidates are stepped inward along the line direction,
                                    // so they stay between the two ends only when yjLine is longer
                                    // than 800 mm.
                                    point1 = yjLine.GetEndPoint(0) + yjLine.Direction * 400.MmToFoot();
                                    point2 = yjLine.GetEndPoint(1) + yjLine.Direction.Negate() * 400.MmToFoot();
                                    if (point1.DistanceTo(doorPoint) > point2.DistanceTo(doorPoint))
                                    {
                                        fireHydrantPoint = point1;
                                        if (!hasDoor)
                                        {
                                            fireHydrantPoint = point2;
                                        }
                                    }
                                    else
                                    {
                                        fireHydrantPoint = point2;
                                        if (!hasDoor)
                                        {
                                            fireHydrantPoint = point1;
                                        }
                                    }
                                    #endregion
                                }
                                else if (lineList != null && lineList.Count != 0)
                                {
                                    #region 检查楼梯情况
                                    // Staircase case: the candidate is 400 mm in from end i,
                                    // stepping inward from the start or backward from the end.
                                    XYZ point = null;
                                    if (i == 0)
                                    {
                                        point = yjLine.GetEndPoint(i) + yjLine.Direction * 400.MmToFoot();
                                    }
                                    else if (i == 1)
                                    {
                                        point = yjLine.GetEndPoint(i) + yjLine.Direction.Negate() * 400.MmToFoot();
                                    }
                                    double dis = 0;
                                    // The candidate's Z is passed as the height for the
                                    // half-landing and access-platform outlines. The landing lines
                                    // are lifted to the same Z, so all check lines share one
                                    // plane.
                                    double sidis = point.Z;
                                    var halfSpaceCurves = FireHydrantUtil.HalfSpaceCurves(starisRoom, level, Doc, sidis, out var haflRes);

                                    var access = FireHydrantUtil.AccessPlatform(starisRoom, Doc, sidis, out var accessRes, out var accessDis);

                                    //将与墙重合的线提起来并且去掉垂直的线

                                    WaterLine.SetCurvesZ(lineList, sidis);
                                    //将楼梯线纳入检查范围
                                    List<Curve> lineListALL = new List<Curve>();
                                    // The check set joins the staircase landing lines with the
                                    // half-landing and access-platform outlines of the same stair
                                    // room.
                                    lineListALL.AddRange(lineList);
                                    lineListALL.AddRange(halfSpaceCurves);
                                    lineListALL.AddRange(access);
                                    // Lines perpendicular to yjLine are dropped. Only lines
                                    // running alongside it can limit space along the wall.
                                    var checkLines = new List<Line>();
                                    foreach (var item in lineListALL)
                                    {
                                        var citem = item as Line;
                                        if (!JtLine.IsVertical(yjLine, citem))
                                        {
                                            checkLines.Add(citem);
                                        }
                                    }



                                    // GetNearLineByLine returns the check line closest to yjLine
                                    // and writes its distance into dis.
                                    Line nearLine = WaterLine.GetNearLineByLine(yjLine, checkLines, ref dis);//最近线

                                    // The helper is called with nearLine, and nothing below reads
                                    // a result from it.
                                    JtDocument.CreateCurveByLines(Doc, nearLine);

                                    // isImpFlag is set only when the nearest line is one of the
                                    // landing lines, matched within 0.01. A nearest line from the
                                    // half-landing or access outlines does not set it.
                                    bool isImpFlag = false;
                                    foreach (var item in lineList)
                                    {
                                        if (JtCurve.IsEqual(item, nearLine, 0.01))
                                        {
                                            isImpFlag = true;
                                            break;
                                        }
                                    }

                                    // If the nearest line is a landing edge, the candidate is kept
                                    // only when yjLine is over 700 mm and both points 350 mm
                                    // either side of the candidate's projection fall off that
                                    // edge. That gives a 700 mm clear window. Otherwise the
                                    // candidate is kept unchanged.
                                    if (isImpFlag)
                                    {
                                        Line line = JtLine.UniteZ(nearLine, point.Z);
                                        XYZ pointPro = point.GetProject(line);
                                        XYZ point11 = pointPro + yjLine.Direction * 350.MmToFoot();
                                        XYZ point22 = pointPro + yjLine.Direction.Negate() * 350.MmToFoot();
                                        // Example: a 650 mm yjLine fails the length test, so
                                        // fireHydrantPoint stays null. The outcome step then
                                        // retries from end 1, and if that also fails, nothing is
                                        // placed.
                                        if (yjLine.Length > 700.MmToFoot() && !JtXYZ.IsInLine(point11, line) && !JtXYZ.IsInLine(point22, line))
                                            fireHydrantPoint = point;
                                    }
                                    else fireHydrantPoint = point;

                                    #endregion
                                }
                                else
                                {
                                    // Plain case: lines over 700 mm put the candidate 400 mm in
                                    // from end i. Shorter lines use the evaluated point of the
                                    // line whatever i is.
                                    if (yjLine.Length > 700.MmToFoot() && i == 0)
                                    {
                                        fireHydrantPoint = yjLine.GetEndPoint(i) + yjLine.Direction * 400.MmToFoot();
                                    }
                                    else if (yjLine.Length > 700.MmToFoot() && i == 1)
                                    {
                                        fireHydrantPoint = yjLine.GetEndPoint(i) + yjLine.Direction.Negate() * 400.MmToFoot();
                                    }
                                    else
                                    {
                                        // A short line gives the same evaluated point on both
                                        // tries, so moving to end 1 after a clash moves nothing.
                                        fireHydrantPoint = yjLine.GetEvaluate();
                                    }
                                }

                                #region 消防设施检测
                                // The candidate is checked against every hydrant already placed
                                // for this unit. This includes hydrants from earlier rooms,
                                // because the list is passed by ref.
                                bool checkFlag = true;
                                if (fireHydrants != null && fireHydrants.Count != 0 && fireHydrantPoint != null)
                                {

                                    for (int j = 0; j < fireHydrants.Count; j++)
                                    {
                                        var fireHydrant2Poinst = fireHydrantPoint;
                                        // The existing hydrant is lowered or raised to the
                                        // candidate's Z, so the distances below are horizontal.
                                        var pointXj2 = ((fireHydrants[j].Location as LocationPoint).Point).UniteZ(fireHydrantPoint.Z);
                                        // A hydrant facing perpendicular to the new one clashes
                                        // within 500 mm, and one facing the same way clashes
                                        // within 750 mm. Hydrants with any other facing are not
                                        // tested. A perpendicular one at exactly 500 mm meets no
                                        // branch and counts as clear.
                                        if ((fireHydrants[j].FacingOrientation).IsVertical(fireHydrantVector))
                                        {
                                            // On a clash, the first try at end 0 moves to end 1. A
                                            // clash at end 1 gives up in this pass, and the SJ
                                            // case switches once to the near-door point.
                                            if (fireHydrant2Poinst.DistanceTo(pointXj2) > 500.MmToFoot())
                                                continue;
                                            else if (fireHydrant2Poinst.DistanceTo(pointXj2) < 500.MmToFoot() && i == 0 && SJRoom == null)
                                            {
                                                i = 1;
                                                goto ContinueWhile;
                                            }
                                            else if (fireHydrant2Poinst.DistanceTo(pointXj2) < 500.MmToFoot() && i == 1 && SJRoom == null)
                                            {
                                                checkFlag = false;
                                                break;
                                            }
                                            else if (fireHydrant2Poinst.DistanceTo(pointXj2) < 500.MmToFoot() && hasDoor && SJRoom != null)
                                            {
                                                hasDoor = false;
                                                goto ContinueWhile;
                                            }
                                        }
                                        else if ((fireHydrants[j].FacingOrientation).IsVectorsEqual(fireHydrantVector))
                                        {
                                            // The same-facing test uses >= 750 mm for "clear", so
                                            // a gap of exactly 750 mm passes.
                                            if (fireHydrant2Poinst.DistanceTo(pointXj2) >= 750.MmToFoot())
                                                continue;
                                            else if (fireHydrant2Poinst.DistanceTo(pointXj2) < 750.MmToFoot() && i == 0 && SJRoom == null)
                                            {
                                                i = 1;
                                                goto ContinueWhile;
                                            }
                                            else if (fireHydrant2Poinst.DistanceTo(pointXj2) < 750.MmToFoot() && i == 1 && SJRoom == null)
                                            {
                                                checkFlag = false;
                                                break;
                                            }
                                            else if (fireHydrant2Poinst.DistanceTo(pointXj2) < 750.MmToFoot() && hasDoor && SJRoom != null)
                                            {
                                                hasDoor = false;
                                                goto ContinueWhile;
                                            }
                                        }
                                    }

                                }

                                #endregion
                                // Outcomes: a clash at the last end stops without placing. A found
                                // point creates the instance and stops. A null point at end 0
                                // retries end 1, and anything else stops.
                                if (checkFlag == false)
                                    break;
                                else if (fireHydrantPoint != null)
                                {
                                    JtDocument.CreateCurveByLines(Doc, yjLine);

                                    // Creation and the add to the shared list happen together in
                                    // one committed transaction. The false flag differs from the
                                    // true that CreateFireHydrantM and the second half-space pass
                                    // use.
                                    using (Transaction hydrant = new Transaction(Doc, "创建消火栓"))
                                    {
                                        hydrant.Start();
                                        double height = 0;
                                        // height is passed by ref to the helper and is not read
                                        // after the call.
                                        fireHydrant = FireHydrantUtil.CreateInstance(Doc, fireHydrantPoint, level,
                                            fireHydrantVector, false, gateValveSymbol, ref height);

                                        fireHydrants.Add(fireHydrant);
                                        hydrant.Commit();
                                    }

                                    break;
                                }
                                else if (fireHydrantPoint == null && i == 0)
                                {
                                    i = 1;
                                    goto ContinueWhile;
                                }
                                break;
                            }
                        }
                        // A placed hydrant ends the curve loop here and the entity loop below, so
                        // at most one hydrant is created per call.
                        if (fireHydrant != null)
                        {
                            break;
                        }
                    }

                }
                if (fireHydrant != null)
                {
                    break;
                }
            }
        }

        /// <summary>  
        /// 当不满足要求的时候调用的消火栓创建函数  
        /// </summary>  
        /// <param name="Doc"></param>  
        /// <param name="curveWalls">存放房间中的所有边界线信息的集合</param>  
        /// <param name="level"></param>  
        /// <param name="room"></param>  
        /// <param name="rooms"></param>  
        /// <param name="fireHydrants"></param>  
        /// <param name="fireHydrant"></param>  
        /// <param name="gateValveSymbol"></param>  
        public void CreateFireHydrantM(Document Doc, List<RoomCurveAndWallEntity> curveWalls,
            Level level,
            Room room, List<Room> rooms, ref List<FamilyInstance> fireHydrants, ref FamilyInstance fireHydrant,
            FamilySymbol gateValveSymbol)
        {
            // Ascending order: this fallback pass tries the shortest remaining boundaries first,
            // the opposite of the descending order used by CreateFireHydrant.
            curveWalls = curveWalls.OrderBy(x => x.RemainCurveLength).ToList();

            // Only the first boundary loop of the room is used as the polygon for isYJofesst.
            List<Curve> roomCurves = room.GetCurve().FirstOrDefault(); //获取房间的所有边界线
            // Doors and windows around the room are collected once. The door-swing clash test
            // below uses them for every candidate.
            List<FamilyInstance> doorWindows = room.GetDoorWindows(Doc);//获取房间周围的所有门窗
            foreach (var curveWall in curveWalls)
            {
                var wall = Doc.GetElement(curveWall.Walls.FirstOrDefault()) as Wall;
                // Entities flagged liftOnWall are skipped, as in the first pass.
                if (!curveWall.liftOnWall)
                {
                    foreach (Curve curve in curveWall.RemainCurves)
                    {
                        // GetLine turns the remaining curve into a Line for the length tests and
                        // for isYJofesst.
                        Line roomLine = curve.GetLine();
                        WaterLine.SetCurvesZ(roomCurves, curve.GetEvaluate().Z);
                        JtCurve.Merge(ref roomCurves, 0.001);

                        // A trimmed line from isYJofesst is used if it is over 900 mm. With no
                        // trimmed line, the boundary itself is used if it is over 900 mm. A
                        // trimmed line of 900 mm or less drops this curve without falling back.
                        // Example: an 850 mm trim is skipped even on a 3000 mm boundary.
                        Line YJLine1 = isYJofesst(Doc, curveWalls, roomLine, roomCurves);
                        Line YJLine = null;
                        if (YJLine1 != null && YJLine1.Length > 900.MmToFoot())
                        {
                            YJLine = YJLine1;
                        }
                        else if (YJLine1 == null && roomLine.Length > 900.MmToFoot())
                        {
                            YJLine = roomLine;
                        }

                        if (YJLine != null)
                        {
                            // Only the two end positions are tried here. There is no SJ-room or
                            // staircase branch and no clash check against earlier hydrants.
                            int i = 0;
                            while (true)
                            {
                                XYZ fireHydrantPoint = null;
                                if (i == 0)
                                {
                                    fireHydrantPoint = YJLine.GetEndPoint(i) + YJLine.Direction * 400.MmToFoot();
                                }
                                else if (i == 1)
                                {
                                    fireHydrantPoint = YJLine.GetEndPoint(i) + YJLine.Direction.Negate() * 400.MmToFoot();
                                }

                                // The facing is rebuilt on each try, but it depends only on YJLine
                                // and the wall line, so it is the same for end 0 and end 1.
                                XYZ wallLineStartPoint = curveWall.WallLine.GetEndPoint(0).UniteZ(YJLine.GetEndPoint(0).Z);
                                XYZ projectPoint = wallLineStartPoint.GetProject(YJLine);
                                XYZ fireHydrantVector =
                                    Line.CreateBound(projectPoint, wallLineStartPoint).Direction.GetNormal();

                                //合用前室、扩大前室、消防电梯前室需满足最小宽度要求
                                bool canCreate = false;
                                // For the three named kinds of front room, the instance is allowed
                                // only when IsMinWidth returns false. It is given 240 mm and 2400
                                // mm plus the boundary entities. Every other room may be used
                                // directly.
                                if (room.IsFrontRoom() &&
                                    (room.Name.Contains("合用前室") || room.Name.Contains("扩大前室") ||
                                     room.Name.Contains("消防电梯前室")))
                                {
                                    bool isMinWidth = FireHydrantUtil.IsMinWidth(fireHydrantPoint, fireHydrantVector, curveWalls,
                                        240.MmToFoot(), curveWall, 2400.MmToFoot());
                                    if (!isMinWidth)
                                    {
                                        canCreate = true;
                                    }
                                }
                                else
                                {
                                    canCreate = true;
                                }

                                if (canCreate)
                                {
                                    // The instance is created first because its side lines can
                                    // only be read from a placed family instance. The lines are
                                    // picked by the given line-style name and the subcategory
                                    // name. If a door clashes, the instance is deleted again in
                                    // its own transaction.
                                    List<string> layerNames = new List<string> { "大风_单双栓专用线" };
                                    List<Line> lines = new List<Line>();
                                    using (Transaction hydrant = new Transaction(Doc, "创建消火栓"))
                                    {
                                        hydrant.Start();
                                        double height = 0;
                                        // The true flag is what this pass and the second
                                        // half-space pass pass to CreateInstance. The first passes
                                        // use false.
                                        fireHydrant = FireHydrantUtil.CreateInstance(Doc, fireHydrantPoint, level,
                                            fireHydrantVector, true, gateValveSymbol, ref height);
                                        hydrant.Commit();
                                    }


                                    lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, fireHydrant,
                                        layerNames, "辅助线");

                                    // The test point is the placed instance's own location point,
                                    // not the candidate point, so any offset applied by
                                    // CreateInstance is taken into account.
                                    XYZ hydrantPoint = fireHydrant.GetPoint();

                                    // Each side line is checked against each door. The first door
                                    // that clashes deletes the hydrant, and the breaks below stop
                                    // both loops.
                                    foreach (Line line in lines)
                                    {
                                        foreach (FamilyInstance doorWindow in doorWindows)
                                        {
                                            // Family names without the door keyword are skipped,
                                            // so windows never cause a deletion.
                                            if (doorWindow.Symbol.Family.Name.Contains("门"))
                                            {
                                                // The door swing outline is built at the hydrant's
                                                // height, so the in-polygon test and the
                                                // intersections stay in one plane.
                                                List<Curve> doorCurves =
                                                   GetDoorCurves(
                                                       doorWindow,
                                                       hydrantPoint.Z);

                                                JtDocument.CreateCurveByLines(Doc, doorCurves);

                                                // A hydrant point inside the swing outline is
                                                // deleted at once, and fireHydrant is set to null,
                                                // which the retry logic below reads.
                                                if (hydrantPoint.IsInPolygon(doorCurves))
                                                {
                                                    using (Transaction ts = new Transaction(Doc, "删除消火栓"))
                                                    {
                                                        ts.Start();
                                                        if (fireHydrant != null && fireHydrant.Id != null)
                                                        {
                                                            Doc.Delete(fireHydrant.Id);
                                                            fireHydrant = null;
                                                        }
                                                        ts.Commit();
                                                    }
                                                    break;
                                                }

                                                // The side line is brought to the hydrant's height
                                                // before it is tested against each piece of the
                                                // swing outline.
                                                Line yjLine1 = line.UniteZ(hydrantPoint.Z);
                                                List<Curve> intersectCurves = new List<Curve>();
                                                foreach (var curve1 in doorCurves)
                                                {
                                                    var va = curve1;
                                                    if (va is Line)
                                                    {
                                                        if (va.IsIntersect(yjLine1))
                                                        {
                                                            intersectCurves.Add(va);
                                                        }
                                                    }
                                                    else if (va is Arc)
                                                    {
                                                        var arc = va as Arc;
                                                        if (arc.IsIntersect(yjLine1))
                                                        {
                                                            intersectCurves.Add(arc);
                                                        }
                                                    }

                                                    // The test sits inside the curve loop, so the first
                                                    // piece of the swing outline that meets the side
                                                    // line deletes the hydrant, and the rest are not
                                                    // checked.
                                                    if (intersectCurves != null && intersectCurves.Count != 0)
                                                    {
                                                        using (Transaction ts = new Transaction(Doc, "删除消火栓"))
                                                        {
                                                            ts.Start();
                                                            if (fireHydrant != null && fireHydrant.Id != null)
                                                            {
                                                                Doc.Delete(fireHydrant.Id);
                                                                fireHydrant = null;
                                                            }
                                                            ts.Commit();
                                                        }
                                                        break;
                                                    }
                                                }
                                                // This break and the next one carry the deletion out
                                                // of the door loop and then out of the side-line
                                                // loop.
                                                if (fireHydrant == null)
                                                    break;
                                            }
                                            if (fireHydrant == null)
                                                break;
                                        }
                                    }
                                }
                                // A surviving hydrant is added to the shared list and ends the
                                // search. One deleted at end 0 leads to a retry at end 1. One
                                // deleted at end 1 moves on to the next boundary curve.
                                if (fireHydrant != null)
                                {
                                    fireHydrants.Add(fireHydrant);
                                    break;
                                }
                                else
                                if (fireHydrant == null && i == 0)
                                {
                                    i = 1;
                                    continue;
                                }
                                break;

                            }
                        }
                        // Only a surviving hydrant stops the curve and entity loops, so deleted
                        // tries let the search go on along the room.
                        if (fireHydrant != null)
                        {
                            break;
                        }
                    }
                }
                if (fireHydrant != null)
                {
                    break;
                }
            }
        }

        /// <summary>  
        /// 存储和保存底部标高的平面视图中的所有平面图的图元，不满足要求的再次遍历  
        /// </summary>  
        /// <param name="Doc"></param>  
        /// <param name="viewPlan">平面视图</param>  
        /// <param name="level"></param>  
        /// <param name="rooms"></param>  
        /// <param name="SJRooms"></param>  
        /// <param name="room"></param>  
        /// <param name="doorWindows"></param>  
        /// <param name="wallIds"></param>  
        /// <param name="stairs"></param>  
        /// <param name="fireHydrants"></param>  
        /// <param name="fireHydrant"></param>  
        /// <param name="gateValveSymbol"></param>  
        public void CreateFireHydrantStandard(Document Doc, ViewPlan viewPlan, Level level, List<Room> rooms, ref List<Room> SJRooms,
            Room room,
            List<FamilyInstance> doorWindows, List<ElementId> wallIds, List<Stairs> stairs,
            ref List<FamilyInstance> fireHydrants,
            ref FamilyInstance fireHydrant, FamilySymbol gateValveSymbol)
        {
            // Two passes over the same boundary entities. The first uses neighbour-room rules with
            // a 700 mm minimum and spacing checks. If it places nothing, the second pass with a
            // 900 mm minimum and door-swing checks runs once.
            bool flag = false; //用来标记是否已经遍历了2次
            // The entity list is built once at the plan's base elevation and given to both passes.
            // CreateFireHydrant sorts its own copy, so this list keeps its order for the second
            // pass.
            List<RoomCurveAndWallEntity> curveWalls = FireHydrantUtil.FillRoomCurveAndWallEntity(Doc, room, doorWindows,
                wallIds, viewPlan.GenLevel.Elevation);
            // The loop runs at most twice: the first pass, then the fallback only if fireHydrant
            // is still null.
            while (true)
            {
                if (!flag)
                {
                    // SJRooms and fireHydrants are passed by ref, so SJ rooms claimed and hydrants
                    // placed here stay visible to the rest of the unit.
                    CreateFireHydrant(Doc, curveWalls, level, room, rooms, ref SJRooms, stairs, ref fireHydrants,
                        ref fireHydrant, gateValveSymbol);
                }
                else if (flag)
                {
                    CreateFireHydrantM(Doc, curveWalls, level, room, rooms, ref fireHydrants, ref fireHydrant,
                        gateValveSymbol);
                }

                // If fireHydrant was already set on entry, the first pass's result stands and the
                // fallback never runs.
                if (fireHydrant == null && flag == false)
                {
                    flag = true;
                    continue;
                }
                break;
            }
        }

        /// <summary>  
        /// 创建消火栓到半跨层  
        /// </summary>  
        /// <param name="Doc"></param>  
        /// <param name="room"></param>  
        /// <param name="doorWindows"></param>  
        /// <param name="halfSpaceCurves"></param>  
        /// <param name="curveWalls"></param>  
        /// <param name="rooms"></param>  
        /// <param name="SJRooms"></param>  
        /// <param name="fireHydrants"></param>  
        /// <param name="fireHydrant"></param>  
        /// <param name="level"></param>  
        /// <param name="gateValveSymbol"></param>  
        public void CreateHalfSpaceFireHydrant(Document Doc, Room room, List<FamilyInstance> doorWindows, List<Curve> halfSpaceCurves,
            List<RoomCurveAndWallEntity> curveWalls, List<Room> rooms, ref List<Room> SJRooms,
            ref List<FamilyInstance> fireHydrants,
            ref FamilyInstance fireHydrant, Level level, FamilySymbol gateValveSymbol)
        {
            // Without half-space curves nothing is done, and fireHydrant keeps the value it was
            // given.
            if (halfSpaceCurves != null && halfSpaceCurves.Count != 0)
            {
                bool flag = false;
                // The room boundary is merged and lifted to the height of the first half-space
                // curve. Overlap tests with those curves then compare lines in one plane.
                List<Curve> roomCurves = (room.GetCurve()).MergeCollection(); //获取房间的所有边界线
                List<Line> winLine = new List<Line>();
                foreach (var win1 in doorWindows)
                {
                    winLine.Add(win1.GetWinDoorLine());
                }

                // The height is taken from the first curve's evaluated point, so all half-space
                // curves are assumed to share that level.
                WaterLine.SetCurvesZ(roomCurves, halfSpaceCurves.First().GetEvaluate().Z); //将房间的线提起
                JtCurve.Merge(ref roomCurves, 0.001);
                // yjRoomLines starts as a copy of the half-space curves, and any curve lying along
                // a room boundary is removed. What remains are edges inside the room.
                // yjRoomLinesTemp collects the curves that do lie along the boundary.
                List<Curve> yjRoomLines = halfSpaceCurves.CopyCurves();
                List<Line> yjRoomLinesTemp = new List<Line>();
                foreach (Curve roomLine in roomCurves)
                {
                    Line roomLineTemp = roomLine as Line;
                    // After a removal, i is reset to -1. The loop increment then restarts the scan
                    // at index 0, so no entry is skipped after the list shrinks.
                    for (int i = 0; i < yjRoomLines.Count; i++)
                    {
                        Line yjRoomLine = (yjRoomLines[i] as Line).UniteZ(roomLineTemp.GetEndPoint(0).Z);
                        if (roomLineTemp.IsParallel(yjRoomLine) && roomLineTemp.GetOverlappingLine(yjRoomLine) != null)
                        {
                            yjRoomLines.Remove(yjRoomLines[i]);
                            i = -1;
                        }
                    }

                    // A half-space curve overlapping several room lines is added once for each of
                    // them, lifted to that room line's height.
                    foreach (Curve line in halfSpaceCurves)
                    {
                        Line line1 = (line as Line).UniteZ(roomLineTemp.GetEndPoint(0).Z);
                        if (roomLineTemp.IsParallel(line1) && roomLineTemp.GetOverlappingLine(line1) != null)
                        {
                            yjRoomLinesTemp.Add(line1);
                        }
                    }
                }

                // firstLine is the first half-space edge that does not lie on the room boundary,
                // or null if there is none. Only the fallback pass reads it, as the centre and
                // size of an exclusion arc.
                Line firstLine = yjRoomLines.FirstOrDefault() as Line;
                List<Line> yjRoomLines2 = new List<Line>();
                // Each half-space line on the boundary is checked for doors or windows parallel to
                // it and within 160 mm. Those are cut out by ExpendDoorsInCurve, and lines with
                // none are kept whole.
                foreach (var v in yjRoomLinesTemp)
                {
                    List<FamilyInstance> doors = new List<FamilyInstance>();
                    foreach (var v1 in doorWindows)
                    {
                        // The door or window line is lifted to the half-space line's height first,
                        // so the parallel and distance tests ignore height.
                        Line doorWindowsLine = v1.GetWinDoorLine().UniteZ(v.GetEndPoint(0).Z);
                        if (!v.IsParallel(doorWindowsLine))
                        {
                            continue;
                        }

                        if (v.GetDistance(doorWindowsLine) > 160.MmToFoot())
                        {
                            continue;
                        }

                        Line line1 = v.UniteZ(doorWindowsLine.GetEndPoint(0).Z);
                        XYZ p1 = doorWindowsLine.GetEndPoint(0).GetProject(line1);
                        XYZ p2 = doorWindowsLine.GetEndPoint(1).GetProject(line1);
                        // These branches together keep an opening when at least one of its two
                        // projected ends falls on the half-space line.
                        if (p1.IsInLine(line1) && p2.IsInLine(line1))
                        {
                            doors.Add(v1);
                        }
                        else if (p1.IsInLine(line1) || p2.IsInLine(line1))
                        {
                            if (p1.IsInLine(line1) && !p2.IsInLine(line1))
                            {
                                doors.Add(v1);
                            }
                            else if (p2.IsInLine(line1) && !p1.IsInLine(line1))
                            {
                                doors.Add(v1);
                            }
                        }
                    }

                    if (doors != null && doors.Count != 0)
                    {
                        // ExpendDoorsInCurve returns the parts of v not covered by the openings.
                        // An empty result means the line adds no candidate segment.
                        List<Curve> curves2 = ExpendDoorsInCurve(doors, v, Doc);
                        foreach (var curve2 in curves2)
                        {
                            yjRoomLines2.Add((curve2 as Line));
                        }
                    }
                    else
                    {
                        yjRoomLines2.Add(v);
                    }
                }

                // Like CreateFireHydrantStandard: the first pass uses isYJPublicRoom with SJ
                // handling and spacing checks, and the fallback uses isYJofesst with door and arc
                // tests.
                while (true)
                {
                    if (!flag)
                    {
                        // Candidate lines are tried in the order built above, and the first
                        // hydrant placed ends the loop.
                        foreach (var line in yjRoomLines2)
                        {
                            RoomCurveAndWallEntity roomCurveAndWallT = null;
                            // The first entity with a remaining curve parallel to the line and
                            // overlapping it supplies the walls and the wall line used for facing.
                            foreach (RoomCurveAndWallEntity roomCurveAndWall in curveWalls)
                            {
                                foreach (Curve roomCurve in roomCurveAndWall.RemainCurves)
                                {
                                    Line roomCurveTemp = roomCurve as Line;
                                    Line roomCurveTemp1 = roomCurveTemp.UniteZ(line.GetEndPoint(0).Z);
                                    if (line.IsParallel(roomCurveTemp1) &&
                                        roomCurveTemp1.GetOverlappingLine(line) != null)
                                    {
                                        roomCurveAndWallT = roomCurveAndWall;
                                        break;
                                    }
                                }
                                if (roomCurveAndWallT != null)
                                    break;
                            }
                            if (roomCurveAndWallT != null)
                            {
                                // Only entities whose IsParOrVer is false are used in either pass.
                                if (roomCurveAndWallT.IsParOrVer == false)
                                {
                                    List<ElementId> wallIds = roomCurveAndWallT.Walls;
                                    List<Wall> wallList = new List<Wall>();
                                    foreach (var v2 in wallIds)
                                    {
                                        wallList.Add(Doc.GetElement(v2) as Wall);
                                    }

                                    // stairs is not passed, so isYJPublicRoom runs without a stair
                                    // list. This method only looks at SJRoom from its outputs.
                                    Line yjLine = isYJPublicRoom(Doc, curveWalls, line, roomCurves, wallList,
                                        rooms, ref SJRooms, room, out Room SJRoom,
                                        out List<Line> lineList, out Room starisRoom);
                                    if (yjLine != null)
                                    {
                                        int i = 0;

                                        // The facing comes from the matched entity's wall line,
                                        // built the same way as in CreateFireHydrant.
                                        XYZ wallLineStartPoint = roomCurveAndWallT.WallLine.GetEndPoint(0).UniteZ(yjLine.GetEndPoint(0).Z);
                                        XYZ projectPoint = wallLineStartPoint.GetProject(yjLine);
                                        XYZ fireHydrantVector = Line.CreateBound(wallLineStartPoint, projectPoint).Direction
                                            .GetNormal().Negate();
                                        bool hasDoor = true;

                                        ContinueWhile:
                                        while (true)
                                        {
                                            XYZ point1 = null;
                                            XYZ point2 = null;
                                            XYZ fireHydrantPoint = null;
                                            // The SJ-room choice of end matches CreateFireHydrant.
                                            // Otherwise lines over 750 mm use the point 400 mm in
                                            // from end i, and shorter lines use the evaluated
                                            // point.
                                            if (SJRoom != null)
                                            {
                                                FamilyInstance door = SJRoom.GetDoors(Doc).FirstOrDefault();
                                                XYZ doorPoint = door.GetPoint()
                                                    .UniteZ(yjLine.GetEndPoint(0).Z); //保险间一侧的门   
                                                point1 = yjLine.GetEndPoint(0) + yjLine.Direction * 400.MmToFoot();
                                                point2 = yjLine.GetEndPoint(1) + yjLine.Direction.Negate() * 400.MmToFoot();
                                                if (point1.DistanceTo(doorPoint) > point2.DistanceTo(doorPoint))
                                                {
                                                    fireHydrantPoint = point1;
                                                    if (!hasDoor)
                                                    {
                                                        fireHydrantPoint = point2;
                                                    }
                                                }
                                                else
                                                {
                                                    fireHydrantPoint = point2;
                                                    if (!hasDoor)
                                                    {
                                                        fireHydrantPoint = point1;
                                                    }
                                                }
                                            }
                                            else if (yjLine.Length > 750.MmToFoot() && i == 0)
                                            {
                                                fireHydrantPoint = yjLine.GetEndPoint(i) + yjLine.Direction * 400.MmToFoot();
                                            }
                                            else if (yjLine.Length > 750.MmToFoot() && i == 1)
                                            {
                                                fireHydrantPoint = yjLine.GetEndPoint(i) + yjLine.Direction.Negate() * 400.MmToFoot();
                                            }
                                            else
                                            {

                                                // Every branch above sets fireHydrantPoint, so the
                                                // clash check below runs without a null test on the
                                                // point.
                                                fireHydrantPoint = yjLine.GetEvaluate();
                                            }

                                            bool checkFlag = true;
                                            #region 智能检测消防设施
                                            // The clash rules match CreateFireHydrant: 500 mm for
                                            // perpendicular facings and 750 mm for the same
                                            // facing, moving to the other end or giving up.
                                            if (fireHydrants != null && fireHydrants.Count != 0)
                                            {
                                                for (int j = 0; j < fireHydrants.Count; j++)
                                                {
                                                    var fireHydrant2Points = fireHydrantPoint;
                                                    var pointXj2 = ((fireHydrants[j].Location as LocationPoint).Point).UniteZ(fireHydrantPoint.Z);
                                                    if ((fireHydrants[j].FacingOrientation).IsVertical(fireHydrantVector))
                                                    {
                                                        if (fireHydrant2Points.DistanceTo(pointXj2) > 500.MmToFoot()) continue;
                                                        else if (fireHydrant2Points.DistanceTo(pointXj2) < 500.MmToFoot() && i == 0 && SJRoom == null)
                                                        {
                                                            i = 1;
                                                            goto ContinueWhile;
                                                        }
                                                        else if (fireHydrant2Points.DistanceTo(pointXj2) < 500.MmToFoot() && i == 1 && SJRoom == null)
                                                        {
                                                            checkFlag = false;
                                                            break;
                                                        }
                                                        else if (fireHydrant2Points.DistanceTo(pointXj2) < 500.MmToFoot() && hasDoor && SJRoom != null)
                                                        {
                                                            hasDoor = false;
                                                            goto ContinueWhile;
                                                        }
                                                    }
                                                    else if ((fireHydrants[j].FacingOrientation).IsVectorsEqual(fireHydrantVector))
                                                    {
                                                        if (fireHydrant2Points.DistanceTo(pointXj2) >= 750.MmToFoot())
                                                            continue;
                                                        else if (fireHydrant2Points.DistanceTo(pointXj2) < 750.MmToFoot() && i == 0 && SJRoom == null)
                                                        {
                                                            i = 1;
                                                            goto ContinueWhile;
                                                        }
                                                        else if (fireHydrant2Points.DistanceTo(pointXj2) < 750.MmToFoot() && i == 1 && SJRoom == null)
                                                        {
                                                            checkFlag = false;
                                                            break;
                                                        }
                                                        else if (fireHydrant2Points.DistanceTo(pointXj2) < 750.MmToFoot() && hasDoor && SJRoom != null)
                                                        {
                                                            hasDoor = false;
                                                            goto ContinueWhile;
                                                        }
                                                    }
                                                }
                                            }
                                            #endregion

                                            // A clear candidate is created and added. Either way
                                            // the inner loop ends, so each line gets one accepted
                                            // attempt.
                                            if (checkFlag)
                                            {
                                                double height = 0;

                                                using (Transaction hydrant = new Transaction(Doc, "创建消火栓"))
                                                {
                                                    hydrant.Start();
                                                    fireHydrant = FireHydrantUtil.CreateInstance(Doc, fireHydrantPoint, level,
                                                            fireHydrantVector, false, gateValveSymbol, ref height);

                                                    hydrant.Commit();
                                                }

                                                fireHydrants.Add(fireHydrant);
                                            }
                                            // Reaching this break without placing lets the foreach
                                            // go on to the next half-space line.
                                            break;
                                        }
                                    }
                                }
                            }
                            if (fireHydrant != null)
                                break;
                        }
                        // If the first pass placed nothing, flag is set and the outer while runs
                        // the fallback branch below.
                        if (fireHydrant == null && flag == false)
                        {
                            flag = true;
                            continue;
                        }
                        break;
                    }
                    else if (flag)
                    {
                        // Fallback pass: the same line-to-entity match. Then the isYJofesst trim
                        // or the line itself, over 900 mm, gets an end-based point without spacing
                        // checks.
                        foreach (var line in yjRoomLines2)
                        {
                            RoomCurveAndWallEntity roomCurveAndWallT = null;
                            foreach (var roomCurveAndWall in curveWalls)
                            {
                                foreach (var roomCurve in roomCurveAndWall.RemainCurves)
                                {
                                    Line roomCurveTemp = roomCurve as Line;
                                    Line roomCurveTemp1 = roomCurveTemp.UniteZ(line.GetEndPoint(0).Z);
                                    if (line.IsParallel(roomCurveTemp1) &&
                                        roomCurveTemp1.GetOverlappingLine(line) != null)
                                    {
                                        roomCurveAndWallT = roomCurveAndWall;
                                        break;
                                    }
                                }
                                if (roomCurveAndWallT != null)
                                    break;
                            }
                            if (roomCurveAndWallT != null)
                            {
                                if (roomCurveAndWallT.IsParOrVer == false)
                                {
                                    // A trimmed line of 900 mm or less drops the candidate, and
                                    // the untrimmed line is not tried in that case.
                                    Line YJLine1 = isYJofesst(Doc, curveWalls, line, roomCurves);
                                    Line YJLine = null;
                                    if (YJLine1 != null && YJLine1.Length > 900.MmToFoot())
                                    {
                                        YJLine = YJLine1;
                                    }
                                    else if (YJLine1 == null && line.Length > 900.MmToFoot())
                                    {
                                        YJLine = line;
                                    }

                                    if (YJLine != null)
                                    {
                                        // i is 0 or 1 here and picks the end that the 400 mm
                                        // offset steps in from.
                                        int i = 0;
                                        while (true)
                                        {
                                            XYZ fireHydrantPoint = null;
                                            if (i == 0)
                                            {
                                                fireHydrantPoint = YJLine.GetEndPoint(i) + YJLine.Direction * 400.MmToFoot();
                                            }
                                            else if (i == 1)
                                            {
                                                fireHydrantPoint = YJLine.GetEndPoint(i) + YJLine.Direction.Negate() * 400.MmToFoot();
                                            }

                                            XYZ wallLineStartPoint = roomCurveAndWallT.WallLine.GetEndPoint(0).UniteZ(YJLine.GetEndPoint(0).Z);
                                            XYZ projectPoint = wallLineStartPoint.GetProject(YJLine);
                                            // The facing points from the projection on YJLine
                                            // toward the wall line's start, the same direction the
                                            // first pass builds with Negate.
                                            XYZ fireHydrantVector = Line.CreateBound(projectPoint, wallLineStartPoint).Direction
                                                .GetNormal();
                                            List<string> layerNames = new List<string> { "大风_单双栓专用线" };
                                            List<Line> lines = new List<Line>();
                                            // As in CreateFireHydrantM, the instance is placed
                                            // first so that its side lines with the given line
                                            // style can be read back and tested.
                                            using (Transaction hydrant = new Transaction(Doc, "创建消火栓"))
                                            {
                                                hydrant.Start();
                                                double height = 0;
                                                fireHydrant = FireHydrantUtil.CreateInstance(Doc, fireHydrantPoint, level,
                                                    fireHydrantVector, true, gateValveSymbol, ref height);
                                                hydrant.Commit();
                                            }

                                            lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, fireHydrant,
                                                layerNames, "辅助线");

                                            XYZ hydrantPoint = fireHydrant.GetPoint();

                                            foreach (Line line1 in lines)
                                            {
                                                // An arc centred on firstLine's evaluated point, at
                                                // the side lines' height, with radius half of
                                                // firstLine's length. A side line crossing it
                                                // deletes the hydrant. Example: a 1200 mm firstLine
                                                // gives a 600 mm radius. firstLine must be non-null
                                                // to reach this.
                                                Arc deg = WaterLine.CreateArc(Doc, firstLine.GetEvaluate().UniteZ(lines.FirstOrDefault().GetEndPoint(0).Z),
                                                        firstLine.Length / 2);

                                                JtDocument.CreateCurveByLines(Doc, deg);
                                                // The arc test comes before the door tests for each
                                                // side line. A hit deletes at once and skips the
                                                // door checks for that line.
                                                if (deg.IsIntersect(line1))
                                                {
                                                    using (Transaction ts = new Transaction(Doc, "删除消火栓"))
                                                    {
                                                        ts.Start();
                                                        Doc.Delete(fireHydrant.Id);
                                                        fireHydrant = null;
                                                        ts.Commit();
                                                    }
                                                    break;
                                                }

                                                // Door checks repeat CreateFireHydrantM: a point
                                                // inside the swing outline, or a side line crossing
                                                // any piece of it, deletes the hydrant.
                                                foreach (FamilyInstance doorWindow in doorWindows)
                                                {
                                                    if (doorWindow.Symbol.Family.Name.Contains("门"))
                                                    {
                                                        List<Curve> doorCurves =
                                                            GetDoorCurves(
                                                                doorWindow,
                                                                hydrantPoint.Z);

                                                        JtDocument.CreateCurveByLines(Doc, doorCurves);

                                                        if (hydrantPoint.IsInPolygon(doorCurves))
                                                        {
                                                            using (Transaction ts = new Transaction(Doc, "删除消火栓"))
                                                            {
                                                                ts.Start();
                                                                if (fireHydrant != null && fireHydrant.Id != null)
                                                                {
                                                                    Doc.Delete(fireHydrant.Id);
                                                                    fireHydrant = null;
                                                                }
                                                                ts.Commit();
                                                            }
                                                            break;
                                                        }

                                                        Line yjLine1 = line1.UniteZ(hydrantPoint.Z);
                                                        List<Curve> intersectCurves = new List<Curve>();
                                                        foreach (var curves1 in doorCurves)
                                                        {
                                                            var curves11 = curves1;
                                                            if (curves11 is Line)
                                                            {
                                                                if (curves11.IsIntersect(yjLine1))
                                                                {
                                                                    intersectCurves.Add(curves11);
                                                                }
                                                            }
                                                            else if (curves11 is Arc)
                                                            {
                                                                var arc = curves11 as Arc;
                                                                if (arc.IsIntersect(yjLine1))
                                                                {
                                                                    intersectCurves.Add(arc);
                                                                }
                                                            }

                                                            if (intersectCurves != null && intersectCurves.Count != 0)
                                                            {
                                                                using (Transaction ts = new Transaction(Doc, "删除消火栓"))
                                                                {
                                                                    ts.Start();
                                                                    if (fireHydrant != null && fireHydrant.Id != null)
                                                                    {
                                                                        Doc.Delete(fireHydrant.Id);
                                                                        fireHydrant = null;
                                                                    }
                                                                    ts.Commit();
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        if (fireHydrant == null)
                                                            break;
                                                    }
                                                }
                                                if (fireHydrant == null)
                                                    break;
                                            }
                                            // A surviving hydrant is added and stops the search. A
                                            // deletion at end 0 retries end 1, and otherwise the
                                            // next half-space line is tried.
                                            if (fireHydrant != null)
                                            {
                                                fireHydrants.Add(fireHydrant);
                                                break;
                                            }
                                            else
                                            if (fireHydrant == null && i == 0)
                                            {
                                                i = 1;
                                                continue;
                                            }
                                            break;

                                        }
                                    }
                                }
                            }
                            if (fireHydrant != null)
                                break;
                        }
                    }

                    // After the fallback, flag is true, so this always leads to the final break,
                    // and the while runs at most twice.
                    if (fireHydrant == null && flag == false)
                    {
                        flag = true;
                        continue;
                    }

                    break;
                }
            }
        }

        /// <summary>  
        /// 检查当前找到的线是否满足至少700的长度，用于判断是否符合条件  
        /// </summary>  
        /// <param name="Doc"></param>  
        /// <param name="curveWalls">存放房间中的所有边界线信息的集合</param>  
        /// <param name="line">不满足条件的线</param>  
        /// <param name="roomCurves">前厅的所有边界线</param>  
        /// <param name="wallList">创建消火栓的位置线对应的墙集合，一般创建一个，有时同时创建2个，则共用一个</param>  
        /// <param name="rooms"> 视图中的所有房间</param>  
        /// <param name="SJRooms">方法内最终确定创建消火栓的安全出口集合</param>  
        /// <param name="room">当前的前室</param>  
        /// <param name="SJRoom">返回的有符合要求的安全出口，则返回，否则返回null</param>  
        /// <param name="lineList">如果属于是楼梯，则存放楼梯休息平台的边界线，否则返回空集合</param>  
        /// <param name="starisRoom">存放是楼梯间或前室的房间，否则返回null</param>  
        /// <param name="stairs">存放视图中的所有楼梯，如果楼梯，则为空</param>  
        /// <returns></returns>  
        public Line isYJPublicRoom(Document Doc, List<RoomCurveAndWallEntity> curveWalls, Line line, List<Curve> roomCurves,
            List<Wall> wallList, List<Room> rooms, ref List<Room> SJRooms, Room room, out Room SJRoom,
            out List<Line> lineList, out Room starisRoom, List<Stairs> stairs = null)
        {
            // Every out value is set before any early path, so callers always get lineList as a
            // list, possibly empty, and null for starisRoom and SJRoom unless a match sets them.
            starisRoom = null;
            lineList = new List<Line>();
            // Two entry routes: a trimmed line from isYJofesst longer than 700 mm, or no trimmed
            // line and the given line longer than 700 mm. A trimmed line of 700 mm or less returns
            // null.
            Line YJLine1 = isYJofesst(Doc, curveWalls, line, roomCurves);
            Line YJLine = null;
            SJRoom = null;
            // In this branch, a break only leaves the inner wall loop. Later rooms sharing the
            // same wall can still overwrite YJLine, SJRoom and the stair outputs before the wall
            // loop ends.
            if (YJLine1 != null && YJLine1.Length > 700.MmToFoot())
            {
                foreach (Wall wall in wallList)
                {
                    // A wall's location line, lifted to the candidate's height, is overlapped with
                    // the candidate. The overlap must be over 700 mm to count as the shared face.
                    Line YJLine2 = WaterLine.GetOverlappingLine2(wall.GetCurve().GetLine().UniteZ(YJLine1.GetEndPoint(0).Z),
                        YJLine1);

                    if (YJLine2 != null && YJLine2.Length > 700.MmToFoot())
                    {
                        // Other rooms are checked for sharing the wall. The current room and rooms
                        // that count as electric wells are ignored, and so are null entries.
                        foreach (Room room1 in rooms)
                        {
                            if (room1 != null)
                            {
                                if (room1.Id != room.Id && !room1.IsElectricWells())
                                {
                                    // Only the first boundary loop of the neighbour supplies its
                                    // walls.
                                    List<Wall> wallList1 = room1.GetBoundsIsWall(Doc).FirstOrDefault();
                                    foreach (Wall wall1 in wallList1)
                                    {
                                        if (wall.Id == wall1.Id)
                                        {
                                            // SJ neighbour: with SJRooms empty, it is claimed and
                                            // added to the shared list. With SJRooms non-empty, it
                                            // is accepted only if it is not yet listed, and in
                                            // that case it is not added.
                                            if (RoomUtil.IsSj(room1))
                                            {
                                                if (SJRooms != null && SJRooms.Count != 0)
                                                {
                                                    List<Room> rooms1 = new List<Room>();
                                                    foreach (var v3 in SJRooms)
                                                    {
                                                        if (v3.Id == room1.Id)
                                                        {
                                                            rooms1.Add(room1);
                                                        }
                                                    }
                                                    // rooms1 gathers this room once for each matching
                                                    // entry in SJRooms. Any entry means the room is
                                                    // already claimed and is passed over.
                                                    if (rooms1 == null || rooms1.Count <= 0)
                                                    {
                                                        YJLine = YJLine2;
                                                        SJRoom = room1;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // SJRooms is dereferenced here without a null check,
                                                    // so callers must pass a list.
                                                    YJLine = YJLine2;
                                                    SJRooms.Add(room1);
                                                    SJRoom = room1;
                                                    break;
                                                }

                                            }
                                            else
                                            {
                                                // Staircase neighbour: its Stairs is found and the
                                                // landing lines are built, for CreateFireHydrant's
                                                // staircase branch. starisRoom names the staircase.
                                                if (room1.IsStaircase())
                                                {
                                                    // With stairs null, GetRoomStairs catches the
                                                    // failure and returns null. GetStairsRunCurve then
                                                    // gets no run curves and returns an empty list.
                                                    Stairs stair = GetRoomStairs(stairs, room1);
                                                    lineList = GetStairsRunCurve(stair, room1);
                                                    YJLine = YJLine2;
                                                    starisRoom = room1;
                                                    break;
                                                }
                                                // Any other neighbour makes the overlap the
                                                // candidate line without SJ or stair details.
                                                YJLine = YJLine2;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // After a wall yields a line, the remaining walls are not tried.
                    if (YJLine != null)
                    {
                        break;
                    }
                }
            }
            else if (YJLine1 == null && line.Length > 700.MmToFoot())
            {
                // Second route: the untrimmed line is over 700 mm. The neighbour rules are the
                // same as above.
                foreach (Wall wall in wallList)
                {
                    Line YJLine2 =
                        WaterLine.GetOverlappingLine2(wall.GetCurve().GetLine().UniteZ(line.GetEndPoint(0).Z), line);

                    if (YJLine2 != null && YJLine2.Length > 700.MmToFoot())
                    {
                        foreach (Room room1 in rooms)
                        {
                            if (room1 != null)
                            {
                                if (room1.Id != room.Id && !room1.IsElectricWells())
                                {
                                    List<Wall> wallList1 = room1.GetBoundsIsWall(Doc).FirstOrDefault();
                                    foreach (Wall wall1 in wallList1)
                                    {
                                        if (wall.Id == wall1.Id)
                                        {
                                            if (RoomUtil.IsSj(room1))
                                            {
                                                if (SJRooms != null && SJRooms.Count != 0)
                                                {
                                                    List<Room> rooms1 = new List<Room>();
                                                    foreach (var v3 in SJRooms)
                                                    {
                                                        if (v3.Id == room1.Id)
                                                        {
                                                            rooms1.Add(room1);
                                                        }
                                                    }
                                                    if (rooms1 == null || rooms1.Count <= 0)
                                                    {
                                                        YJLine = YJLine2;
                                                        SJRoom = room1;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    YJLine = YJLine2;
                                                    SJRooms.Add(room1);
                                                    SJRoom = room1;
                                                    break;
                                                }

                                            }
                                            else
                                            {
                                                if (room1.IsStaircase())
                                                {
                                                    Stairs stair = GetRoomStairs(stairs, room1);
                                                    lineList = GetStairsRunCurve(stair, room1);
                                                    YJLine = YJLine2;
                                                    starisRoom = room1;
                                                    break;
                                                }
                                                YJLine = YJLine2;
                                                break;
                                            }
                                        }
                                    }
                                    // Unlike the first branch, this route stops the room loop at
                                    // the first room that gives a line.
                                    if (YJLine != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (YJLine != null)
                    {
                        break;
                    }
                }
            }

            return YJLine;
        }

        /// <summary>  
        /// 检查边界线是否与另一条边界线竖直且没有包含关系  
        /// </summary>  
        /// <param name="Doc"></param>  
        /// <param name="curveWalls">存放房间中的所有边界线信息的集合</param>  
        /// <param name="line">不满足条件的线</param>  
        /// <param name="roomCurves">前厅的所有边界线</param>  
        /// <returns>满足上述条件则返回线，否则返回null</returns>  
        public Line isYJofesst(Document Doc, List<RoomCurveAndWallEntity> curveWalls, Line line,
            List<Curve> roomCurves)
        {
            // The first remaining boundary curve that meets the given line at a right angle and
            // points outward from the room gives a trimmed copy of that line. The trim starts one
            // wall width in from its start.
            Line YJLine2 = null;
            foreach (RoomCurveAndWallEntity curveWall in curveWalls)
            {
                foreach (var curve in curveWall.RemainCurves)
                {
                    Line line1 = line;
                    // The other curve is lifted to the line's height so the equality and
                    // intersection tests ignore height.
                    Line line2 = curve.GetLine().UniteZ(line1.GetEndPoint(0).Z);
                    // The line's own boundary curve, equal within 0.01, is skipped.
                    if (!line2.IsEqual(line, 0.01))
                    {
                        // Both an intersection from CurveRelationUtil with the given option flags
                        // and a right angle between the two lines are needed before the corner is
                        // examined.
                        if (CurveRelationUtil.IntersectCurve(line, line2, out XYZ resultPoint, true, false, false) &&
                            curve.GetLine().IsVertical(line))
                        {
                            // UniteInsterLine works on line1 and line2 by ref and returns their
                            // shared point. line1 may come back changed, and the trim below uses
                            // that returned line1.
                            resultPoint = JtLine.UniteInsterLine(ref line1, ref line2);

                            // The point is stepped 300 mm along the vector GetVectorByLines gives
                            // for the two lines. If it is still inside the room, the corner opens
                            // inward and is passed over.
                            XYZ vectorTemp = WaterXyz.GetVectorByLines(line1, line2).GetNormal();

                            resultPoint = resultPoint + vectorTemp * 300.MmToFoot(); //再往外侧平移300

                            //如果平移后在前室中
                            WaterLine.SetCurvesZ(roomCurves, line1.GetEvaluate().Z); //将所有的线设置为同高度

                            // roomCurves was lifted to line1's height just above, so this test
                            // compares in one plane.
                            if (resultPoint.IsInPolygon(roomCurves)) continue;
                            // The wall width comes from the entity's first wall.
                            Wall wall1 = Doc.GetElement(curveWall.Walls.FirstOrDefault()) as Wall;

                            XYZ normal = line1.Direction.GetNormal();
                            // The start is moved one wall width along line1. Example: a 3000 mm
                            // line with a 200 mm wall gives a 2800 mm line from 200 mm to 3000 mm.
                            // This is measured from line1's start whichever end the corner is at.
                            XYZ startPoint = line1.GetEndPoint(0) + normal * wall1.Width;
                            // Line.CreateBound throws when the wall is at least as wide as line1
                            // is long, because the new start would then lie at or past the end.
                            YJLine2 = Line.CreateBound(startPoint, line1.GetEndPoint(1));

                            break;
                        }
                    }
                }
                if (YJLine2 != null)
                {
                    break;
                }
            }

            return YJLine2;
        }

        /// <summary>  
        /// 在有门的位置上的线段拆分，拆分为两部分  
        /// </summary>  
        /// <param name="itemInstances">位于一个线上的门或窗</param>  
        /// <param name="wallLine">线段</param>  
        /// <returns></returns>  
        public static List<Curve> ExpendDoorsInCurve(List<FamilyInstance> itemInstances, Line wallLine, Document Doc)
        {
            // Builds the pieces of wallLine that lie outside the given doors and windows. The
            // first opening splits wallLine itself, and each later opening splits the piece that
            // contains it. On an exception, the message is shown and the pieces built so far are
            // returned.
            List<Curve> americanCurve = new List<Curve>();
            try
            {
                foreach (FamilyInstance item in itemInstances)
                {
                    int countForeach = americanCurve.Count;
                    // The opening's line and the projections below are flattened to Z 0, so
                    // containment ignores height.
                    Line xLine = item.GetWinDoorLine().UniteZ(0);
                    XYZ point1 = item.GetPoint().UniteZ(0);
                    // Until some opening splits the line, the list stays empty, and each opening
                    // is tried against the whole wall line in the else branch.
                    if (americanCurve.Count > 0)
                    {
                        for (int i = 0; i < americanCurve.Count; i++)
                        {
                            Line curveDemo = americanCurve[i] as Line;
                            // Both ends of the opening are projected onto wallLine, and they must
                            // lie within the current piece for that piece to be split.
                            XYZ wallPoint1 = wallLine.Project(xLine.GetEndPoint(0)).XYZPoint.UniteZ(0);
                            XYZ wallPoint2 = wallLine.Project(xLine.GetEndPoint(1)).XYZPoint.UniteZ(0);
                            if (wallPoint1.IsInLine(curveDemo.UniteZ(0)) &&
                                wallPoint2.IsInLine(curveDemo.UniteZ(0)))
                            {
                                // The split is done only if some piece still overlaps the wall
                                // line. The first such piece triggers it, and the inner loop ends.
                                for (int j = 0; j < americanCurve.Count; j++)
                                {
                                    Line wallDemos = americanCurve[j].GetLine().UniteZ(0);
                                    Line intLine = wallDemos.GetOverlappingLine(wallLine.UniteZ(0));
                                    if (intLine == null)
                                    {
                                        continue;
                                    }
                                    StringBuilder msg = new StringBuilder();
                                    // GetNoOverlap returns the parts of curveDemo outside the
                                    // opening line. They are appended, and the split piece is
                                    // removed.
                                    List<Line> lines = ElectricLine.GetNoOverlap(curveDemo, xLine, ref msg);
                                    americanCurve.AddRange(lines);
                                    americanCurve.Remove(curveDemo);
                                    // After the removal, the index is held at 0 or stepped back by
                                    // one before the loop increments it, so the scan goes on
                                    // without skipping pieces that have moved.
                                    if (i == 0)
                                    {
                                        i = 0;
                                    }
                                    else
                                    {
                                        i--;
                                    }


                                    break;
                                }

                            }
                        }
                    }
                    else
                    {
                        // First split: both projected ends must fall within wallLine. Otherwise
                        // the opening is ignored and the list stays empty for the next opening.
                        XYZ wallPoint1 = wallLine.Project(xLine.GetEndPoint(0)).XYZPoint.UniteZ(0);
                        XYZ wallPoint2 = wallLine.Project(xLine.GetEndPoint(1)).XYZPoint.UniteZ(0);
                        if (wallPoint1.IsInLine(wallLine.UniteZ(0)) &&
                            wallPoint2.IsInLine(wallLine.UniteZ(0)))
                        {
                            XYZ wallPoint1New = wallLine.GetEndPoint(0).UniteZ(0);
                            XYZ wallPoint2New = wallLine.GetEndPoint(1).UniteZ(0);
                            XYZ wallPoint1New1 = new XYZ(Math.Round(wallPoint1.X, 2), Math.Round(wallPoint1.Y, 2), 0);
                            XYZ wallPoint2New1 = new XYZ(Math.Round(wallPoint2.X, 2), Math.Round(wallPoint2.Y, 2), 0);
                            XYZ wallPoint1NewN = new XYZ(Math.Round(wallPoint1New.X, 2), Math.Round(wallPoint1New.Y, 2), 0);
                            XYZ wallPoint2NewN = new XYZ(Math.Round(wallPoint2New.X, 2), Math.Round(wallPoint2New.Y, 2), 0);

                            StringBuilder msg = new StringBuilder();
                            // The pieces of wallLine outside the opening become the starting set
                            // for later openings.
                            List<Line> lines = ElectricLine.GetNoOverlap(wallLine, xLine, ref msg);

                            americanCurve.AddRange(lines);
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown through the helper, and the partial list is still returned.
                JtException.ShowExceptionMessage(ex);
            }

            return americanCurve;
        }

        /// <summary>  
        /// 获取楼梯的所有跑的边界线  
        /// </summary>  
        /// <param name="stair1"></param>  
        /// <returns></returns>  
        public List<Curve> GetStairsCurve(Stairs stair1)
        {
            // The curves of each run's stairs path are gathered, in run order. An exception, for
            // example a null stair, is swallowed and leaves what was gathered so far.
            List<Curve> curves = new List<Curve>();
            try
            {
                List<ElementId> ids = stair1.GetStairsRuns().ToList();
                foreach (ElementId id in ids)
                {
                    // Runs are fetched from YjBaseCommand.Doc, so the stairs must belong to the
                    // active command document.
                    StairsRun run = YjBaseCommand.Doc.GetElement(id) as StairsRun;
                    // Each run's path CurveLoop is split into its curves and added to the result.
                    CurveLoop loop = run.GetStairsPath();
                    List<Curve> path = new List<Curve>();
                    foreach (Curve line in loop)
                    {
                        path.Add(line);
                    }
                    curves.AddRange(path);
                }
            }
            catch (Exception)
            {
            }
            return curves;
        }

        /// <summary>  
        /// 获取楼梯对应的楼梯间的房间  
        /// </summary>  
        /// <param name="stairs"></param>  
        /// <param name="itemRoom"></param>  
        /// <returns></returns>  
        public Stairs GetRoomStairs(List<Stairs> stairs, Room itemRoom)
        {
            // Returns the first stair whose first path curve has its evaluated point inside the
            // room's first boundary loop, with both flattened to Z 0. Returns null if none is
            // found or if any step throws.
            Stairs stairsRet = null;
            try
            {
                // Only the first boundary loop of the room is used, and each segment is turned
                // into a line at Z 0.
                IList<BoundarySegment> boundarySegments =
                    (itemRoom.GetBoundarySegments(new SpatialElementBoundaryOptions())).FirstOrDefault();
                List<Curve> curves1 = new List<Curve>();
                foreach (BoundarySegment boundarySegment in boundarySegments)
                {
                    curves1.Add((boundarySegment.GetCurve().GetLine()).UniteZ(0));
                }
                // A stair with no path curves makes FirstOrDefault null and throws. The catch
                // below then ends the whole search with the result found so far.
                foreach (Stairs stair in stairs)
                {
                    List<Curve> curves2 = GetStairsCurve(stair);
                    // One path point decides which room a stair belongs to, so a stair lying
                    // across two rooms goes to whichever contains that point.
                    XYZ p1 = (curves2.FirstOrDefault().GetEvaluate()).UniteZ(0);
                    if (p1.IsInPolygon(curves1))
                    {
                        stairsRet = stair;
                        break;
                    }

                }
            }
            catch (Exception)
            {
            }
            return stairsRet;
        }

        /// <summary>  
        /// 获取楼梯的休息平台的边界  
        /// </summary>  
        /// <param name="stairs"></param>  
        /// <param name="room"></param>  
        /// <returns></returns>  
        public List<Line> GetStairsRunCurve(Stairs stairs, Room room)
        {
            // Every path curve must be a Line, because Cast<Line> throws on any other curve type.
            List<Line> ourCurves = GetStairsCurve(stairs).Cast<Line>().ToList();
            List<Line> stairsLine = new List<Line>();
            // With no run paths, an empty list is returned before the room is read.
            if (ourCurves.Count == 0) return stairsLine;
            // The room's first loop is merged and lifted to the height of the first run path, so
            // projections below stay on that plane.
            List<Curve> curves = room.GetCurve().FirstOrDefault(); //获取房间的所有边界线
            JtCurve.Merge(ref curves, 0.001);
            WaterLine.SetCurvesZ(curves, ourCurves.FirstOrDefault().GetEndPoint(0).Z);

            List<Line> line1 = new List<Line>();
            List<Line> line2 = new List<Line>();
            // Room edges are split into those not perpendicular to the first run path, which are
            // used, and those perpendicular to it.
            foreach (var curve in curves)
            {
                Line curve1 = curve as Line;
                if (!curve1.IsVertical(ourCurves.FirstOrDefault()))
                {
                    line1.Add(curve1);
                }
                else if (curve1.IsVertical(ourCurves.FirstOrDefault()))
                {
                    line2.Add(curve1);
                }
            }

            // Each run path's ends are projected onto the nearest room edge that is not
            // perpendicular to it, which gives that run's edge along the wall. Example: a path
            // from (0,0) to (0,3) with nearest edge x = -1 gives (-1,0)–(-1,3).
            foreach (Line ourCurve in ourCurves)
            {
                double dis = 0;
                // GetNearLineByLine also writes the distance into dis, which is reset before each
                // run.
                Line nearLine = WaterLine.GetNearLineByLine(ourCurve, line1, ref dis);
                XYZ p1 = ourCurve.GetEndPoint(0).GetProject(nearLine);
                XYZ p2 = ourCurve.GetEndPoint(1).GetProject(nearLine);
                Line line = Line.CreateBound(p1, p2);
                stairsLine.Add(line);

            }
            // With two runs, the two projected edges are joined end to end crosswise, which closes
            // the landing outline with two more lines. With one run its edge is returned alone.
            if (stairsLine.Count < 2) return stairsLine;
            Line stairLine = stairsLine[0];
            Line stairLine1 = stairsLine[1];
            XYZ stairLineStart = stairLine.GetEndPoint(0);
            XYZ stairLine1End = stairLine1.GetEndPoint(1);
            stairsLine.Add(Line.CreateBound(stairLineStart, stairLine1End));
            XYZ stairLineEnd = stairLine.GetEndPoint(1);
            XYZ stairLine1Start = stairLine1.GetEndPoint(0);
            stairsLine.Add(Line.CreateBound(stairLineEnd, stairLine1Start));
            return stairsLine;
        }

        //获取门的洞口的边界线
        public List<Curve> GetDoorCurves(FamilyInstance door, double z = 0.0)
        {
            //重新得到门族的方向向量
            string doorFamily = door.Symbol.FamilyName;
            // Returns the swing outline of a door at height z: the door line, each leaf rotated
            // open, and the arc its free end sweeps. The family-name keywords choose single,
            // double, mother-child or door-with-window shapes. Any other family returns an empty
            // list.
            var doorCurves = new List<Curve>();
            // The facing vector and the leaf direction decide which way each leaf is rotated.
            var v3 = door.FacingOrientation.GetNormal();
            // z defaults to 0. Callers pass the hydrant's height so the outline matches it.
            var doorLine = door.GetWinDoorLine().UniteZ(z);
            var doorLineVector = doorLine.Direction.GetNormal();
            var startPoint1 = doorLine.GetEndPoint(0);
            var endPoint1 = doorLine.GetEndPoint(1);
            //默认90度
            double doorAngle = 0;

            // The opening angle is read from the instance parameter, then from the type parameter,
            // and otherwise set to 90 degrees.
            if ((door.GetParameter("开启角度")) != null)
            {
                doorAngle = FireHydrantUtil.ParseAngle(door.GetParameter("开启角度").AsValueString());
            }
            else if (door.Symbol.GetParameter("开启角度") != null)
            {
                doorAngle = FireHydrantUtil.ParseAngle(door.Symbol.GetParameter("开启角度").AsValueString());
            }
            else
            {
                doorAngle = 90;
            }
            //平开门的处理
            if (doorFamily.Contains("单扇门"))
            {
                Line rotateLine = null;
                // Facing to leaf angle below 100 rotates by the opening angle. Above 260 it
                // rotates by 360 minus it, the other way round. Anything between leaves rotateLine
                // null, and the next use of it throws.
                double angle = v3.GetAngle(doorLineVector, false);
                if (angle < 100)
                {
                    rotateLine = doorLine.Rote(doorLine.GetEndPoint(0), doorAngle.AngleToRadian(), false);
                }
                else if (angle > 260)
                {
                    rotateLine = doorLine.Rote(doorLine.GetEndPoint(0), (360 - doorAngle).AngleToRadian(), false);
                }
                // point1 is where the rotated leaf ends. The midpoint of the chord from the closed
                // end to point1 gives the direction of the arc's middle.
                var point1 = rotateLine.GetEndPoint(1);
                var line = Line.CreateBound(endPoint1, point1);
                XYZ p3 = line.GetEvaluate();
                var vector1 = Line.CreateBound(startPoint1, p3).Direction.GetNormal();
                // p4 lies on the swing circle, one leaf length from the hinge toward the chord's
                // middle. It is the third point that fixes the arc between the closed end and the
                // open end.
                var p4 = startPoint1 + vector1 * doorLine.Length;
                // Example: a 900 mm leaf opened 90° gives an arc of radius 900 mm round the hinge.
                // With the leaf and the door line it closes a quarter-circle outline.
                var arc = Arc.Create(endPoint1, point1, p4);
                doorCurves.Add(rotateLine);
                doorCurves.Add(doorLine);
                doorCurves.Add(arc);
            }
            else if (doorFamily.Contains("双扇门")
                     && !doorFamily.Contains("门联窗") &&
                     !doorFamily.Contains("子母门"))
            {
                // Two leaves: each half, from an end to the centre, is rotated about its own end,
                // and each sweeps its own arc.
                List<XYZ> points = new List<XYZ>() { startPoint1, endPoint1 };
                XYZ center = doorLine.GetEvaluate();
                foreach (XYZ item in points)
                {
                    Line doorLine1 = Line.CreateBound(item, center);
                    XYZ doorLineVector1 = doorLine1.Direction.GetNormal();
                    Line rotateLine = null;
                    double angle = v3.GetAngle(doorLineVector1, false);
                    if (angle < 100)
                    {
                        rotateLine = doorLine1.Rote(item, doorAngle.AngleToRadian(), false);
                    }
                    else if (angle > 260)
                    {
                        rotateLine = doorLine1.Rote(item, (360 - doorAngle).AngleToRadian(), false);
                    }

                    var point1 = rotateLine.GetEndPoint(1);
                    var point2 = Line.CreateBound(doorLine1.GetEndPoint(1), point1).GetEvaluate();
                    var linetemp = Line.CreateBound(item, point2);
                    var vector1 = linetemp.Direction.GetNormal();
                    var p4 = item + vector1 * doorLine1.Length;
                    // Each arc runs from the door centre, the leaf's closed tip, to the open tip
                    // through the middle point on the circle round that hinge.
                    var arc = Arc.Create(center, point1, p4);
                    doorCurves.Add(arc);
                    doorCurves.Add(rotateLine);
                }

                // The full door line is added last so the two leaf outlines join into one shape.
                doorCurves.Add(doorLine);
            }
            else if (door.Symbol.Family.Name.Contains("子母门"))
            {
                //母门边长带加门框宽度。
                double doorFrameWidth = door.Symbol.GetParameter("门框宽度").AsDouble();
                // Mother-child: the split point is the mother leaf width plus the frame width from
                // the door start. Each leaf is then rotated about its own end as with two equal
                // leaves.
                List<XYZ> points = new List<XYZ>() { startPoint1, endPoint1 };
                double motherDoorWidth = 0;
                if ((door.GetParameter("母门宽度")) != null)
                {
                    motherDoorWidth = door.GetParameter("母门宽度").AsDouble();
                }
                else if ((door.Symbol.GetParameter("母门宽度")) != null)
                {
                    motherDoorWidth = door.Symbol.GetParameter("母门宽度").AsDouble();
                }

                // The mother width is read from the instance, then the type, and is 0 if neither
                // has it. The frame width must exist on the type.
                XYZ center = startPoint1 + doorLineVector * (motherDoorWidth + doorFrameWidth);//用于计算母门开启方向。
                foreach (XYZ item in points)
                {
                    Line doorLine1 = Line.CreateBound(item, center);
                    XYZ doorLineVector1 = doorLine1.Direction.GetNormal();
                    Line rotateLine = null;
                    double angle = v3.GetAngle(doorLineVector1, false);
                    if (angle < 100)
                    {
                        rotateLine = doorLine1.Rote(item, doorAngle.AngleToRadian(), false);
                    }
                    else if (angle > 260)
                    {
                        rotateLine = doorLine1.Rote(item, (360 - doorAngle).AngleToRadian(), false);
                    }

                    var point1 = rotateLine.GetEndPoint(1);
                    var point2 = Line.CreateBound(doorLine1.GetEndPoint(1), point1).GetEvaluate();
                    var linetemp = Line.CreateBound(item, point2);
                    var vector1 = linetemp.Direction.GetNormal();
                    var p4 = item + vector1 * doorLine1.Length;
                    var arc = Arc.Create(center, point1, p4);
                    doorCurves.Add(arc);
                    doorCurves.Add(rotateLine);
                }

                doorCurves.Add(doorLine);
            }
            //门联窗
            else if (door.Symbol.Family.Name.Contains("门联窗"))
            {
                //门扇宽度。
                double doorWidth = door.Symbol.GetParameter("门扇宽度").AsDouble();
                // The leaf width is centred in the opening. Example: a 2100 mm door line with a
                // 1500 mm leaf leaves 300 mm of window on each side, and the ends move 300 mm
                // inward.
                double windowWidth = (doorLine.Length - doorWidth) / 2;
                // The ends are moved inward before the leaves are built, so the swing comes only
                // from the leaf part. The shortened line closes the outline in place of the full
                // door line.
                startPoint1 = startPoint1 + doorLineVector * windowWidth;
                endPoint1 = endPoint1 + doorLineVector.Negate() * windowWidth;
                Line doorLine1 = Line.CreateBound(startPoint1, endPoint1);
                XYZ center = doorLine1.GetEvaluate();//用于计算门扇开启方向。
                List<XYZ> points = new List<XYZ>() { startPoint1, endPoint1 };
                foreach (XYZ item in points)
                {
                    Line doorLineMW = Line.CreateBound(item, center);
                    XYZ doorLineVectorMW = doorLineMW.Direction.GetNormal();
                    Line rotateLine = null;
                    double angle = v3.GetAngle(doorLineVectorMW, false);
                    if (angle < 100)
                    {
                        rotateLine = doorLineMW.Rote(item, doorAngle.AngleToRadian(), false);
                    }
                    else if (angle > 260)
                    {
                        rotateLine = doorLineMW.Rote(item, (360 - doorAngle).AngleToRadian(), false);
                    }

                    var point1 = rotateLine.GetEndPoint(1);
                    var point2 = Line.CreateBound(doorLineMW.GetEndPoint(1), point1).GetEvaluate();
                    var linetemp = Line.CreateBound(item, point2);
                    var vector1 = linetemp.Direction.GetNormal();
                    var p4 = item + vector1 * doorLineMW.Length;
                    var arc = Arc.Create(center, point1, p4);
                    doorCurves.Add(arc);
                    doorCurves.Add(rotateLine);
                }

                doorCurves.Add(doorLine1);
            }

            return doorCurves;
        }

        /// <summary>  
        /// 先得到与创建消火栓位置相关的边界，再有相关边界得到对应的符合条件的房间，从而得到符合条件的位置线且创建消火栓  
        /// </summary>  
        /// <param name="Doc"></param>  
        /// <param name="viewPlan">消火栓平面</param>  
        /// <param name="height"></param>  
        /// <param name="familySymbol"></param>  
        /// <param name="familySymbolUtensil"></param>  
        /// <returns>返回图元id的集合</returns>  
        public List<ElementId> CreateFireHydrant(Document Doc, ViewPlan viewPlan, double height,
            FamilySymbol familySymbol, FamilySymbol familySymbolUtensil)
        {
            // Only ids of hydrants from units that meet the stop rule below are returned, and
            // DoWork copies exactly those.
            List<ElementId> idReturn = new List<ElementId>();
            // GenLevel is the plan's level, and it is the level every hydrant is placed on.
            Level level = viewPlan.GenLevel; //取底部标高（GenLevel表示）
            List<Room> rooms = FireHydrantUtil.GetPublicRooms(Doc, viewPlan);//获取一楼的视图所有房间
            // The level name is shown in a dialog before any placement.
            JtTaskDialog.Show(YjBaseCommand.TaskDialog, level.Name);

            //根据单元编号将视图中的所有房间分类为多个类型
            Dictionary<String, List<Room>> roomInfo = FireHydrantUtil.GetUnitRooms(rooms);

            //找出与楼梯相邻的单元编号信息，如果只与一个楼梯相邻，则也记载，第二次创建时使用
            Dictionary<String, List<Room>> roomInfo1 = new Dictionary<string, List<Room>>();
            // roomInfo1 first takes every unit that contains a staircase room.
            foreach (var keyValue in roomInfo)
            {
                bool containStair = false;
                foreach (var room in keyValue.Value)
                {
                    if (room.IsStaircase())
                    {
                        containStair = true;
                        break;
                    }
                }

                if (containStair) roomInfo1.Add(keyValue.Key, keyValue.Value);
            }
            // Units reached through staircases are added too. For a staircase with more than one
            // door, the rooms beyond its first two doors are compared, and if their unit info
            // differs both units are added. A staircase with at most one door adds its own unit.
            List<String> strings = new List<string>();
            foreach (var room in rooms)
            {
                if (room.IsStaircase())
                {
                    // Whether the staircase is the door's ToRoom or FromRoom decides which side
                    // counts as beyond it. A door linked to neither side leaves that slot null and
                    // skips the comparison.
                    var doors = room.GetDoors(Doc);
                    if (doors.Count > 1)
                    {
                        Room f1 = null;
                        Room f2 = null;
                        if (doors[0].ToRoom != null && doors[0].ToRoom.Id == room.Id)
                        {
                            f1 = doors[0].FromRoom;
                        }
                        else if (doors[0].FromRoom != null && doors[0].FromRoom.Id == room.Id)
                        {
                            f1 = doors[0].ToRoom;
                        }
                        if (doors[1].ToRoom != null && doors[1].ToRoom.Id == room.Id)
                        {
                            f2 = doors[1].FromRoom;
                        }
                        else if (doors[1].FromRoom != null && doors[1].FromRoom.Id == room.Id)
                        {
                            f2 = doors[1].ToRoom;
                        }
                        if (f1 != null && f2 != null && f1.Id != f2.Id)
                        {
                            // Every room involved must have the unit info parameter, because
                            // AsString is called on it directly.
                            if (f1.GetParameter("单元信息").AsString() != f2.GetParameter("单元信息").AsString())
                            {
                                strings.Add(f1.GetParameter("单元信息").AsString());
                                strings.Add(f2.GetParameter("单元信息").AsString());
                            }
                        }
                    }
                    else
                    {
                        strings.Add(room.GetParameter("单元信息").AsString());
                    }

                }
            }
            // Each added key must exist in roomInfo, since the indexer throws for an unknown key.
            // Duplicates are skipped.
            foreach (var v in strings)
            {
                if (!roomInfo1.ContainsKey(v))
                {
                    roomInfo1.Add(v, roomInfo[v]);
                }
            }

            // Every placement and deletion transaction for all units happens inside this group,
            // and Assimilate merges them into one undo step.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "放置消火栓"))
            {
                transactionGroup.Start();
                foreach (KeyValuePair<string, List<Room>> item in roomInfo1) //遍历第一层的单元符合要求的单元信息和对应相关的房间
                {
                    //遍历房间是否属于合用前室、楼梯或休息平台、前室、走廊
                    List<Room> Shared = new List<Room>(); //合用前室
                    List<Room> stair = new List<Room>(); //楼梯
                    List<Room> yj = new List<Room>(); //前室
                    List<Room> corridor = new List<Room>(); //走廊

                    // Generic-model instances in this view whose family name has the stair keyword
                    // and whose room is in this unit. Their hosts' ids become the wall ids used to
                    // build the boundary entities.
                    List<FamilyInstance> familyIntances =
                                new FilteredElementCollector(Doc, viewPlan.Id).OfCategory(BuiltInCategory.OST_GenericModel)
                                        .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.FamilyName.Contains("梯") && x.Room != null && x.Room.GetParameter("单元信息") != null && x.Room.GetParameter("单元信息").AsString().Equals(item.Key))
                                            .ToList();

                    //获取楼梯。过滤掉楼梯坑等。
                    List<Stairs> stairs = new FilteredElementCollector(Doc, viewPlan.Id).OfCategory(BuiltInCategory.OST_Stairs)
                        .OfClass(typeof(Stairs)).Cast<Stairs>().Where(x => x.Name.Contains("梯") && x.GetParameter("底部标高").AsElementId() == level.Id)
                        .ToList();

                    // Instances without a host add nothing, so this list may be empty.
                    List<ElementId> elementIds = new List<ElementId>();

                    // The stairs are filtered by name keyword and by their base level parameter
                    // matching the plan's level, so stairs of other levels are never used.
                    foreach (var v in familyIntances)
                    {
                        if (v.Host == null) continue;
                        elementIds.Add(v.Host.Id);
                    }

                    // The first matching rule sets a room's category. Named front rooms come
                    // before staircases, and staircases before other front rooms and lift halls,
                    // then corridors and lobbies. Rooms matching none are not used.
                    foreach (Room room in item.Value) //遍历对应的相关房间，判断类型
                    {
                        if (room.IsFrontRoom() &&
                            (room.Name.Contains("合用前室") || room.Name.Contains("扩大前室") ||
                             room.Name.Contains("消防电梯前室")))
                        {
                            Shared.Add(room);
                        }
                        else if (room.IsStaircase())
                        {
                            stair.Add(room);
                        }
                        else if ((room.IsFrontRoom() || room.IsElevatorHall()) &&
                                 (!room.Name.Contains("合用前室") && !room.Name.Contains("扩大前室") &&
                                  !room.Name.Contains("消防电梯前室")))
                        {
                            yj.Add(room);
                        }
                        else if (room.IsCorridor() || room.IsLobby())
                        {
                            corridor.Add(room);
                        }
                    }

                    // Staircases are registered under two keys, so each staircase room is handled
                    // once with half-span curves and once with rest-platform curves. When named
                    // front rooms exist, they are registered first.
                    Dictionary<String, List<Room>> rooms1 = new Dictionary<string, List<Room>>();
                    if (Shared != null && Shared.Count != 0)
                    {
                        rooms1.Add("合用前室", Shared);
                        rooms1.Add("层间平台", stair);
                        rooms1.Add("前室", yj);
                        rooms1.Add("走廊大厅", corridor);
                        rooms1.Add("休息平台", stair);
                    }
                    else
                    {
                        rooms1.Add("前室", yj);
                        rooms1.Add("层间平台", stair);
                        rooms1.Add("走廊大厅", corridor);
                        rooms1.Add("休息平台", stair);
                    }

                    // Each unit gets two hydrant slots. The first uses familySymbol, the second
                    // familySymbolUtensil. countStairCUnt drives the stop rule.
                    int countStairCUnt = stair.Count;
                    FamilyInstance fireHydrant1 = null;
                    FamilyInstance fireHydrant2 = null;

                    // fireHydrants and SJRooms are shared by all rooms of the unit. Spacing checks
                    // and SJ claims therefore cover hydrants placed in earlier rooms of the same
                    // unit.
                    List<FamilyInstance> fireHydrants = new List<FamilyInstance>(); //记入消火栓族
                    List<Wall> allWalls = new List<Wall>();//存储所有的墙体。为第二轮
                    List<Room> SJRooms = new List<Room>();//存储所有的保险间。为第二轮

                    // Categories are visited in enumeration order. After each one, the stop rule
                    // below may end the unit.
                    foreach (var keyValuePair in rooms1)
                    {
                        var itemRooms = keyValuePair.Value;
                        var itemRoomsStr = keyValuePair.Key;
                        if (itemRooms != null && itemRooms.Count != 0)
                        {
                            foreach (var itemRoom in itemRooms)
                            {
                                if (itemRoom == null)
                                    continue;

                                //获取门和窗（不能在循环里面重复取，因为在循环前改变族的类型和加窗之后，门窗的数量也会发生变化）
                                List<FamilyInstance> doorWindows = itemRoom.GetDoorWindows(Doc);

                                if (itemRoomsStr.Equals("合用前室") || itemRoomsStr.Equals("前室") ||
                                    itemRoomsStr.Equals("走廊大厅"))
                                {
                                    // Front rooms and corridors fill the first empty slot. Once
                                    // both slots are filled, later rooms of these kinds are
                                    // skipped.
                                    if (fireHydrant1 == null)
                                    {
                                        CreateFireHydrantStandard(Doc, viewPlan, level, rooms, ref SJRooms, itemRoom, doorWindows,
                                            elementIds, stairs, ref fireHydrants, ref fireHydrant1, familySymbol);
                                    }
                                    else if (fireHydrant1 != null && fireHydrant2 == null)
                                    {
                                        // The second hydrant uses the second symbol, so the two
                                        // placements of a unit differ in family type.
                                        CreateFireHydrantStandard(Doc, viewPlan, level, rooms, ref SJRooms, itemRoom, doorWindows,
                                            elementIds, stairs, ref fireHydrants, ref fireHydrant2, familySymbolUtensil);
                                    }
                                }
                                else if (itemRoomsStr.Equals("层间平台"))
                                {
                                    Room room = itemRoom;
                                    List<RoomCurveAndWallEntity> curveWalls =
                                        FireHydrantUtil.FillRoomCurveAndWallEntity(Doc, room, doorWindows, elementIds,
                                            viewPlan.GenLevel.Elevation);
                                    // This sorted list is what CreateHalfSpaceFireHydrant matches
                                    // candidate lines against.
                                    curveWalls = curveWalls.OrderByDescending(x => x.RemainCurveLength).ToList();
                                    List<Curve> halfSpaceCurves; //层间平台的半跨层
                                    StringBuilder errorMessage;


                                    // Half-span curves are taken at height 0.
                                    // CreateHalfSpaceFireHydrant does nothing if the list is
                                    // empty.
                                    halfSpaceCurves = FireHydrantUtil.HalfSpaceCurves(room, level, Doc, 0, out errorMessage);


                                    // Platform rooms fill the first slot if it is empty and
                                    // otherwise target the second slot.
                                    if (fireHydrant1 == null)
                                    {
                                        CreateHalfSpaceFireHydrant(Doc, room, doorWindows, halfSpaceCurves, curveWalls,
                                            rooms, ref SJRooms, ref fireHydrants, ref fireHydrant1, level,
                                            familySymbol);
                                    }
                                    else if (fireHydrant1 != null)
                                    {
                                        CreateHalfSpaceFireHydrant(Doc, room, doorWindows, halfSpaceCurves, curveWalls,
                                            rooms, ref SJRooms, ref fireHydrants, ref fireHydrant2, level,
                                            familySymbolUtensil);
                                    }
                                }
                                else if (itemRoomsStr.Equals("休息平台"))
                                {
                                    Room room = itemRoom;
                                    List<RoomCurveAndWallEntity> curveWalls =
                                        FireHydrantUtil.FillRoomCurveAndWallEntity(Doc, room, doorWindows, elementIds,
                                            viewPlan.GenLevel.Elevation);
                                    curveWalls = curveWalls.OrderByDescending(x => x.RemainCurveLength).ToList();
                                    StringBuilder errorMessage;
                                    // Rest-platform curves are taken at offset 0, and their
                                    // second message output is not used.
                                    List<Curve> accessPlatform = FireHydrantUtil.AccessPlatform(room, Doc, 0, out errorMessage, out var accessdis);
                                    //先创建一端的消火栓
                                    if (fireHydrant1 == null)
                                    {
                                        // The rest-platform outline is used like the half-span
                                        // curves, filling the first slot first.
                                        CreateHalfSpaceFireHydrant(Doc, room, doorWindows, accessPlatform, curveWalls,
                                                rooms, ref SJRooms, ref fireHydrants, ref fireHydrant1, level,
                                                familySymbol);
                                    }
                                    else if (fireHydrant1 != null)
                                    {
                                        CreateHalfSpaceFireHydrant(Doc, room, doorWindows, accessPlatform, curveWalls,
                                            rooms, ref SJRooms, ref fireHydrants, ref fireHydrant2, level,
                                            familySymbolUtensil);
                                    }
                                }
                            }

                            // Stop rule, checked after each category. Above 54 m both slots are
                            // needed. Below 54 m with fewer than two staircase rooms, the first
                            // slot is enough. Below 54 m with more than two, both slots are
                            // needed. Example: a height of 55.0 needs both hydrants. The ids of
                            // all hydrants in the shared list are collected, and the break ends
                            // only this unit.
                            if (height > 54 && fireHydrant1 != null && fireHydrant2 != null)
                            {
                                //多层 加到消火栓族列表

                                foreach (var fireHydrant in fireHydrants)
                                {
                                    idReturn.Add(fireHydrant.Id);
                                }

                                break;
                            }
                            else if (height < 54 && fireHydrant1 != null && countStairCUnt < 2)
                            {
                                foreach (var fireHydrant in fireHydrants)
                                {
                                    idReturn.Add(fireHydrant.Id);
                                }

                                break;
                            }
                            else if (height < 54 && countStairCUnt > 2 && fireHydrant1 != null && fireHydrant2 != null)
                            {
                                foreach (var fireHydrant in fireHydrants)
                                {
                                    idReturn.Add(fireHydrant.Id);
                                }

                                break;
                            }
                        }
                    }
                }

                // Merging the group leaves one undo entry for all placements made above.
                transactionGroup.Assimilate();
            }

            // Hydrants created in a unit that never met the stop rule stay in the model, but their
            // ids are not in this list.
            return idReturn;
        }
    }
}
