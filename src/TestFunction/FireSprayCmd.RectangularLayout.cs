/*
 * Computes sprinkler layout data for a rectangular room. RectangularLayout sorts the boundary
 * edges into two direction groups and lays points along one edge of each group with
 * StraightLineLayout. It draws each point across to the opposite edge and takes the crossings of
 * these lines as sprinkler positions. For each wall it then records the row of positions nearest
 * that wall, with wall distances and spacing across and along the row, in SprayRecBoundInfo
 * objects. SplitRectang takes the largest rectangle of a region, gets placement points from
 * ObtainPlacePoint, and builds per-edge SprayEntity records holding the nearest points and the row
 * spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity;
using TestProject.RegionSplit;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// 生成消防喷淋
    /// </summary>
    public partial class FireSprayCmd: YjBaseCommand
    {
        /// <summary>
        /// 矩形布置
        /// </summary>
        /// <param name="curves">区域边界曲线</param>
        /// <param name="extendLines">相邻边界内缩曲线集合</param>
        /// <returns></returns>
        public List<SprayRecBoundInfo> RectangularLayout(List<Curve> curves, Dictionary<Curve, List<Curve>> extendLines)
        {
            // A null map is replaced so that the loop below can register every boundary curve.
            // Edges that have no inset curves get a null list.
            if (extendLines == null)
            {
                extendLines = new Dictionary<Curve, List<Curve>>();
            }
            //方向相同的矩形边界集合
            List<KeyValuePair<Curve, List<Curve>>> parallelEdges = new List<KeyValuePair<Curve, List<Curve>>>();
            //与第一条方向垂直的矩形边界集合
            List<KeyValuePair<Curve, List<Curve>>> perpendicularEdges = new List<KeyValuePair<Curve, List<Curve>>>();
            foreach (var curve in curves)
            {
                if (!extendLines.ContainsKey(curve))
                {
                    extendLines.Add(curve, null);
                }
            }
            // The first map entry seeds the parallel group and is the reference direction that
            // every other key is compared against.
            parallelEdges.Add(extendLines.First());
            foreach (var keyValuePair in extendLines)
            {
                if (keyValuePair.Key.IsEqual(extendLines.FirstOrDefault().Key))
                {
                    continue;
                }
                // Edges parallel to the first edge go into parallelEdges and all others into
                // perpendicularEdges. For a rectangle each group ends up with the two opposite walls.
                if (extendLines.FirstOrDefault().Key.GetLine().Direction.GetNormal().IsVectorsEqual(keyValuePair.Key.GetLine().Direction.GetNormal()))
                {
                    parallelEdges.Add(keyValuePair);
                }
                else
                {
                    perpendicularEdges.Add(keyValuePair);
                }
            }

            List<Curve> curveList = new List<Curve>();
            // A room whose reference edge or first perpendicular edge is shorter than 200 mm
            // (converted to feet) gets no layout and null is returned. parallelEdges[1] and
            // perpendicularEdges[1] below require each group to hold at least two edges.
            if (parallelEdges[0].Key.Length < 200.0.MmToFoot() || perpendicularEdges[0].Key.Length < 200.0.MmToFoot())
            {
                return null;
            }
            // Each point laid along the reference edge becomes a line to its foot on the opposite
            // parallel edge, so three points on that edge give three lines across the room.
            List<XYZ> vecs1 = StraightLineLayout(parallelEdges[0].Key, parallelEdges[0].Value);
            foreach (var xyz in vecs1)
            {
                curveList.Add(Line.CreateBound(xyz, xyz.GetProject(parallelEdges[1].Key.GetLine())));
            }
            // The same is done for the perpendicular pair, which gives lines in the other
            // direction; together the two sets form a grid.
            List<XYZ> vecs2 = StraightLineLayout(perpendicularEdges[0].Key, perpendicularEdges[0].Value);
            foreach (var xyz in vecs2)
            {
                curveList.Add(Line.CreateBound(xyz, xyz.GetProject(perpendicularEdges[1].Key.GetLine())));
            }

            List<XYZ> pps = new List<XYZ>();
            // Each unordered pair of lines is tested once, since j only runs down to i + 1.
            // Parallel pairs are skipped, and each crossing of lines from the two sets becomes a
            // position, so 3 and 4 lines give up to 12 points in pps.
            for (int i = 0; i < curveList.Count; i++)
            {
                for (int j = curveList.Count - 1; j > i; j--)
                {
                    if (curveList[i].GetLine().Direction.GetNormal().IsVectorsEqual(curveList[j].GetLine().Direction.GetNormal()))
                    {
                        continue;
                    }
                    XYZ interPoint = curveList[i].GetLine().GetInterPoint(curveList[j].GetLine());
                    if (interPoint != null)
                    {
                        pps.Add(interPoint);
                    }
                }
            }
            List<SprayRecBoundInfo> sprayRecBoundInfos = new List<SprayRecBoundInfo>();
            // Every boundary curve gets its own record, so the same grid is described once from
            // each wall.
            foreach (var curve in curves)
            {
                SprayRecBoundInfo sprayRecBoundInfo = new SprayRecBoundInfo();
                sprayRecBoundInfo.Curve = curve;
                //计算布置点与参照曲线的距离
                Dictionary<double, List<XYZ>> recs = new Dictionary<double, List<XYZ>>();
                foreach (var item in pps)
                {
                    // Distances are rounded to 3 decimals so that points of one row, whose
                    // distances differ only by floating noise such as 2.9999999 and 3.0000001,
                    // share the key 3.0.
                    XYZ xsq = item.GetProject(curve.GetLine()).UniteZ(item.Z);
                    double rec = Math.Round(item.DistanceTo(xsq), 3);
                    if (recs.ContainsKey(rec))
                    {
                        recs[rec].Add(item);
                    }
                    else
                    {
                        recs.Add(rec, new List<XYZ> { item });
                    }
                }
                // After sorting by distance, the first entry is the row nearest this wall.
                recs = recs.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                if (recs.Count == 0)
                {
                    // An empty point grid aborts the whole method with null, not just the record
                    // for this wall.
                    return null;
                }
                List<SprayPointProgramData> sprayPointProgramDatas = new List<SprayPointProgramData>();
                var ddList = curve.GetLine().Direction.GetNormal().GetVertical();
                foreach (var item in recs.FirstOrDefault().Value)
                {
                    // A segment through the point, extended 100 each way along the two directions
                    // that GetVertical returns for this wall, picks up every grid point lying on
                    // it into lps.
                    Curve lineP = Line.CreateBound(item.GetExtendPoint(ddList[0], 100), item.GetExtendPoint(ddList[1], 100));
                    SprayPointProgramData sprayPointProgramData = new SprayPointProgramData();
                    sprayPointProgramData.Point = item;
                    List<XYZ> lps = new List<XYZ>();
                    foreach (var item1 in pps)
                    {
                        if (item1.IsInLine(lineP))
                        {
                            lps.Add(item1);
                        }
                    }
                    // Points keeps the unsorted list. The OrderBy on the next line builds a new
                    // list, which is used only for the right wall and spacing values.
                    sprayPointProgramData.Points = lps;
                    lps = lps.OrderBy(x => x.DistanceTo(lineP.GetEndPoint(0))).ToList();
                    ProgramData programData = new ProgramData();
                    XYZ zhoulwz = item.GetProject(curve.GetLine());
                    // The left wall distance is the distance from the point to its foot on the
                    // current wall.
                    double leftWallDistance = zhoulwz.DistanceTo(item);
                    programData.LeftWallDistance = leftWallDistance;
                    programData.LeftWallPoint = item;
                    Curve auxiliaryLine = null;
                    // The auxiliary line is the first boundary curve that neither intersects nor
                    // overlaps the current wall, which in a rectangle is the opposite wall. The
                    // projections below need it to be found.
                    foreach (var item1 in curves)
                    {
                        if (item1.GetLine().GetInterPoint(curve.GetLine()) == null && item1.GetLine().GetOverlappingLine(curve.GetLine()) == null)
                        {
                            auxiliaryLine = item1;
                            break;
                        }
                    }

                    // When the row point is first in the sorted column, the far point is the last
                    // one; otherwise the first point is taken as the far point. The far point's
                    // distance to the auxiliary wall is the right wall distance. The gap between
                    // the first two sorted points is the base spacing, which stays unset for a
                    // one-point column.
                    if (item.Equals(lps.FirstOrDefault()))
                    {
                        //获取线与墙的交点
                        XYZ vecQ = lps.LastOrDefault().GetProject(auxiliaryLine.GetLine());
                        double jliQ = lps.LastOrDefault().DistanceTo(vecQ);
                        programData.RightWallDistance = jliQ;
                        programData.RightWallPoint = lps.LastOrDefault();
                        if (lps.Count > 1)
                        {
                            programData.BaseSprinklerDistance = lps[0].DistanceTo(lps[1]);
                        }
                    }
                    else
                    {
                        XYZ vecQ = lps.FirstOrDefault().GetProject(auxiliaryLine.GetLine());
                        double jliQ = lps.FirstOrDefault().DistanceTo(vecQ);
                        programData.RightWallDistance = jliQ;
                        programData.RightWallPoint = lps.FirstOrDefault();
                        if (lps.Count > 1)
                        {
                            programData.BaseSprinklerDistance = lps[0].DistanceTo(lps[1]);
                        }
                    }
                    sprayPointProgramData.ProgramData = programData;
                    sprayPointProgramDatas.Add(sprayPointProgramData);
                }
                sprayRecBoundInfo.PointDatas = sprayPointProgramDatas;
                ProgramData programDatax = new ProgramData();
                // This second ProgramData describes the nearest row along the wall itself rather
                // than across it.
                var vecd = recs.FirstOrDefault().Value;
                List<XYZ> vecInfos = new List<XYZ>();
                foreach (var item in vecd)
                {
                    vecInfos.Add(item);
                }
                
                XYZ xyzd = vecInfos.FirstOrDefault();
                // line1 runs along the wall direction through the first row point, extended 100
                // each way. Sorting by distance to its start orders the row from one end to the
                // other.
                Curve line1 = Line.CreateBound(xyzd.GetExtendPoint(curve.GetLine().Direction.GetNormal(), 100), xyzd.GetExtendPoint(curve.GetLine().Direction.GetNormal().Negate(), 100));
                vecInfos = vecInfos.OrderBy(x => x.DistanceTo(line1.GetEndPoint(0))).ToList();
                List<Curve> curves1 = new List<Curve>();
                // curves1 collects the walls other than this one (within tolerance 0.01) that
                // intersect it, meaning its neighbours; curves1[1] below requires at least two of
                // them.
                foreach (var item in curves)
                {
                    if (item.IsEqual(curve, 0.01))
                    {
                        continue;
                    }
                    if (curve.GetLine().GetInterPoint(item.GetLine()) != null)
                    {
                        curves1.Add(item);
                    }
                }
                XYZ endPoint1 = vecInfos.FirstOrDefault().GetProject(curves1[0].GetLine());
                double juli = vecInfos.FirstOrDefault().DistanceTo(endPoint1);
                XYZ endPoint2 = vecInfos.FirstOrDefault().GetProject(curves1[1].GetLine());
                double juli2 = vecInfos.FirstOrDefault().DistanceTo(endPoint2);
                // The neighbour closer to the first row point is treated as the left wall, and the
                // last point's distance to the other neighbour is the right distance. Example: row
                // points at 1.0 and 5.0 in a 6.0 wide room give left 1.0, right 1.0 and spacing
                // 4.0.
                if (juli < juli2)
                {
                    programDatax.LeftWallDistance = juli;
                    programDatax.LeftWallPoint = vecInfos.FirstOrDefault();
                    XYZ endPoint3 = vecInfos.LastOrDefault().GetProject(curves1[1].GetLine());
                    double juli3 = vecInfos.LastOrDefault().DistanceTo(endPoint3);
                    programDatax.RightWallPoint = vecInfos.LastOrDefault();
                    programDatax.RightWallDistance = juli3;
                    if (vecInfos.Count>1)
                    {
                        programDatax.BaseSprinklerDistance = vecInfos[0].DistanceTo(vecInfos[1]);
                    }
                }
                else
                {
                    programDatax.LeftWallDistance = juli2;
                    programDatax.LeftWallPoint = vecInfos.FirstOrDefault();
                    XYZ endPoint3 = vecInfos.LastOrDefault().GetProject(curves1[0].GetLine());
                    double juli3 = vecInfos.LastOrDefault().DistanceTo(endPoint3);
                    programDatax.RightWallPoint = vecInfos.LastOrDefault();
                    programDatax.RightWallDistance = juli3;
                    if (vecInfos.Count > 1)
                    {
                        programDatax.BaseSprinklerDistance = vecInfos[0].DistanceTo(vecInfos[1]);
                    }
                }
                sprayRecBoundInfo.ProgramData = programDatax;
                sprayRecBoundInfos.Add(sprayRecBoundInfo);
            }
            return sprayRecBoundInfos;
        }


        #region 1

        /// <summary>
        /// Takes the largest rectangle inside lines and, for each of its edges, records the
        /// placement points nearest that edge and the smallest gap between the placement curves
        /// parallel to it.
        /// </summary>
        public void SplitRectang(List<Curve> lines)
        {
            RectangleCurves recInfo = new RectangleCurves();
            List<RectangleCurves> otherRecCs = new List<RectangleCurves>();
            //获取矩形内部最大的矩形边界
            bool b = SplitRectangle.GetMaxRectangleCurves(lines, ref recInfo, ref otherRecCs);
            // Nothing is built when no rectangle is found.
            if (!b) return;

            List<Curve> curves = new List<Curve>();
            List<XYZ> points = new List<XYZ>();
            StringBuilder errorInfo;
            ObtainPlacePoint(recInfo.curves, out curves, out points, out errorInfo);
            // Any text in errorInfo from ObtainPlacePoint stops the method before records are
            // built.
            if (errorInfo != null && errorInfo.Length > 0)
            {
                return;
            }
            List<SprayEntity> sprayEntities = new List<SprayEntity>();
            foreach (var curve in recInfo.curves)
            {
                SprayEntity sprayEntity = new SprayEntity();
                sprayEntity.curve = curve;
                sprayEntity.curves = recInfo.curves;
                //计算布置点与参照曲线的距离
                Dictionary<double, List<XYZ>> recs = new Dictionary<double, List<XYZ>>();
                // Unlike RectangularLayout, raw lengths are used here without rounding, so only
                // exactly equal lengths share a key.
                foreach (var item in points)
                {
                    XYZ xsq = item.GetProject(curve.GetLine());
                    Line line = Line.CreateBound(item, xsq);
                    if (recs.ContainsKey(line.Length))
                    {
                        recs[line.Length].Add(item);
                    }
                    else
                    {
                        recs.Add(line.Length, new List<XYZ> { item });
                    }
                }
                recs = recs.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                sprayEntity.points = recs.FirstOrDefault().Value;
                List<Curve> curves2 = new List<Curve>();
                // curves2 keeps only the returned curves whose normalized direction equals this
                // edge's direction.
                foreach (var item in curves)
                {
                    if (!item.GetLine().Direction.GetNormal().IsVectorsEqual(curve.GetLine().Direction.GetNormal()))
                    {
                        continue;
                    }
                    curves2.Add(item);
                }
                //布置点
                List<double> rowDistances = new List<double>();
                // The gap from the first parallel curve to each other one is measured from its
                // GetEvaluate point to that point's projection, after UniteZ sets the point's Z to
                // the projection's Z. The smallest gap becomes spacing, and spacing is 0 when
                // there are fewer than two curves because FirstOrDefault on an empty list returns
                // 0.
                for (int i = 1; i < curves2.Count; i++)
                {
                    XYZ xYZ = curves2[0].GetEvaluate().GetProject(curves2[i].GetLine());
                    XYZ xYZ1 = curves2[0].GetEvaluate().UniteZ(xYZ.Z);
                    double dist = xYZ1.DistanceTo(xYZ);
                    rowDistances.Add(dist);
                }
                rowDistances = rowDistances.OrderBy(x => x).ToList();
                sprayEntity.spacing = rowDistances.FirstOrDefault();
                sprayEntities.Add(sprayEntity);
            }

        }

        #endregion

    }


}
