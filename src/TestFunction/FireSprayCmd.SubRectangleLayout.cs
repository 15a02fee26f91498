/*
 * Lays out placement points in a rectangle made of sub-rectangles, then puts one family instance
 * at each point in the Revit model. PlacePoint matches each sub-rectangle's walls to the outer
 * rectangle's walls to collect existing points. It finds the parallel opposite wall and, based on
 * each point's distance to that wall, moves the point, adds a point or rebuilds the layout.
 * Results are written back into the PointEntities of both the outer rectangle and the
 * sub-rectangles, then gathered and placed in one transaction. StraightLineLayout spaces points
 * along one wall, retrying with smaller offsets and spacings, and SprayUpHeight reports the clear
 * height under the floor of the level above.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd: YjBaseCommand
    {
        /// <summary>
        /// Distances are converted from Revit's internal feet to millimetres before they are
        /// compared with the thresholds, and changes are written straight into the rectangle's
        /// entity lists.
        /// </summary>
        public void PlacePoint(RectangleEntity rectangle)
        {
            
               // wallLine, spacing and placePoints are reset for each sub-rectangle, so nothing
               // carries over between sub-rectangles.
               for (int i = 0; i < rectangle.RectangleEntities.Count; i++)
               {
                   Curve wallLine = null;
                   double spacing =0;
                   List<XYZ> placePoints = new List<XYZ>();
                   // Each sub-rectangle wall that overlaps an outer wall adds that wall's points.
                   // If several walls match, placePoints gathers all their points, but wallLine
                   // and spacing come from the last match. First() needs the matched outer wall to
                   // have at least one PointEntity.
                   foreach (var item in rectangle.RectangleEntities[i].CurveEntities) //查找精确测量的墙
                   {
                   
                       foreach (var curveEntity in rectangle.CurveEntities)
                       {
                           if (JtLine.GetOverlappingLine(JtCurve.GetLine(item.Curve),JtCurve.GetLine(curveEntity.Curve))!=null)
                           {
                             
                               wallLine = item.Curve;
                               spacing = curveEntity.PointEntities.First().Spacing;
                               foreach (var pointEntity in curveEntity.PointEntities)
                               {
                                   placePoints.Add(pointEntity.Point);
                                 
                               }
                               // Stops at the first overlapping outer wall, so each sub-rectangle
                               // wall takes points from one outer wall only.
                               break;
                           }
                       }
                   }
                   // Swaps wallLine for a sub-rectangle wall with an equal direction that does not
                   // overlap it, giving the parallel opposite side that the points are measured
                   // against.
                   foreach (var item in rectangle.RectangleEntities[i].CurveEntities)//查找平移的墙
                   {

                       // wallLine is set only where points were collected, so if it is still null,
                       // placePoints is empty and the layout below is skipped.
                       if (wallLine != null)
                        {
                            if (JtXYZ.IsVectorsEqual(JtCurve.GetLine(item.Curve).Direction,JtCurve.GetLine(wallLine).Direction)&& JtLine.GetOverlappingLine(JtCurve.GetLine(item.Curve), JtCurve.GetLine(wallLine))==null)
                            {
                                wallLine = JtCurve.GetLine(item.Curve);
                              break;
                            }
                        }
                   }
                   
                   if (placePoints.Count!=0)
                   {
                       for (int j = 0; j < placePoints.Count; j++)
                       {
                           // Each point is projected onto the opposite wall's unbounded line; only
                           // projections that fall within the bounded wall are processed, and
                           // other points stay as they are.
                           XYZ project = JtXYZ.GetProject(placePoints[j], JtCurve.GetLine(wallLine));
                           if (JtXYZ.IsInLine(project,wallLine))
                           {
                               // The segment runs from the point to its projection, flattened to
                               // the point's Z, so its length is the horizontal distance to the
                               // opposite wall.
                               Line line = Line.CreateBound(placePoints[j], JtXYZ.UniteZ(project, placePoints[j].Z));
                               // A point within 1800 mm of the opposite wall is kept unchanged.
                               if (JtUnitConversion.FootToMm(line.Length) <= 1800)
                               {
                                   continue;
                               }
                               else if (JtUnitConversion.FootToMm(line.Length) < 2400  && JtUnitConversion.FootToMm(line.Length) >1800)
                               {
                                   // Moves the point toward the opposite wall by the excess over
                                   // 1800 mm, rounded up to a multiple of 50; at 2030 mm the
                                   // excess of 230 becomes 250, leaving the point 1780 mm from the
                                   // wall.
                                   double length = Math.Round(JtUnitConversion.FootToMm(line.Length)) - 1800;
                                   if (length % 50 != 0)
                                   {
                                       length = length + (50- length % 50 );
                                   }
                                   // The shift is applied only if the shift plus the wall's point
                                   // spacing stays within 3600 mm; with a spacing of 3400 mm, a
                                   // 250 mm shift is rejected.
                                   if (length + JtUnitConversion.FootToMm(spacing) <= 3600)
                                   {
                                       XYZ extendPoint = JtXYZ.GetExtendPoint(placePoints[j], line.Direction, JtUnitConversion.MmToFoot(length));

                                       // Every outer PointEntity whose Point, or any Points entry,
                                       // equals the old point is rewritten, so the moved position
                                       // is the one placed later.
                                       for (int k = 0; k < rectangle.CurveEntities.Count; k++)
                                       {
                                           for (int l = 0; l < rectangle.CurveEntities[k].PointEntities.Count; l++)
                                           {
                                               if (rectangle.CurveEntities[k].PointEntities[l].Point.Equals(placePoints[j]))
                                               {
                                                   rectangle.CurveEntities[k].PointEntities[l].Point =extendPoint;
                                               }
                                               for (int m = 0; m < rectangle.CurveEntities[k].PointEntities[l].Points.Count; m++)
                                               {
                                                   if (rectangle.CurveEntities[k].PointEntities[l].Points[m].Equals(placePoints[j]))
                                                   {
                                                       rectangle.CurveEntities[k].PointEntities[l].Points[m] = extendPoint;
                                                   }
                                               }
                                           }
                                       }
                                       // Keeps the local list in step with the rewritten entities.
                                       placePoints[j] =extendPoint;
                                   }
                                   else
                                   {
                                       double extendMm = 0;
                                       // When a shift is not allowed, a point is added instead.
                                       double dis = Math.Round(JtUnitConversion.FootToMm(line.Length));
                                       if (dis >= 2100)
                                       {
                                           // From 2100 mm up, the original point stays and a
                                           // second point, 1800 mm toward the opposite wall, is
                                           // appended to each Points list that holds it; at 2200
                                           // mm the new point lands 400 mm from the wall.
                                           XYZ pt1 = JtXYZ.GetExtendPoint(placePoints[j], line.Direction, JtUnitConversion.MmToFoot(1800));
                                           for (int k = 0; k < rectangle.CurveEntities.Count; k++)
                                           {
                                               for (int l = 0; l < rectangle.CurveEntities[k].PointEntities.Count; l++)
                                               {
                                                   for (int m = 0; m < rectangle.CurveEntities[k].PointEntities[l].Points.Count; m++)
                                                   {
                                                       if (rectangle.CurveEntities[k].PointEntities[l].Points[m].Equals(placePoints[j]))
                                                       {
                                                           // Points.Count is re-read on every pass, but the
                                                           // appended point lies 1800 mm from placePoints[j],
                                                           // so it is never matched again.
                                                           rectangle.CurveEntities[k].PointEntities[l].Points.Add(pt1);
                                                       }
                                                   }
                                               }
                                           }
                                       }
                                       else
                                       {
                                           // Below 2100 mm, extendMm comes out negative, so the
                                           // point moves away from the opposite wall by the
                                           // shortfall from 2100 plus the remainder to 50; at 2030
                                           // mm the remainder is 30 and extendMm = 2030 - 2100 -
                                           // 30 = -100.
                                           if (Math.Round(JtUnitConversion.FootToMm(line.Length)) % 50 != 0)
                                           {
                                               double ytell = Math.Round(JtUnitConversion.FootToMm(line.Length)) % 50;
                                               extendMm = JtUnitConversion.FootToMm(line.Length) - 2100 -ytell;
                                           }
                                           else
                                           {
                                               extendMm = Math.Round(JtUnitConversion.FootToMm(line.Length)) - 2100;
                                           }
                                           XYZ pt = JtXYZ.GetExtendPoint(placePoints[j], line.Direction, JtUnitConversion.MmToFoot(extendMm));
                                           // The extra point lies 1800 mm past the moved one; in
                                           // the 2030 mm example, it ends 2130 - 1800 = 330 mm
                                           // from the opposite wall.
                                           XYZ pt1 = JtXYZ.GetExtendPoint(pt, line.Direction, JtUnitConversion.MmToFoot(1800));
                                           for (int k = 0; k < rectangle.CurveEntities.Count; k++)
                                           {
                                               for (int l = 0; l < rectangle.CurveEntities[k].PointEntities.Count; l++)
                                               {
                                                   // The single Point is replaced wherever it matches,
                                                   // but the extra point is appended only beside a
                                                   // replaced Points entry.
                                                   if (rectangle.CurveEntities[k].PointEntities[l].Point.Equals(placePoints[j]))
                                                   {
                                                       rectangle.CurveEntities[k].PointEntities[l].Point =pt;
                                                   }
                                                   for (int m = 0; m < rectangle.CurveEntities[k].PointEntities[l].Points.Count; m++)
                                                   {
                                                       if (rectangle.CurveEntities[k].PointEntities[l].Points[m].Equals(placePoints[j]))
                                                       {
                                                           rectangle.CurveEntities[k].PointEntities[l].Points[m] =pt;
                                                           rectangle.CurveEntities[k].PointEntities[l].Points.Add(pt1);
                                                       }
                                                   }
                                               }
                                           }
                                           placePoints[j] = pt;
                                       }
                                      
                                   }
                               }
                               else
                               {
                                   
                                   // From 2400 mm, the whole sub-rectangle is laid out again: its
                                   // walls go to ObtainPlacePoint, which returns the candidate
                                   // points in xyzs, and each wall's PointEntities is rebuilt from
                                   // them. This runs again for every far point j.
                                   List<Curve> linesAll = new List<Curve>();
                                   foreach (var item in rectangle.RectangleEntities[i].CurveEntities)
                                   {
                                       linesAll.Add(item.Curve);
                                   }
                                   List<Curve> linesLast = new List<Curve>();
                                   List<XYZ> xyzs = null;
                                   StringBuilder places;
                                   ObtainPlacePoint(linesAll, out linesLast, out xyzs, out places);//获取查找点集合
                                   for (int k = 0; k < rectangle.RectangleEntities[i].CurveEntities.Count; k++)//循环每面墙
                                   {
                                       // Groups candidate points by their horizontal perpendicular
                                       // distance to wall k, rounded to 5 decimals so that points
                                       // in one row share a key; only the group returned by
                                       // First() is used as the row for this wall.
                                       var dic = new Dictionary<double, List<XYZ>>();
                                       foreach (var pt in xyzs)//循环每面墙上的查找点  (喷头点位只允许上下移动 墙对基线移动)
                                       {
                                           var projects = JtXYZ.GetProject(pt, JtCurve.GetLine(rectangle.RectangleEntities[i].CurveEntities[k].Curve));
                                           var dock = Math.Round(projects.DistanceTo(JtXYZ.UniteZ(pt, projects.Z)),5);
                                           if (dic.ContainsKey(dock))
                                           {
                                               dic[dock].Add(pt);
                                           }
                                           else
                                           {
                                               dic.Add(dock,new List<XYZ>(){pt});
                                           }
                                       }
                                       List<PointEntity> pointEntities = new List<PointEntity>();//定义最终的墙面上的
                                       foreach (var item in dic.Count > 0 ? dic.First().Value : new List<XYZ>())
                                       {
                                           PointEntity pointEntity = new PointEntity();
                                           pointEntity.Point = item;
                                           // A line runs 10 internal units each way from the point
                                           // along the two directions from GetVertical for
                                           // wallLine. It collects every candidate that lies on
                                           // it, tested at the line's evaluated Z.
                                           List<XYZ> xyzs1 =   JtXYZ.GetVertical(JtCurve.GetLine(wallLine).Direction);
                                           var piits = Line.CreateBound( JtXYZ.GetExtendPoint(item, xyzs1[0], 10),JtXYZ.GetExtendPoint(item, xyzs1[1], 10));
                                           List<XYZ> linePoints = new List<XYZ>();
                                           foreach (var xyze in xyzs)
                                           {
                                               if (JtXYZ.IsInLine(JtXYZ.UniteZ(xyze, JtCurve.GetEvaluate(JtCurve.GetLine(piits)).Z), piits,true))
                                               {
                                                   linePoints.Add(xyze);
                                               }
                                           }
                                           pointEntity.Points = linePoints;
                                           // Spacing is the smallest horizontal distance from the
                                           // first collected point to the others; with a single
                                           // point the list is empty and Spacing keeps its
                                           // default.
                                           List<double> doubles = new List<double>();
                                           for (int l = 1; l < linePoints.Count; l++)
                                           {
                                               var site = linePoints[l];
                                               doubles.Add(JtXYZ.UniteZ(linePoints[0], site.Z).DistanceTo(site));
                                           }
                                           doubles = doubles.OrderBy(x => x).ToList();
                                           if (doubles.Count != 0)
                                           {
                                               pointEntity.Spacing = doubles[0];
                                           }
                                           pointEntities.Add(pointEntity);
                                       }
                                       // Replaces wall k's entities, so any points this
                                       // sub-rectangle wall held before are dropped.
                                       rectangle.RectangleEntities[i].CurveEntities[k].PointEntities = pointEntities;
                                   }
                               }
                           }
                       }
                      
                   }
               }
               // Collects points from the outer walls first, then from the sub-rectangle walls,
               // skipping any point that Equals matches with one already added.
               List<XYZ> placePointAll = new List<XYZ>();
               foreach (var item in rectangle.CurveEntities)
               {
                   foreach (var pointEntity in item.PointEntities)
                   {
                       foreach (var point in pointEntity.Points)
                       {
                           if (placePointAll.Contains(point)) continue;
                           placePointAll.Add(point);
                       }
                   }
               }

               foreach (var item in rectangle.RectangleEntities)
               {
                   foreach (var curveEntity in item.CurveEntities)
                   {
                       // Sub-rectangle walls with null PointEntities are skipped here; outer walls
                       // are read without this check.
                       if (curveEntity.PointEntities!=null)
                       {
                           foreach (var pointEntity in curveEntity.PointEntities)
                           {
                               foreach (var point in pointEntity.Points)
                               {
                                    if (placePointAll.Contains(point))continue;
                                    placePointAll.Add(point);
                               }
                           }
                       }
                     
                   }
               }

               // Every instance is created in this one transaction. The symbol is activated before
               // NewFamilyInstance uses it, and each instance goes on the active view's level.
               using (Transaction transaction=new Transaction(Doc,"放置点"))
               {
                   transaction.Start();
                   if (!symbol.IsActive)
                   {
                       symbol.Activate();

                   }
                   foreach (XYZ t in placePointAll)
                   {
                       Doc.Create.NewFamilyInstance(t, symbol, Doc.ActiveView.GenLevel, StructuralType.NonStructural);
                   }
                   transaction.Commit();
               }
 
            
        }

        /// <summary>
        /// Returns points along curve, measured from its start in its direction. The layout is
        /// retried until every curve in curves contains at least one point. minSpacing and minXwall
        /// start at their maximum fields and shrink by 50 mm per retry; if minXwall drops below
        /// spacingWallmin, the loop ends and returns an empty list.
        /// </summary>
        public List<XYZ> StraightLineLayout(Curve curve,List<Curve> curves)//长度小于8000 先一面2面放置，然后差值放置
        {
            double minSpacing = spacingSprinkmax;
            double minXwall = spacingWallmax;
            double dis = JtUnitConversion.FootToMm(curve.Length);
            List<XYZ> xyzs = new List<XYZ>();
            List<double> lenght=new List<double>();
            // f records that the midpoint attempt for walls up to 3600 mm has been made.
            int f = 0;
            for (int i=0;;i++)
            {
                if (minXwall < spacingWallmin)
                {
                    break;
                }
                // Once spacing falls below its minimum, the wall offset is lowered by 50 and
                // spacing starts again from its maximum.
                if (minSpacing < spacingSprinkmin)
                {
                    minXwall = minXwall - 50;
                    minSpacing = spacingSprinkmax;
                }

                // For walls up to 3600 mm, the first attempt is one point at the midpoint. Later
                // attempts put one point at minXwall and, if more than 1900 mm remains beyond it,
                // a second point 1800 mm further on.
                if (dis <= 3600)
                {
                    if (f == 0)
                    {
                        f = 1;
                        lenght.Add(JtUnitConversion.MmToFoot(dis) / 2);
                    }
                    else
                    {
                        lenght.Add(JtUnitConversion.MmToFoot(minXwall));
                        if (dis - minXwall > 1900)
                        {
                            lenght.Add(JtUnitConversion.MmToFoot(minXwall + 1800));
                        }
                        
                    }
                }
                else if (dis <= 5000)
                {
                    // Between 3600 and 5000 mm, two points are placed, each minXwall from an end,
                    // with the gap floored to a multiple of 50; with minXwall 1000 and a length of
                    // 4530, middle 2530 becomes 2500 and the points sit at 1000 and 3500 mm. A gap
                    // under 1800 lowers minXwall by 50 and retries.
                    double middle = dis - minXwall*2;
                    if (middle<1800)
                    {
                        minXwall = minXwall - 50;
                        continue;
                    }
                    if (middle%50!=0)
                    {
                        middle = middle - (middle % 50);
                    }
                    lenght.Add(JtUnitConversion.MmToFoot(minXwall));
                    lenght.Add(JtUnitConversion.MmToFoot(minXwall + middle));

                }
                else
                {
                    // Above 5000 mm, the span between the two wall offsets is split into the
                    // fewest segments no longer than minSpacing, and num+1 points are placed. For
                    // example, a length of 8000, minXwall 1000 and minSpacing 3600 give disc 6000,
                    // num 2 and segment 3000, so the points sit at 1000, 4000 and 7000 mm.
                    double disc = dis - minXwall * 2;
                    double num =Math.Ceiling(disc / minSpacing);//计算段数
                    double segmentLength = disc / num;
                    // Segments are rounded up to the next multiple of 50 mm, so the last point can
                    // pass the far offset; a remainder that rounds to 0 is left as it is.
                    if (Math.Round(segmentLength%50)!=0)
                    {
                        segmentLength += 50 - (segmentLength % 50);
                    }

                    // A segment under 1800 mm lowers minSpacing and retries; once minSpacing falls
                    // below spacingSprinkmin, the offset is reduced instead.
                    if (segmentLength<1800)
                    {
                        minSpacing = minSpacing - 50;
                        continue;
                    }
                    // An offset below 0.3 mm ends the search with a message, before any point is
                    // added, so the result is empty.
                    if (minXwall < 0.3)
                    {
                        JtTaskDialog.Show(TaskDialog,"长度不允许放置");
                        break;
                    }
                    // A span under 1800 mm shrinks the offset by 0.1 mm on each retry.
                    if (disc<1800)
                    {
                        minXwall = minXwall - 0.1;
                        continue;
                    }
                    if (num==0)
                    {
                        lenght.Add(JtUnitConversion.MmToFoot(minXwall));
                        lenght.Add(JtUnitConversion.MmToFoot(minXwall + disc));
                    }
                    else
                    {
                        for (int j = 0; j <= num; j++)
                        {
                            lenght.Add(JtUnitConversion.MmToFoot(minXwall) + j * JtUnitConversion.MmToFoot(segmentLength));
                        }
                    }
                }
                // The distances are already in feet and are measured from the curve's start along
                // its direction.
                foreach (double varlenght in lenght)
                {
                    var su = JtXYZ.GetExtendPoint(curve.GetEndPoint(0), JtCurve.GetLine(curve).Direction, varlenght);
                    xyzs.Add(su);
                }

                // bol ends true when some curve contains none of the points. That lowers
                // minSpacing, lowers minXwall too for walls up to 3600 mm, and restarts with
                // cleared lists. A null or empty curves accepts the first layout.
                if (curves != null)
                {
                    bool bol = false;
                    foreach (var item in curves)
                    {
                        bol = true;
                        foreach (var xy in xyzs)
                        {
                           if(JtXYZ.IsInLine(xy, JtCurve.GetLine(item)))
                            {
                                bol = false;
                                break;
                            }
                        }
                        if (bol)
                        {
                            minSpacing = minSpacing - 50;
                            break;
                        }
                    }

                    if (bol)
                    {
                        if (f==1)
                        {
                            minXwall = minXwall - 50;
                        }
                        xyzs.Clear();
                        lenght.Clear();
                        continue;
                    }
                }
                // Reached only when the layout passes the check.
                break;
            }
            return xyzs;
        }

        /// <summary>
        /// Shows the distance from level up to the underside of the first floor on the level above,
        /// less 100 mm; levels at 0 and 3000 mm with a 120 mm floor give 2780.
        /// </summary>
        public void SprayUpHeight(Level level)
        {
            Level upLevel = JtLevel.GetTopLevel(level, Doc);
            Floor upFloor =
                JtFilter.GetElementsByClassAndCategory<Floor>(Doc, BuiltInCategory.OST_Floors)
                    .Where(x => x.LevelId.IntegerValue == upLevel.Id.IntegerValue)
                    .FirstOrDefault ();
            // Returns without a message when there is no floor on the upper level, or when the
            // first one found has no 厚度 parameter.
            var thickness = upFloor == null ? null : JtElement.GetParameter(upFloor,"厚度");
            if (thickness == null)
            {
                return;
            }
            double floorThickness = thickness.AsDouble();
            double dis = upLevel.Elevation - floorThickness - JtUnitConversion.MmToFoot(100) - level.Elevation;
            JtTaskDialog.Show(TaskDialog, JtUnitConversion.FootToMm(dis).ToString ());
        }
    }
}
