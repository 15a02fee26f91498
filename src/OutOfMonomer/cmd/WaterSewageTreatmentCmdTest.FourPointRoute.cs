/*
 * Builds the outlet piping for the source riser pipe in one Revit transaction, starting from the
 * ordered reference points and a boundary polygon. It draws a reference line through the first and
 * through the last point, and finds a second "tool" point 300 mm from the pipe point inside the
 * polygon. The pipe point and the tool point are projected onto those lines to give four guide
 * lines, all flattened to one height. How close the lower reference line lies to the pipe-side
 * control line picks the route: straight drops with side offsets, or cleanout instances with tee
 * branches on both sides. Each created element goes into allElem and each fitting message into
 * catchMessage. After the commit it finds the room in roomsByF1 that holds the tool-side branch
 * and, when isin is false, passes that room and the tool-side pipe to FollowUpMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using DesignTaskBook2018;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitAPPTest.OldPage.PipeTagCreate;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.CreatePipes;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.xaml;
using ObnoRex.RevitCommon.ExpansionModule.Method;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {

        #region 双点引出管路创建
        /// <param name="referPoints">排序好的点列表：顶5-4楼-3楼-底</param>
        public bool FourPointRouteGeneration(List<XYZ> referPoints, XYZ pipePoint, List<Curve> curves, Pipe pipe, Level level,out StringBuilder catchMessage,bool isin,out List<Element>allElem)
        {
            // Both out parameters are set first, so callers get an empty list and an empty builder
            // even when no tool point is found and nothing is created.
            allElem= new List<Element>();
            // Stays false unless the cleanout-and-tee route below runs, and it is the return
            // value, so false also covers the case with no tool point.
            bool isToilet = false;
            catchMessage = new StringBuilder();
            List<Line> allLines = new List<Line>();
            //获取基本参数
            ElementId pipeTypeId = pipe.GetMEPCurveType(Doc).Id;
            // Both type ids come from the source pipe, so every new pipe shares its pipe type and
            // system type.
            ElementId systemTypeId = pipe.GetMepSystemType(Doc).Id;
            // AsDouble gives the diameter in Revit internal feet; it is applied unchanged to each
            // new pipe and halved for the cleanout radius parameter.
            double diameter = pipe.GetParameter("直径").AsDouble();
            //设置绘制基线
            XYZ downPoint = referPoints.First();
            // First and Last throw on an empty list, and CreateBound fails if the first and last
            // points coincide, so referPoints needs two distinct end points.
            XYZ upPoint = referPoints.Last();
            Line refLine = Line.CreateBound(downPoint, upPoint);
            //按照基线生成延伸线
            List<XYZ> verticalDirs = JtXYZ.GetVertical(refLine.Direction);
            // Each reference line runs from 2000 mm along the first direction from
            // JtXYZ.GetVertical to 2000 mm along the last one, both measured from one base point;
            // downRef is built around downPoint and upRef around upPoint.
            XYZ startEx = downPoint + (2000).MmToFoot() * verticalDirs.First();
            XYZ endEx = downPoint + (2000).MmToFoot() * verticalDirs.Last();
            Line downRef = Line.CreateBound(startEx, endEx);
            XYZ startEx2 = upPoint + (2000).MmToFoot() * verticalDirs.First();
            XYZ endEx2 = upPoint + (2000).MmToFoot() * verticalDirs.Last();
            Line upRef = Line.CreateBound(startEx2, endEx2);

            //找工具点
            XYZ toolPoint = null;
            // The first direction whose shifted point falls inside the curves polygon wins, and
            // the remaining directions are not tried.
            foreach (var vector in verticalDirs)
            {
                XYZ poinTrans = pipePoint + 300.MmToFoot() * vector; //工具点拖移300
                XYZ guessTool = poinTrans; //猜测高度可能与拖移高度不符，做调整
                // The moved point takes the Z of the first boundary curve's evaluated point, so
                // the in-polygon test runs in the polygon's plane.
                guessTool = guessTool.UniteZ(curves.First().GetEvaluate().Z);

                if (!guessTool.IsInPolygon(curves))
                    continue;
                toolPoint = guessTool;
                break;
            }

            // Without a tool point nothing is drawn: one error line is added and false is
            // returned.
            if (toolPoint != null)
            {
                //如果找到了工具点
                double aim1Distance = refLine.Distance(pipePoint);
                // Comparing how far each point lies from the base line decides which of the two
                // points chooses the reference lines below.
                double aim2Distance = refLine.Distance(toolPoint);
                Line rightDownRef = null;
                Line rightUpRef = null;
                Line leftDownRef = null;
                Line leftUpRef = null;
                // In all four cases rightDownRef starts at the pipe point and rightUpRef at the
                // tool point. The branches only choose which reference line each point is
                // projected onto, and each left line runs from that projection to the reference
                // point of the same line.
                if (aim1Distance < aim2Distance)
                {
                    // The pipe point is nearer the base line, so its closer end decides: for
                    // example 1.2 ft to downPoint against 5.0 ft to upPoint sends it to downRef
                    // and the tool point to upRef.
                    if (pipePoint.DistanceTo(downPoint) < pipePoint.DistanceTo(upPoint))
                    {
                        XYZ proAim1ToRef = pipePoint.GetProject(downRef);
                        rightDownRef = Line.CreateBound(pipePoint, proAim1ToRef);
                        leftDownRef = Line.CreateBound(proAim1ToRef, downPoint);
                        XYZ proAim2ToRef = toolPoint.GetProject(upRef);
                        rightUpRef = Line.CreateBound(toolPoint, proAim2ToRef);
                        leftUpRef = Line.CreateBound(proAim2ToRef, upPoint);
                    }
                    else
                    {
                        // On a tie or when upPoint is nearer, the two reference lines swap roles.
                        XYZ proAim1ToRef = pipePoint.GetProject(upRef);
                        rightDownRef = Line.CreateBound(pipePoint, proAim1ToRef);
                        leftDownRef = Line.CreateBound(proAim1ToRef, upPoint);
                        XYZ proAim2ToRef = toolPoint.GetProject(downRef);
                        rightUpRef = Line.CreateBound(toolPoint, proAim2ToRef);
                        leftUpRef = Line.CreateBound(proAim2ToRef, downPoint);
                    }
                }
                else
                {
                    //图块在右侧
                    if (toolPoint.DistanceTo(downPoint) > toolPoint.DistanceTo(upPoint))
                    {
                        // Here the tool point decides. When it is farther from downPoint it goes
                        // to upRef and the pipe point to downRef; a tie falls to the else branch.
                        XYZ proAim1ToRef = pipePoint.GetProject(downRef);
                        rightDownRef = Line.CreateBound(pipePoint, proAim1ToRef);
                        leftDownRef = Line.CreateBound(proAim1ToRef, downPoint);
                        XYZ proAim2ToRef = toolPoint.GetProject(upRef);
                        rightUpRef = Line.CreateBound(toolPoint, proAim2ToRef);
                        leftUpRef = Line.CreateBound(proAim2ToRef, upPoint);
                    }
                    else
                    {
                        XYZ proAim1ToRef = pipePoint.GetProject(upRef);
                        rightDownRef = Line.CreateBound(pipePoint, proAim1ToRef);
                        leftDownRef = Line.CreateBound(proAim1ToRef, upPoint);
                        XYZ proAim2ToRef = toolPoint.GetProject(downRef);
                        rightUpRef = Line.CreateBound(toolPoint, proAim2ToRef);
                        leftUpRef = Line.CreateBound(proAim2ToRef, downPoint);
                    }
                }
                //绘制仿造管道绘制底平面
                rightDownRef = rightDownRef.UniteZ(zValueOfRiserEndPoint);
                // All four guide lines take zValueOfRiserEndPoint as their Z, which is the height
                // at which every horizontal pipe below is drawn.
                leftDownRef = leftDownRef.UniteZ(zValueOfRiserEndPoint);
                rightUpRef = rightUpRef.UniteZ(zValueOfRiserEndPoint);
                leftUpRef = leftUpRef.UniteZ(zValueOfRiserEndPoint);
                //延伸为控制线
                Line extendRightDown = rightDownRef.Extend(300.MmToFoot(), 1);
                // Only the two lines that start at the pipe point and at the tool point are
                // lengthened with a 300 mm Extend; they act as control lines.
                Line extendRightUp = rightUpRef.Extend(300.MmToFoot(), 1);

                // newPipe2 holds the tool-side horizontal pipe past the transaction, because it is
                // the pipe passed to FollowUpMethod.
                Pipe newPipe = null;
                Pipe newPipe2 = null;

                using (var trans = new Transaction(Doc, "创建管道与管件"))
                {
                    trans.Start();
                    // downRef moves to the control line's height so that GetDistance compares
                    // lines in one plane. Under 300 mm the branches drop straight down with
                    // offsets; otherwise cleanouts and tees are placed.
                    downRef = downRef.UniteZ(extendRightDown.GetEvaluate().Z);
                    //按照生成趋势生长管道--向下生长
                    if (downRef.GetDistance(extendRightDown) < 300.MmToFoot())
                    {
                        //向右侧生成管道
                        Pipe hengGuanFirst = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, rightDownRef.GetEndPoint(0), rightDownRef.GetEndPoint(1));
                        // Each new pipe is resized to the source diameter and added to allElem,
                        // and every pipe below repeats these two steps.
                        hengGuanFirst.UpdateMepCurveDiameter(diameter);
                        allElem.Add(hengGuanFirst);
                        //添加清扫口
                        XYZ superEndPointR1 = rightDownRef.GetEndPoint(1);
                        // The drop ends at an absolute Z of -900 mm in model coordinates, not
                        // relative to the level or to the horizontal pipe; every vertical drop in
                        // this method uses that depth.
                        XYZ clearEndPointR1 = new XYZ(superEndPointR1.X, superEndPointR1.Y, -900.MmToFoot());

                        var pipeRight01 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, superEndPointR1,
                            clearEndPointR1);
                        pipeRight01.UpdateMepCurveDiameter(diameter);
                        allElem.Add(pipeRight01);
                        //生成弯头
                        var elbowNewWith = WaterPipe.CreateElbowInstance(Doc, hengGuanFirst, pipeRight01, out _, out _);
                        // This elbow's messages are dropped, while the later elbows copy their
                        // first message into catchMessage.
                        allElem.Add(elbowNewWith);

                        //创建侧方偏移管。度。。连管道。。
                        double distance = 0;
                        // The helper returns the offset direction for the two parallel lines and
                        // writes a value into distance through ref; the MmToFoot below treats that
                        // value as millimetres.
                        XYZ clearEndPointRight101 = CurveRelationUtil.GetDirectionByParallelDoubleLine(extendRightDown, downRef, ref distance);
                        // 600 mm of clearance is added. For example, a returned 400 gives a 1000
                        // mm offset pipe here and a 1300 mm one on the tool side, which adds
                        // another 300.
                        distance = distance + 600;

                        XYZ offsetPointDown01 = clearEndPointR1 + distance.MmToFoot() * clearEndPointRight101;
                        Pipe offsetPipeDown01 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, clearEndPointR1, offsetPointDown01);
                        offsetPipeDown01.UpdateMepCurveDiameter(diameter);
                        allElem.Add(offsetPipeDown01);

                        double laterOffset = offsetPipeDown01.GetCurve().Length;
                        // Only the first out message of each elbow call reaches catchMessage; the
                        // second is never read.
                        var outElbow01 = WaterPipe.CreateElbowInstance(Doc, pipeRight01, offsetPipeDown01, out var cmd11, out var cmd12);
                        allElem.Add(outElbow01);
                        if (cmd11.Length > 0)
                        {
                            catchMessage.AddLine(cmd11);
                        }

                        //连接立管与横管
                        var elbowNewWith2 = WaterPipe.CreateElbowInstance(Doc, pipe, hengGuanFirst, out var riserElbowMessage, out _);
                        // In this route the source riser joins the pipe-side horizontal pipe
                        // directly; the other route picks its riser elbow by a plan-position check
                        // at the end.
                        allElem.Add(elbowNewWith2);
                        if (riserElbowMessage.Length > 0)
                        {
                            catchMessage.AddLine(riserElbowMessage);
                        }

                        Line aim2ExtendR = leftDownRef.Extend(300.MmToFoot(), 1);
                        //绘制反方横管
                        XYZ rightAim2V = rightUpRef.Direction;
                        XYZ aim2UpRPoint = rightUpRef.GetEndPoint(1);
                        // The tool-side horizontal pipe follows rightUpRef without the 300 mm
                        // extension, unlike the cleanout route, which uses extendRightUp.
                        newPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, rightUpRef.GetEndPoint(0), aim2UpRPoint);
                        newPipe.UpdateMepCurveDiameter(diameter);
                        newPipe2 = newPipe;
                        allElem.Add(newPipe);
                        //按反向条件向上增长管道--连管
                        //增加清扫口
                        XYZ superEndPoint = new XYZ(aim2UpRPoint.X, aim2UpRPoint.Y, -900.MmToFoot());
                        // Mirrors the pipe-side drop: down to -900 mm, then an offset along the
                        // same direction, clearEndPointRight101, so both branches turn the same
                        // way.
                        var pipeLeft = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, aim2UpRPoint, superEndPoint);
                        pipeLeft.UpdateMepCurveDiameter(diameter);
                        allElem.Add(pipeLeft);
                        var elbowLeft = WaterPipe.CreateElbowInstance(Doc, newPipe, pipeLeft, out var cmdLeftR, out var cmdLeftR2);
                        if (cmdLeftR.Length>0)
                        {
                            catchMessage.AddLine(cmdLeftR);
                        }
                        allElem.Add(elbowLeft);
                        // This offset is 300 mm longer than the pipe-side one, because distance
                        // already includes the 600 mm.
                        XYZ clearEndPoint = superEndPoint + (distance + 300).MmToFoot() * clearEndPointRight101;

                        Pipe subPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, superEndPoint, clearEndPoint);
                        subPipe.UpdateMepCurveDiameter(diameter);
                        allElem.Add(subPipe);

                        var elbowNextWith = WaterPipe.CreateElbowInstance(Doc, pipeLeft, subPipe, out var cmd1, out var cmd2);
                        if (cmd1.Length > 0)
                        {
                            catchMessage.AddLine(cmd1);
                        }
                        allElem.Add(elbowNextWith);

                    }
                    else
                    {
                        //偏移生成管道
                        Pipe pipeRight01 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, extendRightDown.GetEndPoint(0), extendRightDown.GetEndPoint(1));
                        // Here the horizontal pipe covers the whole extended control line and ends
                        // 300 mm past the projected point, where the cleanout is placed.
                        pipeRight01.UpdateMepCurveDiameter(diameter);
                        allElem.Add(pipeRight01);
                        //添加阀。。。
                        var trap = WaterFamilyInstance.CreateInstance(Doc, extendRightDown.GetEndPoint(1),
                            cleanoutSymbol, level);
                        // The family's radius parameter gets half of the internal-unit diameter,
                        // so the cleanout matches the pipe size.
                        trap.GetParameter("公称半径").Set(diameter / 2);
                        allElem.Add(trap);
                        var handOrientation = trap.HandOrientation;
                        // If the hand orientation already matches the pipe direction within 0.001,
                        // the instance is connected as placed; otherwise it is rotated first.
                        if (handOrientation.IsEqual(pipeRight01.GetCurve().GetLine().Direction, 0.001))
                        {
                            //卫生间
                            PipeWellRiserBranchCmd.PipeConToInstance(extendRightDown.GetEndPoint(1), pipeRight01, trap);
                        }
                        else
                        {
                            //市政洗衣机
                            var newPoint = trap.GetPoint();
                            // A 200 mm line from the instance point along its hand orientation
                            // supplies the direction whose angle to the pipe is measured.
                            var newDirPoint = newPoint + 200.MmToFoot() * handOrientation;
                            var newLine = Line.CreateBound(newPoint, newDirPoint);
                            // The angle passes through AngleToRadian and the instance turns by it
                            // about a one-foot vertical axis through the pipe end, then is
                            // connected at that same point.
                            var distance2 = JtXYZ.GetAngle(pipeRight01.GetCurve().GetLine().Direction, newLine.Direction, true);
                            //旋转
                            ElementTransformUtils.RotateElement(Doc, trap.Id,
                                Line.CreateBound(extendRightDown.GetEndPoint(1),
                                    new XYZ(extendRightDown.GetEndPoint(1).X, extendRightDown.GetEndPoint(1).Y,
                                        extendRightDown.GetEndPoint(1).Z + 1)), distance2.AngleToRadian());
                            PipeWellRiserBranchCmd.PipeConToInstance(extendRightDown.GetEndPoint(1), pipeRight01, trap);
                        }

                        //侧方偏移管
                        Line pipeLeftEx = leftDownRef.Extend(-150.MmToFoot(), 1);
                        // The branch pipe follows leftDownRef with a -150 mm Extend at the same
                        // end index used for the control lines.
                        var leftConPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, pipeLeftEx.GetEndPoint(0),
                            pipeLeftEx.GetEndPoint(1));
                        leftConPipe.UpdateMepCurveDiameter(diameter);
                        allElem.Add(leftConPipe);

                        // NewTeeFitting takes pipe3 and tee by ref, so it fills tee and may
                        // reassign pipe3; the pipeRight01 variable still refers to the pipe
                        // created above.
                        MEPCurve tee = null;
                        MEPCurve pipe3 = pipeRight01;
                        MEPCurve pipe4 = leftConPipe;
                        //管件
                        MEPCurveLinkUtils.NewTeeFitting(Doc, ref pipe3, pipe4, ref tee);
                        allElem.Add(tee);
                        // From the branch pipe's far end a drop runs to Z -900 mm, and from there
                        // a 600 mm run continues in the branch pipe's own direction.
                        XYZ leftNewPoint = new XYZ(pipeLeftEx.GetEndPoint(1).X, pipeLeftEx.GetEndPoint(1).Y, -900.MmToFoot());
                        Pipe upPipe_1 =
                            Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, pipeLeftEx.GetEndPoint(1), leftNewPoint);
                        upPipe_1.UpdateMepCurveDiameter(diameter);
                        allElem.Add(upPipe_1);

                     
                        XYZ aim2Z = leftNewPoint + 600.MmToFoot() * pipeLeftEx.Direction;
                        Pipe upPipe_2 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, leftNewPoint, aim2Z);
                        upPipe_2.UpdateMepCurveDiameter(diameter);
                        allElem.Add(upPipe_2);

                        // Two elbows close the shape: one joins the drop to the 600 mm run, the
                        // other joins the branch pipe to the drop.
                        var elbowUp1 = WaterPipe.CreateElbowInstance(Doc, upPipe_1, upPipe_2, out var msgUp1, out _);
                        if (msgUp1.Length > 0)
                        {
                            catchMessage.AddLine(msgUp1);
                        }
                        allElem.Add(elbowUp1);
                        var elbowUp2 = WaterPipe.CreateElbowInstance(Doc, leftConPipe, upPipe_1, out var msgUp2, out _);
                        if (msgUp2.Length > 0)
                        {
                            catchMessage.AddLine(msgUp2);
                        }
                        allElem.Add(elbowUp2);

                        //另一侧横管
                        newPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, extendRightUp.GetEndPoint(0), extendRightUp.GetEndPoint(1));
                        // The tool side repeats the pipe-side steps with extendRightUp, trap2,
                        // leftUpRef and a second tee.
                        newPipe.UpdateMepCurveDiameter(diameter);
                        newPipe2 = newPipe;
                        allElem.Add(newPipe);
                        var trap2 = WaterFamilyInstance.CreateInstance(Doc, extendRightUp.GetEndPoint(1),
                            cleanoutSymbol, level);
                        trap2.GetParameter("公称半径").Set(diameter / 2);
                        allElem.Add(trap2);
                        var handOrientation2 = trap2.HandOrientation;
                        if (handOrientation2.IsEqual(newPipe.GetCurve().GetLine().Direction, 0.001))
                        {
                            PipeWellRiserBranchCmd.PipeConToInstance(extendRightUp.GetEndPoint(1), newPipe, trap2);
                        }
                        else
                        {
                            var newPoint2 = trap2.GetPoint();
                            var newDirPoint2 = newPoint2 + 200.MmToFoot() * handOrientation2;
                            var newLine2 = Line.CreateBound(newPoint2, newDirPoint2);
                            var angle2 = JtXYZ.GetAngle(newPipe.GetCurve().GetLine().Direction, newLine2.Direction, true);
                            //旋转
                            ElementTransformUtils.RotateElement(Doc, trap2.Id,
                                Line.CreateBound(extendRightUp.GetEndPoint(1),
                                    new XYZ(extendRightUp.GetEndPoint(1).X, extendRightUp.GetEndPoint(1).Y,
                                        extendRightUp.GetEndPoint(1).Z + 1)), angle2.AngleToRadian());
                            PipeWellRiserBranchCmd.PipeConToInstance(extendRightUp.GetEndPoint(1), newPipe, trap2);
                        }

                        // Built the same way as leftConPipe: a -150 mm Extend of the guide line on
                        // the tool side.
                        Line pipeRightEx = leftUpRef.Extend(-150.MmToFoot(), 1);
                        var rightConPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, pipeRightEx.GetEndPoint(0),
                            pipeRightEx.GetEndPoint(1));
                        rightConPipe.UpdateMepCurveDiameter(diameter);
                        allElem.Add(rightConPipe);
                        isToilet = true;

                        MEPCurve tee2 = null;
                        MEPCurve pipe5 = newPipe;
                        MEPCurve pipe6 = rightConPipe;
                        MEPCurveLinkUtils.NewTeeFitting(Doc, ref pipe5, pipe6, ref tee2);
                        allElem.Add(tee2);
                        leftNewPoint = new XYZ(pipeRightEx.GetEndPoint(1).X, pipeRightEx.GetEndPoint(1).Y, -900.MmToFoot());
                        Pipe upPipe_3 =
                            Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, pipeRightEx.GetEndPoint(1), leftNewPoint);
                        upPipe_3.UpdateMepCurveDiameter(diameter);
                        allElem.Add(upPipe_3);

                        aim2Z = leftNewPoint + 600.MmToFoot() * pipeRightEx.Direction;
                        Pipe upPipe_4 = Pipe.Create(Doc, systemTypeId, pipeTypeId, level.Id, leftNewPoint, aim2Z);
                        upPipe_4.UpdateMepCurveDiameter(diameter);
                        allElem.Add(upPipe_4);

                        var elbowUp3 = WaterPipe.CreateElbowInstance(Doc, upPipe_3, upPipe_4, out var msgUp3, out _);
                        if (msgUp3.Length > 0)
                        {
                            catchMessage.AddLine(msgUp3);
                        }
                        allElem.Add(elbowUp3);
                        var elbowUp4 = WaterPipe.CreateElbowInstance(Doc, rightConPipe, upPipe_3, out var msgUp4, out _);
                        if (msgUp4.Length > 0)
                        {
                            catchMessage.AddLine(msgUp4);
                        }
                        allElem.Add(elbowUp4);

                        // The riser's first end point decides which horizontal pipe gets the riser
                        // elbow.
                        var m2 = pipe.GetCurve().GetEndPoint(0);
                        // Plan coordinates are compared in feet rounded to two decimals. For
                        // example, 10.123 and 10.118 both give 10.12 and match, so the riser joins
                        // the pipe-side pipe; otherwise it joins the tool-side newPipe.
                        if (Math.Round(extendRightDown.GetEndPoint(0).X,2) == Math.Round(m2.X,2) &&
                            Math.Round(extendRightDown.GetEndPoint(0).Y,2) == Math.Round(m2.Y,2))
                        {

                            //在另一个方向生成弯头
                            var elbow_1 = WaterPipe.CreateElbowInstance(Doc, pipe, pipeRight01, out var cmd11, out var cmd12);
                            if (cmd11.Length > 0)
                            {
                                catchMessage.AddLine(cmd11);
                            }
                            allElem.Add(elbow_1);

                        }
                        else
                        {
                            var elbow_11 = WaterPipe.CreateElbowInstance(Doc, pipe, newPipe, out var cmd11, out var cmd12);
                            allElem.Add(elbow_11);
                            if (cmd11.Length > 0)
                            {
                                catchMessage.AddLine(cmd11);
                            }
                        }

                    }

                    trans.Commit();
                }
                // The room search runs after the commit in both routes and looks for the room
                // holding the tool-side branch start, the flattened tool point.
                Room aim2Room = null;
                foreach (var room in roomsByF1)
                {
                    // Room boundaries are merged and moved to that point's Z so the polygon test
                    // runs in one plane; the first room that contains the point wins.
                    var linesOfRoom = room.GetCurve().MergeCollection();
                    var aim2Point = extendRightUp.GetEndPoint(0);
                    linesOfRoom.SetCurvesZ(aim2Point.Z);
                    if (JtXYZ.IsInPolygon(aim2Point, linesOfRoom))
                    {
                        aim2Room = room;
                        break;
                    }
                }

                // A missing room is reported but does not change the return value.
                if (aim2Room == null)
                {
                    catchMessage.AddLine("没有找到一层出单体横管所在的房间");
                }
                else
                {
                    // FollowUpMethod runs only when isin is false, and its two message builders
                    // are dropped rather than merged into catchMessage.
                    if (isin==false)
                    {
                        
                        FollowUpMethod(new List<Room>() { aim2Room ,  }, level, newPipe2,out StringBuilder messageWater, out StringBuilder massageSewage);
                       
                    }
                }
            }
            else
            {
                catchMessage.AddLine("没有找到另一个管点，请检查");
            }
            // True only after the cleanout-and-tee route; the direct-drop route and the
            // no-tool-point case both return false.
            return isToilet;
        }
        #endregion
    }
}
