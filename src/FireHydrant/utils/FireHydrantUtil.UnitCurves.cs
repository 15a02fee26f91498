/*
 * Finds usable points around a start point and builds per-unit boundary loops for a floor.
 * GetusablePoints keeps the start point when SafePath returns point groups for it. Otherwise it
 * casts rays toward the room boundary and keeps each boundary hit whose segment crosses no pipe or
 * wall line, using GetPoint and GetInsters. GetUnitCurves groups the rooms that carry a unit-type
 * value and takes each unit's outer loop. It then moves loop edges lying on a wall shared with
 * another unit inward by half that wall's width and rebuilds their neighbouring edges.
 * GetUnitExpandCurves turns such loops into one outline per unit, built from a reference edge
 * shared with or facing another unit, or from an offset bounding box when there is a single unit.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils
{
    public static partial class FireHydrantUtil
    {
        ///比较身处外界可取用的那个点
        public static List<XYZ> GetusablePoints(this MapDataInfo pointGroups, XYZ startPoint, int minClearWidth, List<Curve> newRoomCurves, List<Curve> pipeAndWallLines)
        {
            List<XYZ> startUsablePoint = new List<XYZ>();
            // 1.42 is passed here and is also used below as a factor on minClearWidth for the
            // corner offset; if any point groups come back, the start point is kept as is.
            List<PointGroup> InNeeds = SafePath.GetNeedPointGroup(startPoint, pointGroups.PointGroups, minClearWidth, 1.42);
            if (InNeeds.Count == 0)
            {
                // Fallback when no point group applies: four rays start at startPoint and run
                // along +X, -X, +Y and -Y, each 1000 units long as given to GetExtendPoint.
                XYZ newXyz1 = XYZ.BasisX;
                XYZ newXyz2 = XYZ.BasisX.Negate();
                XYZ newXyz3 = XYZ.BasisY;
                XYZ newXyz4 = XYZ.BasisY.Negate();
                Line Line1 = Line.CreateBound(startPoint, JtXYZ.GetExtendPoint(startPoint, newXyz1, 1000));
                Line Line2 = Line.CreateBound(startPoint, JtXYZ.GetExtendPoint(startPoint, newXyz2, 1000));
                Line Line3 = Line.CreateBound(startPoint, JtXYZ.GetExtendPoint(startPoint, newXyz3, 1000));
                Line Line4 = Line.CreateBound(startPoint, JtXYZ.GetExtendPoint(startPoint, newXyz4, 1000));
                // Each call appends at most one point, so this pass yields zero to four points.
                GetPoint(newRoomCurves, Line1, startPoint, pipeAndWallLines, ref startUsablePoint);
                GetPoint(newRoomCurves, Line2, startPoint, pipeAndWallLines, ref startUsablePoint);
                GetPoint(newRoomCurves, Line3, startPoint, pipeAndWallLines, ref startUsablePoint);
                GetPoint(newRoomCurves, Line4, startPoint, pipeAndWallLines, ref startUsablePoint);
                // Only when every axis ray misses the boundary or is blocked does the search move
                // to four corner points around the start.
                if (startUsablePoint.Count == 0)
                {
                    // Each corner direction comes from one pair of adjacent axis vectors, in the
                    // order +X/+Y, +Y/-X, -X/-Y, -Y/+X.
                    XYZ newXyz5 = JtXYZ.GetEvaluateVector(newXyz1, newXyz3);
                    XYZ newXyz6 = JtXYZ.GetEvaluateVector(newXyz3, newXyz2);
                    XYZ newXyz7 = JtXYZ.GetEvaluateVector(newXyz2, newXyz4);
                    XYZ newXyz8 = JtXYZ.GetEvaluateVector(newXyz4, newXyz1);
                    // The corner distance is minClearWidth scaled by 1.42 and converted from
                    // millimetres to feet; for example, 600 gives 852 mm, about 2.795 ft.
                    double cIr = JtUnitConversion.MmToFoot(minClearWidth * 1.42);


                    XYZ newPoint1 = JtXYZ.GetExtendPoint(startPoint, newXyz5, cIr);
                    XYZ newPoint2 = JtXYZ.GetExtendPoint(startPoint, newXyz6, cIr);
                    XYZ newPoint3 = JtXYZ.GetExtendPoint(startPoint, newXyz7, cIr);
                    XYZ newPoint4 = JtXYZ.GetExtendPoint(startPoint, newXyz8, cIr);

                    // Each corner sends two rays, one toward each axis that formed it. The far end
                    // is measured from startPoint, not from the corner, so each ray runs from the
                    // corner to a point 1000 units out from startPoint along that axis.
                    Line Line5 = Line.CreateBound(newPoint1, JtXYZ.GetExtendPoint(startPoint, newXyz1, 1000));
                    Line Line6 = Line.CreateBound(newPoint1, JtXYZ.GetExtendPoint(startPoint, newXyz3,1000));
                    Line Line7 = Line.CreateBound(newPoint2, JtXYZ.GetExtendPoint(startPoint, newXyz3, 1000));
                    Line Line8 = Line.CreateBound(newPoint2, JtXYZ.GetExtendPoint(startPoint, newXyz2, 1000));
                    Line Line9 = Line.CreateBound(newPoint3, JtXYZ.GetExtendPoint(startPoint, newXyz2, 1000));
                    Line Line10 = Line.CreateBound(newPoint3, JtXYZ.GetExtendPoint(startPoint, newXyz4, 1000));
                    Line Line11 = Line.CreateBound(newPoint4, JtXYZ.GetExtendPoint(startPoint, newXyz4, 1000));
                    Line Line12 = Line.CreateBound(newPoint4, JtXYZ.GetExtendPoint(startPoint, newXyz1, 1000));
                    // Each ray measures its segment from its own corner, so the obstacle check
                    // covers the segment from that corner to the boundary hit.
                    GetPoint(newRoomCurves, Line5, newPoint1, pipeAndWallLines, ref startUsablePoint);
                    GetPoint(newRoomCurves, Line6, newPoint1, pipeAndWallLines, ref startUsablePoint);
                    GetPoint(newRoomCurves, Line7, newPoint2, pipeAndWallLines, ref startUsablePoint);
                    GetPoint(newRoomCurves, Line8, newPoint2, pipeAndWallLines, ref startUsablePoint);
                    GetPoint(newRoomCurves, Line9, newPoint3, pipeAndWallLines, ref startUsablePoint);
                    GetPoint(newRoomCurves, Line10, newPoint3, pipeAndWallLines, ref startUsablePoint);
                    GetPoint(newRoomCurves, Line11, newPoint4, pipeAndWallLines, ref startUsablePoint);
                    GetPoint(newRoomCurves, Line12, newPoint4, pipeAndWallLines, ref startUsablePoint);
                }
            }
            else
            {
                // When point groups exist, the start point is returned alone and no rays are cast.
                startUsablePoint.Add(startPoint);
            }
            return startUsablePoint;
        }

        /// <summary>
        /// Appends the first boundary hit of line1 only when the segment from startPoint to that
        /// hit crosses none of pipeAndWallLines; the list is changed in place, and nothing is added
        /// when the ray misses the boundary.
        /// </summary>
        public static void GetPoint(List<Curve> newRoomCurves,Line line1, XYZ startPoint, List<Curve> pipeAndWallLines, ref List<XYZ> startUsablePoint)
        {
            // line runs from startPoint to the nearest hit on the room curves, so its end point 1
            // is the hit itself.
            Line line = GetInsters(newRoomCurves, line1, startPoint);
            if (line!=null)
            {
                // A non-null result means some pipe or wall line crosses the way from the start to
                // the hit, and the hit is dropped.
                Line line4 = GetInsters(pipeAndWallLines, line, startPoint);
                if (line4 == null)
                    startUsablePoint.Add(line.GetEndPoint(1));
            }
        }


        /// <summary>
        /// Returns the shortest line from point to any intersection of line with the given curves,
        /// or null when none intersect. Each curve adds at most the one point that IntersectCurve
        /// reports. Revit's Line.CreateBound rejects lines shorter than its short-curve tolerance,
        /// so a hit lying on point itself raises an exception here.
        /// </summary>
        public static Line GetInsters(List<Curve> newRoomCurves, Line line, XYZ point)
        {
            Line line2 = null;
            List<Line> lines = new List<Line>();
            XYZ xyz = null;
            foreach (Curve Item1 in newRoomCurves)
            {
                bool isIntersect = CurveRelationUtil.IntersectCurve(line, Item1, out xyz);
                if (isIntersect)
                {
                    if (xyz != null)
                        lines.Add(Line.CreateBound(point, xyz));
                }
            }
            // Sorting by length picks the hit nearest to point; with hits 3 and 7 away from point,
            // the line of length 3 is returned.
            lines = lines.OrderBy(x => x.Length).ToList();
            if (lines.Count > 0)
                line2 = lines.First();
            return line2;
        }









        /// <summary>
        /// 获取楼层单体单元多段线（获得的多段线需要偏移墙体中心线的1/2墙厚，用于生成管线和设备。
        /// 因此gettopology出来的点不可用）
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="commandData"></param>
        /// <param name="level"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static Dictionary<string, List<Curve>> GetUnitCurves(Document Doc, ExternalCommandData commandData, Level level, double z)
        {
            //获取建模平面
            ViewPlan viewPlan = level.GetViewPlan(Doc, null, "给排水建模平面");
            //获取当前平面视图下的房间
            List<Room> rooms = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms, viewPlan.Id).Cast<Room>().ToList();
            //筛选“户型”房间
            List<Room> unitRoom = new List<Room>();
            foreach (var room1 in rooms)
            {
                // Rooms where this parameter is empty or null are left out. LookupParameter
                // returns null when the parameter does not exist, and such rooms are left out too.
                string type = room1.LookupParameter("户型信息")?.AsString();
                if (type != "" && type != null)
                {
                    unitRoom.Add(room1);
                }
            }
            //按照户型进行分类
            Dictionary<string, List<Room>> unitRooms = GetUnitRooms(unitRoom);

            //每个户型对应的最外层多段线（偏移后）
            Dictionary<string, List<Curve>> unitEdgeCurves = new Dictionary<string, List<Curve>>();
            // One outer loop per unit: GetMaxBounds joins the unit's rooms, Merge combines curves
            // at 0.001 tolerance, and every curve is set to height z.
            foreach (var item in unitRooms)
            {
                List<Curve> loop = JtRoom.GetMaxBounds(item.Value, Doc, viewPlan);
                JtCurve.Merge(ref loop, 0.001);
                WaterLine.SetCurvesZ(loop, z);
                unitEdgeCurves.Add(item.Key, loop);
            }

            //每个户型对应的墙中心线
            Dictionary<string, List<ElementId>> unitWallIds = new Dictionary<string, List<ElementId>>();
            // Collects the wall ids bounding any room of the unit; the IsContains check keeps each
            // id once, even when two rooms share a wall.
            foreach (var item in unitRooms)
            {
                List<ElementId> wallIds = new List<ElementId>();
                foreach (var room1 in item.Value)
                {
                    foreach (var wall1 in JtRoom.GetBoundsIsWall(room1, Doc).MergeCollection())
                    {
                        if (!wallIds.IsContains(wall1.Id))
                        {
                            wallIds.Add(wall1.Id);
                        }
                    }
                }
                unitWallIds.Add(item.Key, wallIds);
            }

            //获取每两个户型交汇处的墙中心线，并按每个墙中心线的long分类
            Dictionary<ElementId, List<Line>> wallLines = new Dictionary<ElementId, List<Line>>();
            // Every ordered pair of different units is compared, so each shared wall is met twice;
            // ContainsKey ensures its bounding-box lines are built only the first time.
            foreach (var item1 in unitWallIds)
            {
                foreach (var item2 in unitWallIds)
                {
                    if (item2.Key.Equals(item1.Key))
                    {
                        continue;
                    }
                    // Ids present in both units' lists are the walls between those two units.
                    var comWalldis = item1.Value.GetIntersectionIds(item2.Value);
                    if (comWalldis.Count==0)
                    {
                        continue;
                    }
                    foreach (var item3 in comWalldis)
                    {
                        if (!wallLines.ContainsKey(item3))
                        {

                            // The wall's bounding-box lines are set to height z so that they can
                            // be compared with the unit loop edges, which sit at the same height.
                            List<Line> lines = (Doc.GetElement(item3) as Wall).GetBoundingBoxLines(commandData, Doc);
                            WaterLine.SetCurvesZ(lines, z);
                            wallLines.Add(item3, lines);
                        }
                    }
                }
            }
            //找到需要偏移的线段（线段长度应大于每个线段最小长度的公差）
            Dictionary<string, List<Curve>> allLines = new Dictionary<string, List<Curve>>();
            foreach (var item1 in unitEdgeCurves)
            {
                // Works on a copy so that the merged loop in unitEdgeCurves is left as it was.
                var newCurves = item1.Value.CopyCurves();

                //获取需要偏移的线段
                Dictionary<Curve, double> ChangeCurves = new Dictionary<Curve, double>();
                // Pairs each loop edge with the width of a shared wall that has a collinear
                // bounding-box line; an edge lying on no shared wall stays where it is.
                foreach (var item2 in newCurves)
                {
                    foreach (var iem3 in wallLines)
                    {
                        foreach (var item4 in iem3.Value)
                        {

                            //存储线段对应的墙厚
                            if (JtLine.IsCollinear(item2.GetLine(), item4, 0.0022965879265091863))
                                {
                                    // An edge can be collinear with several wall lines. This check
                                    // stops it from being recorded twice, which would also make
                                    // Dictionary.Add throw for the same key. The first matching
                                    // wall's width wins.
                                    bool isNear = false;
                                    foreach (var change in ChangeCurves)
                                    {
                                        if (change.Key.IsEqual(item2, 0.01))
                                        {
                                            isNear = true;
                                            break;
                                        }
                                    }
                                    if (!isNear)
                                        ChangeCurves.Add(item2, (Doc.GetElement(iem3.Key) as Wall).Width);
                             
                            }
                          
                            }
                    }
                }


          
                //修改线段
                newCurves.LineGroupSorting(null, 0.001);
                // Offsets each recorded edge in turn, so later edges see the loop as already
                // changed by earlier ones.
                foreach (var change in ChangeCurves)
                {
                    Curve curve1 = change.Key;
                    //偏移值为半个墙厚
                    var offsetValue = change.Value / 2;

                    // Keys were taken before LineGroupSorting, and edges get rebuilt as neighbours
                    // of earlier changes, so GetCurveIndex can miss; the loop below then searches
                    // by overlap instead.
                    var curve1Index = WaterLine.GetCurveIndex(curve1, newCurves);
                    if (curve1Index == -1)
                    {
                    for (int i = 0; i < newCurves.Count; i++)
                    {
                        XYZ o1 = newCurves[i].GetEndPoint(0);
                        // Both the candidate edge and the recorded edge have every coordinate
                        // passed through JtMath.SubDouble with 4 before GetOverlappingCurve
                        // compares them.
                        o1 = new XYZ(JtMath.SubDouble(o1.X, 4), JtMath.SubDouble(o1.Y, 4), JtMath.SubDouble(o1.Z, 4));
                        XYZ o2 = newCurves[i].GetEndPoint(1);
                        o2 = new XYZ(JtMath.SubDouble(o2.X, 4), JtMath.SubDouble(o2.Y, 4), JtMath.SubDouble(o2.Z, 4));

                        XYZ ch1 = curve1.GetEndPoint(0);
                        ch1 = new XYZ(JtMath.SubDouble(ch1.X, 4), JtMath.SubDouble(ch1.Y, 4), JtMath.SubDouble(ch1.Z, 4));
                        XYZ ch2 = curve1.GetEndPoint(1);
                        ch2 = new XYZ(JtMath.SubDouble(ch2.X, 4), JtMath.SubDouble(ch2.Y, 4), JtMath.SubDouble(ch2.Z, 4));
                        Curve curve2 = JtCurve.GetOverlappingCurve(Line.CreateBound(o1, o2), Line.CreateBound(ch1, ch2));
                        // Only an overlap longer than 250 mm (about 0.82 ft) counts, and the first
                        // such edge takes the place of the recorded one.
                        if (curve2 != null
                            && curve2.Length > JtUnitConversion.MmToFoot(250))
                        {
                            curve1Index = i;
                            curve1 = newCurves[i];
                            break;
                        }
                    }
                    }
                    // An edge with no match keeps its position, and its neighbours are not
                    // touched.
                    if (curve1Index == -1)
                    {
                    continue;
                    }
                    curve1 = newCurves[curve1Index];
                    // Of the perpendiculars from GetVertical, the one whose point 1 unit away from
                    // the edge's evaluated point falls inside the loop is taken as the inward
                    // direction.
                    var vtList = curve1.GetLine().Direction.GetVertical();
                    XYZ orientation = null;
                    foreach (var item2 in vtList)
                    {
                        //判断法向量的方向
                        XYZ evaluate = curve1.GetEvaluate().GetExtendPoint(item2, 1);
                        bool isInPolygon = evaluate.IsInPolygon(newCurves, false);
                        if (isInPolygon)
                        {
                            orientation = item2;
                            break;
                        }
                    }
                    // The edge moves inward by half the wall width; a wall with Width 0.656 ft
                    // moves it 0.328 ft.
                    Curve newCurve = curve1.MoveCurve(orientation, offsetValue);
                    Curve offsetCurve = null;

                    //修改上一条曲线
                    int index;
                    // The loop is treated as closed: the edge before index 0 is the last one, and
                    // the edge after the last is index 0.
                    if (curve1Index == 0)
                    {
                        index = newCurves.Count - 1;
                        offsetCurve = newCurves[index];
                    }
                    else
                    {
                        index = curve1Index - 1;
                        offsetCurve = newCurves[index];
                    }
                    // The previous edge keeps its start and is redrawn to end at the moved edge's
                    // start, so the loop stays joined; it is left as is when those points already
                    // coincide.
                    XYZ o3 = offsetCurve.GetEndPoint(0);
                    if (!o3.IsEqual(newCurve.GetEndPoint(0)))
                    {
                        offsetCurve = Line.CreateBound(o3, newCurve.GetEndPoint(0));
                    }
                    //修改下一条曲线
                    Curve nextCurve = null;
                    int nextindex;
                    if (curve1Index == newCurves.Count - 1)
                    {
                        nextindex = 0;
                        nextCurve = newCurves[0];
                    }
                    else
                    {
                        nextindex = curve1Index + 1;
                        nextCurve = newCurves[nextindex];
                    }
                    // The next edge keeps its end and is always redrawn to begin at the moved
                    // edge's end.
                    XYZ o6 = nextCurve.GetEndPoint(1);
                    nextCurve = Line.CreateBound(newCurve.GetEndPoint(1), o6);
                    // The writes go moved edge, then previous, then next; with only two edges,
                    // previous and next share a slot and the rebuilt next edge is what remains.
                    newCurves[curve1Index] = newCurve;
                    newCurves[index] = offsetCurve;
                    newCurves[nextindex] = nextCurve;
                }
                // Every unit gets an entry, holding its copied and sorted loop even when no edge
                // was moved.
                allLines.Add(item1.Key, newCurves);
            }
            return allLines;
        }


        /// <summary>
        /// 扩展边界线
        /// </summary>
        /// <param name="unitCurves"></param>
        /// <returns></returns>
        public static Dictionary<string, List<Curve>> GetUnitExpandCurves(Dictionary<string, List<Curve>> unitCurves)
        {
            var out_Dic = new Dictionary<string, List<Curve>>();
            // With one unit there is no other loop to measure against, so its bounding box, at the
            // height of the first curve's evaluated point, is offset by 50 through
            // CreateViaOffset.
            if (unitCurves.Count == 1)
            {
                foreach (var item in unitCurves)
                {
                    var box = item.Value.GetBoundingBoxCorner();
                    var lines = box.Min.GetBoxBounds(box.Max, item.Value.First().GetEvaluate().Z);
                    var ls_offset = new List<Curve>();
                    var boxCurves = lines.GetCurvesByLines();
                    boxCurves.CreateViaOffset(50, true, ref ls_offset);
                    out_Dic.Add(item.Key, ls_offset);
                }
                return out_Dic;
            }
            // The first pass picks one reference edge per unit, checked in this order: an edge
            // already chosen for an earlier unit that this unit also contains, then the first own
            // edge also found in another unit's loop, then the own edge closest to a parallel,
            // overlapping edge of another unit.
            Dictionary<string, Curve> dic_ol = new Dictionary<string, Curve>();
            foreach (var kv in unitCurves)
            {
                bool flag = false;
                foreach (var kv2 in dic_ol)
                {
                    // Reusing an earlier unit's reference lets two units that share an edge build
                    // from the same line.
                    if (kv.Value.IsContains(kv2.Value))
                    {
                        dic_ol.Add(kv.Key, kv2.Value);
                        flag = true;
                        break;
                    }
                }
                if (flag) continue;

                bool flag2 = false;
                foreach (var curve in kv.Value)
                {
                    bool flag3 = false;
                    foreach (var kv2 in unitCurves)
                    {
                        if (kv.Key.Equals(kv2.Key)) continue;
                        // flag3 and flag2 both mark this match: flag3 ends the edge loop, and
                        // flag2 skips the distance search below.
                        if (kv2.Value.IsContains(curve))
                        {
                            flag3 = true;
                            dic_ol.Add(kv.Key, curve);
                            flag2 = true;
                            break;
                        }
                    }
                    if (flag3) break;
                }
                if (flag2) continue;

                double dbl_min = double.MaxValue;
                Curve ol_curve = null;
                foreach (var curve in kv.Value)
                {
                    foreach (var kv2 in unitCurves)
                    {
                        if (kv.Key.Equals(kv2.Key)) continue;
                        foreach (var curve2 in kv2.Value)
                        {
                            // For example, own edges that are parallel to and overlap other units'
                            // edges at distances 0.5 and 0.3 give the 0.3 one as the reference.
                            if (curve.IsParallel_kz(curve2, true) && curve.GetLine().GetOverlappingLine2(curve2.GetLine()) != null)
                            {
                                var dis = curve.GetLine().GetDistance(curve2.GetLine());
                                if (dis < dbl_min)
                                {
                                    dbl_min = dis;
                                    ol_curve = curve;
                                }
                            }
                        }
                    }
                }
                // If nothing qualifies, the unit has no entry, and the second pass then
                // skips it.
                if (ol_curve != null) dic_ol.Add(kv.Key, ol_curve);
            }

            // The second pass turns each reference edge into a four-line rectangle spanning the
            // unit.
            foreach (var kv in unitCurves)
            {
                Line fx_line = null;
                foreach (var kv2 in dic_ol)
                {
                    if (kv.Key.Equals(kv2.Key))
                    {
                        fx_line = kv2.Value.GetLine();
                        break;
                    }
                }
                if (fx_line == null) continue;
                Line yj_line = null;
                // Among the unit's edges parallel to the reference, the farthest one fixes how
                // deep the rectangle is and which side it lies on.
                double dbl_max = double.MinValue;
                foreach (var curve in kv.Value)
                {
                    var line = curve.GetLine();
                    if (!fx_line.IsParallel(line)) continue;
                    var dis = fx_line.GetDistance(line);
                    if (dis > dbl_max)
                    {
                        dbl_max = dis;
                        yj_line = line;
                    }
                }
                var xyz_st1 = fx_line.Direction.GetNormal();
                // GetNormal gives the unit direction: the reference line's ends are each moved 90
                // along the line toward the other, so line4 stays on the line of fx_line.
                var xyz_ed1 = fx_line.GetEndPoint(0).GetExtendPoint(xyz_st1, 90);
                var xyz_ed2 = fx_line.GetEndPoint(1).GetExtendPoint(xyz_st1.Negate(), 90);

                Line line4 = Line.CreateBound(xyz_ed1, xyz_ed2);
                // line5 is line4 shifted toward yj_line by that greatest distance; for a reference
                // of length 3000 and a far edge 2000 away, line4 is 2820 long and line5 lies 2000
                // from it.
                Line line5 = line4.Copy().Move(fx_line.ToLineVector(yj_line), dbl_max);
                // line6 and line7 join the matching ends of line4 and line5 to close the
                // rectangle.
                Line line6 = Line.CreateBound(line4.GetEndPoint(0), line5.GetEndPoint(0));
                Line line7 = Line.CreateBound(line4.GetEndPoint(1), line5.GetEndPoint(1));

                // Units without a reference edge get no entry, so out_Dic can hold fewer keys than
                // unitCurves.
                out_Dic.Add(kv.Key, new List<Curve>() { line4, line5, line6, line7 });
            }
            return out_Dic;
        }




    }
}
