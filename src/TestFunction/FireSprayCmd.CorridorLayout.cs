/*
 * Lays out sprinkler guide lines and merges corridor route lines for the sprinkler command,
 * sharing the mm spacing limits declared below. RectanglePlaces11 drops a line from each point to
 * the detail line and measures each line's spacing to its nearest neighbour. It then makes two
 * passes over the walls that no line crosses. The first pass records one shift distance, and the
 * second moves the nearest suitable line toward each wall by that distance. CorridorPlaces and
 * MergeGroupLine repeatedly join collinear lines until none can be joined, and the remaining
 * helpers pick shared edges and wrap curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using System.Text;
using Autodesk.Revit.DB.Structure;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.Api.Business;
using ObnoRex.Common;
using ObnoRex.RevitCommon.TessellatedShape;
using TestProject.RegionSplit;
using NetTopologySuite.Geometries;
using ObnoRex.ResidentialWaterMonomer.UI.FireProtection;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.EvacuationRoute.Core;
using DesignTaskBook.COM;
using ObnoRex.RevitCommon.COMModule.TaskDialog.TaskDialogResult;
using ObnoRex.RevitCommon.FunctionalModule;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {
        /// <summary>
        /// Limits in millimetres: sprinkler-to-sprinkler spacing must stay within 1800–3600 and
        /// wall offsets within 300–1600; RectanglePlaces11 reads only the sprinkler limits.
        /// </summary>
        double spacingSprinkmax = 3600F;
        double spacingSprinkmin = 1800F;
        double spacingWallmax = 1600F;
        double spacingWallmin = 300F;
        FamilySymbol symbol = null;
        /// <summary>
        /// Default working spacings, equal to the wall and sprinkler maxima above.
        /// </summary>
        double spacingWall = 1600F;
        double spacingSprink = 3600F;

        public List<Curve> RectanglePlaces11(Curve detailCurve, List<Curve> wallCurves, List<XYZ> points, List<Curve> sonCurves)
        {
            List<Curve> curves = new List<Curve>();
            //首先在墙体上生成对应的喷淋
            List<Curve> neighbourLines = new List<Curve>();
            // Both lists get the same segments but as separate Line objects, so neighbourLines can
            // be re-sorted without disturbing the order of curves.
            foreach (var item in points)
            {
                curves.Add(Line.CreateBound(item, item.GetProject(detailCurve.GetLine())));
                neighbourLines.Add(Line.CreateBound(item, item.GetProject(detailCurve.GetLine())));
            }
            List<MoveCurveEntity> sprinklerLines = new List<MoveCurveEntity>();
            //首先找到绝对长度即间距最小的位置
            for (int i = 0; i < curves.Count; i++)
            {
                MoveCurveEntity info = new MoveCurveEntity { Curve = curves[i] };
                // Nearest lines come first, so the first one that is not the line itself supplies
                // the neighbour spacing.
                neighbourLines = neighbourLines.OrderBy(x => curves[i].GetLine().GetDistance(x.GetLine())).ToList();
                foreach (var dt in neighbourLines)
                {
                    // A neighbour whose GetEvaluate point matches this line's within 0.001 is
                    // treated as the line itself and skipped.
                    if (curves[i].GetEvaluate().IsEqual(dt.GetEvaluate(), 0.001))
                    {
                        continue;
                    }
                    else
                    {
                        // The neighbour spacing is the perpendicular distance in mm, measured at
                        // the same Z. If there is no other line, the entry keeps its own Curve
                        // and a SpraySpacing of 0.
                        double SpraySpacing = (curves[i].GetEvaluate().GetProject(dt.GetLine()).UniteZ(curves[i].GetEvaluate().Z)).DistanceTo(curves[i].GetEvaluate()).FootToMm();
                        info.Curve = curves[i];
                        info.SpraySpacing = SpraySpacing;
                        break;
                    }
                }
                sprinklerLines.Add(info);
            }
            //设置撤回的距离
            double moveDistance = 0;
            //排布间距墙上
            for (int i = 0; i < wallCurves.Count; i++)
            {
                // Walls already crossed by any line need no line moved toward them and are
                // skipped.
                int spacingCount = 0;
                foreach (var dt in curves)
                {
                    if (dt.GetLine().GetInterPoint(wallCurves[i].GetLine()) != null)
                    {
                        spacingCount = 1;
                        break;
                    }
                }
                if (spacingCount == 1)
                {
                    continue;
                }
                // Candidate lines are ordered by how far the wall's GetEvaluate point lies from
                // its projection onto each line, nearest first.
                sprinklerLines = sprinklerLines.OrderBy(x => wallCurves[i].GetEvaluate().GetProject(x.Curve.GetLine()).DistanceTo(wallCurves[i].GetEvaluate())).ToList();
                foreach (var item in sprinklerLines)
                {
                    bool clearOfSonCurves = true;
                    // A line that crosses any of sonCurves is never used for a wall.
                    foreach (var sonCurve in sonCurves)
                    {
                        if (item.Curve.GetLine().GetInterPoint(sonCurve.GetLine()) != null)
                        {
                            clearOfSonCurves = false;
                            break;
                        }
                    }
                    if (!clearOfSonCurves)
                    {
                        continue;
                    }
                    // The segment runs from a point on the wall to the sprinkler line, so its
                    // length is the wall-to-line gap.
                    XYZ pt = wallCurves[i].GetLine().Project(item.Curve.GetLine().GetEvaluate()).XYZPoint;
                    Line line = Line.CreateBound(pt, pt.GetProject(item.Curve.GetLine()));

                    //求出喷头间距
                    double spraySpacingWall = 0;
                    // The gap is rounded up to the next 100 mm; for example 1234 mm gives 1234 +
                    // 100 − 34 = 1300, while 1200 mm stays 1200.
                    if (line.Length.FootToMm() % 100 != 0)
                    {
                        spraySpacingWall = Math.Round(line.Length.FootToMm() + 100 - line.Length.FootToMm() % 100);
                    }
                    else
                    {
                        spraySpacingWall = Math.Round(line.Length.FootToMm());
                    }

                    //计算最终的喷头间距
                    double spacingMinusWall = Math.Round(item.SpraySpacing - spraySpacingWall);
                    // The line is accepted only if spacing minus gap is at least 1800 and spacing
                    // plus gap is at most 3600; for example spacing 2400 with gap 600 gives 1800
                    // and 3000 and passes. An entry with SpraySpacing 0 always fails.
                    double spacingPlusWall = Math.Round(item.SpraySpacing + spraySpacingWall);

                    //判断喷头间距
                    if (spacingMinusWall < spacingSprinkmin || spacingPlusWall > spacingSprinkmax)
                    {
                        continue;
                    }
                    //如果为第一个喷头则记录下偏移的间距。
                    if (i == 0)
                    {
                        // Because walls are visited in order and moveDistance starts at 0, it ends
                        // as the largest accepted gap from this pass.
                        moveDistance = spraySpacingWall;
                    }
                    else
                    {
                        if (moveDistance > spraySpacingWall)
                        {
                            moveDistance = moveDistance;
                        }
                        else
                        {
                            moveDistance = spraySpacingWall;
                        }
                    }
                    // Only the nearest accepted line counts for each wall.
                    break;
                }
            }



            // The second pass repeats the same selection but moves lines. Because curves is
            // updated inside the loop, a later wall crossed by an already moved line is skipped.
            // sprinklerLines still holds the unmoved curves.
            for (int i = 0; i < wallCurves.Count; i++)
            {
                int spacingCount = 0;
                foreach (var dt in curves)
                {
                    if (dt.GetLine().GetInterPoint(wallCurves[i].GetLine()) != null)
                    {
                        spacingCount = 1;
                        break;
                    }
                }
                if (spacingCount == 1)
                {
                    continue;
                }
                sprinklerLines = sprinklerLines.OrderBy(x => wallCurves[i].GetEvaluate().GetProject(x.Curve.GetLine()).DistanceTo(wallCurves[i].GetEvaluate())).ToList();
                foreach (var item in sprinklerLines)
                {
                    bool clearOfSonCurves = true;
                    foreach (var sonCurve in sonCurves)
                    {
                        if (item.Curve.GetLine().GetInterPoint(sonCurve.GetLine()) != null)
                        {
                            clearOfSonCurves = false;
                            break;
                        }
                    }
                    if (!clearOfSonCurves)
                    {
                        continue;
                    }
                    XYZ pt = wallCurves[i].GetLine().Project(item.Curve.GetLine().GetEvaluate()).XYZPoint;
                    Line line = Line.CreateBound(pt, pt.GetProject(item.Curve.GetLine()));

                    //求出喷头间距
                    double spraySpacingWall = 0;
                    if (line.Length.FootToMm() % 100 != 0)
                    {
                        spraySpacingWall = Math.Round(line.Length.FootToMm() + 100 - line.Length.FootToMm() % 100);
                    }
                    else
                    {
                        spraySpacingWall = Math.Round(line.Length.FootToMm());
                    }

                    //计算最终的喷头间距
                    double spacingMinusWall = Math.Round(item.SpraySpacing - spraySpacingWall);
                    double spacingPlusWall = Math.Round(item.SpraySpacing + spraySpacingWall);

                    //判断喷头间距
                    if (spacingMinusWall < spacingSprinkmin || spacingPlusWall > spacingSprinkmax)
                    {
                        continue;
                    }


                    //将喷头左右方向移动。
                    Curve CurveCC = null;

                    // The line runs from the wall to the sprinkler line, so the negated direction
                    // shifts the curve back toward the wall by the shared moveDistance.
                    CurveCC = item.Curve.MoveCurve(line.Direction.Negate(), moveDistance.MmToFoot());

                    //判断点在直线左右侧。
                    if (wallCurves[i].GetLine().GetInterPoint(CurveCC.GetLine(), true) == null)
                    {
                        // If the shifted curve does not reach the wall under the bounded
                        // GetInterPoint test, it is shifted by this wall's own rounded gap
                        // instead.
                        CurveCC = item.Curve.MoveCurve(line.Direction.Negate(), spraySpacingWall.MmToFoot());
                    }

                    // Entries matching the original curve within 0.01 are removed before the moved
                    // curve is added, so the original is replaced rather than duplicated.
                    for (int j = 0; j < curves.Count; j++)
                    {
                        if (item.Curve.IsEqual(curves[j], 0.01))
                        {
                            curves.RemoveAt(j);
                        }
                    }

                    curves.Add(CurveCC);
                    break;
                }
            }

            // The result holds the unmoved perpendicular lines plus one moved line for each wall
            // that had an accepted candidate.
            return curves;
        }

        #region 走廊排布喷淋
        /// <summary>
        /// 走廊喷淋与线
        /// </summary>
        public void CorridorPlaces()
        {
            // The active view is passed on as a ViewPlan; a view of another type becomes null
            // here.
            ViewPlan view =  Doc.ActiveView as ViewPlan;
            StringBuilder strEeror = new StringBuilder();
            List<Line> curveLines = EvacuationRouteCalculation.GetMergeRouteLines(commandData, Doc, view, out strEeror);

            // Messages from route calculation are shown only when more than four characters were
            // collected. The two count dialogs report the line count before and after merging.
            if (strEeror.Length > 4)
            {
                TaskDialog.Show(strEeror.ToString());
            }
            TaskDialog.Show( curveLines.Count.ToString());
            List<Curve> mergedLines = new List<Curve>();
           
            // Each round either moves the head line to mergedLines or removes it and one partner
            // and appends their merge. Either way the list shrinks by at least one, so the loop
            // ends.
            while (true)
            {
                if (curveLines.Count == 0)
                {
                    break;
                }
                Curve keyCurve = curveLines[0];
                Curve mergeCurve = null;
                bool boolFX = true;
                for (int i = 0; i < curveLines.Count; i++)
                {
                    if (i == 0)
                    {
                        continue;
                    }
                    else
                    {
                        //如果方向一致则合并
                        if (curveLines[i].IsCollinear(keyCurve.GetLine(), JtUnitConversion.MmToFoot(0.7)) && curveLines[i].GetParallelLinesPoint(keyCurve.GetLine(), 0) != null)
                        {

                            mergeCurve = MergeLine(curveLines[i], keyCurve.GetLine());
                            if (mergeCurve == null)
                            {
                                // When MergeLine cannot join the pair, the search goes on to the
                                // next candidate.
                                continue;
                            }
                            // The partner at index i > 0 is removed first, so index 0 still refers
                            // to the key line when it is removed below.
                            curveLines.RemoveAt(i);
                            boolFX = false;
                            break;
                        }
                    }
                }
                if (boolFX)
                {

                    mergedLines.Add(curveLines[0]);
                }
                else
                {
                    // The merged line goes to the end of the list, where it can be merged again
                    // with other lines later.
                    curveLines.Add(mergeCurve.GetLine());
                }
                curveLines.RemoveAt(0);
            }

            foreach (var item in mergedLines)
            {
                // Every line that survives merging is drawn in the document.
                Doc.CreateCurveByLines(item);
            }
            TaskDialog.Show(mergedLines.Count.ToString());
        }

        /// <summary>
        /// 合并走廊线
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public Line MergeLine(Line line1, Line line2)
        {
            // Returns null unless both directions match within 1e-2 under IsVectorsEqual and
            // GetDiffPoints yields points. Otherwise the result runs between the first two points
            // returned.
            if (line1.Direction.IsVectorsEqual(line2.Direction, isAbs: false, precision: 1e-2))
            {
                var pts = line1.GetDiffPoints(line2, 1e-3);
                if (pts.Count > 0)
                {
                    return Line.CreateBound(pts[0], pts[1]);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 合并走廊线集合
        /// </summary>
        /// <param name="roomCurves"></param>
        /// <returns></returns>
        public List<Curve> MergeGroupLine(List<Curve> roomCurves)
        {
            List<Curve> mergeCurve = new List<Curve>();
            // This is the same merge loop as CorridorPlaces, but it uses the MergeLine extension
            // with a 1e-3 tolerance. It consumes the caller's list, leaving it empty on return.
            while (true)
            {
                if (roomCurves.Count == 0)
                {
                    break;
                }
                Curve keyCurve = roomCurves[0];
                Curve mergeCurves = null;
                bool boolFX = true;
                for (int i = 0; i < roomCurves.Count; i++)
                {
                    if (i == 0)
                    {
                        continue;
                    }
                    else
                    {
                        //如果方向一致则合并
                        if (roomCurves[i].GetLine().IsCollinear(keyCurve.GetLine(), JtUnitConversion.MmToFoot(0.7)) && roomCurves[i].GetLine().GetParallelLinesPoint(keyCurve.GetLine(), 0)!=null)
                        {

                            mergeCurves = roomCurves[i].GetLine().MergeLine(keyCurve.GetLine(),1e-3);
                            roomCurves.RemoveAt(i);
                            boolFX = false;
                            break;
                        }
                    }
                }
                if (boolFX)
                {

                    mergeCurve.Add(roomCurves[0]);
                }
                else
                {
                    roomCurves.Add(mergeCurves.GetLine());
                }
                roomCurves.RemoveAt(0);
            }
            return mergeCurve;
        }


        #endregion

        #region 获取边界线方法
        public static Curve GetPostProBound(SprayRegionBlock pb1, SprayRegionBlock pb2)
        {
            // The shared edges are merged with a 0.001 tolerance and the first result is returned.
            // If the list is empty after merging, points[0] throws ArgumentOutOfRangeException.
            List<Curve> points = GetSharedLine(pb1.Curves, pb2.Curves);
            JtCurve.Merge(ref points, 0.001);
            return points[0];
        }

        public static Curve GetPostProBound(List<Curve> curves1, List<Curve> curves2)
        {
            // This overload does the same as the block version, using raw curve lists.
            List<Curve> points = GetSharedLine(curves1, curves2);
            JtCurve.Merge(ref points, 0.001);
            return points[0];

        }

        public static List<Curve> GetSharedLine(List<Curve> curves1, List<Curve> curves2)
        {
            List<Curve> points = new List<Curve>();
            // A curve from curves1 is kept when the GetEvaluate point of any curve in curves2 lies
            // on it. The Contains check keeps it only once even when several curves2 entries
            // match. The output order follows curves1.
            foreach (Curve pt1 in curves1)
            {
                foreach (Curve pt2 in curves2)
                {
                    if (pt2.GetLine().GetEvaluate().IsInLine(pt1.GetLine()))
                    {
                        //共边
                        if (!points.Contains(pt1))
                        {
                            points.Add(pt1);
                        }
                    }
                }
            }
            return points;
        }
        #endregion

        #region 转换线类型方法
        /// <summary>
        /// 转换线类型方法
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        public static List<SprayRecBoundInfo> CovertCurveBounds(List<Curve> curves)
        {
            List<SprayRecBoundInfo> bounds = new List<SprayRecBoundInfo>();
            foreach (Curve curve in curves)
            {
                // Each curve is wrapped with false and the curve's own hash code as the remaining
                // constructor arguments.
                bounds.Add(new SprayRecBoundInfo(curve, false, curve.GetHashCode()));
            }

            return bounds;
        }
        #endregion


        /// <summary>
        /// 获得区域划分之后的数据结果
        /// </summary>
        /// <returns></returns>
         public SprayRegionBlock GetRegionBlock1()
        {
            // Returns a new SprayRegionBlock built by its parameterless constructor.
            SprayRegionBlock block = new SprayRegionBlock();
            List<SprayRegionBlock> blocks = new List<SprayRegionBlock>();
            
            return block;
        }
        int id = 0;
        List<Curve> roomCurves = new List<Curve>();
    }
}
