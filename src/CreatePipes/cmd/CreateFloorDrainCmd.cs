/*
 * Places floor-drain family instances in rooms the user picks in a Revit model, choosing the spot
 * by room type. DoWork collects the rooms and hands them to CreateFloorDrainMethod. That method
 * loads the drain family, stores and activates its symbol in the cleanoutSymbol field, then sends
 * kitchens to KitChen, bathrooms to Toilet and balconies to Bbalcony. Those handlers read the
 * room's stored riser id through RevitDateGet, look at nearby fixtures and derive candidate
 * points, testing them with JudgeFight before creating each drain in its own transaction.
 * GetAuglePointOrder and BalconyFloorDrain place drains by room corner on open balconies, and
 * GetTableTop builds countertop outlines for the kitchen case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using Document = Autodesk.Revit.DB.Document;
using Line = Autodesk.Revit.DB.Line;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// Manual mode lets each placement step open and commit its own Transaction, so a drain
    /// committed for one room stays in the model even if a later room only produces a message.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreateFloorDrainCmd : YjBaseCommand
    {
        /// <summary>
        /// Drain family symbol shared by every placement method. CreateFloorDrainMethod sets and
        /// activates it before any room is handled, so BalconyFloorDrain, Bbalcony, KitChen and
        /// Toilet depend on that call having run first.
        /// </summary>
        FamilySymbol cleanoutSymbol = null;
        public override Autodesk.Revit.UI.Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The user picks several elements, limited by the room selection filter; the returned
            // references are resolved to elements below.
            var rooms = UIDoc.Selection.PickObjects(
                ObjectType.Element,
                JtFilter.GetSelectFilter(FilterType.JtRoomSelectionFilter))
                .ToList();

            List<Autodesk.Revit.DB.Architecture.Room> selectRooms = new List<Autodesk.Revit.DB.Architecture.Room>();
            foreach (var i in rooms)
            {
                // The as-cast yields null for any picked element that is not a Room, and that null
                // is passed on unchanged.
                selectRooms.Add(Doc.GetElement(i) as Autodesk.Revit.DB.Architecture.Room);
            }

            // The active plan view's generating level is both the placement level and the base
            // from which the per-room bottom-level elevation is taken.
            CreateFloorDrainMethod(Doc, selectRooms, Doc.ActiveView.GenLevel, out StringBuilder catchMessage, out StringBuilder userMessage);
            // Only the diagnostic text is shown, and the command reports Succeeded whether or not
            // any drain was placed.
            JtTaskDialog.Show(TaskDialog, catchMessage.ToString());
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// 阳台地漏画法
        /// </summary>
        /// <param name="room"></param>
        /// <param name="family"></param>
        /// <param name="wz"></param>
        public void BalconyFloorDrain(Room room, FamilySymbol family, XYZ wz)
        {
            // Keys are room corners that survived the filtering, each still holding at least two
            // boundary lines, so lines[0] and lines[1] below always exist.
            Dictionary<XYZ, List<Line>> routersAndLines = GetAuglePointOrder(Doc, room, room.Level.Elevation, null);

            // 外墙是线
            // 根据线算法分析端点
            double nearestDistance = double.MaxValue;
            // This stays null when no corner survives the filtering in GetAuglePointOrder. No
            // drain is then created.
            XYZ doorWindowsPoints = null;
            //  获取拉链的平行点，如果平行点在外墙线的垂直处的话选择该支路为拉链道
            foreach (var rooL in routersAndLines)
            {
                XYZ routerXyz = rooL.Key;
                List<Line> lines = new List<Line>();
                foreach (var lineL in rooL.Value)
                {
                    lines.Add(lineL);
                }

                // Only the first two boundary lines that meet at the corner define its two edges.
                Line lLine1 = lines[0];
                Line lLine2 = lines[1];

                // 判断是否二者链接处为一个点（达到对齐的目的）
                JtLine.UniteInsterLine(ref lLine1, ref lLine2);

                // GetAuglePointOrder checked that a 300 mm step along this same construction lands
                // inside the room. The 700 mm step below is not checked again.
                XYZ lNormal = JtXYZ.GetNormal(WaterXyz.GetVectorByLines(lLine1, lLine2));
                // 获取距离转折点700mm的点
                var asPoint = routerXyz + JtUnitConversion.MmToFoot(700) * lNormal;
                // Distance is measured in plan: wz is first moved to the candidate's height, so
                // only the horizontal offset to the riser point counts. The corner whose candidate
                // is nearest wins, and on a tie the earlier corner stays because the comparison is
                // strict.
                if (asPoint.DistanceTo(JtXYZ.UniteZ(wz, asPoint.Z)) < nearestDistance)
                {
                    nearestDistance = asPoint.DistanceTo(JtXYZ.UniteZ(wz, asPoint.Z));
                    doorWindowsPoints = asPoint;
                }
            }

            if (doorWindowsPoints == null)
            {
                return;
            }

            FamilyInstance instance = null;
            // 实例化组件放在所计算出来的合适的点位上
            // 族实例的放置
            using (Transaction transaction = new Transaction(Doc, "创建地漏"))
            {
                transaction.Start();
                // The instance is created on the room's level, and its '偏移' parameter is then set
                // to 0 inside the same transaction.
                instance = WaterFamilyInstance.CreateInstance(Doc, doorWindowsPoints, cleanoutSymbol, room.Level);
                instance.GetParameter("偏移").Set(0);
                transaction.Commit();
            }
        }

        /// <summary>
        /// 获取平面点位排序的坐标
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="room"></param>
        /// <param name="z"></param>
        /// <param name="curves"></param>
        /// <returns></returns>
        public Dictionary<XYZ, List<Line>> GetAuglePointOrder(Document Doc, Room room, double z, List<Curve> curves = null)
        {
            Level level = room.Level;
            string unit = room.GetParameter("单元信息").AsString();
            List<FamilyInstance> doorWindows = new List<FamilyInstance>();

            if (room != null)
            {
                // Door and window instances of the room are turned into lines below so that
                // corners next to openings can be rejected.
                doorWindows = room.GetDoorWindows(Doc);
            }

            List<Line> winDoors = new List<Line>();
            foreach (var i in doorWindows)
            {
                winDoors.Add(i.GetWinDoorLine());
            }

            // Caller-supplied curves replace the room boundary. With null, the merged boundary
            // segments of the room are used.
            List<Curve> lines = null;
            if (curves != null)
            {
                lines = curves;
            }
            else
            {
                lines = JtElementId.MergeCollection(room.GetCurve());
            }

            // All curves are moved to height z so that endpoint grouping and the later polygon
            // test compare points on one plane.
            WaterLine.SetCurvesZ(lines, z);

            Dictionary<XYZ, List<Line>> dic = new Dictionary<XYZ, List<Line>>();
            foreach (var line in lines)
            {
                Line lline = line as Line;
                List<XYZ> xyz = new List<XYZ>() { lline.GetEndPoint(0), lline.GetEndPoint(1) };
                foreach (var item in xyz)
                {
                    bool isExis = false;
                    // A linear search with a 0.001 ft tolerance is used instead of a key lookup,
                    // because XYZ keys that differ only by rounding would not match. Example:
                    // endpoints (1,2,0) and (1.0004,2,0) both land under the first key, so that
                    // corner collects both lines.
                    foreach (var key in dic.Keys)
                    {
                        if (key.IsEqual(item, 0.001))
                        {
                            isExis = true;
                            dic[key].Add(lline);
                            break;
                        }
                    }

                    if (!isExis)
                    {
                        dic.Add(item, new List<Line>() { lline });
                    }
                }
            }

            // 尝试更改顺段点与线的获取方式（为保证每次的转折都是垂直的，在线获取之前尽可能将重合的顶点处理到一个点位上）
            //保证本身的盆点获取
            List<Curve> unJoinedCurves = JtElementId.MergeCollection(room.GetCurve());
            // A second copy of the boundary, merged with a 0.001 tolerance and raised to the same
            // height as the grouped lines, serves as the room polygon for the inside test.
            JtCurve.Merge(ref unJoinedCurves, 0.001);
            WaterLine.SetCurvesZ(unJoinedCurves, lines.FirstOrDefault().GetEndPoint(0).Z);
            // Each pass removes at most one rejected corner and then restarts, because a
            // Dictionary cannot be changed while it is being enumerated. The loop ends after a
            // full pass removes nothing, so the worst case is quadratic in the number of corners.
            bool isRemoved = true;
            while (isRemoved)
            {
                isRemoved = false;
                foreach (var key in dic)
                {
                    // A point touched by only one line is an open end, not a corner.
                    if (key.Value.Count < 2)
                    {
                        isRemoved = true;
                    }
                    else
                    {
                        // 判断点是否靠近门窗，即为不适合情况
                        foreach (var winDoorLine in winDoors)
                        {
                            Line uniteZWinDoorLine = winDoorLine.UniteZ(key.Key.Z);
                            XYZ projectXyz = JtXYZ.GetProject(key.Key, uniteZWinDoorLine);
                            List<XYZ> xyz = new List<XYZ>() { uniteZWinDoorLine.GetEndPoint(0), uniteZWinDoorLine.GetEndPoint(1) };
                            XYZ nearPoint = XYZHelp.GetNearPointByPoint(projectXyz, xyz);
                            // Rejects a corner lying within 400 mm of the nearer end of a door or
                            // window line while its projection onto that line is within 300 mm of
                            // the same end. Example: projection 200 mm from the end and corner 100
                            // mm off the line gives 224 mm and 200 mm, so the corner is dropped.
                            if (nearPoint.DistanceTo(key.Key) < JtUnitConversion.MmToFoot(400) && projectXyz.DistanceTo(nearPoint) < JtUnitConversion.MmToFoot(300))
                            {
                                isRemoved = true;
                                break;
                            }
                        }

                        if (!isRemoved)
                        {
                            // 两点重合
                            Line line1 = key.Value[0];
                            Line line2 = key.Value[1];
                            // Both lines are passed by ref so they can be made to share their
                            // joining point, and the returned point is where the probe starts.
                            XYZ probePoint = JtLine.UniteInsterLine(ref line1, ref line2);

                            // 获取中垂线的方向
                            XYZ bisector =
                                JtXYZ.GetNormal(WaterXyz.GetVectorByLines(line1, line2));

                            // 获取111段上的转折点投影出来的路由点（转折点的范围需要适当的调整，原先为300mm的偏移量）

                            probePoint += bisector * JtUnitConversion.MmToFoot(300);

                            // 判断路由点是否在房间之内，若不在 说明为外凸的情况

                            if (!JtXYZ.IsInPolygon(probePoint, unJoinedCurves, false))
                            {
                                // Dropping these outward corners means every kept corner has room
                                // inside it along the bisector.
                                isRemoved = true;
                            }
                        }
                    }

                    if (isRemoved)
                    {
                        // The break is required: removing from dic while the foreach is still
                        // running would throw on the next step, so the while loop starts a new
                        // scan instead.
                        dic.Remove(key.Key);
                        break;
                    }
                }
            }

            // The result may be empty when every corner was rejected; BalconyFloorDrain then
            // places nothing.
            return dic;
        }

        /// <summary>
        /// 创建地漏
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="rooms"></param>
        /// <param name="level"></param>
        /// <param name="truePipe"></param>
        public void CreateFloorDrainMethod(Document Doc, List<Room> rooms, Level level, out StringBuilder catchMessage, out StringBuilder userMessage,
            Autodesk.Revit.DB.Plumbing.Pipe truePipe = null)
        {
            // Both builders are always created, so callers can read them even when no room matched
            // any type.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            StringBuilder familyLoadMessage;
            // Loads the drain family from the add-in's family library folder. Any load problem is
            // reported as text and does not stop the run.
            JtFamily.Load(Doc, "地漏", $@"{BPath.ProgramPath}\FamilyLib\2018\CreateFloorDrainFamily\地漏.rfa", out familyLoadMessage);
            if (familyLoadMessage.Length > 0)
            {
                catchMessage.AddLine(familyLoadMessage);
            }

            // The symbol is looked up among pipe accessories by the family name '地漏'. It is stored
            // in the shared field that every placement method reads.
            cleanoutSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "地漏");

            using (Transaction transaction = new Transaction(Doc, "激活族"))
            {
                transaction.Start();
                // A symbol must be active before instances of it can be created, and activating it
                // changes the document, hence the transaction.
                if (!cleanoutSymbol.IsActive)
                    cleanoutSymbol.Activate();
                transaction.Commit();
            }

            // These per-type counters start at 1 and are passed as the Count argument of the room
            // handlers.
            int balcony = 1;
            int toilet = 1;
            int kitchen = 1;
            // 过去的房间进行判断
            foreach (var item in rooms)
            {
                // Elevation of the level that JtLevel.GetBottomLevel returns for the given level.
                // It is passed on as deviation and used as the plan height in several geometry
                // tests.
                double deviation = JtLevel.GetBottomLevel(level, Doc).Elevation;
                string name = item.Name;
                // Kitchens whose name contains '西厨' are not handled as kitchens; they go on to the
                // bathroom and balcony checks instead.
                if (item.IsKitchen() && !name.Contains("西厨"))
                {
                    if (kitchen > 0)
                    {
                        KitChen(item, kitchen, deviation, level, out StringBuilder tempMessage, out StringBuilder tempUserMessage, truePipe);
                        if (tempMessage.Length > 0)
                        {
                            // Messages from each room are appended only when they are non-empty,
                            // so the combined text has no blank entries.
                            catchMessage.AddLine(tempMessage);
                        }
                        if (tempUserMessage.Length > 0)
                        {
                            userMessage.AddLine(tempUserMessage);
                        }
                    }
                }
                else if (item.IsBathroom())
                {
                    Toilet(item, toilet, deviation, level, out StringBuilder tempMessage, out StringBuilder tempUserMessage, truePipe); ;
                    if (tempMessage.Length > 0)
                    {
                        catchMessage.AddLine(tempMessage);
                    }
                    if (tempUserMessage.Length > 0)
                    {
                        userMessage.AddLine(tempUserMessage);
                    }
                }
                else if (item.IsBalcony())
                {
                    if (balcony > 0)
                    {
                        Bbalcony(item, balcony, deviation, level, out StringBuilder tempMessage, out StringBuilder tempUserMessage, truePipe);
                        if (tempMessage.Length > 0)
                        {
                            catchMessage.AddLine(tempMessage);
                        }
                        if (tempUserMessage.Length > 0)
                        {
                            userMessage.AddLine(tempUserMessage);
                        }
                    }
                }
                else
                {
                    // Rooms of any other type are skipped without a message.
                    continue;
                }
            }
        }

        /// <summary>
        /// 阳台布置地漏
        /// </summary>
        /// <param name="room"></param>
        /// <param name="Count"></param>
        /// <param name="deviation"></param>
        /// <param name="level"></param>
        /// <param name="truePipe"></param>
        public void Bbalcony(Room room, int Count, double deviation, Level level, out StringBuilder catchMessage, out StringBuilder userMessage,
            Autodesk.Revit.DB.Plumbing.Pipe truePipe = null)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            // A balcony gets at most one drain. Any other count is reset to 1 and a note is added
            // to the messages.
            if (Count != 1)
            {
                Count = 1;
                catchMessage.AddLine("地漏已在相关位置创建出来，请检查任务书中的地都创建个数是否不符");
            }

            // The room boundary as lines, used later as the polygon for inside-the-room tests.
            List<Line>
                lines = WaterLine.GetLinesByCurves(JtElementId.MergeCollection(room.GetCurve()));
            ViewPlan viewPlan = room.GetViewPlan(YjBaseCommand.Doc, null, "给排水建模"); // 找到创建的平面视图
            // Existing drains in the room are deleted before the search. Otherwise JudgeFight
            // would treat them as obstacles and the new drain would duplicate them.
            List<FamilyInstance> instances = new List<FamilyInstance>();
            // 删除原有的地漏
            DeleteFlooDain(room, ref instances);
            List<Element> viewAllElements = TestClass1.GetRoomElems(room, YjBaseCommand.Doc,
                viewPlan, JtUnitConversion.MmToFoot(2000), 0);
            // Family instances whose family name contains '拖布池' or '洗衣机' become the fixtures the
            // drain is placed beside.
            var sinksAndWashers = new List<FamilyInstance>();
            foreach (var item in viewAllElements)
            {
                if (item is FamilyInstance)
                {
                    FamilyInstance instance = item as FamilyInstance;
                    string type = instance.GetParameter("族").AsValueString();
                    if (type.Contains("拖布池") || type.Contains("洗衣机"))
                    {
                        sinksAndWashers.Add(instance);
                    }
                }
            }

            // 需要分析是否是洗衣机
            if (sinksAndWashers != null && sinksAndWashers.Count > 0)
            {
                // 洗衣机与拖布池

                bool isWasher = false;

                FamilyInstance fixture = null;
                // 取出拖布池还是洗衣机
                foreach (var instance in sinksAndWashers)
                {
                    // A '洗衣机' family without '水龙头' in its name is preferred, and if several match
                    // the last one wins. Otherwise the first collected fixture is used.
                    if (instance.GetParameter("族").AsValueString().Contains("洗衣机") &&
                        !instance.GetParameter("族").AsValueString().Contains("水龙头"))

                    {
                        fixture = instance;
                    }
                }

                if (fixture != null)
                {
                    isWasher = true;
                }
                else
                {
                    fixture = sinksAndWashers.First();
                }

                // The fixture's bounding-box edges at Z 0. The drain is searched for just outside
                // one of these edges.
                List<Line> lLines = ObnoRex.RevitCommon.ExpansionModule.JtFamilyInstance.GetBoxLines(fixture, Doc);
                WaterLine.SetCurvesZ(lLines, 0);
                // 获取范围盒相交的点
                XYZ center = fixture.GetPoint();
                // The center is moved to the bottom-level elevation here, and its Z is reset again
                // for each edge below.
                center = JtXYZ.UniteZ(center, deviation);

                Element pipe = null;
                SewageVentRiserCmd.RoomPipingInformation pipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                // Fills pipingInformation from the data stored on the room. Its fields keep their
                // constructed values when nothing is stored.
                RevitDateGet(Doc, room.Id, pipingInformation);

                // The riser is looked up when a stored riser id other than 1 exists, when a pipe
                // is passed in, or when the room is an open balcony. An open balcony with no
                // stored id is left without a riser.
                if (!((pipingInformation == null || pipingInformation.pipeId == null || int.Parse(pipingInformation.pipeId) == 1) && truePipe == null) || room.Name.Contains("开敞阳台"))
                {
                    // An explicit pipe argument takes precedence over the stored id.
                    if (truePipe != null)
                    {
                        pipe = truePipe;
                    }
                    else if (pipingInformation.pipeId != null)
                    {
                        // 取出存放的立管信息
                        pipe = Doc.GetElement(new ElementId(int.Parse(pipingInformation.pipeId))) as Autodesk.Revit.DB.Plumbing.Pipe;
                    }
                }

                // 沿范围盒各边向外寻找房间内合适的点位
                foreach (var line in lLines)
                {
                    // The center is given the edge's height so that its projection onto the edge
                    // is horizontal.
                    center = JtXYZ.UniteZ(center, JtCurve.GetEvaluate(line).Z);
                    XYZ proPoint = JtXYZ.GetProject(center, line);
                    // A ray from the fixture center to its foot on the edge is extended by 150 mm
                    // at its far end, so the candidate lies just outside the box. Example: center
                    // (0,0) and an edge at y = 0.5 ft give a candidate near y = 0.5 + 0.49 ft.
                    Line each_line = Line.CreateBound(center, proPoint);
                    Line ext = each_line.Extend(JtUnitConversion.MmToFoot(150), 1);
                    XYZ t = ext.GetEndPoint(1);
                    XYZ tempt = t;
                    t = t.UniteZ(0);
                    // The candidate takes the boundary's height so that the polygon test compares
                    // points on one plane.
                    tempt = JtXYZ.UniteZ(tempt, JtCurve.GetEvaluate(lines.First()).Z);

                    if (JtXYZ.IsInPolygon(tempt, WaterLine.GetCurvesByLines(lines), false))
                    {
                        // 判断能否遇到洗衣机或者拖布池的地方
                        bool isContinuity = JudgeFight(tempt, room);
                        // A riser closer than 300 mm in plan also rules the candidate out.
                        if (pipe != null && pipe.Id != null)
                        {
                            XYZ pPoint = pipe.GetCurve().GetEndPoint(0);
                            pPoint = JtXYZ.UniteZ(pPoint, tempt.Z);
                            // 地漏在平面的位置点位与排污立管在平面的点位过近
                            if (pPoint.DistanceTo(tempt) < JtUnitConversion.MmToFoot(300))
                            {
                                // 导致无法放置的位置
                                isContinuity = true;
                            }
                        }

                        if (isContinuity)
                        {
                            // A blocked candidate moves on to the next edge. If no edge yields a
                            // valid point, the room gets no drain and no message.
                            continue;
                        }
                        using (Transaction transaction = new Transaction(Doc, "创建地漏"))
                        {
                            transaction.Start();
                            // Z is reset to 0 before creation. The instance is created on the
                            // given level with '偏移' set to 0 and '出口直径' set to 75 mm.
                            tempt = JtXYZ.UniteZ(tempt, 0);
                            FamilyInstance instance = WaterFamilyInstance.CreateInstance(Doc, tempt, cleanoutSymbol, level);
                            instance.GetParameter("偏移").Set(0);
                            instance.GetParameter("出口直径").Set(JtUnitConversion.MmToFoot(75));
                            transaction.Commit();
                        }

                        // Only the first acceptable edge gets a drain.
                        break;
                    }

                    else
                    {
                        continue;
                    }
                }
            }
            else
            {
                // With no mop sink or washing machine found, the drain is placed relative to the
                // riser instead.
                Autodesk.Revit.DB.Plumbing.Pipe pipe = null;
                SewageVentRiserCmd.RoomPipingInformation pipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                RevitDateGet(Doc, room.Id, pipingInformation);
                // Same riser rule as in the fixture branch; without a riser this branch places
                // nothing.
                if (!((pipingInformation == null || pipingInformation.pipeId == null || int.Parse(pipingInformation.pipeId) == 1) && truePipe == null) || room.Name.Contains("开敞阳台"))
                {
                    // 取出存放的立管信息
                    if (truePipe != null)
                    {
                        pipe = truePipe;
                    }
                    else if (pipingInformation.pipeId != null)
                    {
                        pipe = Doc.GetElement(new ElementId(int.Parse(pipingInformation.pipeId))) as Autodesk.Revit.DB.Plumbing.Pipe;
                    }

                    // Open balconies use the corner search in BalconyFloorDrain, aimed at the
                    // riser's midpoint.
                    if (pipe != null && room.Name.Contains("开敞阳台"))
                    {
                        Line line = pipe.GetCurve().GetLine();
                        BalconyFloorDrain(room, cleanoutSymbol, line.GetEvaluate());
                    }
                    else if (pipe != null)
                    {
                        // 判断点位在外墙墙线之内的情况
                        List<Wall> walls = JtElementId.MergeCollection(room.GetBoundsIsWall(Doc));

                        // Outer walls of the plan view, keyed by element id.
                        Dictionary<ElementId, Curve> webSiteAndCurve =
                            Doc.GetOutWallIdAndCurves(viewPlan);

                        List<Wall> outWalls = new List<Wall>();
                        foreach (var item in webSiteAndCurve)
                        {
                            Wall wall = Doc.GetElement(item.Key) as Wall;
                            outWalls.Add(wall);
                        }

                        // 寻找交集
                        List<Wall> common = new List<Wall>();


                        // Keeps the room-bounding walls whose id also appears among the outer
                        // walls, which are the balcony's exterior walls.
                        foreach (var item in walls)
                        {
                            bool isIn = false;
                            foreach (var items in outWalls)
                            {
                                if (item.Id == items.Id)
                                {
                                    isIn = true;
                                    break;
                                }
                            }

                            if (isIn)
                            {
                                common.Add(item);
                            }
                            else
                            {
                                continue;
                            }
                        }

                        // 进行地漏的放置
                        if (common != null && common.Count > 0)
                        {
                            foreach (var item in common)
                            {
                                Line outWall = item.GetCurve().GetLine();

                                XYZ direction = outWall.Direction;
                                // The riser midpoint at the bottom-level height. Candidates lie
                                // 350 mm to either side of it along the exterior wall's direction.
                                XYZ across = pipe.GetCurve().GetEvaluate();
                                across = JtXYZ.UniteZ(across, deviation);

                                List<XYZ> vector = new List<XYZ>();
                                vector.Add(direction);
                                vector.Add(direction.Negate());

                                // 表明放置成功
                                bool isSecussess = false;
                                foreach (var dir in vector)
                                {
                                    // Example: a wall along X and a riser at (10,5) ft give
                                    // candidates near (11.15,5) and (8.85,5), tried in that order.
                                    XYZ normal = across + JtUnitConversion.MmToFoot(350) * dir;
                                    // 移动位置适应房间（只有房间内的点位合理）
                                    normal = JtXYZ.UniteZ(normal, 0);
                                    if (JtXYZ.IsInPolygon(normal, WaterLine.GetCurvesByLines(lines), false))
                                    {
                                        // 判断能否遇到洗衣机或者拖布池的地方
                                        bool isContinuity = JudgeFight(normal, room);
                                        // A side that clashes is skipped and the opposite side is
                                        // tried.
                                        if (isContinuity)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            // 创建组件
                                            using (Transaction transaction = new Transaction(Doc, "创建地漏"))
                                            {
                                                transaction.Start();
                                                FamilyInstance instance = WaterFamilyInstance.CreateInstance(
                                                    Doc, normal, cleanoutSymbol, level);
                                                instance.GetParameter("偏移").Set(0);
                                                instance.GetParameter("出口直径").Set(JtUnitConversion.MmToFoot(75));
                                                transaction.Commit();
                                            }
                                        }

                                        // Reached only after a drain was created, because the
                                        // clash case has already continued.
                                        isSecussess = true;
                                        break;
                                    }
                                }

                                // 表明已经放置成功
                                if (isSecussess)
                                {
                                    // One drain per balcony: the first wall that yields a
                                    // placement ends the search.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Reported when no room-bounding wall is also an outer wall of the
                            // view.
                            catchMessage.AddLine("阳台不存在外墙，与实际不符，请检查");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取立管信息
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="elementId"></param>
        /// <param name="angleValueInfo"></param>
        public static void RevitDateGet(Document Doc, ElementId elementId, SewageVentRiserCmd.RoomPipingInformation angleValueInfo)
        {
            // Reads the entries stored on the element under the field name 'RoomPipingInformation'
            // and copies their 'pipeId' and 'ventilationId' values into the passed object. Entries
            // with other names are ignored, a later entry overwrites an earlier one, and the
            // object stays unchanged when nothing is stored.
            Element element = Doc.GetElement(elementId);
            string fieldName = "RoomPipingInformation";
            List<ObnoRex.RevitCommon.Entity.RevitProjectInfo.ModelData> datas = element.GetStoreDataEnitys(fieldName);
            if (datas.Count > 0)
            {
                foreach (var item in datas)
                {
                    if (item.ParameterName.Equals("pipeId"))
                    {
                        angleValueInfo.pipeId = item.DateToStore;
                    }

                    if (item.ParameterName.Equals("ventilationId"))
                    {
                        angleValueInfo.ventilationId = item.DateToStore;
                    }
                }
            }
        }

        /// <summary>
        /// 厨房布置
        /// </summary>
        /// <param name="room"></param>
        /// <param name="Count"></param>
        /// <param name="deviation"></param>
        /// <param name="level"></param>
        /// <param name="truePipe"></param>
        public void KitChen(Room room, int Count, double deviation, Level level, out StringBuilder catchMessage, out StringBuilder userMessage,
            Autodesk.Revit.DB.Plumbing.Pipe truePipe = null)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            // Set only when a '洗衉机'-free check fails: it becomes true when a washing machine
            // family without a MEP connector manager is found. Without it the kitchen gets no
            // drain.
            bool isWasher = false;
            ViewPlan viewPlan = room.GetViewPlan(YjBaseCommand.Doc, null, "给排水建模"); // 找到创建的平面视图
            List<Element> viewAllElements = TestClass1.GetRoomElems(room, YjBaseCommand.Doc,
                viewPlan, JtUnitConversion.MmToFoot(2000), 0);
            FamilyInstance faucet = null;
            FamilyInstance cabinet = null;
            foreach (var item in viewAllElements)
            {
                if (item is FamilyInstance)
                {
                    FamilyInstance instance = item as FamilyInstance;
                    string type = instance.GetParameter("族").AsValueString();
                    // Among instances with MEP connectors, sinks are skipped and the last
                    // countertop or kitchen cabinet found is kept as the outline source.
                    if (instance.MEPModel != null && instance.MEPModel.ConnectorManager != null)
                    {
                        Connector connector = instance.GetInstanceConnector(3);
                        if (type.Contains("水槽"))
                        {
                            continue;
                        }
                        else if (type.Contains("台面") || type.Contains("厨房柜"))
                        {
                            cabinet = instance;
                        }
                    }
                    else if (type.Contains("洗衣机"))
                    {
                        // The washing machine is held in the faucet variable, and the last match
                        // wins.
                        faucet = instance;
                        isWasher = true;
                    }
                }
            }

            if (isWasher)
            {
                List<Line> lines = new List<Line>();
                if (cabinet != null && cabinet.Id != null)
                {
                    // The countertop outline is preferred. The washer's own box lines are the
                    // fallback when there is no countertop or its outline comes back empty.
                    lines = GetTableTop(cabinet, room);
                }

                if (lines == null || lines.Count == 0)
                {
                    lines = faucet.GetBoxLines(Doc);
                }

                // 获取距离最近的，然后在该点位上获取最近的垂直点，然后获取该点位的中垂线，保证垂直的情况下获取另外的点寻找最近的
                // 获取最近的位置点位
                if (lines != null && lines.Count > 0)
                {
                    XYZ direction = null;
                    XYZ point = faucet.GetPoint();
                    // 注此处高度范围为零并不是墙体的高度，而为业务中默认的高度，此处不如一步到位，全部放大高度
                    point = JtXYZ.UniteZ(point, 0);
                    // The wall the washer backs onto. When this call reports any text, the text is
                    // kept and direction stays null, so nothing is placed.
                    Wall wall = CreateHorizontalSewagePipeCmd.WallToRelyOn(room, faucet, out StringBuilder stringBuilder);
                    if (stringBuilder.Length > 0)
                    {
                        catchMessage.AddLine(stringBuilder.ToString());
                    }
                    else
                    {
                        Line lineInteriorWall = wall.GetCurve().GetLine();
                        lineInteriorWall = lineInteriorWall.UniteZ(0);
                        XYZ projectXyz = JtXYZ.GetProject(point, lineInteriorWall);
                        // Unit direction from the wall foot toward the washer, pointing away from
                        // the wall. Example: a wall along y = 0 and a washer at (2,3) ft give
                        // (0,1).
                        direction = Line.CreateBound(projectXyz, point).Direction;
                    }

                    if (direction != null)
                    {
                        // A 3000 mm ray from the washer along that direction is tested against the
                        // outline lines, all at Z 0. The first line it meets supplies the
                        // intersection.
                        XYZ horizontalPoint = point + JtUnitConversion.MmToFoot(3000) * direction;
                        Line horizontalLine = Line.CreateBound(point, horizontalPoint);

                        lines.SetCurvesZ(0);
                        horizontalLine = horizontalLine.UniteZ(0);
                        XYZ intersection = null;
                        foreach (var line in lines)
                        {
                            if (line.GetInterPoint(horizontalLine) != null)
                            {
                                intersection = line.GetInterPoint(horizontalLine);
                                break;
                            }
                        }

                        XYZ instrumentPoint = null;
                        if (intersection != null)
                        {
                            // The drain sits 200 mm beyond the outline edge the ray crosses, or
                            // 200 mm from the washer point when the ray meets no edge. Example:
                            // washer at y = 3 ft and a crossing at y = 5 ft give y ≈ 5.66 ft.
                            instrumentPoint = intersection + JtUnitConversion.MmToFoot(200) * direction;
                        }
                        else
                        {
                            instrumentPoint = point + JtUnitConversion.MmToFoot(200) * direction;
                        }

                        using (Transaction transaction = new Transaction(Doc, "创建地漏"))
                        {
                            transaction.Start();
                            FamilyInstance instance = WaterFamilyInstance.CreateInstance(Doc, instrumentPoint, cleanoutSymbol, level);
                            instance.GetParameter("出口直径").Set(JtUnitConversion.MmToFoot(75));
                            instance.GetParameter("偏移").Set(0);
                            transaction.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the family instances in the room through the '给排水建模' plan view and deletes every
        /// one whose family name contains '地漏', all in one transaction. The ref list receives every
        /// instance found, including the deleted drains. The return value holds the rest, minus
        /// tees, elbows, washing machines and traps.
        /// </summary>
        public List<FamilyInstance> DeleteFlooDain(Room room, ref List<FamilyInstance> instances)
        {
            ViewPlan viewPlan = room.GetViewPlan(YjBaseCommand.Doc, null, "给排水建模"); // 找到创建的平面视图
            List<Element> viewAllElements = TestClass1.GetRoomElems(room, YjBaseCommand.Doc,
                viewPlan, JtUnitConversion.MmToFoot(2000), 0);
            List<FamilyInstance> markEqui = new List<FamilyInstance>();
            List<Element> equipments = new List<Element>();
            instances = new List<FamilyInstance>();
            foreach (var item in viewAllElements)
            {
                if (item is FamilyInstance)
                {
                    FamilyInstance instance = item as FamilyInstance;
                    instances.Add(instance);
                    string type = instance.GetParameter("族").AsValueString();
                    if (type.Contains("地漏"))
                    {
                        equipments.Add(item);
                        continue;
                    }

                    if (type.Contains("三通") || type.Contains("弯头") || type.Contains("洗衣机") || type.Contains("存水弯"))
                    {
                        continue;
                    }

                    markEqui.Add(instance);
                }
            }

            // The transaction is opened only when there is something to delete.
            if (equipments != null && equipments.Count > 0)
            {
                using (Transaction transaction = new Transaction(Doc, "删除原有地漏"))
                {
                    transaction.Start();
                    foreach (var item in equipments)
                    {
                        Doc.Delete(item.Id);
                    }

                    transaction.Commit();
                }
            }

            return markEqui;
        }

        /// <summary>
        /// 获取需要避让的组件的轮廓
        /// </summary>
        /// <param name="familyInstances"></param>
        /// <returns></returns>
        public List<Connector> ContoursAndConnectors(List<FamilyInstance> familyInstances,
            ref List<List<Line>> lines, ref List<Line> mesaLines, Room room)
        {
            // The caller must pass a non-null lines list. mesaLines is replaced rather than
            // appended to, so the last countertop or cabinet wins.
            List<Connector> connectors = new List<Connector>();

            foreach (var instance in familyInstances)
            {
                string type = instance.GetParameter("族").AsValueString();
                if (type.Contains("台面") || type.Contains("厨房柜"))
                {
                    mesaLines = GetTableTop(instance, room);
                }
                else if (type.Contains("水槽") || type.Contains("便器") ||
                    type.Contains("洗面器") || type.Contains("清扫口"))
                {
                    Connector connector = null;
                    // Only the first sanitary connector of each fixture is collected. Fixtures
                    // without one add nothing to the returned list.
                    foreach (Connector item in instance.MEPModel.ConnectorManager.Connectors)
                    {
                        if (item.PipeSystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.Sanitary)
                        {
                            connector = item;
                            break;
                        }
                    }

                    if (connector != null)
                    {
                        connectors.Add(connector);
                    }

                    double deviation = instance.GetParameter("偏移").AsDouble();
                    // Box lines are recorded only for fixtures whose '偏移' offset is exactly 0.
                    if (deviation == 0)
                    {
                        List<Line> otherLines = instance.GetBoxLines(Doc);
                        lines.Add(otherLines);
                    }
                }
                else if (type.Contains("烟气道"))
                {
                    // Flue boxes are always added, whatever their offset.
                    List<Line> boxLines = instance.GetBoxLines(Doc);
                    lines.Add(boxLines);
                }
            }

            return connectors;
        }

        /// <summary>
        /// Builds a closed countertop outline. It offsets each styled line of the instance by half
        /// the countertop width to both sides, adjusts each copy's length depending on the nearest
        /// parallel room wall, and returns the enclosed area as lines.
        /// </summary>
        public static List<Line> GetTableTop(FamilyInstance familyInstance, Room room)
        {
            List<string> strings1 = new List<string>();
            // Families with 'L' in their name read line styles L1 and L2; all others read L1 to
            // L3.
            if (familyInstance.Symbol.FamilyName.Contains("L"))
            {
                strings1.Add("L1");
                strings1.Add("L2");
            }
            else
            {
                strings1.Add("L1");
                strings1.Add("L2");
                strings1.Add("L3");
            }
            Dictionary<string, List<Line>> keyValuePairs = JtFamilyInstance.GetFamilyInstanceLineByLineStyleName(Doc, familyInstance,
          strings1);

            List<Line> line1 = new List<Line>();
            foreach (var item in keyValuePairs.Values)
            {
                line1.AddRange(item);
            }

            // Half of the type's '台面宽度' width. Each side line is offset by this amount.
            double wideth = familyInstance.Symbol.GetParameter("台面宽度").AsDouble() / 2;
            List<Line> line2 = new List<Line>();
            // Finds the longest line. Among equal lengths the first is kept because the comparison
            // is strict.
            Line line = line1.First();
            foreach (var item in line1)
            {
                if (line.Length < item.Length)
                {
                    line = item;
                }
                else
                {
                    continue;
                }
            }

            // 找到与之平行的线且距离最近的线
            foreach (var item in line1)
            {
                bool isContain = false;
                // Lines as long as the longest one are extended at their start, and the others are
                // lengthened at their end.
                if (line.Length == item.Length)
                {
                    isContain = true;
                }

                XYZ origin = item.GetEndPoint(0);
                XYZ direction = item.Direction;
                double length = item.Length;
                // 获取两个垂直方向
                List<XYZ> twoVertical = JtXYZ.GetVertical(direction);

                // 获取与之平行且距离最近的墙
                List<Wall> walls = JtElementId.MergeCollection(room.GetBoundsIsWall(Doc));
                // The nearest parallel room-bounding wall at the line's height. distance holds the
                // vector ToLineVector returns from the line toward that wall, and stays null if no
                // wall is parallel.
                Wall common = null;
                XYZ distance = null;
                double shortDistance = double.MaxValue;
                foreach (var item1 in walls)
                {
                    Line lineTable = item1.GetCurve().GetLine();
                    lineTable = lineTable.UniteZ(origin.Z);
                    if (lineTable.IsParallel(item))
                    {
                        if (lineTable.GetDistance(item) < shortDistance)
                        {
                            shortDistance = lineTable.GetDistance(item);
                            common = item1;
                            distance = item.ToLineVector(lineTable);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                // 防止范围盒产生误差，向偏移量的方向进行橱柜或者台面范围线的绘制
                foreach (var item1 in twoVertical)
                {
                    double valueMove = 0;
                    // Along the perpendicular that matches the wall vector the length changes by
                    // plus half the width; along the other it changes by minus half the width.
                    // Example: a 600 mm width gives +300 mm on the wall side and −300 mm on the
                    // other.
                    if (JtXYZ.IsEqual(item1, distance, 0.001))
                    {
                        valueMove = wideth;
                    }
                    else
                    {
                        valueMove = valueMove - wideth;
                    }

                    // Both copies start from the line's start point shifted half the width to
                    // either side.
                    XYZ mainPoint = origin + wideth * item1;

                    if (isContain)
                    {
                        XYZ endpoint = mainPoint + length * direction;
                        Line line3 = Line.CreateBound(mainPoint, endpoint);
                        Line extend = JtLine.Extend(line3, valueMove, 0);
                        line2.Add(extend);
                    }
                    else
                    {
                        XYZ endpoint = mainPoint + (length + valueMove) * direction;
                        line2.Add(Line.CreateBound(mainPoint, endpoint));
                    }

                    valueMove = 0;
                }
            }

            ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves(WaterLine.GetCurvesByLines(line2));
            // 封闭曲线的优化方案

            List<Line> des = new List<Line>();

            // The offset lines are turned into an enclosed area by TestClass1.ClosedArea and
            // returned as lines.
            des = WaterLine.GetLinesByCurves(TestClass1.ClosedArea(WaterLine.GetCurvesByLines(line2)));

            return des;
        }

        /// <summary>
        /// 获取家具图类中的所对应样式的线
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="instance"></param>
        /// <param name="lineStyleNames"></param>
        /// <param name="parmeterName"></param>
        /// <returns></returns>
        public static List<Line> GetFamilySymbolSideLineByLineStyleName(
            Document Doc, FamilyInstance instance, List<string> lineStyleNames, string parmeterName = "辅助线")
        {
            // Type parameters named parmeterName (default '辅助线'). The first is switched from 0 to
            // 1 before the geometry is read.
            List<Parameter> parameters = instance.Symbol.GetParameters(parmeterName).ToList();

            List<Line> mainLines = new List<Line>();

            // Everything runs inside a transaction group that is rolled back at the end, so the
            // parameter change does not stay in the model, while the collected Line objects remain
            // in memory.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
            {
                transactionGroup.Start();

                // 需要考虑联级的问题
                if (parameters != null && parameters.Count > 0)
                {
                    if (parameters.First().AsInteger() == 0)
                    {
                        using (Transaction transaction = new Transaction(Doc, "开启"))
                        {
                            transaction.Start();
                            parameters.First().Set(1);
                            transaction.Commit();
                        }
                    }
                }

                Options ops = new Options();
                ops.IncludeNonVisibleObjects = true; //设置可视化设置
                ops.ComputeReferences = true;
                ops.View = Doc.ActiveView;
                // Geometry is read for the active view with non-visible objects included, so
                // hidden lines are returned too.
                GeometryElement element = instance.get_Geometry(ops); //获取族中的图形

                foreach (GeometryObject geometryObject in element)
                {
                    // Only lines inside nested geometry instances are inspected. Lines at the top
                    // level and objects that are not lines are skipped.
                    if (geometryObject is GeometryInstance)
                    {
                        GeometryInstance geometry_Instance = geometryObject as GeometryInstance;
                        foreach (GeometryObject geometryObject2 in geometry_Instance.GetInstanceGeometry())
                        {
                            if (geometryObject2 is Line)
                            {
                                // A line without a graphics style has no name to match.
                                if (geometryObject2.GraphicsStyleId == ElementId.InvalidElementId)
                                {
                                    continue;
                                }

                                string gmetryName = Doc.GetElement(geometryObject2.GraphicsStyleId).Name;
                                if (lineStyleNames.Contains(gmetryName))
                                {
                                    mainLines.Add(geometryObject2 as Line);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                // Undoes the parameter change made above.
                transactionGroup.RollBack();
            }

            return mainLines;
        }

        /// <summary>
        /// 判断该点是否与任意的已经创建的族打架
        /// </summary>
        /// <param name="point"></param>
        /// <param name="room"></param>
        /// <returns></returns>
        public static bool JudgeFight(XYZ point, Room room)
        {
            // A point clashes when an 80 mm circle around it crosses any obstacle curve, when it
            // lies within 200 mm of a room boundary segment that spans it, or when it is within
            // 200 mm of the cleanout or floor drain found in the room.
            bool isFight = false;
            ViewPlan viewPlan = room.GetViewPlan(YjBaseCommand.Doc, null, "给排水建模"); // 找到创建的平面视图
            List<Element> viewAllElements = TestClass1.GetRoomElems(room, YjBaseCommand.Doc,
                viewPlan, JtUnitConversion.MmToFoot(2000), 0);

            // 风道与挡板
            List<Curve> nullCurves = JtElementId.MergeCollection(room.GetCurve());

            // The obstacle list starts with the room boundary, so the circle test also catches
            // points whose circle touches a wall line.
            XYZ cleanOutXyz = null;
            XYZ foorDrainXyz = null;
            foreach (var item in viewAllElements)
            {
                if (item is FamilyInstance)
                {
                    FamilyInstance instance = item as FamilyInstance;
                    string type = instance.GetParameter("族").AsValueString();
                    // Appliance boxes count only as obstacle outlines; their positions are not
                    // kept.
                    if (type.Contains("洗衣机") || type.Contains("冰箱") || type.Contains("台面")
                            || type.Contains("燃气灶") || type.Contains("分水器") || type.Contains("烟气道") ||
                            type.Contains("浴盆"))
                    {
                        nullCurves.AddRange(instance.GetBoxLines(YjBaseCommand.Doc));
                        continue;
                    }

                    if (type.Contains("清扫口"))
                    {
                        nullCurves.AddRange(instance.GetBoxLines(YjBaseCommand.Doc));
                        // Only the last cleanout and the last drain seen are kept for the distance
                        // checks below. Earlier ones still count through their box lines.
                        cleanOutXyz = instance.GetPoint();
                    }
                    else if (type.Contains("地漏"))
                    {
                        nullCurves.AddRange(instance.GetBoxLines(YjBaseCommand.Doc));
                        foorDrainXyz = instance.GetPoint();
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            // Circle of 80 mm radius around the point. All obstacle curves are moved to the
            // point's height so that the intersection test is planar.
            Curve cuve = JtArc.CreateRound(point, JtUnitConversion.MmToFoot(80));
            nullCurves.SetCurvesZ(point.Z);
            foreach (var item in nullCurves)
            {
                if (JtCurve.IsIntersect(item, cuve))
                {
                    isFight = true;
                    break;
                }
                else
                {
                    continue;
                }
            }

            if (!isFight)
            {
                List<Curve> walls = JtElementId.MergeCollection(room.GetCurve());

                walls.SetCurvesZ(point.Z);

                // 判断与房间边界的距离
                foreach (var item in walls)
                {
                    Line line = item.GetLine();

                    // Reassigns only the local copy of point.
                    point = JtXYZ.UniteZ(point, line.GetEvaluate().Z);
                    XYZ proPoint = JtXYZ.GetProject(point, line);
                    proPoint = JtXYZ.UniteZ(proPoint, point.Z);

                    // Only segments whose span contains the foot of the perpendicular count.
                    // Example: a point 150 mm from such a wall line clashes; at 250 mm it does
                    // not.
                    if (proPoint.IsInLine(line, false))
                    {
                        if (point.DistanceTo(proPoint) < JtUnitConversion.MmToFoot(200))
                        {
                            isFight = true;
                            break;
                        }
                    }
                }
            }

            if (!isFight)
            {
                // 距离清扫口的距离
                if (cleanOutXyz != null)
                {
                    // The limit is inclusive: exactly 200 mm still counts as a clash, unlike the
                    // strict limit used for walls.
                    double dis = cleanOutXyz.DistanceTo(point);
                    if (dis <= JtUnitConversion.MmToFoot(200))
                    {
                        isFight = true;
                    }
                }
            }

            if (!isFight)
            {
                // 距离地漏的距离
                if (foorDrainXyz != null)
                {
                    double dis = foorDrainXyz.DistanceTo(point);
                    if (dis <= JtUnitConversion.MmToFoot(200))
                    {
                        isFight = true;
                    }
                }
            }

            return isFight;
        }

        /// <summary>
        /// 获取点位周围的矩形范围
        /// </summary>
        /// <param name="radiu"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static List<Curve> PipelineRange(double radiu, XYZ point)
        {
            // Builds an axis-aligned square around the point, each side radiu millimetres from the
            // center, as four lines: top, bottom, left, right. All corners sit at Z 0 whatever the
            // point's height. Example: radiu 100 around (0,0) spans ±0.328 ft.
            List<Curve> res = new List<Curve>();
            radiu = JtUnitConversion.MmToFoot(radiu);
            XYZ extendPointT = JtXYZ.GetExtendPoint(point, XYZ.BasisY, radiu);
            XYZ extendPointB = JtXYZ.GetExtendPoint(point, XYZ.BasisY.Negate(), radiu);
            XYZ extendPointL = JtXYZ.GetExtendPoint(point, XYZ.BasisX.Negate(), radiu);
            XYZ extendPointR = JtXYZ.GetExtendPoint(point, XYZ.BasisX, radiu);
            XYZ T_L = new XYZ(extendPointL.X, extendPointT.Y, 0);
            XYZ B_L = new XYZ(extendPointL.X, extendPointB.Y, 0);
            XYZ T_R = new XYZ(extendPointR.X, extendPointT.Y, 0);
            XYZ B_R = new XYZ(extendPointR.X, extendPointB.Y, 0);
            Line line1 = Line.CreateBound(T_L, T_R);
            Line line2 = Line.CreateBound(B_L, B_R);
            Line line3 = Line.CreateBound(T_L, B_L);
            Line line4 = Line.CreateBound(T_R, B_R);
            res.Add(line1);
            res.Add(line2);
            res.Add(line3);
            res.Add(line4);
            return res;
        }

        /// <summary>
        /// 卫生间布置地漏
        /// </summary>
        /// <param name="room"></param>
        /// <param name="Count"></param>
        /// <param name="deviation"></param>
        /// <param name="level"></param>
        /// <param name="truePipe"></param>
        public void Toilet(Room room, int Count, double deviation, Level level, out StringBuilder catchMessage, out StringBuilder userMessage, Autodesk.Revit.DB.Plumbing.Pipe truePipe)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            // Counts above 2 are clamped to 2 with a note. Zero or negative counts pass no
            // placement branch, so nothing is placed.
            if (Count > 2)
            {
                catchMessage.AddLine("地漏的个数太多，请查看是否符合规范");
                Count = 2;
            }

            bool isFloorDrainExist = false;
            Autodesk.Revit.DB.Plumbing.Pipe currentPipe = null;
            SewageVentRiserCmd.RoomPipingInformation pipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
            RevitDateGet(Doc, room.Id, pipingInformation);
            // Unlike the balcony rule there is no open-balcony exception: the riser comes from a
            // truePipe argument or a stored id other than 1.
            if (!(pipingInformation == null || pipingInformation.pipeId == null || int.Parse(pipingInformation.pipeId) == 1)
                || truePipe != null)
            {
                if (truePipe != null)
                {
                    currentPipe = truePipe;
                }
                else
                {
                    currentPipe = Doc.GetElement(new ElementId(int.Parse(pipingInformation.pipeId))) as Autodesk.Revit.DB.Plumbing.Pipe;
                }
            }

            XYZ doorCenterPoint = room.GetPoint();
            // Each room returned by GetVerticalRooms at the room's point that has a stored id
            // overwrites currentPipe. The first id that resolves to a pipe ends the search.
            List<Autodesk.Revit.DB.Architecture.Room> horizontalRooms = ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetVerticalRooms(Doc, doorCenterPoint);
            foreach (var item in horizontalRooms)
            {
                pipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                RevitDateGet(Doc, item.Id, pipingInformation);
                if (pipingInformation.pipeId != null)
                {
                    currentPipe = Doc.GetElement(new ElementId(int.Parse(pipingInformation.pipeId))) as Autodesk.Revit.DB.Plumbing.Pipe;
                    if (currentPipe != null && currentPipe.Id != null)
                    {
                        break;
                    }
                }
            }

            if (currentPipe != null && currentPipe.Id != null)
            {

            }
            else
            {
                // A missing riser is only reported and placement continues; the riser is read
                // again only in the basin step.
                catchMessage.AddLine("请检查该房间是否存在污水立管:" + room.Id);
            }
            // 创建地漏(地漏得能落到地面(get_Geometry(new Options() { DetailLevel = ViewDetailLevel.Fine }))上)
            bool isSuccess = false;

            // 获取插入的房间
            List<FamilyInstance> equipments = new List<FamilyInstance>();

            // Removes existing drains. The returned list of remaining fixtures is extended below
            // and searched for the toilet and the basin.
            List<FamilyInstance> familyInstances = DeleteFlooDain(room, ref equipments);
            List<Line> lines = JtElementId.MergeCollection<Curve>(room.GetCurve()).GetLinesByCurves();
            ViewPlan viewPlan = room.GetViewPlan(YjBaseCommand.Doc, null, "给排水建模"); // 找到创建的平面视图
            List<Element> viewAllElements = TestClass1.GetRoomElems(room, YjBaseCommand.Doc,
                viewPlan, JtUnitConversion.MmToFoot(2000), 0);

            if (Count == 1 || Count == 2)
            {
                FamilyInstance instance = null;
                List<Connector> connectors = new List<Connector>();
                foreach (var item in viewAllElements)
                {
                    if (item is FamilyInstance)
                    {
                        FamilyInstance instancePro = item as FamilyInstance;
                        string type = instancePro.GetParameter("族").AsValueString();
                        // 将三通、弯头和存水弯均算在不解析行列（极为重要）
                        if (type.Contains("三通") || type.Contains("弯头") || type.Contains("存水弯") || type.Contains("洗衣机") || type.Contains("烟气道") || type.Contains("门") || type.Contains("窗"))
                        {
                            continue;
                        }

                        // Instances that pass the filter are appended to familyInstances, so some
                        // may appear twice. The scan stops at the first shower family ('淋浴').
                        familyInstances.Add(instancePro);
                        if (type.Contains("淋浴"))
                        {
                            instance = instancePro;
                            break;
                        }
                    }
                }

                if (instance != null)
                {
                    // Shower box lines at the bottom-level height. GetRECCenterPoint gives the
                    // rectangle's center, or null.
                    List<Line> instances = instance.GetBoxLines(Doc);
                    // 注此处高度范围为零并不是墙体的高度，而为业务中默认的高度，此处不如一步到位，全部放大高度
                    instances.SetCurvesZ(deviation);
                    // 包含盒存在则在包含盒的中间位置放置地漏
                    XYZ range = instances.GetRECCenterPoint();

                    if (range != null)
                    {
                        // 判断重叠(对所有的东西进行获取判断)
                        bool isFight = JudgeFight(range, room);
                        if (isFight)
                        {
                            // A clashing shower center is reported and not moved. The toilet step
                            // below then runs because isFloorDrainExist stays false.
                            catchMessage.AddLine("地漏所在的位置可能会出现跟有水设备打架的情况，请检查" + room.Id);
                        }
                        else
                        {
                            using (Transaction transaction = new Transaction(Doc, "创建地漏"))
                            {
                                transaction.Start();
                                range = JtXYZ.UniteZ(range, 0);
                                FamilyInstance instanses = WaterFamilyInstance.CreateInstance(Doc,
                                range, cleanoutSymbol, level);
                                instanses.GetParameter("出口直径").Set(JtUnitConversion.MmToFoot(75));
                                instanses.GetParameter("偏移").Set(0);
                                transaction.Commit();
                            }

                            isFloorDrainExist = true;
                        }
                    }
                }
            }

            // 获取便器
            if (Count == 2 || (Count == 1 && !isFloorDrainExist))
            {
                // 找到距离便器的范围盒最近的墙，沿墙方向放置
                List<Wall> walls = JtElementId.MergeCollection(room.GetBoundsIsWall(Doc));

                // The first instance whose family name contains '便器' is used.
                FamilyInstance toilet = null;
                foreach (var itemPro in familyInstances)
                {
                    string typeFam = itemPro.GetParameter("族").AsValueString();

                    if (typeFam.Contains("便器"))
                    {
                        toilet = itemPro;
                        break;
                    }
                }

                if (toilet != null && toilet.Id != null)
                {
                    // The room-bounding wall nearest the toilet. Candidates lie 400 mm from the
                    // toilet's sanitary connector along this wall, in both directions.
                    Wall common = CreateACleanoutCmd.TheNearestWallToTheFamily(walls, toilet, out StringBuilder sb);
                    List<XYZ> vector = new List<XYZ>();
                    vector.Add(common.GetCurve().GetLine().Direction);
                    vector.Add(common.GetCurve().GetLine().Direction.Negate());

                    Connector connector = null;
                    foreach (Connector connectorPro in toilet.MEPModel.ConnectorManager.Connectors)
                    {
                        if (connectorPro.PipeSystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.Sanitary)
                        {
                            connector = connectorPro;
                            break;
                        }
                    }
                    XYZ bubbleUpPoint = new XYZ();
                    if (connector != null && connector.Origin != null)
                    {
                        bubbleUpPoint = connector.Origin;
                        foreach (var normal in vector)
                        {
                            // 移动位置适应房间（只有房间内的点位合理）
                            XYZ normalLoaction = bubbleUpPoint + JtUnitConversion.MmToFoot(400) * normal;
                            // Example: a connector at (0,0) and a wall along X give (1.31,0) ft,
                            // tried first, then (−1.31,0).
                            bool isintap = JudgeFight(normalLoaction, room);
                            if (isintap)
                            {
                                continue;
                            }
                            else
                            {
                                using (Transaction transaction = new Transaction(Doc, "创建地漏"))
                                {
                                    transaction.Start();
                                    FamilyInstance instance = WaterFamilyInstance.CreateInstance(Doc,
                                       normalLoaction, cleanoutSymbol, level);
                                    instance.GetParameter("偏移").Set(0);
                                    instance.GetParameter("出口直径").Set(JtUnitConversion.MmToFoot(75));
                                    transaction.Commit();
                                }

                                // isSuccess matters only to the basin step, which runs when Count
                                // is 2 and no toilet-side drain was made.
                                isSuccess = true;
                            }

                            break;
                        }
                    }
                }
            }

            // 放置在洗面器旁靠近立管的一侧
            if (Count == 2 && !isSuccess)
            {
                // The riser midpoint in plan, used to choose the basin side closer to the riser.
                XYZ corXYZ = JtXYZ.UniteZ(currentPipe.GetCurve().GetEvaluate(), 0);

                List<Wall> walls = JtElementId.MergeCollection(room.GetBoundsIsWall(Doc));

                FamilyInstance ss = null;
                foreach (var item in familyInstances)
                {
                    string typedSS = item.GetParameter("族").AsValueString();
                    // Matches any family name containing '面器'.
                    if (typedSS.Contains("面器"))
                    {
                        ss = item;
                        break;
                    }
                }

                if (ss != null)
                {
                    bool isSuccecss = false;
                    Wall wall = CreateACleanoutCmd.TheNearestWallToTheFamily(walls, ss, out StringBuilder s);
                    List<XYZ> xYZs = new List<XYZ>();
                    xYZs.Add(wall.GetCurve().GetLine().Direction);
                    xYZs.Add(wall.GetCurve().GetLine().Direction.Negate());

                    Connector connector = null;
                    // Connector index 3 of the basin is taken as its drain point.
                    connector = ss.GetInstanceConnector(3);

                    XYZ resXyz = null;
                    List<XYZ> xYZlist = new List<XYZ>();

                    foreach (var item in xYZs)
                    {
                        // Two candidates lie 200 mm to either side of the connector along the
                        // nearest wall, at Z 0.
                        resXyz = connector.Origin.UniteZ(0) + JtUnitConversion.MmToFoot(200) * item;
                        xYZlist.Add(resXyz);
                    }

                    double min = double.MaxValue;
                    // The candidate closer to the riser is tried first. Example: a riser at (5,0)
                    // and candidates (0.66,0) and (−0.66,0) pick (0.66,0).
                    foreach (var item in xYZlist)
                    {
                        double distanceR = item.DistanceTo(corXYZ);
                        if (distanceR < min)
                        {
                            min = distanceR;
                            resXyz = item;
                        }
                    }

                    if (!JudgeFight(resXyz, room))
                    {
                        using (Transaction transaction = new Transaction(Doc, "创建地漏"))
                        {
                            transaction.Start();
                            FamilyInstance instance = WaterFamilyInstance.CreateInstance(Doc,
                                resXyz, cleanoutSymbol, level);
                            instance.GetParameter("偏移").Set(0);
                            instance.GetParameter("出口直径").Set(JtUnitConversion.MmToFoot(75));
                            transaction.Commit();
                        }

                        isSuccecss = true;
                    }

                    bool two = false;

                    if (!isSuccecss)
                    {
                        XYZ other = null;
                        // The other candidate is the one not equal to the first choice within
                        // 0.001 ft.
                        foreach (var item in xYZlist)
                        {
                            if (!item.IsEqual(resXyz, 0.001))
                            {
                                other = item;
                            }
                        }

                        if (!JudgeFight(other, room))
                        {
                            using (Transaction transaction = new Transaction(Doc, "创建地漏"))
                            {
                                transaction.Start();
                                FamilyInstance instance = WaterFamilyInstance.CreateInstance(Doc,
                                    other, cleanoutSymbol, level);
                                instance.GetParameter("偏移").Set(0);
                                instance.GetParameter("出口直径").Set(JtUnitConversion.MmToFoot(75));
                                transaction.Commit();
                            }

                            two = true;
                        }
                    }
                    else
                    {
                        // Success on the first try also counts as placed.
                        two = true;
                    }

                    if (!two)
                    {
                        // Reported when neither side of the basin is free.
                        catchMessage.AddLine("卫生间没有放置地漏的合适位置，请检查" + room.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Holder that pairs a family instance with a wall.
        /// </summary>
        public class FamilyInstanceInWall
        {
            public FamilyInstance familyInstance { get; set; }

            public Wall wall { get; set; }
        }
    }
}
