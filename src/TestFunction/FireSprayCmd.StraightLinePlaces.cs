/*
 * Places sprinkler points along a straight pipe that runs between two beam lines, then passes
 * them, with any guide lines built here, to RectanglePlaces. The gap between the beams picks one
 * of three strategies. A gap of 3600 mm after rounding anchors a spacing grid on a point of the
 * pipe between the beams. A smaller gap spreads points evenly inside end clearances and needs one
 * of them on a central base line. A larger gap needs points near both beams. Each strategy is a
 * retry loop that lowers the spacing, and in two of them the end clearance, by 100 mm per pass
 * until its check passes or a dialog says the length cannot be placed.
 */
using System;
using System.Collections.Generic;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.BaseData;


namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {
        /// <summary>
        /// 吊装洒水长条形放置
        /// </summary>
        /// <param name="curve">水管所在线</param>
        /// <param name="curves">吊机主梁线</param>
        public void StraightLinePlaces(Curve curve, List<Autodesk.Revit.DB.Curve> curves)
        {
            // point is the evaluated point of curves[0] projected onto the line of curves[1];
            // point2 is that same evaluated point moved to point's height.
            XYZ point = JtXYZ.GetProject(JtCurve.GetEvaluate(curves[0]), JtCurve.GetLine(curves[1]));
            XYZ point2 = JtCurve.GetEvaluate(curves[0]).UniteZ(point.Z);
            // width2 is the gap between the two beams in internal feet, measured at a single
            // height so a level difference between the beams does not enter it.
            double width2 = point2.DistanceTo(point);
            // Pipe length in millimetres; every spacing rule below is written in mm, and results
            // are turned back into feet only when points are built.
            double length = JtUnitConversion.FootToMm(curve.Length);
            // Sprinkler points collected by whichever branch runs; RectanglePlaces receives this
            // list at the end.
            List<XYZ> XYZ = new List<XYZ>();
            //1800-3600的情况：内部距离3600
            //判断边长是否小于3600,小于：
            List<double> position = new List<double>();
            // Guide lines for RectanglePlaces: none in the 3600 mm case, one base line when the
            // gap is smaller, and two beam-side lines when it is larger.
            List<Curve> curvelin=new List<Curve>();
            // Rounded to whole millimetres, so a gap of 3599.7 mm counts as exactly 3600 and takes
            // the grid strategy below.
            if (Math.Round(JtUnitConversion.FootToMm(width2)) <= 3600)
            {
                if (Math.Round(JtUnitConversion.FootToMm(width2)) == 3600)
                {
                    // Trial spacing in metres; each use multiplies it by 1000 to get mm, and each
                    // retry lowers it by 0.1, which is 100 mm.
                    double distance = 3.6;
                    // This loop exits only by break: either points were produced for both pipe
                    // ends, or one of them lands on the beam midpoint, or the spacing has fallen
                    // below 1800 mm and the user is told the length cannot be placed. Every other
                    // path lowers the spacing and tries again.
                    while (true)
                    {
                        // spacingSprinkmin is the lower bound the trial spacing in mm is checked
                        // against; rounding absorbs the drift that repeated 0.1 subtractions leave
                        // in a double.
                        if (Math.Round(distance * 1000) < spacingSprinkmin)
                        {
                            JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                            break;
                        }
                        // Segment on the pipe between the projections of the two beam points; its
                        // evaluated point xyz9 is the point a sprinkler has to land on for a grid
                        // from the position lists to be accepted.
                        Line line = Line.CreateBound(JtXYZ.GetProject(point, JtCurve.GetLine(curve)), JtXYZ.GetProject(JtCurve.GetEvaluate(curves[0]), JtCurve.GetLine(curve)));
                        XYZ xyz9 = JtCurve.GetEvaluate(line);
                        // ca is the horizontal distance from xyz9 back to pipe end 0, with Z
                        // flattened to xyz9's height. ray, its remainder against the spacing, is
                        // where the first sprinkler from end 0 would sit if the grid were anchored
                        // on xyz9.
                        double ca = xyz9.DistanceTo(curve.GetEndPoint(0).UniteZ(xyz9.Z));
                        double ray = JtUnitConversion.FootToMm(ca)% (distance * 1000);
                        // A remainder between 300 and 1800 mm is used unchanged; anything outside
                        // that range goes to the else branch, which shifts the grid.
                        if (JtUnitConversion.FootToMm(ca) % (distance * 1000) <= 1800 && JtUnitConversion.FootToMm(ca) % (distance * 1000) >= 300)
                        {
                            // l counts grid points from end 0 up to and including xyz9: floor(ca /
                            // spacing) full steps plus the point at the remainder.
                            double l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000))+1;
                            ca = xyz9.DistanceTo(curve.GetEndPoint(1).UniteZ(xyz9.Z));
                            if (JtUnitConversion.FootToMm(ca) % (distance * 1000) <= 1800 && JtUnitConversion.FootToMm(ca) % (distance * 1000) >= 300)
                            {
                                
                                // Adds the full steps on the end 1 side, then lays all l points
                                // from end 1 toward end 0, starting at end 1's remainder. Example
                                // with spacing 3600: ca of 5000 mm (remainder 1400) and 4000 mm to
                                // end 1 (remainder 400) give l = 2 + 1 = 3. The points fall 400,
                                // 4000 and 7600 mm from end 1 on a 9000 mm pipe, and the middle
                                // one is xyz9.
                                l += Math.Floor(JtUnitConversion.FootToMm(xyz9.DistanceTo(curve.GetEndPoint(1).UniteZ(xyz9.Z))) / (distance * 1000));
                                for (int i = 0; i < l; i++)
                                {
                                    XYZ.Add(JtXYZ.GetExtendPoint(curve.GetEndPoint(1), JtCurve.GetLine(curve).Direction.Negate(), JtUnitConversion.MmToFoot(JtUnitConversion.FootToMm(ca) % (distance * 1000)) + i * JtUnitConversion.MmToFoot(distance * 1000)));
                                }
                                // Leaves the loop directly, skipping the xyz9 match test below. If
                                // only the end 0 side fit, position stays empty and the code
                                // further down lowers the spacing.
                                break;
                            }
                        }
                        else
                        {
                            // chae is how far the remainder exceeds 1800 and chaee how far it
                            // falls below 300. The smaller absolute value marks the nearer bound,
                            // so the if branch takes remainders above 1800 and the else branch
                            // those below 300.
                            double chae = ray - 1800.0;
                            double chaee = 300.0 - ray;
                            if (Math.Abs(chae) < Math.Abs(chaee))
                            {
                                double z = chae;
                                double l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000))+1;
                                // At a spacing of 3600 any positive overshoot fails this test, so
                                // a remainder above 1800 always needs at least one lower spacing
                                // first.
                                if ((distance * 1000) + chae > 3600)
                                {
                                    //条件约束，得重新计算
                                    distance = distance - 0.1;
                                    continue;
                                }

                                // Rounds the shift z up to the next multiple of 50 mm; a value
                                // already on a 50 mm step is kept.
                                if (!(chae % 50 == 0))
                                    z = z + 50 - chae % 50;
                                if ((distance * 1000) - chae <= 3600 && (distance * 1000) - chae >= 300)
                                {
                                    // Positions are measured from end 0. The first is z before the
                                    // remainder, and the second adds one spacing minus z. From i =
                                    // 2 on, each is the second value plus (i − 1) spacings minus
                                    // z. Example: ca 5000 mm and spacing 3000 give remainder 2000,
                                    // z 200 and l 2, so the positions are 1800 and 4600 mm.
                                    for (int i = 0; i < l; i++)
                                    {
                                        if (i != 0 && i != 1)
                                            position.Add(JtUnitConversion.FootToMm(ca) % (distance * 1000) - z + (distance * 1000) - z + (i - 1) * (distance * 1000) - z);
                                        else
                                        {
                                            if (i == 0)
                                                position.Add(JtUnitConversion.FootToMm(ca) % (distance * 1000) - z);
                                            else
                                                position.Add(JtUnitConversion.FootToMm(ca) % (distance * 1000) - z + (distance * 1000) - z);
                                        }
                                    }
                                }
                                // Repeats the remainder test for the stretch from xyz9 to pipe end
                                // 1, reusing chae and chaee for that side.
                                ca = xyz9.DistanceTo(curve.GetEndPoint(1).UniteZ(xyz9.Z));
                                chae = JtUnitConversion.FootToMm(ca) % (distance * 1000) - 1800;
                                chaee = 300 - JtUnitConversion.FootToMm(ca) % (distance * 1000);
                                if (Math.Abs(chae) < Math.Abs(chaee))
                                {
                                    z = chae;
                                    // On this side l counts only the full steps beyond xyz9,
                                    // without the extra point counted on the end 0 side.
                                    l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000));
                                    if (!(chae % 50 == 0))
                                        z = z + 50 - chae % 50;
                                    if ((distance * 1000) + chae <= 3600 && (distance * 1000) + chae >= 300)
                                    {
                                        for (int i = 1; i <= l; i++)
                                        {
                                            // Positions continue outward from xyz9's distance to
                                            // end 0 in whole spacings; at i = l − 1 the rounded
                                            // shift z is also added to i spacings.
                                            if (i != l - 1)
                                                position.Add(JtUnitConversion.FootToMm(xyz9.DistanceTo(curve.GetEndPoint(0).UniteZ(xyz9.Z))) + i * distance * 1000);
                                            else
                                                position.Add(JtUnitConversion.FootToMm(xyz9.DistanceTo(curve.GetEndPoint(0).UniteZ(xyz9.Z))) + (i - 1) * (distance * 1000) + (distance * 1000) + z);
                                        }
                                    }
                                }
                                else
                                {
                                    // End 1 remainder nearer the 300 mm bound: the positions here
                                    // are built from z and chae alone, not from xyz9's distance to
                                    // end 0.
                                    z = chaee;
                                    l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000));
                                    if (!(chae % 50 == 0))
                                        z = z + 50 - chae % 50;
                                    if ((distance * 1000) - chae <= 3600 && (distance * 1000) - chae >= 300)
                                    {
                                        for (int i = 0; i < l; i++)
                                        {
                                            if (i != 0 && i != 1)
                                                position.Add(z - 50 - (chae) % 50 + z + i * distance * 1000);
                                            else
                                            {
                                                if (i == 0)
                                                    position.Add(z - (50 - chae % 50));
                                                else
                                                    position.Add(z - (50 - chae % 50) + z);
                                            }
                                        }
                                    }
                                    ca = xyz9.DistanceTo(curve.GetEndPoint(1).UniteZ(xyz9.Z));
                                    chae = JtUnitConversion.FootToMm(ca) % (distance * 1000) - 1800;
                                    chaee = 300 - JtUnitConversion.FootToMm(ca) % (distance * 1000);
                                    if (Math.Abs(chae) < Math.Abs(chaee))
                                    {
                                        z = chae;
                                        l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000));
                                        if (!(chae % 50 == 0))
                                            z = z + 50 - chae % 50;
                                        if ((distance * 1000) - chae <= 3600 && (distance * 1000) - chae >= 300)
                                        {
                                            for (int i = 1; i <= l; i++)
                                            {
                                                if (i != l - 2 && i != l - 1)
                                                    position.Add(z - 50 - chae % 50 + z + i * distance * 1000);
                                                else
                                                {
                                                    if (i == l - 2)
                                                        position.Add(z - (50 - chae) % 50);
                                                    else
                                                        position.Add(z - (50 - chae % 50) + z);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            for (int i = 1; i <= l; i++)
                                                position.Add(JtUnitConversion.FootToMm(xyz9.DistanceTo(curve.GetEndPoint(0).UniteZ(xyz9.Z))) + i * distance * 1000);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                double chaeee = chaee;
                                double l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000))+1;
                                // Remainder below 300 mm: chaeee is the shortfall raised to a 50
                                // mm step by adding 100 minus the leftover. A shortfall of 130
                                // becomes 200, and one of 200 stays 200.
                                if (!(chaee % 50 == 0))
                                    chaeee = chaeee + 100 - chaee % 50;
                                // This branch needs spacing minus the shortfall to stay between
                                // 1800 and 3600 mm, a narrower band than the 300 lower bound used
                                // elsewhere.
                                if ((distance * 1000) - chaee <= 3600 && (distance * 1000) - chaee >= 1800)
                                {
                                    // Positions from end 0 are the remainder plus chaeee, then the
                                    // remainder plus one spacing, since chaeee cancels, then one
                                    // more spacing per later index. Example: ca 7300 mm at spacing
                                    // 3600 gives remainder 100, chaee 200 and l 3, so the
                                    // positions are 300, 3700 and 7300 mm, the last being xyz9.
                                    for (int i = 0; i < l; i++)
                                    {
                                        if (i != 0 && i != 1)
                                            position.Add(JtUnitConversion.FootToMm(ca) % (distance * 1000) + chaeee + (distance * 1000) - chaeee + (i - 1) * (distance * 1000));
                                        else
                                        {
                                            if (i == 0)
                                                position.Add(JtUnitConversion.FootToMm(ca) % (distance * 1000) + chaeee);
                                            else
                                                position.Add(JtUnitConversion.FootToMm(ca) % (distance * 1000) + chaeee + (distance * 1000) - chaeee);
                                        }
                                    }
                                }
                                // Same end 1 test as in the branch above, here following a
                                // start-side remainder below 300 mm.
                                ca = xyz9.DistanceTo(curve.GetEndPoint(1).UniteZ(xyz9.Z));
                                chae = JtUnitConversion.FootToMm(ca) % (distance * 1000) - 1800;
                                chaee = 300 - JtUnitConversion.FootToMm(ca) % (distance * 1000);
                                if (Math.Abs(chae) < Math.Abs(chaee))
                                {
                                    chaeee = chae;
                                    l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000));
                                    if (!(chae % 50 == 0))
                                        chaeee = chaeee + 50 - chae % 50;
                                    if ((distance * 1000) + chaeee <= 3600 && (distance * 1000) + chaeee >= 1800)
                                    {
                                        for (int i = 1; i <= l; i++)
                                        {
                                            if (i != l - 2 && i != l - 1)
                                                position.Add(JtUnitConversion.FootToMm(xyz9.DistanceTo(curve.GetEndPoint(0).UniteZ(xyz9.Z))) + i * distance * 1000);
                                            else
                                                position.Add(JtUnitConversion.FootToMm(xyz9.DistanceTo(curve.GetEndPoint(0).UniteZ(xyz9.Z))) + (i - 1) * (distance * 1000) + (distance * 1000) + chaeee);
                                        }
                                    }
                                }
                                else
                                {
                                    // End 1 remainder nearer 300 mm: the shortfall is rounded up
                                    // to a 50 mm step and positions are built from it and whole
                                    // spacings.
                                    chaeee = chaee;
                                    l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000));
                                    if (!(chaee % 50 == 0))
                                        chaeee = chaeee + 50 - chaee % 50;
                                    if ((distance * 1000) - chaee <= 3600 && (distance * 1000) - chaee >= 300)
                                    {
                                        for (int i = 0; i < l; i++)
                                        {
                                            if (i != 0 && i != 1)
                                                position.Add(chaeee - 50 - chaee % 50 + chaeee + i * distance * 1000);
                                            else
                                            {
                                                if (i == 0)
                                                    position.Add(chaeee - 50 - chaee % 50);
                                                else
                                                    position.Add(chaeee - 50 - chaee % 50 + chaeee);
                                            }
                                        }
                                    }
                                    ca = xyz9.DistanceTo(curve.GetEndPoint(1).UniteZ(xyz9.Z));
                                    chae = JtUnitConversion.FootToMm(ca) % (distance * 1000) - 1800;
                                    chaee = 300 - JtUnitConversion.FootToMm(ca) % (distance * 1000);
                                    if (Math.Abs(chae) < Math.Abs(chaee))
                                    {
                                        chaeee = chae;
                                        l = Math.Floor(JtUnitConversion.FootToMm(ca) / (distance * 1000));
                                        if (!(chae % 50 == 0))
                                            chaeee = chaeee + 50 - chae % 50;
                                        if ((distance * 1000) - chae <= 3600 && (distance * 1000) - chae >= 300)
                                        {
                                            for (int i = 1; i <= l; i++)
                                            {
                                                if (i != l - 2 && i != l - 1)
                                                    position.Add(chaeee - 50 - chae % 50 + chaeee + i * distance * 1000);
                                                else
                                                {
                                                    if (i == l - 2)
                                                        position.Add(chaeee - 50 - chae % 50);
                                                    else
                                                        position.Add(chaeee - 50 - chae % 50 + chaeee);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        //获取position后计算
                        if (position.Count != 0)
                        {
                            // Turns each millimetre position into a point offset from pipe end 0
                            // along the pipe direction.
                            foreach (var list in position)
                            {
                                XYZ.Add(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(list)));
                            }

                            // aa stays true unless some point coincides with xyz9 within 0.001
                            // internal units; a grid that misses that point is rejected.
                            bool aa = true;
                            foreach (var xyz in XYZ)
                            {
                                if (JtXYZ.IsEqual(xyz, xyz9, 0.001))
                                {
                                    aa = false;
                                }
                            }
                            // A rejected grid lowers the spacing by 100 mm and clears both lists,
                            // so the next pass starts empty.
                            if (aa)
                            {
                                distance = distance - 0.1;
                                XYZ.Clear();
                                position.Clear();
                                continue;
                            }
                            else break;
                        }
                        else {
                            //重新计算
                            distance = distance - 0.1;
                            // No branch produced positions at this spacing because its range tests
                            // failed, so the next smaller spacing is tried.
                            continue;
                        }
                    }
                }
                else
                {
                    //求出线的中点，左右摆，线的左边和右边
                    XYZ xYZ1 = JtXYZ.GetProject(JtCurve.GetEvaluate(curves[0]), JtCurve.GetLine(curve));
                    // xYZ1 and xYZ2 are the beams' evaluated points projected onto the pipe line;
                    // the base line between them, pulled in from both ends, is where at least one
                    // sprinkler must fall.
                    XYZ xYZ2= JtXYZ.GetProject(JtCurve.GetEvaluate(curves[1]), JtCurve.GetLine(curve));
                    Line baseLine = null;

                    // At 1800 mm or more apart each end moves 1800 mm toward the other, otherwise
                    // 300 mm. With projections 2000 mm apart the ends cross, so the base line runs
                    // from 1800 back to 200 mm and covers the middle 1600 mm.
                    if (JtUnitConversion.FootToMm(xYZ1.DistanceTo(xYZ2)) >= 1800)
                    {
                        xYZ1 = JtXYZ.GetExtendPoint(xYZ1, JtXYZ.GetVector(xYZ1, xYZ2), JtUnitConversion.MmToFoot(1800));
                        xYZ2 = JtXYZ.GetExtendPoint(xYZ2, JtXYZ.GetVector(xYZ2, xYZ1), JtUnitConversion.MmToFoot(1800));
                        baseLine = Line.CreateBound(xYZ1, xYZ2);
                    }
                    else
                    {
                        xYZ1 = JtXYZ.GetExtendPoint(xYZ1, JtXYZ.GetVector(xYZ1, xYZ2), JtUnitConversion.MmToFoot(300));
                        xYZ2 = JtXYZ.GetExtendPoint(xYZ2, JtXYZ.GetVector(xYZ2, xYZ1), JtUnitConversion.MmToFoot(300));
                        baseLine = Line.CreateBound(xYZ1, xYZ2);
                    }
                    curvelin.Add(baseLine);

                    double distance = 3.6;
                    // pipedistance is the clearance in metres from each pipe end to its nearest
                    // sprinkler. It is lowered only when the spacing runs below 1800 mm or the
                    // length left between the clearances is too short.
                    double pipedistance = 1.8;
                    while (true)
                    {
                        // Spacing exhausted: 100 mm of end clearance is traded for a fresh start
                        // at 3600 mm spacing.
                        if (distance < 1.8)
                        {
                            pipedistance = pipedistance - 0.1;
                            distance = 3.6;
                            continue;
                        }
                        // A pipe of up to 3600 mm gets one sprinkler at the base line's evaluated
                        // point and is accepted without the check below.
                        if (length <= 3600)
                        {
                            XYZ.Add(JtCurve.GetEvaluate(baseLine));
                            break;
                        }
                        else if (length <= 5400)
                        {
                            //先放1块
                            //再放1块
                            //计算两块之间的空隙为0，说明长度刚好放下1.8*2,说明条件约束偏多，不能放下，间距减小
                            //否则长度在7200以上，和上面一样的计算方式
                            double l = 0;
                            // l is the length left between the two end clearances. Example: a 5400
                            // mm pipe at clearance 1.8 gives l = 1800 and sprinklers 1800 and 3600
                            // mm from end 0. A shorter pipe leaves l under 1800 and lowers the
                            // clearance by 100 mm per pass.
                            l = length - (pipedistance * 1000 * 2); //约束条件太多，有可能不能放置
                                                                    //计算需要放置的位置，以这块的起始位置为平移点
                            if (pipedistance < 0.3)
                            {
                                // Once the clearance is below 300 mm the layout is given up and
                                // the dialog reports that the length cannot be placed.
                                JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                                break;
                            }
                            if (l < 1800)
                            {
                                //约束条件太多，不能放置
                                pipedistance = pipedistance - 0.1;
                                continue;
                            }
                            XYZ.Add(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000)));
                            // The second point is l beyond the first, so it sits pipedistance from
                            // end 1. Neither point depends on the spacing, so if neither lies on
                            // the base line the loop walks the spacing down to 1800 mm before each
                            // clearance step.
                            XYZ.Add(JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000)), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(l)));
                        }
                        else
                        {
                            double l = 0;
                            l = length - (pipedistance * 1000 * 2); //约束条件太多，有可能不能放置
                            // f is the count of gaps needed so that none exceeds the trial
                            // spacing, and y the even gap, rounded up to a multiple of 50 mm.
                            // Example: a 9000 mm pipe at clearance 1800 gives l = 5400, f = 2 and
                            // y = 2700, so sprinklers sit at 1800, 4500 and 7200 mm.
                            double f = Math.Ceiling(l / (distance * 1000));
                            double y = l / f;
                            if (y % 50 != 0)
                                y = y + 50 - y % 50;
                            // An even gap under 1800 mm lowers the spacing by 100 mm and repeats
                            // the pass before the clearance checks run.
                            if (y < 1800)
                            {
                                //约束条件太多，不能放置
                                distance = distance - 0.1;
                                continue;
                            }

                            if (pipedistance < 0.3)
                            {
                                JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                                break;
                            }

                            if (l < 1800)
                            {
                                //约束条件太多，不能放置
                                pipedistance = pipedistance - 0.1;
                                continue;
                            }
                            if (f == 0)
                            {
                                XYZ.Add(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000)));
                                XYZ.Add(JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000)), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(l)));
                            }
                            else
                            {
                                // f gaps need f + 1 sprinklers, starting at the end clearance and
                                // stepping y along the pipe direction.
                                for (int i = 0; i <= f; i++)
                                {
                                    XYZ.Add(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000) + i * JtUnitConversion.MmToFoot(y)));
                                }
                            }
                        }

                        bool aa = true;
                        foreach (var xyz in XYZ)
                        {
                            // The layout is kept as soon as any point lies on the base line;
                            // otherwise the spacing drops 100 mm, the points are cleared and the
                            // pass is rebuilt.
                            if (JtXYZ.IsInLine(xyz, baseLine,false))  //计算得到的点在镜像线上
                            {
                                aa = false;
                            }
                        }
                        if (!aa)
                        {
                            break;
                        }
                        else
                        {
                            distance = distance - 0.1;
                            XYZ.Clear();
                            continue;
                        }
                    }
                }
            }
            else if (JtUnitConversion.FootToMm(width2) > 3600)
            {
                //超过方数内侧典范
                //求出线的中点，左右摆，线的左边和右边
                XYZ xYZ1 = JtXYZ.GetProject(JtCurve.GetEvaluate(curves[0]), JtCurve.GetLine(curve));
                // xYZ1 and xYZ2 are the beams' evaluated points projected onto the pipe line, each
                // used as the start of a beam-side zone.
                XYZ xYZ2 = JtXYZ.GetProject(JtCurve.GetEvaluate(curves[1]), JtCurve.GetLine(curve));

                // line1 and line2 each run 1800 mm inward from one beam's projection toward the
                // other, marking a zone beside each beam that needs a sprinkler.
                Curve line1 = Line.CreateBound(xYZ1, JtXYZ.GetExtendPoint(xYZ1, JtXYZ.GetVector(xYZ1, xYZ2), JtUnitConversion.MmToFoot(1800)));
                Curve line2 = Line.CreateBound(xYZ2, JtXYZ.GetExtendPoint(xYZ2, JtXYZ.GetVector(xYZ2, xYZ1), JtUnitConversion.MmToFoot(1800)));
                curvelin.Add(line1);
                curvelin.Add(line2);
                // Same spacing and clearance search as the smaller-gap branch, tested against the
                // two beam-side zones instead of one base line.
                double distance = 3.6;
                double pipedistance = 1.8;
                //循环
                while (true)
                {
                    // There is no continue here, so the same pass goes on at once with the lowered
                    // clearance and a spacing of 3600 mm.
                    if (distance < 1.8)
                    {
                        pipedistance = pipedistance - 0.1;
                        distance = 3.6;
                    }

                    // A pipe of up to 3600 mm gets one sprinkler at line1's evaluated point and
                    // skips the zone check.
                    if (length <= 3600)
                    {
                        XYZ.Add(JtCurve.GetEvaluate(line1));
                        break;
                    }
                    else if (length <= 5400)
                    {
                        //先放1块
                        //再放1块
                        //计算两块之间的空隙为0，说明长度刚好放下1.8*2,说明条件约束偏多，不能放下，间距减小
                        //否则长度在7200以上，和上面一样的计算方式
                        double l = 0;
                        // Same two-point layout as in the smaller-gap branch: one sprinkler at the
                        // clearance from each end, with l between them.
                        l = length - (pipedistance * 1000 * 2); //约束条件太多，有可能不能放置
                                                                //计算需要放置的位置，以这块的起始位置为平移点
                        if (pipedistance < 0.3)
                        {
                            JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                            break;
                        }
                        if (l < 1800)
                        {
                            //约束条件太多，不能放置
                            pipedistance = pipedistance - 0.1;
                            continue;
                        }
                        XYZ.Add(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000)));
                        XYZ.Add(JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000)), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(l)));
                    }
                    else
                    {
                        double l = 0;
                        l = length - (pipedistance * 1000 * 2); //约束条件太多，有可能不能放置
                        // Same even-gap layout. Example: a 12600 mm pipe at clearance 1800 gives l
                        // = 9000, f = 3 and y = 3000, so sprinklers sit at 1800, 4800, 7800 and
                        // 10800 mm.
                        double f = Math.Ceiling(l / (distance * 1000));
                        double y = l / f;
                        if (y % 50 != 0)
                            y = y + 50 - y % 50;
                        if (y < 1800)
                        {
                            //约束条件太多，不能放置
                            distance = distance - 0.1;
                            continue;
                        }

                        if (pipedistance < 0.3)
                        {
                            JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                            break;
                        }

                        if (l < 1800)
                        {
                            //约束条件太多，不能放置
                            pipedistance = pipedistance - 0.1;
                            continue;
                        }
                        if (f == 0)
                        {
                            XYZ.Add(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000)));
                            XYZ.Add(JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000)), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(l)));
                        }
                        else
                        {
                            for (int i = 0; i <= f; i++)
                            {
                                XYZ.Add(JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, JtUnitConversion.MmToFoot(pipedistance * 1000) + i * JtUnitConversion.MmToFoot(y)));
                            }
                        }
                    }

                    // aa turns false once a point lies on line1 more than 300 mm from its start,
                    // the first beam's projection, so it is in the zone but clear of the beam.
                    bool aa = true;
                    foreach (var xyz in XYZ)
                    {
                        if (JtXYZ.IsInLine(xyz, line1, false)) //计算得到的点在镜像线第一条上
                        {
                            if (xyz.DistanceTo(line1.GetEndPoint(0)) > JtUnitConversion.MmToFoot(300))
                            {
                                aa = false;
                                break;
                            }
                        }
                    }
                    // With the first zone satisfied, bb needs the same for line2 measured from the
                    // second beam's projection. Both must hold to keep the layout, and either
                    // failure lowers the spacing by 100 mm and rebuilds the points.
                    if (!aa)
                    {
                        bool  bb=  false;
                        foreach (var xyz in XYZ)
                        {
                            if (JtXYZ.IsInLine(xyz, line2, false)) //计算得到的点在镜像线第二条上
                            {
                                if (xyz.DistanceTo(line2.GetEndPoint(0)) > JtUnitConversion.MmToFoot(300))
                                {
                                    bb = true;
                                    break;
                                }
                            }
                        }
                        if (bb)
                        {
                            break;
                        }
                        else
                        {
                            distance = distance - 0.1;
                            XYZ.Clear();
                            continue;
                        }
                    }
                    else
                    {
                        distance = distance - 0.1;
                        XYZ.Clear();
                        continue;
                    }
                }
            }
            // Every branch ends here, including the dialog exits, which arrive with an empty point
            // list; curvelin holds whatever lines the chosen branch built.
            RectanglePlaces(XYZ, curvelin);
        }
    }
}
