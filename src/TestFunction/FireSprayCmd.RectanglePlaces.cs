/*
 * Places sprinkler lines by rules measured in millimetres, while Revit geometry is in feet.
 * StraightLinePlaces11 spaces points along a base curve until every given curve holds at least one
 * of them, then hands those points to RectanglePlaces. RectanglePlaces asks the user to pick
 * detail lines and drops a perpendicular line from each point onto the picked base line. It then
 * shifts the nearest usable line toward each end band of the base line that no line yet crosses,
 * keeping the spacing inside the spacingSprinkmin to spacingSprinkmax range held by the class.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {
        /// <summary>
        /// Returns the perpendicular lines built from points, with at most one line per end band
        /// replaced by a shifted copy; lines crossing any of sonCurves are never the ones moved.
        /// </summary>
        public List<Curve> RectanglePlaces(List<XYZ> points,List<Curve> sonCurves)
        {

            #region  选择喷淋和墙的边线
            // The first pick is the base line that every point is projected onto; the second pick
            // needs at least two lines, because only the first two are read further down.
            var baseCurve = JtElement.GetCurve(Doc.GetElement(UIDoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element,
                JtFilter.GetSelectFilter(FilterType.DetailLineFilter))) as DetailCurve);
            var sprinkLines = UIDoc.Selection.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element,
                JtFilter.GetSelectFilter(FilterType.DetailLineFilter)).Select(x => Doc.GetElement(x) as DetailCurve).ToList();
            #endregion

            #region
            var sprinkCurves = new List<Curve>();
            foreach (var item in sprinkLines)
            {
                sprinkCurves.Add(JtCurve.GetLine(JtElement.GetCurve(item)));
            }

            // The two picked reference lines, projected onto the base line, mark its two ends for
            // the band checks.
            var startPoint = JtXYZ.GetProject(JtCurve.GetEvaluate(sprinkCurves[0]), JtCurve.GetLine(baseCurve));
            var endPoint = JtXYZ.GetProject(JtCurve.GetEvaluate(sprinkCurves[1]), JtCurve.GetLine(baseCurve));
            // Each band runs along the base line from 100 mm to 1800 mm inward from its end,
            // pointing toward the other end.
            var startCurve = Line.CreateBound(
                JtXYZ.GetExtendPoint(startPoint, JtXYZ.GetVector(startPoint, endPoint), JtUnitConversion.MmToFoot(100)),
                JtXYZ.GetExtendPoint(startPoint, JtXYZ.GetVector(startPoint, endPoint), JtUnitConversion.MmToFoot(1800)));
            var endCurve = Line.CreateBound(
                JtXYZ.GetExtendPoint(endPoint, JtXYZ.GetVector(endPoint, startPoint), JtUnitConversion.MmToFoot(100)),
                JtXYZ.GetExtendPoint(endPoint, JtXYZ.GetVector(endPoint, startPoint), JtUnitConversion.MmToFoot(1800)));
            var checkCurves = new List<Curve> { startCurve, endCurve };

            var curves = new List<Curve>();
            
            var curves1 = new List<Curve>();
            foreach (var item in points)
            {
                // curves and curves1 hold the same lines; curves is the list returned and edited
                // later, while curves1 is re-sorted for the neighbour search.
                curves.Add(Line.CreateBound(item, JtXYZ.GetProject(item, JtCurve.GetLine(baseCurve))));
                curves1.Add(Line.CreateBound(item, JtXYZ.GetProject(item, JtCurve.GetLine(baseCurve))));
            }
           
            var mvCurves = new List<MoveCurveEntity>();
            for (int i = 0; i < curves.Count; i++)
            {
                var a = new MoveCurveEntity { Curve = curves[i] };
                // Sorting by distance to the current line puts the line itself first, which the
                // equal-point test then skips, so the nearest other line sets the spacing.
                curves1 = curves1.OrderBy(x => JtLine.GetDistance(JtCurve.GetLine(curves[i]), JtCurve.GetLine(x))).ToList();
                foreach (var item in curves1)
                {
                    if(JtXYZ.IsEqual(JtCurve.GetEvaluate(curves[i]), JtCurve.GetEvaluate(item), 1e-3))
                    {
                        continue;
                    }
                    // SpraySpacing is the horizontal gap in mm from this line's evaluated point to
                    // the neighbour line, with Z flattened to this point's height; if there is no
                    // other line, it stays at its default.
                    var dis = JtUnitConversion.FootToMm(JtXYZ.UniteZ(JtXYZ.GetProject(JtCurve.GetEvaluate(curves[i]), JtCurve.GetLine(item)),
                        JtCurve.GetEvaluate(curves[i]).Z).DistanceTo(JtCurve.GetEvaluate(curves[i])));
                    a.Curve = curves[i];
                    a.SpraySpacing = dis;
                    break;
                }
                mvCurves.Add(a);

            }

            // twoNum ends as the largest shift, in mm, that any band accepts in the first pass, so
            // both bands can later move by one common amount.
            var twoNum = 0.0;


            for (var i = 0; i < checkCurves.Count; i++)
            {

                // A band that some perpendicular line already crosses needs no sprinkler moved
                // into it.
                if (curves.Any(x => JtLine.GetInterPoint(JtCurve.GetLine(x), JtCurve.GetLine(checkCurves[i]), false) != null))
                {
                    continue;
                }
                // Candidates are tried from the line nearest to the band's evaluated point
                // outward.
                mvCurves = mvCurves.OrderBy(x => JtXYZ.GetProject(JtCurve.GetEvaluate(checkCurves[i]),
                    JtCurve.GetLine(x.Curve)).DistanceTo(
                        JtCurve.GetEvaluate(checkCurves[i]))).ToList();
                foreach (var x in mvCurves)
                {
                    // Lines crossing any of sonCurves are left in place.
                    if (sonCurves.Any(y => JtLine.GetInterPoint(JtCurve.GetLine(x.Curve), JtCurve.GetLine(y), false) != null))
                    {
                        continue;
                    }


                    // The gap from the band's line to the candidate is rounded up to the next 100
                    // mm, so 237 mm becomes 300 mm while 400 mm stays 400 mm.
                    var point = JtCurve.GetLine(checkCurves[i]).Project(JtCurve.GetEvaluate(JtCurve.GetLine(x.Curve))).XYZPoint;
                    var line = Line.CreateBound(point, JtXYZ.GetProject(point, JtCurve.GetLine(x.Curve)));
                    var dis1 = 0.0;
                    if (JtUnitConversion.FootToMm(line.Length) % 100 != 0)
                    {
                        dis1 = Math.Round(JtUnitConversion.FootToMm(line.Length) + 100 - (JtUnitConversion.FootToMm(line.Length) % 100));
                    }
                    else
                    {
                        dis1 = Math.Round(JtUnitConversion.FootToMm(line.Length));
                    }
                    // Moving the line by dis1 narrows the gap on one side and widens it on the
                    // other, so both SpraySpacing minus dis1 and SpraySpacing plus dis1 must stay
                    // within the allowed spacing.
                    var num = Math.Round(x.SpraySpacing - dis1);
                    var num1 = Math.Round(x.SpraySpacing + dis1);
                    if (num < spacingSprinkmin || num1 > spacingSprinkmax)
                    {
                        continue;
                    }

                    // Only the first accepted candidate per band counts, because of the break
                    // below.
                    if (i == 0)
                    {
                        twoNum = dis1;
                    }
                    else
                    {
                        if (twoNum > dis1)
                        {
                            twoNum = twoNum;
                        }
                        else
                        {
                            twoNum = dis1;
                        }
                    }
                    break;
                }
            }
            // The second pass repeats the first pass's candidate choice for each band, then moves
            // the chosen line.
            for (var i = 0; i < checkCurves.Count; i++)
            {
                if (curves.Any(x => JtLine.GetInterPoint(JtCurve.GetLine(x), JtCurve.GetLine(checkCurves[i]), false) != null))
                {
                    continue;
                }

                mvCurves = mvCurves.OrderBy(x => JtXYZ.GetProject(JtCurve.GetEvaluate(checkCurves[i]),
                    JtCurve.GetLine(x.Curve)).DistanceTo(
                        JtCurve.GetEvaluate(checkCurves[i]))).ToList();
                foreach (var x in mvCurves)
                {
                    if (sonCurves.Any(y => JtLine.GetInterPoint(JtCurve.GetLine(x.Curve), JtCurve.GetLine(y), false) != null))
                    {
                        continue;
                    }

                    var point = JtCurve.GetLine(checkCurves[i]).Project(JtCurve.GetEvaluate(JtCurve.GetLine(x.Curve))).XYZPoint;
                    var line = Line.CreateBound(point, JtXYZ.GetProject(point, JtCurve.GetLine(x.Curve)));
                    var dis1 = 0.0;
                    if (JtUnitConversion.FootToMm(line.Length) % 100 != 0)
                    {
                        dis1 = Math.Round(JtUnitConversion.FootToMm(line.Length) + 100 - (JtUnitConversion.FootToMm(line.Length) % 100));
                    }
                    else
                    {
                        dis1 = Math.Round(JtUnitConversion.FootToMm(line.Length));
                    }
                    var num = Math.Round(x.SpraySpacing - dis1);
                    var num1 = Math.Round(x.SpraySpacing + dis1);
                    if (num < spacingSprinkmin || num1 > spacingSprinkmax)
                    {
                        continue;
                    }
                    // The negated direction points from the candidate back toward the band; the
                    // shared twoNum is tried first, and dis1 is used if that shift misses the band
                    // segment.
                    var curve=JtCurve.MoveCurve(x.Curve,line.Direction.Negate(),JtUnitConversion.MmToFoot(twoNum));
                    if (JtLine.GetInterPoint(JtCurve.GetLine(checkCurves[i]), JtCurve.GetLine(curve), true) == null)
                    {
                        curve = JtCurve.MoveCurve(x.Curve, line.Direction.Negate(), JtUnitConversion.MmToFoot(dis1));
                    }
                    // The original line is removed from the returned list by geometric match
                    // within 0.01 and replaced by its moved copy.
                    for (int j = 0; j < curves.Count; j++)
                    {
                        if (JtCurve.IsEqual(x.Curve, curves[j],0.01))
                        {
                            curves.RemoveAt(j);
                        }
                    }
                    curves.Add(curve);
                    break;
                }


            }


            #endregion
            
            return curves;
        }
        /// <summary>
        /// Spaces points along curve, backing off the spacing until every line in curves holds a
        /// point, then passes them on with curves as the lines to keep fixed.
        /// </summary>
        public void StraightLinePlaces11(Curve curve, List<Curve> curves)
        {

            #region 获取点到喷淋线的距离

            // curves needs at least two entries here, since the first two are read by index.
            var point1 = JtXYZ.GetProject(JtCurve.GetEvaluate(curves[0]),
                JtCurve.GetLine(curves[1]));
            var pointDis = JtXYZ.UniteZ(JtCurve.GetEvaluate(curves[0]), point1.Z).DistanceTo(point1);
            var baseDis = JtUnitConversion.FootToMm(curve.Length);
            #endregion

            #region
            var points = new List<XYZ>();
            var line1 = JtCurve.GetLine(curve);
            var mmXs = new List<double>();
            // num is the spacing between sprinklers and num1 the distance from the ends; both
            // start at their maxima and shrink in 100 mm steps.
            var num = spacingSprinkmax;
            var num1 = spacingWallmax;
            while (true)
            {
               
                // Once the sprinkler spacing falls below its minimum, the wall distance is cut by
                // 100 mm and the sprinkler spacing starts over at its maximum.
                if (num < spacingSprinkmin)
                {
                    num1 = num1 - 100;
                    num = spacingSprinkmax;
                }

                // A length of up to 3600 mm takes one sprinkler at mid-length, added straight to
                // the points because the break skips the conversion below.
                if (baseDis <= 3600)
                {
                    points.Add(JtCurve.GetEvaluate(curve));
                    break;
                }

                // Up to 5000 mm, two points are placed; with num1 at 1200 and a length of 4500,
                // dis is 2100 and the points fall at 1200 and 3300 mm.
                if (baseDis <= 5000)
                {
                    var dis = baseDis - num1 * 2;
                    if (num1 < spacingWallmin)
                    {
                        JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                        break;
                    }
                    // A span under 1800 mm between the two points pulls them 100 mm closer to the
                    // ends and tries again.
                    if (dis < 1800)
                    {
                        num1 = num1 - 100;
                        continue;
                    }


                    // The span is rounded down to a multiple of 50 mm, so the second point never
                    // moves closer to the far end.
                    if ((dis % 50) != 0)
                    {
                        dis = dis - dis % 50;
                    }
                    mmXs.Add(JtUnitConversion.MmToFoot(num1));
                    mmXs.Add(JtUnitConversion.MmToFoot(num1 + dis));
                }
                else
                {
                    // Over 5000 mm, the middle span is split into equal bays no wider than num;
                    // with 9000 mm, num1 1200 and num 3000, a is 6600, count is 3 and the points
                    // fall at 1200, 3400, 5600 and 7800 mm.
                    var a = baseDis - num1 * 2;
                    var count = Math.Ceiling(a / (num));
                    var dis = a / count;
                    if ((dis % 50) != 0)
                    {
                        // Bays are rounded up to 50 mm, so the last point can land a little nearer
                        // the far end than num1.
                        dis = dis + 50 - (dis % 50);
                    }
                    // Bays under 1800 mm lower the spacing limit by 100 mm and try again.
                    if (dis < 1800)
                    {
                        num = num - 100;
                        continue;
                    }
                    if (num1 < spacingWallmin)
                    {
                        JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                        break;
                    }
                    if (a < 1800)
                    {
                        num1 -= 0.1;
                        continue;
                    }
                    if (count == 0)
                    {
                        mmXs.Add(JtUnitConversion.MmToFoot(num1));
                        mmXs.Add(JtUnitConversion.MmToFoot(num1 + a));
                    }
                    else
                    {
                        // count + 1 points cover count bays, counted from the start of curve.
                        for (var i = 0; i <= count; i++)
                        {
                            mmXs.Add(JtUnitConversion.MmToFoot(num1) + i * JtUnitConversion.MmToFoot(dis));
                        }
                    }
                }
                // Each offset in feet is measured from the start point of curve along its
                // direction.
                foreach (var item in mmXs)
                {
                    var point = JtXYZ.GetExtendPoint(line1.GetEndPoint(0), line1.Direction, item);
                    points.Add(point);
                }
                var boo = true;

                // If some curve holds none of the points, the spacing drops by 100 mm and all
                // points are rebuilt; the loop ends only once each curve holds at least one point.
                foreach (var item in curves)
                {
                    boo = true;
                    foreach (var item1  in points)
                    {
                        if (JtXYZ.IsInLine(item1, JtCurve.GetLine(item), false))
                        {
                            boo = false;
                            break;
                        }
                    }
                    if (boo)
                    {
                        num -= 100;
                        break;
                    }
                }

                if (!boo)
                {
                    break;
                }
                points.Clear();
                mmXs.Clear();
            }
            #endregion


            // This runs after every exit from the loop, including a dialog exit, where points may
            // be empty.
            RectanglePlaces(points, curves);

        }
    }
}
