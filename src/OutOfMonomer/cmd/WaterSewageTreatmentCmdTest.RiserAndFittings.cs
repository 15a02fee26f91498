/*
 * Builds the drainage connections for a set of rooms on a level, starting from a given pipe. If
 * that pipe passes IsHorizontal_Kz, a vertical riser is drawn from its first endpoint to a
 * level-based height and joined to it with an elbow, and the riser becomes the pipe used
 * afterward. Helper commands then add cleanouts, floor drains and horizontal sewage pipes. If the
 * pipe still has a free end, it is joined to a matching horizontal pipe in the room. Kitchens get
 * a sink-to-trap-to-pipe chain, other rooms go to an equipment connection step, and pipe diameters
 * are calculated last. Every helper message is merged into the two out builders.
 */
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using System.Collections.Generic;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using System.Linq;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.ResidentialWaterMonomer.BuildPath;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    /// <summary>
    /// 给排水建筑体量程序
    /// </summary>
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {
        /// <summary>
        /// 竖着得管子接口
        /// </summary>
        public static void FollowUpMethod(List<Room> rooms, Level level, Pipe pipe, out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            // Both builders are created before any branch, so callers always receive non-null
            // builders even when nothing is drawn.
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // 绘制立管
            if (MepCurveCheck.IsHorizontal_Kz(pipe))
            {
                using (var t = new Transaction(Doc, "创建立管"))
                {
                    t.Start();
                    // The riser keeps the horizontal pipe's first endpoint in plan and changes
                    // only its height.
                    var pt1 = pipe.GetCurve().GetLine().GetEndPoint(0);
                    XYZ pt2 = null;
                    // Only the first room decides kitchen or not, so rooms must be non-empty or
                    // First throws. Example: for a level at 3000 mm, a kitchen riser ends at 3150
                    // mm and any other room's riser ends at 2600 mm, converted to feet by
                    // MmToFoot.
                    if (rooms.First().IsKitchen())
                    {
                        pt2 = new XYZ(pt1.X, pt1.Y, level.Elevation + 150.MmToFoot());
                    }
                    else
                    {
                        pt2 = new XYZ(pt1.X, pt1.Y, level.Elevation - 400.MmToFoot());
                    }
                    // The riser reuses the pipe type and piping system type of the source pipe, so
                    // both belong to the same system.
                    var newPipeType = pipe.GetMEPCurveType(Doc).Id;
                    var newPipingSystemType = pipe.GetMepSystemType(Doc).Id;
                    // The riser is skipped when its two ends are within 0.001 ft of each other,
                    // which avoids creating a zero-length pipe when the start point is already at
                    // the target height.
                    if (pt2.DistanceTo(pt1) > 0.001)
                    {
                        // The riser runs from pt2 to pt1, so its end at pt1 meets the horizontal
                        // pipe where the elbow is placed.
                        var newPipe = Pipe.Create(Doc, newPipingSystemType, newPipeType, level.Id, pt2, pt1);
                        // The riser diameter is fixed by 100d.ToFoot() rather than copied from the
                        // source pipe.
                        newPipe.UpdateMepCurveDiameter(100d.ToFoot());
                        //最上端接弯头
                        var elbow = WaterPipe.CreateElbowInstance(Doc, newPipe, pipe, out var errorMsg, out var userMsg);
                        if (errorMsg.Length > 0)
                            errorMessage.AddLine(errorMsg);
                        if (userMsg.Length > 0)
                            userMessage.AddLine(userMsg);
                        // From here on, every step works on the riser. If no riser was drawn, the
                        // original pipe is kept.
                        pipe = newPipe;
                    }

                    // The riser is committed before the helper commands run, so they can find it
                    // in the document.
                    t.Commit(); 
                }
            }

            // 在有管子时，找到管子附件点	                         
            if (pipe != null && pipe.Id != null)
            {
                // 横管上绘制地漏
                new CreateCleanoutL().CreateCleanoutMethod(Doc, rooms, level, out var errorMessage1, out var userMessage1);
                // Each helper writes its own builders, which are appended to the caller's only
                // when they hold text.
                if (errorMessage1.Length > 0)
                    errorMessage.AddLine(errorMessage1);
                if (userMessage1.Length > 0)
                    userMessage.AddLine(userMessage1);

                // Unlike the cleanout step, the floor drain step receives the current pipe (riser
                // or original) as an argument.
                new CreatePipes.cmd.CreateFloorDrainCmd().CreateFloorDrainMethod(Doc, rooms, level, out errorMessage1, out userMessage1, pipe);
                if (errorMessage1.Length > 0)
                    errorMessage.AddLine(errorMessage1);
                if (userMessage1.Length > 0)
                    userMessage.AddLine(userMessage1);

                var errorMessageOfLower = new StringBuilder();
                var userMessageOfLower = new StringBuilder();
                // 绘制横管
                try
                {
                    // An exception from the horizontal pipe step is shown and swallowed, so the
                    // remaining steps still run.
                    new CreateHorizontalSewagePipeCmd().HorizontalPipeMethod(Doc, rooms, level, out errorMessageOfLower, out userMessageOfLower, pipe);
                    if (errorMessageOfLower.Length > 0)
                        errorMessage.AddLine(errorMessageOfLower);
                    if (userMessageOfLower.Length > 0)
                        userMessage.AddLine(userMessageOfLower);
                }
                catch (System.Exception ex)
                {
                    ex.ShowExceptionMessage();
                }                

                // This plan view is reused below to collect the room's elements for both the pipe
                // search and the sink search.
                var view = level.GetViewPlan(Doc, null, "给排水建模");

                // These are the elements found inside the first room's boundary, used in the
                // search for a pipe to join to a free end.
                var topRoomElms = ConnectionSewagePipeCmd.PipeInsideTheRoomBoundary(rooms.First(), Doc, view);

                // The pipe counts as unconnected if any one of its connectors is not connected.
                var isConnected = true;
                foreach (Connector connector in pipe.ConnectorManager.Connectors)
                {
                    if (!connector.IsConnected)
                        isConnected = false;
                }

                if (!isConnected)
                {
                    Pipe topWaterPipe = null;
                    // The point taken from the pipe's curve is moved to each candidate's Z and
                    // projected onto that candidate's line.
                    var evalue = pipe.GetCurve().GetEvaluate();
                    foreach (Element elem in topRoomElms)
                    {
                        if (elem is Pipe topElemPipe)
                        {
                            if (!MepCurveCheck.IsHorizontal_Kz(topElemPipe))
                                continue;
                            // Only pipes whose 系统类型 value contains W or w are kept as candidates.
                            if (!topElemPipe.GetParameter("系统类型").AsValueString().Contains("W") && !topElemPipe.GetParameter("系统类型").AsValueString().Contains("w"))
                                continue;
                            var topElemPipeLine = topElemPipe.GetCurve().GetLine();
                            evalue = evalue.UniteZ(topElemPipeLine.GetEndPoint(0).Z);
                            var project = evalue.GetProject(topElemPipeLine);
                            // A candidate is chosen only when IsInLine with false fails and
                            // IsInLine with true succeeds. The first candidate that meets this
                            // ends the search.
                            var isInLine = project.IsInLine(topElemPipeLine, false);
                            if (!isInLine)
                            {
                                isInLine = project.IsInLine(topElemPipeLine, true);
                                if (isInLine)
                                {
                                    topWaterPipe = topElemPipe;
                                    break;
                                }
                            }
                        }
                    }
                    if(topWaterPipe != null && topWaterPipe.Id != null)
                    {
                        using(var t = new Transaction(Doc,"创建"))
                        {
                            t.Start();
                            var line1 = pipe.GetCurve().GetLine();
                            var line2 = topWaterPipe.GetCurve().GetLine();
                            // The two lines are intersected, and an elbow is made only if one of
                            // the pipe's own connectors sits at that point. Otherwise the
                            // transaction commits with no change.
                            var intePt = line1.GetInterPoint(line2);
                            var isLineUp = false;
                            foreach(Connector connector in pipe.ConnectorManager.Connectors)
                            {
                                if (connector.Origin.IsEqual(intePt))
                                    isLineUp = true;
                            }
                            if (isLineUp)
                            {
                                var elbowTop = WaterPipe.CreateElbowInstance(Doc, pipe, topWaterPipe, out var errorMsgElbowTop, out var userMsgElbwoTop);
                                if (errorMsgElbowTop.Length > 0)
                                    errorMessage.AddLine(errorMsgElbowTop);
                                if (userMsgElbwoTop.Length > 0)
                                    errorMessage.AddLine(userMsgElbwoTop);
                            }
                                
                            t.Commit();
                        }
                    }
                }

                // 连接水槽或者地漏
                var errorMsg = new StringBuilder();
                var userMsg = new StringBuilder();

                // For a kitchen, the sink is linked by hand to the nearest horizontal pipe. Any
                // other room is left to PipingEquipmentConnection.
                if (rooms.First().IsKitchen())
                {
                    FamilyInstance symbolInstance = null;
                    var n = level.GetTopLevel(Doc).Elevation - level.Elevation;
                    // The first family instance whose 族 value contains 水槽 is taken as the sink.
                    // Later matches are ignored.
                    var roomElems = TestClass1.GetRoomElems(rooms.First(), Doc, view);
                    foreach (Element elem in roomElems)
                    {
                        if (elem is FamilyInstance fi)
                        {
                            var fiFamily = fi.GetParameter("族").AsValueString();
                            if (fiFamily.Contains("水槽"))
                            {
                                symbolInstance = fi;
                                break;
                            }
                        }
                    }
                    if (symbolInstance == null || symbolInstance.Id == null)
                    {
                        // Without a sink, no trap is placed, and processing moves on to the
                        // diameter step.
                        errorMessage.AddLine("厨房内没有水槽，请检查");
                    }
                    else
                    {
                        var isCreateFamily = true;
                        // The trap family is loaded from the program's family library. A load
                        // error is recorded but does not stop the lookup of the symbol by category
                        // and name.
                        JtFamily.Load(Doc, "180°S型存水弯", $"{BPath.ProgramPath}\\FamilyLib\\2018\\ConnectionSewagePipeFamily\\180°S型存水弯.rfa", out var error1);
                        if (error1.Length > 0)
                            errorMessage.AddLine(error1);
                        var symbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "180°S型存水弯");
                        // Revit requires a symbol to be active before instances of it are placed,
                        // so activation is committed in its own transaction first.
                        using (var t = new Transaction(Doc, "激活族"))
                        {
                            t.Start();
                            if (!symbol.IsActive)
                                symbol.Activate();
                            t.Commit();
                        }

                        using (var t = new Transaction(Doc, "创建管道"))
                        {
                            t.Start();
                            // The room's pipes are collected again because the earlier steps have
                            // added pipes since the first search.
                            var topRoomElmsOfPipe = ConnectionSewagePipeCmd.PipeInsideTheRoomBoundary(rooms.First(), Doc, view);
                            var levelOfRoom = rooms.First().Level;
                            var pipes = new List<Pipe>();
                            foreach (Element elem in topRoomElmsOfPipe)
                            {
                                if (!(elem is Pipe topElemPipe))
                                    continue;
                                if (!topElemPipe.GetParameter("系统类型").AsValueString().Contains("W") && !topElemPipe.GetParameter("系统类型").AsValueString().Contains("w"))
                                    continue;
                                // Candidates must pass IsHorizontal and reference the room's own
                                // level through 参照标高. This filter uses a different horizontality
                                // check than the one used for the riser.
                                var idLevel = topElemPipe.GetParameter("参照标高").AsElementId();
                                var isH = MepCurveCheck.IsHorizontal(topElemPipe);
                                if (idLevel == levelOfRoom.Id && isH)
                                {
                                    pipes.Add(topElemPipe);
                                }
                            }
                            Connector connector1 = null;
                            // The first connector on the sink with the Sanitary system type is the
                            // start of the chain.
                            foreach (Connector connector in symbolInstance.MEPModel.ConnectorManager.Connectors)
                            {
                                if (connector.PipeSystemType == PipeSystemType.Sanitary)
                                {
                                    connector1 = connector;
                                    break;
                                }
                            }
                            // TheNearestPipe picks, from the filtered list, the pipe the trap
                            // chain will drain into.
                            var sewagePipe = new ConnectionSewagePipeCmd().TheNearestPipe(connector1, pipes, out var errorMsg1, out var userMsg1);
                            if (errorMsg1.Length > 0)
                                errorMessage.AddLine(errorMsg1);
                            if (userMsg1.Length > 0)
                                userMessage.AddLine(userMsg1);
                            if (sewagePipe != null && sewagePipe.Id != null)
                            {
                                var isCreate = true;

                                var typeId = sewagePipe.GetMEPCurveType(Doc).Id;
                                var systemTypeId = sewagePipe.GetMepSystemType(Doc).Id;
                                var line = sewagePipe.GetCurve().GetLine();
                                var orginOfConnector = connector1.Origin;

                                // A 100 mm vertical stub drops from the sink connector. For
                                // example, a connector at 900 mm gives a stub end at 800 mm.
                                var endPt = new XYZ(orginOfConnector.X, orginOfConnector.Y, orginOfConnector.Z - 100.MmToFoot());
                                // This Pipe.Create overload starts the stub at the sink connector.
                                // The system type is then set to match the sewage pipe.
                                var heightPipe = Pipe.Create(Doc, typeId, levelOfRoom.Id, connector1, endPt);
                                heightPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(systemTypeId);

                                Connector connector6 = null;
                                // The stub's free end is found as the connector lying at endPt,
                                // and the trap inlet is attached to it.
                                foreach (Connector connector in heightPipe.ConnectorManager.Connectors)
                                {
                                    if (!connector.Origin.IsEqual(endPt))
                                        continue;
                                    connector6 = connector;
                                    break;
                                }

                                // 计算S弯的高度              
                                var levelElevation = levelOfRoom.Elevation;
                                // The trap position keeps the stub end's plan position, with Z
                                // taken relative to the room level's elevation. For example, a
                                // stub end at 3800 mm on a 3000 mm level gives 800 mm. This point
                                // is passed together with the level to CreateInstance.
                                var z2 = new XYZ(endPt.X, endPt.Y, endPt.Z - levelElevation);
                                FamilyInstance sInstance = null;
                                // The placement and sizing are grouped in a subtransaction inside
                                // the open pipe transaction.
                                using (var trans = new SubTransaction(Doc))
                                {
                                    trans.Start();
                                    sInstance = WaterFamilyInstance.CreateInstance(Doc, z2, symbol, levelOfRoom);
                                    // The trap's 公称直径 is set to the sink connector's diameter
                                    // (radius × 2).
                                    sInstance.GetParameter("公称直径").Set(connector1.Radius * 2);
                                    trans.Commit();
                                }

                                // The document is regenerated so the trap's connector origins
                                // reflect its placement and new size before they are compared.
                                Doc.Regenerate();

                                foreach (Connector connector in sInstance.MEPModel.ConnectorManager.Connectors)
                                {
                                    // Positions are matched in plan only, rounded to two decimal
                                    // feet, because z2 holds a relative Z. The matching trap
                                    // connector becomes the inlet joined to the stub.
                                    if (System.Math.Round(connector.Origin.X, 2) == System.Math.Round(z2.X, 2) && System.Math.Round(connector.Origin.Y, 2) == System.Math.Round(z2.Y, 2))
                                    {
                                        connector.ConnectTo(connector6);
                                        break;
                                    }
                                }

                                Doc.Regenerate();

                                var connectorss = sInstance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                var connectors1 = connectorss.First();
                                var connectors2 = connectorss.Last();
                                var origin11 = connectors1.Origin;
                                origin11 = origin11.UniteZ(orginOfConnector.Z);
                                var origin22 = connectors2.Origin;
                                origin22 = origin22.UniteZ(orginOfConnector.Z);
                                var height = origin11.DistanceTo(origin22);
                                XYZ connectorSymbol = null;
                                if (System.Math.Round(origin22.X, 2) == System.Math.Round(orginOfConnector.X, 2) && System.Math.Round(origin22.Y, 2) == System.Math.Round(orginOfConnector.Y, 2))
                                {
                                    connectorSymbol = origin22;
                                }
                                else
                                {
                                    connectorSymbol = origin11;
                                }
                                Connector connectorSyboml2 = null;
                                foreach (Connector connector2 in sInstance.MEPModel.ConnectorManager.Connectors)
                                {
                                    // The trap outlet is the connector that is not at z2 in plan.
                                    if (System.Math.Round(connector2.Origin.X, 2) == System.Math.Round(z2.X, 2) && System.Math.Round(connector2.Origin.Y, 2) == System.Math.Round(z2.Y, 2))
                                        continue;
                                    // The first trap connector that is not the inlet becomes the
                                    // outlet.
                                    connectorSyboml2 = connector2;
                                    break;
                                }

                                // The drop pipe's lower end sits directly under the trap outlet,
                                // at the height of a point taken from the sewage pipe's curve.
                                var endPt2 = new XYZ(connectorSyboml2.Origin.X, connectorSyboml2.Origin.Y, line.GetEvaluate().Z);

                                // The drop pipe gets the same type and system type as the sewage
                                // pipe and the sink connector's diameter, so the pipe and trap
                                // sizes agree.
                                var endPipe = Pipe.Create(Doc, typeId, levelOfRoom.Id, connectorSyboml2, endPt2);
                                endPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(systemTypeId);
                                endPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(connector1.Radius * 2);

                                var orgin3 = sewagePipe.GetCurve().GetEndPoint(0);
                                // If the sewage pipe's first endpoint is not already at the bottom
                                // of the drop, MovePipeCon moves it there so the elbow can join
                                // the two pipes at one point.
                                if (!orgin3.IsEqual(endPt2))
                                {
                                    sewagePipe.MovePipeCon(orgin3, endPt2);
                                }

                                // The elbow joins the vertical drop to the sewage pipe and
                                // completes the chain from sink to trap to pipe.
                                var elbow = WaterPipe.CreateElbowInstance(Doc, endPipe, sewagePipe, out var errorMsg2, out var userMsg2);
                                if (errorMsg2.Length > 0)
                                    errorMessage.AddLine(errorMsg2);
                                if (userMsg2.Length > 0)
                                    errorMessage.AddLine(userMsg2);
                                isCreate = false;
                            }
                            else
                            {

                                // The room id is included in the message so the kitchen without a
                                // usable pipe can be found.
                                errorMessage.AddLine($"没有找到厨房内最近得管子{rooms.First().Id}");
                            }                                

                            t.Commit();
                        }
                    }    
                }
                else
                {
                    // For non-kitchen rooms, all rooms are passed to PipingEquipmentConnection,
                    // which fills errorMsg and userMsg directly. In the kitchen branch, those
                    // builders stay empty.
                    new ConnectionSewagePipeCmd().PipingEquipmentConnection(Doc, rooms, out errorMsg, out userMsg);
                }
                // Messages from the equipment connection step are merged here. For kitchens this
                // adds nothing.
                if (errorMsg.Length > 0)
                    errorMessage.AddLine(errorMsg);
                if (userMsg.Length > 0)
                    userMessage.AddLine(userMsg);
                // 计算管道管径
                new ComputePipeDiameters.cmd.CalculationByFirstFloorCmd().MainMethodOfCalculation(rooms.First(), pipe, out var errorMeassageOfDiameter, out var userMessageOfDiameter);
                // Diameters are calculated from the first room and the current pipe, and their
                // messages are merged last.
                if (errorMeassageOfDiameter.Length > 0)
                    errorMessage.AddLine(errorMeassageOfDiameter);
                if (userMessageOfDiameter.Length > 0)
                    userMessage.AddLine(userMessageOfDiameter);                
            }
        }
    }
}
