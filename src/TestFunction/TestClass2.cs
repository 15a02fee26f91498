/*
 * Works out pipe-shaft riser positions and several route boundaries in a Revit plan. It also holds
 * a test command that offsets a chain of picked curves and draws the result.
 * ReturnToRiserPointEntity filters the water-room polygons and reads the stored fire-hydrant
 * points, then calls NoAndLine once per shaft to get numbered points along three shaft walls and
 * maps those numbers to supply or waste systems. GetFeasibleCurves gets its outline from
 * RemovePartCurve1, which lets Revit compute a temporary room and then deletes it again. Doc and
 * UIDoc come from the YjBaseCommand base. RemovePartCurve1 and NoAndLine open their own
 * transactions, so they must be called while no other transaction is open; createLabel needs one
 * opened by its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;  
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Hlv;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Power;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.TubeWellPipes;
using ObnoRex.RevitCommon.Tool;
using RevitProjectInfo = ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using RevitEnum = ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// Manual mode means no transaction is opened for the command; every model change below starts
    /// its own Transaction or relies on the caller to have one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class TestClass2 : YjBaseCommand
    {
        /// <summary>
        /// Picks curves, joins them in pick order into a loop, offsets the loop by 110 mm and draws
        /// the result. It returns Succeeded even when the catch block ran, and cancelling the pick
        /// also ends in that catch.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Selection seclection = UIDoc.Selection;


                // Each picked element is turned into its curve by JtElement.GetCurve, so the list
                // keeps the order in which PickObjects returned the references.
                List<Curve> selCurve = seclection.PickObjects(ObjectType.Element, JtFilter.GetSelectFilter(RevitEnum.FilterType.Curve)).Select(x => JtElement.GetCurve(Doc.GetElement(x))).ToList();

                double L1 = 110;
                // CurveLoop.Append needs each curve to start where the previous one ended, so
                // picks made out of order or with gaps make Append throw and nothing is drawn.
                CurveLoop curveLoop = new CurveLoop();
                selCurve.ForEach(x => curveLoop.Append(x));
                // The normal passed to CreateViaOffset decides which side a positive distance goes
                // to, so using -Z instead of +Z puts the copy on the opposite side; 110 mm
                // converts to about 0.361 ft.
                List<Curve> extendCurve1 = CurveLoop.CreateViaOffset(curveLoop, JtUnitConversion.MmToFoot(L1), XYZ.BasisZ.Negate()).ToList();

                
                // The offset loop is drawn as green detail curves under the given name; the two
                // flags are passed through to ElectricCreateClass unchanged.
                ElectricCreateClass.CreateDetailCurve(Doc, extendCurve1, "配电箱扩线", new Color(0, 255, 0), false, true);
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }
            return Result.Succeeded;
        }


        #region  获取可用的线
        /// <summary>
        /// Builds the area a route may use around the family pdxFam. The rectangle comes either
        /// from two long lines or from the family's box, and RemovePartCurve1 then cuts it to the
        /// single region around a seed point. When that yields nothing, the raw rectangle is
        /// returned, rounded and flattened.
        /// </summary>
        public List<Curve> GetFeasibleCurves(ViewPlan viewPlan, List<Room> getRooms, Line longLine, FamilyInstance pdxFam, Line longLine2 = null)
        {
            List<Curve> curvesList = new List<Curve>();//-------最后承载需要的线的集合
            try
            {
                // The family's bounding box in this view becomes a closed rectangle of four lines.
                List<Curve> feasibleCurves = WaterLine.GetCurvesByLines(JtBoundingBoxXYZ.GetBoxBounds(pdxFam.get_BoundingBox(viewPlan), 0.0));

                // Everything is flattened to Z 0 so these lines lie in the same plane as the room
                // and seed point used later.
                WaterLine.SetCurvesZ(feasibleCurves, 0.0);

                if (longLine2 != null)
                {
                    // Both long lines are extended by 160 mm before they are joined.
                    Line moveLine = longLine.Extend(JtUnitConversion.MmToFoot(160.0));
                    Line moveLine2 = longLine2.Extend(JtUnitConversion.MmToFoot(160.0));


                    XYZ p1 = moveLine.GetEndPoint(0);
                    XYZ p2 = moveLine.GetEndPoint(1);

                    XYZ p3 = moveLine2.GetEndPoint(0);
                    XYZ p4 = moveLine2.GetEndPoint(1);

                    // Joining start to start and end to end closes a quadrilateral only when both
                    // lines point the same way; if they run in opposite directions, l1 and l2
                    // cross each other.
                    Line l1 = Line.CreateBound(p1, p3);
                    Line l2 = Line.CreateBound(p2, p4);

                    // In this branch the box rectangle is thrown away and the four lines built
                    // above replace it.
                    feasibleCurves.Clear();
                    feasibleCurves.Add(l1);
                    feasibleCurves.Add(l2);
                    feasibleCurves.Add(moveLine);
                    feasibleCurves.Add(moveLine2);
                }
                else if (longLine2 == null)
                {
                    List<Curve> list = new List<Curve>();
                    // Without a second line, the box rectangle is enlarged by 50 mm. The result
                    // collects in list and then replaces feasibleCurves.
                    ElectricLine.CreateViaOffset<Curve>(feasibleCurves, JtUnitConversion.MmToFoot(50.0), true, ref list);
                    feasibleCurves = new List<Curve>();
                    feasibleCurves.AddRange(list);
                }


                // rooms stays null, so RemovePartCurve1 only sees feasibleCurves and the fallback
                // below adds nothing from rooms.
                List<Curve> rooms = null;


                XYZ pdxDir = pdxFam.FacingOrientation;


                // The seed point lies 200 mm in front of longLine's start along the family's
                // facing direction. RemovePartCurve1 places a room at this point, so it has to
                // fall inside the region the curves enclose.
                XYZ point = longLine.GetEndPoint(0) + pdxDir * JtUnitConversion.MmToFoot(200);

                List<Curve> list5_ = RemovePartCurve1(ObnoRex.RevitCommon.Command.YjBaseCommand.Doc, feasibleCurves, rooms, point, viewPlan.GenLevel);

                List<Curve> removePartCurvesList = list5_;

                // The fallback runs when no room boundary came back, which includes the case where
                // RemovePartCurve1 hit an exception and returned its empty list. It then uses the
                // rectangle, rounded to 3 digits and flattened to Z 0.
                if (removePartCurvesList == null || removePartCurvesList.Count == 0)
                {
                    removePartCurvesList = new List<Curve>();

                    //以下为备份

                    removePartCurvesList.AddRange(feasibleCurves);
                    if (rooms != null && rooms.Count > 0)
                    {
                        removePartCurvesList.AddRange(rooms);
                    }

                    List<Curve> list2 = ElectricLine.LinePrecision(removePartCurvesList, 3);
                    WaterLine.SetCurvesZ(list2, 0.0);

                    removePartCurvesList = list2;
                }

                if (removePartCurvesList.Count > 0)
                {
                    curvesList.AddRange(removePartCurvesList);
                }

            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }
            // After an exception the list is returned empty, or with whatever was added before the
            // exception.
            return curvesList;
        }





        /// <summary>
        /// 去除多余边界获取最大边界,使用暂时属性线绘制边界     Area7
        /// </summary>
        /// <param name="faceLines">外墙边界</param>
        /// <param name="roomCurves">房间边界</param>
        /// <param name="roomPoint">沿线房间选择的位置点</param>
        public static List<Curve> RemovePartCurve1(Document Doc, List<Curve> faceLines, List<Curve> roomCurves, XYZ roomPoint, Level level)
        {
            // Gets the result by drawing the lines as temporary room boundary lines and letting
            // Revit compute a room at the point. It reads that room's boundary and then deletes
            // the room and the lines again.
            List<Curve> list = new List<Curve>();
            try
            {
                List<Curve> list2 = new List<Curve>();
                if (faceLines != null && faceLines.Count > 0)
                {
                    list2.AddRange(faceLines);
                }
                if (roomCurves != null)
                {
                    list2.AddRange(roomCurves);
                }
                // SplitCurves works on list2 in place (ref), so the boundary lines drawn below are
                // the split pieces.
                JtCurve.SplitCurves<Curve>(ref list2, 0.0, true);
                // Every curve is moved 46100 mm (about 151.25 ft) along +X before it is drawn, and
                // the room boundary is moved back by the same amount at the end, so the returned
                // curves sit at the input coordinates.
                double num = JtUnitConversion.MmToFoot(46100.0);
                List<Curve> list3 = JtCurve.MoveCurves<Curve>(list2, XYZ.BasisX, num);
                CurveArray curveArray = new CurveArray();
                foreach (Curve item in list3)
                {
                    curveArray.Append(item);
                }
                // The first commit must come before the boundary is read: Revit computes the
                // room's boundary only from committed geometry.
                using (Transaction transaction = new Transaction(Doc, "创建房间得到边界"))
                {
                    transaction.Start();
                    JtTransaction.HandleError(transaction, null);
                    // The lines go on the active view's sketch plane, so the active view must have
                    // one, as a plan view does.
                    ModelCurveArray modelCurveArray = Doc.Create.NewRoomBoundaryLines(Doc.ActiveView.SketchPlane, curveArray, Doc.ActiveView);
                    XYZ xyz = new XYZ(1.0, 0.0, 0.0);
                    // The seed point gets the same +X shift as the curves (xyz is the unit X
                    // vector), so it lands inside the moved region.
                    XYZ xyz2 = roomPoint + xyz * num;
                    Room room = Doc.Create.NewRoom(level, JtXYZ.GetUV(xyz2));
                    transaction.Commit();
                    List<Curve> list4 = new List<Curve>();
                    // Each loop that JtRoom.GetCurve returns is appended to one flat list, so
                    // inner loops come back mixed with the outer one.
                    foreach (List<Curve> current in JtRoom.GetCurve(room))
                    {
                        list4.AddRange(current);
                    }
                    List<Curve> list5 = JtCurve.MoveCurves<Curve>(list4, -XYZ.BasisX, num);
                    if (list5.Count > 0)
                    {
                        list.AddRange(list5);
                    }
                    // The same transaction is started again to delete the temporary room and every
                    // boundary line it created, which leaves no trace of them once it commits.
                    transaction.Start();
                    JtTransaction.HandleError(transaction, null);
                    Doc.Delete(room.Id);
                    foreach (object current2 in modelCurveArray)
                    {
                        Element element = current2 as Element;
                        Doc.Delete(element.Id);
                    }
                    transaction.Commit();
                }
            }
            catch (Exception)
            {
            }
            // Every exception is swallowed. The caller only sees an empty list, or the list as
            // filled before the failure.
            return list;
        }
        #endregion

        #region 获取loadType=1000的房间的可用区域
        /// <summary>
        /// 获取loadType=1000的房间的可用区域
        /// </summary>
        /// <param name="feasibleRoom">50类型房间的边界集合</param>
        /// <param name="viewPlan">目标视图</param>
        /// <param name="Doc"></param>
        /// <param name="ifFlag">是否旋转</param>
        /// <returns></returns>
        public List<Curve> GetFeasibleRoute(List<Room> feasibleRoom, ViewPlan viewPlan, Document Doc, bool ifFlag)
        {
            // Returns the combined outer boundary of the given rooms in viewPlan, rounded to 3
            // digits. It returns an empty list when an exception occurs, for example when
            // feasibleRoom is null.
            List<Curve> feasibleRoute = new List<Curve>();
            List<Curve> curveList1 = new List<Curve>();

            try
            {
                // Two dialogs, one with the room count and one with the view Id, appear on every
                // call before anything is computed.
                JtTaskDialog.Show(YjBaseCommand.TaskDialog, feasibleRoom.Count.ToString() + ";");
                JtTaskDialog.Show(YjBaseCommand.TaskDialog, viewPlan.Id?.ToString() + ";");

                // GetMaxBounds merges the rooms into their outer outline, and LinePrecision then
                // rounds it to 3 digits.
                List<Curve> maxBounds = JtRoom.GetMaxBounds(feasibleRoom, Doc, viewPlan);

                List<Curve> collection = ElectricLine.LinePrecision(maxBounds, 3);

                return collection;
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }
            // This line is reached only after an exception, because the try block returns
            // directly.
            return feasibleRoute;
        }
        #endregion

        #region 延伸预定义出的路线
        /// <summary>
        /// Builds a U of three lines in front of longLine: the line extended by 50 mm and moved 300
        /// mm along pdxFaceDirection, plus the two 300 mm sides that join it back. Keys 0, 1 and 2
        /// name side, far line, side.
        /// </summary>
        public Dictionary<int, Line> ExtensionPDXLines(Line longLine, XYZ pdxFaceDirection)
        {
            Line line = longLine.Copy();
            //外延50mm
            Line line2 = line.Extend(JtUnitConversion.MmToFoot(50.0));

            //在50mm+300mm
            Line line3 = line2.Move(pdxFaceDirection, JtUnitConversion.MmToFoot(300.0));
            // The side lines are flattened to Z 0 while line3 keeps the Z of longLine, so the
            // three lines share a plane only when longLine already lies at Z 0.
            XYZ startPoint = line2.GetEndPoint(0).UniteZ(0.0);
            XYZ endPoint = line2.GetEndPoint(1).UniteZ(0.0);
            //延长正好300mm
            XYZ startPoint2 = line3.GetEndPoint(0).UniteZ(0.0);
            XYZ endPoint2 = line3.GetEndPoint(1).UniteZ(0.0);
            // line4 joins the two start points and line5 the two end points; with line3 they form
            // a U that is open toward longLine.
            Line line4 = Line.CreateBound(startPoint, startPoint2);
            Line line5 = Line.CreateBound(endPoint, endPoint2);
            XYZ evaluate = longLine.GetEvaluate();
            Dictionary<int, Line> dictionary = new Dictionary<int, Line>();
            // Key 1 is always the moved line; the code below only decides which side gets key 0.
            dictionary.Add(1, line3);
            // For a line along X, the side whose point has the smaller X gets key 0; otherwise the
            // side with the larger Y does. Example: longLine from (0,0) to (10,0) ft has its point
            // at X 5, and line4 near X 0 gives 0 < 5, so line4 is 0 and line5 is 2.
            if (longLine.IsXOrNegateX())
            {
                if (line4.GetEvaluate().X < evaluate.X)
                {
                    dictionary.Add(0, line4);
                    dictionary.Add(2, line5);
                }
                else
                {
                    dictionary.Add(0, line5);
                    dictionary.Add(2, line4);
                }
            }
            else if (line4.GetEvaluate().Y > evaluate.Y)
            {
                dictionary.Add(0, line4);
                dictionary.Add(2, line5);
            }
            else
            {
                dictionary.Add(0, line5);
                dictionary.Add(2, line4);
            }
            return dictionary;
        }
        #endregion

        #region 获取初始的路线集合并根据房间获取每个房间相应类别的初始化路线
        public LayoutRouteEntity GetForwardInitialRoute2(ViewPlan viewPlan, FamilyInstance socketFam, XYZ point, List<FamilyInstance> allSockets,
            MapDataInfo mapDataInfo, List<Curve> newCurves, double mapZ)
        {
            // Finds a grid path from point to the centre of socketFam's box at height mapZ and
            // trims the end that lies inside the box. It returns the path with the socket's Id, or
            // a default entity when no path exists.
            LayoutRouteEntity layoutRouteEntity = new LayoutRouteEntity();
            try
            {
                List<Curve> curves = new List<Curve>();
                // SafePath works on this separate list, not on newCurves itself.
                curves.AddRange(newCurves);

                var c = socketFam.get_BoundingBox(viewPlan);
                // The box centre is the path target, and the box outline at mapZ becomes the
                // polygon used to trim the path's tail.
                XYZ xyz = c.GetCenterPoint();
                List<Curve> list = WaterLine.GetCurvesByLines(c.GetBoxBounds(mapZ));
                Room room = socketFam.Room;
                XYZ startP = point;


                // The map is built from the boundary curves with the value 200, and the same value
                // is passed to GetPath so both use the same map settings.
                MapDataInfo info = SafePath.GetMapData(ObnoRex.RevitCommon.Command.YjBaseCommand.Doc, viewPlan, curves, 200, null);

                List<AstirsLine> list3 = SafePath.GetPath(ObnoRex.RevitCommon.Command.YjBaseCommand.Doc, startP.UniteZ(mapZ), xyz.UniteZ(mapZ), info, 200);

                List<Line> list4 = new List<Line>();
                if (list3 != null && list3.Count > 0)
                {
                    foreach (AstirsLine astirsLine in list3)
                    {
                        XYZ start = astirsLine.Start;
                        XYZ end = astirsLine.End;
                        Line line = Line.CreateBound(start, end).UniteZ(mapZ);
                        list4.Add(line);
                    }

                    // SetLinesFirstAndlast receives the same start and end used for the search.
                    WaterLine.SetLinesFirstAndlast(ref list4, startP.UniteZ(mapZ), xyz.UniteZ(mapZ));

                    // Only the last segment is tested. When both its ends lie inside the box, it
                    // is removed and i is set to Count-2, so the loop's i++ lands on the new last
                    // segment and tests it too. Example: with 5 segments where the last two are
                    // inside, index 4 is removed, i becomes 2 and then 3, index 3 is removed and
                    // the loop ends.
                    for (int i = 0; i < list4.Count; i++)
                    {
                        Line temp = list4[i];
                        XYZ startPoint = temp.GetEndPoint(0).UniteZ(mapZ);
                        XYZ endPoint = temp.GetEndPoint(1).UniteZ(mapZ);

                        if (i == list4.Count - 1 && startPoint.IsInPolygon(list) && endPoint.IsInPolygon(list))
                        {
                            list4.RemoveAt(i);
                            i = list4.Count - 2;
                        }
                    }

                    double length2 = 0.0;
                    foreach (Line temp in list4)
                    {
                        length2 += temp.Length;
                    }

                    List<Curve> curves2 = WaterLine.GetCurvesByLines(list4);

                    // GetNormalCurves(5) is applied to the trimmed path before it is stored as
                    // lines under the socket's Id.
                    List<Line> list5 = WaterLine.GetLinesByCurves(curves2.GetNormalCurves(5));
                    layoutRouteEntity = new LayoutRouteEntity(socketFam.Id, list5);
                }
                else if (list3 == null)
                {
                    ElectricCreateClass.CreateDetailCurve(ObnoRex.RevitCommon.Command.YjBaseCommand.Doc, curves, "边界", new Color(0, 255, 0), false, true);

                    Line line = Line.CreateBound(startP.UniteZ(mapZ), xyz.UniteZ(mapZ));
                    Autodesk.Revit.UI.TaskDialog.Show("1", socketFam.Id?.ToString() + "没有路线");
                }
                else
                {
                    // An empty but non-null path shows a different dialog and also returns the
                    // default entity.
                    Autodesk.Revit.UI.TaskDialog.Show("1", socketFam.Id?.ToString() + "========>count == 0");
                }
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }
            return layoutRouteEntity;
        }

        #endregion

        /// <summary>
        /// Turns every socket except ignoreFam into a box outline grown by 100 mm, merges the
        /// groups of lines with a 0.001 tolerance and returns them as one flat list. Ids are
        /// compared by IntegerValue, and a null ignoreFam keeps every socket.
        /// </summary>
        public List<Line> CreateFamBarrierLines(List<FamilyInstance> allSockets, FamilyInstance ignoreFam, ViewPlan viewPlan)
        {
            List<List<Line>> list = new List<List<Line>>();
            int i = 0;
            while (i < allSockets.Count)
            {
                FamilyInstance familyInstance = allSockets[i];
                if (ignoreFam == null || familyInstance.Id.IntegerValue != ignoreFam.Id.IntegerValue)
                {
                    BoundingBoxXYZ box = familyInstance.get_BoundingBox(viewPlan);

                    List<Line> boxBounds = box.GetBoxBounds(0.0);
                    List<Line> list2 = new List<Line>();
                    ElectricLine.CreateViaOffset<Line>(boxBounds, JtUnitConversion.MmToFoot(100.0), true, ref list2);
                    list.Add(list2);
                }
                i++;
            }
            // MergeGroups changes list in place (ref) before MergeCollection flattens it.
            JtCurve.MergeGroups<Line>(ref list, 0.001, null);
            return JtElementId.MergeCollection<Line>(list);
        }


        /// <summary>
        /// For each water shaft it returns numbered riser points with their system name, spacing,
        /// shaft Id and any fire hydrant found in the shaft. Problems go into errorMessage and, for
        /// user-facing ones, userMessage.
        /// </summary>
        public static List<List<TestClass1.PointRelatedInformation>> ReturnToRiserPointEntity(Document Doc, List<RevitProjectInfo.DFWaterRoomPartitionInfo> selectWaterRoomPartitionInfos, List<RouteGenerationInfo> waterRoomPolygons, out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            List<List<TestClass1.PointRelatedInformation>> allResult = new List<List<TestClass1.PointRelatedInformation>>();

            // Without partitions, only the message is written and an empty result is returned.
            if (selectWaterRoomPartitionInfos == null || selectWaterRoomPartitionInfos.Count == 0)
            {
                errorMessage.AddLine("该项目没有分区信息，请检查");
            }
            else
            {
                // The stopwatch times only the polygon filter.
                StopWatchUtil.Start();
                // The parameter is reassigned with the polygons filtered for the major "水"; the
                // caller's variable still refers to its own list.
                waterRoomPolygons = GetWaterRoomPolygons.GetWaterRoomPolygonsByMajor(waterRoomPolygons, "水");
                StopWatchUtil.Stop();
                if (waterRoomPolygons == null || waterRoomPolygons.Count == 0)
                {
                    errorMessage.AddLine("获取管井分割区域失败");
                    userMessage.AddLine("获取管井分割区域失败");
                }
                else
                {

                    #region 给水消火栓的坐标
                    List<RevitProjectInfo.AutoPlaceFireHydrantEntity> modelInfoEntities = new List<RevitProjectInfo.AutoPlaceFireHydrantEntity>();

                    // RevitDateGet fills modelInfoEntities with the fire-hydrant data stored in
                    // the document.
                    StoreDateInfoRepair.RevitDateGet<RevitProjectInfo.AutoPlaceFireHydrantEntity>(Doc, modelInfoEntities);


                    List<XYZ> firehydrantPoints = new List<XYZ>();
                    if (modelInfoEntities != null && modelInfoEntities.Count > 0)
                    {
                        foreach (RevitProjectInfo.AutoPlaceFireHydrantEntity revitData in modelInfoEntities)
                        {
                            foreach (RevitProjectInfo.FireHydrantXyzEntity model in revitData.XyzAndSystem)
                            {
                                // Points are flattened to Z 0 before the IsContains check, so
                                // hydrants that differ only in height are kept once.
                                XYZ tempPointO = model.XYZ;
                                tempPointO = tempPointO.UniteZ(0.0);
                                if (firehydrantPoints.IsContains(tempPointO))
                                {
                                    continue;
                                }
                                firehydrantPoints.Add(tempPointO);
                            }
                        }
                    }
                    #endregion

                    // Each polygon yields one inner list. Polygons that produce no points are left
                    // out, so outer indexes need not match waterRoomPolygons.
                    foreach (RouteGenerationInfo item in waterRoomPolygons)//用水区域分割多边形
                    {
                        List<TestClass1.PointRelatedInformation> singleWaterResult = new List<TestClass1.PointRelatedInformation>();
                        Dictionary<Room, List<Curve>> roomDic = new Dictionary<Room, List<Curve>>();
                        roomDic.Add(item.waterRoom, item.resultCurve);
                        #region 管井
                        // The shaft room's boundary loops merge into one list, which HandleCurves
                        // then processes. This list is the shaft outline for NoAndLine and for the
                        // hydrant test below.
                        List<Curve> mulMillUpList = JtElementId.MergeCollection<Curve>(item.waterRoom.GetCurve());
                        ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves<Curve>(mulMillUpList);
                        bool isOK = true;

                        // The room's first door anchors the walk along the walls; a room without
                        // doors makes First throw. The hydrant argument is null, so NoAndLine uses
                        // its 700 mm default trim.
                        Dictionary<int, XYZ> XYZParpa = NoAndLine(Doc, item.waterRoom.GetDoors(Doc).First(), item.resultCurve, mulMillUpList, null, ref errorMessage, ref isOK);//获取管道位置坐标

                        // Sorting by key means points are handled in wall-walk order 1, 2, 3 and
                        // so on.
                        XYZParpa = XYZParpa.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);

                        #region 获得垂直相邻管井关系
                        Room currentRoom = item.waterRoom;
                        XYZ currentRoomPoint = currentRoom.GetPoint();
                        List<Room> nextOrPreRooms = JtRoom.GetVerticalRooms(Doc, currentRoomPoint);
                        int posi = 0;
                        // posi counts the non-"废水" partitions whose waterRoomId is one of the
                        // rooms found vertically at this room's point. The inner break ensures
                        // each partition is counted at most once.
                        foreach (RevitProjectInfo.DFWaterRoomPartitionInfo reomPatition in selectWaterRoomPartitionInfos)
                        {
                            if (reomPatition.supplyMode.Contains("废水"))
                            {
                                continue;
                            }
                            else
                            {
                                bool isOk = false;
                                foreach (Room room in nextOrPreRooms)
                                {
                                    ElementId id = new ElementId(reomPatition.waterRoomId);
                                    if (id == room.Id)
                                    {
                                        isOk = true;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                if (isOk)
                                {
                                    posi++;
                                }
                            }
                        }
                        // Example: with 3 matching partitions, subscript is 4. Keys 1 to 3 become
                        // J1 to J3 supply at 70 mm, key 4 becomes the waste pipe at 75 mm, and
                        // keys 5 and above get no pipePoint and are dropped.
                        int subscript = posi + 1;
                        #endregion

                        foreach (KeyValuePair<int, XYZ> keyValue in XYZParpa)
                        {
                            TestClass1.PointRelatedInformation result = new TestClass1.PointRelatedInformation();
                            if (keyValue.Key < subscript)
                            {
                                result.pipePoint = keyValue.Value;
                                result.systemType = "J" + keyValue.Key.ToString() + "区给水";
                                result.pipeDistance = 70.0.MmToFoot();
                                result.tubeWellId = item.waterRoom.Id;


                            }
                            else if (keyValue.Key == subscript)
                            {
                                result.pipePoint = keyValue.Value;
                                result.systemType = "FS废水";
                                result.pipeDistance = 75.0.MmToFoot();
                                result.tubeWellId = item.waterRoom.Id;
                            }
                            // Only results given a pipePoint above, meaning keys up to subscript,
                            // reach the output.
                            if (result != null && result.pipePoint != null)
                            {
                                XYZ pointHydrant = null;
                                if (firehydrantPoints != null && firehydrantPoints.Count > 0)
                                {
                                    foreach (XYZ hydrantPoint in firehydrantPoints)
                                    {
                                        // The hydrant point is lifted to the height of the
                                        // outline's first curve so the polygon test works in one
                                        // plane. The first hydrant inside the shaft wins, and null
                                        // is stored when none is inside.
                                        if (hydrantPoint.UniteZ(mulMillUpList.First().GetEvaluate().Z).IsInPolygon(mulMillUpList, false))
                                        {
                                            pointHydrant = hydrantPoint;
                                            break;
                                        }
                                    }
                                }
                                result.fireHydrantPoint = pointHydrant;
                                singleWaterResult.Add(result);
                            }
                        }
                        #endregion
                        if (singleWaterResult != null && singleWaterResult.Count > 0)
                        {
                            allResult.Add(singleWaterResult);
                        }
                    }
                }
            }

            return allResult;
        }


        /// <summary>
        /// Walks three shaft walls starting from the door and places points at fixed pitch along
        /// each wall, offset into the shaft. Keys run 1, 2, 3… across all walls. Returns an empty
        /// dictionary when the walls cannot be resolved, with the reason appended to problem.
        /// </summary>
        public static Dictionary<int, XYZ> NoAndLine(Document Doc, FamilyInstance door, List<Curve> curves, List<Curve> roomcurveList, XYZ fireHydrantPipe, ref StringBuilder problem, ref bool isOK)
        {
            // The document must contain a pipe type and a system type whose names contain these
            // texts. Otherwise FirstOrDefault yields null and the Id access at Pipe.Create throws.
            List<MEPCurveType> all = TubePipes.AllPipeType(RevitEnum.ProfessionType.Water, Doc);
            List<MEPSystemType> allTypes = TubePipes.AllSystemType(WaterSystemType.SupplyWaterSystem, Doc);
            MEPCurveType waterType = all.Where(x => x.Name.Contains("镀锌钢")).FirstOrDefault();
            MEPSystemType systemType = allTypes.Where(x => x.Name.Contains("J4区给水")).FirstOrDefault();
            Pipe item = null;
            using (Transaction transaction = new Transaction(Doc, "创建管道后回滚"))
            {
                transaction.Start();
                // A temporary 3 ft vertical pipe at fixed coordinates on the active view's level
                // serves only to read the outer size that Revit gives a pipe of this type at
                // diameter 70.
                XYZ start = new XYZ(1.0, 1.0, 0.0);
                XYZ end = new XYZ(1.0, 1.0, 3.0);
                item = Pipe.Create(Doc, systemType.Id, waterType.Id, Doc.ActiveView.GenLevel.Id, start, end);
                item.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(70.0));
                transaction.Commit();
            }
            // The outer size is read after the commit so Revit has already recalculated it.
            // disanceT, in feet, drives all spacing below.
            double disanceT = item.GetParameter("外径").AsDouble();
            // A second transaction deletes the temporary pipe, so the model ends unchanged.
            using (Transaction transaction = new Transaction(Doc, "创建管道后回滚"))
            {
                transaction.Start();
                Doc.Delete(item.Id);
                transaction.Commit();
            }
            Dictionary<int, Line> pdxAndLines2 = new Dictionary<int, Line>();
            Dictionary<int, XYZ> pdxAndLines = new Dictionary<int, XYZ>();
            List<Line> oLineDataindex = new List<Line>();


            #region 管线
            foreach (Curve item4 in curves)
            {
                oLineDataindex.Add(item4.GetLine());
            }
            #endregion

            #region 门
            XYZ xyz_0 = door.GetPoint();
            #endregion

            #region 房间线
            List<Line> roomcurveLine = new List<Line>();
            foreach (Curve item4 in roomcurveList)
            {
                roomcurveLine.Add(item4.GetLine());
            }
            #endregion


            // The shaft wall nearest the door point is taken as the door wall and removed from the
            // walls left to walk.
            Line nexnline = TubePipes.GetNearLine(xyz_0, roomcurveLine);
           

            for (int i = 0; i < roomcurveLine.Count; i++)
            {
                if (JtCurve.IsEqual(roomcurveLine[i], nexnline, 0.01) == true)
                {
                    roomcurveLine.Remove(roomcurveLine[i]);
                    continue;
                }
            }


            XYZ xyz_0_j = nexnline.GetEndPoint(0);
            XYZ xyz_1_j = nexnline.GetEndPoint(1);

            List<Line> oDataindex_l_new = new List<Line>();
            XYZ xyz_dirct_j = nexnline.Direction;
            double myD0_j = double.MaxValue;

            
            //需要连接门的管线
            foreach (Line oLine in oLineDataindex)
            {
                XYZ lineStart = oLine.GetEndPoint(0);
                XYZ lineEnd = oLine.GetEndPoint(1);
                // A route line qualifies when either of its ends meets either end of the door wall
                // within 0.001.
                if (JtXYZ.IsEqual(xyz_0_j, lineStart, 0.001) || JtXYZ.IsEqual(xyz_0_j, lineEnd, 0.001) || JtXYZ.IsEqual(xyz_1_j, lineStart, 0.001) || JtXYZ.IsEqual(xyz_1_j, lineEnd, 0.001))
                {
                    oDataindex_l_new.Add(oLine);
                }
            }

            Line nextMyLine = null;
            if (oDataindex_l_new.Count > 0)
            {
                // Of those lines, the one that is also a shaft wall (0.01 tolerance) becomes the
                // first wall of the walk. With no break, the last match in the list wins.
                foreach (Line l in oDataindex_l_new)
                {
                    bool isOkC = false;
                    foreach (Line ll in roomcurveLine)
                    {
                        if (JtCurve.IsEqual(l, ll, 0.01) == true)
                        {
                            isOkC = true;
                            break;
                        }
                    }
                    if (isOkC == true)
                    {
                        nextMyLine = l;
                    }
                }
               
            }
            else
            {
                problem.Append("没有找到门旁边的线");
            }

            // Without that first wall, the problem is recorded and an empty dictionary is
            // returned, which gives the caller no points for this shaft.
            if (nextMyLine == null)
            {
                problem.AddLine("该管井对应的管井先和管井门有问题，请检查");
                return pdxAndLines;
            }



            #region      找管井门位置   管井先位置    这里很重要
            XYZ xyz_0_g = nextMyLine.GetEndPoint(0);
            XYZ xyz_1_g = nextMyLine.GetEndPoint(1);
            XYZ xyz_door = door.GetPoint();
            // The line is rebuilt to start at the end nearer the door. In both branches xyz_0_g
            // ends up as the far end, the corner where the next wall must begin.
            if (xyz_door.DistanceTo(xyz_0_g) > xyz_door.DistanceTo(xyz_1_g))
            {
                nextMyLine = Line.CreateBound(xyz_1_g, xyz_0_g);
                xyz_1_g = xyz_0_g;
            }
            else
            {
                nextMyLine = Line.CreateBound(xyz_0_g, xyz_1_g);
                xyz_0_g = xyz_1_g;
            }
            #endregion

            #region 获取管井
            for (int i = 0; i < roomcurveLine.Count; i++)
            {
                bool f = JtCurve.IsEqual(roomcurveLine[i], nextMyLine, 0.01);
                if (f == true)
                {
                    roomcurveLine.Remove(roomcurveLine[i]);
                }
            }

            Line jj = null;//存储相对应的房间线

            XYZ o_h = null;
            // jj is the remaining wall that touches the far corner, and o_h is its other end,
            // where the third wall has to start.
            foreach (Line l in roomcurveLine)
            {
                XYZ xyz0 = l.GetEndPoint(0);
                XYZ xyz1 = l.GetEndPoint(1);
                if (JtXYZ.IsEqual(xyz_0_g, xyz0, 0.001) == true)
                {
                    jj = l;
                    o_h = xyz1;
                    break;
                }
                else if (JtXYZ.IsEqual(xyz_0_g, xyz1, 0.001) == true)
                {
                    jj = l;
                    o_h = xyz0;
                    break;
                }
            }
            // jj must have been found; if no wall touches the far corner, jj is null here and
            // GetEndPoint throws. It is then rebuilt to start at the far corner.
            XYZ xyz0_jj = jj.GetEndPoint(0);
            XYZ xyz1_jj = jj.GetEndPoint(1);
            if (JtXYZ.IsEqual(xyz0_jj, xyz_0_g, 0.001) == true)
            {
                jj = Line.CreateBound(xyz0_jj, xyz1_jj);
            }
            else
            {
                jj = Line.CreateBound(xyz1_jj, xyz0_jj);
            }
            for (int i = 0; i < roomcurveLine.Count; i++)
            {
                bool f = JtCurve.IsEqual(roomcurveLine[i], jj, 0.01);
                if (f == true)
                {
                    roomcurveLine.Remove(roomcurveLine[i]);
                }
            }


            Line n = null;
            if (roomcurveLine != null)
            {
                // Exactly one wall must be left after removing the three above, as in a
                // four-walled shaft. It is oriented to start at o_h. Any other count leaves n
                // null, records the problem and later yields no points.
                if (roomcurveLine.Count == 1)
                {
                    n = roomcurveLine.First();
                    XYZ xyz0T = n.GetEndPoint(0);
                    XYZ xyz1T = n.GetEndPoint(1);
                    if (JtXYZ.IsEqual(xyz0T, o_h, 0.001) == true)
                    {
                        n = Line.CreateBound(xyz0T, xyz1T);
                    }
                    else
                    {
                        n = Line.CreateBound(xyz1T, xyz0T);
                    }
                }
                else
                {
                    problem.Append("获取线时判断有误");
                }
            }
            else
            {
                problem.Append("获取线时判断有误");
            }

            // Keys 1, 2 and 3 hold first wall, back wall and last wall, each pointing along the
            // walk away from the door.
            if (nextMyLine != null && jj != null && n != null)//管井
            {
                pdxAndLines2.Add(1, nextMyLine);
                pdxAndLines2.Add(2, jj);
                pdxAndLines2.Add(3, n);
            }
            #endregion


#region 排序   
            // When the first wall is longer than the back wall, it is shortened by T from its door
            // end. Example: a 1500 mm first wall and 800 mm back wall with no hydrant keep the
            // last 800 mm, starting 700 mm from the door corner.
            if (n != null && nextMyLine.Length > jj.Length)
            {
                Line tempLine = null;
                Dictionary<int, Line> temp = new Dictionary<int, Line>();
                foreach (KeyValuePair<int, Line> pair in pdxAndLines2)
                {
                    XYZ door_T = nextMyLine.GetEndPoint(0);
                    double T = 0;
                    if (fireHydrantPipe != null)
                    {
                        XYZ firehydrant_T = fireHydrantPipe;
                        XYZ luxiangcuxianjiaojiaodian_T = nextMyLine.Project(firehydrant_T).XYZPoint;
                        if (luxiangcuxianjiaojiaodian_T != null)
                        {
                            // isOK is cleared whenever a hydrant is given and its projection onto
                            // the first wall yields a point.
                            isOK = false;
                        }
                        // T is 750 mm when a hydrant point lies within 200 mm of the first wall's
                        // door end, and 700 mm otherwise or when no hydrant is given.
                        if (door_T.DistanceTo(firehydrant_T) < ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(200) == true)
                        {
                            T = 750.0.MmToFoot();
                        }
                        else
                        {
                            T = 700.0.MmToFoot();
                        }
                    }
                    else
                    {
                        T = 700.0.MmToFoot();
                    }
                    if (pair.Key == 1)
                    {
                        XYZ ltxyzDir = pair.Value.Direction;
                        XYZ p = pair.Value.GetEndPoint(0) + T * ltxyzDir;
                        tempLine = Line.CreateBound(p, pair.Value.GetEndPoint(1));
                    }
                    else
                    {
                        temp.Add(pair.Key, pair.Value);
                    }
                }
                // The dictionary is rebuilt with key 1 added last; the sort below puts the keys
                // back into the order 1, 2, 3.
                pdxAndLines2.Clear();
                foreach (KeyValuePair<int, Line> pair in temp)
                {
                    pdxAndLines2.Add(pair.Key, pair.Value);
                }
                pdxAndLines2.Add(1, tempLine);
            }

            pdxAndLines2 = pdxAndLines2.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
#endregion

            // pointIndex is not reset per wall, so keys run on from one wall to the next without
            // gaps.
            int pointIndex = 1;
            bool sFlag = true;
#region 排水管
            foreach (Line value in pdxAndLines2.Values)
            {
                XYZ dir = value.Direction;
                XYZ evaluate = value.GetEvaluate();
                XYZ p = door.GetPoint();
                XYZ b2 = p + 10 * dir;
                Line l = Line.CreateBound(p, b2);
                l.MakeUnbound();

                // The line through the door runs parallel to the wall, so projecting the wall's
                // midpoint onto it gives the foot of a perpendicular. dir2 therefore points from
                // the wall toward the door's side, into the shaft. A wall passing through the door
                // point would give a zero-length line here, and CreateBound would throw.
                XYZ startPlace = l.Project(evaluate).XYZPoint;//紧贴墙的  设备的点
                XYZ startPoint = value.GetEndPoint(0);
                XYZ end = value.GetEndPoint(1);
                // Pipe centres sit half the outer size plus 80 mm off the wall, and one pitch is
                // the full outer size plus 80 mm. num2 is the most pitches that fit in the wall's
                // length.
                double num = disanceT / 2.0 + 80.0.MmToFoot();
                double initialNum = 0;
                XYZ dir2 = Line.CreateBound(evaluate, startPlace).Direction;
                int num2 = (int)(value.Length / (disanceT + 80.0.MmToFoot()));
                XYZ startPlaceTemp = startPoint + num * dir2;
                // The clearance kept before the wall's end is the outer size plus 230 mm, but only
                // half the size plus 80 mm on the last wall n.
                double near_move = disanceT + 80.0.MmToFoot() + 150.0.MmToFoot();
                if (JtXYZ.IsEqual(JtCurve.GetEvaluate(value), JtCurve.GetEvaluate(n), 0.001) == true)
                {
                    near_move = disanceT / 2.0 + 80.0.MmToFoot();
                }
                int index = 0;
                // Example with an 80 mm outer size on a 1000 mm wall: 6 slots, an offset of 120 mm
                // and an end clearance of 310 mm. The point at 0 is within 100 mm of the start and
                // is skipped. Points at 120, 280, 440 and 600 mm are recorded; the one at 760 mm
                // is about 268 mm from the end, which stops the loop.
                for (int temp = 0; temp < num2; temp++)
                {
                    XYZ p2 = startPlaceTemp + initialNum * dir;
                    // A skipped slot advances by half a pitch (the outer size over two plus 80
                    // mm); a recorded point resets the step to a full pitch below.
                    initialNum = disanceT / 2.0 + 80.0.MmToFoot();
                    if (p2.DistanceTo(end) < near_move)
                    {
                        break;
                    }
                    // Near a hydrant, the first hit moves the start to the hydrant's projection on
                    // the wall, shifted by the outer size plus 100 mm toward the hydrant. Later
                    // hits just advance, and neither records a point.
                    if (fireHydrantPipe != null && p2.DistanceTo(fireHydrantPipe) < disanceT + 200.0.MmToFoot())
                    {
                        if (index == 0)
                        {
                            index++;
                            XYZ hydrantPoint = fireHydrantPipe.UniteZ(value.GetEvaluate().Z);
                            XYZ projectPoint = JtXYZ.GetProject(hydrantPoint, value);
                            XYZ moveDir = Line.CreateBound(projectPoint, hydrantPoint).Direction;
                            startPlaceTemp = projectPoint + (disanceT + 100.0.MmToFoot()) * moveDir;
                        }
                        else
                        {
                            startPlaceTemp = p2;
                        }
                        continue;
                    }
                    startPlaceTemp = p2;
                    value.UniteZ(p2.Z);
                    XYZ luxiangcuxianjiaojiaodian = value.Project(p2).XYZPoint;
                    // A point is recorded only when its foot on the wall lies on the wall and more
                    // than 100 mm from both of its ends.
                    if (JtXYZ.IsInLine(luxiangcuxianjiaojiaodian, value, false) == true)
                    {
                        if (value.GetEndPoint(1).DistanceTo(luxiangcuxianjiaojiaodian) > ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(100.0) && value.GetEndPoint(0).DistanceTo(luxiangcuxianjiaojiaodian) > ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(100.0))
                        {
                            pdxAndLines.Add(pointIndex, p2);
                            initialNum = disanceT + 80.0.MmToFoot();
                            pointIndex++;
                        }
                    }
                }
            }
#endregion
            
            return pdxAndLines;
        }


        /// <summary>
        /// Tags pipes longer than 300 mm at the midpoint of their curve, with no leader, and
        /// switches the tag to the pipe-tag type whose name equals name. Revit needs an open
        /// transaction for IndependentTag.Create, so the caller must provide one.
        /// </summary>
        public static void createLabel(Pipe pipe, string name, View view, Document doc)
        {
            Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));
            if (line.Length > 300.0.MmToFoot())
            {
                TagMode tagMode = TagMode.TM_ADDBY_CATEGORY;
                TagOrientation orientation = TagOrientation.Horizontal;
                LocationCurve location = pipe.Location as LocationCurve;
                // Evaluate(0.5, true) uses the normalized parameter, so it gives the midpoint
                // whatever the curve's length.
                XYZ point = location.Curve.Evaluate(0.5, true);
                Reference elemRef = new Reference(pipe);
                IndependentTag independentTag = null;
                independentTag = IndependentTag.Create(doc, view.Id, elemRef, true, tagMode, orientation, point);
                if (independentTag == null)
                {
                    throw new Exception("Create IndependentTag Failed.");
                }
                independentTag.LeaderEndCondition = LeaderEndCondition.Free;
                independentTag.HasLeader = false;
                XYZ tagPoint = point;
                independentTag.TagHeadPosition = tagPoint;
                FilteredElementCollector doors1 = new FilteredElementCollector(doc);
                FilteredElementCollector WindowTags = new FilteredElementCollector(doc);
                // Only pipe-tag family types are searched, and the match on name must be exact.
                WindowTags.OfCategory(BuiltInCategory.OST_PipeTags).OfClass(typeof(FamilySymbol));
                var wid9 = from element in WindowTags where element.Name.Equals(name) select element;
                List<Element> col9 = wid9.ToList<Element>();
                Parameter windParam = independentTag.get_Parameter(BuiltInParameter.SYMBOL_ID_PARAM);
                if (windParam != null)
                {
                    // col9[0] throws when no tag type has that name; when the parameter is
                    // missing, the tag keeps the category's default type.
                    windParam.Set(col9[0].Id);
                }
            }
        }

        /// <summary>
        /// Only holds data; the class has no logic of its own.
        /// </summary>
        public class LineMessage
        {
            /// <summary>
            /// 原始线
            /// </summary>
            public Line line { get; set; }
            /// <summary>
            /// 方向
            /// </summary>
            public XYZ dir { get; set; }
            /// <summary>
            ///  只在距离上重合的线
            /// </summary>
            public Line newLine { get; set; }
            /// <summary>
            /// 距离值
            /// </summary>
            public double distance { get; set; }
            /// <summary>
            /// 平行的线
            /// </summary>
            public List<Line> lines { get; set; }

        }


    }


}
