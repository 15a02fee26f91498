/*
 * Computes routing geometry for fire hydrant piping on a plan view. It produces three kinds of
 * result: a searched route from a point to a socket instance around obstacles, the feasible area
 * around a wall-mounted instance clipped to its room, and a U of lines offset from a wall line.
 * GetForwardInitialRoute turns the other instances' bounding boxes into barriers through
 * CreateFamBarrierLines, runs a JPS search over a map holding them, and trims the path where it
 * enters the target box. GetFeasibleCurves joins the instance outline with the room bounds from
 * GetFeasibleRoute and hands both to RemovePartCurve1, which creates and then deletes a temporary
 * room to recover the enclosed loop. RevitDateGet reads saved piping records from project
 * information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class FireHydrantRoutingCmd : YjBaseCommand
    {
        #region 首次绘制

     
        /// <summary>
        /// Returns an empty LayoutRouteEntity in three cases: the search gives null, the search
        /// gives no segments, or anything throws. Otherwise it returns an entity keyed by the
        /// socket's Id holding the trimmed path lines, with both search ends flattened to mapZ.
        /// </summary>
        public LayoutRouteEntity GetForwardInitialRoute(
           ViewPlan viewPlan,
           FamilyInstance socketFam,
           XYZ point,
           List<FamilyInstance> allSockets,
           MapDataInfo mapDataInfo,
           List<Autodesk.Revit.DB.Curve> newCurves,
           double mapZ)
        {
            LayoutRouteEntity res = new LayoutRouteEntity();
            try
            {

                // Barriers are gathered in a new list, so the caller's newCurves is not extended
                // with the socket outlines.
                List<Autodesk.Revit.DB.Curve> mergeAllBarrierLine = new List<Autodesk.Revit.DB.Curve>();
                mergeAllBarrierLine.AddRange(newCurves);

                // The socket's bounding box in this view supplies both the search target (its
                // centre) and the outline used to trim the end of the path.
                BoundingBoxXYZ bbox = socketFam.get_BoundingBox(viewPlan);
                XYZ toPoint = bbox.GetCenterPoint();

                List<Autodesk.Revit.DB.Curve> strokeCurves =
                    WaterLine.GetCurvesByLines(bbox.GetBoxBounds(mapZ));

                Autodesk.Revit.DB.Architecture.Room room = socketFam.Room;
                XYZ startPoint = point;



                //============计算排除障碍
                var allBarrierLines = CreateFamBarrierLines(allSockets, socketFam, viewPlan);
                // The target socket is left out of the barriers by CreateFamBarrierLines, so its
                // own box does not block the end of the path.
                if (allBarrierLines.Count > 0)
                {
                    mergeAllBarrierLine.AddRange(allBarrierLines);
                }

                // Socket outlines are built at Z 0, so every barrier is moved to mapZ to lie on
                // the search plane.
                WaterLine.SetCurvesZ(mergeAllBarrierLine, mapZ);
                #region 算法准备
                MapDataInfo mapDataInfo2 = SafePath.SetMapData(mapDataInfo, mergeAllBarrierLine, false);
                // Searches with JPS from the start point to the socket centre over the map
                // carrying the merged barriers, passing 200 unchanged.
                List<AstirsLine> list = SafePath.GetPath(Doc, startPoint.UniteZ(mapZ), toPoint.UniteZ(mapZ), mapDataInfo2, 200, SearchType.JPS);
                #endregion

                List<Autodesk.Revit.DB.Line> boundaryLines1 = new List<Autodesk.Revit.DB.Line>();
                if (null != list && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        var start = item.Start;
                        var end = item.End;
                        var curve = Autodesk.Revit.DB.Line.CreateBound(start, end).UniteZ(mapZ);

                        Autodesk.Revit.DB.Line line = curve;
                        boundaryLines1.Add(line);
                    }


                    #region 计算连通所花费的路径 输出组线
                    //修补线条
                    WaterLine.SetLinesFirstAndlast(ref boundaryLines1, startPoint.UniteZ(mapZ), toPoint.UniteZ(mapZ));

                    #endregion
                    double length = 0;
                    // Only the last segment is tested. When both of its ends lie inside the socket
                    // outline, it is removed and i is reset so the next pass tests the new last
                    // one. Example: 4 lines with the last inside leaves 3 lines, i becomes 1, and
                    // the loop steps to 2, the new last. If every line is removed, i becomes -1,
                    // steps to 0, and the loop ends on the empty list.
                    for (int i = 0; i < boundaryLines1.Count; i++)
                    {
                        Autodesk.Revit.DB.Line item = boundaryLines1[i];
                        XYZ p1 = item.GetEndPoint(0).UniteZ(mapZ);
                        XYZ p2 = item.GetEndPoint(1).UniteZ(mapZ);
                        if (i == boundaryLines1.Count - 1 && p1.IsInPolygon(strokeCurves, false) && p2.IsInPolygon(strokeCurves, false))
                        {
                            boundaryLines1.RemoveAt(i);
                            i = Math.Max(boundaryLines1.Count - 2, -1);
                        }
                    }
                    foreach (var item in boundaryLines1)
                    {
                        length += item.Length;
                    }
                    List<Autodesk.Revit.DB.Curve> lists = WaterLine.GetCurvesByLines(boundaryLines1);
                    // Lines go to curves, through GetNormalCurves with 5, and back to lines, so
                    // the stored route is that helper's output rather than the raw search result.
                    List<Autodesk.Revit.DB.Line> cangku4s = WaterLine.GetLinesByCurves(lists.GetNormalCurves(5));
                    res = new LayoutRouteEntity(socketFam.Id, cangku4s);

                }
                else if (null != list)
                {
                    // An empty but non-null path shows a dialog with the socket Id and returns the
                    // empty entity. A null path reaches the same empty result without a message.
                    TaskDialog.Show("1", socketFam.Id + "========>count == 0");
                    return res;
                }
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }
            return res;
        }

        /// <summary>
        /// 计算家具  所有的障碍
        /// </summary>
        /// <param name="allSockets"></param>
        /// <param name="ignoreFam"></param>
        /// <param name="viewPlan"></param>
        /// <returns></returns>
        public List<Autodesk.Revit.DB.Line> CreateFamBarrierLines(List<FamilyInstance> allSockets, FamilyInstance ignoreFam, ViewPlan viewPlan)
        {
            // Holds one group of outline lines per socket. The groups are merged and then
            // flattened into a single returned list.
            List<List<Autodesk.Revit.DB.Line>> dxBoundaryLines = new List<List<Autodesk.Revit.DB.Line>>();
            for (int i = 0; i < allSockets.Count; i++)
            {

                var socketFam2 = allSockets[i];
                // Instances are compared by integer Id, so the ignored one is skipped even when a
                // different FamilyInstance object refers to it. A null ignoreFam keeps every
                // socket.
                if (ignoreFam != null && socketFam2.Id.IntegerValue == ignoreFam.Id.IntegerValue)
                {
                    continue;
                }
     
                BoundingBoxXYZ bbox2 = socketFam2.get_BoundingBox(viewPlan);
                // Outline is built at Z 0; callers move it to their own elevation.
                List<Autodesk.Revit.DB.Line> curves = bbox2.GetBoxBounds(0);
                List<Autodesk.Revit.DB.Line> curves3 = new List<Autodesk.Revit.DB.Line>();
                // Each box outline is offset by 100 mm, so the barrier lies that far outside the
                // instance.
                ElectricLine.CreateViaOffset(curves, JtUnitConversion.MmToFoot(100), true, ref curves3);
                dxBoundaryLines.Add(curves3);
            }
            // MergeGroups reshapes the grouped outlines in place before MergeCollection flattens
            // them.
            JtCurve.MergeGroups(ref dxBoundaryLines);

            return JtElementId.MergeCollection(dxBoundaryLines);
        }
        #endregion


        #region 首次绘制并行管线 待用修改版

        /// <summary>
        ///  延伸二段管壁
        /// </summary>
        /// <param name="longLine"></param>
        /// <param name="pdxFaceDirection"></param>
        /// <returns></returns>
        public Dictionary<int, Autodesk.Revit.DB.Line> ExtensionPDXLines(Autodesk.Revit.DB.Line longLine, XYZ pdxFaceDirection)
        {
            // Builds three lines. Key 1 is the wall line extended by 50 mm and moved 300 mm along
            // pdxFaceDirection. The other two connect the extended ends to the moved ends, giving
            // a U around the original line.
            Autodesk.Revit.DB.Line line = longLine.Copy();
            Autodesk.Revit.DB.Line expandLine = line.Extend(JtUnitConversion.MmToFoot(50), 0);//向两端延伸50
            Autodesk.Revit.DB.Line line2 = expandLine.Move(pdxFaceDirection, JtUnitConversion.MmToFoot(300));
            XYZ P1 = expandLine.GetEndPoint(0).UniteZ(0);
            XYZ P2 = expandLine.GetEndPoint(1).UniteZ(0);
            XYZ P3 = line2.GetEndPoint(0).UniteZ(0);
            XYZ P4 = line2.GetEndPoint(1).UniteZ(0);
            Autodesk.Revit.DB.Line line3 = Autodesk.Revit.DB.Line.CreateBound(P1, P3);
            Autodesk.Revit.DB.Line line4 = Autodesk.Revit.DB.Line.CreateBound(P2, P4);
            XYZ JTcenter = longLine.GetEvaluate();
            Dictionary<int, Autodesk.Revit.DB.Line> linesDir = new Dictionary<int, Autodesk.Revit.DB.Line>();
            linesDir.Add(1, line2);//位置1  设置存放 沿壁路径线
            // For a line along ±X (tolerance 0.1), the connector whose midpoint lies left of the
            // original midpoint gets key 0. Any other direction orders by Y, and the upper
            // connector gets key 0. Example: for a line from (0,0) to (10,0), the connectors sit
            // near X=0 and X=10, and the one near 0 is left of the centre at 5, so it becomes key
            // 0.
            if (CurveRelationUtil.IsXOrNegateX(longLine, 0.1))
            {
                if (line3.GetEvaluate().X < JTcenter.X) // 水平在墙左侧
                {
                    linesDir.Add(0, line3);
                    linesDir.Add(2, line4);
                }
                else
                {
                    linesDir.Add(0, line4);
                    linesDir.Add(2, line3);
                }
            }
            else
            {
                if (line3.GetEvaluate().Y > JTcenter.Y) // 垂直在墙上方
                {
                    linesDir.Add(0, line3);
                    linesDir.Add(2, line4);
                }
                else
                {
                    linesDir.Add(0, line4);
                    linesDir.Add(2, line3);
                }
            }
            return linesDir;
        }


        /// <summary>
        /// 计算墙内的连通路线
        /// </summary>
        /// <param name="viewPlan"></param>
        /// <param name="getRooms"></param>
        /// <param name="longLine"></param>
        /// <param name="pdxFam"></param>
        /// <param name="longLine2"></param>
        public List<Autodesk.Revit.DB.Curve> GetFeasibleCurves(
            ViewPlan viewPlan,
            List<Autodesk.Revit.DB.Architecture.Room> getRooms,
            Autodesk.Revit.DB.Line longLine, FamilyInstance pdxFam, Autodesk.Revit.DB.Line longLine2 = null)
        {

            // Stays empty if anything throws, since the exception is only shown.
            List<Autodesk.Revit.DB.Curve> newCurves = new List<Autodesk.Revit.DB.Curve>();
            try
            {
                // Starts from the instance's view bounding box outline at Z 0.
                List<Autodesk.Revit.DB.Curve> curves = WaterLine.GetCurvesByLines(pdxFam.get_BoundingBox(viewPlan).GetBoxBounds(0));
                WaterLine.SetCurvesZ(curves, 0);
                // With a second line, the outline is replaced by a quadrilateral: both lines are
                // extended by 160 mm and joined start to start and end to end. The two lines need
                // the same direction, or the joining edges cross.
                if (longLine2 != null)
                {
                    Autodesk.Revit.DB.Line line = longLine.Extend(JtUnitConversion.MmToFoot(160), 0);
                    Autodesk.Revit.DB.Line line4 = longLine2.Extend(JtUnitConversion.MmToFoot(160), 0);

                    var upLine = line.GetEndPoint(0);
                    var downLine = line.GetEndPoint(1);

                    var upLine2 = line4.GetEndPoint(0);
                    var downLine2 = line4.GetEndPoint(1);


                    var startEdge = Autodesk.Revit.DB.Line.CreateBound(upLine, upLine2);
                    var endEdge = Autodesk.Revit.DB.Line.CreateBound(downLine, downLine2);


                    curves.Clear();
                    curves.Add(startEdge);
                    curves.Add(endEdge);
                    curves.Add(line);
                    curves.Add(line4);
                }
                // Without a second line, the box outline is offset by 50 mm instead.
                if (longLine2 == null)
                {

                    List<Autodesk.Revit.DB.Curve> newCurves2 = new List<Autodesk.Revit.DB.Curve>();
                    ElectricLine.CreateViaOffset(curves, JtUnitConversion.MmToFoot(50), true, ref newCurves2);
                    curves = new List<Autodesk.Revit.DB.Curve>();
                    curves.AddRange(newCurves2);
                }

                // Outer bounds of the given rooms, passed through LinePrecision with 3.
                List<Autodesk.Revit.DB.Curve> cangku4PRoute = GetFeasibleRoute(getRooms, viewPlan, Doc, false);

                // Seed point 200 mm in front of the start of longLine along the instance's facing
                // orientation. RemovePartCurve1 places its temporary room here, so the loop
                // enclosing this point is the one returned.
                XYZ givePoint4 = (longLine.GetEndPoint(0) + pdxFam.FacingOrientation * JtUnitConversion.MmToFoot(200));

                List<Autodesk.Revit.DB.Curve> cangku4 = RemovePartCurve1(Doc, curves, cangku4PRoute, givePoint4, viewPlan.GenLevel);

                // If no room could be formed at the seed point, the raw union of the outline and
                // room bounds is used instead, flattened to Z 0.
                if (cangku4 == null || cangku4.Count == 0)
                {
                    cangku4 = new List<Autodesk.Revit.DB.Curve>();
                    cangku4.AddRange(curves);
                    cangku4.AddRange(cangku4PRoute);

                    List<Autodesk.Revit.DB.Curve> cc = ElectricLine.LinePrecision(cangku4, 3);

                    WaterLine.SetCurvesZ(cc, 0);
                    cangku4 = cc;
                }

                if (cangku4.Count > 0)
                {
                    newCurves.AddRange(cangku4);
                }
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }
            return newCurves;
        }

        /// <summary>
        /// 计算最大路线
        /// </summary>
        /// <param name="feasibleRoom"></param>
        /// <param name="viewPlan"></param>
        /// <param name="Doc"></param>
        /// <param name="ifFlag"></param>
        /// <returns></returns>
        public List<Autodesk.Revit.DB.Curve> GetFeasibleRoute(List<Autodesk.Revit.DB.Architecture.Room> feasibleRoom, ViewPlan viewPlan, Document Doc, bool ifFlag)
        {
            // Returns an empty list if computing the bounds throws. Note that the Doc parameter is
            // used here in place of the command's own Doc property.
            List<Autodesk.Revit.DB.Curve> newCurves = new List<Autodesk.Revit.DB.Curve>();
            try
            {
                List<Autodesk.Revit.DB.Curve> maxBounds = feasibleRoom.GetMaxBounds(Doc, viewPlan);
                List<Autodesk.Revit.DB.Curve> cangku4 = ElectricLine.LinePrecision(maxBounds, 3);
                newCurves.AddRange(cangku4);
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }
            return newCurves;
        }


        /// <summary>
        /// 将路线集  没限制房间  有限制房间概念  剪掉超出自身房间线条
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="faceLines"></param>
        /// <param name="roomCurves"></param>
        /// <param name="roomPoint"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public static List<Autodesk.Revit.DB.Curve> RemovePartCurve1(Document Doc, List<Autodesk.Revit.DB.Curve> faceLines, List<Autodesk.Revit.DB.Curve> roomCurves, XYZ roomPoint, Autodesk.Revit.DB.Level level)
        {
            // Any exception is swallowed and the list gathered so far, usually empty, is returned;
            // GetFeasibleCurves treats empty as failure and falls back.
            List<Autodesk.Revit.DB.Curve> newCurves = new List<Autodesk.Revit.DB.Curve>();
            try
            {
                List<Autodesk.Revit.DB.Curve> layoutRoute = new List<Autodesk.Revit.DB.Curve>();
                layoutRoute.AddRange(faceLines);
                layoutRoute.AddRange(roomCurves);


                // The combined face and room curves are split with SplitCurves before they become
                // room boundary lines.
                JtCurve.SplitCurves(ref layoutRoute, 0, true);
                // Every curve is shifted 46100 mm along +X, and the seed point by the same amount
                // so it keeps its place inside the loops. The room outline is shifted back by the
                // same distance, so results come out in the input coordinates.
                double l = JtUnitConversion.MmToFoot(46100);

                List<Autodesk.Revit.DB.Curve> newLines1 = layoutRoute.MoveCurves(XYZ.BasisX, l);
                CurveArray curveArr3 = new CurveArray();
                foreach (var item in newLines1)
                {
                    curveArr3.Append(item);
                }
                using (Transaction transaction = new Transaction(Doc, "创建房间得到边界"))
                {
                    transaction.Start();
                    transaction.HandleError();
                    // Boundary lines are drawn on the active view's sketch plane in the active
                    // view, so Doc.ActiveView must have a sketch plane.
                    ModelCurveArray modelCurveArr = Doc.Create.NewRoomBoundaryLines(Doc.ActiveView.SketchPlane, curveArr3, Doc.ActiveView);
                    XYZ direction = new XYZ(1, 0, 0);
                    // 房间放置的起始点
                    XYZ startPoint = roomPoint + direction * l;
                    Autodesk.Revit.DB.Architecture.Room room = Doc.Create.NewRoom(level, startPoint.GetUV());
                    // The room's boundary is read after this commit and before the cleanup
                    // transaction starts.
                    transaction.Commit();
                    List<Autodesk.Revit.DB.Curve> curvess = new List<Autodesk.Revit.DB.Curve>();
                    // All loops returned by GetCurve are flattened into one list, so any inner
                    // loop would be mixed with the outer one.
                    foreach (List<Autodesk.Revit.DB.Curve> curvesItem in room.GetCurve())
                    {
                        curvess.AddRange(curvesItem);
                    }
                    List<Autodesk.Revit.DB.Curve> newLines2 = curvess.MoveCurves(-XYZ.BasisX, l);

                    if (newLines2.Count > 0)
                    {
                        newCurves.AddRange(newLines2);
                    }
                    // A second run of the same transaction object deletes the temporary room and
                    // each boundary line it drew, leaving only the computed curves.
                    transaction.Start();
                    transaction.HandleError();
                    Doc.Delete(room.Id);
                    foreach (var item in modelCurveArr)
                    {
                        Element ele = item as Element;
                        Doc.Delete(ele.Id);
                    }
                    transaction.Commit();
                }
                return newCurves;
            }
            catch (Exception)
            {

            }
            return newCurves;
        }


        #endregion



        #region 读取保存数据

        public List<Autodesk.Revit.DB.Plumbing.Pipe> guanzis = new List<Autodesk.Revit.DB.Plumbing.Pipe>();
        /// <summary>
        /// 需要删除的所有实例集
        /// </summary>
        public List<Element> needDeteleInstance = new List<Element>();
        /// <summary>
        /// 需要绘制的管线集
        /// </summary>
        public List<Autodesk.Revit.DB.Plumbing.Pipe> pipeList = new List<Autodesk.Revit.DB.Plumbing.Pipe>();



        /// <summary>
        /// Appends one record per entity stored under FireControlPipingInformation, without
        /// clearing levelMsgsRe. Sub-items named levelId, pipeId and familyInstanceId fill the
        /// matching fields, and other names are ignored. A missing name leaves that field at its
        /// default, and a repeated name keeps the last value.
        /// </summary>
        public static void RevitDateGet(Document Doc, List<FireControlPipingInformation> levelMsgsRe)
        {
            ProjectInfo project;
            // Project data is read from the document's project information element.
            project = Doc.ProjectInformation;
            var v = "FireControlPipingInformation";
            var storedEntities = project.GetStoreDataEnitys(v);
            if (storedEntities.Count > 0)
            {
                foreach (var item in storedEntities)
                {
                    FireControlPipingInformation f = new FireControlPipingInformation();
                    foreach (var item2 in item.SubModelDatas)
                    {
                        // Names are matched with Equals, so case must agree exactly.
                        if (item2.ParameterName.Equals("levelId"))
                            f.levelId = item2.DateToStore;
                        else if (item2.ParameterName.Equals("pipeId"))
                            f.pipeId = item2.DateToStore;
                        else if (item2.ParameterName.Equals("familyInstanceId"))
                            f.familyInstanceId = item2.DateToStore;
                    }
                    levelMsgsRe.Add(f);
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// Plain holder of a line with its direction, a replacement line, a distance and a list of
    /// lines; it has no behaviour of its own.
    /// </summary>
    public class LineMessage
    {
        public Autodesk.Revit.DB.Line line { get; set; }
        public XYZ dir { get; set; }
        public Autodesk.Revit.DB.Line newLine { get; set; }
        /// <summary>
        ///  距离   图文    显示图文距离   消火栓间距离
        /// </summary>
        public double distance { get; set; }
        /// <summary>
        /// 将墙线更新为  给水栓与根线接口线  的接口线
        /// </summary>
        public List<Autodesk.Revit.DB.Line> lines { get; set; }
    }

    /// <summary>
    /// Plain holder linking a riser pipe to a count of occurrences and a list of lines.
    /// </summary>
    public class PipeMessage
    {
        /// <summary>
        /// 立管
        /// </summary>
        public Autodesk.Revit.DB.Plumbing.Pipe pipe { get; set; }
        /// <summary>
        /// 出现次数
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// 线数组
        /// </summary>
        public List<Autodesk.Revit.DB.Line> lines { get; set; }
    }
}
