using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using System.Windows.Controls;


namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    using Common = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
    public partial class TestClass1 : YjBaseCommand
    {
        /// <summary>
        /// Returns points keyed by a running number that counts every accepted step over all three
        /// walls, so keys can have gaps where a step was too near a wall end. Later steps read
        /// doorbianxian, secondLine and thirdLine without null checks, so the boundary passed in
        /// must let all three be found.
        /// </summary>
        public Dictionary<int, XYZ> NoAndLine2(FamilyInstance door,
           List<Curve> roomcurveList, ref StringBuilder problem)
        {
            // Holds the walls to walk under keys 1, 2 and 3, in walking order away from the door.
            Dictionary<int, Line> newLines = new Dictionary<int, Line>();
            Dictionary<int, XYZ> points = new Dictionary<int, XYZ>();
            XYZ doorpoint = door.GetPoint();
            List<Line> roomLines = new List<Line>();
            foreach (Curve curve in roomcurveList)
            {
                roomLines.Add(curve.GetLine());
            }
            // The edge nearest the door point is taken as the door's own wall. It is removed from
            // roomLines so it cannot be picked as a side or later wall.
            Line lin = GetNearLine(doorpoint, roomLines);
            for (int i = 0; i < roomLines.Count; i++)
            {
                if (roomLines[i].IsEqual(lin, 0.01))
                {
                    roomLines.Remove(roomLines[i]);
                }
            }
            XYZ nearStart = lin.GetEndPoint(0);
            XYZ nearEnd = lin.GetEndPoint(1);
            List<Line> li = new List<Line>();
            foreach (Line sideLine in roomLines)
            {
                XYZ sideStart = sideLine.GetEndPoint(0);
                XYZ sideEnd = sideLine.GetEndPoint(1);
                // A side edge is any remaining edge that shares an endpoint with the door wall,
                // within IsAlmostEqualTo's tolerance. In a four-sided boundary there is one at
                // each end of the door wall.
                if (nearStart.IsAlmostEqualTo(sideStart) || nearStart.IsAlmostEqualTo(sideEnd) || nearEnd.IsAlmostEqualTo(sideStart) || nearEnd.IsAlmostEqualTo(sideEnd)) 
                {
                    li.Add(sideLine);
                }
                else continue;
            }
            XYZ firstPoint = null;
            Line doorbianxian = null;
            if (li!=null && li.Count>0)
            {
                // The last candidate that matches an entry of roomLines is kept, not the first, so
                // list order decides which side of the door is walked.
                foreach (Line candidate in li)
            {
                bool flag = false;
                foreach (Line item in roomLines)
                {
                    if (candidate.IsEqual(item, 0.01))
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    doorbianxian = candidate;
                }
            }
            }
            else {
                problem.Append("没有找到门旁边的线");
            }
            XYZ doorS = doorbianxian.GetEndPoint(0);
            XYZ doorE = doorbianxian.GetEndPoint(1);
            XYZ doorpoint1 = door.GetPoint();
            // Turns the side line so it starts at its endpoint nearer the door, making firstPoint
            // the far corner where the next wall begins. Example: if the door is 4 from doorS and
            // 1 from doorE, the line runs doorE to doorS and firstPoint is doorS.
            if (doorpoint1.DistanceTo(doorS) > doorpoint1.DistanceTo(doorE))
            {
                doorbianxian = Line.CreateBound(doorE, doorS);
                firstPoint = doorS;
            }
            else
            {
                doorbianxian = Line.CreateBound(doorS, doorE);
                firstPoint = doorE;
            }
            for (int i = 0; i < roomLines.Count; i++)
            {
                if (roomLines[i].IsEqual(doorbianxian, 0.01))
                {
                    roomLines.Remove(roomLines[i]);
                }
            }
            Line secondLine = null;
            XYZ secondPoint = null;
            // The next wall is the first remaining edge with an endpoint at firstPoint, and
            // secondPoint is its other end, the corner where the third wall starts.
            foreach (Line line in roomLines)
            {
                XYZ lineS = line.GetEndPoint(0);
                XYZ lineE = line.GetEndPoint(1);
                if (firstPoint.IsAlmostEqualTo(lineS))
                {
                    secondLine = line;
                    secondPoint = lineE;
                    break;
                }
                else if (firstPoint.IsAlmostEqualTo(lineE))
                {
                    secondLine = line;
                    secondPoint = lineS;
                    break;
                }
            }
            XYZ ss = secondLine.GetEndPoint(0);
            XYZ ee = secondLine.GetEndPoint(1);
            if (ss.IsAlmostEqualTo(firstPoint))
            {
                secondLine = Line.CreateBound(ss, ee);
            }
            else
            {
                secondLine = Line.CreateBound(ee, ss);
            }
            for (int i = 0; i < roomLines.Count; i++)
            {
                if (roomLines[i].IsEqual(secondLine, 0.01))
                {
                    roomLines.Remove(roomLines[i]);
                }
            }
            Line thirdLine = null;
            if (roomLines != null)
            {
                // Only a single leftover edge is accepted as the third wall. With none or several
                // left, a message is appended and thirdLine stays null.
                if (roomLines.Count == 1)
                {
                    thirdLine = roomLines.First();
                    XYZ s1 = thirdLine.GetEndPoint(0);
                    XYZ e1 = thirdLine.GetEndPoint(1);
                    // Turned to start at secondPoint so the three walls form one continuous path.
                    if (s1.IsAlmostEqualTo(secondPoint))
                    {
                        thirdLine = Line.CreateBound(s1, e1);
                    }
                    else
                    {
                        thirdLine = Line.CreateBound(e1, s1);
                    }
                }
                else { problem.Append("获取线时判断有误"); }
            }
            else { problem.Append("获取线时判断有误"); }
            if (doorbianxian != null && secondLine != null && thirdLine != null)
            {
                newLines.Add(1, doorbianxian);
                newLines.Add(2, secondLine);
                newLines.Add(3, thirdLine);
            }
            //这里不需要事务
            using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "as"))
            {
                transaction.Start();
                transaction.Commit();
            }

            if (doorbianxian.Length > secondLine.Length)
            {
                Line firstLine = null;
                Dictionary<int, Line> newnewLines = new Dictionary<int, Line>();
                foreach (var pair in newLines)
                {
                    int flag = pair.Key;
                    double distance = Common.UnitConversion.ToFoot(70 * 10);
                    if (flag == 1)
                    {
                        XYZ lineP = pair.Value.Direction;
                        XYZ newPoint = pair.Value.GetEndPoint(0) + distance * lineP;
                        firstLine = Line.CreateBound(newPoint, pair.Value.GetEndPoint(1));
                    }
                    else
                    {
                        newnewLines.Add(pair.Key, pair.Value);
                    }
                }
                newLines.Clear();
                foreach (var item in newnewLines)
                {
                    newLines.Add(item.Key, item.Value);
                }
                if (firstLine != null)
                {
                    newLines.Add(1, firstLine);
                }
            }
            // After the remove-and-add above, the dictionary is rebuilt sorted by key so the walls
            // are walked in the order 1, 2, 3.
            newLines = newLines.OrderBy(o => o.Key).ToDictionary(p => p.Key, o => o.Value);
            // num grows with each accepted step, whether or not that step's point is stored.
            int num = 1;
            foreach (Line wallLine in newLines.Values)
            {
                // yLine is an unbounded line through the door point, parallel to this wall.
                // Projecting the wall point P onto it and taking P to endP gives tPP, a direction
                // square to the wall and pointing toward the door's line.
                XYZ N = wallLine.Direction;
                XYZ P = wallLine.GetEvaluate();
                XYZ downPoint = doorpoint + 10 * N;
                Line yLine = Line.CreateBound(doorpoint, downPoint);
                yLine.MakeUnbound();
                XYZ endP = yLine.Project(P).XYZPoint;
                XYZ firstP = wallLine.GetEndPoint(0);
                XYZ lastP = wallLine.GetEndPoint(1);
                // The divisions are integer ones: 1150 / 10 is 115, 2650 / 10 is 265 and 1500 / 10
                // is 150, with nothing lost to truncation.
                double start = Common.UnitConversion.ToFoot(1150 / 10);
                double dis = Common.UnitConversion.ToFoot(1150 / 10);
                XYZ tPP = Line.CreateBound(P, endP).Direction;
                // count caps the steps at the wall length divided by ToFoot(115), rounded down.
                // The distance test in the loop usually stops it sooner.
                int count = (int)(wallLine.Length / Common.UnitConversion.ToFoot(1150 / 10));
                // The walk starts at the wall's start point, shifted ToFoot(115) sideways off the
                // wall along tPP.
                XYZ lastPlacedPoint = firstP + start * tPP;
                // firstAlpha is the least distance a point must keep from the wall's end point. It
                // drops from ToFoot(265) to ToFoot(115) on the third wall, so points run closer to
                // that wall's end.
                double firstAlpha = Common.UnitConversion.ToFoot(2650 / 10);
                if (wallLine.GetEvaluate().IsAlmostEqualTo(thirdLine.GetEvaluate()))
                {
                    firstAlpha = Common.UnitConversion.ToFoot(1150 / 10);
                }
                for (int i = 0; i < count; i++)
                {
                    
                    // The first point sits dis (1150 / 10) along the wall from lastPlacedPoint. Every
                    // later point is 1500 / 10 past the previous one, because dis is reassigned
                    // right after its first use.
                    XYZ thisP = lastPlacedPoint + dis * N;
                    dis = Common.UnitConversion.ToFoot(1500 / 10);
                    // The first step that comes nearer than firstAlpha to the end stops this wall.
                    // Example in ToFoot's input units for a wall 1000 long: steps land 115, 265,
                    // 415, 565 and 715 along it, each 115 to the side. At 715 the distance to the
                    // end is about √(285² + 115²) ≈ 307, which passes; at 865 it is about √(135² +
                    // 115²) ≈ 177, which is below 265, so the wall yields five steps.
                    if (thisP.DistanceTo(lastP) >= firstAlpha)
                    {
                        lastPlacedPoint = thisP;
                        wallLine.UniteZ(thisP.Z);
                        // A point is stored only if its projection lies within the wall and more
                        // than 0.328 feet, in Revit's internal length unit, from both ends.
                        // Otherwise num still advances and leaves a gap in the keys.
                        XYZ projectedPoint = wallLine.Project(thisP).XYZPoint;
                        if (projectedPoint.IsInLine(wallLine))
                        {
                            if (wallLine.GetEndPoint(1).DistanceTo(projectedPoint) > 0.32808398950131235 && wallLine.GetEndPoint(0).DistanceTo(projectedPoint) > 0.32808398950131235)
                            {
                                points.Add(num, thisP);
                            }
                        }
                        num++;
                    }
                    else { break; }
                }
            }
            return points;
        }
        public Dictionary<int, XYZ> NoAndLine(FamilyInstance door,
            List<Curve> curves, List<Curve> roomcurveList, XYZ fireHydrantPipe, ref StringBuilder problem, ref bool isOK)
        {
            Dictionary<int, Line> newLines = new Dictionary<int, Line>();
            Dictionary<int, XYZ> points = new Dictionary<int, XYZ>();
            List<Line> curveLines = new List<Line>();
            foreach (Curve curve in curves)
            {
                curveLines.Add(curve.GetLine());
            }
            XYZ doorpoint = door.GetPoint();
            List<Line> roomLines = new List<Line>();
            foreach (Curve curve in roomcurveList)
            {
                roomLines.Add(curve.GetLine());
            }
            // Every room edge collinear with the nearest edge is dropped, within 0.0023 feet. The
            // i-- re-checks the same index after a removal so adjacent matches are not skipped.
            Line lin = GetNearLine(doorpoint, roomLines);
            for (int i = 0; i < roomLines.Count; i++)
            {
                if (roomLines[i].IsCollinear(lin, 0.0022965879265091863))
                {
                    roomLines.Remove(roomLines[i]);
                    i--;
                }
            }
            XYZ nearStart = lin.GetEndPoint(0);
            XYZ nearEnd = lin.GetEndPoint(1);
            List<Line> li = new List<Line>();
            // Side candidates come from curves rather than from the room boundary.
            foreach (Line sideLine in curveLines)
            {
                XYZ sideStart = sideLine.GetEndPoint(0);
                XYZ sideEnd = sideLine.GetEndPoint(1);
                if ((nearStart.IsAlmostEqualTo(sideStart) || nearStart.IsAlmostEqualTo(sideEnd) || nearEnd.IsAlmostEqualTo(sideStart) || nearEnd.IsAlmostEqualTo(sideEnd)))
                {
                    li.Add(sideLine);
                }
                else continue;
            }
            XYZ firstPoint = null;
            Line doorbianxian = null;
            if (li != null && li.Count > 0)
            {
                // A candidate counts only if it matches a room edge, so a curve that touches the
                // door wall but is not part of the room is ignored. The last match wins.
                foreach (Line candidate in li)
                {
                    bool flag = false;
                    foreach (Line item in roomLines)
                    {
                        if (candidate.IsEqual(item, 0.01))
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        doorbianxian = candidate;
                    }
                }
            }
            else
            {
                problem.Append("没有找到门旁边的线");
            }
            // Exactly one message is appended whichever way no side line was found: the else
            // branch above covers an empty li, and this covers a non-empty li with no match.
            if (doorbianxian == null)
            {
                if (li.Count > 0)
                {
                    problem.Append("没有找到门旁边的线");
                }
                return points;
            }
            XYZ doorS = doorbianxian.GetEndPoint(0);
            XYZ doorE = doorbianxian.GetEndPoint(1);
            XYZ doorpoint1 = door.GetPoint();
            if (doorpoint1.DistanceTo(doorS) > doorpoint1.DistanceTo(doorE))
            {
                doorbianxian = Line.CreateBound(doorE, doorS);
                firstPoint = doorS;
            }
            else
            {
                doorbianxian = Line.CreateBound(doorS, doorE);
                firstPoint = doorE;
            }
            for (int i = 0; i < roomLines.Count; i++)
            {
                if (roomLines[i].IsEqual(doorbianxian, 0.01))
                {
                    roomLines.Remove(roomLines[i]);
                }
            }
            Line secondLine = null;
            XYZ secondPoint = null;
            foreach (Line line in roomLines)
            {
                XYZ lineS = line.GetEndPoint(0);
                XYZ lineE = line.GetEndPoint(1);
                if (firstPoint.IsAlmostEqualTo(lineS))
                {
                    secondLine = line;
                    secondPoint = lineE;
                    break;
                }
                else if (firstPoint.IsAlmostEqualTo(lineE))
                {
                    secondLine = line;
                    secondPoint = lineS;
                    break;
                }
            }
            XYZ ss = secondLine.GetEndPoint(0);
            XYZ ee = secondLine.GetEndPoint(1);
            if (ss.IsAlmostEqualTo(firstPoint))
            {
                secondLine = Line.CreateBound(ss, ee);
            }
            else
            {
                secondLine = Line.CreateBound(ee, ss);
            }
            for (int i = 0; i < roomLines.Count; i++)
            {
                if (roomLines[i].IsEqual(secondLine, 0.01))
                {
                    roomLines.Remove(roomLines[i]);
                }
            }
            Line thirdLine = null;
            if (roomLines != null)
            {
                if (roomLines.Count == 1)
                {
                    thirdLine = roomLines.First();
                    XYZ s1 = thirdLine.GetEndPoint(0);
                    XYZ e1 = thirdLine.GetEndPoint(1);
                    if (s1.IsAlmostEqualTo(secondPoint))
                    {
                        thirdLine = Line.CreateBound(s1, e1);
                    }
                    else
                    {
                        thirdLine = Line.CreateBound(e1, s1);
                    }
                }
                else { problem.Append("获取线时判断有误"); }
            }
            else { problem.Append("获取线时判断有误"); }
            if (doorbianxian != null && secondLine != null && thirdLine != null)
            {
                newLines.Add(1, doorbianxian);
                newLines.Add(2, secondLine);
                newLines.Add(3, thirdLine);
            }
            //这里不需要事务
            using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "as"))
            {
                transaction.Start();
                transaction.Commit();
            }

            // Same trim as in NoAndLine2, but the hydrant can change the distance. The distance is
            // recomputed for each of the three entries, yet only key 1 uses it.
            if (doorbianxian.Length > secondLine.Length)
            {
                Line firstLine = null;
                Dictionary<int, Line> newnewLines = new Dictionary<int, Line>();
                foreach (var item in newLines)
                {
                    int flag = item.Key;
                    XYZ point = (doorbianxian.GetEndPoint(0));
                    double distance = Common.UnitConversion.ToFoot(70 * 10);
                    if (fireHydrantPipe != null)
                    {
                        XYZ projected = doorbianxian.Project(fireHydrantPipe).XYZPoint;
                        if (projected != null)
                        {
                            isOK = false;
                        };
                        if (point.DistanceTo(fireHydrantPipe) < Common.UnitConversion.ToFoot(200))
                        {
                            distance = Common.UnitConversion.ToFoot(70 * 10 + 5 * 10);
                        }
                    }

                    if (flag == 1)
                    {
                        XYZ lineP = item.Value.Direction;
                        XYZ newPoint = item.Value.GetEndPoint(0) + distance * lineP;
                        firstLine = Line.CreateBound(newPoint, item.Value.GetEndPoint(1));
                    }
                    else
                    {
                        newnewLines.Add(item.Key, item.Value);
                    }
                }
                newLines.Clear();
                foreach (var item in newnewLines)
                {
                    newLines.Add(item.Key, item.Value);
                }
                if (firstLine != null)
                {
                    newLines.Add(1, firstLine);
                }
            }
            newLines = newLines.OrderBy(o => o.Key).ToDictionary(p => p.Key, o => o.Value);
            int num = 1;
            foreach (Line wallLine in newLines.Values)
            {
                XYZ N = wallLine.Direction;
                XYZ P = wallLine.GetEvaluate();
                XYZ downPoint = doorpoint + 10 * N;
                Line yLine = Line.CreateBound(doorpoint, downPoint);
                yLine.MakeUnbound();
                XYZ endP = yLine.Project(P).XYZPoint;
                XYZ firstP = wallLine.GetEndPoint(0);
                XYZ lastP = wallLine.GetEndPoint(1);
                double start = Common.UnitConversion.ToFoot(1150 / 10);
                double dis = Common.UnitConversion.ToFoot(1150 / 10);
                XYZ tPP = Line.CreateBound(P, endP).Direction;
                int count = (int)(wallLine.Length / Common.UnitConversion.ToFoot(1150 / 10));
                XYZ lastPlacedPoint = firstP + start * tPP;
                double firstAlpha = Common.UnitConversion.ToFoot(2650 / 10);
                if (wallLine.GetEvaluate().IsAlmostEqualTo(thirdLine.GetEvaluate()))
                {
                    firstAlpha = Common.UnitConversion.ToFoot(1150 / 10);
                }
                for (int i = 0; i < count; i++)
                {
                    XYZ thisP = lastPlacedPoint + dis * N;
                    dis = Common.UnitConversion.ToFoot(1500 / 10);

                    // With a hydrant, a step that is far enough from the wall end is accepted only
                    // if it is at least ToFoot(200) from the hydrant. The edge clearance for
                    // stored points is also larger here, 0.377 feet instead of 0.328.
                    if (fireHydrantPipe != null)
                    {
                        if (thisP.DistanceTo(lastP) >= firstAlpha)
                        {
                            if (thisP.DistanceTo(fireHydrantPipe) >= Common.UnitConversion.ToFoot(200))
                            {
                                lastPlacedPoint = thisP;
                                wallLine.UniteZ(thisP.Z);
                                XYZ projectedPoint = wallLine.Project(thisP).XYZPoint;
                                if (projectedPoint.IsInLine(wallLine))
                                {
                                    if (wallLine.GetEndPoint(1).DistanceTo(projectedPoint) > 0.37729658792650916 && wallLine.GetEndPoint(0).DistanceTo(projectedPoint) > 0.37729658792650916)
                                    {
                                        points.Add(num, thisP);
                                    }
                                }
                                num++;
                            }
                            else
                            {
                                // A step too near the hydrant uses no number. The next step is
                                // measured ToFoot(150) along the wall from the hydrant point
                                // itself, so placement resumes just past it.
                                lastPlacedPoint = fireHydrantPipe;
                            }
                        }
                        else { break; }
                    }
                    else if (thisP.DistanceTo(lastP) >= firstAlpha)
                    {
                        lastPlacedPoint = thisP;
                        wallLine.UniteZ(thisP.Z);
                        XYZ projectedPoint = wallLine.Project(thisP).XYZPoint;
                        if (projectedPoint.IsInLine(wallLine))
                        {
                            if (wallLine.GetEndPoint(1).DistanceTo(projectedPoint) > 0.32808398950131235 && wallLine.GetEndPoint(0).DistanceTo(projectedPoint) > 0.32808398950131235)
                            {
                                points.Add(num, thisP);
                            }
                        }
                        num++;
                    }
                    else { break; }
                }
            }
            return points;
        }
        //距离最近的边
        public Line GetNearLine(XYZ point, List<Line> Lines)
        {
            Line doorLine = null;
            double min = double.MaxValue;
            foreach (Line item in Lines)
            {
                if (item.Distance(point) < min)
                {
                    doorLine = item;
                    min = item.Distance(point);
                }
                else continue;
            }

            return doorLine;
        }
    }
}
