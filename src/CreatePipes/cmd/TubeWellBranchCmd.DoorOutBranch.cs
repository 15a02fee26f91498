/*
 * Routes a short branch from each paired riser in the tubeWell room out past the door to a
 * matching horizontal branch pipe on the riser's level. It then fits a shut-off valve, an optional
 * stress reliever and a water meter onto each riser. The lowest riser point sets a reference line
 * parallel to doorline. That line points away from the point firstLine.GetEvaluate returns, and
 * its direction splits riser–branch pairs into two groups that are drawn with different shapes.
 * Counters shared by both groups (leftAdd, moveLeft, moveLeftAdd) grow with every pair handled, so
 * later pairs are placed lower, higher or farther along than earlier ones. All model changes run
 * inside one transaction, and messages from the elbow helper are gathered into errorMessage and
 * userMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.EnumHelper;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.Common.UI;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class TubeWellBranchCmd : YjBaseCommand
    {
        /// <summary>
        /// Every new pipe is created on the level whose id is lowLevelId, with system and pipe
        /// types pipeSysTypeId and pipeTypeId, and is resized with
        /// UpdateMepCurveDiameter(UnitConversion.ToFoot(25)). Both out builders start empty here
        /// and are only appended to.
        /// </summary>
        public void DoorOutBranch(Dictionary<XYZ, Pipe> tubeWellPointAndPipe, List<Line> doorWellLines, Line doorline,
            double pipeHeightZ, Line firstLine,
            int unitType, ElementId pipeSysTypeId, ElementId pipeTypeId, int lowLevelId,
            Room tubeWell, FamilySymbol shutOffSymbol, FamilySymbol stressRelieverSymbol, FamilySymbol waterMeterSymbol,
            out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            userMessage = new StringBuilder();
            errorMessage = new StringBuilder();

            #region 排序

            // The dictionary is rebuilt in ascending key Z, and the code below reads First() as
            // the lowest riser. The pairing loop also walks it in this order.
            tubeWellPointAndPipe = tubeWellPointAndPipe.OrderBy(o => o.Key.Z).ToDictionary(p => p.Key, p => p.Value);
            // firstLine and doorline are flattened to pipeHeightZ, so the distance tests and the
            // parallel copy below work in one horizontal plane.
            firstLine = firstLine.UniteZ(pipeHeightZ);
            doorline = doorline.UniteZ(pipeHeightZ);

            var firstLinePoint = firstLine.GetEvaluate();
            XYZ startPointReadly = null;

            var startPointXyz = tubeWellPointAndPipe.First().Key;
            // The lowest riser point, lifted to pipeHeightZ, is the point the parallel copy of
            // doorline must pass through.
            XYZ doorLineEndPoint = startPointXyz.UniteZ(pipeHeightZ);

            //获取门边次小管垂线，求出长度
            var point = doorLineEndPoint.GetProject(doorline);
            // point is the foot of the perpendicular from doorLineEndPoint onto doorline. Moving
            // doorline by that direction and length gives a parallel line through the riser point.
            // Line.CreateBound needs the two points to differ, so the riser point must not lie on
            // doorline itself.
            var directionPoint = Line.CreateBound(point, doorLineEndPoint).Direction;
            var distance = Line.CreateBound(point, doorLineEndPoint).Length;
            var doorWellVertical = doorline.Move(directionPoint, distance);
            var doorWellVertical_StartPoint = doorWellVertical.GetEndPoint(0);
            var doorWellVertical_EndPoint = doorWellVertical.GetEndPoint(1);

            //判断点的位置
            if (doorWellVertical_StartPoint.DistanceTo(firstLinePoint) <
                doorWellVertical_EndPoint.DistanceTo(firstLinePoint))
            {
                startPointReadly = doorWellVertical_StartPoint;
                doorWellVertical =
                    Line.CreateBound
                        (doorWellVertical_StartPoint, doorWellVertical_EndPoint);
            }
            else
            {
                startPointReadly = doorWellVertical_EndPoint;
                doorWellVertical =
                    Line.CreateBound(doorWellVertical_EndPoint, doorWellVertical_StartPoint);
            }

            #endregion

            // Revit rolls back a transaction that is disposed without Commit, so an exception
            // anywhere below discards all pipes, elbows and fittings made in this call.
            using (Transaction t = new Transaction(Doc, "小支管及剩余部分"))
            {
                t.Start();
                #region 小支管

                #region 找到支线
                // The lowest riser decides which plan view is searched and, through that view,
                // which level the branch pipes must be on.
                Pipe chargeSidePipe = tubeWellPointAndPipe.First().Value;
                // When no plan view with this name is found, no branch pipes are collected and
                // myLevel stays the riser's reference level.
                View view = chargeSidePipe.GetViewPlan(Doc, null, "给排水建模平面");
                List<Element> boundaryOfThePipeInTheRoom = null;
                Level myLevel = chargeSidePipe.ReferenceLevel; // 水表所在的楼层对象
                if (view != null)
                {
                    boundaryOfThePipeInTheRoom = PipeInsideTheRoomBoundary(tubeWell, Doc, view); // 房间边界内的所有管段
                    myLevel = view.GenLevel; // 小支管的参照标高
                }

                // Holds the candidate branch pipes: pipes inside the tubeWell boundary in that
                // view for which IsZMepCurve() is false and whose "参照标高" value string equals
                // myLevel.Name.
                List<Pipe> allMyPipe = new List<Pipe>(); // 所有符合相交条件的管段
                if (boundaryOfThePipeInTheRoom != null && boundaryOfThePipeInTheRoom.Count > 0)
                {
                    foreach (Element item in boundaryOfThePipeInTheRoom)
                    {
                        if ((item is Pipe) && !(item as Pipe).IsZMepCurve())
                        {
                            Pipe m = item as Pipe;
                            if ((m.GetParameter("参照标高")).AsValueString().Equals(myLevel.Name))
                            {
                                //对为何不相等的管段进行排除
                                allMyPipe.Add(m);
                            }
                        }
                    }
                }

                // Nearest first, measured from the start (endpoint 0) of each branch to
                // startPointReadly, so the closest branch pairs with the lowest riser.
                allMyPipe = allMyPipe.OrderBy(x => x.GetCurve().GetEndPoint(0).DistanceTo(startPointReadly)).ToList();

                #endregion
                #region 小支管绘制

                // Keyed by riser pipe and valued by branch pipe.
                Dictionary<Pipe, Pipe> allPipeAndMyPipe = new Dictionary<Pipe, Pipe>();//交叉管段
                int allPipeId = 0;
                // Pairs riser i with branch i by position: the inner counter only matches when
                // both indexes are equal. With 3 risers and 2 branches, the third riser gets no
                // pair. With 2 risers and 3 branches, the third branch is ignored. Only paired
                // risers get a branch run drawn, although every riser gets fittings at the end.
                foreach (KeyValuePair<XYZ, Pipe> item in tubeWellPointAndPipe)
                {
                    allPipeId++;
                    int myPipeId = 0;
                    foreach (Pipe item2 in allMyPipe)
                    {
                        myPipeId++;
                        if (allPipeId == myPipeId)
                        {
                            allPipeAndMyPipe.Add(item.Value, item2);
                        }
                    }

                }
                Dictionary<Pipe, Pipe> cutTheLineLeftPipe = new Dictionary<Pipe, Pipe>();//从左向右相交交叉
                Dictionary<Pipe, Pipe> cutTheLineRightPipe = new Dictionary<Pipe, Pipe>();//从右向左相交交叉
                // Unit vector of the oriented reference line, reused for classification and for
                // the horizontal runs.
                XYZ doorWellDirect = doorWellVertical.Direction;
                //将管段排序
                foreach (KeyValuePair<Pipe, Pipe> item in allPipeAndMyPipe)
                {

                    // Only point1.Z is used afterwards. It is the Z of the branch end nearer the
                    // riser's endpoint 1, and the riser end is lowered or raised to it before the
                    // test segment is built.
                    var myPipeEndPoint1 = item.Key.GetCurve().GetEndPoint(1);
                    XYZ point1 = null;
                    XYZ point2 = null;
                    var myPipeEndPoint2 = item.Value.GetCurve().GetEndPoint(0);
                    var myPipeEndPoint3 = item.Value.GetCurve().GetEndPoint(1);
                    if (myPipeEndPoint1.DistanceTo(myPipeEndPoint2) < myPipeEndPoint1.DistanceTo(myPipeEndPoint3))
                    {
                        point1 = myPipeEndPoint2;
                        point2 = Line.CreateBound(myPipeEndPoint2, myPipeEndPoint3).Direction;
                    }
                    else
                    {
                        point1 = myPipeEndPoint3;
                        point2 = Line.CreateBound(myPipeEndPoint3, myPipeEndPoint2).Direction;
                    }
                    myPipeEndPoint1 = myPipeEndPoint1.UniteZ(point1.Z);
                    var myPipeDirection = item.Value.GetCurve().GetLine().Direction;
                    // The raw factor 120 only sets the length of this test segment. Its direction
                    // comes from the branch line, not from a converted distance.
                    var addEnd = myPipeEndPoint1 + 120 * myPipeDirection;

                    var extendA1 = Line.CreateBound(myPipeEndPoint1, addEnd);
                    var extendDirection = extendA1.ToLineVector(item.Value.GetCurve().GetLine());
                    // Pairs whose ToLineVector result runs along doorWellDirect go to the right
                    // group, and those running against it go to the left group. A result matching
                    // neither direction, for example one at right angles, puts the pair in no
                    // group, and nothing is drawn for it.
                    if (extendDirection.GetNormal().IsAlmostEqualTo(doorWellDirect.GetNormal()))
                    {
                        cutTheLineRightPipe.Add(item.Key, item.Value);
                    }
                    else if (extendDirection.Negate().GetNormal().IsAlmostEqualTo(doorWellDirect.GetNormal()))
                    {
                        cutTheLineLeftPipe.Add(item.Key, item.Value);
                    }
                }

                // Shared by both loops and never reset. moveLeft is 0 only until the first pair of
                // either group is drawn, so the right loop's first-pair shape is used only when
                // the left group is empty. leftAdd raises each right-group branch height by 90 mm
                // per pair already drawn.
                double leftAdd = 0;
                double moveLeft = 0;
                double moveLeftAdd = UnitConversion.ToFoot(500);

                #endregion

                #region 从左向右相交交叉
                // The left group is drawn first, which is why its counters affect the right group.
                if (cutTheLineLeftPipe != null && cutTheLineLeftPipe.Count > 0)
                {
                    foreach (var item in cutTheLineLeftPipe)
                    {
                        #region 绘制小支管管段2

                        // point11 is the riser's endpoint 1. The default drop target lies
                        // moveLeftAdd below it: 500 mm for the first pair, then 800 mm, 1100 mm
                        // and so on as the counter grows by 300 mm.
                        XYZ point11 = item.Key.GetCurve().GetEndPoint(1);
                        XYZ point22 = new XYZ(point11.X, point11.Y, point11.Z - moveLeftAdd);
                        Pipe doorlinePipe2 = null;
                        // First pair: a single vertical pipe straight down to the Z of the first
                        // left branch's GetEvaluate point, which replaces the 500 mm default.
                        // Later pairs first step 120 mm along doorWellDirect, then drop by
                        // moveLeftAdd.
                        if (moveLeft == 0)
                        {
                            point22 = point22.UniteZ(cutTheLineLeftPipe.First().Value.GetCurve().GetEvaluate().Z);
                            //计算管长
                            doorlinePipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId), point11, point22);
                            doorlinePipe2.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, item.Key, doorlinePipe2, out StringBuilder errorMessage1, out StringBuilder userMessage1);
                            if (errorMessage1.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage1);
                            }
                            if (userMessage1.Length > 0)
                            {
                                userMessage.AddLine(userMessage1);
                            }

                        }
                        else
                        {
                            //计算管长
                            XYZ beginLeft = point11 + UnitConversion.ToFoot(120) * doorWellDirect;
                            // A 120 mm horizontal step from the riser end, joined to the riser by
                            // an elbow, moves this pair's drop off the first pair's drop.
                            var doorLeftRigth = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                point11, beginLeft);
                            doorLeftRigth.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, item.Key, doorLeftRigth, out StringBuilder errorMessage1, out StringBuilder userMessage1);
                            if (errorMessage1.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage1);
                            }
                            if (userMessage1.Length > 0)
                            {
                                userMessage.AddLine(userMessage1);
                            }

                            // The drop from the stepped point goes straight down by the current
                            // moveLeftAdd, not to the branch height.
                            var lastPointLeft1 = new XYZ(beginLeft.X, beginLeft.Y,
                                beginLeft.Z - moveLeftAdd);
                            //计算管长
                            doorlinePipe2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                beginLeft, lastPointLeft1);
                            doorlinePipe2.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, doorLeftRigth, doorlinePipe2, out StringBuilder errorMessage2, out StringBuilder userMessage2);
                            if (errorMessage2.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage2);
                            }
                            if (userMessage2.Length > 0)
                            {
                                userMessage.AddLine(userMessage2);
                            }
                        }
                        #endregion

                        #region 绘制小支管管段1
                        // The bottom of the drop is the start of the run to the branch. A and B
                        // are the branch end nearer that point and the unit direction from it
                        // toward the far end.
                        var doorlinePipe2PointBegin = doorlinePipe2.GetCurve().GetEndPoint(1);
                        var doorlinePipe1PointA = new XYZ();
                        var doorlinePipe1PointB = new XYZ();
                        var doorlinePipe1PointC = item.Value.GetCurve().GetEndPoint(0);
                        var doorlinePipe1PointD = item.Value.GetCurve().GetEndPoint(1);
                        if (doorlinePipe2PointBegin.DistanceTo(doorlinePipe1PointC) <
                            doorlinePipe2PointBegin.DistanceTo(doorlinePipe1PointD))
                        {
                            doorlinePipe1PointA = doorlinePipe1PointC;
                            doorlinePipe1PointB =
                                Line.CreateBound(doorlinePipe1PointC, doorlinePipe1PointD).Direction;
                        }
                        else
                        {
                            doorlinePipe1PointA = doorlinePipe1PointD;
                            doorlinePipe1PointB =
                                Line.CreateBound(doorlinePipe1PointD, doorlinePipe1PointC).Direction;
                        }

                        // A 120 mm probe along doorWellDirect from the drop bottom is intersected
                        // with the branch line at the branch's GetEvaluate Z. The horizontal run
                        // ends at that intersection point.
                        var addEnd = doorlinePipe2PointBegin + UnitConversion.ToFoot(120) * doorWellDirect;
                        var extendLine = Line.CreateBound(doorlinePipe2PointBegin, addEnd);
                        var myPipe = item.Value.GetCurve().GetLine();
                        var intersectionPoint = extendLine.GetIntersectionPoint(myPipe, myPipe.GetEvaluate().Z, true);

                        // Beyond 90 mm, a straight run to the intersection is drawn, the branch's
                        // nearer end is stretched onto that point, and elbows join drop, run and
                        // branch. At exactly 90 mm neither case applies, and this pair gets only
                        // its drop, though the counters still advance.
                        if (doorlinePipe2PointBegin.DistanceTo(intersectionPoint) >
                            UnitConversion.ToFoot(90))
                        {
                            //计算管长
                            var doorlinePipe3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                doorlinePipe2PointBegin, intersectionPoint);

                            doorlinePipe3.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                            //生成弯头
                            WaterPipe.CreateElbowInstance(Doc, doorlinePipe2, doorlinePipe3, out StringBuilder errorMessage1, out StringBuilder userMessage1);
                            if (errorMessage1.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage1);
                            }
                            if (userMessage1.Length > 0)
                            {
                                userMessage.AddLine(userMessage1);
                            }


                            var pointA = item.Value.GetCurve().GetEndPoint(0);
                            var pointB = item.Value.GetCurve().GetEndPoint(1);
                            Pipe pipe = item.Value;
                            if (pointA.DistanceTo(intersectionPoint) < pointB.DistanceTo(intersectionPoint))
                            {
                                WaterPipe.MovePipeCon(pipe, pointA, intersectionPoint);
                            }
                            else
                            {
                                WaterPipe.MovePipeCon(pipe, pointB, intersectionPoint);
                            }

                            WaterPipe.CreateElbowInstance(Doc, doorlinePipe3, pipe, out StringBuilder errorMessage2, out StringBuilder userMessage2);
                            if (errorMessage2.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage2);
                            }
                            if (userMessage2.Length > 0)
                            {
                                userMessage.AddLine(userMessage2);
                            }

                        }
                        else if (doorlinePipe2PointBegin.DistanceTo(intersectionPoint) <
                                 UnitConversion.ToFoot(90))
                        {
                            //如果小于30，则延长
                            if (doorlinePipe2PointBegin.DistanceTo(intersectionPoint) <
                                UnitConversion.ToFoot(30))
                            {
                                // Under 30 mm, the branch's near end is first shifted 30 mm along
                                // B, toward its far end. Example: A at 0 with the far end at 2000
                                // mm moves the end to 30 mm.
                                var doorlinePipe1PointE = doorlinePipe1PointA + UnitConversion.ToFoot(30) * doorlinePipe1PointB;
                                item.Value.MovePipeCon(doorlinePipe1PointA, doorlinePipe1PointE);
                            }

                            //计算管长
                            var doorlinePipe3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                doorlinePipe2PointBegin, doorlinePipe1PointA);

                            // This run ends at the recorded point A, not at the intersection. The
                            // branch end is then moved onto the intersection before the second
                            // elbow is made.
                            doorlinePipe3.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, doorlinePipe3, doorlinePipe2, out StringBuilder errorMessage1, out StringBuilder userMessage1);
                            if (errorMessage1.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage1);
                            }
                            if (userMessage1.Length > 0)
                            {
                                userMessage.AddLine(userMessage1);
                            }


                            // The branch end nearer the intersection is the one moved, so the
                            // branch keeps its far end and direction.
                            var pointA = item.Value.GetCurve().GetEndPoint(0);
                            var pointB = item.Value.GetCurve().GetEndPoint(1);
                            Pipe pipe = item.Value;
                            if (pointA.DistanceTo(intersectionPoint) < pointB.DistanceTo(intersectionPoint))
                            {
                                WaterPipe.MovePipeCon(pipe, pointA, intersectionPoint);
                            }
                            else
                            {
                                WaterPipe.MovePipeCon(pipe, pointB, intersectionPoint);
                            }

                            WaterPipe.CreateElbowInstance(Doc, doorlinePipe3, pipe, out StringBuilder errorMessage2, out StringBuilder userMessage2);
                            if (errorMessage2.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage2);
                            }
                            if (userMessage2.Length > 0)
                            {
                                userMessage.AddLine(userMessage2);
                            }


                        }

                        // Per left pair: the horizontal reach grows by 120 mm, the drop depth by
                        // 300 mm, and the height offset later used by the right group by 90 mm.
                        moveLeft += UnitConversion.ToFoot(120);
                        moveLeftAdd += UnitConversion.ToFoot(300);
                        leftAdd += 90.0 / 304.8;
                        #endregion

                    }
                }
                #endregion

                #region 从右向左相交交叉
                if (cutTheLineRightPipe != null && cutTheLineRightPipe.Count > 0)
                {
                    foreach (KeyValuePair<Pipe, Pipe> item in cutTheLineRightPipe)
                    {
                        // The right group starts from the riser's endpoint 1 as well, but it
                        // climbs or drops to branchZ instead of a fixed depth.
                        var doorlinePipe1endPoint1 = item.Key.GetCurve().GetEndPoint(1);
                        Pipe verticalPipe = null;
                        // branchZ is read before leftAdd grows. Example: with two left pairs
                        // already drawn, leftAdd is 180 mm, so this branch target sits 180 mm
                        // above the branch's GetEvaluate Z, and the next right pair gets 270 mm.
                        double branchZ = item.Value.GetCurve().GetEvaluate().Z + leftAdd;
                        leftAdd += 90.0 / 304.8;
                        Pipe branchPipe = item.Value;
                        Line getTheLine4 = branchPipe.GetCurve().GetLine();
                        // Used only when no left pair was drawn and this is the first right pair:
                        // a vertical pipe from the riser end straight to branchZ.
                        if (moveLeft == 0)
                        {
                            #region 绘制小支管管段2
                            var verticalEnd = new XYZ(doorlinePipe1endPoint1.X, doorlinePipe1endPoint1.Y, branchZ);
                            verticalPipe = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                doorlinePipe1endPoint1, verticalEnd);
                            verticalPipe.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, item.Key, verticalPipe, out StringBuilder errorMessage1, out StringBuilder userMessage1);
                            if (errorMessage1.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage1);
                            }
                            if (userMessage1.Length > 0)
                            {
                                userMessage.AddLine(userMessage1);
                            }
                            #endregion

                            #region 绘制小支管管段1
                            // The branch line is lifted to branchZ and the top of the vertical
                            // pipe is projected onto it. The distance from the vertical top to
                            // that projection decides how the two are joined.
                            var iteLine = getTheLine4.UniteZ(branchZ);
                            XYZ getTheLine4_2 = verticalEnd.GetProject(iteLine);
                            var line1EndPoint1_1 = branchPipe.GetCurve().GetEndPoint(0);
                            var line1EndPoint2_2 = branchPipe.GetCurve().GetEndPoint(1);
                            // Over 90 mm, a horizontal run goes from the vertical top to the
                            // projection. That projection is then projected again onto the branch
                            // at its own height, and a null result is reported in errorMessage.
                            if (verticalEnd.DistanceTo(getTheLine4_2) > 90.0 / 304.8)
                            {
                                //计算管长
                                var doorlineNewPipeLine3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId,
                                    new ElementId(lowLevelId),
                                    verticalEnd, getTheLine4_2);
                                doorlineNewPipeLine3.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                                WaterPipe.CreateElbowInstance(Doc, item.Key, doorlineNewPipeLine3, out StringBuilder errorMessage2, out StringBuilder userMessage2);
                                var branchPoint = getTheLine4_2.GetProject(getTheLine4);
                                if (branchPoint == null)
                                {
                                    errorMessage.AddLine("出管井门上的支管存在问题，请检查");
                                }
                                else
                                {
                                    // The branch end nearer the second projection is moved onto
                                    // it, then elbows join the vertical pipe to the run and the
                                    // branch to the run.
                                    if (branchPoint.DistanceTo(line1EndPoint1_1) < branchPoint.DistanceTo(line1EndPoint2_2))
                                    {
                                        WaterPipe.MovePipeCon(branchPipe, line1EndPoint1_1, branchPoint);
                                    }
                                    else
                                    {
                                        WaterPipe.MovePipeCon(branchPipe, line1EndPoint2_2, branchPoint);
                                    }

                                    WaterPipe.CreateElbowInstance(Doc, verticalPipe, doorlineNewPipeLine3, out StringBuilder errorMessage3, out StringBuilder userMessage3);
                                    WaterPipe.CreateElbowInstance(Doc, branchPipe, doorlineNewPipeLine3, out StringBuilder errorMessage4, out StringBuilder userMessage4);
                                }
                            }
                            else
                            {
                                // At 90 mm or less, the join targets the branch end nearest the
                                // projection, and nearDirection points from that end toward the
                                // other end.
                                XYZ nearPoint = null;
                                XYZ nearDirection = null;
                                if (line1EndPoint1_1.DistanceTo(getTheLine4_2) < line1EndPoint2_2.DistanceTo(getTheLine4_2))
                                {
                                    nearPoint = line1EndPoint1_1;
                                    nearDirection = Line.CreateBound(line1EndPoint1_1, line1EndPoint2_2).Direction;
                                }
                                else
                                {
                                    nearPoint = line1EndPoint2_2;
                                    nearDirection = Line.CreateBound(line1EndPoint2_2, line1EndPoint1_1).Direction;
                                }

                                // If that end is still more than 90 mm from the vertical top, one
                                // pipe connects them directly, with an elbow at each end.
                                if (verticalEnd.DistanceTo(nearPoint) > 90.0 / 304.8)
                                {
                                    Pipe s = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId,
                                        new ElementId(lowLevelId),
                                        verticalEnd, nearPoint);
                                    s.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                                    WaterPipe.CreateElbowInstance(Doc, verticalPipe, s, out StringBuilder errorMessage2, out StringBuilder userMessage2);
                                    WaterPipe.CreateElbowInstance(Doc, branchPipe, s, out StringBuilder errorMessage3, out StringBuilder userMessage3);
                                }
                                else
                                {
                                    // Otherwise the branch end is first moved 90 mm along
                                    // nearDirection. The connecting pipe is then drawn to that new
                                    // end, so it is more than a zero-length piece.
                                    var orientation = nearPoint + 90.0 / 304.8 * nearDirection;
                                    WaterPipe.MovePipeCon(branchPipe, nearPoint, orientation);
                                    Pipe s = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId,
                                        new ElementId(lowLevelId),
                                        verticalEnd, orientation);
                                    s.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                                    WaterPipe.CreateElbowInstance(Doc, verticalPipe, s, out StringBuilder errorMessage2, out StringBuilder userMessage2);
                                    WaterPipe.CreateElbowInstance(Doc, branchPipe, s, out StringBuilder errorMessage3, out StringBuilder userMessage3);
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            #region 绘制小支管管段2
                            // Later right pairs start by pulling the riser's endpoint 1 back 50 mm
                            // along the riser's own direction, which makes room for the elbow of
                            // the new horizontal run.
                            var forTube = item.Key;
                            //水平回缩50毫米
                            var doorlinePipe0 = forTube.GetCurve().GetLine();
                            var doorlinePipe0avector = doorlinePipe0.Direction;
                            var doorlinePipe0endPoint1 = doorlinePipe0.GetEndPoint(1);
                            var doorlinePipe1newPipeStart = doorlinePipe0endPoint1 + JtUnitConversion.MmToFoot(50) * doorlinePipe0avector.Negate();
                            WaterPipe.MovePipeCon(forTube, doorlinePipe0endPoint1, doorlinePipe1newPipeStart);
                            // Regenerate is needed so GetCurve returns the shortened riser. The
                            // new endpoint 1 is read again after it.
                            Doc.Regenerate();
                            doorlinePipe1endPoint1 = forTube.GetCurve().GetEndPoint(1);

                            //自此向右延伸
                            var wallEnd = doorlinePipe1endPoint1 + moveLeft * doorWellDirect;
                            // Horizontal run along doorWellDirect by the current moveLeft at the
                            // riser end's height. Example: after one left pair and one right pair,
                            // moveLeft is 120 + 90 = 210 mm.
                            var doorlinePipe2point1 = new XYZ(wallEnd.X, wallEnd.Y, doorlinePipe1endPoint1.Z);
                            //计算管长
                            var doorlinePipe1 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                doorlinePipe1endPoint1, doorlinePipe2point1);

                            doorlinePipe1.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, item.Key, doorlinePipe1, out StringBuilder errorMessage1, out StringBuilder userMessage1);
                            if (errorMessage1.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage1);
                            }
                            if (userMessage1.Length > 0)
                            {
                                userMessage.AddLine(userMessage1);
                            }

                            // The vertical pipe goes from the end of the horizontal run to
                            // branchZ. Later steps treat doorlinePipe2point1 as the top of this
                            // vertical.
                            doorlinePipe2point1 = new XYZ(doorlinePipe2point1.X, doorlinePipe2point1.Y, branchZ);
                            verticalPipe = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                wallEnd, doorlinePipe2point1);
                            verticalPipe.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                            WaterPipe.CreateElbowInstance(Doc, doorlinePipe1, verticalPipe, out StringBuilder errorMessage2, out StringBuilder userMessage2);
                            if (errorMessage2.Length > 0)
                            {
                                errorMessage.AddLine(errorMessage2);
                            }
                            if (userMessage2.Length > 0)
                            {
                                userMessage.AddLine(userMessage2);
                            }
                            #endregion

                            #region 绘制小支管管段1
                            // Projection of the vertical top onto the branch line lifted to
                            // branchZ. Its distance from the vertical top picks one of three
                            // joins: over 90 mm, over 40 mm, or 40 mm or less.
                            var iteLine = getTheLine4.UniteZ(doorlinePipe2point1.Z);
                            XYZ getTheLine4_2 = doorlinePipe2point1.GetProject(iteLine);

                            // Over 90 mm: a horizontal run at branchZ to the projection, then a
                            // vertical piece s from the projection down or up to the branch
                            // height, so branchZ above the branch is bridged.
                            if (getTheLine4_2.DistanceTo(doorlinePipe2point1) > 90.0 / 304.8)
                            {
                                var point1 = getTheLine4_2;
                                //计算管长
                                var doorlineNewPipeLine3 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId,
                                    new ElementId(lowLevelId),
                                    doorlinePipe2point1, getTheLine4_2);
                                doorlineNewPipeLine3.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                                var line1EndPoint1_1 = getTheLine4.GetEndPoint(0);
                                var line1EndPoint2_2 = getTheLine4.GetEndPoint(1);
                                // The projection is moved to the Z of the branch line's endpoint
                                // 1. The nearer branch end is then stretched to it, and s runs
                                // from there up to the run's end at branchZ.
                                getTheLine4_2 =
                                    getTheLine4_2.UniteZ(line1EndPoint2_2.Z);
                                if (line1EndPoint1_1.DistanceTo(getTheLine4_2) <
                                    line1EndPoint2_2.DistanceTo(getTheLine4_2))
                                {
                                    WaterPipe.MovePipeCon(branchPipe, line1EndPoint1_1, getTheLine4_2);
                                }
                                else
                                {
                                    WaterPipe.MovePipeCon(branchPipe, line1EndPoint2_2, getTheLine4_2);
                                }

                                //计算管长
                                var s = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, new ElementId(lowLevelId),
                                    getTheLine4_2, point1);
                                // Three elbows join run to vertical, run to s, and s to branch, in
                                // that order along the route.
                                s.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));

                                WaterPipe.CreateElbowInstance(Doc, doorlineNewPipeLine3, verticalPipe, out StringBuilder errorMessage3, out StringBuilder userMessage3);
                                WaterPipe.CreateElbowInstance(Doc, doorlineNewPipeLine3, s, out StringBuilder errorMessage4, out StringBuilder userMessage4);
                                WaterPipe.CreateElbowInstance(Doc, s, branchPipe, out StringBuilder errorMessage5, out StringBuilder userMessage5);
                            }
                            else
                            {
                                // Between 40 mm and 90 mm: a 90 mm run toward the projection,
                                // which reaches past it, then a vertical piece to the branch
                                // line's GetEvaluate Z, then a link to the nearest branch end.
                                if (doorlinePipe2point1.DistanceTo(getTheLine4_2) > 40.0 / 304.8)
                                {
                                    var point2 = Line.CreateBound(doorlinePipe2point1, getTheLine4_2).Direction;
                                    var point1 = doorlinePipe2point1 + 90.0 / 304.8 * point2;
                                    //计算管长
                                    var doorlineNewPipeLine = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId,
                                        new ElementId(lowLevelId),
                                        doorlinePipe2point1, point1);
                                    doorlineNewPipeLine.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                                    WaterPipe.CreateElbowInstance(Doc, doorlineNewPipeLine, verticalPipe, out StringBuilder errorMessage3, out StringBuilder userMessage3);

                                    // risePoint keeps the run end's X and Y but takes the branch's
                                    // GetEvaluate Z, so cut4NewPipeLine2 is purely vertical.
                                    var risePoint = new XYZ(point1.X, point1.Y, getTheLine4.GetEvaluate().Z);
                                    var cut4NewPipeLine2 = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId,
                                        new ElementId(lowLevelId),
                                        point1, risePoint);
                                    cut4NewPipeLine2.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                                    WaterPipe.CreateElbowInstance(Doc, doorlineNewPipeLine, cut4NewPipeLine2, out StringBuilder errorMessage4, out StringBuilder userMessage4);

                                    XYZ nearPoint = null;
                                    XYZ nearDirection = null;
                                    var line1EndPoint1_1 = getTheLine4.GetEndPoint(0);
                                    var line1EndPoint2_2 = getTheLine4.GetEndPoint(1);
                                    if (line1EndPoint1_1.DistanceTo(risePoint) < line1EndPoint2_2.DistanceTo(risePoint))
                                    {
                                        nearPoint = line1EndPoint1_1;
                                        nearDirection = Line.CreateBound(line1EndPoint1_1, line1EndPoint2_2).Direction;
                                    }
                                    else
                                    {
                                        nearPoint = line1EndPoint2_2;
                                        nearDirection = Line.CreateBound(line1EndPoint2_2, line1EndPoint1_1).Direction;
                                    }

                                    // The same rule as the first-pair case applies: beyond 90 mm
                                    // the branch end is joined directly. Otherwise the branch end
                                    // is moved 90 mm along nearDirection and the link goes to that
                                    // point.
                                    if (nearPoint.DistanceTo(risePoint) > 90.0 / 304.8)
                                    {
                                        Pipe s = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId,
                                            new ElementId(lowLevelId),
                                            risePoint, nearPoint);
                                        s.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                                        WaterPipe.CreateElbowInstance(Doc, s, cut4NewPipeLine2, out StringBuilder errorMessage5, out StringBuilder userMessage5);
                                        WaterPipe.CreateElbowInstance(Doc, s, branchPipe, out StringBuilder errorMessage6, out StringBuilder userMessage6);
                                    }
                                    else
                                    {
                                        // Here the moved end is measured from risePoint rather
                                        // than from the branch end, so the branch end lands 90 mm
                                        // from the vertical piece's foot.
                                        var orientation = risePoint + 90.0 / 304.8 * nearDirection;
                                        WaterPipe.MovePipeCon(branchPipe, nearPoint, orientation);
                                        Pipe s = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId,
                                            new ElementId(lowLevelId),
                                            risePoint, orientation);
                                        s.UpdateMepCurveDiameter(UnitConversion.ToFoot(25));
                                        WaterPipe.CreateElbowInstance(Doc, s, cut4NewPipeLine2, out StringBuilder errorMessage5, out StringBuilder userMessage5);
                                        WaterPipe.CreateElbowInstance(Doc, s, branchPipe, out StringBuilder errorMessage6, out StringBuilder userMessage6);
                                    }
                                }
                                else
                                {
                                    // At 40 mm or less, no new piece is drawn. The branch end is
                                    // stretched to the projected point and only the rising leg and
                                    // the branch are joined.
                                    var branchCurve = branchPipe.GetCurve();
                                    var branchStart = branchCurve.GetEndPoint(0);
                                    var branchEnd = branchCurve.GetEndPoint(1);
                                    if (getTheLine4_2.DistanceTo(branchStart) < getTheLine4_2.DistanceTo(branchEnd))
                                    {
                                        WaterPipe.MovePipeCon(branchPipe, branchStart, getTheLine4_2);
                                    }
                                    else
                                    {
                                        WaterPipe.MovePipeCon(branchPipe, branchEnd, getTheLine4_2);
                                    }

                                    WaterPipe.CreateElbowInstance(Doc, verticalPipe, branchPipe, out StringBuilder errorMessage3, out StringBuilder userMessage3);
                                    if (errorMessage3.Length > 0)
                                    {
                                        errorMessage.AddLine(errorMessage3);
                                    }
                                    if (userMessage3.Length > 0)
                                    {
                                        userMessage.AddLine(userMessage3);
                                    }
                                }
                            }
                            #endregion
                        }

                        // Per right pair, the horizontal reach grows by 90 mm and moveLeftAdd by
                        // 100 mm. moveLeftAdd is not read again after the left loop.
                        moveLeft += UnitConversion.ToFoot(90);
                        moveLeftAdd += UnitConversion.ToFoot(100);
                    }
                }
                #endregion

                #region 开始围绕着两个立管进行链接

                // Every riser in the sorted dictionary gets fittings, whether or not it was paired
                // with a branch.
                foreach (KeyValuePair<XYZ, Pipe> item in tubeWellPointAndPipe)
                {
                    Dictionary<FamilyInstance, XYZ> threeType = new Dictionary<FamilyInstance, XYZ>();
                    // Fitting points are laid out from the riser's endpoint 0 along its normalized
                    // line direction: shut-off at 150 mm, stress reliever at 320 mm, water meter
                    // at 450 mm.
                    var thirdDirection = item.Value.GetCurve().GetLine().Direction.Normalize();
                    // Every fitting is created on myLevel with the riser's "偏移" value, so it
                    // shares the riser's level and offset.
                    var riserOffset = item.Value.GetParameter("偏移").AsDouble();
                    var firstPoint = item.Value.GetCurve().GetEndPoint(0);
                    XYZ firstGatePoint = firstPoint + UnitConversion.ToFoot(150) * thirdDirection;
                    XYZ firstZeroPoint = firstPoint + UnitConversion.ToFoot(320) * thirdDirection;
                    XYZ firstWaterPoint = firstPoint + UnitConversion.ToFoot(450) * thirdDirection;
                    FamilyInstance gateInstance = WaterFamilyInstance.CreateInstance(Doc,
                        firstGatePoint, shutOffSymbol, myLevel, riserOffset);

                    FamilyInstance waterInstance = WaterFamilyInstance.CreateInstance(Doc,
                        firstWaterPoint,
                        waterMeterSymbol, myLevel, riserOffset);

                    FamilyInstance firstZero = null;

                    // When myLevel's Id equals that of any level in twoLevel, no stress reliever
                    // is created, and only the shut-off and the meter go onto this riser.
                    bool isNotLevel = false;
                    foreach (var level in twoLevel)
                    {
                        if (myLevel.Id == level.Id)
                        {
                            isNotLevel = true;
                            break;
                        }
                    }

                    if (!isNotLevel)
                    {
                        firstZero = WaterFamilyInstance.CreateInstance(Doc,
                            firstZeroPoint,
                            stressRelieverSymbol, myLevel, riserOffset);
                    }

                    // Insertion order gate, reliever, meter follows the distance from endpoint 0,
                    // and the loop below inserts the fittings in that order.
                    threeType.Add(gateInstance, firstGatePoint);
                    if (firstZero != null)
                    {
                        threeType.Add(firstZero, firstZeroPoint);
                    }

                    threeType.Add(waterInstance, firstWaterPoint);
                    // Regenerate makes the new instances' locations readable before GetPoint is
                    // called on them.
                    Doc.Regenerate();

                    // Starts with the riser alone. Each insertion may add the pipe piece it
                    // returns, so later fittings search every piece and not just the original
                    // riser.
                    List<Pipe> allPipeList = new List<Pipe>();
                    allPipeList.Add(item.Value);
                    // The fittings are placed and inserted inside one sub-transaction under the
                    // outer transaction.
                    using (SubTransaction tx2 = new SubTransaction(Doc))
                    {
                        tx2.Start();
                        foreach (var item2 in threeType)
                        {
                            var vectorX = XYZ.BasisX;
                            // GetAngle's result is passed through AngleToRadian, and a result of
                            // -1 is treated as 0.
                            var angle = vectorX.GetAngle(thirdDirection);
                            if (angle == -1)
                            {
                                angle = 0;
                            }

                            // Each fitting turns about a vertical axis through its own insertion
                            // point, so it lines up with the riser without moving.
                            var axis = item2.Value.GetAxisRotation(XYZ.BasisZ);
                            ElementTransformUtils.RotateElement
                                (Doc, item2.Key.Id, axis, angle.AngleToRadian());
                            //旋转阀门
                            Pipe firstPipe = null;
                            // Finds the pipe piece whose line is closest to the fitting's GetPoint
                            // location. If allPipeList were empty, firstPipe would stay null.
                            var minDistance = double.MaxValue;
                            foreach (var item3 in allPipeList)
                            {
                                var pipeLine = item3.GetCurve().GetLine();

                                XYZ p = item2.Key.GetPoint();
                                if (pipeLine.Distance(p) < minDistance)
                                {
                                    minDistance = pipeLine.Distance(p);
                                    firstPipe = item3;
                                }
                            }

                            // The pipe returned by InsertHPipeValve is cast to Pipe. Whichever of
                            // the returned pipe and the searched pipe is not yet in the list is
                            // added. If the list already holds neither, nothing is added.
                            var pipeNew = PipeUtils.InsertHPipeValve(firstPipe, Doc, item2.Key, true) as Pipe;
                            //插入阀门
                            if (allPipeList.Contains(pipeNew))
                            {
                                allPipeList.Add(firstPipe);
                            }
                            else if (allPipeList.Contains(firstPipe))
                            {
                                allPipeList.Add(pipeNew);
                            }
                        }

                        tx2.Commit();

                    }
                }
                #endregion
                // The commit keeps both the branch routing and the fittings together, and nothing
                // is kept before this point.
                t.Commit();
                #endregion
            }



        }
    }
}
