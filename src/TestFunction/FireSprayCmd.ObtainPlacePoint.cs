/*
 * Works out sprinkler head positions inside rectangular room outlines and places sprinkler family
 * instances at them in the Revit document. ObtainPlacePoint turns one rectangle's edges into
 * layout lines across the room, spaced using the wall and head spacing fields, and returns the
 * points where those lines cross. test runs it on the rectangle filled by
 * SplitRectangle.GetMaxRectangleCurves and splits the crossings into the row nearest each edge
 * plus the interior heads. It then hands them, with the other rectangles, to MatchRectangle.
 * MatchRectangle shifts or adds heads facing a neighbouring rectangle that yields no heads of its
 * own, then places every collected point in one transaction; every ObtainPlacePoint call
 * overwrites the shared spacingSprink field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {

        /// <summary>
        /// 获取在线上放置喷头的点位
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="curves"></param>
        /// <param name="points"></param>
        /// <param name="cath"></param>
        public void ObtainPlacePoint(List<Curve> lines, out List<Curve> curves, out List<XYZ> points, out StringBuilder cath)
        {
            // All three outputs are created before the try block, so callers always get non-null
            // lists. An early return leaves them empty, and curves is filled only at the very end.
            points = new List<XYZ>();
            curves = new List<Curve>();
            cath = new StringBuilder();
            try
            {
                // Despite its name, this collects the layout lines drawn across the rectangle, one
                // per head distance in each of the two directions; their pairwise crossings become
                // the head points.
                var Points = new List<Line>();

                //按照由小到到大进行排序
                lines = lines.OrderBy(x => x.Length).ToList();


                //比较两根线之间的平行线
                var currentline = new List<Line>();
                //添加当前基础线
                currentline.Add(lines[0].GetLine());
                //平行线集合
                List<Line> parallelline = new List<Line>();
                // Splits the edges by the direction of the shortest one. Edges whose normalized
                // direction matches it, including itself at index 0, go to currentline, and all
                // others go to parallelline. Both lists keep the ascending length order, so index
                // 0 is the shortest edge of each direction and index 1 is the next, used below as
                // the opposite side to project onto.
                for (int i = 1; i < lines.Count; i++)
                {
                    if (lines[i].GetLine().Direction.GetNormal().IsVectorsEqual(lines[0].GetLine().Direction.GetNormal()))
                    {
                        currentline.Add(lines[i].GetLine());
                    }
                    else
                    {
                        parallelline.Add(lines[i].GetLine());
                    }
                }
                //取交点
                //当前最小的线
                var minline = currentline[0];
                //存储放置喷头的距离
                var placeSprink = new List<double>();
                //当前最小的线——大于5400毫米的房间
                if (minline.Length.FootToMm() > 5400)
                {
                    //除去墙面的最小距离
                    double remainDistance = (minline.Length.FootToMm()) - spacingWallmax * 2;
                    // Distances are in millimetres from the start of minline. Above 3600 mm of
                    // remaining length the heads are split evenly: for instance a remainder of
                    // 6000 mm with a maximum spacing of 3600 mm gives Math.Ceiling(1.67) = 2 bays
                    // of 3000 mm, and quantitySprink + 1 distances are produced, the first at
                    // spacingWall.
                    if (remainDistance > 3600)
                    {
                        //喷头布置的数量
                        double quantitySprink = Math.Ceiling(remainDistance / spacingSprinkmax);
                        //喷头最终间距
                        spacingSprink = remainDistance / (quantitySprink);
                        //对数据进行四舍五入、去小数点
                        double vSprink = Math.Round(spacingSprink % 50, 5);
                        // Rounds the bay spacing up to the next multiple of 50 mm; for example
                        // 3320 leaves a remainder of 20, so 30 is added to give 3350.
                        if (vSprink != 0)
                        {
                            double v = (50 - vSprink);
                            spacingSprink += v;
                        }
                        placeSprink.Add(spacingWall);
                        for (int i = 1; i < quantitySprink + 1; i++)
                        {
                            placeSprink.Add((spacingWall + spacingSprink * i));
                        }
                    }
                    else
                    {
                        // With 3600 mm or less remaining, two heads are used: one at spacingWall
                        // and one a full remainder further, rounded up to a multiple of 50 mm. The
                        // remainder is rounded to a whole number first, so a remainder of 49.6
                        // counts as 50 and nothing is added.
                        double vSprink = Math.Round(remainDistance % 50);
                        spacingSprink = remainDistance;
                        if (vSprink != 0)
                        {
                            double v = (50 - vSprink);
                            spacingSprink = remainDistance + v;
                        }
                        placeSprink.Add(spacingWall);
                        placeSprink.Add((spacingWall + spacingSprink));
                    }
                }
                else
                    //当前最小的线——小于3600毫米的房间，点位居中布置
                    if (Math.Round(minline.Length.FootToMm()) <= 3600)
                    {
                        // Edges no longer than 3600 mm after rounding get a single head at
                        // mid-length. If that half is under 300 mm the method returns at once with
                        // all outputs empty, so the rectangle gets no heads.
                        if (minline.Length.FootToMm() / 2 < 300)
                        {
                            return;
                        }
                        placeSprink.Add(minline.Length.FootToMm() / 2);
                    }
                    else
                    {
                        //大于 3600毫米的房间，距离墙面的墙边不得大于3600
                        placeSprink.Add((minline.Length.FootToMm() - spacingWall) / 2);
                        // Between 3600 and 5400 mm, two heads are placed spacingWall apart around
                        // the middle, at (length − spacingWall) / 2 and spacingWall further.
                        placeSprink.Add((minline.Length.FootToMm() - spacingWall) / 2 + spacingWall);
                    }
                // Each distance becomes a point reached by moving from minline's start point along
                // its direction. Projecting that point onto currentline[1] gives the matching
                // point on the opposite side, and the line between them crosses the room. With
                // fewer than two edges in this direction, currentline[1] throws and the catch
                // below handles it.
                foreach (var sprinkloca in placeSprink)
                {
                    //获取房间一侧的所有喷头布置点
                    var point = minline.GetEndPoint(0).GetExtendPoint(minline.Direction.GetNormal(), sprinkloca.MmToFoot());
                    //获取平行于的交点
                    var point2 = point.GetProject(currentline[1]);
                    var getNewPoint = Line.CreateBound(point, point2);
                    Points.Add(getNewPoint);
                }


                //当前最小的线
                var minline2 = parallelline[0];
                //存储放置喷头的距离
                var placeSprink2 = new List<double>();
                // The second direction repeats the same scheme on the shortest other edge and
                // projects onto parallelline[1]. It differs in three ways: the bay spacing is
                // rounded to a whole number before the 50 mm step, the even-split and single-head
                // tests compare against spacingSprinkmax instead of 3600, and short edges have no
                // 300 mm early return.
                if (minline2.Length.FootToMm() > 5400)
                {
                    //除去墙面的最小距离
                    double remainDistance = (minline2.Length.FootToMm()) - spacingWallmax * 2;
                    if (remainDistance > spacingSprinkmax)
                    {
                        //喷头布置的数量
                        double quantitySprink = Math.Ceiling(remainDistance / spacingSprinkmax);
                        //喷头最终间距
                        spacingSprink = Math.Round(remainDistance / (quantitySprink));
                        //对数据进行四舍五入、去小数点
                        double vSprink = Math.Round(spacingSprink % 50);
                        if (vSprink != 0)
                        {
                            double v = (50 - vSprink);
                            spacingSprink += v;
                        }
                        placeSprink2.Add(spacingWall);
                        for (int j = 1; j < quantitySprink + 1; j++)
                        {
                            placeSprink2.Add((spacingWall + spacingSprink * j));
                        }
                    }
                    else
                    {
                        double vSprink = Math.Round(remainDistance % 50);
                        spacingSprink = remainDistance;
                        if (vSprink != 0)
                        {
                            double v = (50 - vSprink);
                            spacingSprink = remainDistance + v;
                        }
                        placeSprink2.Add(spacingWall);
                        placeSprink2.Add((spacingWall + spacingSprink));
                    }
                }
                else
                    //当前最小的线——小于3600毫米的房间，点位居中布置
                    if (Math.Round(minline2.Length.FootToMm()) <=
                        spacingSprinkmax)
                    {
                        placeSprink2.Add(minline2.Length.FootToMm() / 2);
                    }
                    else
                    {
                        //大于 3600毫米的房间，距离墙面的墙边不得小于300
                        placeSprink2.Add((minline2.Length.FootToMm() - spacingWall) / 2);
                        placeSprink2.Add((minline2.Length.FootToMm() - spacingWall) / 2 + spacingWall);
                    }

                foreach (var sprinkloca in placeSprink2)
                {
                    //获取房间一侧的所有喷头布置点
                    var point = minline2.GetEndPoint(0).GetExtendPoint(minline2.Direction.GetNormal(), sprinkloca.MmToFoot());
                    //获取平行于的交点
                    var point2 = point.GetProject(parallelline[1]);
                    var getNewPoint = Line.CreateBound(point, point2);
                    Points.Add(getNewPoint);
                }


                // Tests every layout line against every later one, with j counting down from the
                // end, so each pair is checked once. Pairs with equal normalized direction are
                // skipped, null results from GetInterPoint are not stored, and the points are not
                // de-duplicated here.
                for (int i = 0; i < Points.Count; i++)
                {
                    int j = Points.Count - 1;
                    while (j > i)
                    {
                        if (Points[i].Direction.GetNormal().
                            IsVectorsEqual(Points[j].Direction.GetNormal()))
                        {

                        }
                        else
                        {
                            //求交点
                            var point = Points[i].GetInterPoint(Points[j]);
                            //防止存储空值
                            if (point != null)
                            {
                                points.Add(point);
                            }
                        }
                        j--;
                    }
                }
                var level = Doc.ActiveView.GenLevel;
                // The layout lines are copied out only after all crossings are found, so an
                // exception leaves curves empty while points may already hold some crossings.
                curves.AddRange(Points);
            }
            catch (Exception ex)
            {
                // Any failure, such as the index errors above, is shown in a dialog instead of
                // being rethrown, and the caller goes on with whatever the outputs hold.
                TaskDialog.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 测试部分矩阵求交错问题——B型喷淋
        /// </summary>
        public void test(List<Curve> curves)
        {
            // GetMaxRectangleCurves fills rectangle, whose edges get the main layout, and
            // rectangle1, the other rectangles later checked as neighbours. A false result ends
            // the method before anything is placed.
            RectangleCurves rectangle = new RectangleCurves();
            List<RectangleCurves> rectangle1 = new List<RectangleCurves>();
            //获取最大矩形曲线
            bool flag = SplitRectangle.GetMaxRectangleCurves(curves, ref rectangle, ref rectangle1);
            if (!flag) return;

            //获取放置喷头的曲线
            List<Curve> pointCurve = new List<Curve>();
            //造获取镜像进行造布置喷头的曲线
            List<XYZ> points = new List<XYZ>();
            StringBuilder cath;
            ObtainPlacePoint(rectangle.curves, out pointCurve, out points, out cath);
            List<SprayEntity> sprayEntity = new List<SprayEntity>();
            foreach (Curve item in rectangle.curves)
            {
                var model = new SprayEntity();
                model.curve = item;
                model.curves = rectangle.curves;
                // For this edge, groups every crossing point by its perpendicular distance to the
                // edge's line. Distances are rounded to five decimals in feet, so points on the
                // same row share a key.
                var dic = new Dictionary<double, List<XYZ>>();
                foreach (var pointIn in points)
                {
                    var poi = pointIn.GetProject(item.GetLine());
                    var line = Line.CreateBound(pointIn, poi);
                    if (dic.ContainsKey(Math.Round(line.Length, 5)))
                    {
                        dic[Math.Round(line.Length, 5)].Add(pointIn);
                    }
                    else
                    {
                        dic.Add(Math.Round(line.Length, 5), new List<XYZ>() { pointIn });
                    }
                }
                dic = dic.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                // After sorting by distance, the first group is the row of heads nearest this
                // edge. If there are no points, this is an empty list.
                model.points = dic.FirstOrDefault().Value ?? new List<XYZ>();
                List<Curve> dirctionline = new List<Curve>();

                // Keeps only the layout lines whose direction matches this edge, that is, the
                // lines running parallel to it.
                foreach (var line in pointCurve)
                {
                    if (!line.GetLine().Direction.GetNormal().IsVectorsEqual(item.GetLine().Direction.GetNormal()))
                    {
                        continue;
                    }
                    dirctionline.Add(line);
                }
                List<double> spacing = new List<double>();
                // Measures the gap from the first parallel layout line to each of the others. The
                // point GetEvaluate gives on the first line is projected onto the other line and
                // given the projection's Z through UniteZ, so only the horizontal offset counts.
                // The smallest gap becomes model.spacing; with fewer than two parallel lines the
                // list is empty and spacing is 0.
                for (int i = 1; i < dirctionline.Count; i++)
                {
                    var point2 = dirctionline[0].GetEvaluate()
                        .GetProject(dirctionline[i].GetLine());
                    var point1 = dirctionline[0].GetEvaluate().UniteZ(point2.Z);
                    double spacinglength = point1.DistanceTo(point2);
                    spacing.Add(spacinglength);
                }
                spacing = spacing.OrderBy(x => x).ToList();
                model.spacing = spacing.FirstOrDefault();
                sprayEntity.Add(model);
            }
            //获取所有采集的喷淋点位，用于补偿
            List<XYZ> Points = new List<XYZ>();
            //获取点位中心点的点位，集中布置的时候进行补偿
            List<XYZ> centerPoint = new List<XYZ>();
            // Gathers the union of all edges' nearest rows; a point that appears in several rows
            // is added once.
            foreach (var s in sprayEntity)
            {
                foreach (var p in s.points)
                {
                    if (Points.Contains(p))
                    {
                        continue;
                    }
                    Points.Add(p);
                }
            }
            // Crossing points that belong to no edge's nearest row are the interior heads. The
            // same list is appended to every entity, so each carries an identical set of interior
            // points.
            foreach (var p in points)
            {
                if (Points.Contains(p))
                {
                    continue;
                }
                centerPoint.Add(p);
            }
            for (int i = 0; i < sprayEntity.Count; i++)
            {
                sprayEntity[i].centerPoint.AddRange(centerPoint);
            }

            MatchRectangle(sprayEntity, rectangle1);
        }

        /// <summary>
        /// 计算矩形是否距离相邻
        /// </summary>
        /// <param name="sprayEntities">基础矩形的喷头信息</param>
        /// <param name="rectangleCurves">判断矩形信息</param>
        /// <returns></returns>
        public List<XYZ> MatchRectangle(List<SprayEntity> sprayEntities, List<RectangleCurves> rectangleCurves)
        {
            // Handles one base edge at a time. For each, only the first neighbour that reaches the
            // far-side search is used, because the inner loop breaks there.
            for (int i = 0; i < sprayEntities.Count; i++)
            {
                Line pointLine = null;
                for (int j = 0; j < rectangleCurves.Count; j++)
                {
                    //获取放置喷头的曲线
                    List<Curve> pointCurve = new List<Curve>();
                    //造获取镜像进行造布置喷头的曲线
                    List<XYZ> pointss = new List<XYZ>();
                    StringBuilder cath;
                    // The neighbour's own layout is computed only to see whether it yields any
                    // heads. Neighbours that do are skipped, so only rectangles too small to get
                    // heads of their own are covered from the base rectangle.
                    ObtainPlacePoint(rectangleCurves[j].curves, out pointCurve, out pointss, out cath);
                    if (pointss.Count == 0)
                    {
                        bool isflag = false;
                        // The neighbour counts as adjacent only if one of its edges overlaps this
                        // base edge; isflag is never reset inside the loop, so a single overlap is
                        // enough.
                        foreach (var rectangleCurve in rectangleCurves[j].curves)
                        {
                            if (sprayEntities[i].curve.GetLine().GetOverlappingLine(rectangleCurve.GetLine()) != null)
                            {
                                isflag = true;
                            }
                        }
                        // A neighbour that shares no overlapping edge with this base edge is
                        // skipped; later rectangles are still checked.
                        if (!isflag)
                        {
                            continue;
                        }
                        // The far side is the neighbour's first edge that neither crosses nor
                        // overlaps the base edge, meaning the side opposite the shared one. If no
                        // such edge exists, the neighbour search stops for this base edge.
                        foreach (var ss in rectangleCurves[j].curves)
                        {
                            if (sprayEntities[i].curve.GetLine().GetInterPoint(ss.GetLine()) == null && sprayEntities[i].curve.GetLine().GetOverlappingLine(ss.GetLine()) == null)
                            {
                                pointLine = ss.GetLine();
                                break;
                            }
                        }
                        if(pointLine == null)
                        {
                            break;
                        }
                        List<XYZ> xyzS = new List<XYZ>();
                        // Each head in this edge's nearest row is projected onto the far side, and
                        // only heads whose projection lies on that segment are adjusted, according
                        // to their distance d from it.
                        for (int z = 0; z < sprayEntities[i].points.Count; z++)
                        {
                            var projectPoints = sprayEntities[i].points[z].GetProject(pointLine);
                            if (projectPoints.IsInLine(pointLine, false))
                            {
                                var pointLine1 = Line.CreateBound(sprayEntities[i].points[z], projectPoints);
                                // A head closer than 1800 mm to the far side needs no
                                // compensation and is left as it is.
                                if (pointLine1.Length < 1800.MmToFoot())
                                {
                                    continue;
                                }
                                else if (pointLine1.Length > 1800.MmToFoot() && pointLine1.Length <= 2400.MmToFoot())
                                {
                                    // For d between 1800 and 2400 mm, length is the excess over
                                    // 1800 mm. Distances of exactly 1800 mm or above 2400 mm fall
                                    // through both tests and are left unchanged. When the row
                                    // spacing plus the excess stays under 3600 mm, the head moves
                                    // by the excess toward the far side and ends 1800 mm from it;
                                    // for example d = 2100 gives a 300 mm shift.
                                    var length = pointLine1.Length - 1800.MmToFoot();
                                    //如果轮廓最大线，加上间距之和，喷头间距不大于3600毫米，则将当前点往反方向偏移
                                    if (sprayEntities[i].spacing + length < 3600.MmToFoot())
                                    {
                                        //设置偏移值进行便宜
                                        var point = sprayEntities[i].points[z].GetExtendPoint(pointLine1.Direction, length);
                                        // A moved point may also sit in other edges' rows, as a
                                        // shared corner does, so every equal point in all entities
                                        // is replaced to keep the rows consistent.
                                        for (int y = 0; y < sprayEntities.Count; y++)
                                        {
                                            for (int n = 0; n < sprayEntities[y].points.Count; n++)
                                            {
                                                if (sprayEntities[y].points[n].Equals(sprayEntities[i].points[z]))
                                                {
                                                    sprayEntities[y].points[n] = point;
                                                }
                                            }
                                        }
                                        sprayEntities[i].points[z] = point;
                                    }
                                    else
                                    {
                                        //如果轮廓最大线，加上间距之和，喷头间距大于3600毫米，则喷头左右偏移，间返回喷头距离墙面距离不能小于300.
                                        if (length.FootToMm() > 300)
                                        {
                                            // With an excess above 300 mm the head stays where it
                                            // is, and a new head is added 1800 mm further toward
                                            // the far side; for example d = 2300 puts the new head
                                            // 500 mm from it.
                                            var point2 = sprayEntities[i].points[z].GetExtendPoint(pointLine1.Direction, 1800.MmToFoot());
                                            xyzS.Add(point2);
                                        }
                                        else
                                        {
                                            //将此条线往反方向偏移
                                            var point1 = projectPoints.GetExtendPoint(pointLine1.Direction.Negate(), 2100.MmToFoot());
                                            // Otherwise the head is moved to 2100 mm from the far
                                            // side, and the new head, 1800 mm beyond it, ends 300
                                            // mm from the far side; for example d = 2000 moves the
                                            // head 100 mm away. This move changes only this
                                            // entity's row.
                                            sprayEntities[i].points[z] = point1;
                                            var point2 = sprayEntities[i].points[z].GetExtendPoint(pointLine1.Direction, 1800.MmToFoot());
                                            xyzS.Add(point2);
                                        }
                                    }
                                }
                            }
                        }
                        // New heads are held in xyzS and appended after the loop, so the list
                        // being iterated never changes; break then ends the neighbour search for
                        // this base edge.
                        sprayEntities[i].points.AddRange(xyzS);
                        break;
                    }
                }
            }
            // Merges every entity's row into one list without repeats, then adds the interior
            // points once from the first entity, since every entity holds the same set. This
            // requires sprayEntities to have at least one item.
            List<XYZ> xyzs = new List<XYZ>();
            foreach (var item in sprayEntities)
            {
                foreach (var item1 in item.points)
                {
                    if (xyzs.Contains(item1))
                    {
                        continue;
                    }
                    xyzs.Add(item1);
                }
            }
            xyzs.AddRange(sprayEntities[0].centerPoint);
            using (Transaction transaction = new Transaction(Doc, "Transaction"))
            {
                // Revit needs a family symbol to be active before instances of it are created, so
                // symbol is activated inside the same transaction.
                transaction.Start();
                //新版本喷盒族默认是没有放置的需要手动激活
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                }
                foreach (var point in xyzs)
                {
                    // Places one non-structural instance of symbol at each point, on the active
                    // view's level; if anything throws before Commit, disposing the transaction
                    // rolls back all placements.
                    Doc.Create.NewFamilyInstance(point, symbol,
                        Doc.ActiveView.GenLevel, StructuralType.NonStructural);
                }
                transaction.Commit();
            }
            // The returned list holds exactly the points that were placed, interior points
            // included.
            return xyzs;
        }
    }
}
