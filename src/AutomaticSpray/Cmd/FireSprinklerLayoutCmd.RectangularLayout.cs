/*
 * Lays out sprinkler points for a rectangular room from its wall curves. StraightLineLayout spaces
 * points along one edge, shrinking the wall distance and sprinkler spacing in 50 mm steps until
 * every constraint holds. RectangularLayout runs it on one edge of each parallel pair and draws
 * cross lines to the paired edge, taking their crossings as the grid. It then records, for each
 * wall, the row nearest to it with wall distances and spacing. IsRertangul tests four curves for
 * right-angle neighbours, and GetPoints gathers distinct points from a region block tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// 喷淋集合点
        /// </summary>
        /// <param name="sprayRegionBlock"></param>
        /// <param name="points"></param>
        public void GetPoints(SprayRegionBlock sprayRegionBlock, ref List<XYZ> points)
        {
            // Child blocks are walked first, so their points come before this block's own. The
            // same ref list is shared by every recursion level.
            if (sprayRegionBlock.ChildrenRegionBlockPostProBound != null)
            {
                foreach (var item in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                {
                    GetPoints(item.Key, ref points);
                }
            }
            foreach (var item in sprayRegionBlock.GroupBounds)
            {
                if (item.PointDatas != null)
                {
                    foreach (var sprayPointProgramData in item.PointDatas)
                    {
                        foreach (var xyz in sprayPointProgramData.Points)
                        {
                            // Null entries in a point list are skipped rather than stored.
                            if (xyz == null)
                            {
                                continue;
                            }
                            // Duplicates are judged by JtXYZ.IsContains, so a point that repeats
                            // across groups or child blocks is added only once.
                            if (JtXYZ.IsContains(points,xyz) == false)
                            {
                                points.Add(xyz);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 矩形特殊情况
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        public List<SprayRecBoundInfo> RectangularLayout(List<Curve> curves, Dictionary<Curve, List<Curve>> extendLines)
        {
            // A null map is replaced by an empty one, so every curve gets a null extension list
            // from the loop below.
            if (extendLines == null)
            {
                extendLines = new Dictionary<Curve, List<Curve>>();
            }
            //短边
            List<KeyValuePair<Curve, List<Curve>>> short_edige = new List<KeyValuePair<Curve, List<Curve>>>();
            //长边
            List<KeyValuePair<Curve, List<Curve>>> LongEdige = new List<KeyValuePair<Curve, List<Curve>>>();
            // Each curve is given an entry if it lacks one. The dictionary then holds all edges
            // plus any extra keys the caller passed in.
            foreach (Curve curve in curves)
            {
                if (!extendLines.ContainsKey(curve))
                {
                    extendLines.Add(curve, null);
                }
            }
            // The first dictionary entry seeds short_edige. Every other entry whose normalised
            // direction equals the seed's joins it, and the rest go to LongEdige, so the split is
            // made by direction, not by length.
            short_edige.Add(extendLines.First());
            foreach (var ccs in extendLines)
            {
                if (JtCurve.IsEqual(ccs.Key, extendLines.FirstOrDefault().Key))
                {
                    continue;
                }

                if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(ccs.Key).Direction), JtXYZ.GetNormal(JtCurve.GetLine(extendLines.FirstOrDefault().Key).Direction)))
                {
                    short_edige.Add(ccs);
                }
                else
                {
                    LongEdige.Add(ccs);
                }
            }

            //错层情况
            List<Curve> points = new List<Curve>();
            // If either group's first edge is under 200 mm, the whole layout returns null. Each
            // group also needs at least two entries, because index 1 is read below as the paired
            // edge.
            if (short_edige[0].Key.Length < JtUnitConversion.MmToFoot(200) || LongEdige[0].Key.Length < JtUnitConversion.MmToFoot(200))
            {
                return null;
            }

            // Each point placed along short_edige[0] is joined to its projection on
            // short_edige[1], giving lines across the room. The same is done from LongEdige, so
            // the two families of lines cross each other.
            List<XYZ> pointsShort = StraightLineLayout(short_edige[0].Key, short_edige[0].Value);
            foreach (var item in pointsShort)
            {
                points.Add(Line.CreateBound(item, item.GetProject(JtCurve.GetLine(short_edige[1].Key))));
            }
            List<XYZ> pointsLong = StraightLineLayout(LongEdige[0].Key, LongEdige[0].Value);
            foreach (var item in pointsLong)
            {
                points.Add(Line.CreateBound(item, item.GetProject(JtCurve.GetLine(LongEdige[1].Key))));
            }

            //交点
            List<XYZ> intersectionPoint = new List<XYZ>();
            // Every pair is checked once, since j counts down to i + 1. Parallel pairs are
            // skipped, and crossings are not de-duplicated. For example, 2 points on one edge and
            // 3 on the other give 2 and 3 lines and 6 grid points.
            for (int i = 0; i < points.Count; i++)
            {
                for (int j = points.Count - 1; j > i; j--)
                {
                    if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(points[i]).Direction), JtXYZ.GetNormal(JtCurve.GetLine(points[j]).Direction)))
                    {
                        continue;
                    }
                    var xyz = JtLine.GetInterPoint(JtCurve.GetLine(points[i]), JtCurve.GetLine(points[j]));
                    if (xyz != null)
                    {
                        intersectionPoint.Add(xyz);
                    }
                }
            }
            List<SprayRecBoundInfo> sprayRecBoundInfos = new List<SprayRecBoundInfo>();
            foreach (var curve in curves)
            {
                var sprayRecBounInfo = new SprayRecBoundInfo();
                sprayRecBounInfo.Curve = curve;
                Dictionary<double, List<XYZ>> distance_xyzs = new Dictionary<double, List<XYZ>>();
                foreach (var xyz in intersectionPoint)
                {
                    // The projection is given the grid point's own Z, so the distance to the wall
                    // is measured horizontally. It is rounded to 3 decimals so that points in one
                    // row share a key.
                    var extendPoint = JtXYZ.UniteZ(JtXYZ.GetProject(xyz, JtCurve.GetLine(curve)), xyz.Z);
                    var distance = Math.Round(xyz.DistanceTo(extendPoint), 3);
                    if (distance_xyzs.ContainsKey(distance))
                    {
                        distance_xyzs[distance].Add(xyz);
                    }
                    else
                    {
                        distance_xyzs.Add(distance, new List<XYZ>() { xyz });
                    }
                }
                // Sorting ascending makes the first entry the row of grid points nearest this
                // wall.
                distance_xyzs = distance_xyzs.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                if (distance_xyzs.Count == 0)
                {
                    // No grid points makes the whole method return null, which discards the walls
                    // already processed.
                    return null;
                }
                List<SprayPointProgramData> pointDatas = new List<SprayPointProgramData>();
                // The two directions from GetVertical build a line reaching 100 feet each side of
                // xyz. The grid points lying on it form the column that runs away from the wall
                // through xyz.
                var normalPoints = JtXYZ.GetVertical(JtXYZ.GetNormal(JtCurve.GetLine(curve).Direction));
                foreach (var xyz in distance_xyzs.FirstOrDefault().Value)
                {
                    var line = Line.CreateBound(JtXYZ.GetExtendPoint(xyz, normalPoints[0], 100), JtXYZ.GetExtendPoint(xyz, normalPoints[1], 100));
                    SprayPointProgramData pointData = new SprayPointProgramData();
                    pointData.Point = xyz;
                    List<XYZ> roomPoints = new List<XYZ>();
                    foreach (var roomPoint in intersectionPoint)
                    {
                        if (JtXYZ.IsInLine(roomPoint, line))
                        {
                            roomPoints.Add(roomPoint);
                        }
                    }
                    // pointData.Points keeps the unsorted list. The sorted list assigned next is a
                    // new list, used only for the far-end values.
                    pointData.Points = roomPoints;
                    roomPoints = roomPoints.OrderBy(x => x.DistanceTo(line.GetEndPoint(0))).ToList();
                    ProgramData programData = new ProgramData();
                    var projected = xyz.GetProject(JtCurve.GetLine(curve));
                    var leftDistance = projected.DistanceTo(xyz);
                    programData.LeftWallDistance = leftDistance;
                    programData.LeftWallPoint = xyz;
                    // anotherCurve is the first curve that neither intersects nor overlaps this
                    // wall, which is the opposite wall in a rectangle. It stays null if no curve
                    // qualifies.
                    Curve anotherCurve = null;
                    foreach (var item in curves)
                    {
                        if (JtLine.GetInterPoint(JtCurve.GetLine(item), JtCurve.GetLine(curve)) != null || JtLine.GetOverlappingLine(JtCurve.GetLine(item), JtCurve.GetLine(curve)) != null)
                        {
                            continue;
                        }
                        anotherCurve = item;
                        break;
                    }
                    // If xyz heads the sorted column, the last point is taken as the far end;
                    // otherwise the first point is. RightWallDistance measures that far end to the
                    // opposite wall. BaseSprinklerDistance is the gap between the first two sorted
                    // points and stays unset for a one-point column.
                    if (xyz.Equals(roomPoints.FirstOrDefault()))
                    {
                        var anotherProjected = roomPoints.LastOrDefault().GetProject(JtCurve.GetLine(anotherCurve));
                        var anotherRightDistance = anotherProjected.DistanceTo(roomPoints.LastOrDefault());
                        programData.RightWallDistance = anotherRightDistance;
                        programData.RightWallPoint = roomPoints.LastOrDefault();
                        if (roomPoints.Count > 1)
                        {
                            programData.BaseSprinklerDistance = roomPoints[0].DistanceTo(roomPoints[1]);
                        }
                    }
                    else
                    {
                        var anotherProjected = roomPoints.FirstOrDefault().GetProject(JtCurve.GetLine(anotherCurve));
                        var anotherRightDistance = anotherProjected.DistanceTo(roomPoints.FirstOrDefault());
                        programData.RightWallDistance = anotherRightDistance;
                        programData.RightWallPoint = roomPoints.FirstOrDefault();
                        if (roomPoints.Count > 1)
                        {
                            programData.BaseSprinklerDistance = roomPoints[0].DistanceTo(roomPoints[1]);
                        }
                    }
                    pointData.ProgramData = programData;
                    pointDatas.Add(pointData);
                }
                sprayRecBounInfo.PointDatas = pointDatas;
                // The wall-level ProgramData is computed from the nearest row alone.
                ProgramData programDataBound = new ProgramData();
                List<XYZ> one = new List<XYZ>();
                foreach (var xyz in distance_xyzs.FirstOrDefault().Value)
                {
                    one.Add(xyz);
                }
                var point = one.FirstOrDefault();
                // The auxiliary line runs along the wall through the row's first point. Sorting by
                // distance to its start orders the row along the wall.
                var auxiliaryLine =Line.CreateBound(JtXYZ.GetExtendPoint(point, JtXYZ.GetNormal(JtCurve.GetLine(curve).Direction), 100), JtXYZ.GetExtendPoint(point, JtXYZ.GetNormal(JtCurve.GetLine(curve).Direction.Negate()), 100));
                one = one.OrderBy(x => x.DistanceTo(auxiliaryLine.GetEndPoint(0))).ToList();

                // The curves that intersect this wall are its neighbours. At least two are needed,
                // because indices 0 and 1 are read.
                List<Curve> anotherCurves = new List<Curve>();
                foreach (Curve item in curves)
                {
                    if (JtCurve.IsEqual(item, curve))
                    {
                        continue;
                    }
                    if (JtLine.GetInterPoint(JtCurve.GetLine(curve), JtCurve.GetLine(item)) != null)
                    {
                        anotherCurves.Add(item);
                    }
                }
                var projectionPoint = JtXYZ.GetProject(one.FirstOrDefault(), JtCurve.GetLine(anotherCurves[0]));
                var distancef = one.FirstOrDefault().DistanceTo(projectionPoint);
                var projectionPoint2 = JtXYZ.GetProject(one.FirstOrDefault(), JtCurve.GetLine(anotherCurves[1]));
                var distances = one.FirstOrDefault().DistanceTo(projectionPoint2);
                // Whichever neighbour is closer to the first row point becomes the left wall. The
                // last row point, measured to the other neighbour, gives the right wall. For
                // example, distances of 1.5 ft to anotherCurves[0] and 8 ft to anotherCurves[1]
                // make [0] the left wall, and the right distance is taken from the last point to
                // [1].
                if (distancef < distances)
                {
                    programDataBound.LeftWallDistance = distancef;
                    programDataBound.LeftWallPoint = one.FirstOrDefault();
                    var projectionPoint3 = JtXYZ.GetProject(one.LastOrDefault(), JtCurve.GetLine(anotherCurves[1]));
                    var distancef3 = one.LastOrDefault().DistanceTo(projectionPoint3);
                    programDataBound.RightWallPoint = one.LastOrDefault();
                    programDataBound.RightWallDistance = distancef3;
                    if (one.Count > 1)
                    {
                        programDataBound.BaseSprinklerDistance = one[0].DistanceTo(one[1]);
                    }
                }
                else
                {
                    programDataBound.LeftWallDistance = distances;
                    programDataBound.LeftWallPoint = one.FirstOrDefault();
                    var projectionPoint4 = JtXYZ.GetProject(one.LastOrDefault(), JtCurve.GetLine(anotherCurves[0]));
                    var distances4 = one.LastOrDefault().DistanceTo(projectionPoint4);
                    programDataBound.RightWallPoint = one.LastOrDefault();
                    programDataBound.RightWallDistance = distances4;
                    if (one.Count > 1)
                    {
                        programDataBound.BaseSprinklerDistance = one[0].DistanceTo(one[1]);
                    }

                }
                sprayRecBounInfo.ProgramData = programDataBound;
                sprayRecBoundInfos.Add(sprayRecBounInfo);
            }
            return sprayRecBoundInfos;
        }

        /// <summary>
        /// 计算一条直线上的点位
        /// </summary>
        /// <param name="curve">当前直线</param>
        /// <param name="curves">当前直线集合</param>
        public List<XYZ> StraightLineLayout(Curve curve, List<Curve> curves)
        {
            // Both values start at their maximums from the class fields, are in millimetres, and
            // only shrink on retries. All spacing here is in millimetres until converted to feet
            // for placement.
            var spacingSpring = spacingSprinkmax;                 //创建变量用来存储最大喷淋间距
            var spacingWall = spacingWallmax;                     //创建变量用来存储最大贴墙距
            double length = JtUnitConversion.FootToMm(curve.Length);   //当前直线的长度
            List<XYZ> points = new List<XYZ>();     //用于存储计算得到的点位
            List<double> paddingSpacing = new List<double>();       //边距
            // f is 0 only on the first pass through the short case. After it is set, later passes
            // switch to wall-based placement.
            int f = 0;
            while (true)
            {
                // Every retry clears points, so leaving through this check returns an empty list.
                if (spacingWall < 300)  //贴墙距小于0.3则跳出该循环
                {
                    break;
                }
                // Once the spacing drops below 1800, the wall distance gives up 50 mm and the
                // spacing is reset to 3600.
                if (spacingSpring < 1800)  //喷淋间距小于1.8则贴墙距减少50最小到0.3然后间距定位3600
                {
                    spacingWall -= 50;
                    spacingSpring = 3600;
                }
                // The first pass places one point at mid-length. Later passes place a point at the
                // wall distance, and a second one 1800 further on if more than 1900 remains past
                // the first. For example, length 3000 with wall distance 500 gives points at 500
                // and 2300.
                if (length <= 3600)  //当总长度小于3600则只布置一个喷淋
                {
                    if (f == 0)
                    {
                        f = 1;
                        paddingSpacing.Add(JtUnitConversion.MmToFoot(length / 2));
                    }
                    else
                    {
                        paddingSpacing.Add(JtUnitConversion.MmToFoot(spacingWall));
                        if (length - spacingWall > 1900)
                        {
                            paddingSpacing.Add(JtUnitConversion.MmToFoot(spacingWall + 1800));
                        }
                    }
                }
                else if (length <= 5000)  //如果总长度小于等于5000则贴墙距加上一个不满足1.8则贴墙距加少50最小到0.3、满足1.8则布置到50最小1.8
                {
                    // Two points are placed, one at each wall distance. The gap between them must
                    // be at least 1800 and is floored to a multiple of 50. For example, length
                    // 4500 with wall distance 1500 gives a 1500 gap, so the wall distance steps
                    // down to 1350, leaving a gap of 1800 and points at 1350 and 3150.
                    double k = length - spacingWall * 2;    //喷淋点之间的间距
                    if (k < 1800)
                    {
                        spacingWall -= 50;
                        continue;
                    }
                    if (k % 50 != 0)
                    {
                        k -= k % 50;
                    }
                    paddingSpacing.Add(JtUnitConversion.MmToFoot(spacingWall));
                    paddingSpacing.Add(JtUnitConversion.MmToFoot(spacingWall + k));
                }
                else       //总长度大于5000
                {
                    // The span between wall distances is split into the fewest gaps no larger than
                    // spacingSpring. A gap off a multiple of 50 is rounded up to the next one, so
                    // 3320 becomes 3350. For example, length 10000, wall distance 1700 and spacing
                    // 3600 give a span of 6600, 2 gaps of 3300, and points at 1700, 5000 and 8300.
                    double spacing = length - spacingWall * 2;   //喷淋之间的总间距
                    double num = Math.Ceiling(spacing / spacingSpring);  //间距个数
                    double num1 = spacing / num;   //喷淋之间的间距
                    if (Math.Round(num1 % 50) != 0)
                    {
                        num1 += 50 - num1 % 50;
                    }

                    // A gap under 1800 lowers the allowed spacing and retries. Below 1800 that
                    // spacing triggers the reset at the top of the loop.
                    if (num1 < 1800)
                    {
                        spacingSpring -= 50;
                        continue;
                    }
                    if (spacingWall < 0.3)
                    {
                        JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                        break;
                    }
                    if (spacing < 1800)
                    {
                        spacingWall -= 0.1;
                        continue;

                    }
                    if (num == 0)
                    {
                        paddingSpacing.Add(JtUnitConversion.MmToFoot(spacingWall));
                        paddingSpacing.Add(JtUnitConversion.MmToFoot(spacingWall + spacing));
                    }
                    else
                    {
                        // The loop runs from 0 to num inclusive, giving num + 1 points, with one
                        // at each end of the span.
                        for (int i = 0; i <= num; i++)
                        {
                            paddingSpacing.Add(JtUnitConversion.MmToFoot(spacingWall) + i * JtUnitConversion.MmToFoot(num1));
                        }
                    }
                }
                foreach (var padding in paddingSpacing)
                {
                    // Each offset is measured from the curve's start point along its direction, in
                    // feet.
                    var point = curve.GetEndPoint(0).GetExtendPoint(JtCurve.GetLine(curve).Direction, padding);  //定位点
                    points.Add(point);
                }

                // Every curve in curves must hold at least one placed point. At the first curve
                // that has none, the spacing drops by 50 and the pass is cleared and retried; from
                // the second short pass on, the wall distance drops as well. An empty list leaves
                // wu false and accepts the points.
                if (curves != null)
                {
                    bool wu = false;
                    foreach (var c in curves)
                    {
                        wu = true;
                        foreach (var p in points)
                        {
                            if (p.IsInLine(JtCurve.GetLine(c)))
                            {
                                wu = false;
                                break;
                            }
                        }
                        if (wu)
                        {
                            spacingSpring -= 50;
                            break;
                        }
                    }
                    if (wu)
                    {
                        if (f == 1)
                        {
                            spacingWall -= 50;
                        }
                        points.Clear();
                        paddingSpacing.Clear();
                        continue;
                    }
                }
                // The layout passes every check here, so the loop ends and the points are
                // returned.
                break;
            }
            return points;
        }

        /// <summary>
        /// Only four curves can pass. The first curve must meet two non-collinear curves at angles
        /// that round to 90 or 270 degrees, and the second curve must meet two others the same way.
        /// In the second loop, curves whose GetEvaluate nearly equals the second curve's own are
        /// skipped.
        /// </summary>
        public bool IsRertangul(List<Curve> wallCurves)
        {
            //保险，四边形
            var curveRooms = wallCurves;
            if (curveRooms.Count == 4)
            {
                // 边
                var curve = curveRooms[0];
                var curveOpposite = curveRooms[1];

                //两平行线
                var smallCounts = 0;
                foreach (var item in curveRooms)
                {
                    if (JtLine.IsCollinear(JtCurve.GetLine(curve), JtCurve.GetLine(item)))
                    {
                        continue;
                    }

                    // Only pairs that Curve.Intersect reports as Overlap are counted, so walls
                    // that do not meet are ignored.
                    if (item.Intersect(curve) == SetComparisonResult.Overlap)
                    {
                        //60度不考虑
                        double d1 = JtLine.GetAngle(curve as Line, item as Line);
                        if ((Math.Round(d1) == 90 || Math.Round(d1) == 270))
                        {
                            smallCounts++;
                        }
                    }
                }
                var longCounts = 0;
                foreach (var item in curveRooms)
                {
                    if (curveOpposite.GetEvaluate().IsAlmostEqualTo(item.GetEvaluate()))
                    {
                        continue;
                    }
                    if (item.Intersect(curveOpposite) == SetComparisonResult.Overlap)
                    {
                        //60度不考虑
                        double d1 = JtLine.GetAngle(curveOpposite as Line, item as Line);
                        if ((Math.Round(d1) == 90 || Math.Round(d1) == 270))
                        {
                            longCounts++;
                        }
                    }
                }

                // Both counts must be exactly 2, so a curve meeting a third curve at a right angle
                // also fails the test.
                if (smallCounts == 2 && longCounts == 2)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
