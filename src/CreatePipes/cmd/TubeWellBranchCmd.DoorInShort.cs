/*
 * Builds a chain of straight 25 mm pipes at one elevation inside one Revit transaction, running
 * from a riser point to a connection point, with elbows joining consecutive segments. DoorInShort
 * first works out the connection point. It uses the branch line, or, when a hydrant pipe exists
 * and fireInLine is 1 or 4, a line shifted by the class member pipeDistance. It then picks one
 * route from three inputs: whether fireHydrantPipe is null, fireInLine and pipeInLineNo. The first
 * segment of that route goes into the caller's dryPipe list, and the method returns the route's
 * end point mapped to its last segment. Elbow messages are gathered into the two out builders, and
 * the transaction commits whether or not any were gathered.
 */
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.CommonModule;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System.Text;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using Document = Autodesk.Revit.DB.Document;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.Views;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.Models;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.BaseCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Queries;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    ///     管井接管
    /// </summary>
    public partial class TubeWellBranchCmd : YjBaseCommand
    {
        /// <summary>
        /// 专门为短边门口出改造的方法
        /// </summary>
        /// <param name="dryPipe">干管收集器，创建的干管再次添加进这个集合</param>
        public Dictionary<XYZ, Pipe> DoorInShort(Pipe fireHydrantPipe, Line outBranchLine2, Line firstLine, XYZ firstLineDir,
            Line secondLine, XYZ secondLineDir, Line thirdLine, XYZ thirdLineDir, XYZ pipePoint, double pipeHeightZ,
            double pipeInLineNo, XYZ twoAOneIns, XYZ threeATwoIns, ElementId pipeSysTypeId, ElementId pipeTypeId,
            int lowLevelId, int fireInLine, XYZ doorDir, XYZ ongAChuIns, out StringBuilder errorMessage, out StringBuilder userMessage, ref List<Pipe> dryPipe)
        {
            // Both builders start empty on every call. They collect only messages reported by the
            // elbow creations below, plus the fixed text on the auxiliary-line failure path, so a
            // caller can test Length > 0 to find out whether anything was reported.
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            //准备记录线寄存管的pipe以及其对应点的集合，方针对分支的情况，初期假定使用立管
            Dictionary<XYZ, Pipe> standPipeXYZDic = new Dictionary<XYZ, Pipe>();
            //辅助线
            Line auxiliaryLine = null;
            // This is the point where the branch line meets firstLine, and only the no-hydrant
            // routes end here. For fireInLine 1 and 4 it is set to the same value as ongAChuIns.
            // When a hydrant pipe is present and fireInLine is any other value, it stays null.
            XYZ iOutBranchLineFirstLineIns = null;
            //null是消火栓处没管道，1是线一，2是线二，3是线三
            if ((fireHydrantPipe == null) || (fireInLine == 2) || (fireInLine == 3))
            {
                //从消火栓出来的线与线1相交
                iOutBranchLineFirstLineIns = outBranchLine2.GetIntersectionPoint(firstLine, pipeHeightZ);
            }
            else
            {
                //分情况辅助线1，对背线二移动（消火栓）的线，与线1相交
                if (fireInLine == 4)
                {
                    //沿门的方向移动原有直线，得到新的直线
                    Line fireHydrantPipeLine = outBranchLine2.Move(doorDir, pipeDistance);
                    // Shifting the branch line by pipeDistance along doorDir replaces the caller's
                    // ongAChuIns. With fireInLine 4, every hydrant route therefore ends where this
                    // shifted line crosses firstLine, not on the branch line itself.
                    ongAChuIns = fireHydrantPipeLine.GetIntersectionPoint(firstLine, pipeHeightZ);
                    iOutBranchLineFirstLineIns = ongAChuIns;
                }
                //辅助线2，对线1移动（消火栓）的线，与消火栓方向那条线相交
                else if (fireInLine == 1)
                {
                    // With fireInLine 1, the offset is applied to firstLine instead, along
                    // firstLineDir. The shifted line is kept in auxiliaryLine because the
                    // fireInLine 1 routes later project the riser point and threeATwoIns onto it.
                    auxiliaryLine = firstLine.Move(firstLineDir, pipeDistance);
                    ongAChuIns = auxiliaryLine.GetIntersectionPoint(outBranchLine2, pipeHeightZ);
                    iOutBranchLineFirstLineIns = ongAChuIns;
                }
            }
            //立管坐标
            pipePoint = pipePoint.UniteZ(pipeHeightZ);
            //计算同消火栓方向线(空线为线1，与辅助线有些许不同）的点标高计算
            iOutBranchLineFirstLineIns = iOutBranchLineFirstLineIns.UniteZ(pipeHeightZ);
            //另外线的标高计算
            twoAOneIns = twoAOneIns.UniteZ(pipeHeightZ);
            // The caller's crossing points are levelled to pipeHeightZ here. Routes that later
            // recompute twoAOneIns or threeATwoIns from a shifted line overwrite these levelled
            // values with their own.
            threeATwoIns = threeATwoIns.UniteZ(pipeHeightZ);
            // ongAChuIns is levelled after the fireInLine 1 and 4 recomputation. It therefore
            // holds either the recomputed point or, for fireInLine 2 and 3 and for the no-hydrant
            // case, the value the caller passed in.
            ongAChuIns = ongAChuIns.UniteZ(pipeHeightZ);
            //3.辅助线的点标高计算
            if (auxiliaryLine != null)
            {
                // Only the fireInLine 1 path sets auxiliaryLine, so this levelling runs only
                // there, before the riser and threeATwoIns are projected onto the line.
                auxiliaryLine = auxiliaryLine.UniteZ(pipeHeightZ);
            }

            // Every Pipe.Create, diameter change and elbow below belongs to this single
            // transaction. Revit rejects model changes outside a started transaction. If an
            // exception escapes before Commit, the using block disposes the transaction and its
            // changes are rolled back.
            using (Transaction ts = new Transaction(Doc, "创建s支管"))
            {
                ts.Start();
                // With no hydrant pipe, routes end at iOutBranchLineFirstLineIns on firstLine and
                // take one, two or three segments, depending on the entry line given by
                // pipeInLineNo. A pipeInLineNo outside 1 to 3 creates nothing and leaves the
                // result empty; this also holds in every hydrant branch.
                if (fireHydrantPipe == null)
                {
                    if (pipeInLineNo == 1)
                    {
                        //从原点接入线1，不经过消火栓
                        var pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint, iOutBranchLineFirstLineIns);
                        // UnitConversion.ToFoot turns millimetres into Revit's internal feet. Each
                        // segment in this method is set to 25 mm, about 0.082 ft.
                        WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                        // A single segment is both the entry added to dryPipe and the terminal
                        // pipe recorded in the result, keyed by its end point.
                        standPipeXYZDic.Add(iOutBranchLineFirstLineIns, pipe1);
                        dryPipe.Add(pipe1);
                    }
                    else if (pipeInLineNo == 2)
                    {
                        //经过线2的情况
                        Pipe pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint, twoAOneIns);
                        WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                        // Only the segment leaving the riser goes into dryPipe. The later segments
                        // of the route are not added there, and the last one is returned through
                        // the dictionary instead.
                        dryPipe.Add(pipe1);

                        // The second segment starts at twoAOneIns, exactly where the first ended,
                        // so the two pipes share the end point needed by the elbow call that
                        // follows.
                        Pipe pipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), twoAOneIns, iOutBranchLineFirstLineIns);
                        WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));

                        // CreateElbowInstance runs only after both pipes exist. Its error and user
                        // messages come back as separate builders and are copied into this
                        // method's outputs only when non-empty. A reported elbow error does not
                        // stop the remaining segments from being created.
                        WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                        if (createElbowInstanceErrorMessage.Length > 0)
                        {
                            errorMessage.AddLine(createElbowInstanceErrorMessage);
                        }

                        if (createElbowInstanceUserMessage.Length > 0)
                        {
                            userMessage.AddLine(createElbowInstanceUserMessage);
                        }

                        // Each path adds exactly one entry, so Dictionary.Add cannot hit a
                        // duplicate key within one call.
                        standPipeXYZDic.Add(iOutBranchLineFirstLineIns, pipe2);
                    }
                    else if (pipeInLineNo == 3)
                    {
                        //经过线3的情况
                        Pipe pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                            threeATwoIns);
                        WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                        // Three segments are built: riser to threeATwoIns, then to twoAOneIns,
                        // then to the firstLine crossing, with one elbow at each of the two
                        // corners.
                        dryPipe.Add(pipe1);
                        //从线三二线交点连接至线二一线交点
                        Pipe pipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), threeATwoIns, twoAOneIns);
                        WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));

                        WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                        if (createElbowInstanceErrorMessage.Length > 0)
                        {
                            errorMessage.AddLine(createElbowInstanceErrorMessage);
                        }

                        if (createElbowInstanceUserMessage.Length > 0)
                        {
                            userMessage.AddLine(createElbowInstanceUserMessage);
                        }

                        //从线二移动至线一
                        var pipe3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), twoAOneIns, iOutBranchLineFirstLineIns);
                        WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));

                        // This second elbow joins pipe2 to pipe3 at twoAOneIns, so pipe2 takes
                        // part in two elbows, one at each end.
                        WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out var createElbowInstanceErrorMessage2, out var createElbowInstanceUserMessage2);
                        if (createElbowInstanceErrorMessage2.Length > 0)
                        {
                            errorMessage.AddLine(createElbowInstanceErrorMessage2);
                        }

                        if (createElbowInstanceUserMessage2.Length > 0)
                        {
                            userMessage.AddLine(createElbowInstanceUserMessage2);
                        }

                        standPipeXYZDic.Add(iOutBranchLineFirstLineIns, pipe3);
                    }
                }
                else if (fireHydrantPipe != null)
                {
                    if (fireInLine == 1)
                    {
                        // This guards the projections below against a null auxiliaryLine. When it
                        // is null, the fixed message is reported and nothing is created.
                        if (auxiliaryLine != null)
                        {
                            //立管点在辅助线上的投影点
                            var project = pipePoint.GetProject(auxiliaryLine);
                            // Example: a riser 300 mm from the shifted line gives a projected
                            // point 300 mm away along the perpendicular.
                            // pipePoint→project→ongAChuIns then forms two segments that turn onto
                            // the shifted line, since ongAChuIns lies on it.
                            project = project.UniteZ(pipeHeightZ);
                            if (pipeInLineNo == 1)
                            {
                                Pipe pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                    project);
                                WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                                // Unlike the pipeInLineNo 2 route below, there is no distance test
                                // here, so the riser always connects straight to its projection.
                                dryPipe.Add(pipe1);
                                Pipe pipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                    project, ongAChuIns);
                                WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));

                                WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                                if (createElbowInstanceErrorMessage.Length > 0)
                                {
                                    errorMessage.AddLine(createElbowInstanceErrorMessage);
                                }

                                if (createElbowInstanceUserMessage.Length > 0)
                                {
                                    userMessage.AddLine(createElbowInstanceUserMessage);
                                }

                                standPipeXYZDic.Add(ongAChuIns, pipe2);
                            }
                            else if (pipeInLineNo == 2)
                            {
                                if (auxiliaryLine != null)
                                {
                                    //用临时变量先保管点变量
                                    var threeATwoTemp = project;
                                    // The 90 mm test (about 0.295 ft) splits the route. A riser
                                    // 120 mm from the shifted line connects straight to its
                                    // projection. One 50 mm away falls to the else branch, whose
                                    // first segment runs to a point 100 mm along the shifted line
                                    // instead.
                                    if (threeATwoTemp.DistanceTo(pipePoint) > UnitConversion.ToFoot(90))
                                    {
                                        Pipe pipe3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                            project);
                                        WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));
                                        dryPipe.Add(pipe3);
                                        Pipe pipe4 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                            project, ongAChuIns);
                                        WaterPipe.UpdateMepCurveDiameter(pipe4, UnitConversion.ToFoot(25));

                                        WaterPipe.CreateElbowInstance(Doc, pipe3, pipe4, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                                        if (createElbowInstanceErrorMessage.Length > 0)
                                        {
                                            errorMessage.AddLine(createElbowInstanceErrorMessage);
                                        }

                                        if (createElbowInstanceUserMessage.Length > 0)
                                        {
                                            userMessage.AddLine(createElbowInstanceUserMessage);
                                        }
                                        // The terminal pipe of this sub-case is pipe4, keyed by
                                        // ongAChuIns like every other fireInLine 1 route.
                                        standPipeXYZDic.Add(ongAChuIns, pipe4);
                                    }
                                    else
                                    {
                                        //先寻找偏移线的交点
                                        XYZ insPoint1 = project + UnitConversion.ToFoot(100) * auxiliaryLine.Direction;
                                        // insPoint1 lies 100 mm (about 0.328 ft) from the
                                        // projection along auxiliaryLine.Direction, so the first
                                        // segment leaves the riser at an angle rather than
                                        // perpendicular. The sign of Direction decides which side
                                        // of the projection it lands on.
                                        insPoint1 = insPoint1.UniteZ(pipeHeightZ);
                                        Pipe pipeTemp = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                            pipePoint,
                                            insPoint1);
                                        WaterPipe.UpdateMepCurveDiameter(pipeTemp, UnitConversion.ToFoot(25));
                                        dryPipe.Add(pipeTemp);
                                        Pipe pipeTemp2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                            insPoint1, ongAChuIns);
                                        WaterPipe.UpdateMepCurveDiameter(pipeTemp2, UnitConversion.ToFoot(25));

                                        WaterPipe.CreateElbowInstance(Doc, pipeTemp, pipeTemp2, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                                        if (createElbowInstanceErrorMessage.Length > 0)
                                        {
                                            errorMessage.AddLine(createElbowInstanceErrorMessage);
                                        }

                                        if (createElbowInstanceUserMessage.Length > 0)
                                        {
                                            userMessage.AddLine(createElbowInstanceUserMessage);
                                        }
                                        standPipeXYZDic.Add(ongAChuIns, pipeTemp2);
                                    }
                                }
                                else
                                {
                                    errorMessage.AddLine("管井查找第一条线并避开消火栓时出现异常，请检查");
                                }
                            }
                            else if (pipeInLineNo == 3)
                            {
                                // threeATwoIns is projected onto the shifted line, giving the
                                // route riser→threeATwoIns→project2→ongAChuIns: three segments
                                // with two elbows.
                                XYZ project2 = threeATwoIns.GetProject(auxiliaryLine);
                                project2 = project2.UniteZ(pipeHeightZ);
                                //从原点接入线3
                                Pipe pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                    threeATwoIns);
                                WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                                dryPipe.Add(pipe1);
                                Pipe pipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), threeATwoIns,
                                    project2);
                                WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));

                                WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                                if (createElbowInstanceErrorMessage.Length > 0)
                                {
                                    errorMessage.AddLine(createElbowInstanceErrorMessage);
                                }

                                if (createElbowInstanceUserMessage.Length > 0)
                                {
                                    userMessage.AddLine(createElbowInstanceUserMessage);
                                }

                                Pipe pipe3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), project2,
                                    ongAChuIns);
                                WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));

                                // The second elbow joins pipe2 and pipe3 at project2, on the
                                // shifted line, where the route turns toward ongAChuIns.
                                WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out var createElbowInstanceErrorMessage2, out var createElbowInstanceUserMessage2);
                                if (createElbowInstanceErrorMessage2.Length > 0)
                                {
                                    errorMessage.AddLine(createElbowInstanceErrorMessage2);
                                }

                                if (createElbowInstanceUserMessage2.Length > 0)
                                {
                                    userMessage.AddLine(createElbowInstanceUserMessage2);
                                }
                                standPipeXYZDic.Add(ongAChuIns, pipe3);
                            }
                        }
                        else
                        {
                            // Reached when fireInLine is 1 but auxiliaryLine is null. Nothing is
                            // created, yet the transaction still commits and an empty dictionary
                            // is returned.
                            errorMessage.AddLine("管井查找第一条线并避开消火栓时出现异常，请检查");
                        }
                    }
                    else if (fireInLine == 2)
                    {
                        //注意，这两条线是交叉线
                        if (pipeInLineNo == 1)
                        {
                            var pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                ongAChuIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                            dryPipe.Add(pipe1);
                            standPipeXYZDic.Add(ongAChuIns, pipe1);
                        }
                        else if (pipeInLineNo == 2)
                        {
                            //推算出线二的辅助线
                            Line auxiliaryLine2 = secondLine.Move(secondLineDir, pipeDistance);
                            auxiliaryLine2.UniteZ(pipeHeightZ);
                            XYZ project3 = pipePoint.GetProject(auxiliaryLine2);
                            // Overwriting twoAOneIns here means the levelled caller value from
                            // above is not used on this route.
                            twoAOneIns = auxiliaryLine2.GetIntersectionPoint(firstLine, pipeHeightZ);
                            project3 = project3.UniteZ(pipeHeightZ);
                            Pipe pipe3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                project3);
                            WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));
                            dryPipe.Add(pipe3);
                            Pipe pipe4 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), project3,
                                twoAOneIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe4, UnitConversion.ToFoot(25));

                            WaterPipe.CreateElbowInstance(Doc, pipe3, pipe4, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                            if (createElbowInstanceErrorMessage.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage);
                            }

                            if (createElbowInstanceUserMessage.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage);
                            }
                            // pipe5 closes the route from the new twoAOneIns to ongAChuIns, so
                            // pipe4 gets an elbow at each end: one with pipe3 and one with pipe5.
                            Pipe pipe5 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), twoAOneIns,
                                ongAChuIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe5, UnitConversion.ToFoot(25));

                            WaterPipe.CreateElbowInstance(Doc, pipe4, pipe5, out var createElbowInstanceErrorMessage2, out var createElbowInstanceUserMessage2);
                            if (createElbowInstanceErrorMessage2.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage2);
                            }

                            if (createElbowInstanceUserMessage2.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage2);
                            }
                            standPipeXYZDic.Add(ongAChuIns, pipe5);
                        }
                        else if (pipeInLineNo == 3)
                        {
                            //推算出线二的辅助线
                            Line auxiliaryLine2 = secondLine.Move(secondLineDir, pipeDistance);
                            auxiliaryLine2.UniteZ(pipeHeightZ);
                            //求出辅助线与线一的交点
                            twoAOneIns = auxiliaryLine2.GetIntersectionPoint(firstLine, pipeHeightZ);
                            //求出辅助线与线三的交点
                            threeATwoIns = auxiliaryLine2.GetIntersectionPoint(thirdLine, pipeHeightZ);
                            // Each of the three distance cases below assigns pipe6 and ends it at
                            // twoAOneIns, so the shared final segment pipe8 can be elbowed to it
                            // whichever case ran.
                            Pipe pipe6 = null;
                            //求出管井到辅助线垂直的点
                            XYZ project4 = pipePoint.GetProject(auxiliaryLine2);
                            project4 = project4.UniteZ(pipeHeightZ);
                            pipePoint = pipePoint.UniteZ(pipeHeightZ);
                            //立管到辅助线的距离小于1毫米的情况
                            if (project4.DistanceTo(pipePoint) < UnitConversion.ToFoot(1))
                            {
                                //直接连另一条线
                                pipe6 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                    twoAOneIns);
                                // Under 1 mm (about 0.0033 ft) the riser already sits on the
                                // shifted line, so one segment runs along it to twoAOneIns and no
                                // elbow is made before pipe8.
                                WaterPipe.UpdateMepCurveDiameter(pipe6, UnitConversion.ToFoot(25));
                                dryPipe.Add(pipe6);
                            }
                            //立管到辅助线的距离小于90毫米的情况
                            else if (project4.DistanceTo(pipePoint) < UnitConversion.ToFoot(90))
                            {
                                // Between 1 mm and 90 mm, the bend point is moved 100 mm from
                                // threeATwoIns along the shifted line's direction, so the route is
                                // riser→insPoint1→twoAOneIns.
                                var insPoint1 = threeATwoIns + UnitConversion.ToFoot(100) * auxiliaryLine2.Direction;
                                Pipe pipe7 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                    insPoint1);
                                WaterPipe.UpdateMepCurveDiameter(pipe7, UnitConversion.ToFoot(25));
                                dryPipe.Add(pipe7);
                                pipe6 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                    insPoint1, twoAOneIns);
                                WaterPipe.UpdateMepCurveDiameter(pipe6, UnitConversion.ToFoot(25));

                                WaterPipe.CreateElbowInstance(Doc, pipe7, pipe6, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                                if (createElbowInstanceErrorMessage.Length > 0)
                                {
                                    errorMessage.AddLine(createElbowInstanceErrorMessage);
                                }

                                if (createElbowInstanceUserMessage.Length > 0)
                                {
                                    userMessage.AddLine(createElbowInstanceUserMessage);
                                }
                            }
                            else
                            {
                                // At 90 mm or more, the riser goes to threeATwoIns on the shifted
                                // line and then along it to twoAOneIns.
                                Pipe pipe7 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                    threeATwoIns);
                                WaterPipe.UpdateMepCurveDiameter(pipe7, UnitConversion.ToFoot(25));
                                dryPipe.Add(pipe7);
                                //距离不小于90毫米的情况，经线三交点接入
                                pipe6 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                    threeATwoIns, twoAOneIns);
                                WaterPipe.UpdateMepCurveDiameter(pipe6, UnitConversion.ToFoot(25));

                                WaterPipe.CreateElbowInstance(Doc, pipe7, pipe6, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                                if (createElbowInstanceErrorMessage.Length > 0)
                                {
                                    errorMessage.AddLine(createElbowInstanceErrorMessage);
                                }

                                if (createElbowInstanceUserMessage.Length > 0)
                                {
                                    userMessage.AddLine(createElbowInstanceUserMessage);
                                }
                            }

                            //从线一交点连接到出口交点
                            var pipe8 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), twoAOneIns,
                                ongAChuIns);
                            // pipe8 is the terminal segment for all three distance cases and is
                            // the pipe the dictionary records.
                            WaterPipe.UpdateMepCurveDiameter(pipe8, UnitConversion.ToFoot(25));

                            // In the under-1 mm case pipe6 is the riser's own segment, so this is
                            // that route's only elbow.
                            WaterPipe.CreateElbowInstance(Doc, pipe6, pipe8, out var createElbowInstanceErrorMessage2, out var createElbowInstanceUserMessage2);
                            if (createElbowInstanceErrorMessage2.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage2);
                            }

                            if (createElbowInstanceUserMessage2.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage2);
                            }
                            standPipeXYZDic.Add(ongAChuIns, pipe8);
                        }
                    }
                    else if (fireInLine == 3)
                    {
                        if (pipeInLineNo == 1)
                        {
                            //创建线1支管
                            var pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                ongAChuIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                            dryPipe.Add(pipe1);
                            standPipeXYZDic.Add(ongAChuIns, pipe1);
                        }
                        else if (pipeInLineNo == 2)
                        {
                            // Two segments are built, riser→twoAOneIns→ongAChuIns, with one elbow
                            // at twoAOneIns.
                            var pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                twoAOneIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                            dryPipe.Add(pipe1);

                            var pipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), twoAOneIns,
                                ongAChuIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                            if (createElbowInstanceErrorMessage.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage);
                            }

                            if (createElbowInstanceUserMessage.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage);
                            }

                            standPipeXYZDic.Add(ongAChuIns, pipe2);
                        }
                        else if (pipeInLineNo == 3)
                        {
                            //辅助线3
                            Line auxiliaryLine3 = thirdLine.Move(thirdLineDir, pipeDistance);
                            auxiliaryLine3 = auxiliaryLine3.UniteZ(pipeHeightZ);
                            XYZ project3 = pipePoint.GetProject(auxiliaryLine3);
                            threeATwoIns = auxiliaryLine3.GetIntersectionPoint(secondLine, pipeHeightZ);

                            var pipe3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                project3);
                            WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));
                            dryPipe.Add(pipe3);
                            var pipe4 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), project3,
                                threeATwoIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe4, UnitConversion.ToFoot(25));

                            WaterPipe.CreateElbowInstance(Doc, pipe3, pipe4, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                            if (createElbowInstanceErrorMessage.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage);
                            }

                            if (createElbowInstanceUserMessage.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage);
                            }
                            var pipe5 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), threeATwoIns,
                                twoAOneIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe5, UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, pipe4, pipe5, out var createElbowInstanceErrorMessage2, out var createElbowInstanceUserMessage2);
                            if (createElbowInstanceErrorMessage2.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage2);
                            }

                            if (createElbowInstanceUserMessage2.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage2);
                            }

                            // Each elbow joins the pipe created just before it to the new one, so
                            // the chain pipe3, pipe4, pipe5, pipe6 has to be built in this order.
                            var pipe6 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), twoAOneIns,
                                ongAChuIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe6, UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, pipe5, pipe6, out var createElbowInstanceErrorMessage3, out var createElbowInstanceUserMessage3);
                            if (createElbowInstanceErrorMessage3.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage3);
                            }

                            if (createElbowInstanceUserMessage3.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage3);
                            }
                            standPipeXYZDic.Add(ongAChuIns, pipe6);
                        }
                    }
                    else if (fireInLine == 4)
                    {
                        if (pipeInLineNo == 1)
                        {
                            //线一接入
                            var pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                ongAChuIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                            dryPipe.Add(pipe1);
                            standPipeXYZDic.Add(ongAChuIns, pipe1);
                        }
                        else if (pipeInLineNo == 2)
                        {
                            var pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                twoAOneIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                            dryPipe.Add(pipe1);

                            var pipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), twoAOneIns,
                                ongAChuIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));

                            WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                            if (createElbowInstanceErrorMessage.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage);
                            }

                            if (createElbowInstanceUserMessage.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage);
                            }
                            standPipeXYZDic.Add(ongAChuIns, pipe2);
                        }
                        else if (pipeInLineNo == 3)
                        {
                            var pipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), pipePoint,
                                threeATwoIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                            dryPipe.Add(pipe1);

                            var pipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), threeATwoIns,
                                twoAOneIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));

                            WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out var createElbowInstanceErrorMessage, out var createElbowInstanceUserMessage);
                            if (createElbowInstanceErrorMessage.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage);
                            }

                            if (createElbowInstanceUserMessage.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage);
                            }

                            var pipe3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), twoAOneIns,
                                ongAChuIns);
                            WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));

                            WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out var createElbowInstanceErrorMessage2, out var createElbowInstanceUserMessage2);
                            if (createElbowInstanceErrorMessage2.Length > 0)
                            {
                                errorMessage.AddLine(createElbowInstanceErrorMessage2);
                            }

                            if (createElbowInstanceUserMessage2.Length > 0)
                            {
                                userMessage.AddLine(createElbowInstanceUserMessage2);
                            }

                            // As on every hydrant route, the key is ongAChuIns, not the firstLine
                            // crossing used by the no-hydrant routes.
                            standPipeXYZDic.Add(ongAChuIns, pipe3);
                        }
                    }
                }
                // Commit is reached even when messages were collected or no case matched, so any
                // pipes already made stay in the model. A caller learns of elbow problems only
                // through errorMessage and userMessage.
                ts.Commit();
            }

            // The dictionary holds at most one entry: the end point of the route built, mapped to
            // its terminal pipe. It is empty when no fireInLine and pipeInLineNo case matched or
            // the auxiliary line was missing.
            return standPipeXYZDic;
        }
    }
}
