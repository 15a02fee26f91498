/*
 * Trims room boundary curves against nearby parallel lines, builds connected Revit pipes along a
 * chain of lines, prunes a point-to-pipes map, and gathers geometry for stairs,
 * circle-versus-boundary tests and box-filtered elements. ProcessingLineEntity rewrites each
 * entity's RemainCurves in place. PipelineCreation and GetStairsCurve read the static Doc shared
 * through the base command. PipelineCreation opens its own transaction on Doc, so the caller must
 * not already hold one open. Lengths are in Revit's internal feet, and millimetre thresholds are
 * converted through MmToFoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;

using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Command;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Structure;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.funct;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class TestClass1 : YjBaseCommand
    {
       #region 处理线段
       
        /// <summary>
        /// Only the first curve in each RemainCurves list is used as the reference; lines from
        /// autoLines that are parallel to it and longer than 800 mm are candidates for trimming it.
        /// </summary>
        public void ProcessingLineEntity(List<Line> autoLines,ref List<RoomCurveAndWallEntity> roomCurveAndWallEntitys)
        {
            for (int i = 0; i < roomCurveAndWallEntitys.Count; i++)
            {
                // Entities with a null or empty RemainCurves list are skipped unchanged.
                if (roomCurveAndWallEntitys[i].RemainCurves != null && roomCurveAndWallEntitys[i].RemainCurves.Count>0)
                {
                    Curve FireHydrantCurve = roomCurveAndWallEntitys[i].RemainCurves.First();
                    if (FireHydrantCurve != null && FireHydrantCurve.GetLine() != null)
                    {

                            List<Line> selectLine = new List<Line>();
                            //找出所有之中的线
                            foreach (Line l in autoLines)
                            {
                                if (l.IsParallel(FireHydrantCurve.GetLine()))
                                {
                                    if (l.Length > JtUnitConversion.MmToFoot(800))
                                    {
                                        selectLine.Add(l);
                                    }
                                }
                            }
                            double distance = 0;//距离为 0
                            // The candidate lines are flattened to the reference curve's evaluated
                            // Z so the distance and overlap tests below compare them in one
                            // horizontal plane.
                            WaterLine.SetCurvesZ(selectLine, FireHydrantCurve.GetEvaluate().Z);
                            // The ref distance filled here is overwritten by each call in the loop
                            // below, so its value after this call is not used.
                            Line tempLine = WaterLine.GetNearLineByLine(FireHydrantCurve.GetLine(), selectLine, ref distance);//获取最近的线
                            tempLine = tempLine.UniteZ(FireHydrantCurve.GetEvaluate().Z);
                            // Each candidate closer than 350 mm can pass the test, but every pass
                            // moves the same nearest line (tempLine), and each one that overlaps
                            // clears RemainCurves again, so the last qualifying candidate decides
                            // the result.
                            for(int j = 0; j < selectLine.Count; j++)
                            {
                                XYZ direction = CurveRelationUtil.GetDirectionByParallelDoubleLine(selectLine[j], FireHydrantCurve.GetLine(), ref distance);//最近点到位置点
                                if (distance < JtUnitConversion.MmToFoot(350))
                                {
                                    // For example, a candidate 200 mm away gives distance of about
                                    // 0.656 ft, and tempLine is shifted by that much along the
                                    // returned direction.
                                    Line offsetLine = tempLine.Move(direction, distance);
                                    // The overlap is taken between the unshifted nearest line and
                                    // the reference curve; if it is null, the entity keeps its
                                    // curves unchanged.
                                    Line OverlappingCurve = tempLine.GetOverlappingCurve<Line>(FireHydrantCurve.GetLine());
                                    if (OverlappingCurve != null && OverlappingCurve.Origin!=null)
                                    {
                                        // The parts of the shifted line that lie outside the
                                        // reference curve replace the remaining curves.
                                        List<Line> NotOverlappingLine = offsetLine.GetNotOverlappingLine(FireHydrantCurve.GetLine());
                                        WaterLine.SetCurvesZ(NotOverlappingLine, FireHydrantCurve.GetEvaluate().Z);
                                        roomCurveAndWallEntitys[i].RemainCurves.Clear();
                                        for(int a = 0; a < NotOverlappingLine.Count; a++)
                                        {
                                            // Pieces of 1000 mm or less are dropped, so
                                            // RemainCurves can end up empty after being cleared.
                                            if (NotOverlappingLine[a].Length > JtUnitConversion.MmToFoot(1000))
                                            {
                                                roomCurveAndWallEntitys[i].RemainCurves.Add(NotOverlappingLine[a]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //所拿到的最近线 不重叠   错误
                                    }
                            }
                            }
                        
                    }
                }
            }
        }
       #endregion
       #region 管道创建
        /// <summary>
        /// Every created pipe copies the diameter, pipe type, system type and reference level of
        /// pipe; the first is joined to pipe and the last to nearPipe. New pipes and any tee-split
        /// middle pipes are appended to pipeList, and messages from the fitting calls are collected
        /// in catchMessage and userMessage.
        /// </summary>
        public static void PipelineCreation(List<Line> trueLineList,Pipe pipe,Pipe nearPipe,ref List<Pipe> pipeList,out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            double diameter = pipe.Diameter;
            ElementId pipeTypeId = pipe.GetMEPCurveType(Doc).Id;
            ElementId sysTypeId = pipe.GetMepSystemType(Doc).Id;
            // These reads come before the empty-list check, so pipe and its reference level
            // parameter must be valid even when no pipe is created.
            Level level = Doc.GetElement(pipe.GetParameter("参照标高").AsElementId()) as Level;
            if (trueLineList == null || trueLineList.Count == 0)
            {
                return;
            }
            using (Transaction transaction = new Transaction(Doc, "创建管道并连接"))
            {
                transaction.Start();
                List<Pipe> pipesCreat = new List<Pipe>();
                foreach (Line l in trueLineList)
                {
                    XYZ start = l.GetEndPoint(0);
                    XYZ end = l.GetEndPoint(1);
                    Pipe newPipe = Pipe.Create(Doc, sysTypeId, pipeTypeId, level.Id, start, end);
                    newPipe.UpdateMepCurveDiameter(diameter);
                    // The offset places each pipe 500 mm below the next level up; with the level
                    // at 0 and the top level at 3000 mm, the offset is 2500 mm above the level.
                    newPipe.GetParameter("偏移").Set(JtLevel.GetTopLevel(level, Doc).Elevation - level.Elevation - JtUnitConversion.MmToFoot(500));
                    pipesCreat.Add(newPipe);
                    pipeList.Add(newPipe);
                }
                // Regenerating makes the new pipes' geometry and connectors current before the
                // fittings below are placed.
                Doc.Regenerate();
                // With a single line, that pipe is both first and last and is joined to both pipe
                // and nearPipe.
                for (int i = 0; i < pipesCreat.Count; i++)
                {
                    // 第一根管道与 喷淋头连接 
                    if (pipesCreat[i].Id == pipesCreat.First().Id)
                    {
                        var firstElbow = WaterPipe.CreateElbowInstance(Doc, pipe, pipesCreat[i], out StringBuilder catchMsg, out StringBuilder userMsg);
                        if(catchMsg.Length > 0)
                        {
                            catchMessage.Append(catchMsg);
                        }
                        if(userMsg.Length > 0)
                        {
                            userMessage.Append(userMsg);
                        }
                    }
                    //最后一根管道和与框相邻直线的末端连接
                    if (pipesCreat[i].Id == pipesCreat.Last().Id)
                    {
                        // For a non-horizontal nearPipe, a tee is used when the new pipe's end Z
                        // lies strictly between nearPipe's end Zs; otherwise an elbow joins them
                        // at an end.
                        if (!nearPipe.IsHorizontal_Kz())
                        {
                            var nearpipeZ0 = (pipesCreat[i].GetCurve().GetLine().GetEndPoint(1).Z);
                            var nearpipeZ1= (nearPipe.GetCurve().GetLine().GetEndPoint(0).Z);
                            var nearpipeZ2 = (nearPipe.GetCurve().GetLine().GetEndPoint(1).Z);
                            if (nearpipeZ0 > nearpipeZ1 && nearpipeZ0 < nearpipeZ2 || nearpipeZ0 < nearpipeZ1 && nearpipeZ0 > nearpipeZ2)
                            {
                                MEPCurve MiddlePipe =null;
                                MEPCurve MainPipe = nearPipe;
                                MEPCurve BranchPipe = pipesCreat[i];

                                // NewTeeFitting splits MainPipe at the end point and returns the
                                // split-off piece through MiddlePipe, which is added to pipeList.
                                var middlePoint = NewTeeFitting(Doc, ref MainPipe, BranchPipe, ref MiddlePipe, pipesCreat[i].GetCurve().GetEndPoint(1));
                                pipeList.Add(MiddlePipe as Pipe);
                            }
                            else
                            {
                                var secondElbow = WaterPipe.CreateElbowInstance(Doc, nearPipe, pipesCreat[i], out StringBuilder catchMsg, out StringBuilder userMsg);
                                if (catchMsg.Length > 0)
                                {
                                    catchMessage.Append(catchMsg);
                                }
                                if (userMsg.Length > 0)
                                {
                                    userMessage.Append(userMsg);
                                }
                            }
                        }
                        else
                        {
                            // nearEnd holds end point 0 and nearStart holds end point 1; both are
                            // tested, so the naming does not change the result.
                            var nearToPoint = nearPipe.GetCurve().GetLine();
                            var nearEnd = nearToPoint.GetEndPoint(0);
                            var nearStart = nearToPoint.GetEndPoint(1);
                            // The 0.001 ft tolerance decides whether the new pipe meets nearPipe
                            // at one of its ends (elbow) or somewhere along it (tee).
                            if (pipesCreat[i].GetCurve().GetEndPoint(1).IsEqual(nearStart, 0.001) || pipesCreat[i].GetCurve().GetEndPoint(1).IsEqual(nearEnd, 0.001))
                            {
                                var secondElbow = WaterPipe.CreateElbowInstance(Doc, nearPipe, pipesCreat[i], out StringBuilder catchMsg, out StringBuilder userMsg);
                                if (catchMsg.Length > 0)
                                {
                                    catchMessage.Append(catchMsg);
                                }
                                if (userMsg.Length > 0)
                                {
                                    userMessage.Append(userMsg);
                                }
                            }
                            else//两边都要进行合并
                            {
                                MEPCurve MiddlePipe = null;
                                MEPCurve MainPipe = nearPipe;
                                MEPCurve BranchPipe = pipesCreat[i];

                                NewTeeFitting(Doc, ref MainPipe, BranchPipe, ref MiddlePipe, pipesCreat[i].GetCurve().GetEndPoint(1));
                                pipeList.Add(MiddlePipe as Pipe);
                            }
                        }              
                    }
                }
                // A second regeneration reflects the fittings added above before the pipes are
                // joined to one another.
                Doc.Regenerate();
                // Each pipe after the first gets an elbow with the pipe created just before it, in
                // the order of trueLineList, so consecutive lines are expected to meet end to end.
                for (int i = 0; i < pipesCreat.Count; i++)
                {
                    if (pipesCreat[i].Id == pipesCreat.First().Id)
                    {
                        continue;
                    }
                    var Elbow = WaterPipe.CreateElbowInstance(Doc, pipesCreat[i], pipesCreat[i - 1], out StringBuilder catchMsg, out StringBuilder userMsg);
                    if (catchMsg.Length > 0)
                        catchMessage.Append(catchMsg);
                    if (userMsg.Length > 0)
                        userMessage.Append(userMsg);
                }
                transaction.Commit();

            }

        }
        #endregion
        #region 绘制流向
        /// <summary>
        /// Removes every entry whose pipe list has fewer than two pipes, changing the dictionary in
        /// place.
        /// </summary>
        public void fanfa(ref Dictionary<XYZ, List<Pipe>> kvPointLine)
        {

            foreach (KeyValuePair<XYZ, List<Pipe>> kv in kvPointLine)
            {
                if (kv.Value.Count  < 2)
                {
                    // Removing an entry invalidates the running enumerator, so the method restarts
                    // itself on the changed dictionary and breaks out; recursion depth equals the
                    // number of removed entries.
                    kvPointLine.Remove(kv.Key);
                    //递归传参
                    fanfa(ref kvPointLine);
                    break;
                }
            }
        }
        #endregion
        #region 处理楼梯为轮廓线获取
        /// <summary>
        /// Returns the stairs path curves of all runs in the stair, concatenated run by run.
        /// </summary>
        public static List<Curve> GetStairsCurve(Stairs stair1)
        {
            List<Curve> curves = new List<Curve>();
            // Any exception is swallowed, and the curves gathered up to that point are returned,
            // possibly an empty list.
            try
            {
                List<ElementId> stairRunIds = stair1.GetStairsRuns().ToList();
                foreach (ElementId id in stairRunIds)
                {
                    StairsRun stairRun = YjBaseCommand.Doc.GetElement(id) as StairsRun;
                    //楼梯边界线获取
                    CurveLoop stairsPath = stairRun.GetStairsPath();
                    List<Curve> NCurves = new List<Curve>();
                    foreach (Curve curve in stairsPath)
                    {
                        NCurves.Add(curve);
                    }
                    curves.AddRange(NCurves);
                }
                return curves;
            }
            catch (Exception)
            {
            }
            return curves;
        }
        #endregion
        #region 判断圆弧是否和线段相交
        /// <summary>
        /// The arc is treated as a full circle by its center and radius; its start and end angles
        /// are not considered.
        /// </summary>
        public bool IsArcIntersectsLine(List<Curve> bounds, Arc arc)
        {
            double arcRadius = arc.Radius;
            XYZ center = arc.Center;
            bool tp = false;
            // A center inside the boundary polygon counts as intersecting, whatever the radius.
            if (center.IsInPolygon(bounds))
            {
                tp = true;
            }
            else
            {
                for (int i = 0; i < bounds.Count; i++)
                {
                    Line bx = bounds[i].GetLine();
                    //先判断点到线距离
                    var projectXYZ = center.GetProject(bx);
                    // For example, with a radius of 2 ft and a projected distance of 1.5 ft, the
                    // circle reaches the line and the test stops at the first such boundary.
                    if (projectXYZ.DistanceTo(center) < arcRadius)//说明相交
                    {
                        tp = true;
                        break;
                    }
                    //只判断中点跟起始点的距离是否大于半径
                    var Start = bx.GetEndPoint(0);
                    var End = bx.GetEndPoint(1);
                    // The distance from the nearer end point to the center is compared
                    // with the radius.
                    if (Start.DistanceTo(projectXYZ) < End.DistanceTo(projectXYZ))
                    {
                        if (Start.DistanceTo(center) < arcRadius)
                        {
                            tp = true;
                            break;
                        }
                    }
                    else
                    {
                        if (End.DistanceTo(center) < arcRadius)
                        {
                            tp = true;
                            break;
                        }
                    }
                }
            }
            // Returns false only when the center is outside and no boundary passed either distance
            // test.
            return tp;
        }
        #endregion
        #region 根据框选  获取里面的模型线
        /// <summary>
        /// 根据框选  获取里面的模型线
        /// </summary>
        public static List<Element> GetRoomElems(Element room, Document Doc, View view, double upOffset = 0, double bottomOffset = 0)
        {
            //1获取房间在立面视图的包围盒
            var rBox = room.get_BoundingBox(view);
            //2获取要开始的最低平面
            var floor = view.GenLevel;
            //3获取最低平面的高程  标高/平面是不可见的 //隔层楼高度是不同的
            double genlevel = floor.GetParameter("立面").AsDouble();
            //4构建外包框 
            XYZ minPoint = new XYZ(rBox.Min.X, rBox.Min.Y, genlevel - bottomOffset);// 上下偏移值--不是标高----复层式公寓----标高有偏差--根据偏差向上偏移一点袋子
            // With both offsets at 0, the box is a flat slab at the level elevation, spanning the
            // room's plan extents in this view.
            XYZ maxPoint = new XYZ(rBox.Max.X, rBox.Max.Y, genlevel + upOffset);
            Outline outline = new Outline(minPoint, maxPoint);
            //5进行筛选
            BoundingBoxIntersectsFilter bbioFilter = new BoundingBoxIntersectsFilter(outline);
            // The collector searches the whole document with no category filter, so any element
            // whose bounding box meets the outline is returned, which can include the room itself.
            FilteredElementCollector fc = new FilteredElementCollector(Doc);
            List<Element> selList = fc.WherePasses(bbioFilter).ToList<Element>();
            return selList;
        }
        #endregion
    }


}
