/*
 * Shared state for the sprinkler layout command (log, message buffers, spacing limits, family
 * symbol, room boundary curves) plus three helpers. ConnectionLines chains groups of line segments
 * together. It starts from a loose endpoint, links it to the nearest other group with either a
 * straight segment or an A* route, and then calls itself until every group in liness has been
 * consumed. IsPointInLine moves a point onto its nearest line when it lies on none of them.
 * gridView draws each walkable cell of a path map as a small square of detail curves in a plan
 * view and returns their ids. ConnectionLines mutates its liness argument and appends to the
 * caller's connectionLines list, so callers must pass lists they are prepared to have emptied and
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.RevitCommon.Command;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.SymbolSetting;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Common;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.FunctionalDevelopment;
using ObnoRex.RevitCommon.ExpansionModule.Math;
using ObnoRex.RevitCommon.Extension;
using ObnoRex.RevitCommon.ParameterSetting;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.DirectionalKeyAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Lighting;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.DesignTaskBook.Lib.Helper;
using ObnoRex.DesignTaskBook.Lib.Model;
using Spire.Doc;
using ObnoRex.ResidentialWaterMonomer.Common;
using System.Data;
using System.Windows;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Help;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    /// <summary>
    /// 喷淋布置
    /// </summary>
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {

        #region 全局变量
        //日志
        DebugLog errorLog = new DebugLog("喷淋自动布置", SoftWareType.Revit);
        //错误消息
        StringBuilder errorMessage = new StringBuilder();
        //用户消息
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// 喷头间距最大值
        /// </summary>
        double spacingSprinkmax = 3600;
        /// <summary>
        /// 喷头间距最小值
        /// </summary>
        double spacingSprinkmin = 1800;
        /// <summary>
        /// 喷头距墙间距最大值
        /// </summary>
        double spacingWallmax = 1800;
        /// <summary>
        /// 喷头距墙间距最小值
        /// </summary>
        double spacingWallmin = 300;
        /// <summary>
        /// 族符号过程管理
        /// </summary>
        FamilySymbol symbol = null;
        /// <summary>
        /// 喷头距墙间距
        /// </summary>
        double spacingWall = 1800;
        /// <summary>
        /// 房间边界曲线
        /// </summary>
        List<Curve> roomCurves = new List<Curve>();
        /// <summary>
        /// 喷头间距
        /// </summary>
        double spacingSprink = 3600;
        #endregion
        #region 共用方法
        /// <summary>
        /// 连接线
        /// </summary>
        /// <param name="liness"></param>
        /// <param name="lines"></param>
        /// <param name="connectionLines"></param>
        /// <param name="getMinWallWidthByRooms"></param>
        /// <param name="mapDataInfo"></param>
        /// <param name="linePoint"></param>
        public void ConnectionLines(List<List<Autodesk.Revit.DB.Line>> liness, List<Autodesk.Revit.DB.Line> lines, ref List<List<Autodesk.Revit.DB.Line>> connectionLines, int getMinWallWidthByRooms, MapDataInfo mapDataInfo, XYZ linePoint)
        {
            // Collects the free endpoints of lines: points that no other line in the list starts
            // or ends at. For example, for an L made of A→B and B→C, only A and C are kept.
            List<XYZ> xYZs = new List<XYZ>();
            //获得端点(有且只有只被一条线独立关联并未与其他线进行关联)
            foreach (Autodesk.Revit.DB.Line line in lines)
            {
                XYZ startPoint = line.GetEndPoint(0);
                XYZ endPoint = line.GetEndPoint(1);
                bool startPointIsEnd = true;
                bool endPointIsEnd = true;
                foreach (Autodesk.Revit.DB.Line l in lines)
                {
                    // Skips the line itself. Another line equal to it within 0.01 is skipped as
                    // well, so its shared endpoints do not cancel each other.
                    if (line.IsEqual(l, 0.01))
                    {
                        continue;
                    }
                    XYZ startPoint1 = l.GetEndPoint(0);
                    XYZ endPoint1 = l.GetEndPoint(1);
                    if (startPoint.IsEqual(startPoint1) || startPoint.IsEqual(endPoint1))
                    {
                        startPointIsEnd = false;
                    }
                    if (endPoint.IsEqual(startPoint1) || endPoint.IsEqual(endPoint1))
                    {
                        endPointIsEnd = false;
                    }
                }
                // IsContains guards against adding the same free point twice when separate lines
                // end at coincident positions.
                if (startPointIsEnd)
                {
                    if (!xYZs.IsContains(startPoint))
                    {
                        xYZs.Add(startPoint);
                    }
                }
                if (endPointIsEnd)
                {
                    if (!xYZs.IsContains(endPoint))
                    {
                        xYZs.Add(endPoint);
                    }
                }
            }
            //找出距离正确端点
            //将点按照与正确端点的距离进行排序
            Dictionary<double, Dictionary<XYZ, List<Autodesk.Revit.DB.Line>>> pointdis = new Dictionary<double, Dictionary<XYZ, List<Autodesk.Revit.DB.Line>>>();
            //获得最近点

            foreach (XYZ xyz in xYZs)
            {
                // Excludes the point the previous recursion step ended on (linePoint), so the
                // search continues from the other, still unconnected end.
                if (linePoint.IsEqual(xyz))
                {
                    continue;
                }
                //按距离端点的距离将线段排序
                Dictionary<double, List<Autodesk.Revit.DB.Line>> lineDis = new Dictionary<double, List<Autodesk.Revit.DB.Line>>();
                // For this free point, finds which group in liness lies closest, measured by its
                // nearest segment endpoint.
                foreach (List<Autodesk.Revit.DB.Line> ls in liness)
                {
                    Dictionary<double, XYZ> xyzDis = new Dictionary<double, XYZ>();
                    foreach (Autodesk.Revit.DB.Line l in ls)
                    {
                        XYZ startPoint = l.GetEndPoint(0);
                        XYZ endPoint = l.GetEndPoint(1);
                        // Both endpoints are flattened to the free point's Z, so the distance is
                        // measured in plan only.
                        double startDis = xyz.DistanceTo(startPoint.UniteZ(xyz.Z));
                        double endDis = xyz.DistanceTo(endPoint.UniteZ(xyz.Z));
                        // Equal distances keep only the first endpoint; only the minimum matters
                        // after the sort below.
                        if (!xyzDis.ContainsKey(startDis))
                        {
                            xyzDis.Add(startDis, startPoint);
                        }
                        if (!xyzDis.ContainsKey(endDis))
                        {
                            xyzDis.Add(endDis, endPoint);
                        }
                    }
                    // After sorting, First() is this group's smallest endpoint distance, and that
                    // distance becomes the group's key. If two groups tie, only the first is kept.
                    xyzDis = xyzDis.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                    //存入字典
                    if (!lineDis.ContainsKey(xyzDis.First().Key))
                    {
                        lineDis.Add(xyzDis.First().Key, ls);
                    }
                }
                lineDis = lineDis.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                Dictionary<XYZ, List<Autodesk.Revit.DB.Line>> pointLine = new Dictionary<XYZ, List<Autodesk.Revit.DB.Line>>();
                // Pairs the free point with its nearest group. pointdis is keyed by that distance,
                // so a later free point with an identical distance is dropped.
                pointLine.Add(xyz, lineDis.FirstOrDefault().Value);
                //端点与最近端点的距离作为key
                if (!pointdis.ContainsKey(lineDis.FirstOrDefault().Key))
                {
                    pointdis.Add(lineDis.FirstOrDefault().Key, pointLine);
                }
            }
            // Sorting by distance makes the first entry the free point that is closest to any
            // other group; it becomes the start of the new connection.
            pointdis = pointdis.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            List<Autodesk.Revit.DB.Line> connectionline = new List<Autodesk.Revit.DB.Line>();
            XYZ sourcePoint = pointdis.FirstOrDefault().Value.FirstOrDefault().Key;//关联点位
            Dictionary<double, Autodesk.Revit.DB.Curve> disLines = new Dictionary<double, Autodesk.Revit.DB.Curve>();
            foreach (Autodesk.Revit.DB.Line l in liness.MergeCollection())
            {
                // Measures the perpendicular distance from the start point to every segment of
                // every group. Distances are rounded to whole millimetres and used as keys, so
                // segments at the same rounded distance collapse to the first one found.
                XYZ point = sourcePoint.GetProject(l);
                double dis = point.DistanceTo(sourcePoint);
                // A zero distance means the start point already lies on that segment, which is the
                // group it belongs to, so that segment is ignored.
                if (dis == 0)
                {
                    continue;
                }
                if (!disLines.ContainsKey(Math.Round(dis.FootToMm())))
                {
                    disLines.Add(Math.Round(dis.FootToMm()), l);
                }
            }
            disLines = disLines.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            //获得最近的线
            if (disLines.FirstOrDefault().Key < getMinWallWidthByRooms)//距离过近需要特殊处理
            {
                // When the nearest segment is closer than getMinWallWidthByRooms (compared in
                // millimetres), a single straight line is drawn to the foot of the perpendicular,
                // kept at the start point's height, instead of searching a path.
                XYZ point = sourcePoint.GetProject(disLines.FirstOrDefault().Value.GetLine()).UniteZ(sourcePoint.Z);
                connectionline.Add(Autodesk.Revit.DB.Line.CreateBound(sourcePoint, point));
            }
            else
            {
                //获取A*路径
                List<AstirsLine> lines1 = SafePath.GetPath(Doc, sourcePoint, WaterLine.GetCurvesByLines(liness.MergeCollection()), mapDataInfo, out XYZ endPoint, getMinWallWidthByRooms, 200, SearchType.searchRoom);
                //线处理
                foreach (AstirsLine astirsLine in lines1)
                {
                    // Each A* step becomes one bound line, in the order the path returned them.
                    connectionline.Add(Autodesk.Revit.DB.Line.CreateBound(astirsLine.Start, astirsLine.End));
                }
                //如果字典关联上的端点不能与array中的某一条end点位相等则需更改点
                WaterLine.IsPointInLine(liness.MergeCollection(), ref endPoint);
                //根据JtPath规则获得线的起始点（起始点默认Array字符区间左起右终，上起下终）
                WaterLine.SetLinesFirstAndlast(ref connectionline, sourcePoint, endPoint);
            }
            //获得最终点位
            XYZ endpoint = connectionline.LastOrDefault().GetEndPoint(1);
            // The last point of the new connection decides which group was reached. The first
            // group containing that point is moved from liness into connectionLines, which shrinks
            // liness and lets the recursion terminate.
            for (int i = 0; i < liness.Count; i++)
            {
                bool isnone = true;
                foreach (Autodesk.Revit.DB.Line l in liness[i])
                {
                    if (endpoint.IsInLine(l, true))
                    {
                        isnone = false;
                        break;
                    }
                }
                if (!isnone)
                {
                    connectionLines.Add(liness[i]);
                    // Removing during the index loop is safe here only because the loop breaks
                    // right after.
                    liness.RemoveAt(i);
                    break;
                }
            }
            //将最近另一条线连接起来（1条cad线一条）
            connectionLines.Add(connectionline);//将线全添加进去
                                                //递归查找liness中线与最近点端点是否存在
            if (liness.Count != 0)
            {
                // The next step uses the connection just added as its source lines and its end
                // point as linePoint. The next free endpoint is therefore searched on the newly
                // drawn route, away from where it attached.
                ConnectionLines(liness, connectionLines.LastOrDefault(), ref connectionLines, getMinWallWidthByRooms, mapDataInfo, endpoint);
            }
        }
        /// <summary>
        /// 喷淋点不在cad线上，则进行特殊处理
        /// </summary>
        /// <param name="toHaveLines"></param>
        /// <param name="endPoint"></param>
        public void IsPointInLine(List<Autodesk.Revit.DB.Line> toHaveLines, ref XYZ endPoint)
        {
            //endPoint必须与liness的某一条线相交
            bool intersect = false;
            //endPoint是否与某一条相交
            foreach (Autodesk.Revit.DB.Line l in toHaveLines)
            {
                // IsInLine with true is used as the on-segment test. The first hit is enough, so
                // the loop stops there.
                if (endPoint.IsInLine(l, true))
                {
                    intersect = true;
                    break;
                }
            }
            // Only a point that lies on none of the lines is moved. A point already on a line is
            // left unchanged.
            if (!intersect)
            {
                //获得相应的线
                Autodesk.Revit.DB.Line line = WaterLine.GetNearLine(endPoint, toHaveLines);
                // Replaces the point, through the ref parameter, with its projection onto the
                // nearest line that WaterLine.GetNearLine picks.
                endPoint = line.Project(endPoint).XYZPoint;
            }
        }
        #endregion
        #region 网格视图
        public List<ElementId> gridView(MapDataInfo newJtwoMapDataInfo, ViewPlan viewPlan)
        {
            List<ElementId> elementIds = new List<ElementId>();
            // All detail curves are created inside one transaction. If it is not committed, none
            // of the created elements remain.
            using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(Doc, "Transaction"))
            {
                transaction.Start();
                transaction.HandleError();
                // Only cells with IsWalk set are drawn. Blocked cells produce no curves, so the
                // result shows the passable area of the map.
                foreach (var item in newJtwoMapDataInfo.PointGroups)
                {
                    //只显示能走的框
                    if (item.IsWalk)
                    {
                        //创建画布（有一个外扩100mm的画布作为外文间隔）
                        XYZ point1 = item.Real;

                        // First walks from the cell centre 50 mm down and 50 mm right. With the
                        // centre at (x, y) in mm, extendPoint2 is (x+50, y-50).
                        var extendPoint1 = point1.GetExtendPoint(new XYZ(0, -1, 0), 50.MmToFoot());
                        var extendPoint2 = extendPoint1.GetExtendPoint(new XYZ(1, 0, 0), 50.MmToFoot());

                        // The remaining four moves of 100 mm trace the corners (x-50, y-50),
                        // (x-50, y+50), (x+50, y+50) and (x+50, y-50), a 100 mm square centred on
                        // the cell.
                        var extendPoint3 = extendPoint2.GetExtendPoint(new XYZ(-1, 0, 0), 100.MmToFoot());
                        var extendPoint4 = extendPoint3.GetExtendPoint(new XYZ(0, 1, 0), 100.MmToFoot());
                        var extendPoint5 = extendPoint4.GetExtendPoint(new XYZ(1, 0, 0), 100.MmToFoot());
                        var extendPoint6 = extendPoint5.GetExtendPoint(new XYZ(0, -1, 0), 100.MmToFoot());

                        // The four edges are bottom, left, top and right, closing the square from
                        // extendPoint6 back to extendPoint3. extendPoint1 and extendPoint2 only
                        // serve to reach the first corner.
                        Autodesk.Revit.DB.Line l1 = Autodesk.Revit.DB.Line.CreateBound(extendPoint6, extendPoint3);
                        Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(extendPoint3, extendPoint4);
                        Autodesk.Revit.DB.Line l3 = Autodesk.Revit.DB.Line.CreateBound(extendPoint4, extendPoint5);
                        Autodesk.Revit.DB.Line l4 = Autodesk.Revit.DB.Line.CreateBound(extendPoint5, extendPoint6);

                        var curve1 = Doc.Create.NewDetailCurve(viewPlan, l1);
                        elementIds.Add(curve1.Id);
                        var curve2 = Doc.Create.NewDetailCurve(viewPlan, l2);
                        elementIds.Add(curve2.Id);
                        var curve3 = Doc.Create.NewDetailCurve(viewPlan, l3);
                        elementIds.Add(curve3.Id);
                        var curve4 = Doc.Create.NewDetailCurve(viewPlan, l4);
                        elementIds.Add(curve4.Id);
                    }

                }
                // The returned ids let a caller find or delete the drawn grid later; the list is
                // empty when no cell is walkable.
                transaction.Commit();
            }
            return elementIds;
        }
        #endregion
    }
}
