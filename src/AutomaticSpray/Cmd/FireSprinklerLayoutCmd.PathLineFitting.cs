/*
 * Adjusts sprinkler pipe routes on a Revit plan view. ObtainMaxBorderLine collects obstacle curves
 * from the view: wall lines, the outlines of electrical rooms and tube-well rooms, and the
 * boundary lines of structural walls. It passes them to SafePath to build a MapDataInfo, and
 * SprayGetDryPipes uses that map to search one path per placement point. DealWithPathLines then
 * reworks each AdjustmentLineData. SetLinesByFirst and SetLinesByLast move the head and tail of a
 * route so they line up with the real start and end points, and matching segments in every other
 * route are swapped for the moved ones. DealclosedLines and LineOrder repair chains whose
 * consecutive segments no longer meet end to start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.ThreadEntity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{

    #region 消火栓布局

    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// 角落喷头
        /// </summary>
        /// <param name="viewPlan">平面视图</param>
        /// <param name="point">角落喷头所在的坐标点</param>
        /// <returns>地图数据信息</returns>
        public MapDataInfo ObtainMaxBorderLine(ViewPlan viewPlan, XYZ point)
        {
            #region 获取最外边墙

            // The walls are sorted by type width, thinnest first, so that the FirstOrDefault call
            // in the width calculation below picks the thinnest wall.
            var walls = Doc.GetElementsByClassAndCategory<Wall>(BuiltInCategory.OST_Walls, viewPlan.Id).Cast<Wall>().ToList();
            walls = walls.OrderBy(x => x.WallType.GetParameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).AsDouble()).ToList();
            // This subset is used only to add structural wall outlines to the obstacle curves.
            var walls2 = walls.GetWallByStructuralType(true);
            #endregion

            #region 获得设备间/管井

            //获得设备间、管井
            var rooms = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms, viewPlan.Id).
                Where(x => x.Name.IsElectricRooms() || x.Name.IsTubeWell()).Cast<Autodesk.Revit.DB.Architecture.Room>().ToList();
            #endregion

            // Only the keys of the returned pairs are used, each turned into a line; the out-wall
            // ids in the values are ignored here.
            var keyValuePairs = Doc.GetCurvesAndOutWallId(viewPlan);

            var curves = new List<Curve>();

            foreach (var keyValuePair in keyValuePairs)
            {
                curves.Add(keyValuePair.Key.GetLine());
            }

            var curves2 = new List<Curve>();

            #region 将房间边线加入集合作为可布线区域参考

            foreach (var room in rooms)
            {
                // Room boundary curves are merged and handed to SplitRectangle before being added,
                // so these rooms act as areas the route must go around.
                var roomCurveLoop = room.GetCurve().MergeCollection();
                SplitRectangle.HandleCurves(roomCurveLoop);
                curves2.AddRange(roomCurveLoop);
            }

            // Room outlines are appended after the plain wall lines, so the combined list keeps
            // that order.
            curves.AddRange(curves2);


            #endregion

            // The thinnest wall's width is converted from feet to millimetres and rounded; for
            // example, 0.6562 ft gives about 200 mm. That value is given to GetMapData as the
            // structure width.
            var structureWidth =
                    Convert.ToInt32(
                        Math.Round(
                            walls.FirstOrDefault().WallType.GetParameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM)
                                .AsDouble().FootToMm()));

            #region 将结构墙加进来
            // For each structural wall, the lines of its bounding box are added, so its whole
            // footprint becomes an obstacle and not just its location line.
            if (walls2.Count != 0)
            {
                foreach (var wall in walls2)  //遍历结构墙
                {
                    var lineList = wall.GetBoundingBoxLines(commandData, Doc).GetCurvesByLines();  //获取结构墙边界线
                    curves.AddRange(lineList);
                }
            }
            #endregion 

            // All curves are moved to the height of the given point before the map is built.
            curves.SetCurvesZ(point.Z);                  //统一Z值

            var bestPath = SafePath.GetMapData(Doc, viewPlan, curves, structureWidth, null);  //考虑布局便利性，统一Z值，可能导致墙体不贯通，导致目标点获取不到

            return bestPath;
        }

        #region 提高布局精度(分段绘制时将前面的去掉)
        /// <summary>
        /// Processes each route in turn. The route's TurnLines are copied and their head and tail
        /// are fitted to StartPoint and EndPoint. Then every other route's TurnLines is rebuilt:
        /// any segment equal to one of this route's old segments is replaced by the fitted segment
        /// with the same index. Route i gets its new lines only after this loop, because the
        /// comparison must use its old segments.
        /// </summary>
        public void DealWithPathLines(ref List<AdjustmentLineData> adjustmentLineDatas)
        {
            for (var i = 0; i < adjustmentLineDatas.Count; i++)//参考线
            {
                // The start of the first turn line tells which way the route runs. If it is closer
                // to StartPoint, the head is fitted to StartPoint; otherwise the two places are
                // swapped.
                var firstLineEndPoint = adjustmentLineDatas[i].TurnLines.FirstOrDefault().GetEndPoint(0);
                var stantPlace = adjustmentLineDatas[i].StartPoint;
                var endPlace = adjustmentLineDatas[i].EndPoint;

                // This is a fresh list, so SetLinesFirstAndlast can insert and remove segments
                // without touching the TurnLines being compared against below.
                var waterLines = new List<Line>();
                foreach (var line in adjustmentLineDatas[i].TurnLines)
                {
                    waterLines.Add(line);
                }
                if (firstLineEndPoint.DistanceTo(stantPlace) < firstLineEndPoint.DistanceTo(endPlace))
                {
                    SetLinesFirstAndlast(ref waterLines, adjustmentLineDatas[i].TargetLines.GetLinesByCurves(), stantPlace, endPlace);
                }
                else
                {
                    SetLinesFirstAndlast(ref waterLines, adjustmentLineDatas[i].TargetLines.GetLinesByCurves(), endPlace, stantPlace);
                }

                for (var j = 0; j < adjustmentLineDatas.Count; j++)
                {
                    if (i == j) continue;//不变

                    var tarLines = new List<Line>();//目标线

                    foreach (var curve in adjustmentLineDatas[j].TurnLines)
                    {
                        // Stays true when no segment of route i matches this curve within 0.01,
                        // and in that case the curve is kept unchanged.
                        var index = true;
                        for (var k = 0; k < adjustmentLineDatas[i].TurnLines.Count; k++)
                        {
                            //因为第一段是没有被修改的（和目标线一样），最终使用的是TargetLines，所以比较交点时用旧集合的索引（是相对的）对应的参考线，第二段则没有问题（对付第一段中第一段中有一段被修改了的情况）
                            if (!curve.IsEqual(adjustmentLineDatas[i].TurnLines[k], 0.01)) continue;
                            if (tarLines.IsContains(adjustmentLineDatas[i].TurnLines[k]))
                                continue;
                            index = false;
                            // The replacement is taken from waterLines at the same index k.
                            // Because head and tail fitting can add or remove segments, this
                            // mapping is by position and not by value.
                            tarLines.Add(waterLines[k]);
                            break;
                        }
                        // Lines that are already present are skipped, so duplicates shared between
                        // routes are not added twice.
                        if (index)
                        {
                            if (!tarLines.IsContains(curve.GetLine()))
                                tarLines.Add(curve.GetLine());
                        }
                    }
                    //处理重复线
                    DealclosedLines(ref tarLines);
                    // After substitution the rebuilt list may have gaps between neighbours, and
                    // DealclosedLines bridges them before the list is stored back.
                    adjustmentLineDatas[j].TurnLines = tarLines;
                }

                adjustmentLineDatas[i].TurnLines = waterLines;//最后赋值
            }
        }

        /// <summary>
        /// Fits the tail. The last segment is moved sideways onto placeXyz, and it is followed back
        /// through earlier segments that are collinear with it. Example: last line
        /// (0,0)-&gt;(10,0), place (10,2), previous line (0,-5)-&gt;(0,0). The offset is (0,2), so
        /// endPoint is (0,2) and the new tail is (0,2)-&gt;(10,2). The previous line is rebuilt as
        /// (0,-5)-&gt;(0,2) and the old tail is removed. targetLines is not used.
        /// </summary>
        public void SetLinesByLast(Line line, List<Line> getLines, List<Line> targetLines, XYZ placeXyz)
        {
            var secondXyz = placeXyz.GetProject(line).UniteZ(placeXyz.Z);  //统一Z值
            var startPoint = line.GetEndPoint(0);                   //开始点即第一线的结束点
            var endPoint = startPoint;                              //结束点
            // When placeXyz already lies on the line, no shift is needed: endPoint stays at the
            // line's start and the new tail runs from there to placeXyz.
            if (!secondXyz.IsEqual(placeXyz, 0.01))   //若投影点和目标点不相同，则如下处理
            {
                //创建一条目标点和投影点的线
                var lastLine = Line.CreateBound(secondXyz, placeXyz);//线
                //确认最后绘制的结束点
                endPoint = startPoint.GetExtendPoint(lastLine.Direction.GetNormal(), lastLine.Length);
                if (placeXyz.IsEqual(endPoint, 0.01)) endPoint = line.GetEndPoint(1).GetExtendPoint(lastLine.Direction, lastLine.Length);//如果相同，改从另一端点延长
            }
            // Holds the first earlier segment that connects to the tail but is not collinear with
            // it; that segment gets stretched to meet the moved tail.
            Line judgeEndLine = null;    //处理如果最后一区间内，管线路径中的角度并不是垂直的
            var lastPoint = Line.CreateBound(endPoint, placeXyz);
            var index = 0;  //用于接着直线的下一个索引
            // Walks backwards to find segments that end where the current chain starts. After a
            // collinear match, startPoint moves back, so a chain of several collinear pieces is
            // shifted one by one.
            for (var i = getLines.Count - 1; i > -1; i--)
            {
                var lineEndPoint = getLines[i].GetEndPoint(1);      //遍历判断最后一条线与之前的路径的关系
                if (!lineEndPoint.IsEqual(startPoint, 0.001)) continue;

                // The numeric argument is the tolerance for the collinearity test.
                if (getLines[i].IsCollinear(line, 0.0022965879265091863))     //判断是否共线，拓展目标线
                {
                    //如果共线则移除原直线
                    startPoint = getLines[i].GetEndPoint(0);     //重新确定起点
                    var point = getLines[i].GetEndPoint(0).GetProject(lastPoint);  //重新确定目标点的投影点
                    var newCure = Line.CreateBound(point, endPoint);
                    getLines[i] = newCure;
                    endPoint = newCure.GetEndPoint(0);
                }
                else
                {
                    // The connecting corner segment is remembered together with its index, so its
                    // replacement can be put back at the same position.
                    judgeEndLine = getLines[i];
                    index = i;
                    break;
                }
            }
            // The corner segment is replaced by one from its own start to the shifted endPoint.
            // When the two already coincide within 0.01, it is just dropped.
            if (judgeEndLine != null)
            {
                getLines.Remove(judgeEndLine);
                if (!judgeEndLine.GetEndPoint(0).IsEqual(endPoint, 0.01))
                {
                    var resultLine = Line.CreateBound(judgeEndLine.GetEndPoint(0), endPoint);
                    getLines.Insert(index, resultLine);
                }
            }

            // The original tail is removed by reference and the shifted line, which ends exactly
            // at placeXyz, is appended as the new last segment.
            getLines.Remove(line);
            getLines.Add(lastPoint);

        }   //末端调向
        /// <summary>
        /// Walks adjacent pairs and bridges each pair where the first line's end is not the second
        /// line's start. Intersecting pairs are trimmed, parallel pairs get one or two connectors
        /// through the projection point, and other pairs get a direct joining line. The loop bound
        /// is read again on every pass, so inserted connectors are checked as pairs too.
        /// </summary>
        public void DealclosedLines(ref List<Line> lines)
        {
            for (var i = 0; i < lines.Count - 1; i++)
            {
                if (lines[i].GetEndPoint(1).IsEqual(lines[i + 1].GetEndPoint(0), 0.001))
                {
                    //第一线的终点与第二线的起点相同，不用做处理
                    continue;
                }

                // When the pair intersects, the first line is rebuilt from its start point to
                // the second line's start.
                if (lines[i].GetInterPoint(lines[i + 1], false) != null)
                {
                    // The first line is cut back, or stretched, so that it ends at the second
                    // line's start, which closes the gap at their crossing.
                    lines[i] = Line.CreateBound(lines[i].GetEndPoint(0), lines[i + 1].GetEndPoint(0));   //将第一线的终点赋值为第二线的起点
                    continue;
                }

                //第一线和第二线的方向向量是否平行
                if (lines[i].Direction.GetNormal().IsVectorsEqual(lines[i + 1].Direction.GetNormal(), false, 0.01))
                {
                    //若是平行
                    var projectXyz = lines[i].GetEndPoint(1).GetProject(lines[i + 1]);  //获取第一线终点到第二线的投影
                    var endPoint = lines[i].GetEndPoint(1);                               //第一线的目标点
                    // The first line's end projects onto itself, so it already lies on the second
                    // line's infinite line and no connector is added.
                    if (projectXyz.IsEqual(endPoint.UniteZ(projectXyz.Z), 0.001)) continue;//投影点 等于 目标点，将Z轴统一

                    // When the perpendicular foot is the second line's start, one perpendicular
                    // connector is enough to close the gap.
                    if (projectXyz.IsEqual(lines[i + 1].GetEndPoint(0).UniteZ(projectXyz.Z), 0.001))
                    {
                        //第一线的投影点 等于 第二线的起点,直接插入一条线
                        lines.Insert((i + 1), Line.CreateBound(endPoint.UniteZ(projectXyz.Z), projectXyz));
                    }
                    else
                    {
                        // Two connectors form an L shape: a perpendicular step onto the second
                        // line's line, then a run along it. After the first insert, the second
                        // line sits at i + 2.
                        lines.Insert((i + 1), Line.CreateBound(endPoint.UniteZ(projectXyz.Z), projectXyz));
                        lines.Insert((i + 2), Line.CreateBound(projectXyz, lines[i + 2].GetEndPoint(0)));
                    }
                }
                else
                {
                    //三条线线的整体关系不呈矩形所以可以这样处理
                    lines.Insert((i + 1), Line.CreateBound(lines[i].GetEndPoint(1), lines[i + 1].GetEndPoint(0)));
                }
            }

        }   //处理重复线
        /// <summary>
        /// Flips line directions so neighbours chain end to start. If two adjacent lines share a
        /// start point, the first is reversed; otherwise, if they share an end point, the second is
        /// reversed. Other mismatches are left alone. The list is changed in place.
        /// </summary>
        public void LineOrder(List<Line> curves)
        {
            for (var i = 0; i < curves.Count - 1; i++)
            {
                var firstLineStartPoint = curves[i].GetEndPoint(0);
                //第一线的结束点
                var firstLineEndPoint = curves[i].GetEndPoint(1);
                //第二线 的起始点 和 第一线的起始点统一Z轴
                var secondLineStartPoint = curves[i + 1].GetEndPoint(0).UniteZ(firstLineStartPoint.Z);
                //第二线 的结束点 和 第一线的起始点统一Z轴
                var secondLinEndPoint = curves[i + 1].GetEndPoint(1).UniteZ(firstLineStartPoint.Z);
                // The tolerance is 0.001, compared on the full 3D points.
                if (curves[i].GetEndPoint(0).IsEqual(curves[i + 1].GetEndPoint(0), 0.001))
                {
                    //如果第一线的起始点和第二线的起始点相同，改变第一线的起终点
                    curves[i] = Line.CreateBound(curves[i].GetEndPoint(1), curves[i].GetEndPoint(0));
                }
                else if (curves[i].GetEndPoint(1).IsEqual(curves[i + 1].GetEndPoint(1), 0.001))
                {
                    //如果第一线的终点和第二线的终点相同，改变第二线的起终点
                    curves[i + 1] = Line.CreateBound(curves[i + 1].GetEndPoint(1), curves[i + 1].GetEndPoint(0));
                }
            }
        }   //调整线条方向


        //第一段处理
        public bool SetLinesByFirst(Line line, List<Line> getLines, List<Line> targetLines, XYZ placeXyz, XYZ endPlaceXyz)
        {
            // Fits the head, mirroring SetLinesByLast. The first line is moved sideways onto
            // placeXyz: line (0,0)->(10,0) with place (0,2) gives the new head (0,2)->(10,2).
            // Connected collinear segments follow it. If no corner segment is found, the route's
            // end is also run to endPlaceXyz. The method returns false only when it has added a
            // final step onto the target line, and then the caller skips the tail fit.
            var isRetuens = true;//是否继续
            var secondXyz = placeXyz.GetProject(line).UniteZ(placeXyz.Z);  //统一Z值
            var secondStartPoint = line.GetEndPoint(1);
            var newplaceXyz = placeXyz.UniteZ(secondStartPoint.Z);         //统一Z值
            var startPoint = secondStartPoint;                           //结束点
            if (!secondXyz.IsEqual(placeXyz, 0.01))//若投影点和目标点不相同，则如下处理
            {
                //创建一条目标点和投影点的线
                var lastLine = Line.CreateBound(secondXyz, placeXyz);//线
                //确认最后绘制的结束点
                startPoint = secondStartPoint.GetExtendPoint(lastLine.Direction, lastLine.Length);
                // If extending from the far end lands on the placement point itself, the extension
                // is made from the near end instead.
                if (newplaceXyz.IsEqual(startPoint, 0.01)) startPoint = line.GetEndPoint(0).GetExtendPoint(lastLine.Direction, lastLine.Length);//如果相同，改从另一端点延长
            }
            // The new head runs from the placement point to the shifted far end. It is also the
            // line that later collinear segment ends are projected onto.
            var lastPoint = Line.CreateBound(newplaceXyz, startPoint);
            Line judgeEndLine = null;    //处理如果最后一区间内，管线路径中的角度并不是垂直的
            var index = 0;
            for (var i = 0; i < getLines.Count; i++)
            {
                var lineStartPoint = getLines[i].GetEndPoint(0);       //遍历判断第一条线与之前的路径的关系
                if (!lineStartPoint.IsEqual(secondStartPoint, 0.001)) continue;

                if (getLines[i].IsCollinear(line, 0.0022965879265091863))//判断是否共线，拓展目标线
                {
                    //如果共线则移除原直线
                    secondStartPoint = getLines[i].GetEndPoint(1);     //重新确定起点
                    var point = getLines[i].GetEndPoint(1).GetProject(lastPoint);  //重新确定目标点的投影点
                    var newCure = Line.CreateBound(startPoint, point);
                    getLines[i] = newCure;
                    startPoint = point;
                }
                else
                {
                    judgeEndLine = getLines[i];
                    index = i;
                    break;
                }
            }


            // Removing index 0 and inserting at index 0 leaves all other indices the same, so the
            // stored index of the corner segment stays valid.
            getLines.Remove(line);
            getLines.Insert(0, lastPoint);
            if (judgeEndLine != null)
            {
                getLines.Remove(judgeEndLine);
                if (!startPoint.IsEqual(judgeEndLine.GetEndPoint(1), 0.01))
                {
                    var resultLine = Line.CreateBound(startPoint, judgeEndLine.GetEndPoint(1));
                    getLines.Insert(index, resultLine);
                }
            }
            else
            {
                //检查存储管线距离目标管线差距是否太大
                Line targetLine = null;
                // Finds the first target line that contains the end point; the true argument is
                // passed to IsInLine for this test.
                foreach (var curve in targetLines)
                {
                    if (!endPlaceXyz.IsInLine(curve, true)) continue;

                    targetLine = curve;
                    break;
                }

                // The end point is projected onto the current last segment of the route; the new
                // tail segments are then built from this projection.
                var endProjection = endPlaceXyz.GetProject(getLines.LastOrDefault());
                if (targetLine != null)
                {
                    // When the projection falls inside the target line, at most one step to the
                    // projection is added, and the end place itself is not reached.
                    if (endProjection.IsInLine(targetLine, false))//目标点投影到目标线条内部
                    {
                        //检查最后一条线线的终点延长线上还有无目标点
                        if (!getLines.LastOrDefault().GetEndPoint(1).UniteZ(endProjection.Z).IsEqual(endProjection, 0.001))
                        {
                            getLines.Add(Line.CreateBound(getLines.LastOrDefault().GetEndPoint(1), endProjection));
                            isRetuens = false;
                        }
                    }
                    else
                    {
                        // Otherwise the route gets up to two segments: on to the projection, then
                        // across to endPlaceXyz. Each is skipped when its two ends already
                        // coincide.
                        if (!getLines.LastOrDefault().GetEndPoint(1).IsEqual(endProjection, 0.001))
                            getLines.Add(Line.CreateBound(getLines.LastOrDefault().GetEndPoint(1), endProjection));
                        if (!endProjection.IsEqual(endPlaceXyz, 0.001))
                            getLines.Add(Line.CreateBound(endProjection, endPlaceXyz));
                    }
                }
                else
                {
                    //若是没找到，直接LinetoLine
                    if (!getLines.LastOrDefault().GetEndPoint(1).IsEqual(endProjection, 0.001))
                        getLines.Add(Line.CreateBound(getLines.LastOrDefault().GetEndPoint(1), endProjection));
                    if (!endProjection.IsEqual(endPlaceXyz, 0.001))
                        getLines.Add(Line.CreateBound(endProjection, endPlaceXyz));
                }
            }
            return isRetuens;
        }
        /// <summary>
        /// Both places take the Z of the first line's start, so every projection and comparison
        /// happens on one plane. The head is fitted first, and the tail is fitted only when
        /// SetLinesByFirst returns true.
        /// </summary>
        public void SetLinesFirstAndlast(ref List<Line> lines, List<Line> targetLines, XYZ stantPlaceXyz, XYZ endPlaceXyz)
        {
            endPlaceXyz = endPlaceXyz.UniteZ(lines.FirstOrDefault().GetEndPoint(0).Z);
            stantPlaceXyz = stantPlaceXyz.UniteZ(lines.FirstOrDefault().GetEndPoint(0).Z);
            var isReturns = SetLinesByFirst(lines.FirstOrDefault(), lines, targetLines, stantPlaceXyz, endPlaceXyz);   //调整第一线
            if (isReturns) SetLinesByLast(lines.LastOrDefault(), lines, targetLines, endPlaceXyz);
        }   //修正头尾线条

        #endregion

        #region
        /// <summary>
        /// Builds one PathPointLineThread per placement point. Each gets a random id, all the lines
        /// as curves, the shared map data, the minimum wall width in both width arguments, and
        /// best-first search. The whole list goes to SafePath.GetPathThread by reference, and the
        /// threads are returned in the order of placePoints.
        /// </summary>
        public List<PathPointLineThread> SprayGetDryPipes(List<XYZ> placePoints, List<Line> lines, ViewPlan viewPlan, MapDataInfo mapDataInfo, int getMinWallWidthByRooms)
        {
            var pathPointLineThreads = new List<PathPointLineThread>();

            foreach (var placePoint in placePoints)
            {
                pathPointLineThreads.Add(new PathPointLineThread(JtElementId.GetRandomId(),
                    Doc, placePoint, lines.Cast<Curve>().ToList(), mapDataInfo, getMinWallWidthByRooms, getMinWallWidthByRooms, SearchType.BestFrist));

            }

            SafePath.GetPathThread(ref pathPointLineThreads);

            return pathPointLineThreads;
        }
        #endregion
    }

    #endregion
}
