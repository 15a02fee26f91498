/*
 * Places a vertical cleanout family in bathrooms the user picks, after checking candidate points
 * against nearby pipes and fixtures. DoWork loops over the picked rooms and calls
 * CreateqingCleaninghole for each one. That method gathers the elements in a height band around
 * the room through GetRoomPipes and sorts them into pipes and fixtures. It builds candidate points
 * around the toilet, or else the washbasin, and rejects the ones that collide. For these collision
 * tests it relies on IntersectsInstance and IsArcIntersectsLine. Each helper returns error text
 * through paired out builders, and callers only append the user text when the error builder is
 * non-empty.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.Entity.TaskDialogCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;
using Autodesk.Revit.DB.Plumbing;
using System.Collections.Generic;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using Autodesk.Revit.DB.Mechanical;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Dollyinstall;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.BuildPath;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so each model change below
    /// runs inside a Transaction that the code starts and commits itself.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreateCleanoutM : YjBaseCommand
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        private DebugLog errorLog = new DebugLog("创建清扫口", ObnoRex.RevitCommon.LogHelper.SoftWareType.机电同立);
        /// <summary>
        /// Collects the exception text that each room's processing returns, one block per room
        /// whose error builder came back non-empty.
        /// </summary>
        private StringBuilder errorMessage = new StringBuilder();
        /// <summary>
        /// Holds the user-facing text paired with errorMessage; DoWork writes to it through this.,
        /// because its loop declares a local of the same name.
        /// </summary>
        private StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// Asks the user to pick rooms, then times the processing of all of them and reports the
        /// elapsed seconds in a task dialog. It returns Succeeded whether or not any cleanout was
        /// placed.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // PickObjects restricts the selection to rooms through the filter. If the user
            // cancels, Revit throws instead of returning an empty list.
            List<Reference> roomRefernces = UIDoc.Selection.PickObjects(
                ObjectType.Element, JtFilter.GetSelectFilter(FilterType.Room), "请选择开始房间").ToList();//选取房间
            //开启秒表计时
                StopWatchUtil.Start();

            // Each room is handled on its own, with its own out builders, so a failure in one room
            // is recorded without stopping the loop.
            foreach (Reference refer in roomRefernces)
            {
                Room tempRoom = Doc.GetElement(refer.ElementId) as Room;
                // The plan view found by the view name passed here supplies the level and the
                // bounding box used by every later geometric step for this room.
                ViewPlan tempViewPlan = tempRoom.GetViewPlan(YjBaseCommand.Doc, null, "给排水建模");

                // These locals shadow the userMessage field, which is why the field is reached
                // through this. below.
                StringBuilder userMessage;
                StringBuilder cathMessage;

                CreateqingCleaninghole(Doc, tempViewPlan, tempRoom, out cathMessage, out userMessage);       
                // Only a non-empty error builder triggers collection; user text produced without
                // an error text is dropped.
                if (cathMessage != null && cathMessage.Length!=0)
                {
                    errorMessage.AddLine(cathMessage);
                    this.userMessage.AddLine(userMessage);
                }
            }
            StopWatchUtil.Stop();
            // The dialog shows only the elapsed time, not the collected messages.
            JtTaskDialog.Show(YjBaseCommand.TaskDialog, StopWatchUtil.ShowTime().ToString() + "秒");
            return Result.Succeeded;
        }
        /// <summary>
        ///  获取房间范围内的元素
        /// </summary>
        /// <param name="room">房间</param>
        /// <param name="Doc"></param>
        /// <param name="view">视图</param>
        /// <param name="upOffset">标高以下的范围</param>
        /// <param name="bottomOffset">标高以上的范围</param>
        /// <param name="cathMessage">程序输出信息</param>
        /// <param name="userMessage">用户提示信息</param>
        /// <returns></returns>
        public List<Element> GetRoomPipes(Element room, Document Doc, View view, double upOffset, double bottomOffset, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            // Both builders are created before the try, so callers can always test their length,
            // even when an exception is caught.
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Stays null if anything in the try throws, so callers must check for null as well as
            // for an empty list.
            List<Element> newList = null;
            try
            {
                // The room's box in this view gives the XY extent. Its Z is replaced below by
                // values measured from the view's level.
                BoundingBoxXYZ box = room.get_BoundingBox(view);
                Level baseLevel = view.GenLevel;
                double pipeTopElevation = baseLevel.GetParameter("立面").AsDouble();//管道高度
                // The lower corner takes box.Min in XY and the level value minus upOffset in Z.
                // The upper corner takes box.Max and the level value plus bottomOffset. With
                // upOffset 3 and a 3.0 level-to-level gap, the band runs from 3 below the level to
                // 2.9 above it.
                XYZ max = new XYZ(box.Min.X, box.Min.Y, pipeTopElevation - upOffset);
                XYZ min = new XYZ(box.Max.X, box.Max.Y, pipeTopElevation + bottomOffset);
                Outline outline = new Outline(max, min);
                BoundingBoxIntersectsFilter boundingboxfilter = new BoundingBoxIntersectsFilter(outline);
                // The collector has no category filter, so every element whose box touches the
                // band is returned, including pipes, fixtures, walls and the room itself.
                FilteredElementCollector collector = new FilteredElementCollector(Doc);
                //将属于Element的所有类别的构件获取到
                newList = collector.WherePasses(boundingboxfilter).ToList();
            }
            catch (Exception e)
            {
                cathMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("获取房间元素集合");
            }
            return newList;
        }
        /// <summary>
        /// Tests a circle against a closed outline of curves in plan. It returns true when the
        /// arc's centre lies inside the outline, or when some edge comes closer to the centre than
        /// the radius. Exceptions are caught and reported through the out builders, and the result
        /// is then false.
        /// </summary>
        public bool IsArcIntersectsLine(List<Curve> bounds, Arc arc, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            bool state = false;
            try
            {
                double radius = arc.Radius;
                XYZ cener = arc.Center;
                // A centre inside the outline counts as a hit straight away, even when the circle
                // touches no edge.
                if (cener.IsInPolygon(bounds, false))
                {
                    state = true;
                }
                else
                {
                    foreach (var bou in bounds)
                    {
                        Line line = bou.GetLine();
                        // When the perpendicular foot of the centre lies on the segment, that foot
                        // is the nearest point of the edge. Otherwise the nearest point is one of
                        // the two endpoints.
                        XYZ pro = cener.GetProject(line);
                        if (pro.IsInLine(line, false))
                        {
                            if (pro.DistanceTo(cener) < radius)
                            {
                                state = true;
                                break;
                            }
                        }
                        else
                        {
                            XYZ start = line.GetEndPoint(0);
                            XYZ end = line.GetEndPoint(1);
                            // Only the closer endpoint is tested. For example, with radius 70 mm
                            // and endpoints 50 mm and 300 mm from the centre, the 50 mm end makes
                            // it a hit.
                            if (start.DistanceTo(cener) < end.DistanceTo(cener))
                            {
                                if (start.DistanceTo(cener) < radius)
                                {
                                    state = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (end.DistanceTo(cener) < radius)
                                {
                                    state = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception w)
            {
                cathMessage.AddLine(w.ExceptionMessage());
                userMessage.AddLine("判断相撞出错");
            }
            return state;
        }
        /// <summary>
        /// Returns false when the point or circle collides with the plan box of any of the given
        /// instances, and true otherwise. Every instance is checked without breaking early, so one
        /// dialog appears for each colliding instance.
        /// </summary>
        public bool IntersectsInstance(ViewPlan viewPlan, List<FamilyInstance> familyInstances, XYZ xYZ2, Arc arc, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Starts as true and is only ever set to false, so a single collision decides the
            // result.
            bool state = true;
            foreach (var item in familyInstances)
            {
                // Builds the instance's bounding outline in the given plan view. This outline is
                // used both for the point-inside test and for the circle test.
                List<Curve> intakeBoxCurves = item.GetBoundingBoxCurves<Curve>(viewPlan, 0);
                // The point test runs first. The circle test runs only when the point lies
                // outside, because an inside point already means a collision.
                bool issue = xYZ2.IsInPolygon(intakeBoxCurves, true);//线路中的点是否与立管相撞
                if (issue)
                {
                    JtTaskDialog.Show(YjBaseCommand.TaskDialog, "与房间内烟气道有碰撞");
                    state = false;
                }
                else
                {
                    StringBuilder arcMessage;
                    StringBuilder arcUserMessage;
                    issue = IsArcIntersectsLine(intakeBoxCurves, arc, out arcMessage, out arcUserMessage);
                    if (arcMessage != null && arcMessage.Length != 0)
                    {
                        cathMessage.AddLine(arcMessage);
                        userMessage.AddLine(arcUserMessage);
                    }
                    if (issue)
                    {
                        JtTaskDialog.Show(YjBaseCommand.TaskDialog, "与房间内烟气道有碰撞");
                        state = false;
                    }
                }
            }
            return state;
        }
        /// <summary>
        /// For a bathroom, chooses which room to work in and classifies the elements in the band
        /// around it. It then finds cleanout points beside the toilet that pass every collision
        /// check. If none pass, it falls back to a point beside the washbasin. Each placement runs
        /// in its own transaction.
        /// </summary>
        public void CreateqingCleaninghole(Document Doc, ViewPlan viewPlan, Room tempRoom, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();

            //加载立式清扫口
            StringBuilder loadMessage;
            // Loading runs for every room that is processed. The symbol is then looked up by
            // category and name, and the later steps depend on that lookup finding it.
            JtFamily.Load(Doc, "立式清扫口", BPath.ProgramPath + "\\FamilyLib\\2018\\CreateACleanoutFamily\\立式清扫口.rfa", out loadMessage);
            FamilySymbol qingsaosouSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "立式清扫口");

            //激活族
            using (Transaction tran = new Transaction(Doc, "激活族"))
            {
                tran.Start();
                // A symbol has to be active before instances can be created from it. Activation
                // changes the document, so it needs its own transaction, even when nothing ends up
                // being placed.
                if (!qingsaosouSymbol.IsActive)
                    qingsaosouSymbol.Activate();
                tran.Commit();
            }
            //判断房间是否上卫生间
            if (tempRoom.IsBathroom())
            {
                //当前房间
                Room newRoom = null;
                //获取门，并判断是否与其他房间连接，若连接则与其他房间生成清扫口
                FamilyInstance door = tempRoom.GetDoors(Doc).FirstOrDefault();//获取门
                // The first door decides the room. If the room on its from side is a wash room,
                // that room is used, then the room on its to side, and otherwise the picked room
                // itself.
                if (door != null && door.FromRoom.IsWashRoom())//判断是否为厨卫间
                {
                    newRoom = door.FromRoom;
                }
                else if (door != null && door.ToRoom.IsWashRoom())
                {
                    newRoom = door.ToRoom;
                }
                else
                {
                    newRoom = tempRoom;
                }
                Level topLevel = viewPlan.GenLevel.GetTopLevel(Doc);
                //获取该房间附近的立管信息
                StringBuilder pipeMessage;
                StringBuilder pipeUserMessage;
                // Passes 3 below the level and the level-to-level height minus 0.1 above it, so
                // the band reaches almost up to the next level without touching it.
                List<Element> Pipes = GetRoomPipes(newRoom, Doc, viewPlan, 3, topLevel.Elevation - viewPlan.GenLevel.Elevation - 0.1, out pipeMessage, out pipeUserMessage);
                if (pipeMessage != null && pipeMessage.Length != 0)
                {
                    cathMessage.AddLine(pipeMessage);
                    userMessage.AddLine(pipeUserMessage);
                }

                //污水管
                List<Pipe> verFouPipes = new List<Pipe>();//立管
                List<Pipe> horFouPipes = new List<Pipe>();//横管

                //设施
                List<FamilyInstance> yanQiDaoFamilys = new List<FamilyInstance>();//烟气道
                List<FamilyInstance> yuPenFamilys = new List<FamilyInstance>();//浴盆
                FamilyInstance bianQiFamily = null;//便器族
                FamilyInstance washFamily = null;//洗面器族


                //求新房间的边界线
                List<Curve> roomCurves = newRoom.GetCurve().MergeCollection();//房间边界线

                //获取房间内的管道设施与立管
                if (Pipes != null && Pipes.Count != 0)
                {
                    // The checks run in order, and the first match wins. Pipes are split by the
                    // horizontal test. Family instances are matched by text in their family name.
                    // When more than one toilet or washbasin matches, only the last one found is
                    // kept.
                    foreach (Element pipe in Pipes)
                    {
                        //管道分两种，一种是立管，一种是横管，还有就是烟气道
                        if (pipe is Pipe)
                        {
                            Pipe verFouPip = pipe as Pipe;//立管污水管
                            //判断是否为立管
                            //验证管道高程
                            if (!verFouPip.IsHorizontal_Kz())
                            {
                                verFouPipes.Add(verFouPip);
                            }
                            else if (verFouPip.IsHorizontal_Kz())
                            {
                                horFouPipes.Add(verFouPip);
                            }
                        }
                        else if (pipe is FamilyInstance && (pipe as FamilyInstance).Symbol.FamilyName.Contains("烟气道"))//烟气道
                        {
                            yanQiDaoFamilys.Add(pipe as FamilyInstance);
                        }
                        else if (pipe is FamilyInstance && (pipe as FamilyInstance).Symbol.FamilyName.Contains("便器"))//便器
                        {
                            bianQiFamily = pipe as FamilyInstance;
                        }
                        else if (pipe is FamilyInstance && (pipe as FamilyInstance).Symbol.FamilyName.Contains("浴盆"))//浴盆
                        {
                            yuPenFamilys.Add(pipe as FamilyInstance);
                        }
                        else if (pipe is FamilyInstance && (pipe as FamilyInstance).Symbol.FamilyName.Contains("洗面器"))//洗面器
                        {
                            washFamily = pipe as FamilyInstance;
                        }
                    }
                }

                // A room that is not a wash room is processed only if at least one vertical pipe
                // was found near it.
                if (!newRoom.IsWashRoom() && (verFouPipes == null || verFouPipes.Count == 0))
                {
                    return;
                }

                List<XYZ> tempLocations = new List<XYZ>();//当前房间的清扫口点位
                List<XYZ> locations = new List<XYZ>();//房间的清扫口的点位

                // The toilet branch builds candidate points, keeps the ones that pass every check,
                // and adds them to locations.
                if (bianQiFamily != null)
                {
                    XYZ normal = bianQiFamily.FacingOrientation.GetNormal();//获取便器的朝向
                    // Connector 3 of the toilet family is used as the reference point for the
                    // candidates.
                    Connector bianQiConnector = bianQiFamily.GetInstanceConnector(3);
                    //获取便器方向向量朝向
                    List<XYZ> vertnormals = normal.GetVertical();

                    //获取检查井位置
                    foreach (var vert in vertnormals)
                    {
                        // One candidate is made 350 mm from the connector along each direction
                        // that GetVertical returns for the facing vector.
                        XYZ oint = bianQiConnector.Origin + vert * 350.MmToFoot();
                        tempLocations.Add(oint);
                    }
                    //筛选出靠近卫生间的边边界线
                    List<Curve> tempParts = new List<Curve>();
                    foreach (var t_part in roomCurves)
                    {
                        Line line = t_part.GetLine();
                        // Only boundaries whose direction passes the IsVertical test against the
                        // toilet's hand orientation are kept as the walls to measure against.
                        line.Extend(2000.MmToFoot(), 0);
                        //如果边界线与马桶是水平关系
                        if (line.Direction.GetNormal().IsVertical(bianQiFamily.HandOrientation.GetNormal()))
                        {
                            tempParts.Add(t_part);
                        }
                    }
                    #region 判断是否可生成
                    // Each candidate goes through five checks in turn. IsPipes carries the result,
                    // and each later check runs only while it is still true.
                    foreach (var location in tempLocations)
                    {
                        bool IsPipes = false;
                        //1.获取最近的墙
                        Curve leastPart = location.GetNearLine(tempParts.GetLinesByCurves());
                        Line leastLine = leastPart.GetLine();
                        //将点的高程归零
                        XYZ pro = location.UniteZ(0);
                        // Stands for the cleanout as a 70 mm radius circle at the candidate point,
                        // flattened to Z 0 for the plan tests below.
                        Arc tempArc = JtArc.CreateRound(pro, 70.MmToFoot());
                        // Check 1 rejects a candidate that lies less than 200 mm from the nearest
                        // kept wall. Otherwise the candidate stays in.
                        if (leastLine.UniteZ(location.Z).Distance(location).FootToMm() < 200)
                        {
                            IsPipes = false;
                        }
                        else
                        {
                            IsPipes = true;
                        }
                        //2.判断是否与立管碰撞
                        if (IsPipes && verFouPipes != null && verFouPipes.Count != 0)
                        {
                            //判断是否在污水管内
                            foreach (var fouPipe in verFouPipes)
                            {
                                // A vertical pipe is treated as a point in plan at its start end.
                                // The candidate fails when the gap is below 70 mm plus the pipe
                                // radius. For a 110 mm pipe that limit is 70 + 55 = 125 mm.
                                Line pipeLine = fouPipe.GetCurve().GetLine();
                                XYZ tempPip = pipeLine.GetEndPoint(0).UniteZ(0);
                                double pip = fouPipe.GetParameter("直径").AsDouble().FootToMm() / 2;
                                if (pro.DistanceTo(tempPip).FootToMm() < 70 + pip)
                                {
                                    JtTaskDialog.Show(YjBaseCommand.TaskDialog, "与立管有碰撞");
                                    IsPipes = false;
                                    break;
                                }
                                else
                                {
                                    IsPipes = true;
                                }
                            }
                        }//3.判断是否与烟气道碰撞
                        if (IsPipes && yanQiDaoFamilys.Count != 0 && yanQiDaoFamilys != null)
                        {
                            StringBuilder ductMessage;
                            StringBuilder ductUserMessage;
                            // The duct result replaces IsPipes outright. The bath check below only
                            // runs if the duct check returned true.
                            IsPipes = IntersectsInstance(viewPlan, yanQiDaoFamilys, pro, tempArc, out ductMessage, out ductUserMessage);
                            if (ductMessage != null && ductUserMessage.Length != 0)
                            {
                                cathMessage.AddLine(ductMessage);
                                userMessage.AddLine(ductUserMessage);
                            }
                        }
                        //4.判断是否与浴盆碰撞
                        if (IsPipes && yuPenFamilys != null && yuPenFamilys.Count != 0)
                        {
                            StringBuilder tubMessage;
                            StringBuilder tubUserMessage;
                            IsPipes = IntersectsInstance(viewPlan, yuPenFamilys, pro, tempArc, out tubMessage, out tubUserMessage);
                            if (tubMessage != null && tubUserMessage.Length != 0)
                            {
                                cathMessage.AddLine(tubMessage);
                                userMessage.AddLine(tubUserMessage);
                            }
                        }
                        //5.判断是否与管道相撞
                        if (IsPipes && horFouPipes != null && horFouPipes.Count != 0)
                        {
                            foreach (var fouPipe in horFouPipes)
                            {
                                //判断是否为污水管
                                if (fouPipe.GetParameter("系统类型").AsValueString().Contains("污水"))
                                {
                                    // Only horizontal pipes whose system type text contains the
                                    // sewage keyword are tested. Each is flattened, and
                                    // SegmentationUtil builds an outline around it using the value
                                    // 110.
                                    Line pipCurve = fouPipe.GetCurve().GetLine().UniteZ(0);
                                    //求该部分的边界线
                                    List<Curve> curves = JtElementId.MergeCollection(SegmentationUtil.GetNewCurves(new List<Curve>() { pipCurve }, 110));
                                    //判断相撞
                                    StringBuilder arcMessage;
                                    StringBuilder arcUserMessage;
                                    // A circle hit on any sewage pipe rejects the candidate and
                                    // stops the scan of the remaining horizontal pipes.
                                    bool isIntersect = IsArcIntersectsLine(curves, tempArc, out arcMessage, out arcUserMessage);
                                    if (arcMessage != null && arcMessage.Length != 0)
                                    {
                                        cathMessage.AddLine(arcMessage);
                                        userMessage.AddLine(arcUserMessage);
                                    }
                                    if (isIntersect)
                                    {
                                        JtTaskDialog.Show(YjBaseCommand.TaskDialog, "与横管碰撞");
                                        IsPipes = false;
                                        break;
                                    }                                   
                                    // The connector check keeps looping after a rejection, so
                                    // several dialogs can appear for one candidate.
                                    List<Connector> connectors = fouPipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                    foreach (var connector in connectors)
                                    {
                                        // Only connectors inside the room are considered. An open
                                        // end there is skipped. A connected end closer than
                                        // the cleanout radius plus the pipe radius invalidates the
                                        // candidate.
                                        if (newRoom.IsPointInRoomZ(connector.Origin))
                                        {
                                            if (!connector.IsConnected)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                // Unlike the plan tests, this distance uses the
                                                // candidate's full 3D position against the connector
                                                // origin.
                                                if (location.DistanceTo(connector.Origin).FootToMm() < 70 + fouPipe.GetParameter("直径").AsDouble().FootToMm() / 2)
                                                {
                                                    JtTaskDialog.Show(YjBaseCommand.TaskDialog, "与管道碰撞");
                                                    IsPipes = false;
                                                }
                                            }                                           
                                        }
                                    }
                                }
                            }
                        }
                        // The flattened point is stored, so placement happens at Z 0 on the view's
                        // level, with offset 0.
                        if (IsPipes)
                        {
                            locations.Add(pro);
                        }
                    }
                    #endregion
                }

                //如果存在可生成清扫口的点位
                if (locations != null && locations.Count != 0)
                {
                    using (Transaction trans = new Transaction(Doc, "创建清扫口"))
                    { 
                        trans.Start();
                        // With two or more survivors, only the first two are compared.
                        // vertlocation stays at the origin unless a sewage vertical pipe exists.
                        // Otherwise it takes the start point of the last such pipe.
                        if (locations.Count > 1)
                        {
                            XYZ vertlocation = new XYZ();
                            foreach (var fouPipe in verFouPipes)
                            {
                                if (fouPipe.GetParameter("系统类型").AsValueString().Contains("污水"))
                                {
                                    vertlocation = fouPipe.GetCurve().GetLine().GetEndPoint(0);
                                }
                            }
                            double loca1 = locations[0].DistanceTo(vertlocation);
                            double loca2 = locations[1].DistanceTo(vertlocation);
                            // The candidate farther from that point is placed. For example,
                            // distances of 1.2 and 0.8 pick locations[0].
                            if (loca1 > loca2)
                            {
                                WaterFamilyInstance.CreateInstance(Doc, locations[0], qingsaosouSymbol, viewPlan.GenLevel, 0);
                            }
                            else
                            {
                                WaterFamilyInstance.CreateInstance(Doc, locations[1], qingsaosouSymbol, viewPlan.GenLevel, 0);
                            }
                        }
                        else
                        {
                            WaterFamilyInstance.CreateInstance(Doc, locations[0], qingsaosouSymbol, viewPlan.GenLevel, 0);
                        }
                        
                        trans.Commit();
                    }
                }
                else if (washFamily != null)
                {
                    // The washbasin branch runs only when no toilet candidate survived. Its points
                    // get none of the collision checks.
                    List<XYZ> tempLocat = new List<XYZ>();
                    XYZ normal = washFamily.FacingOrientation.GetNormal();//获取洗面器的朝向
                    Connector bianQiConnector = washFamily.GetInstanceConnector(3);
                    //获取洗面器方向向量朝向
                    List<XYZ> vertnormals = normal.GetVertical();
                    // In a wash room, the point is set against a wall. In any other room, it is
                    // set beside the basin connector.
                    if (newRoom.IsWashRoom())
                    {
                        List<Curve> tempParts = new List<Curve>();
                        foreach (var t_part in roomCurves)
                        {
                            Line line = t_part.GetLine();
                            line.Extend(2000.MmToFoot(), 0);
                            //如果边界线与洗面器是水平关系
                            if (line.Direction.GetNormal().IsVertical(washFamily.HandOrientation.GetNormal()))
                            {
                                tempParts.Add(t_part);
                            }
                        }
                        XYZ bianQiConne = bianQiConnector.Origin.UniteZ(0);
                        if (tempParts.Count != 0)
                        {
                            // The connector is projected onto the first kept boundary. The
                            // cleanout then goes 200 mm in from that boundary, toward the
                            // connector.
                            XYZ cener = bianQiConne.GetProject(tempParts[0].GetLine().UniteZ(0));
                            Line temL = Line.CreateBound(cener, bianQiConne);
                            // For example, a connector 600 mm from the wall gives a point 200 mm
                            // from the wall on the line between them. If no boundary is kept,
                            // nothing is placed.
                            XYZ tempXYZ = cener + temL.Direction.GetNormal() * 200.MmToFoot();
                            using (Transaction tran = new Transaction(Doc, "创建清扫口"))
                            {
                                tran.Start();
                                WaterFamilyInstance.CreateInstance(Doc, tempXYZ, qingsaosouSymbol, viewPlan.GenLevel, 0);
                                tran.Commit();
                            }
                        }
                    }
                    else
                    {
                        // Candidates lie 200 mm from the basin connector along each direction from
                        // GetVertical, and only the first one is placed.
                        foreach (var vert in vertnormals)
                        { 
                            XYZ oint = (bianQiConnector.Origin + vert * 200.MmToFoot()).UniteZ(0);
                            tempLocat.Add(oint);
                        }
                        using (Transaction tran = new Transaction(Doc, "创建清扫口"))
                        {
                            tran.Start();
                            WaterFamilyInstance.CreateInstance(Doc, tempLocat[0], qingsaosouSymbol, viewPlan.GenLevel, 0);
                            tran.Commit();
                        }
                    }
                }
            }
        }
    }
}
