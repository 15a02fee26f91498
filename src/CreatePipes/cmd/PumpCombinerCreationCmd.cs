/*
 * Places fire department pump connectors (水泵接合器) with their check and gate valves, plus a safety
 * valve for sprinklers, and pipes them to a nearby horizontal fire main in Revit.
 * MainMethodOfPumpCombiner loads and activates the families, takes a picked point, picks the
 * nearest qualifying main or mains and hands off to FireControl (hydrant) or sprayControl
 * (sprinkler). Those routes build the branch geometry through ConnectAllOperation when both ends
 * of the main are connected, or through TurningOperation when one end is open.
 * ConnectorCreationAndConnection then places the connector and valves on the branch's last pipe.
 * The three fields zValue, trueDownDistance and distance are shared by every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using LogHelper = ObnoRex.RevitCommon.LogHelper;
using pack = ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// Manual transaction mode lets the command open its own Transactions. Each stage commits on
    /// its own: family activation, the first connector and the second connector. If a later stage
    /// throws, its uncommitted transaction rolls back when disposed, but geometry from stages
    /// already committed stays in the model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PumpCombinerCreationCmd : YjBaseCommand
    {
        /// <summary>
        /// Target Z, in the feet-based units the MmToFoot conversions produce. The picked point is
        /// flattened to it, TurningOperation drops its risers down to it, and ConnectAllOperation
        /// ends its branch at the picked point's Z, so connectors sit at this elevation.
        /// </summary>
        public double zValue = 0;

        /// <summary>
        /// A 300 mm offset, measured inward along the main from its open end, at which
        /// TurningOperation starts the vertical drop.
        /// </summary>
        public double trueDownDistance = JtUnitConversion.MmToFoot(300);

        /// <summary>
        /// 操作距离
        /// </summary>
        public double distance = JtUnitConversion.MmToFoot(260);
        /// <summary>
        /// Always runs the hydrant route (systemNo 0). Any exception is caught and shown in a
        /// dialog, and Result.Succeeded is still returned, so Revit never receives a failed or
        /// cancelled result from this command.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                MainMethodOfPumpCombiner(0);
            }
            catch (Exception e) { JtException.ShowExceptionMessage(e); }
            return Result.Succeeded;
        }

        /// <summary>
        /// 水泵接合器主程序
        /// </summary>
        /// <param name="systemNo">0：消火栓，1：喷淋</param>
        public void MainMethodOfPumpCombiner(int systemNo = 0)
        {
            // Only the technical message text collected in msg is written to this log, once, at
            // the end of the method.
            LogHelper.DebugLog log = new LogHelper.DebugLog("水泵接合器的创建与连接", LogHelper.SoftWareType.Revit);
            // msg gathers technical diagnostics, which are both shown and logged. needMessage
            // gathers user-facing text, which is shown in a second dialog but not logged.
            StringBuilder msg = new StringBuilder();
            StringBuilder needMessage = new StringBuilder();
            //加载族
            JtFamily.Load(Doc, "水泵接合器",
                BPath.ProgramPath + @"\FamilyLib\2018\PumpCombinerCreationFamily\水泵接合器.rfa",
                out StringBuilder message1);//按照文件路径从项目中加载族
            // Each JtFamily.Load reports through its own out builder. Only non-empty reports are
            // merged, so an empty msg at the end means every step stayed quiet.
            if (message1.Length > 0)
            {
                JtString.AddLine(msg, message1);
            }
            JtFamily.Load(Doc, "止回阀",
                BPath.ProgramPath + @"\FamilyLib\2018\CreatePumpFamily\止回阀.rfa",
                out StringBuilder message2);//按照文件路径从项目中加载族
            if (message2.Length > 0)
            {
                JtString.AddLine(msg, message2);
            }
            JtFamily.Load(Doc, "闸阀",
                BPath.ProgramPath + @"\FamilyLib\2018\PumpCombinerCreationFamily\闸阀.rfa",
                out StringBuilder message3);//按照文件路径从项目中加载族
            if (message3.Length > 0)
            {
                JtString.AddLine(msg, message3);
            }
            JtFamily.Load(Doc, "安全阀",
                BPath.ProgramPath + @"\FamilyLib\2018\PumpCombinerCreationFamily\安全阀.rfa",
                out StringBuilder message4);//按照文件路径从项目中加载族
            if (message4.Length > 0)
            {
                JtString.AddLine(msg, message4);
            }
            // The symbol is looked up by category and family name. A FamilySymbol must be active
            // before instances of it are placed, and Activate changes the document, so it runs
            // inside a short transaction. The safety valve symbol is activated later, and only on
            // the sprinkler route.
            FamilySymbol waterPumpSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_MechanicalEquipment, "水泵接合器");
            //激活族
            using (Transaction trans4 = new Transaction(Doc, "激活族"))
            {
                trans4.Start();
                if (!waterPumpSymbol.IsActive)
                    waterPumpSymbol.Activate();
                trans4.Commit();
            }
            // Check and gate valves are pipe accessories, while the connector is mechanical
            // equipment, so each lookup filters by a different BuiltInCategory.
            FamilySymbol checkValveSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "止回阀");
            //激活族
            using (Transaction trans5 = new Transaction(Doc, "激活族"))
            {
                trans5.Start();
                if (!checkValveSymbol.IsActive)
                    checkValveSymbol.Activate();
                trans5.Commit();
            }
            FamilySymbol gateValveSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "闸阀");
            //激活族
            using (Transaction trans6 = new Transaction(Doc, "激活族"))
            {
                trans6.Start();
                if (!gateValveSymbol.IsActive)
                    gateValveSymbol.Activate();
                trans6.Commit();
            }
            //选择位置
            XYZ xyz1 = UIDoc.Selection.PickPoint();
            //统一Z值
            xyz1 = JtXYZ.UniteZ(xyz1, zValue);
            // Receives zero, one or two horizontal mains. FireControl treats the first entry as
            // its main reference and a second entry, when present, as the source for a second
            // connector. sprayControl accepts exactly one entry.
            List<Pipe> pipes = new List<Pipe>();
            //找到xyz1所在的房间
            Level pipeLevel = null;
            // Collects only levels whose names contain roof (屋顶/屋面) or machine room (机房). Their
            // lowest elevation later selects the hydrant system layout.
            List<Level> levels = new List<Level>();
            List<Element> allLevels = JtLevel.GetLevels(Doc);
            // One pass serves two purposes. Roof and machine-room levels go into levels, and any
            // other level with an elevation just above zero becomes pipeLevel.
            foreach (Element e in allLevels)
            {
                Level level = e as Level;
                //把屋顶和屋面剔除
                if (level.Name.Contains("屋顶") || level.Name.Contains("屋面") || level.Name.Contains("机房"))
                {
                    levels.Add(level);
                    continue;
                }
                // A level qualifies when its elevation lies strictly between -1 mm and 200 mm. If
                // several qualify, the last one in GetLevels order wins. If none qualifies,
                // pipeLevel stays null and is passed on as the level new pipes and fittings are
                // created on.
                if (level.Elevation > -JtUnitConversion.MmToFoot(1) && level.Elevation < JtUnitConversion.MmToFoot(200))
                {
                    pipeLevel = level;
                }
            }
            // After sorting, First gives the lowest roof or machine-room level. If no level name
            // matched, First throws, and DoWork's catch shows the exception before anything is
            // built.
            levels = levels.OrderBy(x => x.Elevation).ToList();
            //最下层的Level
            Level firstLevel = levels.First();

            //获取点击点附近的横管
            if (systemNo == 0)
            {
                // If that lowest level is below 54000 mm, one hydrant main of type XHS消火栓 is
                // sought. Otherwise two mains are sought, one GXHS消火栓 and one DXHS消火栓, and each
                // gets its own connector.
                if (firstLevel.Elevation < JtUnitConversion.MmToFoot(54000))
                {
                    // The system type test is a substring match, so any system type name
                    // containing this text qualifies. Pipes must also be longer than 100 mm and
                    // horizontal. Horizontal means the end Z values, in feet, are equal after
                    // rounding to two decimals: 10.004 and 10.001 both round to 10.00 and pass,
                    // while 10.004 and 10.006 do not.
                    List<Pipe> xhs1 = new FilteredElementCollector(Doc).OfClass(typeof(Pipe)).Cast<Pipe>().
                        Where(x => JtElement.GetParameter(x, "系统类型").AsValueString().Contains("XHS消火栓")
                        && JtElement.GetCurve(x).Length > JtUnitConversion.MmToFoot(100) && Math.Round(JtElement.GetCurve(x).GetEndPoint(0).Z, 2) == Math.Round(JtElement.GetCurve(x).GetEndPoint(1).Z, 2)).ToList();
                    // If no candidate exists, GetNearPipe returns null and pipes stays empty. In
                    // that case no message is added and the later count check skips building
                    // entirely.
                    Pipe nearPipe = GetNearPipe(xyz1, xhs1);
                    if (nearPipe != null && nearPipe.Id != null)
                    {
                        pipes.Add(nearPipe);
                    }
                }
                else
                {
                    List<Pipe> GXhs1 = new FilteredElementCollector(Doc).OfClass(typeof(Pipe)).Cast<Pipe>().
                        Where(x => JtElement.GetParameter(x, "系统类型").AsValueString().Contains("GXHS消火栓")
                        && JtElement.GetCurve(x).Length > JtUnitConversion.MmToFoot(100) && Math.Round(JtElement.GetCurve(x).GetEndPoint(0).Z, 2) == Math.Round(JtElement.GetCurve(x).GetEndPoint(1).Z, 2)).ToList();
                    List<Pipe> DXhs1 = new FilteredElementCollector(Doc).OfClass(typeof(Pipe)).Cast<Pipe>().
                       Where(x => JtElement.GetParameter(x, "系统类型").AsValueString().Contains("DXHS消火栓")
                       && JtElement.GetCurve(x).Length > JtUnitConversion.MmToFoot(100) && Math.Round(JtElement.GetCurve(x).GetEndPoint(0).Z, 2) == Math.Round(JtElement.GetCurve(x).GetEndPoint(1).Z, 2)).ToList();
                    // Both nearest mains must be found, or neither is used. The GXHS pipe is added
                    // first and the DXHS pipe second, and FireControl relies on that order: the
                    // first drives step one and the second drives step two.
                    Pipe nearPipe1 = GetNearPipe(xyz1, GXhs1);
                    if (nearPipe1 != null && nearPipe1.Id != null)
                    {
                        Pipe nearPipe2 = GetNearPipe(xyz1, DXhs1);
                        if (nearPipe2 != null && nearPipe2.Id != null)
                        {
                            pipes.Add(nearPipe1);
                            pipes.Add(nearPipe2);
                        }
                        else
                        {
                            JtString.AddLine(msg, "根据点位找最近的消火栓时有问题" + xyz1);
                            JtString.AddLine(needMessage, "根据选择位置没有找到与它最近的消防管道，请检查" + xyz1);
                        }
                    }
                    else
                    {
                        JtString.AddLine(msg, "根据点位找最近的消火栓时有问题" + xyz1);
                        JtString.AddLine(needMessage, "根据选择位置没有找到与它最近的消防管道，请检查" + xyz1);
                    }
                }

            }
            else if (systemNo == 1)
            {
                // The sprinkler filter only requires PL喷淋 in the system type and a horizontal
                // pipe. Unlike the hydrant filters there is no 100 mm minimum length.
                List<Pipe> pl = new FilteredElementCollector(Doc).OfClass(typeof(Pipe)).Cast<Pipe>().
                        Where(x => JtElement.GetParameter(x, "系统类型").AsValueString().Contains("PL喷淋")
                        && Math.Round(JtElement.GetCurve(x).GetEndPoint(0).Z, 2) == Math.Round(JtElement.GetCurve(x).GetEndPoint(1).Z, 2)).ToList();
                Pipe nearPipe = GetNearPipe(xyz1, pl);
                if (nearPipe != null && nearPipe.Id != null)
                {
                    pipes.Add(nearPipe);
                }
                else
                {
                    JtString.AddLine(msg, "根据点位找最近的消火栓时有问题" + xyz1);
                    JtString.AddLine(needMessage, "根据选择位置没有找到与它最近的消防管道，请检查" + xyz1);
                }
            }
            else
            {
                // Any systemNo other than 0 or 1 only records this message. Because pipes is
                // empty, nothing is built.
                JtString.AddLine(msg, "仅适用于消防和喷淋，请检查");
            }
            //消火栓管道放到一块
            var pipeids = new StringBuilder();
            foreach (Pipe pipe in pipes)
            {
                pipeids.Append($"{pipe.Id}" + ";");
            }
            // Building starts only when at least one main was chosen. A missing main has already
            // produced messages above.
            if (pipes != null && pipes.Count > 0)
            {
                ViewPlan plan = null;
                // Looks up a plan view on pipeLevel, using a different view name for sprinkler and
                // for water-supply modelling.
                if (systemNo == 1)
                {
                    //找到对应的视图以便于创建视图模型线对象使用
                    plan = JtElement.GetViewPlan(pipeLevel, Doc, null, "消防建模");
                }
                else
                {
                    plan = JtElement.GetViewPlan(pipeLevel, Doc, null, "给排水建模");
                }

                //判断点击位置横管的个数，根据个数判断哪种方式
                //单横管连接采取的就是单管连接
                //双横管连接采取的就是双侧连接
                //不会跨系统连接，因为无法判潜在冲突
                if (systemNo == 0)
                {
                    // Messages from FireControl are merged into the command's two builders, so
                    // they show up in the final dialogs.
                    FireControl(xyz1, pipes, pipeLevel, waterPumpSymbol,
                        checkValveSymbol, gateValveSymbol, out StringBuilder msg1, out StringBuilder needMessage1, systemNo);
                    if (msg1.Length > 0) { JtString.AddLine(msg, msg1); }
                    if (needMessage1.Length > 0) { JtString.AddLine(needMessage, needMessage1); }
                }
                else
                {
                    // The sprinkler route runs its whole build inside one transaction, handling
                    // only the single-main case.
                    sprayControl(xyz1, pipes, pipeLevel, waterPumpSymbol,
                        checkValveSymbol,
                        gateValveSymbol, out StringBuilder msg2, out StringBuilder needMessage2, systemNo);
                }

            }
            // Dialogs are shown after all transactions have closed, so the user sees the result of
            // every stage at once.
            if (msg.Length > 0)
            {
                TaskDialog.Show("a", msg.ToString());
                log.Error(msg.ToString());
            }
            if (needMessage.Length > 0)
            {
                TaskDialog.Show("a", needMessage.ToString());
            }

        }

        #region 喷淋部分
        /// <summary>
        /// 独立处理的方式
        /// </summary>
        /// <param name="xyz1">给定位置</param>
        /// <param name="referPipeList">参照横管</param>
        /// <param name="level"></param>
        /// <param name="waterPumpSymbol">水泵接合器族Symbol</param>
        /// <param name="checkValveSymbol">止回阀族Symbol</param>
        /// <param name="gateValveSymbol">闸阀族Symbol</param>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        public void sprayControl(XYZ xyz1, List<Pipe> referPipeList, Level level, FamilySymbol waterPumpSymbol,
            FamilySymbol checkValveSymbol, FamilySymbol gateValveSymbol, out StringBuilder catchMessage, out StringBuilder userMessage, int system = 0)
        {
            // Both builders are created first, so callers can read them even when nothing below is
            // built.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // One transaction covers the entire sprinkler build, both connectors included. A throw
            // anywhere rolls back all sprinkler geometry.
            using (Transaction trans = new Transaction(Doc, "创建"))
            {
                trans.Start();
                // Exactly one main is required. Zero, or more than one, produces the message in
                // the final else.
                if (referPipeList != null && referPipeList.Count == 1)
                {
                    //点击点的水管
                    Pipe pipe = referPipeList.First();
                    List<Connector> connectors = pipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                    // The main's own reference level (参照标高) is used for room lookups, while new
                    // pipes are created on the level parameter.
                    Level pipeLevel = Doc.GetElement(JtElement.GetParameter(pipe, "参照标高").AsElementId()) as Level;
                    Line pipeLine = JtCurve.GetLine(JtElement.GetCurve(pipe));
                    // With both ends connected, the main is treated as a through pipe and
                    // ConnectAllOperation tees a branch out through the nearest room wall. With an
                    // open end, TurningOperation drops a riser near that end instead.
                    if (connectors.First().IsConnected && connectors.Last().IsConnected)
                    {
                        Pipe tempPipe = ConnectAllOperation(pipe, xyz1, pipeLevel, level, out StringBuilder catchMessage1, out StringBuilder userMessage1);
                        if (catchMessage1.Length > 0)
                        {
                            JtString.AddLine(catchMessage, catchMessage1);
                        }
                        if (userMessage1.Length > 0)
                        {
                            JtString.AddLine(userMessage, userMessage1);
                        }
                        // A null branch means ConnectAllOperation found no room wall on the
                        // branch's way to the picked point, or no room on the main's level, so no
                        // connector is placed.
                        if (tempPipe == null)
                        {
                            JtString.AddLine(catchMessage, "没有找到横管附近房间的墙体，无法连接，请检查" + xyz1);
                            JtString.AddLine(userMessage, "没有找到横管附近房间的墙体，无法连接，请检查" + xyz1);
                        }
                        else
                        {
                        // The branch's last pipe ends at the picked point, so its direction points
                        // into the connector. That is the direction ConnectorCreationAndConnection
                        // aligns the connector with.
                        XYZ destination1 = JtCurve.GetLine(JtElement.GetCurve(tempPipe)).Direction;
                        FamilyInstance waterPumpInstance = ConnectorCreationAndConnection(xyz1, destination1,
                            waterPumpSymbol, checkValveSymbol, gateValveSymbol, level, ref tempPipe, out StringBuilder catchMessage2, system);
                        if (catchMessage2.Length > 0)
                        {
                            JtString.AddLine(catchMessage, catchMessage2);
                        }
                        else
                        {
                            // The perpendicular and 750 mm point computed here are not passed on.
                            // PrayAnotherAdapter recomputes its own 750 mm offset from the placed
                            // connector.
                            XYZ dir = JtXYZ.GetVertical(destination1).First();
                            XYZ p2 = xyz1 + JtUnitConversion.MmToFoot(750) * dir;
                            // tempPipe was reset by the ref call to the segment starting at the
                            // connector end point, if any. The second connector tees off that
                            // segment.
                            PrayAnotherAdapter(tempPipe, waterPumpSymbol, checkValveSymbol, gateValveSymbol,
                                waterPumpInstance, level, true, out StringBuilder catchMessage3, out StringBuilder catchMessage4, system);
                        }
                        }
                    }
                    else
                    {
                        Connector con = null;
                        Line line = null;
                        // con is the unconnected end. line runs from that end toward the other
                        // one, so line.Direction points into the main, which is what
                        // TurningOperation offsets along.
                        if (connectors.First().IsConnected)
                        {
                            con = connectors.Last();
                            line = Line.CreateBound(connectors.Last().Origin, connectors.First().Origin);
                        }
                        else
                        {
                            con = connectors.First();
                            line = Line.CreateBound(connectors.First().Origin, connectors.Last().Origin);
                        }
                        if (con != null && con.Origin != null)
                        {
                            //需要创建一段管道
                            ElementId pipeTypeId = WaterPipe.GetMEPCurveType(pipe, Doc).Id;
                            ElementId systemTypeId = WaterPipe.GetMepSystemType(pipe, Doc).Id;
                            double wide = pipe.Diameter;
                            //水泵接合器与横管的交点
                            XYZ centralPoint = con.Origin;
                            // Both points are moved to the Z of the main's line (the value
                            // JtCurve.GetEvaluate gives), so the projection below is taken in the
                            // main's plane.
                            centralPoint = JtXYZ.UniteZ(centralPoint, JtCurve.GetEvaluate(line).Z);
                            xyz1 = JtXYZ.UniteZ(xyz1, JtCurve.GetEvaluate(line).Z);
                            XYZ endPoint = JtXYZ.GetProject(xyz1, line);
                            XYZ turnDownPoint = null;
                            // TurningOperation fills turnDownPoint with the bottom of the new
                            // riser at zValue. It returns null when the drop point lies inside a
                            // room on the main's level, and then nothing else is built.
                            Pipe tempPipe = TurningOperation(ref turnDownPoint, con, line, pipeLevel, pipe, level);
                            // The picked point goes back to zValue before the distance test. The
                            // test is therefore a 3D distance between the projection at main
                            // height and the picked point at zValue.
                            xyz1 = JtXYZ.UniteZ(xyz1, zValue);
                            if (tempPipe == null)
                            {
                                JtString.AddLine(catchMessage, "转折点位于房间内，无法创建立管，请检查" + xyz1);
                                JtString.AddLine(userMessage, "转折点位于房间内，无法创建立管，请检查" + xyz1);
                            }
                            else if (endPoint.DistanceTo(xyz1) < distance)
                            {
                                xyz1 = endPoint;
                                endPoint = JtXYZ.UniteZ(endPoint, turnDownPoint.Z);
                                // Runs from the riser bottom to the connector point. End point 1
                                // is the connector location, which ConnectorCreationAndConnection
                                // expects.
                                Pipe connectorPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, turnDownPoint, endPoint);
                                WaterPipe.UpdateMepCurveDiameter(connectorPipe, wide);
                                XYZ directionTemp = Line.CreateBound(turnDownPoint, endPoint).Direction;
                                WaterPipe.CreateElbowInstance(Doc, tempPipe, connectorPipe, out StringBuilder catchMessage11, out StringBuilder catchMessage21);
                                if (catchMessage11.Length > 0) { JtString.AddLine(catchMessage, catchMessage11); }
                                if (catchMessage21.Length > 0) { JtString.AddLine(userMessage, catchMessage21); }
                                xyz1 = endPoint;
                                // The first connector goes on connectorPipe. On success, the
                                // segment the ref leaves behind carries the second connector.
                                FamilyInstance waterPumpInstance = ConnectorCreationAndConnection(xyz1, directionTemp,
                                    waterPumpSymbol, checkValveSymbol, gateValveSymbol, level, ref connectorPipe, out StringBuilder catchMessage2, system);
                                if (catchMessage2.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, catchMessage2);
                                }
                                else
                                {
                                    XYZ dir = JtXYZ.GetVertical(directionTemp).First();
                                    XYZ p2 = xyz1 + JtUnitConversion.MmToFoot(750) * dir;
                                    PrayAnotherAdapter(connectorPipe, waterPumpSymbol, checkValveSymbol, gateValveSymbol,
                                        waterPumpInstance, level, true, out StringBuilder catchMessage3, out StringBuilder catchMessage4, system);
                                }
                            }
                            else
                            {
                                // Far case: the connector stays at the picked point. A stub 1500
                                // mm long, along the main's direction, leads to destination. From
                                // there a pipe returns to the main's line, and a third pipe runs
                                // along that line to the riser foot.
                                XYZ destination = xyz1 + JtUnitConversion.MmToFoot(1500) * line.Direction;
                                //考虑点击位置和editPipe点击位置
                                Pipe connectorPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, destination, xyz1); WaterPipe.UpdateMepCurveDiameter(connectorPipe, wide); XYZ directionTemp = Line.CreateBound(destination, xyz1).Direction; line = JtLine.UniteZ(line, xyz1.Z); XYZ projectPoint1 = JtXYZ.GetProject(destination, line);
                                //水泵接合器与横管的交点，先连接水泵再连接横管
                                Pipe connectorPipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, projectPoint1, destination);
                                WaterPipe.UpdateMepCurveDiameter(connectorPipe1, wide);
                                WaterPipe.CreateElbowInstance(Doc, connectorPipe1, connectorPipe, out StringBuilder catchMessage1
                                    , out StringBuilder catchMessage2);
                                if (catchMessage1.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, catchMessage1);
                                }
                                if (catchMessage2.Length > 0)
                                {
                                    JtString.AddLine(userMessage, catchMessage2);
                                }
                                // Runs along the main's line, at the picked point's Z, back to the
                                // riser foot. The two elbows that follow close the chain stub,
                                // cross pipe, run pipe, riser.
                                Pipe tempPipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, projectPoint1, turnDownPoint);
                                WaterPipe.UpdateMepCurveDiameter(tempPipe1, wide);
                                WaterPipe.CreateElbowInstance(Doc, connectorPipe1, tempPipe1, out StringBuilder catchMessage11
                                    , out StringBuilder catchMessage22);
                                if (catchMessage11.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, catchMessage11);
                                }
                                if (catchMessage22.Length > 0)
                                {
                                    JtString.AddLine(userMessage, catchMessage22);
                                }
                                WaterPipe.CreateElbowInstance(Doc, tempPipe1, tempPipe, out StringBuilder catchMessage111,
                                    out StringBuilder catchMessage222);
                                if (catchMessage111.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, catchMessage111);
                                }
                                if (catchMessage222.Length > 0)
                                {
                                    JtString.AddLine(userMessage, catchMessage222);
                                }
                                ConnectorCreationAndConnection(xyz1, directionTemp,
                                    waterPumpSymbol, checkValveSymbol, gateValveSymbol, level, ref connectorPipe, out StringBuilder catchMessage3, system);
                                if (catchMessage3.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, catchMessage3);
                                }
                                else
                                {
                                    //第二个水泵接合器，沿连接管平移后接出
                                    XYZ branchDirection = JtCurve.GetLine(JtElement.GetCurve(connectorPipe1)).Direction;
                                    XYZ secondPoint = xyz1 + JtUnitConversion.MmToFoot(750) * branchDirection;
                                    xyz1 = secondPoint;
                                    Line branchLine = JtCurve.GetLine(JtElement.GetCurve(connectorPipe1));
                                    XYZ branchProject = JtXYZ.GetProject(secondPoint, branchLine);
                                    XYZ branchEnd = branchLine.GetEndPoint(1);
                                    Connector branchConnector = null;
                                    foreach (Connector connector in connectorPipe1.ConnectorManager.Connectors)
                                    {
                                        // Looks for the cross pipe connector at its end point 1
                                        // (destination), where the elbow to the stub was made.
                                        if (JtXYZ.IsEqual(connector.Origin, branchEnd))
                                        {
                                            branchConnector = connector;
                                            break;
                                        }
                                    }
                                    // Walks the connections from that connector and deletes the
                                    // first element that is not a pipe, which frees the cross
                                    // pipe's end before it is moved.
                                    List<ParentPipe> parentPipes = CommonUtil.MainGetConnectorPipe(branchConnector, new List<ParentPipe>());
                                    for (int i = 0; i < parentPipes.Count; i++)
                                    {
                                        if (parentPipes[i].ParentType != ParentType.Pipe)
                                        {
                                            Doc.Delete(parentPipes[i].Element.Id);
                                            break;
                                        }
                                    }
                                    // Regenerate so the deletion is reflected before MovePipeCon
                                    // relocates the freed end to branchProject.
                                    Doc.Regenerate();
                                    // The cross pipe's end moves from destination to the
                                    // projection of the second connector point. Example: with the
                                    // second point 750 mm further out, the cross pipe lengthens by
                                    // the distance between the two projections.
                                    WaterPipe.MovePipeCon(connectorPipe1, branchEnd, branchProject);
                                    Pipe secondPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, branchProject, xyz1);
                                    WaterPipe.UpdateMepCurveDiameter(secondPipe, wide);
                                    WaterPipe.CreateElbowInstance(Doc, secondPipe, connectorPipe1, out StringBuilder catchMessage5,
                                        out StringBuilder catchMessage6);
                                    if (catchMessage5.Length > 0)
                                    {
                                        JtString.AddLine(catchMessage, catchMessage5);
                                    }
                                    if (catchMessage6.Length > 0)
                                    {
                                        JtString.AddLine(userMessage, catchMessage6);
                                    }
                                    Line pumpLine = JtCurve.GetLine(JtElement.GetCurve(connectorPipe));
                                    // The stub and the cross pipe's original line meet at the tee
                                    // point. NewTeeFitting re-joins the stub there, replacing the
                                    // deleted elbow with a tee.
                                    XYZ teePoint = JtLine.GetInterPoint(pumpLine, branchLine);
                                    MEPCurve tempTee = null;
                                    MEPCurve tempComPipe = connectorPipe1;
                                    MEPCurve tempBranchPipe = connectorPipe;
                                    FamilyInstance tempInstance = TestClass1.NewTeeFitting(Doc, ref tempComPipe,
                                        tempBranchPipe, ref tempTee, teePoint);
                                    // Uses the stub's direction, so both connectors face the same
                                    // way.
                                    ConnectorCreationAndConnection(xyz1, directionTemp,
                                        waterPumpSymbol, checkValveSymbol, gateValveSymbol, level, ref secondPipe, out StringBuilder catchMessage7, system);
                                    if (catchMessage7.Length > 0)
                                    {
                                        JtString.AddLine(catchMessage, catchMessage7);
                                    }
                                }
                            }
                        }
                        else
                        {
                            JtString.AddLine(catchMessage, "存在问题");
                            JtString.AddLine(userMessage, "存在问题");
                        }
                    }
                }
                else
                {
                    JtString.AddLine(catchMessage, "喷淋获取最近管道是个数为空或者数量不对，请检查" + xyz1);
                    JtString.AddLine(userMessage, "喷淋获取最近管道是个数为空或者数量不对，请检查" + xyz1);
                }
                // Commit closes every sprinkler change at once. Messages recorded above do not
                // stop the commit.
                trans.Commit();
            }
        }

        /// <summary>
        /// 消火栓水泵接合器在应该的位置创建一条到它数组点击位置近管道
        /// </summary>
        /// <param name="xyz1">水泵接合器的位置</param>
        /// <param name="referPipeList">参照管道</param>
        /// <param name="level"></param>
        /// <param name="waterPumpSymbol">水泵接合器族Symbol</param>
        /// <param name="checkValveSymbol">止回阀族Symbol</param>
        /// <param name="gateValveSymbol">闸阀族Symbol</param>
        /// <param name="userMessage">面向用户的信息</param>
        public void FireControl(XYZ xyz1, List<Pipe> referPipeList, Level level, FamilySymbol waterPumpSymbol,
            FamilySymbol checkValveSymbol, FamilySymbol gateValveSymbol, out StringBuilder catchMessage, out StringBuilder userMessage, int system = 0)
        {
            // Builders are created up front, so all exit paths return initialized out values.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            Pipe referXhs = referPipeList.First();
            double wide = referXhs.Diameter;
            Pipe referGxhs = null;
            // A second entry exists only on the two-main hydrant route. It triggers step two
            // below.
            if (referPipeList.Count == 2)
            {
                referGxhs = referPipeList.Last();
            }
            List<Curve> curves = new List<Curve>();
            #region 第一步 创建到点击位置第一个管道、到消火栓的水平横管、旋转水泵接合器和止回阀、并连接
            using (Transaction trans = new Transaction(Doc, "创建"))
            {
                trans.Start();
                //消火栓类型不为空
                if (referXhs != null && referXhs.Id != null)
                {
                    XYZ destination = null;
                    Pipe tempDestination = null;
                    Level pipeLevel = Doc.GetElement(JtElement.GetParameter(referXhs, "参照标高").AsElementId()) as Level;
                    List<Connector> connectors = referXhs.ConnectorManager.Connectors.Cast<Connector>().ToList();
                    //横管的类型，水泵接合器的和横管相连的管道原始类型Id
                    ElementId pipeTypeId = WaterPipe.GetMEPCurveType(referXhs, Doc).Id;
                    //横管系统的类型，水泵接合器原始的系统类型
                    ElementId systemTypeId = WaterPipe.GetMepSystemType(referXhs, Doc).Id;
                    // temp keeps the picked point for the distance test, while xyz1 may be moved
                    // onto the main's projection in the near case.
                    XYZ temp = xyz1;

                    // Both ends connected: ConnectAllOperation builds the branch through the room
                    // wall and returns its last pipe, which ends at xyz1.
                    if (connectors.First().IsConnected && connectors.Last().IsConnected)
                    {
                        Pipe tempPipe = ConnectAllOperation(referXhs, xyz1, pipeLevel, level, out StringBuilder catchMessage1, out StringBuilder catchMessage2);
                        if (catchMessage1.Length > 0)
                        {
                            JtString.AddLine(catchMessage, catchMessage1);
                        }
                        if (catchMessage2.Length > 0)
                        {
                            JtString.AddLine(userMessage, catchMessage2);
                        }
                        tempDestination = tempPipe;
                        if (tempPipe != null)
                        {
                            destination = JtCurve.GetLine(JtElement.GetCurve(tempPipe)).Direction;
                        }
                        else
                        {
                            JtString.AddLine(catchMessage, "没有找到横管附近房间的墙体，无法连接，请检查" + xyz1);
                            JtString.AddLine(userMessage, "没有找到横管附近房间的墙体，无法连接，请检查" + xyz1);
                        }

                    }
                    else
                    { //需要创建一段管道
                        Connector con = null;
                        Line line = null;
                        // The open end is the one not connected. line points from it into the
                        // main, as TurningOperation requires.
                        if (!connectors.First().IsConnected)
                        {
                            con = connectors.First();
                            line = Line.CreateBound(connectors.First().Origin, connectors.Last().Origin);
                        }
                        else
                        {
                            con = connectors.Last();
                            line = Line.CreateBound(connectors.Last().Origin, connectors.First().Origin);
                        }
                        //水泵接合器与横管的交点
                        XYZ crossPoint = null;
                        Pipe tempPipe = TurningOperation(ref crossPoint, con, line, pipeLevel, referXhs, level);
                        // The main's line is flattened to the picked point's Z, so the projection
                        // and the distance test are both in that horizontal plane.
                        line = JtLine.UniteZ(line, temp.Z);
                        XYZ tempXYZProj = JtXYZ.GetProject(temp, line);
                        if (tempPipe == null)
                        {
                            JtString.AddLine(catchMessage, "转折点位于房间内，无法创建立管，请检查" + xyz1);
                            JtString.AddLine(userMessage, "转折点位于房间内，无法创建立管，请检查" + xyz1);
                        }
                        else if (temp.DistanceTo(tempXYZProj) < distance)
                        {
                            temp = tempXYZProj;
                            xyz1 = temp;
                            Pipe connectorPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, crossPoint, tempXYZProj);
                            WaterPipe.UpdateMepCurveDiameter(connectorPipe, wide);//配置尺寸
                            tempDestination = connectorPipe;
                            // curves records the branch lines. Step two feeds them to the path
                            // search as extra lines when a default route is needed.
                            curves.Add(Line.CreateBound(crossPoint, tempXYZProj));
                            destination = Line.CreateBound(crossPoint, tempXYZProj).Direction;
                            WaterPipe.CreateElbowInstance(Doc, tempPipe, connectorPipe, out StringBuilder catchMessage111,
                                out StringBuilder catchMessage222);
                            if (catchMessage111.Length > 0)
                            {
                                JtString.AddLine(catchMessage, catchMessage111);
                            }
                            if (catchMessage222.Length > 0)
                            {
                                JtString.AddLine(userMessage, catchMessage222);
                            }
                        }
                        else
                        {
                            // Far case: xyz3 lies 1200 mm from the picked point along the main's
                            // direction. The chain is connector pipe xyz3→xyz1, cross pipe
                            // xyz3→projection, run pipe projection→riser foot, joined by three
                            // elbows.
                            XYZ xyz3 = xyz1 + JtUnitConversion.MmToFoot(1200) * line.Direction;
                            Pipe connectorPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, xyz3, xyz1);
                            WaterPipe.UpdateMepCurveDiameter(connectorPipe, wide);//配置尺寸
                            tempDestination = connectorPipe;
                            curves.Add(Line.CreateBound(xyz1, xyz3));
                            destination = Line.CreateBound(xyz3, xyz1).Direction;
                            line = JtLine.UniteZ(line, xyz3.Z);
                            XYZ projectPoint1 = JtXYZ.GetProject(xyz3, line);
                            Pipe connPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, xyz3, projectPoint1);
                            WaterPipe.UpdateMepCurveDiameter(connPipe, wide);//配置尺寸
                            curves.Add(Line.CreateBound(xyz3, projectPoint1));
                            WaterPipe.CreateElbowInstance(Doc, connPipe, connectorPipe, out StringBuilder catchMessage111,
                                out StringBuilder catchMessage222);
                            if (catchMessage111.Length > 0)
                            {
                                JtString.AddLine(catchMessage, catchMessage111);
                            }
                            if (catchMessage222.Length > 0)
                            { JtString.AddLine(userMessage, catchMessage222); }
                            Pipe connPipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, projectPoint1, crossPoint);
                            WaterPipe.UpdateMepCurveDiameter(connPipe1, wide);//配置尺寸
                            curves.Add(Line.CreateBound(projectPoint1, crossPoint));
                            WaterPipe.CreateElbowInstance(Doc, connPipe, connPipe1, out StringBuilder catchMessage1111,
                                out StringBuilder catchMessage2222);
                            if (catchMessage1111.Length > 0) { JtString.AddLine(catchMessage, catchMessage1111); }
                            if (catchMessage2222.Length > 0) { JtString.AddLine(userMessage, catchMessage2222); }
                            WaterPipe.CreateElbowInstance(Doc, connPipe1, tempPipe, out StringBuilder catchMessage11, out StringBuilder catchMessage22);
                            if (catchMessage11.Length > 0)
                            {
                                JtString.AddLine(catchMessage, catchMessage11);
                            }
                            if (catchMessage22.Length > 0)
                            {
                                JtString.AddLine(userMessage, catchMessage22);
                            }
                        }
                    }
                    //就是消火栓这里要连接
                    //创建水泵接合器和止回阀和闸阀、先创建水泵接合器，再创建止回阀，最后创建闸阀
                    if (tempDestination != null)
                        ConnectorCreationAndConnection(xyz1, destination,
                            waterPumpSymbol, checkValveSymbol, gateValveSymbol, level, ref tempDestination, out StringBuilder catchMessage3, system);
                }
                else
                {
                    JtString.AddLine(catchMessage, "没有找到最近的横管，请检查");
                }
                trans.Commit();
            }
            #endregion
            //第二步 创建到点击位置第二个管道、到消火栓的水平横管、旋转水泵接合器和止回阀、并连接
            if (referGxhs != null && referGxhs.Id != null)
            {
                //消火栓类型不为空
                //横管个数是2，第一个横管是消火栓的，第二个横管是给消火栓
                Pipe connectorPipe = null;
                // The second inlet takes its type, system and level from the second main,
                // referGxhs.
                Level pipeLevel = Doc.GetElement(JtElement.GetParameter(referGxhs, "参照标高").AsElementId()) as Level;
                ElementId pipeTypeId = WaterPipe.GetMEPCurveType(referGxhs, Doc).Id;
                ElementId systemTypeId = WaterPipe.GetMepSystemType(referGxhs, Doc).Id;
                List<Connector> connectors = referGxhs.ConnectorManager.Connectors.Cast<Connector>().ToList();
                Pipe tempPipe1 = null;
                // Through main: the second connector sits 750 mm along this main from the picked
                // point's projection. If that spot falls outside the pipe, it goes 750 mm the
                // other way from the unprojected point instead.
                if (connectors.First().IsConnected && connectors.Last().IsConnected)
                {
                    using (Transaction trans = new Transaction(Doc, "创建"))
                    {
                        trans.Start();
                        XYZ direction = JtCurve.GetLine(JtElement.GetCurve(referGxhs)).Direction;
                        XYZ destination = null;
                        XYZ currentDestination = xyz1;
                        Line pipeLine = JtCurve.GetLine(JtElement.GetCurve(referGxhs));
                        currentDestination = JtXYZ.UniteZ(currentDestination, JtCurve.GetEvaluate(pipeLine).Z);
                        XYZ verticalPoint = currentDestination + JtUnitConversion.MmToFoot(750) * direction;
                        XYZ pipePoint = JtXYZ.GetProject(verticalPoint, pipeLine);

                        if ((JtXYZ.IsInLine(pipePoint, JtCurve.GetLine(JtElement.GetCurve(referGxhs)), false)))
                        {
                            destination = pipePoint;
                        }
                        else
                        {
                            destination = currentDestination + JtUnitConversion.MmToFoot(750) * direction.Negate();
                        }
                        // Only X and Y take the new destination. Z stays at the picked point's
                        // height, which ConnectAllOperation uses for the branch end.
                        xyz1 = new XYZ(destination.X, destination.Y, xyz1.Z);
                        Pipe tempxyz1 = ConnectAllOperation(referGxhs, xyz1, pipeLevel, level,
                            out StringBuilder catchMessage1, out StringBuilder catchMessage2);
                        if (catchMessage1.Length > 0) { JtString.AddLine(catchMessage, catchMessage1); }
                        if (catchMessage2.Length > 0) { JtString.AddLine(userMessage, catchMessage2); }
                        XYZ destination1 = JtCurve.GetLine(JtElement.GetCurve(tempxyz1)).Direction;
                        ConnectorCreationAndConnection(xyz1, destination1,
                            waterPumpSymbol, checkValveSymbol, gateValveSymbol, level, ref tempxyz1, out StringBuilder catchMessage3, system);
                        trans.Commit();
                    }
                }
                else
                {
                    // Open-ended main: a riser is dropped near the open end. A connector is then
                    // placed 750 mm off the picked point, toward or away from the first main, and
                    // its pipe is either moved straight onto the riser foot or routed by path
                    // search.
                    XYZ crossPoint = null;
                    XYZ direction = null;
                    Line reLine = null;
                    bool defaultLine = false;
                    using (Transaction trans = new Transaction(Doc, "创建"))
                    {
                        trans.Start();
                        Connector connector = null;
                        if (!connectors.First().IsConnected)
                        {
                            connector = connectors.First();
                            reLine = Line.CreateBound(connectors.First().Origin, connectors.Last().Origin);
                        }
                        else
                        {
                            connector = connectors.Last();
                            reLine = Line.CreateBound(connectors.Last().Origin, connectors.First().Origin);
                        }
                        //水泵接合器与横管的交点
                        tempPipe1 = TurningOperation(ref crossPoint, connector, reLine, pipeLevel, referGxhs, level);
                        Line pipeLine = JtCurve.GetLine(JtElement.GetCurve(referXhs));
                        XYZ tempPoint = null;
                        // If the two mains are parallel, the offset direction comes from
                        // CurveRelationUtil for the pair. Otherwise the first perpendicular of
                        // this main's direction is used.
                        if (JtLine.IsParallel(pipeLine, reLine))
                        {
                            double distance = 0;
                            tempPoint = CurveRelationUtil.GetDirectionByParallelDoubleLine(pipeLine, reLine, ref distance);
                        }
                        else
                        {
                            tempPoint = JtXYZ.GetVertical(reLine.Direction).First();
                        }
                        xyz1 = JtXYZ.UniteZ(xyz1, zValue);
                        // The connector point is the picked point at zValue shifted 750 mm along
                        // the normalized offset direction.
                        XYZ localPoint = xyz1 + JtUnitConversion.MmToFoot(750) * JtXYZ.GetNormal(tempPoint);
                        xyz1 = localPoint;
                        // direction holds a point despite its name: 1000 mm from the connector
                        // along this main's direction. The connector pipe runs from it to the
                        // connector.
                        direction = localPoint + JtUnitConversion.MmToFoot(1000) * reLine.Direction;
                        connectorPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, direction, localPoint);
                        WaterPipe.UpdateMepCurveDiameter(connectorPipe, wide);
                        XYZ pipeDirection = Line.CreateBound(direction, localPoint).Direction;
                        ConnectorCreationAndConnection(localPoint, pipeDirection, waterPumpSymbol, checkValveSymbol, gateValveSymbol, level,
                            ref connectorPipe, out StringBuilder catchMessage4, system);
                        Doc.Regenerate();
                        reLine = JtLine.UniteZ(reLine, localPoint.Z);
                        XYZ pipePoint = null;
                        pipePoint = JtXYZ.GetProject(localPoint, reLine);
                        double distanceTemp = localPoint.DistanceTo(pipePoint);
                        // When the connector is more than 200 mm from this main's line in plan,
                        // the pipe is left in place and a routed path is built from the pipe's far
                        // end.
                        if (distanceTemp > JtUnitConversion.MmToFoot(200))
                        {
                            defaultLine = true;
                        }
                        else
                        {
                            XYZ currentNormal = JtXYZ.GetNormal(Line.CreateBound(localPoint, pipePoint).Direction);
                            // If the offset direction points toward the main, the whole pipe is
                            // moved by the gap onto the main's line. Its free end is then pulled
                            // to the riser foot and an elbow joins it to the riser.
                            if (JtXYZ.IsEqual(currentNormal, tempPoint))
                            {
                                double angle = localPoint.DistanceTo(pipePoint);
                                ElementTransformUtils.MoveElement(Doc, connectorPipe.Id,
                                    angle * currentNormal);
                                Doc.Regenerate();
                                Connector connectorA = null;
                                foreach (Connector con in connectorPipe.ConnectorManager.Connectors)
                                {
                                    if (!con.IsConnected)
                                    {
                                        connectorA = con;
                                        break;
                                    }
                                }
                                if (connectorA != null && connectorA.Origin != null)
                                {
                                    WaterPipe.MovePipeCon(connectorPipe, connectorA.Origin, crossPoint);
                                }
                                WaterPipe.CreateElbowInstance(Doc, connectorPipe,
                                    tempPipe1, out StringBuilder catchMessage5, out StringBuilder catchMessage6);
                                if (catchMessage5.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, catchMessage5);
                                }
                                if (catchMessage6.Length > 0)
                                {
                                    JtString.AddLine(userMessage, catchMessage6);
                                }
                            }
                            else
                            {
                                // Otherwise the pipe moves away from the main so it ends up 200 mm
                                // off it. Example: at 80 mm, it moves 120 mm. Its free end becomes
                                // the route start for the default path.
                                double distanceA = (JtUnitConversion.MmToFoot(200)) - localPoint.DistanceTo(pipePoint);
                                ElementTransformUtils.MoveElement(Doc, connectorPipe.Id, distanceA * currentNormal.Negate());
                                Doc.Regenerate();
                                Connector connectorA1 = null;
                                foreach (Connector con in connectorPipe.ConnectorManager.Connectors)
                                {
                                    if (!con.IsConnected)
                                    {
                                        connectorA1 = con;
                                        break;
                                    }
                                }
                                if (connectorA1 != null && connectorA1.Origin != null)
                                {
                                    direction = connectorA1.Origin;
                                    defaultLine = true;
                                }
                            }
                        }
                        trans.Commit();
                    }

                    #region 创建默认线

                    if (defaultLine)
                    {
                        // The four lines join points 10000 mm north, east, south and west of the
                        // route start into a diamond. SafePath.GetMapData receives it together
                        // with step one's branch lines, split with the argument 200.
                        List<Curve> curves1 = new List<Curve>();
                        XYZ P1 = new XYZ(direction.X, direction.Y + JtUnitConversion.MmToFoot(10000), direction.Z);
                        XYZ P2 = new XYZ(direction.X + JtUnitConversion.MmToFoot(10000), direction.Y, direction.Z);
                        XYZ P3 = new XYZ(direction.X, direction.Y - JtUnitConversion.MmToFoot(10000), direction.Z);
                        XYZ P4 = new XYZ(direction.X - JtUnitConversion.MmToFoot(10000), direction.Y, direction.Z);
                        curves1.Add(Line.CreateBound(P1, P2));
                        curves1.Add(Line.CreateBound(P2, P3));
                        curves1.Add(Line.CreateBound(P3, P4));
                        curves1.Add(Line.CreateBound(P4, P1));
                        if (curves != null && curves.Count > 0)
                        {
                            List<Line> lines = WaterLine.GetLinesByCurves
                                (JtElementId.MergeCollection<Curve>(SegmentationUtil.GetNewCurves(curves, 200)));
                            curves1.AddRange(lines);
                        }
                        MapDataInfo map = SafePath.GetMapData(Doc, Doc.ActiveView as ViewPlan,
                        curves1, 200);
                        // Searches from the connector pipe's free end to the riser foot. With no
                        // result the transaction commits empty.
                        List<AstirsLine> allLines = SafePath.GetPath(Doc, direction, crossPoint, map, 100, SearchType.direct);
                        using (Transaction trans = new Transaction(Doc, "aaa"))
                        {
                            trans.Start();
                            if (allLines != null && allLines.Count > 0)
                            {
                                List<Curve> curves2 = new List<Curve>();
                                foreach (AstirsLine line in allLines)
                                {
                                    curves2.Add(Line.CreateBound(line.Start, line.End));
                                }
                                List<Line> lines = new List<Line>();
                                lines.AddRange(WaterLine.GetLinesByCurves(curves2));
                                Line first = JtCurve.GetLine(lines.First());
                                // The merged path lines are snapped so the first starts exactly at
                                // the route start and the last ends exactly at the riser foot.
                                WaterLine.SetLinesByFirst(first, lines, direction);

                                Line last = JtCurve.GetLine(lines.Last());
                                WaterLine.SetLinesByLast(last, lines, crossPoint);
                                List<Pipe> pipes = new List<Pipe>();
                                foreach (Line line in lines)
                                {
                                    Pipe pathPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, line.GetEndPoint(0), line.GetEndPoint(1));
                                    WaterPipe.UpdateMepCurveDiameter(pathPipe, wide);
                                    pipes.Add(pathPipe);
                                }
                                Doc.Regenerate();
                                // Fittings are made in a subtransaction, after a Regenerate, so
                                // the new pipes have valid connectors when elbows and direct
                                // connections are made.
                                using (SubTransaction subTransaction = new SubTransaction(Doc))
                                {
                                    subTransaction.Start();
                                    for (int i = 0; i < pipes.Count; i++)
                                    {
                                        if (pipes[i].Id == pipes.First().Id)
                                        {
                                            // A path pipe parallel to the connector pipe is joined
                                            // directly at the connector pipe's end point 1.
                                            // Otherwise an elbow is used. The last path pipe is
                                            // handled the same way against the riser.
                                            if (JtLine.IsParallel(JtCurve.GetLine(JtElement.GetCurve(pipes[i])),
                                                    JtCurve.GetLine(JtElement.GetCurve(connectorPipe)))) { XYZ connectorPoint = JtElement.GetCurve(connectorPipe).GetEndPoint(1); Connector pipept = null; foreach (Connector con in pipes[i].ConnectorManager.Connectors) { if (JtXYZ.IsEqual(con.Origin, connectorPoint)) { pipept = con; break; } }
                                                    Connector connectorpt = null; foreach (Connector con in connectorPipe.ConnectorManager.Connectors)
                                                    {
                                                        if (JtXYZ.IsEqual(con.Origin, connectorPoint))
                                                        {
                                                            connectorpt = con;
                                                            break;
                                                        }
                                                    }
                                                    if (pipept != null && pipept.Origin != null && connectorpt != null && connectorpt.Origin != null) { pipept.ConnectTo(connectorpt); } }
                                            else
                                            {
                                                WaterPipe.CreateElbowInstance(Doc, pipes[i], connectorPipe, out StringBuilder catchMessage7, out StringBuilder catchMessage8);
                                                if (catchMessage7.Length > 0)
                                                {
                                                    JtString.AddLine(catchMessage, catchMessage7);
                                                }
                                                if (catchMessage8.Length > 0)
                                                {
                                                    JtString.AddLine(userMessage, catchMessage8);
                                                }
                                            }
                                        }
                                        else if (pipes[i].Id == pipes.Last().Id)
                                        {
                                            if (JtLine.IsParallel(JtCurve.GetLine(JtElement.GetCurve(pipes[i])),
                                                     JtCurve.GetLine(JtElement.GetCurve(tempPipe1)))) { XYZ secondPoint = JtElement.GetCurve(tempPipe1).GetEndPoint(1); Connector pipept1 = null; foreach (Connector con1 in pipes[i].ConnectorManager.Connectors) { if (JtXYZ.IsEqual(con1.Origin, secondPoint)) { pipept1 = con1; break; } }
                                                    Connector connectorpt1 = null; foreach (Connector con1 in tempPipe1.ConnectorManager.Connectors)
                                                    {
                                                        if (JtXYZ.IsEqual(con1.Origin, secondPoint))
                                                        {
                                                            connectorpt1 = con1;
                                                            break;
                                                        }
                                                    }
                                                    if (pipept1 != null && pipept1.Origin != null && connectorpt1 != null && connectorpt1.Origin != null) { pipept1.ConnectTo(connectorpt1); } }
                                            else
                                            {
                                                WaterPipe.CreateElbowInstance(Doc, pipes[i], tempPipe1, out StringBuilder catchMessage9, out StringBuilder catchMessage10);
                                                if (catchMessage9.Length > 0)
                                                {
                                                    JtString.AddLine(catchMessage, catchMessage9);
                                                }
                                                if (catchMessage10.Length > 0)
                                                {
                                                    JtString.AddLine(userMessage, catchMessage10);
                                                }
                                            }
                                        }
                                    }
                                    // Consecutive path pipes are joined by elbows. The guard skips
                                    // any pipe that is the first one.
                                    for (int i = 1; i < pipes.Count; i++)
                                    {
                                        if (pipes[i].Id == pipes.First().Id) continue;
                                        WaterPipe.CreateElbowInstance(Doc, pipes[i], pipes[i - 1], out StringBuilder catchMessage7, out StringBuilder catchMessage8);
                                        if (catchMessage7.Length > 0) { JtString.AddLine(catchMessage, catchMessage7); }
                                        if (catchMessage8.Length > 0) { JtString.AddLine(userMessage, catchMessage8); }
                                    }
                                    subTransaction.Commit();
                                }
                            }
                            trans.Commit();
                        }
                    }
                    #endregion
                }
            }

        }
        #endregion

        #region 消防栓水泵接合器第一个横管处理方式，独立的情况下

        /// <summary>
        /// 消火栓水泵接合器在应该的位置创建一条到它数组点击位置近管道
        /// </summary>
        /// <param name="toAdapterConnPipe">对应点击位置的横管</param>
        /// <param name="level">所在楼层</param>
        /// <param name="waterPumpSymbol">水泵接合器族Symbol</param>
        /// <param name="checkValveSymbol">止回阀族Symbol</param>
        /// <param name="gateValveSymbol">闸阀族Symbol</param>
        /// <param name="wtaerPumpInstance">水泵接合器族实例</param>
        /// <param name="isStraightConn">是否和对应横管水平管道相连</param>
        public void PrayAnotherAdapter(Pipe toAdapterConnPipe, FamilySymbol waterPumpSymbol,
            FamilySymbol checkValveSymbol, FamilySymbol gateValveSymbol
            , FamilyInstance wtaerPumpInstance, Level level, bool isStraightConn,
            out StringBuilder catchMessage, out StringBuilder userMessage, int system = 0)
        {
            // Used only on the sprinkler route, to place a second connector beside the first. Both
            // calls in this document pass true for isStraightConn.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            Line line = JtCurve.GetLine(JtElement.GetCurve(toAdapterConnPipe));
            // The first perpendicular of the pipe's direction is the side the second connector
            // goes on. It is placed 750 mm from the first connector's location, at the pipe's Z.
            XYZ mainDestin = JtXYZ.GetVertical(line.Direction).First();
            XYZ point = JtElement.GetPoint(wtaerPumpInstance);
            XYZ waterPipeStart = point + JtUnitConversion.MmToFoot(750) * mainDestin;
            waterPipeStart = JtXYZ.UniteZ(waterPipeStart, JtCurve.GetEvaluate(line).Z);
            double wide = toAdapterConnPipe.Diameter;
            ElementId pipeTypeId = WaterPipe.GetMEPCurveType(toAdapterConnPipe, Doc).Id;
            ElementId temSystemTypeId = WaterPipe.GetMepSystemType(toAdapterConnPipe, Doc).Id;
            //如果它们是水平的
            if (isStraightConn)
            {
                // The tee point lies 200 mm back from the pipe's end point 1. Both the L-shaped
                // branch and the tee are built at that point.
                XYZ start = line.GetEndPoint(1) + JtUnitConversion.MmToFoot(200) * line.Direction.Negate();
                Line rootLine = null;
                XYZ endTemp = start + 200 * mainDestin;
                Line rootLine1 = Line.CreateBound(endTemp, start);
                rootLine = JtLine.Extend(rootLine1, 2000, 0);
                // Projects the second connector point onto the perpendicular line through the tee
                // point. That gives the corner of the L: tee point → corner → connector point.
                XYZ projectPoint = JtXYZ.GetProject(waterPipeStart, rootLine1);
                Pipe connectorPipe = Pipe.Create(Doc, temSystemTypeId, pipeTypeId, level.Id,
                    projectPoint, waterPipeStart);
                WaterPipe.UpdateMepCurveDiameter(connectorPipe, wide);
                Pipe tempPipe1 = Pipe.Create(Doc, temSystemTypeId, pipeTypeId, level.Id,
                    start, projectPoint);
                WaterPipe.UpdateMepCurveDiameter(tempPipe1, wide);
                WaterPipe.CreateElbowInstance(Doc, tempPipe1, connectorPipe,
                    out StringBuilder catchMessage1, out StringBuilder catchMessage2);
                if (catchMessage1.Length > 0)
                {
                    JtString.AddLine(catchMessage, catchMessage1);
                }
                if (catchMessage2.Length > 0) { JtString.AddLine(userMessage, catchMessage2); }
                MEPCurve tempTee = null;
                MEPCurve tempComPipe = toAdapterConnPipe;
                MEPCurve tempPipe = tempPipe1;
                // Splits the pipe at the tee point and joins the L's first leg there.
                FamilyInstance tempInstance = TestClass1.NewTeeFitting(Doc, ref tempComPipe,
                    tempPipe, ref tempTee, start);
                XYZ directionTemp = JtCurve.GetLine(JtElement.GetCurve(connectorPipe)).Direction;
                ConnectorCreationAndConnection(waterPipeStart, directionTemp,
                    waterPumpSymbol, checkValveSymbol, gateValveSymbol, level, ref connectorPipe, out StringBuilder catchMessage11, system);


            }

        }
        #endregion

        #region 共用部分

        /// <summary>
        /// 根据给定的点和管道列表，获取离管道最近的管道
        /// </summary>
        /// <param name="point">给定的点</param>
        /// <param name="pipes">管道列表</param>
        /// <returns></returns>
        public Pipe GetNearPipe(XYZ point, List<Pipe> pipes)
        {
            // Returns null for an empty list. When distances tie, the first pipe in list order is
            // kept, because the test is strictly less than.
            Pipe result = null;
            double minDistance = double.MaxValue;
            foreach (Pipe pipe in pipes)
            {
                Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));
                // Line.Distance measures to the bound segment. A pipe whose infinite line passes
                // near the point but whose segment ends far from it is therefore not preferred.
                if (line.Distance(point) < minDistance)
                {
                    minDistance = line.Distance(point);
                    result = pipe;
                }
            }
            return result;
        }

        /// <summary>
        /// 判断给定点的所在管道是直接连接还是弯头(折线)连接
        /// </summary>
        /// <param name="handlePipe">所在的管道</param>
        /// <param name="xyz1">给定的点</param>
        /// <param name="pipeLevel">操作管道所在的Level</param>
        /// <param name="level">在此Level下创建</param>
        /// <param name="catchMessage">技术人员查看的log</param>
        /// <param name="userMessage">使用人员的信息</param>
        /// <returns>返回需要连接的Pipe</returns>
        public Pipe ConnectAllOperation(Pipe handlePipe, XYZ xyz1, Level pipeLevel, Level level, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Returns the last branch pipe, which ends at xyz1, or null when no room on pipeLevel
            // is found at the projection or no wall crosses the branch.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            Pipe connectorPipe = null;
            //横管消火栓的直径
            double wide = handlePipe.Diameter;
            ElementId pipeTypeId = WaterPipe.GetMEPCurveType(handlePipe, Doc).Id;
            ElementId systemTypeId = WaterPipe.GetMepSystemType(handlePipe, Doc).Id;
            List<Connector> connectors = handlePipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
            XYZ temp = xyz1;
            //连接的横管是主横管
            Line line = JtCurve.GetLine(JtElement.GetCurve(handlePipe));
            // The picked point is lifted to the main's Z and projected onto its line. The branch
            // runs horizontally from that projection toward the point.
            temp = JtXYZ.UniteZ(temp, JtCurve.GetEvaluate(line).Z);
            XYZ projectPoint = JtXYZ.GetProject(temp, line);
            List<Wall> walls = new List<Wall>();
            //周围的Room
            List<Room> rooms = JtRoom.GetVerticalRooms(Doc, projectPoint);
            // Only a room on the main's reference level contributes walls. If several match, the
            // walls of the last one are used.
            foreach (Room room in rooms)
            {
                Level tempLevel = room.Level;
                if (tempLevel.Id == pipeLevel.Id)
                {
                    walls = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, Doc));
                }
            }
            //如果是一条线上并且交点在线的内部
            if (walls != null && walls.Count > 0)
            {
                Line tempLine = Line.CreateBound(projectPoint, temp);
                XYZ dir = tempLine.Direction;
                Pipe connectorPipe1 = null;
                XYZ endPoint = null;
                //直线上和弯头的区分
                if (JtXYZ.IsInLine(projectPoint, line, true))
                {
                    // If the projection is too close to an end, it and the picked point are both
                    // shifted along the pipe away from that end. This keeps the tee clear of the
                    // end fitting, and the branch stays parallel to its original line.
                    if (projectPoint.DistanceTo(line.GetEndPoint(0)) < JtUnitConversion.MmToFoot(distance))
                    {
                        Line connPipeToPipe = Line.CreateBound(line.GetEndPoint(0), projectPoint);
                        XYZ tempDirection = connPipeToPipe.Direction;
                        XYZ point1 = projectPoint + (JtUnitConversion.MmToFoot(distance) - connPipeToPipe.Length) * tempDirection;
                        projectPoint = point1;
                        point1 = temp + (JtUnitConversion.MmToFoot(distance) - connPipeToPipe.Length) * tempDirection;
                        temp = point1;
                    }
                    else if (projectPoint.DistanceTo(line.GetEndPoint(1)) < JtUnitConversion.MmToFoot(distance))
                    {
                        Line connPipeToPipe = Line.CreateBound(line.GetEndPoint(1), projectPoint);
                        XYZ tempDirection = connPipeToPipe.Direction;
                        XYZ point1 = projectPoint + (JtUnitConversion.MmToFoot(distance) - connPipeToPipe.Length) * tempDirection;
                        projectPoint = point1;
                        point1 = temp + (JtUnitConversion.MmToFoot(distance) - connPipeToPipe.Length) * tempDirection;
                        temp = point1;

                    }
                    tempLine = Line.CreateBound(projectPoint, temp);
                    dir = tempLine.Direction;
                    //要移动的点
                    XYZ movePoint = null;
                    double offWall = 0;
                    // The first wall whose flattened centerline crosses the branch line sets the
                    // stop point. The branch ends 250 mm past the crossing plus half the wall
                    // width, i.e. 250 mm beyond the wall face.
                    foreach (Wall wall in walls)
                    {
                        Line wallLine = JtCurve.GetLine(JtElement.GetCurve(wall));
                        wallLine = JtLine.UniteZ(wallLine, projectPoint.Z);
                        if (JtLine.GetInterPoint(tempLine, wallLine) != null)
                        {
                            movePoint = JtLine.GetInterPoint(tempLine, wallLine);
                            offWall = wall.Width / 2;
                            break;
                        }
                    }
                    if (movePoint != null)
                    {
                        endPoint = movePoint + (JtUnitConversion.MmToFoot(250) + offWall) * dir;
                        connectorPipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, projectPoint, endPoint);
                        WaterPipe.UpdateMepCurveDiameter(connectorPipe1, wide);//配置尺寸
                        MEPCurve tempTee = null;
                        MEPCurve tempComPipe = handlePipe;
                        MEPCurve tempPipe = connectorPipe1;
                        FamilyInstance tempInstance = TestClass1.NewTeeFitting(Doc, ref tempComPipe,
                            tempPipe, ref tempTee, projectPoint);
                    }
                }
                else
                {
                    Connector mainConnector = null;
                    // The end nearer the projection is taken as the corner to rework.
                    // ReturnAllfElement gives the fitting attached there.
                    if (projectPoint.DistanceTo(connectors.First().Origin) < projectPoint.DistanceTo(connectors.Last().Origin)) { mainConnector = connectors.First(); }
                    else { mainConnector = connectors.Last(); }
                    if (mainConnector != null && mainConnector.Origin != null)
                    {
                        Element element = ReturnAllfElement(mainConnector);
                        if (element != null && element.Id != null)
                        {
                            // Only an elbow (family name containing 弯头) is reworked. Any other
                            // fitting only adds a message, and no branch is built.
                            if ((JtElement.GetParameter(element, "族")).AsValueString().Contains("弯头"))
                            {
                                Pipe vPipe = null;
                                FamilyInstance ele = element as FamilyInstance;
                                foreach (Connector connector in ele.MEPModel.ConnectorManager.Connectors)
                                {
                                    // The elbow's other connected pipe (not the main, not the
                                    // elbow itself) becomes vPipe. A tee later joins it back.
                                    foreach (Connector ref0 in connector.AllRefs)
                                    {
                                        if (ref0.Owner.Id == ele.Id || handlePipe.Id == ref0.Owner.Id) continue;
                                        else
                                        {
                                            vPipe = ref0.Owner as Pipe;
                                        }
                                    }
                                    if (vPipe != null && vPipe.Id != null)
                                    {
                                        break;
                                    }
                                }
                                //相交位置
                                XYZ cross = JtElement.GetPoint(element);
                                // Elbow close to the projection: the projection and picked point
                                // shift onto the elbow point. The branch starts at the elbow, the
                                // elbow is deleted, and a tee joins vPipe, branch and main.
                                if (cross.DistanceTo(projectPoint) < JtUnitConversion.MmToFoot(distance))
                                {
                                    Line connPipeToPipe = Line.CreateBound(projectPoint, cross);
                                    XYZ point1 = projectPoint + connPipeToPipe.Length * connPipeToPipe.Direction;
                                    projectPoint = point1;
                                    point1 = temp + connPipeToPipe.Length * connPipeToPipe.Direction;
                                    temp = point1;
                                    xyz1 = new XYZ(temp.X, temp.Y, xyz1.Z);
                                    tempLine = Line.CreateBound(projectPoint, temp);
                                    dir = tempLine.Direction;
                                    //要移动的点
                                    XYZ movePoint = null;
                                    double offWall = 0;
                                    foreach (Wall wall in walls)
                                    {
                                        Line wallLine = JtCurve.GetLine(JtElement.GetCurve(wall));
                                        wallLine = JtLine.UniteZ(wallLine, projectPoint.Z);
                                        if (JtLine.GetInterPoint(tempLine, wallLine) != null)
                                        {
                                            movePoint = JtLine.GetInterPoint(tempLine, wallLine);
                                            offWall = wall.Width / 2;
                                            break;
                                        }
                                    }
                                    if (movePoint != null)
                                    {
                                        endPoint = movePoint + (JtUnitConversion.MmToFoot(250) + offWall) * dir;
                                        connectorPipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, projectPoint, endPoint);
                                        WaterPipe.UpdateMepCurveDiameter(connectorPipe1, wide);//配置尺寸
                                        Doc.Delete(element.Id);
                                        Doc.Regenerate();
                                        if (vPipe != null && vPipe.Id != null)
                                        {
                                            FamilyInstance elbowInstance = MEPCurveLinkUtils.NewTeeFittingAuto(vPipe, connectorPipe1, handlePipe);
                                        }
                                    }
                                }
                                else
                                {
                                    // Elbow farther away: it is deleted and the main's near end is
                                    // stretched to the projection. The branch is elbowed onto the
                                    // main's new end, and vPipe is teed back into the main at that
                                    // point.
                                    Doc.Delete(element.Id);
                                    Connector tempConnector = null;
                                    if (connectors.First().Origin.DistanceTo(projectPoint) < connectors.Last().Origin.DistanceTo(projectPoint)) { tempConnector = connectors.First(); }
                                    else { tempConnector = connectors.Last(); }
                                    WaterPipe.MovePipeCon(handlePipe, tempConnector.Origin, projectPoint);
                                    tempLine = Line.CreateBound(projectPoint, temp);
                                    dir = tempLine.Direction;
                                    //要移动的点
                                    XYZ movePoint = null;
                                    double offWall = 0;
                                    foreach (Wall wall in walls)
                                    {
                                        Line wallLine = JtCurve.GetLine(JtElement.GetCurve(wall));
                                        wallLine = JtLine.UniteZ(wallLine, projectPoint.Z);
                                        if (JtLine.GetInterPoint(tempLine, wallLine) != null)
                                        {
                                            movePoint = JtLine.GetInterPoint(tempLine, wallLine);
                                            offWall = wall.Width / 2;
                                            break;
                                        }
                                    }
                                    if (movePoint != null)
                                    {
                                        endPoint = movePoint + (JtUnitConversion.MmToFoot(250) + offWall) * dir;
                                        connectorPipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, projectPoint, endPoint);
                                        WaterPipe.UpdateMepCurveDiameter(connectorPipe1, wide);
                                        WaterPipe.CreateElbowInstance(Doc, handlePipe, connectorPipe1, out StringBuilder catchMessage1, out StringBuilder catchMessage2);
                                        if (catchMessage1.Length > 0)
                                        {
                                            JtString.AddLine(catchMessage, catchMessage1);
                                        }
                                        if (catchMessage2.Length > 0)
                                        {
                                            JtString.AddLine(userMessage, catchMessage2);
                                        }
                                        Line toPipe1__1 = JtCurve.GetLine(JtElement.GetCurve(handlePipe));
                                        Line toPipe1__2 = JtCurve.GetLine(JtElement.GetCurve(vPipe));
                                        XYZ cross1 = JtLine.GetInterPoint(toPipe1__1, toPipe1__2, true);
                                        //要放入创建三通的Type选项中
                                        MEPCurve tempTee = null;
                                        MEPCurve tempComPipe = handlePipe;
                                        MEPCurve tempPipe = vPipe;
                                        FamilyInstance tempInstance = TestClass1.NewTeeFitting(Doc, ref tempComPipe,
                                            tempPipe, ref tempTee, projectPoint);
                                    }
                                }
                            }
                            else
                            {
                                JtString.AddLine(catchMessage, "连接点不是弯头，不符合逻辑" + mainConnector.Owner.Id);

                            }
                        }
                        else
                        {
                            JtString.AddLine(catchMessage, "该管道为连接，请检查" + mainConnector.Owner.Id);

                        }
                    }
                    else
                    {
                        JtString.AddLine(catchMessage, "没有找到距离接合器最近的连接点，请检查" + mainConnector.Owner.Id);
                    }
                }
                // endPoint is set only when a wall stop was found. A riser to the picked point's Z
                // and a horizontal pipe to the picked point then finish the branch.
                if (endPoint != null)
                {
                XYZ riserEnd = endPoint;
                riserEnd = JtXYZ.UniteZ(riserEnd, xyz1.Z);
                Pipe tempPipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, endPoint, riserEnd);
                WaterPipe.UpdateMepCurveDiameter(tempPipe1, wide);//配置尺寸
                WaterPipe.CreateElbowInstance(Doc, connectorPipe1, tempPipe1, out StringBuilder catchMessage11, out StringBuilder catchMessage21);
                if (catchMessage11.Length > 0)
                {
                    JtString.AddLine(catchMessage, catchMessage11);
                }
                if (catchMessage21.Length > 0)
                {
                    JtString.AddLine(userMessage, catchMessage21);
                }
                // Ends at xyz1, so end point 1 of the returned pipe is where
                // ConnectorCreationAndConnection places the connector.
                connectorPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, riserEnd, xyz1);
                WaterPipe.UpdateMepCurveDiameter(connectorPipe, wide);//配置尺寸
                WaterPipe.CreateElbowInstance(Doc, tempPipe1, connectorPipe, out StringBuilder catchMessage111, out StringBuilder catchMessage222);
                if (catchMessage111.Length > 0)
                {
                    JtString.AddLine(catchMessage, catchMessage111);
                }
                if (catchMessage222.Length > 0)
                {
                    JtString.AddLine(userMessage, catchMessage222);
                }
                }
            }
            return connectorPipe;
        }

        /// <summary>
        /// 垂直方向下落的方式
        /// </summary>
        /// <param name="turnDownPoint2"></param>
        /// <param name="connector"></param>
        /// <param name="firstLine"></param>
        /// <param name="pipeLevel"></param>
        /// <param name="firstPipe"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public Pipe TurningOperation(ref XYZ turnDownPoint2, Connector connector, Line firstLine, Level pipeLevel, Pipe firstPipe, Level level)
        {
            // Returns the new riser, or null when the drop point lies inside a room on pipeLevel.
            // turnDownPoint2 is set only when the riser is built.
            Pipe tempPipe = null;
            double wide = firstPipe.Diameter;
            ElementId pipeTypeId = WaterPipe.GetMEPCurveType(firstPipe, Doc).Id;
            ElementId systemTypeId = WaterPipe.GetMepSystemType(firstPipe, Doc).Id;
            // Example: if the open end is at X = 0 and firstLine points along +X, the drop is at
            // 300 mm on X, at the main's height.
            XYZ turnDountPoint1 = connector.Origin + trueDownDistance * firstLine.Direction;
            List<Room> rooms = JtRoom.GetVerticalRooms(Doc, turnDountPoint1);
            Room firstRoom = null;
            foreach (Room room in rooms)
            {
                Level tempLevel = room.Level;
                if (tempLevel.Id == pipeLevel.Id) { firstRoom = room; break; }
            }
            // Only when no room on the main's own level covers the drop point is the vertical pipe
            // built from main height down to zValue and teed into the main there.
            if (firstRoom == null || firstRoom.Id == null)
            {
                turnDownPoint2 = new XYZ(turnDountPoint1.X, turnDountPoint1.Y, zValue);
                tempPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id,
                    turnDountPoint1, turnDownPoint2);
                WaterPipe.UpdateMepCurveDiameter(tempPipe, wide);
                MEPCurve tempTee = null;
                MEPCurve tempComPipe = firstPipe;
                MEPCurve tempPipe1 = tempPipe;
                FamilyInstance tempInstance = TestClass1.NewTeeFitting(Doc, ref tempComPipe,
                    tempPipe1, ref tempTee, turnDountPoint1);
            }
            return tempPipe;
        }

        /// <summary>
        /// 用点击的点和给定的方向创建水泵接合器族实例，并连接给定的管道
        /// 返回创建的水泵接合器
        /// </summary>
        /// <param name="xyz1">点击的点</param>
        /// <param name="dir">水泵接合器的方向</param>
        /// <param name="waterPumpSymbol">水泵接合器族类型</param>
        /// <param name="checkValveSymbol">止回阀族类型</param>
        /// <param name="gateValveSymbol">闸阀阀族类型</param>
        /// <param name="connectorPipe">需要连接的管道</param>
        /// <param name="catchMessage">报错信息</param>
        /// <returns></returns>
        public FamilyInstance ConnectorCreationAndConnection(XYZ xyz1, XYZ dir, FamilySymbol waterPumpSymbol,
            FamilySymbol checkValveSymbol, FamilySymbol gateValveSymbol, Level level, ref Pipe connectorPipe
            , out StringBuilder catchMessage, int system = 0)
        {
            // Before calling, connectorPipe's end point 1 should be the connector location xyz1,
            // so connPoint and xyz1 coincide and valve spacing is measured from the connector.
            catchMessage = new StringBuilder();
            FamilyInstance myFamilyInstance = null;
            //水平管的生命端点
            XYZ connPoint = JtElement.GetCurve(connectorPipe).GetEndPoint(1);
            //直径
            double wide = connectorPipe.Diameter;
            //查找管道
            List<Pipe> pipes = new List<Pipe> { connectorPipe };
            //创建水泵接合器族
            myFamilyInstance = WaterFamilyInstance.CreateInstance(Doc, xyz1, waterPumpSymbol, level);
            Connector connect1 = null;
            double offset = 0;
            foreach (Connector connector
                in myFamilyInstance.MEPModel.ConnectorManager.Connectors)
            {
                connect1 = connector;
                break;
            }
            //计算偏移量
            offset = connect1.Origin.DistanceTo(xyz1);
            JtElement.GetParameter(myFamilyInstance, "偏移").Set(offset);
            //计算角度
            XYZ closeHandle = myFamilyInstance.HandOrientation;
            // The instance is rotated about a vertical axis through xyz1 by the angle
            // JtXYZ.GetAngle returns between dir and HandOrientation, so the instance is aligned
            // with dir.
            double angle = JtXYZ.GetAngle(dir, closeHandle, true);
            //开始旋转
            ElementTransformUtils.RotateElement(Doc, myFamilyInstance.Id,
                   Line.CreateBound(xyz1, new XYZ(xyz1.X, xyz1.Y, xyz1.Z + 1)), JtUnitConversion.AngleToRadian(angle));
            Connector connectorOne = null, connectorOne1 = null;
            //公称直径
            JtElement.GetParameter(myFamilyInstance.Symbol, "公称直径").Set(wide);
            //更改之后重新生成文档
            Doc.Regenerate();
            foreach (Connector connector
                in myFamilyInstance.MEPModel.ConnectorManager.Connectors)
            { if (JtXYZ.IsEqual(connector.Origin, xyz1)) { connectorOne = connector; break; } }
            foreach (Connector connector1
                in connectorPipe.ConnectorManager.Connectors)
            {
                if (JtXYZ.IsEqual(connector1.Origin, xyz1))
                {
                    connectorOne1 = connector1;
                    break;
                }
            }
            // The join is made only if both the connector and the pipe expose a connector at xyz1.
            // Otherwise the instance stays unjoined and no message is added.
            if (connectorOne != null && connectorOne.Origin != null && connectorOne1 != null && connectorOne1.Origin != null)
            {
                connectorOne.ConnectTo(connectorOne1);
            }
            //创建止回阀
            dir = dir.Negate();
            XYZ co = JtElement.GetCurve(connectorPipe).GetEndPoint(0);

            // The check valve sits 240 mm from the connector. InsertHPipeValve splits the pipe
            // around it and returns the other piece, so pipes holds both pieces.
            XYZ xyz2 = connPoint + JtUnitConversion.MmToFoot(240) * dir;
            //创建止回阀族类型的实例
            FamilyInstance checkValve = WaterFamilyInstance.CreateInstance(Doc, xyz2, checkValveSymbol, level);
            //计算角度
            XYZ closeHandle1 = checkValve.HandOrientation;
            double angle1 = JtXYZ.GetAngle(dir, closeHandle1, true);
            //开始旋转
            ElementTransformUtils.RotateElement(Doc, checkValve.Id,
                   Line.CreateBound(xyz2, new XYZ(xyz2.X, xyz2.Y, xyz2.Z + 1)), JtUnitConversion.AngleToRadian(angle1));
            MEPCurve tempPipe = PipeUtils.InsertHPipeValve(connectorPipe, Doc, checkValve, true);
            pipes.Clear();
            pipes.Add(tempPipe as Pipe);
            pipes.Add(connectorPipe);
            // Sprinkler only: a 200 mm vertical pipe rises from the point 650 mm back, into a
            // safety valve. The segment holding that point is found first, because the check valve
            // has already split the pipe.
            if (system == 1)
            {
                #region
                XYZ xyz4 = connPoint + JtUnitConversion.MmToFoot(650) * dir;
                Pipe cPipe = null;
                foreach (Pipe pipe in pipes)
                {
                    Line tempPipe1 = JtCurve.GetLine(JtElement.GetCurve(pipe));
                    if (JtXYZ.IsInLine(xyz4, tempPipe1, false)) { cPipe = pipe; break; }
                }
                if (cPipe != null && cPipe.Id != null)
                {
                    //创建安全阀
                    FamilySymbol safetyValve = null;
                    //激活
                    using (SubTransaction subTransaction = new SubTransaction(Doc))
                    {
                        subTransaction.Start();
                        safetyValve = WaterFamilySymbol.GetSymbolByCategory
                       (Doc, BuiltInCategory.OST_PipeAccessory, "安全阀");
                        if (!safetyValve.IsActive)
                            safetyValve.Activate();
                        Doc.Regenerate();
                        subTransaction.Commit();
                    }

                    XYZ xyz5 = new XYZ(xyz4.X, xyz4.Y, xyz4.Z + JtUnitConversion.MmToFoot(200));
                    //管道类型
                    ElementId sysTypeId = WaterPipe.GetMEPCurveType(cPipe, Doc).Id;
                    //管道系统类型
                    ElementId temSystemTypeId = WaterPipe.GetMepSystemType(cPipe, Doc).Id;
                    //创建从水平管道到安全阀的管道
                    Pipe nSafetyValvePipe = Pipe.Create(Doc, temSystemTypeId, sysTypeId, level.Id, xyz4, xyz5);
                    WaterPipe.UpdateMepCurveDiameter(nSafetyValvePipe, cPipe.Diameter);
                    MEPCurve tempTee = null;
                    MEPCurve tempComPipe = cPipe;
                    MEPCurve tempPipe1 = nSafetyValvePipe;
                    FamilyInstance tempInstance = TestClass1.NewTeeFitting(Doc, ref tempComPipe,
                        tempPipe1, ref tempTee, xyz4);
                    // The list is rebuilt to hold both pieces NewTeeFitting leaves through its ref
                    // arguments, so the gate valve search below scans current segments.
                    if (pipes.Contains(tempComPipe as Pipe))
                    {
                        pipes.Remove(tempComPipe as Pipe);
                    }
                    else
                    {
                        pipes.Remove(tempTee as Pipe);
                    }
                    pipes.Add(tempComPipe as Pipe);
                    pipes.Add(tempTee as Pipe);

                    FamilyInstance newInstance = WaterFamilyInstance.CreateInstance(Doc, xyz5,
                        safetyValve, level);
                    Connector connector0 = null;
                    foreach (Connector ref0 in nSafetyValvePipe.ConnectorManager.Connectors)
                    {
                        if (JtXYZ.IsEqual(ref0.Origin, xyz5)) { connector0 = ref0; break; }
                    }
                    if (connector0 != null && connector0.Origin != null)
                    {
                        Connector connector1 = null;
                        foreach (Connector connector in newInstance.MEPModel.ConnectorManager.Connectors)
                        {
                            if (JtXYZ.IsEqual(connector.Origin, connector0.Origin))
                            { connector1 = connector; break; }
                        }
                        if (connector1 != null && connector1.Origin != null)
                        {
                            connector1.ConnectTo(connector0);
                        }
                    }
                }
                else
                {
                    JtString.AddLine(catchMessage, "没有找到该点位所适合的管子");
                }
                #endregion
            }


            XYZ direcyXyz5 = null;
            // The gate valve sits 700 mm from the connector for hydrants and 1100 mm for
            // sprinklers. The sprinkler order is therefore check valve 240, safety valve 650, gate
            // valve 1100.
            if (system == 0) { direcyXyz5 = connPoint + JtUnitConversion.MmToFoot(700) * dir; }
            else { direcyXyz5 = connPoint + JtUnitConversion.MmToFoot(1100) * dir; }

            Pipe applePoint = null;
            //水平管的引出点
            foreach (Pipe pipe in pipes)
            {
                Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));
                if (JtXYZ.IsInLine(direcyXyz5, line, false))
                {
                    applePoint = pipe;
                    break;
                }
            }
            if (applePoint != null && applePoint.Id != null)
            {
                FamilyInstance themeXyz = WaterFamilyInstance.CreateInstance(Doc, direcyXyz5,
                    gateValveSymbol, level);
                closeHandle = themeXyz.HandOrientation;
                angle = JtXYZ.GetAngle(dir, closeHandle, true);
                //开始旋转
                ElementTransformUtils.RotateElement(Doc, themeXyz.Id,
                       Line.CreateBound(direcyXyz5,
                           new XYZ(direcyXyz5.X, direcyXyz5.Y, direcyXyz5.Z + 1)),
                       JtUnitConversion.AngleToRadian(angle));
                // The gate valve is inserted into connectorPipe, and the list is updated with the
                // split result.
                tempPipe = PipeUtils.InsertHPipeValve(connectorPipe,
                    Doc, themeXyz, true);
                if (pipes.Contains(tempPipe as Pipe)) { pipes.Remove(tempPipe as Pipe); }
                else { pipes.Remove(connectorPipe); }
                pipes.Add(connectorPipe);
                pipes.Add(tempPipe as Pipe);
            }
            else
            {
                JtString.AddLine(catchMessage, "没有找到该点位所适合的管子");
            }
            // The ref pipe is reset to the segment whose start equals connPoint. If none matches,
            // the caller keeps the pipe it passed in.
            foreach (Pipe pipe in pipes)
            {
                XYZ start = JtElement.GetCurve(pipe).GetEndPoint(0);
                if (JtXYZ.IsEqual(start, connPoint))
                {
                    connectorPipe = pipe;
                    break;
                }
            }
            return myFamilyInstance;
        }

        /// <summary>
        /// Returns the owner of the last connected connector whose owner differs from this
        /// connector's owner, or null when nothing else is attached.
        /// </summary>
        public Element ReturnAllfElement(Connector connector)
        {
            Element result = null;
            Element myElement = connector.Owner;
            // Reference connector, list all connected
            foreach (Connector ref0 in connector.AllRefs)
            {
                if (myElement.Id == ref0.Owner.Id) continue;
                else
                {
                    result = ref0.Owner;
                }
            }
            return result;
        }

        #endregion
    }
}
