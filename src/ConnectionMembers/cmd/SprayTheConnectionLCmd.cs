/*
 * Connects free sprinkler heads in the active view to nearby sprinkler branch pipes. DoWork fills
 * the pipes and families fields, then runs connection inside one transaction group. For each free
 * head, connection picks a pipe with TheNearestPipe. If the head sits directly over that pipe in
 * plan it calls OnLine, which builds one drop pipe; otherwise it calls NoOnLine, which builds a
 * short riser plus a horizontal run. Both join to the branch with a tee or an elbow, add any piece
 * split off by a tee back into the shared pipes list, and record problems in errorMessage and
 * userMessage, which ExportMessage logs and shows at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.LogHelper;

namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    /// <summary>
    /// Manual mode lets the command open its own transaction group, transactions and
    /// subtransactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SprayTheConnectionLCmd : YjBaseCommand
    {
        /// <summary>
        /// ExportMessage writes the collected technical errors to this log.
        /// </summary>
        DebugLog errorLog = new DebugLog("喷淋", SoftWareType.日志文件);
        /// <summary>
        /// Holds technical details from caught exceptions; it goes only to errorLog and is never
        /// shown to the user.
        /// </summary>
        StringBuilder errorMessage = new StringBuilder();
        /// <summary>
        /// Holds text for the user. The whole run appends to this one builder, and ExportMessage
        /// shows it in a single dialog.
        /// </summary>
        StringBuilder userMessage = new StringBuilder();

        /// <summary>
        /// connection receives this same list, so pieces added by OnLine and NoOnLine after a tee
        /// become candidates for later heads.
        /// </summary>
        List<Pipe> pipes = new List<Pipe>();
        List<FamilyInstance> families = new List<FamilyInstance>();


        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region 初始化

            try
            {
                // A pipe in the active view is a candidate only if its system type text contains
                // 喷淋 and its diameter text contains 25 or 32; the test runs on the displayed value
                // strings.
                List<Pipe> allPipes = JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                 .ToList();

                foreach (Pipe item in allPipes)
                {
                    if (item.GetParameter("系统类型").AsValueString().Contains("喷淋"))
                    {
                        if (item.GetParameter("直径").AsValueString().Contains("25") || item.GetParameter("直径").AsValueString().Contains("32"))
                        {
                            pipes.Add(item);
                        }
                    }
                }
                // Sprinklers are also taken only from the active view.
                families = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_Sprinklers, Doc.ActiveView.Id)
                  .ToList();
            }
            catch (Exception ex)
            {
                // If collection fails part way, the lists keep what was gathered and the run
                // continues with them.
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("初始化出错");
            }
            #endregion

            // Assimilate merges every transaction made by connection into one undo step named
            // 连接弯头.
            using (TransactionGroup transGroup = new TransactionGroup(Doc, "连接弯头"))
            {
                transGroup.Start();
                connection(pipes, families);
                transGroup.Assimilate();
            }
            // Messages are reported after the group closes, and the command returns Succeeded even
            // when heads failed.
            ExportMessage();
            return Result.Succeeded;
        }
        /// <summary>
        /// 连接方法
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="families"></param>
        public void connection(List<Pipe> pipes, List<FamilyInstance> families)
        {
            // Keeps the missing-pipe message to one entry per run, however many heads lack a pipe.
            bool noPipeReported = false;
            // One try covers the whole loop, so an exception escaping a head ends processing of
            // all remaining heads. A sprinkler with no connectors, which leaves connector null, is
            // one such case.
            try
            {
                foreach (FamilyInstance family in families)
                {
                    //通过燕子组获取燕子组连接件
                    ConnectorSet cons = family.MEPModel.ConnectorManager.Connectors;
                    Connector connector = null;
                    // The loop keeps the last connector in the set, so each head is treated as
                    // having a single connector.
                    foreach (var item in cons)
                    {
                        connector = item as Connector;
                    }
                    // Heads already connected are skipped, so running the command again only
                    // handles heads that are still free.
                    if (!connector.IsConnected)
                    {
                        //燕子组坐标点
                        XYZ nozzleXYZ = connector.Origin;
                        //映射点
                        Pipe mostClosePipe = null;
                        double mostClosePipeClose = double.MaxValue;
                        XYZ mappingXYZ = null;
                        Line pipeLine = null;

                        //寻找最近管道使用z=0比较
                        StringBuilder catchMessage, userMessage;
                        // The search compares positions in plan (z = 0), not in 3D.
                        mostClosePipe = TheNearestPipe(connector, pipes, out catchMessage, out userMessage);
                        errorMessage.Append(catchMessage); this.userMessage.Append(userMessage);
                        // A head with no branch to join stays unconnected; the user is told once and
                        // the other heads are still handled.
                        if (mostClosePipe == null)
                        {
                            if (!noPipeReported)
                            {
                                this.userMessage.AddLine("循环喷头出错");
                                noPipeReported = true;
                            }
                            continue;
                        }
                        // Projects the head's 3D origin onto the chosen pipe's line; the later
                        // IsInLine checks decide whether this point falls on the pipe segment
                        // itself.
                        pipeLine = mostClosePipe.GetCurve().GetLine();
                        mappingXYZ = nozzleXYZ.GetProject(pipeLine);
                        //得到管道的直径，管道类型，系统类型
                        ElementId pipeTypeId = mostClosePipe.GetMEPCurveType(Doc).Id;
                        // The new pipes copy the branch's pipe type and system type.
                        ElementId pipeSysTypeId = mostClosePipe.GetMepSystemType(Doc).Id;
                        XYZ xYZA = mappingXYZ.UniteZ(0);
                        XYZ xYZB = nozzleXYZ.UniteZ(0);


                        // Equal flattened points mean the head is straight above or below the
                        // pipe. For example, a head at (10, 5, 9) over a projection at (10, 5, 10)
                        // gives (10, 5, 0) twice, so OnLine drops one vertical pipe; any plan
                        // offset beyond the 0.001 tolerance goes to NoOnLine.
                        if (xYZA.IsEqual(xYZB, 0.001))
                        {
                            OnLine(pipeTypeId, pipeSysTypeId, mappingXYZ, connector, mostClosePipe, pipeLine);
                        }
                        else
                        {
                            NoOnLine(pipeTypeId, pipeSysTypeId, mappingXYZ, nozzleXYZ, connector, mostClosePipe, pipeLine);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Reached only by errors outside the two builders, which catch their own
                // exceptions.
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("循环喷头出错");
            }
        }

        /// <summary>
        /// Builds one straight pipe from the head's connector to the projection point and joins it
        /// to the branch, all in a single transaction. The new pipe uses the branch's pipe type and
        /// the active view's level.
        /// </summary>
        public void OnLine(ElementId pipeTypeId, ElementId pipeSysTypeId, XYZ mappingXYZ, Connector connector, Pipe pipe, Line pipeLine)
        {
            Pipe addPipe = null;
            try
            {
                using (Transaction transaction = new Transaction(Doc, "创建"))
                {
                    transaction.Start();
                    addPipe = Pipe.Create(Doc, pipeTypeId, Doc.ActiveView.GenLevel.Id, connector, mappingXYZ);
                    //根据燕子组类型设置管道类型
                    addPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeSysTypeId);
                    //当映射点不在管道上建立弯头
                    if (!mappingXYZ.IsInLine(pipeLine))
                    {
                        // If the elbow throws, the subtransaction is disposed without commit,
                        // while the outer transaction still commits the drop pipe.
                        try
                        {
                            using (SubTransaction sub = new SubTransaction(Doc))
                            {
                                sub.Start();
                                StringBuilder elbowError, elbowUser;
                                WaterPipe.CreateElbowInstance(Doc, addPipe, pipe, out elbowError, out elbowUser);
                                if (elbowError.Length > 0)
                                {
                                    errorMessage.AddLine(elbowError);
                                }
                                if (elbowUser.Length > 0)
                                {
                                    userMessage.AddLine(elbowUser);
                                }
                                sub.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            errorMessage.AddLine(ex.ExceptionMessage());
                            userMessage.Append("喷头在线 点不在线弯头 创建出错");
                        }
                    }
                    else
                    {
                        //3.当映射点在管道上建立三通
                        try
                        {
                            Pipe MainNozzlePipe;
                            MEPCurve endCurve = null;
                            MEPCurve startCurve = pipe;
                            // NewTeeFitting splits the branch at the joint. The piece it returns
                            // in endCurve is added to pipes so later heads can pick it as their
                            // nearest pipe.
                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref startCurve, addPipe, ref endCurve);
                            //新增加的管道
                            MainNozzlePipe = endCurve as Pipe;
                            pipes.Add(MainNozzlePipe);
                        }
                        catch (Exception e)
                        {
                            errorMessage.AddLine(e.ExceptionMessage());
                            userMessage.Append("喷头在线 点在线三通 创建出错");
                        }
                    }
                    // Commit runs even when the elbow or tee failed, which keeps the unjoined drop
                    // pipe in the model.
                    transaction.Commit();
                }

            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("喷头在线上创建出错");

            }
        }

        /// <summary>
        /// Handles a head that is offset in plan from the pipe. It builds a vertical riser from the
        /// head to the branch's height, then a horizontal pipe to the projection point, and joins
        /// that horizontal pipe to the branch. The riser, the horizontal pipe and the elbow between
        /// them share one transaction; the joint onto the branch uses a separate one.
        /// </summary>
        public void NoOnLine(ElementId pipeTypeId, ElementId pipeSysTypeId, XYZ mappingXYZ, XYZ nozzleXYZ, Connector connector, Pipe pipe, Line pipeLine)
        {
            try
            {
                Pipe smallStandpipe = null;
                Pipe addPipe = null;
                //创建垂直管
                XYZ smallpXYZ = nozzleXYZ.UniteZ(mappingXYZ.Z);
                try
                {
                    using (Transaction transaction = new Transaction(Doc, "创建小立管"))
                    {
                        transaction.Start();
                        smallStandpipe = Pipe.Create(Doc, pipeTypeId, Doc.ActiveView.GenLevel.Id, connector, smallpXYZ);
                        smallStandpipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeSysTypeId);
                        //创建主管道平管 - 这样先设置了连接件，然后建立弯头，就不会改变连接件的相对点了。
                        addPipe = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, Doc.ActiveView.GenLevel.Id, smallpXYZ, mappingXYZ);
                        // The horizontal run copies the branch's diameter.
                        addPipe.GetParameter("直径").Set(pipe.GetParameter("直径").AsDouble());
                        addPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeSysTypeId);
                        StringBuilder elbowError, elbowUser;
                        WaterPipe.CreateElbowInstance(Doc, smallStandpipe, addPipe, out elbowError, out elbowUser);
                        if (elbowError.Length > 0)
                        {
                            errorMessage.AddLine(elbowError);
                        }
                        if (elbowUser.Length > 0)
                        {
                            userMessage.AddLine(elbowUser);
                        }
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    errorMessage.AddLine(ex.ExceptionMessage());
                    userMessage.Append("喷头不在线创建小立管出错");
                }

                //连接大平管和主管
                if (mappingXYZ.IsInLine(pipeLine))
                {
                    try
                    {
                        Pipe MainNozzlePipe = null;
                        MEPCurve endCurve = null;
                        MEPCurve startCurve = pipe;
                        using (Transaction transaction = new Transaction(Doc, "创建三通"))
                        {
                            transaction.Start();
                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref startCurve, addPipe, ref endCurve);
                            transaction.Commit();
                        }
                        //新增加的管道
                        MainNozzlePipe = endCurve as Pipe;
                        // As in OnLine, the split piece joins the candidate list for later heads.
                        pipes.Add(MainNozzlePipe);
                    }
                    catch (Exception ex)
                    {
                        errorMessage.AddLine(ex.ExceptionMessage());
                        userMessage.Append("喷头不在线 点在线三通 创建出错出错");
                    }
                }
                else
                {
                    //当映射点不在管道上建立弯头
                    try
                    {
                        using (Transaction transaction = new Transaction(Doc, "创建弯头"))
                        {
                            using (SubTransaction sub = new SubTransaction(Doc))
                            {
                                transaction.Start();
                                StringBuilder elbowError, elbowUser;
                                // Joins the horizontal run to the branch with an elbow when
                                // IsInLine places the projection off the branch segment.
                                WaterPipe.CreateElbowInstance(Doc, addPipe, pipe, out elbowError, out elbowUser);
                                if (elbowError.Length > 0)
                                {
                                    errorMessage.AddLine(elbowError);
                                }
                                if (elbowUser.Length > 0)
                                {
                                    userMessage.AddLine(elbowUser);
                                }
                                transaction.Commit();
                            }
                        }


                    }
                    catch (Exception e)
                    {
                        errorMessage.AddLine(e.ExceptionMessage());
                        userMessage.Append("喷头在线 点不在线弯头 创建出错出错");
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("喷头不在线创建出错");
            }
        }

        /// <summary>
        /// 寻找最近管道
        /// </summary>
        /// <param name="connector">连接件</param>
        /// <param name="pipes">管道集合</param>
        /// <param name="catchMessage">异常信息</param>
        /// <param name="userMessage">用户提示信息</param>
        public Pipe TheNearestPipe(Connector connector, List<Pipe> pipes, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            Pipe ans = null;
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            try
            {
                double bottomElevation = 0;
                // A null connector or origin skips the search, so null is returned with empty
                // messages.
                if (connector != null && connector.Origin != null)
                {
                    XYZ nozzleXYZ = connector.Origin;
                    nozzleXYZ = nozzleXYZ.UniteZ(bottomElevation);
                    double mostCloseLength = double.MaxValue;
                    foreach (Pipe item in pipes)
                    {
                        //得到水平管
                        if (!item.IsHorizontal_Kz())
                        {
                            continue;
                        }
                        //得到直线
                        Line line = item.GetCurve().GetLine();
                        //管道长度大于300mm
                        if (line.Length < JtUnitConversion.MmToFoot(300))
                        {
                            continue;
                        }
                        // The pipe line is flattened to z = 0 to match the head point, so the
                        // distance below is measured in plan only.
                        line = line.UniteZ(bottomElevation);
                        XYZ mappingOnLIne = nozzleXYZ.GetProject(line);
                        // A projection outside the segment is skipped unless it matches an end
                        // point within 0.001, so a head level with a pipe end still counts.
                        if (!mappingOnLIne.IsInLine(line) && !mappingOnLIne.IsEqual(line.GetEndPoint(0), 0.001) && !mappingOnLIne.IsEqual(line.GetEndPoint(1), 0.001))
                        {
                            continue;
                        }
                        //距离小于规定长度,改变最近管道
                        if (nozzleXYZ.DistanceTo(mappingOnLIne) < mostCloseLength)
                        {
                            mostCloseLength = nozzleXYZ.DistanceTo(mappingOnLIne);
                            ans = item;
                        }
                    }
                    double mostCloseLength2 = double.MaxValue;
                    // Fallback when no horizontal pipe qualified: any pipe of at least 300 mm is
                    // accepted, ranked by Line.Distance from the flattened head point, with no
                    // projection check.
                    if (ans == null || ans.Id == null)
                    {
                        foreach (Pipe item in pipes)
                        {
                            //得到直线
                            Line line = item.GetCurve().GetLine();

                            //管道长度大于300mm
                            if (line.Length < JtUnitConversion.MmToFoot(300))
                            {
                                continue;
                            }
                            if (line.Distance(nozzleXYZ) < mostCloseLength2)
                            {
                                ans = item;
                                mostCloseLength2 = line.Distance(nozzleXYZ);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // On an exception, the pipe found so far, which may be null, is still returned.
                catchMessage.Append(ex.ExceptionMessage());
                userMessage.Append("寻找最近管道出错！");
            }

            return ans;

        }
        /// <summary>
        /// 导出信息
        /// </summary>
        public void ExportMessage()
        {
            // Technical errors go only to the log. When there is no user text, a generic dialog
            // tells the user that errors exist, so at most one dialog appears.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
                if (userMessage.Length == 0)
                {
                    TaskDialog.Show("标题", "存在错误信息。");
                }

            }
            if (userMessage.Length > 0)
            {
                TaskDialog.Show("标题", userMessage.ToString());
            }
        }
    }
}
