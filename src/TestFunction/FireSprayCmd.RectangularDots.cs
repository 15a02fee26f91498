/*
 * Places sprinkler family instances (the family symbol in symbol) in a grid over a rectangular
 * region given by its edge curves, and gathers points from a nested region tree. PlacePoint and
 * RectangularDots follow the same path. Each sorts the edges and splits them into the edges
 * parallel to the shortest edge and the rest. Each then computes distances along one edge of each
 * group and draws cross lines from those distances to the opposite parallel edge. Finally each
 * places an instance at every crossing of two non-parallel cross lines on the active view's level.
 * They differ in how the distances are chosen: PlacePoint uses fixed length thresholds and writes
 * the shared spacingSprink field, while RectangularDots searches with local copies of the spacing
 * limits. GetPoints walks a SprayRegionBlock and its children recursively and collects their
 * points without repeats.
 */
using DesignTaskBook2018;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitApplication.Engineering.Water;
using ObnoRex.RevitCommon.Geometry;
using ObnoRex.RevitCommon.Settings;
using TestProject.RegionSplit;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {
        /// <summary>
        /// Expects the edges of a rectangle. The shortest edge and at least one edge parallel to it
        /// form one group, and at least two other edges form the second, because lines1[1] and
        /// lines2[1] are read later. All work, including the early return, runs inside one
        /// transaction.
        /// </summary>
        public void PlacePoint(List<Curve> lines)
        {
            using (Transaction trans = new Transaction(Doc, "矩形布置"))
            {
                trans.Start();
              
                List<Line> allLines = new List<Line>();
                // Sorting by length makes lines[0] the shortest edge, so line1 is a short side and
                // the 600 mm check applies to the smallest dimension of the region.
                lines = lines.OrderBy(x => x.Length).ToList();
                if (lines[0].Length < 600.MmToFoot())
                {
                    return  ;
                }
                List<Line> lines1 = new List<Line>(); lines1.Add(lines[0].GetLine());
                List<Line> lines2 = new List<Line>();
                for (var i = 1; i < lines.Count; i++)
                {
                    // Edges whose unit direction matches the shortest edge go to lines1. Every
                    // other edge goes to lines2, so line2 is the shortest edge of the crossing
                    // direction.
                    if (lines[i].GetLine().Direction.GetNormal().IsVectorsEqual(lines[0].GetLine().Direction.GetNormal()))
                    {
                        lines1.Add(lines[i].GetLine());
                    }
                    else
                    {
                        lines2.Add(lines[i].GetLine());
                    }

                }
                var line1 = lines1[0];
                List<double> spacingWalls = new List<double>();
                // Distances in mm from the start of line1 are built here. Above 5400 mm the points
                // start spacingWall from the end and step by an even spacing. Otherwise one or two
                // points are centred on the edge.
                if (line1.Length.FootToMm() > 5400)
                {
                    var temp = line1.Length.FootToMm() - spacingWallmax * 2;
                    if (temp > spacingSprinkmax)
                    {
                        // With temp = 6100 and spacingSprinkmax = 3000 this gives 3 intervals of
                        // 2033.33 mm, raised below to 2050. The distances become spacingWall,
                        // +2050, +4100 and +6150, which is temp2 + 1 points. The margin in temp
                        // uses spacingWallmax, while the distances start from the spacingWall
                        // field.
                        var temp2 = Math.Ceiling(temp / spacingSprinkmax);
                        // Writes the shared spacingSprink field, which keeps this value after the
                        // method returns.
                        spacingSprink = temp / temp2;
                        // The remainder is rounded to five places before the zero test. A nonzero
                        // remainder raises the spacing to the next multiple of 50, e.g. 2033.33 +
                        // 16.67 = 2050.
                        var temp5 = Math.Round(spacingSprink % 50, 5);
                        if (temp5 != 0)
                        {
                            var temp6 = 50 - temp5;
                            spacingSprink += temp6;
                        }
                        spacingWalls.Add(spacingWall);
                        for (var i = 1; i <= temp2; i++)
                        {
                            spacingWalls.Add(spacingWall + spacingSprink * i);
                        }

                    }
                    else
                    {
                        // Only one interval fits, so temp itself is the spacing. It is raised to
                        // the next multiple of 50 when its rounded remainder is nonzero, and
                        // exactly two points result.
                        var temp3 = Math.Round(temp % 50);
                        spacingSprink = temp;
                        if (temp3 != 0)
                        {
                            var temp4 = 50 - temp3;
                            spacingSprink = temp + temp4;
                        }
                        spacingWalls.Add(spacingWall);
                        spacingWalls.Add(spacingWall + spacingSprink);
                    };


                }
                else
                {

                    // Short sides up to 3600 mm get a single point at the midpoint.
                    if (Math.Round(line1.Length.FootToMm()) <= 3600)
                    {
                        spacingWalls.Add(line1.Length.FootToMm() / 2);
                    }
                    else
                    {
                        // The two points sit at (L - spacingWall)/2 and (L + spacingWall)/2, so
                        // they are spacingWall apart and centred. For L = 4800 and spacingWall =
                        // 1000 they fall at 1900 and 2900 mm.
                        spacingWalls.Add((line1.Length.FootToMm() - (spacingWall)) / 2);
                        spacingWalls.Add((line1.Length.FootToMm() - (spacingWall)) / 2 + spacingWall);
                    }
                }

                foreach (var spac in spacingWalls)
                {
                    // Each distance is converted to feet and measured along line1 from its start
                    // point. Projecting that point onto the opposite parallel edge lines1[1] gives
                    // a cross line spanning the rectangle.
                    XYZ point1 = line1.GetEndPoint(0).GetExtendPoint(line1.Direction.GetNormal(), spac.MmToFoot());
                    XYZ point2 = point1.GetProject(lines1[1]);
                    Line line3 = Line.CreateBound(point1, point2);
                    allLines.Add(line3);
                }


                // The crossing direction repeats the same steps with lines2. Here the spacing is
                // rounded to a whole millimetre before the 50 mm remainder test.
                var line2 = lines2[0];
                List<double> spacingWalls2 = new List<double>();
                if (line2.Length.FootToMm() > 5400)
                {
                    var temp = line2.Length.FootToMm() - spacingWallmax * 2;
                    if (temp > spacingSprinkmax)
                    {
                        var temp2 = Math.Ceiling(temp / spacingSprinkmax);
                        spacingSprink = Math.Round(temp / temp2);
                        var temp5 = Math.Round(spacingSprink % 50);
                        if (temp5 != 0)
                        {
                            var temp6 = 50 - temp5;
                            spacingSprink += temp6;
                        }
                        spacingWalls2.Add(spacingWall);
                        for (var i = 1; i <= temp2; i++)
                        {
                            spacingWalls2.Add(spacingWall + spacingSprink * i);
                        }

                    }
                    else
                    {
                        var temp3 = Math.Round(temp % 50);
                        spacingSprink = temp;
                        if (temp3 != 0)
                        {
                            var temp4 = 50 - temp3;
                            spacingSprink = temp + temp4;
                        }
                        spacingWalls2.Add(spacingWall);
                        spacingWalls2.Add(spacingWall + spacingSprink);
                    };


                }
                else
                {
                    // In this direction the single-point threshold is spacingSprinkmax rather than
                    // the fixed 3600 used for line1.
                    if (Math.Round(line2.Length.FootToMm()) <= spacingSprinkmax)
                    {
                        spacingWalls2.Add(line2.Length.FootToMm() / 2);
                    }
                    else
                    {
                        spacingWalls2.Add((line2.Length.FootToMm() - (spacingWall)) / 2);
                        spacingWalls2.Add((line2.Length.FootToMm() - (spacingWall)) / 2 + spacingWall);
                    }
                }
                foreach (var spac in spacingWalls2)
                {
                    Autodesk.Revit.DB.XYZ point1 = line2.GetEndPoint(0).GetExtendPoint(line2.Direction.GetNormal(), spac.MmToFoot());
                    Autodesk.Revit.DB.XYZ point2 = point1.GetProject(lines2[1]);
                    Line line3 = Line.CreateBound(point1, point2);
                    allLines.Add(line3);
                }
                #region 求交点

                // Each pair i < j is tested once. Cross lines with equal directions are skipped,
                // and a pair whose GetInterPoint returns null adds no point.
                List<XYZ> intersectPoints = new List<XYZ>();
                for (int i = 0; i < allLines.Count; i++)
                {

                    for (int j = allLines.Count - 1; j > i; j--)
                    {
                        if (allLines[i].Direction.GetNormal().IsVectorsEqual(allLines[j].Direction.GetNormal())) continue;
                        XYZ intersectPoint = allLines[i].GetInterPoint(allLines[j]);
                        if (intersectPoint != null)
                        {
                            intersectPoints.Add(intersectPoint);
                        }
                    }
                }

                #endregion
                // Instances go on the level that generated the active view. The symbol is
                // activated first so that NewFamilyInstance can place it.
                Level level = Doc.ActiveView.GenLevel;
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                }
                foreach (var point in intersectPoints)
                {

                    Autodesk.Revit.DB.FamilyInstance instance = Doc.Create.NewFamilyInstance(point, symbol,
                        level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                    instance.GetParameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(0);
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Builds the same grid as PlacePoint, but searches for a spacing that fits instead of
        /// using fixed thresholds. The search starts from spacingWallmax and spacingSprinkmax and
        /// shrinks them step by step. The distances it stores are already in feet. The transaction
        /// is opened only around placement.
        /// </summary>
        public void RectangularDots(List<Curve>lines)
        {
            List<Line> allLines = new List<Line>();
            lines = lines.OrderBy(x => x.Length).ToList();
            if (lines[0].Length < 600.MmToFoot())
            {
                return ;
            }
            List<Line> lines1 = new List<Line>();
            lines1.Add(lines[0].GetLine());
            List<Line> lines2 = new List<Line>();
            for (var i = 1; i < lines.Count; i++)
            {
                if (lines[i].GetLine().Direction.GetNormal().IsVectorsEqual(lines[0].GetLine().Direction.GetNormal()))
                {
                    lines1.Add(lines[i].GetLine());
                }
                else
                {
                    lines2.Add(lines[i].GetLine());
                }

            }
            var line1 = lines1[0];

            var len1 = line1.Length.FootToMm();
            List<double> spacingWalls = new List<double>();
            List<double> spacingWalls1 = new List<double>();


            // These locals shadow the class fields, so this search never changes spacingSprink or
            // spacingWall on the instance.
            double spacingSprink = spacingSprinkmax;
            double spacingWall = spacingWallmax;

            while (true)
            {
                // Once the candidate spacing falls below spacingSprinkmin, the wall distance is
                // cut by 100 mm and the spacing search restarts from the maximum.
                if (spacingSprink < spacingSprinkmin)
                {
                    spacingWall -= 100;
                    spacingSprink = spacingSprinkmax;
                }

                //长度小于3600一个点
                if (len1 <= 3600)
                {
                    spacingWalls.Add(len1.MmToFoot() / 2);
                    break;
                }
                //长度大于3600小于5000布置两个点
                else if (len1 <= 5000)
                {
                    // Between 3600 and 5000 mm two points are placed, and the gap between them
                    // must be at least 1800 mm. The wall distance shrinks by 100 until the gap is
                    // that wide.
                    var temp = len1 - spacingWall * 2;
                    if (temp < 1800)
                    {
                        spacingWall -= 100;

                        continue;
                    }


                    {
                        // The gap is rounded down to a multiple of 50. For len1 = 4500 and
                        // spacingWall = 1000, temp = 2500 and the distances are 1000 and 3500 mm.
                        if (temp % 50 != 0)
                            temp -= temp % 50;
                        spacingWalls.Add(spacingWall.MmToFoot());
                        spacingWalls.Add((spacingWall + temp).MmToFoot());
                        break;
                    }
                }

                //长度大于5000根据最大间距和墙洗进行布置
                else
                {
                    // Take spacingWall = 500 and spacingSprink = 3000 on a 9000 mm edge. Then temp
                    // = 8000 and temp2 = ceil(8000/3000) = 3. temp3 = 2666.67, rounded up to 2700,
                    // so the distances are 500, 3200, 5900 and 8600 mm.
                    var temp = len1 - spacingWall * 2;
                    var temp2=Math.Ceiling(temp / spacingSprink);
                    var temp3 = temp / temp2;
                    if (temp3 % 50 != 0)
                        temp3 += (50 - temp3 % 50);

                    // An interval under 1800 mm lowers the candidate spacing by 100 and runs the
                    // loop again with the same wall distance.
                    if (temp3 < 1800)
                    {
                        spacingSprink -= 100;
                    }
                    else
                    {
                        // Once the wall distance falls below this bound, the dialog reports that
                        // the length cannot be placed. The loop then ends with no distances stored
                        // for this direction.
                        if (spacingWall < 0.3)
                        {
                            JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                            break;
                        }
                        else
                        {
                            if (temp < 1800)
                            {
                                // In this direction the wall distance drops by 0.1 per pass, while
                                // the matching branch for line2 drops it by 100.
                                spacingWall -= 0.1;
                            }
                            else
                            {
                                //两个喷淋的情况
                                if (temp2 == 0)
                                {
                                    spacingWalls.Add(spacingWall.MmToFoot());
                                    spacingWalls.Add((spacingWall + temp).MmToFoot());
                                    break;
                                } //三个及以上的情况
                                else
                                {
                                    // The loop runs temp2 + 1 times, so temp2 equal intervals put
                                    // points at both ends of the span.
                                    for (var i = 0; i <= temp2; i++)
                                    {
                                        spacingWalls.Add(spacingWall.MmToFoot() + i * (temp3.MmToFoot()));
                                    }
                                    break;
                                }

                            }
                        }
                    }

                }
            }
            //喷淋喷头长度方向
            foreach (var spac in spacingWalls)
            {
                // spac is already in feet, and the Direction of a bound Line is a unit vector, so
                // the point lies spac feet along the edge.
                Autodesk.Revit.DB.XYZ point1 = line1.GetEndPoint(0).GetExtendPoint(line1.Direction, spac);
                Autodesk.Revit.DB.XYZ point2 = point1.GetProject(lines1[1]);
                Line line3 = Line.CreateBound(point1, point2);
                allLines.Add(line3);
            }


            //喷淋喷头宽度方向
            var line2 = lines2[0];

            var len = line2.Length.FootToMm();



             // The search state is reset so the crossing direction starts again from the maximum
             // values.
             spacingSprink = spacingSprinkmax;
             spacingWall = spacingWallmax;


            while (true)
            {
                if (spacingSprink < spacingSprinkmin)
                {
                    spacingWall -= 100;
                    spacingSprink = spacingSprinkmax;
                }

                //长度小于3600一个点
                if (len <= 3600)
                {
                    spacingWalls1.Add(len.MmToFoot() / 2);
                    break;
                }
                //长度大于3600小于5000布置两个点
                else if (len <= 5000)
                {
                    var temp = len - spacingWall * 2;
                    if (temp < 1800)
                    {
                        spacingWall -= 100;

                        continue;
                    }


                    {
                        if (temp % 50 != 0)
                            temp -= temp % 50;
                        spacingWalls1.Add(spacingWall.MmToFoot());
                        spacingWalls1.Add((spacingWall + temp).MmToFoot());
                        break;
                    }
                }

                //长度大于5000根据最大间距和墙洗进行布置
                else
                {
                    var temp = len - spacingWall * 2;


                    var temp2 = Math.Ceiling(temp / spacingSprink);
                    var temp3 = temp / temp2;
                    if (temp3 % 50 != 0)
                        temp3 += (50 - temp3 % 50);

                    if (temp3 < 1800)
                    {
                        spacingSprink -= 100;
                    }
                    else
                    {
                        if (spacingWall < 0.3)
                        {
                           JtTaskDialog.Show(TaskDialog, "长度不允许放置");
                            break;
                        }
                        else
                        {
                            if (temp < 1800)
                            {
                                spacingWall -= 100;
                            }
                            else
                            {
                                //两个喷淋的情况
                                if (temp2 == 0)
                                {
                                    spacingWalls1.Add(spacingWall.MmToFoot());
                                    spacingWalls1.Add((spacingWall + temp).MmToFoot());
                                    break;
                                } //三个及以上的情况
                                else
                                {
                                    for (var i = 0; i <= temp2; i++)
                                    {
                                        spacingWalls1.Add(spacingWall.MmToFoot() + i * (temp3.MmToFoot()));
                                    }
                                    break;
                                }

                            }
                        }
                    }

                }
            }
            
            // Cross lines for the crossing direction run from line2 to the opposite edge
            // lines2[1]. The grid points are where they meet the line1 cross lines.
            foreach (var spac in spacingWalls1)
            {
                Autodesk.Revit.DB.XYZ point1 = line2.GetEndPoint(0).GetExtendPoint(line2.Direction, spac);
                Autodesk.Revit.DB.XYZ point2 = point1.GetProject(lines2[1]);
                Line line3 = Line.CreateBound(point1, point2);
                allLines.Add(line3);
            }


            #region 求交点

            // Each pair i < j is tested once. Parallel cross lines are skipped, and a null from
            // GetInterPoint adds nothing.
            List<XYZ> intersectPoints = new List<XYZ>();
            for (int i = 0; i < allLines.Count; i++)
            {

                for (int j = allLines.Count - 1; j > i; j--)
                {
                    if (allLines[i].Direction.GetNormal().IsVectorsEqual(allLines[j].Direction.GetNormal())) continue;
                    XYZ intersectPoint = allLines[i].GetInterPoint(allLines[j]);
                    if (intersectPoint != null)
                    {
                        intersectPoints.Add(intersectPoint);
                    }
                }
            }

            #endregion
            Level level = Doc.ActiveView.GenLevel;

            // Only placement changes the document, so only placement is wrapped in the
            // transaction.
            using (var trans = new Transaction(Doc, "放置喷头"))
            {
                trans.Start();
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                }
                foreach (var point in intersectPoints)
                {

                    Autodesk.Revit.DB.FamilyInstance instance = Doc.Create.NewFamilyInstance(point, symbol,
                        level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                    instance.GetParameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(0);
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Collects points depth first. Each child block, taken from the Key of each entry in
        /// ChildrenRegionBlockPostProBound, is visited before the block's own group bounds, so
        /// children's points come earlier in the list. points is shared across all recursive calls.
        /// </summary>
        public void GetPoints(SprayRegionBlock sprayRegionBlock, ref List<XYZ> points)
        {
            // A block without a child collection goes straight to its own group bounds.
            if (sprayRegionBlock.ChildrenRegionBlockPostProBound!=null)
            {
                foreach (var sprayRegionBlockChild in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                {
                    GetPoints(sprayRegionBlockChild.Key,ref points);
                }
            }

            foreach (var groupBound in sprayRegionBlock.GroupBounds)
            {
                // Group bounds without point data add nothing.
                if (groupBound.PointDatas!=null)
                {
                    foreach (var pointData in groupBound.PointDatas)
                    {
                        foreach (var point in pointData.Points)
                        {
                            if (point!=null)
                            {
                                // Null points are skipped. A point is added only when
                                // JtXYZ.IsContains does not find it already in points, so a point
                                // seen in an earlier block is not added again.
                                if (!JtXYZ.IsContains(points, point)) points.Add(point);
                            }
                        }
                    }
                }
              
            }
        }
    }
}
