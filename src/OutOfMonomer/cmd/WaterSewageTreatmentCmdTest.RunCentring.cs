/*
 * Turns a chain of straight pipe route segments into a centred, merged, trimmed and optionally
 * extended route between the parallel boundary lines passed as publicCurves. ArrangeLineCenter
 * works in stages over one shared List<MinCurveInfo>. First it centres each segment between its
 * nearest left and right parallel boundaries. Then it merges parallel segments that can be joined
 * without crossing a boundary, and extends or trims each segment to meet the one before it. If an
 * outlet line is given, it runs the first unobstructed segment out to that line. Entries dropped
 * along the way are set to null and removed with RemoveNull between stages. GetTwoMinCurveInfo
 * does the left/right boundary lookup used at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using ObnoRex.RevitCommon;

using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.frm;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Functions;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential;
using ObnoRex.RevitCommon.GeneralConfig;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Entity;

using ObnoRex.ResidentialWaterMonomer.OutOfMonomer;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {
        /// <summary>
        /// Returns one MinCurveInfo per surviving segment, in route order, each holding the final
        /// routeCurve. Every segment is cast to Line, so routeCurves and publicCurves must hold
        /// only lines, and routeCurves must not be empty.
        /// </summary>
        public List<MinCurveInfo> ArrangeLineCenter(List<Curve> routeCurves, List<Curve> publicCurves, Curve outLine = null)
        {
            // This point is taken before ArrangeLineGroup can change the segments. It is later
            // used to decide which of two mergeable parallel segments stays in place.
            XYZ planStartPoint = routeCurves.First().GetEndPoint(0);
            bool isMin = false;
            if (routeCurves.First().Length < JtUnitConversion.MmToFoot(150))
            {
                isMin = true;
            }
            List<MinCurveInfo> minCurveInfos = ArrangeLineGroup(routeCurves, publicCurves);
            // From here on the segments come from ArrangeLineGroup, so routeCurves[i] matches
            // minCurveInfos[i].routeCurve in the centring loop below.
            routeCurves = minCurveInfos.Select(x =>x.routeCurve).ToList();
            // The boundaries are lifted to the route's elevation so that the side tests and
            // intersections below work in one horizontal plane.
            WaterLine.SetCurvesZ(publicCurves, routeCurves.First().GetEndPoint(0).Z);
            int lineNum = 0;
            List<Curve> maxCurves;
            #region H3B3.9基准管路布置
            //对称布置
            for (int i = 0; i < minCurveInfos.Count; i++)
            {
                // The last segment is never centred. It keeps the position ArrangeLineGroup gave
                // it.
                if (i == minCurveInfos.Count - 1)
                {
                    break;
                }
                Curve curCurve = minCurveInfos[i].routeCurve;
                XYZ startCurve = curCurve.GetEndPoint(0);
                XYZ endCurve = curCurve.GetEndPoint(1);
                XYZ direction = ((Line)curCurve).Direction;
                // The route direction rotated by π/2 defines the "left" side. A boundary whose
                // perpendicular offset points that way goes into lefts, and one pointing the
                // opposite way goes into rights.
                XYZ roteDirection = direction.GetRoteOration(Math.PI / 2, false);
                List<Curve> lefts = new List<Curve>();
                List<Curve> rights = new List<Curve>();
                // Only boundaries parallel to the segment are sorted. Any that lie on the
                // segment's own line, within Revit's short-curve tolerance, are skipped because
                // they have no side.
                foreach (Curve publicCurve in publicCurves)
                {
                    if (!JtLine.IsParallel((Line)curCurve, (Line)publicCurve))
                    {
                        continue;
                    }
                    XYZ midpoints = publicCurve.Evaluate(0.5, true);
                    XYZ midProject = midpoints.GetProject((Line)curCurve);
                    if (midpoints.DistanceTo(midProject) < Doc.Application.ShortCurveTolerance)
                    {
                        continue;
                    }
                    // This is the unit vector from the segment's line to the boundary midpoint.
                    // The 0.01 tolerance on the comparisons only accepts offsets that are truly
                    // perpendicular.
                    XYZ directionss = Line.CreateBound(midProject, midpoints).Direction;
                    if (directionss.DistanceTo(roteDirection) < 0.01)
                    {
                        lefts.Add(publicCurve);
                    }
                    else if (directionss.DistanceTo(roteDirection.Negate()) < 0.01)
                    {
                        rights.Add(publicCurve);
                    }
                }
                MinCurveInfo l = GetCurveMinCurve(curCurve, lefts);
                l.routeCurve = curCurve;
                MinCurveInfo r = GetCurveMinCurve(curCurve, rights);
                r.routeCurve = curCurve;
                // If either side's nearest boundary is more than 4000 mm away, the segment is left
                // where it is and keeps its earlier MinCurveInfo data.
                if (l.lenght > JtUnitConversion.MmToFoot(4000) || r.lenght > JtUnitConversion.MmToFoot(4000))
                {
                    continue;
                }
                minCurveInfos[i].minLenghtCurve1 = l;
                minCurveInfos[i].minLenghtCurve2 = r;
                // The segment is moved so that both gaps become the average. For example, with
                // left 200 mm and right 600 mm, halfLenght is 400 mm, and the segment moves 200 mm
                // against l.direction so each side ends up 400 mm.
                double LenghtAll = l.lenght + r.lenght;
                double halfLenght = LenghtAll / 2;
                if (l.lenght < halfLenght)
                {
                    double move = halfLenght - l.lenght;
                    // routeCurves[i] is the same curve as minCurveInfos[i].routeCurve at this
                    // point, so the move starts from the segment's position before centring.
                    Curve curve = routeCurves[i].MoveCurve(l.direction.Negate(), move);
                    minCurveInfos[i].routeCurve = curve;
                }
                else if (r.lenght < halfLenght)
                {
                    double move = halfLenght - r.lenght;
                    Curve curve = routeCurves[i].MoveCurve(r.direction.Negate(), move);
                    minCurveInfos[i].routeCurve = curve;
                }

                // Both recorded gaps are set to the centred value even when the lengths were
                // already equal and nothing moved.
                minCurveInfos[i].minLenghtCurve1.lenght = halfLenght;
                minCurveInfos[i].minLenghtCurve2.lenght = halfLenght;
            }
            RemoveNull(minCurveInfos);
            // The centred list is compacted first, so the indices used in the merge and trim loop
            // refer to real segments.
            HandleCurves(minCurveInfos);
            #endregion

            for (int i = 0; i < minCurveInfos.Count; i++)
            {
                if (minCurveInfos[i] == null)
                {
                    continue;
                }
                Curve curCurve = minCurveInfos[i].routeCurve;
                XYZ stratcurCurve = curCurve.GetEndPoint(0);
                XYZ endcurCurve = curCurve.GetEndPoint(1);
                XYZ curDirection = ((Line)curCurve).Direction;
                // The nearest earlier non-null segment is the "front" one. The extend/trim step
                // below joins the current segment to it, and it stays null for the first segment.
                int frontIndex = -1;
                MinCurveInfo frontCurve = null;
                Curve frontMaxCurve = null;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (minCurveInfos[j] != null)
                    {
                        frontIndex = j;
                        frontCurve = minCurveInfos[j];
                        frontMaxCurve = minCurveInfos[j].routeCurve;
                        break;
                    }
                }

                bool isAllPublic = true;
                int isPublic = -1;
                // This looks for the first later segment that is parallel to the current one and
                // can be reached from it. Reachable means that none of the four lines joining
                // their endpoints crosses a boundary.
                for (int j = i + 1; j < minCurveInfos.Count; j++)
                {
                    bool isParallel = JtLine.IsParallel((Line)curCurve, (Line)minCurveInfos[j].routeCurve);
                    if (!isParallel)
                    {
                        continue;
                    }
                    Curve isParallelPublicCurve = minCurveInfos[j].routeCurve;
                    XYZ isStart = isParallelPublicCurve.GetEndPoint(0);
                    XYZ isEnd = isParallelPublicCurve.GetEndPoint(1);
                    Curve startCurve = Line.CreateBound(stratcurCurve, isStart);
                    Curve startCurveToEnd = Line.CreateBound(stratcurCurve, isEnd);
                    Curve endcurve = Line.CreateBound(endcurCurve, isStart);
                    Curve endcurveToEnd = Line.CreateBound(endcurCurve, isEnd);
                    isAllPublic = true;
                    foreach (Curve publicCurve in publicCurves)
                    {
                        XYZ pare = null;
                        // Any crossing on any of the four connectors rules that candidate out. The
                        // search then moves on to the next parallel segment.
                        if (CurveRelationUtil.IntersectCurve(startCurve, publicCurve, out pare, false, false, false) || CurveRelationUtil.IntersectCurve(startCurveToEnd, publicCurve, out pare, false, false, false) || CurveRelationUtil.IntersectCurve(endcurve, publicCurve, out pare, false, false, false) || CurveRelationUtil.IntersectCurve(endcurveToEnd, publicCurve, out pare, false, false, false))
                        {
                            isAllPublic = false;
                            break;
                        }
                    }
                    if (isAllPublic)
                    {
                        isPublic = j;
                        break;
                    }
                }
                if (isPublic != -1)
                {
                    XYZ isPublicStart = minCurveInfos[isPublic].routeCurve.GetEndPoint(0);
                    XYZ isPublicEnd = minCurveInfos[isPublic].routeCurve.GetEndPoint(1);
                    Line isPublicCurve = Line.CreateBound(isPublicStart, isPublicEnd);
                    XYZ startInCur = isPublicStart.GetProject((Line)curCurve);
                    XYZ endInCur = isPublicEnd.GetProject((Line)curCurve);
                    XYZ startInPublic = stratcurCurve.GetProject(isPublicCurve);
                    XYZ endInPublic = endcurCurve.GetProject(isPublicCurve);
                    // The two are only merged when neither segment's endpoints project inside the
                    // other. That means they sit end to end along their shared direction rather
                    // than side by side.
                    bool isOverlap = JtXYZ.IsInLine(startInCur, curCurve, false) || JtXYZ.IsInLine(endInCur, curCurve, false)
                        || JtXYZ.IsInLine(startInPublic, isPublicCurve, false) || JtXYZ.IsInLine(endInPublic, isPublicCurve, false);
                    if (!isOverlap)
                    {
                        // The perpendicular distances from the route's start point to each line
                        // decide which line stays put. The line nearer the start is kept, and the
                        // other is shifted onto it before GetMinLenghtXYZ combines them.
                        XYZ curIsProject = planStartPoint.GetProject((Line)curCurve);
                        XYZ isProject = planStartPoint.GetProject(isPublicCurve);
                        double upper = planStartPoint.DistanceTo(curIsProject);
                        double lower = planStartPoint.DistanceTo(isProject);
                        if (lower < upper)
                        {
                            XYZ midpoint1 = curCurve.Evaluate(0.5, true);
                            XYZ midProject1 = midpoint1.GetProject(isPublicCurve);
                            Line line1 = Line.CreateBound(midpoint1, midProject1);
                            XYZ direction = line1.Direction;
                            double length = line1.Length;
                            Curve movecurve = JtCurve.MoveCurve(curCurve, direction, length);
                            isPublicCurve = GetMinLenghtXYZ(isPublicCurve, movecurve, 1);
                            // The merged line is turned back to the current segment's direction if
                            // it came out reversed. Later steps compare directions against
                            // curDirection.
                            if (isPublicCurve.Direction.DistanceTo(curDirection) > 0.01)
                            {
                                isPublicCurve = Line.CreateBound(isPublicCurve.GetEndPoint(1), isPublicCurve.GetEndPoint(0));
                            }
                            minCurveInfos[i].routeCurve = isPublicCurve;
                            curCurve = isPublicCurve;
                        }
                        else if (upper < lower)
                        {
                            // This mirrors the branch above with the roles swapped. The found
                            // segment is shifted onto the current segment's line.
                            XYZ midpoint1 = isPublicCurve.Evaluate(0.5, true);
                            XYZ midProject1 = midpoint1.GetProject((Line)curCurve);
                            Line line1 = Line.CreateBound(midpoint1, midProject1);
                            XYZ direction = line1.Direction;
                            double length = line1.Length;
                            Curve movecurve = isPublicCurve.MoveCurve(direction, length);
                            isPublicCurve = GetMinLenghtXYZ(curCurve, movecurve, 1);
                            if (isPublicCurve.Direction.DistanceTo(curDirection) > 0.01)
                            {
                                isPublicCurve = Line.CreateBound(isPublicCurve.GetEndPoint(1), isPublicCurve.GetEndPoint(0));
                            }
                            minCurveInfos[i].routeCurve = isPublicCurve;
                            curCurve = isPublicCurve;
                        }
                        // Everything from the next segment up to the merged one is dropped,
                        // including segments in between that were not parallel. This also happens
                        // when both distances are equal and no merge line was built.
                        for (int j = i + 1; j <= isPublic; j++)
                        {
                            minCurveInfos[j] = null;
                        }
                    }
                }
                #region H3B 3.11,管路延长与缩短的问题
                // The first surviving segment has no front segment, so there is nothing to join
                // and it is left as it is.
                if (frontMaxCurve == null) { continue; }
                XYZ startOfFront = frontMaxCurve.GetEndPoint(0);
                XYZ endOfFront = frontMaxCurve.GetEndPoint(1);
                XYZ start = curCurve.GetEndPoint(0);
                XYZ end = curCurve.GetEndPoint(1);
                XYZ frontDirection = ((Line)frontMaxCurve).Direction;
                // For a parallel front segment, the current segment is moved sideways onto the
                // front segment's line. It uses the first endpoint-to-endpoint connector whose
                // direction matches the rotated direction within 0.01.
                if (JtLine.IsParallel((Line)curCurve, (Line)frontMaxCurve))
                {
                    XYZ direction = ((Line)curCurve).Direction;
                    XYZ roteDirection = direction.GetRoteOration(Math.PI / 2, false);
                    Line startToStart = Line.CreateBound(start, startOfFront);
                    Line endToEnd = Line.CreateBound(end, endOfFront);
                    Line startToEnd = Line.CreateBound(start, endOfFront);
                    Line endToStart = Line.CreateBound(end, startOfFront);
                    if (JtXYZ.IsVectorsEqual(startToStart.Direction, roteDirection, false, 0.01))
                    {
                        minCurveInfos[i].routeCurve = JtCurve.MoveCurve(curCurve, startToStart.Direction, start.DistanceTo(startOfFront));
                    }
                    else if (JtXYZ.IsVectorsEqual(endToEnd.Direction, roteDirection, false, 0.01))
                    {
                        minCurveInfos[i].routeCurve = JtCurve.MoveCurve(curCurve, endToEnd.Direction, end.DistanceTo(endOfFront));
                    }
                    else if (JtXYZ.IsVectorsEqual(startToEnd.Direction, roteDirection, false, 0.01))
                    {
                        minCurveInfos[i].routeCurve = JtCurve.MoveCurve(curCurve, startToEnd.Direction, start.DistanceTo(endOfFront));
                    }
                    else if (JtXYZ.IsVectorsEqual(endToStart.Direction, roteDirection, false, 0.01))
                    {
                        minCurveInfos[i].routeCurve = JtCurve.MoveCurve(curCurve, endToStart.Direction, end.DistanceTo(startOfFront));
                    }
                }
                else
                {
                    XYZ interSection = new XYZ();
                    // The flags passed here let the two segments be intersected even where the
                    // meeting point lies beyond their ends, which is what allows extension as well
                    // as trimming.
                    CurveRelationUtil.IntersectCurve(curCurve, frontMaxCurve, out interSection, false, true, true);
                    // The two endpoint flags and the two in-line flags pick which segment is cut
                    // or stretched to the meeting point.
                    bool onCurEnd = interSection.DistanceTo(start) < 0.01 || interSection.DistanceTo(end) < 0.01;
                    bool onFrontEnd = interSection.DistanceTo(startOfFront) < 0.01 || interSection.DistanceTo(endOfFront) < 0.01;
                    bool inCur = JtXYZ.IsInLine(interSection, curCurve, false);
                    bool inFront = JtXYZ.IsInLine(interSection, frontMaxCurve, false);
                    bool changeCur = false;
                    bool changeFront = false;
                    // When the meeting point is at neither segment's end, both segments are re-cut
                    // to it. When it is at an end of only one segment, only the other one is
                    // changed, and only if the point is not inside the segment it sits on.
                    if (!onCurEnd && !onFrontEnd)
                    {
                        changeCur = true;
                        changeFront = true;
                    }
                    else if (onCurEnd && !onFrontEnd && !inCur)
                    {
                        changeFront = true;
                    }
                    else if (!onCurEnd && onFrontEnd && !inFront)
                    {
                        changeCur = true;
                    }
                    if (changeCur)
                    {
                        // The endpoint farther from the meeting point is kept. For example, a
                        // segment from (0,0) to (10,0) meeting at (12,0) keeps (0,0) and becomes
                        // (0,0)–(12,0), so it is extended by 2.
                        XYZ farCur = start.DistanceTo(interSection) > end.DistanceTo(interSection) ? start : end;
                        Line newCur = Line.CreateBound(interSection, farCur);
                        // The rebuilt line is reversed if needed so that it keeps the segment's
                        // original direction.
                        if (newCur.Direction.DistanceTo(curDirection) > 0.01)
                        {
                            newCur = Line.CreateBound(farCur, interSection);
                        }
                        minCurveInfos[i].routeCurve = newCur;
                    }
                    if (changeFront)
                    {
                        XYZ farFront = startOfFront.DistanceTo(interSection) > endOfFront.DistanceTo(interSection) ? startOfFront : endOfFront;
                        Line newFront = Line.CreateBound(interSection, farFront);
                        if (newFront.Direction.DistanceTo(frontDirection) > 0.01)
                        {
                            newFront = Line.CreateBound(farFront, interSection);
                        }
                        // Re-cutting the front segment here changes an earlier entry. That entry
                        // is not revisited, but it becomes the joining target again only if it
                        // stays the nearest non-null entry.
                        minCurveInfos[frontIndex].routeCurve = newFront;
                    }
                }
                #endregion
            }
            // Merged segments set to null above are removed before the outlet stage.
            RemoveNull(minCurveInfos);

            #region H3B 3.13排出管路的引出
            // Without an outlet line the route ends where the trimming left it.
            if (outLine != null)
            {
                for (int j = 0; j < minCurveInfos.Count; j++)
                {
                    XYZ start = minCurveInfos[j].routeCurve.GetEndPoint(0);
                    XYZ end = minCurveInfos[j].routeCurve.GetEndPoint(1);
                    XYZ direction = ((Line)minCurveInfos[j].routeCurve).Direction;
                    // A long ray is cast forward from each segment's start along its direction. It
                    // is flattened to the outlet's elevation so it can meet the outlet line in
                    // plan.
                    Line ray = Line.CreateBound(start, start + direction * 9999);
                    ray = JtLine.UniteZ(ray, outLine.GetEndPoint(0).Z);
                    XYZ interSection = null;
                    bool isOk = CurveRelationUtil.IntersectCurve(ray, outLine, out interSection, false, false, false);
                    if (interSection != null)
                    {
                        // The ray is cut back to end exactly at the outlet before it is tested
                        // against the boundaries.
                        ray = Line.CreateBound(start, interSection);
                        bool isClear = true;
                        foreach (Curve curve in publicCurves)
                        {
                            // Boundaries that run along the ray, or lie within 0.01 ft of it, are
                            // not treated as obstacles. Only boundaries that cross it block it.
                            if (JtLine.IsCollinear(((Line)curve), ray, 0.0022965879265091863) || JtLine.GetDistance((Line)curve, ray) < 0.01)
                            {
                                continue;
                            }
                            // The ray is moved to each boundary's elevation before the crossing
                            // test. A crossing only counts if the hit point lies on the ray.
                            Line l = JtLine.UniteZ(ray, curve.GetEndPoint(0).Z);
                            XYZ p = null;
                            if (CurveRelationUtil.IntersectCurve(l, curve, out p, false, false, false))
                            {
                                if (JtXYZ.IsInLine(p, l, false))
                                {
                                    isClear = false;
                                    break;
                                }
                            }
                        }
                        if (isClear)
                        {
                            // The first segment whose path to the outlet is clear is replaced by
                            // that path. Every segment after it is dropped, so the route now ends
                            // at the outlet.
                            minCurveInfos[j].routeCurve = ray;
                            if (j == minCurveInfos.Count - 1)
                            {
                                break;
                            }
                            for (int i = j + 1; i < minCurveInfos.Count; i++)
                            {
                                minCurveInfos[i] = null;
                            }
                            break;
                        }
                    }
                }
            }
            #endregion
            // This compacts the list again after the outlet stage cleared trailing entries.
            RemoveNull(minCurveInfos);

            // The side gaps are measured again on the final geometry. minLenghtCurve1 and lenght
            // are set from the nearer side and minLenghtCurve2 from the farther side. When both
            // sides are exactly equal, the earlier values are kept.
            foreach (MinCurveInfo j in minCurveInfos)
            {
                List<MinCurveInfo> l = GetTwoMinCurveInfo(j.routeCurve, publicCurves);
                MinCurveInfo b1 = l.First();
                MinCurveInfo b2 = l.Last();
                if (b1.lenght == b2.lenght)
                {
                    continue;
                }
                else if (b1.lenght > b2.lenght)
                {
                    j.lenght = b2.lenght;
                    j.minLenghtCurve1 = b2;
                    j.minLenghtCurve2 = b1;
                }
                else if (b1.lenght < b2.lenght)
                {
                    j.lenght = b1.lenght;
                    j.minLenghtCurve1 = b1;
                    j.minLenghtCurve2 = b2;
                }
            }
            maxCurves = minCurveInfos.Select(x => x.routeCurve).ToList();
            return minCurveInfos;
        }

        /// <summary>
        /// This measures one segment against the parallel boundaries on each side and returns a
        /// two-item list: the left result first and the right result second. The sides are sorted
        /// the same way as in ArrangeLineCenter's centring loop.
        /// </summary>
        public List<MinCurveInfo> GetTwoMinCurveInfo(Curve routeCurve, List<Curve> publicCurves)
        {
            XYZ startCurves = routeCurve.GetEndPoint(0);
            XYZ endCurves = routeCurve.GetEndPoint(1);
            XYZ directions = ((Line)routeCurve).Direction;
            XYZ roteDirections = directions.GetRoteOration(Math.PI / 2, false);
            List<Curve> lefts = new List<Curve>();
            List<Curve> rights = new List<Curve>();
            foreach (Curve publicCurve in publicCurves)
            {
                if (!JtLine.IsParallel((Line)routeCurve, (Line)publicCurve))
                {
                    continue;
                }
                XYZ midpoints = publicCurve.Evaluate(0.5, true);
                XYZ midProject = midpoints.GetProject((Line)routeCurve);
                // Boundaries on the segment's own line, within the short-curve tolerance, are
                // skipped. They cannot be assigned to either side.
                if (midpoints.DistanceTo(midProject) < Doc.Application.ShortCurveTolerance)
                {
                    continue;
                }
                XYZ directionss = Line.CreateBound(midProject, midpoints).Direction;
                if (directionss.DistanceTo(roteDirections) < 0.01)
                {
                    lefts.Add(publicCurve);
                }
                else if (directionss.DistanceTo(roteDirections.Negate()) < 0.01)
                {
                    rights.Add(publicCurve);
                }
            }
            MinCurveInfo l = GetCurveMinCurve(routeCurve, lefts);
            l.routeCurve = routeCurve;
            MinCurveInfo r = GetCurveMinCurve(routeCurve, rights);
            r.routeCurve = routeCurve;
            // Both results point back at the given segment, so callers can use either one without
            // looking anything else up.
            return new List<MinCurveInfo>() { l, r };
        }
    }
}
