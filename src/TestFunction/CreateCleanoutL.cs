/*
 * Places vertical cleanout fittings in bathroom rooms that the user picks. DoWork collects the
 * rooms and hands them to CreateCleanoutMethod. For each bathroom, that method finds the vertical
 * sewage and vent pipes, loads and activates the cleanout family, and looks at the first door to
 * choose a rule. If a washroom is on either side of that door, Wash runs the basin rule in that
 * washroom; otherwise Toilet runs. Toilet tests points 350 mm from the toilet connector, counting
 * clashes with risers, branches, open pipe ends, flues and a bathtub in the shared num field, and
 * falls back to WashBasin's 200 mm basin offset. Rooms lacking a fixture or connector are gathered
 * in els and listed at the end in a modeless window.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.RevitCommon.ExpansionModule;

using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// Manual mode makes each step open its own named transaction (symbol activation, each
    /// placement), so a cleanout already committed stays in the model when a later room fails.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreateCleanoutL : YjBaseCommand
    {
        /// <summary>
        /// 交易流程
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        /*
         * 1. 取得选中的房间
         * 2. 传入参数运行主方法
         */
        #region // masterCode: 主方法
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // PickObjects lets the user pick several elements, limited by the room filter, and
            // each reference is resolved to a Room; cancelling the pick throws, so none of the
            // code below runs.
            List<Room> rooms = UIDoc.Selection.PickObjects(ObjectType.Element, JtFilter.GetSelectFilter(FilterType.Room), "请选择房间").Select(x => Doc.GetElement(x) as Room).ToList();
            // The timer spans the placement and the message dialogs shown before Stop.
            RevitCommon.FunctionalModule.FunctionCommon.StopWatchUtil.Start();
            // Uses the active view's level, so the plan view for that level provides the room
            // extents and element search.
            CreateCleanoutMethod(Doc, rooms, Doc.ActiveView.GenLevel, out StringBuilder sb, out StringBuilder userMsg);
            // Exception text and the user-facing summary go to separate dialogs, each shown only
            // when something was written to it.
            if (sb.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, sb.ToString());
            }
            if (userMsg.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMsg.ToString());
            }
            RevitCommon.FunctionalModule.FunctionCommon.StopWatchUtil.Stop();
            // Succeeded is returned even when rooms failed; failures surface only through the
            // dialogs and the element window.
            return Result.Succeeded;
        }

        /// <summary>
        /// Rooms are processed one at a time and non-bathroom rooms are skipped without a message.
        /// Failures inside the steps are caught and appended to catchMessage (exception text) and
        /// userMessage, so one bad room does not stop the others.
        /// </summary>
        public void CreateCleanoutMethod(Document Doc, List<Room> rooms, Level level, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // The plan view of the given level supplies the room bounding boxes and the level
            // elevation used by the fixture search in GetRoomElement.
            View view = level.GetViewPlan(Doc);

            foreach (var room in rooms)
            {
                if (room.IsBathroom())
                {
                    //弧,排水清扫口族,浴盆,烟气道,卫生间,卫生间Id,污水立管,通气立管
                    Arc circle = null;
                    FamilySymbol cleanoutSymbol = null;
                    FamilyInstance tub = null;
                    List<FamilyInstance> flueGas = new List<FamilyInstance>();
                    Room roomBathroom = null;
                    ElementId roomId = null;
                    Pipe wpipe = null;
                    Pipe tPipe = null;

                    // When several vertical pipes match, the last sewage or vent pipe found is
                    // kept.
                    List<Element> pipesElem = WaterPipe.GetRoomPipes(room, Doc, view, 5);
                    foreach (var pipeElem in pipesElem)
                    {
                        var pipe = pipeElem as Pipe;
                        // A non-horizontal pipe whose system type (系统类型) contains 污水 (sewage)
                        // becomes the sewage riser, and one containing 通气 (vent) becomes the vent
                        // riser; pipes matching neither are ignored.
                        if (!MepCurveCheck.IsHorizontal_Kz(pipe))
                        {
                            if (pipe.GetParameter("系统类型").AsValueString().Contains("污水"))
                            {
                                wpipe = pipeElem as Pipe;
                            }
                            else if (pipe.GetParameter("系统类型").AsValueString().Contains("通气"))
                            {
                                tPipe = pipeElem as Pipe;
                            }
                        }
                    }
                    // isBath and judge record whether the first door's from-room and to-room are
                    // washrooms; An turns true when either is, and that selects the Wash path.
                    bool isBath = false;
                    bool judge = false;
                    bool An = false;
                    try
                    {
                        List<FamilyInstance> doors;
                        // The family is loaded by name from the program folder, and any load
                        // problems come back in msg.
                        string p = BPath.ProgramPath + @"\FamilyLib\2018\CreateACleanoutFamily\立式清扫口.rfa";
                        JtFamily.Load(Doc, "立式清扫口", p, out StringBuilder msg);
                        StringBuilder errorMsg = new StringBuilder();
                        if (msg.Length > 0)
                        {
                            JtString.AddLine(errorMsg, msg);
                        }
                        // The symbol is looked up among pipe accessory symbols by family name. It
                        // must be active before instances can be placed, and activating it needs
                        // its own transaction.
                        cleanoutSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "立式清扫口");
                        using (Transaction tran1 = new Transaction(Doc, "激活族"))
                        {
                            tran1.Start();
                            if (cleanoutSymbol.IsActive == false) cleanoutSymbol.Activate();
                            tran1.Commit();
                        }
                        // Only the first door of the room is examined. If neither side is a
                        // washroom, roomId stays null and An stays false. An exception here, such
                        // as a room with no doors, is recorded and also leaves An false, so Toilet
                        // still runs.
                        doors = room.GetDoors(Doc);
                        An = false;
                        isBath = doors[0].FromRoom.IsWashRoom();
                        judge = doors[0].ToRoom.IsWashRoom();
                        if (isBath == true)
                        {
                            // The washroom's Id goes to Wash, which uses that room in place of the
                            // selected one when searching for the basin.
                            roomId = doors[0].FromRoom.Id;
                            An = true;
                        }
                        else if (judge == true)
                        {
                            roomId = doors[0].ToRoom.Id;
                            An = true;
                        }


                    }
                    catch (Exception ex)
                    {
                        JtString.AddLine(catchMessage, ex.ExceptionMessage());
                        userMessage.Append("创建清扫口失败");
                    }

                    if (An == true)
                    {
                        // Wash path: the cleanout follows the basin in the washroom found through
                        // the door.
                        Wash(room, roomId, roomBathroom, cleanoutSymbol, wpipe, view, out StringBuilder user1, out StringBuilder catch1);
                        if (user1.Length > 0)
                        {
                            JtString.AddLine(userMessage, user1);
                        }
                        if (catch1.Length > 0)
                        {
                            JtString.AddLine(catchMessage, catch1);
                        }
                    }
                    else
                    {
                        // Toilet receives null circle, tub and roomBathroom and fills its own
                        // copies. flueGas is a fresh empty list per room that Toilet appends to.
                        Toilet(view, room, roomBathroom, flueGas, tub, cleanoutSymbol, circle, wpipe, tPipe, pipesElem, out StringBuilder user1, out StringBuilder catch1);
                        if (user1.Length > 0)
                        {
                            JtString.AddLine(userMessage, user1);
                        }
                        if (catch1.Length > 0)
                        {
                            JtString.AddLine(catchMessage, catch1);
                        }
                    }
                }


            }
            // els collects entries from every room processed by this instance, and the window
            // listing them is opened once, after the loop.
            if (els != null && els.Count > 0)
            {
                ShowElements();
            }
        }

        /// <summary>Lists the rooms that lacked a fixture or connector in the modeless element window.</summary>
        private void ShowElements()
        {
            // The external event helper is registered before the window opens. Show (not
            // ShowDialog) keeps the window modeless, so the command returns while it stays open.
            RevitCommon.ExternalEventHelper.BimTempData tempData = null;
            RevitCommon.ExternalEventHelper.ExternalEventUtil exRaise = new RevitCommon.ExternalEventHelper.ExternalEventUtil();
            exRaise = new RevitCommon.ExternalEventHelper.ExternalEventUtil(UIDoc.Document, tempData);
            exRaise.RegisterEvent();
            FormUtil.form.ShowElement showElement = new FormUtil.form.ShowElement(UIDoc, els);
            RevitCommon.ParentWindowHandle.ParentWPFOwner.SetWinOwner(showElement);
            showElement.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            showElement.Left = 250;
            showElement.Top = 170;
            showElement.Show();
        }
        #endregion


        #region // subCode: 根据房间名称判断是否生成清扫口
        /// <summary>
        /// Resolves roomId to the washroom and passes it to WashBasin, so the basin is searched
        /// there instead of in the selected room. If the element is not a Room, the cast yields
        /// null and WashBasin keeps the selected room. WashBasin's messages are merged into this
        /// method's outputs.
        /// </summary>
        public void Wash(Room room, ElementId roomId, Room roomBathroom, FamilySymbol cleanoutSymbol, Pipe pipe, View view, out StringBuilder userMessage, out StringBuilder catchMessage)
        {
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();
            try
            {
                var per = Doc.GetElement(roomId);
                roomBathroom = per as Room;
            }
            catch (Exception ex)
            {
                JtString.AddLine(catchMessage, ex.ExceptionMessage());
                userMessage.Append("创建清扫口失败");
            }
            WashBasin(room, roomBathroom, cleanoutSymbol, pipe, view, out StringBuilder user1, out StringBuilder catch1);
            if (user1.Length > 0)
            {
                JtString.AddLine(userMessage, user1);
            }
            if (catch1.Length > 0)
            {
                JtString.AddLine(catchMessage, catch1);
            }
        }
        #endregion


        #region // subCode: 公共间 / 卫生间 创建清扫口，判断条件如下
        /// <summary>
        /// 1. 由大便器连接件向与其朝向平行的房间边线投影，距离不小于550mm的投影方向上，距连接件350mm处为候选清扫口位置
        /// 2. 判断污水立管、通气立管、支管、未连接的管端、烟气道、浴盆与清扫口圆的占位
        /// 3. 没有满足条件的位置时，按洗脸盆方式创建清扫口
        /// </summary>
        /// <param name="userMessage"></param>
        /// <param name="catchMessage"></param>
        public void Toilet(View view, Room room, Room roomBathroom, List<FamilyInstance> flueGas, FamilyInstance tub, FamilySymbol cleanoutSymbol, Autodesk.Revit.DB.Arc circle, Pipe wpipe, Pipe tPipe, List<Element> pipesElem, out StringBuilder userMessage, out StringBuilder catchMessage)
        {


            // xyzs holds wall projections of the toilet connector, xyzList holds cleanout points
            // that passed every clash test, and isCreat records whether any point passed.
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();

            List<XYZ> xyzList = new List<XYZ>();//临时存储
            bool isCreat = false;
            List<XYZ> xyzs = new List<XYZ>();

            XYZ closestPoint = null;//大便器连接件位置
            XYZ point_Close = null;//清扫口位置
            List<Pipe> HorizontalPipes = new List<Pipe>();//水平方向的支管
            try
            {

                //遍历管集合得到水平管的对象
                foreach (var pipeElem in pipesElem)
                {
                    var pipe = pipeElem as Pipe;
                    // Horizontal sewage pipes are kept as branches. They are tested as obstacles,
                    // and later checked for an unconnected start end.
                    if (MepCurveCheck.IsHorizontal_Kz(pipe))
                    {
                        if (pipe.GetParameter("系统类型").AsValueString().Contains("污水"))
                        {
                            HorizontalPipes.Add(pipe);
                        }
                    }
                }


                #region 得到烟气道族实例
                // Elements whose bounding boxes meet the room's plan box within a vertical band of
                // 5 internal units (feet) above and below the view's level.
                List<Element> roomElements = GetRoomElement(room, Doc, view, 5);
                foreach (Element f in roomElements)
                {
                    if (f is FamilyInstance)
                    {
                        FamilyInstance fitting = f as FamilyInstance;
                        // Family names (族) are matched by substring, so every instance whose name
                        // contains 烟气道 (flue) is collected.
                        if (fitting.GetParameter("族").AsValueString().Contains("烟气道"))
                        {
                            flueGas.Add(fitting);
                        }
                    }
                }
                #endregion

                #region 得到浴盆实例，通过族名称来得到
                foreach (Element f in roomElements)
                {
                    if (f is FamilyInstance)
                    {
                        FamilyInstance fitting = f as FamilyInstance;
                        if (fitting.GetParameter("族").AsValueString().Contains("浴盆"))
                        {
                            // When several instances match 浴盆 (bathtub), the last one in collector
                            // order is kept.
                            tub = fitting;
                        }
                    }
                }

                #endregion

                #region 得到大便器实例
                //通过族名称来得到
                FamilyInstance closeStool = null;
                foreach (Element f in roomElements)
                {
                    if (f is FamilyInstance)
                    {
                        FamilyInstance fitting = f as FamilyInstance;
                        if (fitting.GetParameter("族").AsValueString().Contains("便器"))
                        {
                            // The last instance whose family name contains 便器 is taken as the
                            // toilet.
                            closeStool = f as FamilyInstance;
                        }
                    }
                }
                // With no toilet, normal stays null, no edge qualifies and xyzs stays empty, so
                // the room ends up on the wash-basin rule and is also listed in els.
                if (closeStool == null)
                {
                    FormUtil.entity.Elemente elemente = new FormUtil.entity.Elemente();
                    elemente.Id = room.Id.IntegerValue;
                    elemente.Name = room.Name + @"  未找到用水设备.";
                    els.Add(elemente);
                }


                #region 从大便器实例得到连接件位置和朝向
                Connector connector = null;//连接件
                XYZ normal = null;
                if (closeStool != null)
                {
                    connector = WaterFamilyInstance.GetInstanceConnector(closeStool, 3);
                    if (connector == null)
                    {
                        FormUtil.entity.Elemente elemente = new FormUtil.entity.Elemente();
                        elemente.Id = room.Id.IntegerValue;
                        elemente.Name = room.Name + @"  未找到连接口";
                        els.Add(elemente);
                    }

                    closestPoint = connector.Origin;
                    // The facing is normalized so it can be compared as a direction with the room
                    // edges.
                    normal = closeStool.FacingOrientation.GetNormal();
                }
                #endregion

                #region 通过房间的线找到与大便器朝向平行的边
                List<Curve> curve_parallel = room.GetCurve().MergeCollection();

                List<Line> ListCurve = new List<Line>();
                foreach (var item in curve_parallel)
                {
                    Line curveLine = item as Line;
                    XYZ tempVector = curveLine.Direction.GetNormal();
                    if (normal != null)
                    {
                        // As in WashBasin, either direction of a room edge counts as parallel to
                        // the toilet facing, so edges listed in either order around the boundary match.
                        if (tempVector.IsVectorsEqual(normal, true, 0.01))
                        {
                            ListCurve.Add(curveLine);
                        }
                    }
                }
                #endregion
                #endregion


                #region 利用大便器连接件向平行的线进行投影，在满足距离内，记录投影点
                foreach (Line line in ListCurve)
                {
                    // The connector is projected onto each parallel edge. A projection counts only
                    // if it falls within the edge segment and lies at least 550 mm away in plan (Z
                    // dropped). Example: a connector 600 mm from an edge yields a candidate, while
                    // 500 mm does not.
                    XYZ tempProjectLine = closestPoint.GetProject(line);
                    if (tempProjectLine.IsInLine(line, false))
                    {
                        XYZ zeroTempProjectLine = tempProjectLine.UniteZ(0);
                        XYZ zeroTemppoint = closestPoint.UniteZ(0);
                        double distance = zeroTempProjectLine.DistanceTo(zeroTemppoint);
                        if (distance.FootToMm() >= 550)
                        {
                            // The stored projection keeps its own Z; later only the direction from
                            // the connector toward it is used.
                            xyzs.Add(tempProjectLine);
                        }

                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                JtString.AddLine(catchMessage, ex.ExceptionMessage());
                userMessage.Append("创建清扫口失败");
            }

            #region 通过过节点遍历符合尺寸的点位
            // Runs with no candidate too (no wall 550 mm away, or no toilet): then nothing is
            // accepted and the wash-basin rule below is used.
            if (xyzs != null)
            {

                // closestWMB is later set to a point evaluated on the sewage riser's line. It
                // stays null when there is no sewage riser, and the final choice then ignores
                // distance to a riser.
                XYZ closestWMB = null;
                #region 创建清扫口
                try
                {
                    foreach (var point_P2 in xyzs)
                    {

                        // The candidate lies 350 mm from the toilet connector toward the wall
                        // projection and is flattened to Z=0. Example: with the connector at (0,0)
                        // and the projection at (0,800 mm), the point is (0,350 mm).
                        Line closestFlueGas_Line = Line.CreateBound(closestPoint, point_P2);


                        point_Close = closestPoint + 350.0.MmToFoot() * closestFlueGas_Line.Direction.GetNormal();
                        point_Close = point_Close.UniteZ(0);

                        // A 70 mm radius circle (70/304.8 ft) models the cleanout footprint, and
                        // every obstacle test below checks against it.
                        circle = JtArc.CreateRound(point_Close, 70 / 304.8);

                        Curve tempCurve = circle;


                        #region 污水立管：立管范围与清扫口圆的交点判断
                        // Every test below adds to the shared num field on a clash. A point is
                        // accepted only if num is still zero after all of them.
                        if (wpipe != null)
                        {

                            Arc arcT = null;
                            List<Curve> afterProjectCurve_T = new List<Curve>();
                            if (wpipe != null && tPipe != null)
                            {
                                // The outer diameter (外径) text has its last two characters cut off
                                // and the rest parsed as an integer, then halved and converted
                                // from millimetres to feet. Example: "110mm" gives 110, a radius
                                // of 55 mm ≈ 0.1804 ft.
                                double innerRadius = 0;
                                XYZ t_point = null;
                                var outDiameter = wpipe.GetParameter("外径").AsValueString();
                                var completong_GetRadius = outDiameter.Substring(0, outDiameter.Length - 2);
                                innerRadius = int.Parse(completong_GetRadius);
                                innerRadius = innerRadius / 2.0 / 304.8;

                                Line wpipe_To_Line = wpipe.GetCurve() as Line;
                                closestWMB = wpipe_To_Line.GetEvaluate();

                                Line tpipe_To_Line = tPipe.GetCurve() as Line;
                                t_point = tpipe_To_Line.GetEvaluate();
                                // With both risers present, PipelineRange builds curves from the
                                // sewage radius and the two riser points in plan.
                                // IsArcIntersectsLine treats these curves as one outline and tests
                                // it against the circle.
                                afterProjectCurve_T = TestClass1.PipelineRange(innerRadius, closestWMB.UniteZ(0), t_point.UniteZ(0));



                                bool twall = IsArcIntersectsLine(afterProjectCurve_T, circle);
                                if (twall==true)
                                {
                                    num++;
                                }
                            }

                            else
                            {

                                double innerRadius = 0;
                                var outDiameter = wpipe.GetParameter("外径").AsValueString();
                                var completong_GetRadius = outDiameter.Substring(0, outDiameter.Length - 2);
                                innerRadius = int.Parse(completong_GetRadius);
                                innerRadius = innerRadius / 2.0 / 304.8;

                                Line wpipe_To_Line = wpipe.GetCurve() as Line;
                                closestWMB = wpipe_To_Line.GetEvaluate();

                                // With only the sewage riser, the first curve from PipelineRange
                                // is used as an arc. Any point that GetInsterPoint returns for it
                                // and the circle counts as a clash.
                                afterProjectCurve_T = TestClass1.PipelineRange(innerRadius, closestWMB.UniteZ(0), null);
                                arcT = afterProjectCurve_T[0] as Arc;


                                List<XYZ> transverseNodeArc = arcT.GetInsterPoint(circle, false);
                                if (transverseNodeArc.Count() > 0)
                                {
                                    num++;
                                }
                            }

                        }
                        #endregion

                        #region 支管：支管与圆弧的焦点判断

                        // Each branch is flattened to Z=0 and passed to
                        // SegmentationUtil.GetNewCurves with 110. The merged result is converted
                        // back to curves and tested as an outline against the circle, adding one
                        // clash per branch that touches it.
                        if (HorizontalPipes != null && HorizontalPipes.Count > 0)
                        {
                            foreach (var pipe in HorizontalPipes)
                            {
                                Curve curve = pipe.GetCurve();
                                Line pipeLine = curve.GetLine();

                                Line newLine = pipeLine.UniteZ(0);
                                List<Curve> afterProjectCurve_P5 = new List<Curve>();
                                afterProjectCurve_P5.Add(newLine);
                                List<Line> Lines = WaterLine.GetLinesByCurves(RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd.SegmentationUtil.GetNewCurves(afterProjectCurve_P5, 110).MergeCollection());

                                List<Curve> newCurves = WaterLine.GetCurvesByLines(Lines);

                                bool ptjudge = IsArcIntersectsLine(newCurves, circle);
                                if (ptjudge==true)
                                {
                                    num++;
                                }
                            }

                        }

                        #endregion

                        #region 通水立管：比较虚拟圆弧，判断虚拟立管与圆的交点


                        // Second pass over the same branches: a branch whose end 0 matches an
                        // unconnected connector within 0.001 ft is an open pipe end. A 55 mm
                        // virtual riser circle is drawn there, and any crossing with the cleanout
                        // circle is a clash. End 1 is not checked.
                        if (HorizontalPipes != null && HorizontalPipes.Count > 0)
                        {
                            foreach (var pipe in HorizontalPipes)
                            {

                                Curve curve = null;
                                Connector connector1 = null;


                                Line pipeLine = pipe.GetCurve().GetLine();
                                XYZ pointPoint = pipeLine.GetEndPoint(0);

                                List<Connector> connectors = new List<Connector>(pipe.ConnectorManager.Connectors.Cast<Connector>());

                                foreach (Connector c in connectors)
                                {
                                    if (pointPoint.IsEqual(c.Origin, 0.001))
                                    {
                                        connector1 = c;
                                        break;
                                    }
                                }
                                if (connector1 != null)
                                {
                                    if (connector1.IsConnected == false)
                                    {
                                        //虚拟圆弧和清扫口公共交点
                                        var UPpips = pointPoint.UniteZ(0);
                                        Arc riserCircle = JtArc.CreateRound(UPpips, 55 / 304.8);
                                        curve = riserCircle;
                                        //比较虚拟圆弧和清扫口圆弧的交点
                                        List<XYZ> commons = curve.GetInsterPoint(tempCurve, false);
                                        if (commons != null && commons.Count > 0)
                                        {
                                            num++;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region 烟气道：判断烟气道是否与清扫口重叠
                        // JudgeFlueGas and JudgeTub add to num in the same way as the tests above.
                        if (flueGas != null && flueGas.Count > 0)
                        {
                            JudgeFlueGas(flueGas, circle);
                        }
                        #endregion
                        #region 浴盆

                        if (tub != null)
                        {
                            JudgeTub(tub, circle);
                        }
                        #endregion
                        // num is reset only after a rejected point, so the next candidate starts
                        // from zero; an accepted point leaves num at zero already.
                        if (num == 0)
                        {
                            isCreat = true;
                            xyzList.Add(point_Close);
                        }
                        else
                        {
                            num = 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    JtString.AddLine(catchMessage, e.ExceptionMessage());
                    userMessage.Append("创建清扫口失败");
                }
                #endregion

                FamilyInstance new_WashBasin = null;
                // isCreat only means that some point passed. The loop below can still take none if
                // every accepted point is no farther from the riser than the connector, and
                // WashBasin then runs.
                if (isCreat == true)
                {
                    try
                    {
                        if (xyzList != null && xyzList.Count > 0)
                        {
                            XYZ resultPt1 = null;
                            foreach (var pt in xyzList)
                            {

                                // Takes the first accepted point that is farther from the
                                // riser than the toilet connector is, so the cleanout is not
                                // placed between the toilet and the riser. closestWMB is set
                                // only when a sewage riser exists; without one no point lies
                                // between, so the first accepted point is taken.
                                if (closestWMB == null || pt.UniteZ(0).DistanceTo(closestWMB.UniteZ(0)) > closestPoint.UniteZ(0).DistanceTo(closestWMB.UniteZ(0)))
                                {
                                    resultPt1 = pt;
                                    using (Transaction trans1 = new Transaction(Doc, "创建清扫口"))
                                    {
                                        trans1.Start();
                                        // The instance is placed at the chosen point on the room's
                                        // level. Its offset (偏移) is then set to 0, so it sits at
                                        // the level elevation.
                                        new_WashBasin = WaterFamilyInstance.CreateInstance(Doc, resultPt1, cleanoutSymbol, room.Level, 0);
                                        new_WashBasin.GetParameter("偏移").Set(0);
                                        trans1.Commit();
                                    }

                                    break;
                                }
                            }
                            // Reached with new_WashBasin null when no accepted point lies farther
                            // from the riser than the toilet connector.
                            if (new_WashBasin == null || new_WashBasin.Id == null)
                            {
                                WashBasin(room, roomBathroom, cleanoutSymbol, wpipe, view, out StringBuilder user1, out StringBuilder catch1);
                                if (user1.Length > 0)
                                {
                                    JtString.AddLine(userMessage, user1);
                                }
                                if (catch1.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, catch1);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        JtString.AddLine(catchMessage, ex.ExceptionMessage());
                        userMessage.Append("创建清扫口失败");
                    }

                }

                #region 不满足任何条件，按洗脸盆创建清扫口
                else
                {
                    // No candidate passed every test. This includes rooms with no toilet, no
                    // connector or no wall at least 550 mm away.
                    WashBasin(room, roomBathroom, cleanoutSymbol, wpipe, view, out StringBuilder user1, out StringBuilder catch1);
                    if (user1.Length > 0)
                    {
                        JtString.AddLine(userMessage, user1);
                    }
                    if (catch1.Length > 0)
                    {
                        JtString.AddLine(catchMessage, catch1);
                    }

                }
                #endregion
            }
            #endregion

        }
        #endregion
        /// <summary>
        /// Clash counter shared by Toilet, JudgeFlueGas and JudgeTub for the candidate point being
        /// tested. Being a field, it carries over between calls, so it depends on the reset after
        /// each rejection.
        /// </summary>
        private int num = 0;

        /// <summary>
        /// Rooms reported as lacking a fixture (未找到用水设备) or its connector (未找到连接口). The list lives
        /// as long as the command instance and is shown by ShowElements.
        /// </summary>
        private List<FormUtil.entity.Elemente> els = new List<FormUtil.entity.Elemente>();

        #region // subCode: 判断烟气道
        /// <summary>
        /// The bounding-box edges of all flue instances are flattened to Z=0, ordered by
        /// LineGroupSorting with a 0.001 tolerance, and tested as one group against the circle. Any
        /// number of touching flues adds exactly 1 to num.
        /// </summary>
        public void JudgeFlueGas(List<FamilyInstance> flueGas, Arc circle)
        {
            List<Line> lines = new List<Line>();
            foreach (FamilyInstance fi in flueGas)
            {
                FamilyInstance i = fi;
                lines.AddRange(i.GetBoxLines(Doc));

            }
            List<Curve> curves1 = new List<Curve>();
            foreach (Line line in lines)
            {
                Curve i = line;
                curves1.Add(i.UniteCurveZ(0));
            }

            curves1.LineGroupSorting(null, 0.001);
            //判断清扫口圆弧是否与烟气道轮廓有交点
            bool judgc = IsArcIntersectsLine(curves1, circle);
            if (judgc == true)
            {
                num++;
            }
        }
        #endregion
        /// <summary>
        /// 洗脸盆：由连接件向与其朝向平行的房间边线投影，
        /// 在连接件沿投影线方向前后各200mm的两点中，取离污水立管较远的一点创建清扫口
        /// </summary>
        /// <param name="userMessage"></param>
        /// <param name="catchMessage"></param>
        #region // subCode: 公共卫生间
        public void WashBasin(Room room, Room roomBathroom, FamilySymbol cleanoutSymbol, Pipe pipe, View view, out StringBuilder userMessage, out StringBuilder catchMessage)
        {
            // A washroom resolved through the door replaces the room, so fixtures, boundary edges
            // and the placement level all come from it.
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();
            try
            {
                if (roomBathroom != null)
                {
                    room = roomBathroom;
                }
                List<Element> roomElements = GetRoomElement(room, Doc, view, 5);
                #region 得到洗脸盆实例．
                FamilyInstance wash = null;
                foreach (Element f in roomElements)
                {
                    if (f is FamilyInstance)
                    {
                        FamilyInstance fitting = f as FamilyInstance;
                        // The last instance whose family name contains 面器 or 脸盆 (basin) is used.
                        if (fitting.GetParameter("族").AsValueString().Contains("面器") || fitting.GetParameter("族").AsValueString().Contains("脸盆"))
                        {
                            wash = f as FamilyInstance;
                        }
                    }
                }
                #endregion
                Connector connector = null;
                XYZ normal = null;
                XYZ point = null;
                // With no basin or no connector, normal stays null, no edge qualifies and nothing
                // is placed; the room then shows up only in els.
                if (wash == null)
                {
                    FormUtil.entity.Elemente elemente = new FormUtil.entity.Elemente();
                    elemente.Id = room.Id.IntegerValue;
                    elemente.Name = room.Name + @"  未找到用水设备.";
                    els.Add(elemente);
                }
                else
                {
                    connector = WaterFamilyInstance.GetInstanceConnector(wash, 3);
                    if (connector == null)
                    {
                        FormUtil.entity.Elemente elemente = new FormUtil.entity.Elemente();
                        elemente.Id = room.Id.IntegerValue;
                        elemente.Name = room.Name + @"  未找到连接口";
                        els.Add(elemente);
                    }
                    else
                    {
                        point = connector.Origin;
                        normal = wash.FacingOrientation.GetNormal();
                    }
                }
                List<Curve> curve_parallel = room.GetCurve().MergeCollection();
                List<Line> ListCurve = new List<Line>();
                foreach (var item in curve_parallel)
                {
                    Line curveLine = item as Line;

                    XYZ tempVector = curveLine.Direction.GetNormal();
                    if (normal != null)
                    {
                        // As in Toilet, either direction of a room edge counts as parallel to the
                        // basin facing, so edges listed in either order around the boundary match.
                        if (tempVector.IsVectorsEqual(normal, false, 0.01) || tempVector.Negate().IsVectorsEqual(normal, false, 0.01))
                        {
                            ListCurve.Add(curveLine);
                        }
                    }
                }

                //通过遍历来判断
                Line closestWMB_Line = null;
                XYZ prjLinePt = null;
                XYZ zeroPt = null;
                // The first parallel edge whose projection of the connector falls within the
                // segment is used. That projection and the connector, both at Z=0, define the line
                // whose direction sets the two offsets.
                foreach (Line line in ListCurve)
                {
                    Line zeroLine = line.UniteZ(0);
                    XYZ tempProjectLine = point.GetProject(zeroLine);
                    tempProjectLine = tempProjectLine.UniteZ(0);

                    if (tempProjectLine.IsInLine(zeroLine, false))
                    {
                        prjLinePt = tempProjectLine;
                        prjLinePt = prjLinePt.UniteZ(0);
                        zeroPt = point.UniteZ(0);
                        closestWMB_Line = Line.CreateBound(prjLinePt, zeroPt);
                        break;
                    }

                }
                if (closestWMB_Line != null)
                {
                    //连接件沿投影线方向前后各200mm的点，取离污水立管较远的一点
                    XYZ sidePoint1 = zeroPt + 200 / 304.8 * closestWMB_Line.Direction.GetNormal();
                    XYZ sidePoint2 = zeroPt - 200 / 304.8 * closestWMB_Line.Direction.GetNormal();
                    Line pipeLine = pipe.GetCurve().GetLine();
                    XYZ pipeMiddle = pipeLine.GetEvaluate();
                    XYZ resultPoint = null;
                    double distance1 = pipeMiddle.DistanceTo(sidePoint1);
                    double distance2 = pipeMiddle.DistanceTo(sidePoint2);
                    if (distance1 > distance2)
                    {
                        resultPoint = sidePoint1;
                    }
                    else
                    {
                        resultPoint = sidePoint2;
                    }
                    FamilyInstance new_WashBasin = null;
                    using (Transaction trans1 = new Transaction(Doc, "创建清扫口"))
                    {
                        trans1.Start();
                        // Placed with -1 as the last argument, unlike Toilet's 0, and the offset
                        // parameter is not reset afterwards.
                        new_WashBasin = WaterFamilyInstance.CreateInstance(Doc, resultPoint, cleanoutSymbol, room.Level, -1);
                        trans1.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(catchMessage, ex.ExceptionMessage());
                userMessage.Append("创建清扫口失败");
            }
        }
        #endregion

        #region // subCode: 浴盆
        /// <summary>
        /// Same test as JudgeFlueGas, applied to the single bathtub's bounding-box outline
        /// flattened to Z=0. A clash adds 1 to num.
        /// </summary>
        public void JudgeTub(FamilyInstance tub, Arc circle)
        {
            List<Line> Lines = new List<Line>();
            Lines = tub.GetBoxLines(Doc);
            List<Curve> curves = new List<Curve>();
            foreach (Line line in Lines)
            {
                Curve i = line;
                curves.Add(i.UniteCurveZ(0));
            }
            curves.LineGroupSorting(null, 0.001);
            //判断浴盆是否与清扫口圆弧有交点
            bool judgc = IsArcIntersectsLine(curves, circle);
            if (judgc == true)
            {
                num++;
            }
        }
        #endregion

        #region //获得房间范围内标高上下一定高度范围内的元素
        /// <summary>
        /// Collects every element in the document whose bounding box meets a box built from the
        /// room's plan extents, as seen in view. That box runs vertically from the level elevation
        /// minus distance to plus distance, in internal feet. The room's own height is not used.
        /// Example: a level at 3.0 ft with distance 5 searches Z from -2.0 to 8.0 ft.
        /// </summary>
        public List<Element> GetRoomElement(Element room, Document Doc, View view, double distance)
        {
            //利用立方体相交过滤器得到立方体底边和支管层的物体
            BoundingBoxXYZ box = room.get_BoundingBox(view);
            Level level = view.GenLevel;
            // The level's elevation (立面) is read as a raw double, so it is in internal feet like
            // distance.
            double h = level.GetParameter("立面").AsDouble();
            XYZ p1 = new XYZ(box.Min.X, box.Min.Y, h - distance);
            XYZ p2 = new XYZ(box.Max.X, box.Max.Y, h + distance);
            Outline outline = new Outline(p1, p2);
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);

            FilteredElementCollector collector = new FilteredElementCollector(Doc);
            List<Element> elements = collector.WherePasses(filter).ToList();
            return elements;
        }

        /// <summary>
        /// Returns true when the circle's centre lies inside the outline formed by bounds, or when
        /// any segment comes closer than the radius. Closeness is measured at the perpendicular
        /// foot when it falls on the segment, otherwise at the nearer endpoint. Only centre and
        /// radius are read, so the arc acts as a full circle. Example: with radius 70 mm, a foot at
        /// 60 mm is a clash and one at 80 mm is not; exactly 70 mm is not.
        /// </summary>
        public bool IsArcIntersectsLine(List<Curve> bounds, Arc arc)
        {
            double r = arc.Radius;
            XYZ center = arc.Center;
            bool boo = false;
            // A circle wholly inside an obstacle outline crosses no segment, so the inside test
            // has to come first to catch it.
            if (center.IsInPolygon<Curve>(bounds, false))
            {
                boo = true;
            }
            else
            {
                foreach (var i in bounds)
                {
                    Line line = i.GetLine();
                    XYZ vertPt = center.GetProject(line);
                    if (vertPt.IsInLine(line, false))
                    {
                        if (vertPt.DistanceTo(center) < r)
                        {
                            boo = true;
                            break;
                        }

                    }
                    else
                    {
                        // When the foot falls outside the segment, the nearer endpoint is the
                        // closest point of the segment, so only that endpoint is compared with the
                        // radius.
                        XYZ ptA = line.GetEndPoint(0);
                        XYZ ptB = line.GetEndPoint(1);
                        if (ptA.DistanceTo(center) < ptB.DistanceTo(center))
                        {
                            if (ptA.DistanceTo(center) < r)
                            {
                                boo = true;
                                break;
                            }
                        }
                        else
                        {
                            if (ptB.DistanceTo(center) < r)
                            {
                                boo = true;
                                break;
                            }
                        }
                    }

                }
            }
            return boo;
        }
        #endregion
    }
}
