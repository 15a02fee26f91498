/*
 * Finds two levels: the highest basement level whose name lacks "室外", and the lowest level above
 * 300 mm whose name contains "F2". It gets a "给排水建模" plan view for each and, inside one
 * transaction group, hands the F2 rooms and the basement view to ArcSewageTreatmentMethod. That
 * method runs the sewage riser and sewage treatment commands to create elements, then picks the
 * basement rooms that those elements touch. The chosen rooms, the created elements and a
 * registered external event go to a modeless ArcSewageForm, and the group is assimilated right
 * after the form opens. CollectiveStorage, AllRoomPathCurve and AllRoomAndCurveList turn room
 * boundaries into curves for path and crossing tests, and Delete removes a list of elements in its
 * own transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Model;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatPipes.clazz;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.entity;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.form;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.router;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

// ReSharper disable All
namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    /// <summary>
    /// 排水管道出单体-建筑_按钮
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class ArcSewageTreatmentCmd : YjBaseCommand
    {
        /// <summary>
        /// Levels are split by the sign of their elevation, so a level at exactly zero lands in
        /// neither list. Both missing-level exits return Succeeded after a dialog and run before
        /// the transaction group starts, so the model is left unchanged.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var debugLog = new DebugLog("排水管道出单体-建筑", SoftWareType.RevitToSketchUpProject);
            var message1 = new System.Text.StringBuilder();
            var mess = new System.Text.StringBuilder();
            var levels = Doc.GetLevels();
            var pLevelsByUp = new List<Autodesk.Revit.DB.Level>();                      //楼层往上层
            var pLevelsByDown = new List<Autodesk.Revit.DB.Level>();                    //楼层往下层

            //判断条件
            foreach (var levelNum in levels)
            {
                var level = levelNum as Autodesk.Revit.DB.Level;
                if (level.Elevation > 0)
                {
                    pLevelsByUp.Add(level);
                }
            }

            foreach (var levelNum in levels)
            {
                var level = levelNum as Autodesk.Revit.DB.Level;
                if (level.Elevation < 0)
                {
                    pLevelsByDown.Add(level);
                }
            }

            // Descending order puts the basement level nearest zero first, e.g. -3000 mm before
            // -6000 mm, so FirstOrDefault below picks the highest basement level.
            pLevelsByDown = pLevelsByDown.OrderByDescending(x => x.Elevation).ToList();

            Autodesk.Revit.DB.Level floor=null;
            for (int i = 0; i < pLevelsByDown.Count; i++)
            {
                if (pLevelsByDown[i].Name.Contains("室外"))
                {
                    // After RemoveAt the next level shifts into index i, and decrementing i keeps
                    // the loop from skipping it.
                    pLevelsByDown.RemoveAt(i);
                    i--;
                }
            }
            // When no level below zero is left after the outdoor ("室外") levels are removed, the
            // command tells the user and stops.
            floor = pLevelsByDown.FirstOrDefault();
            if (floor == null)
            {
                JtTaskDialog.Show(TaskDialog, "该模型没有找到地下楼层，请检查");
                return Result.Succeeded;
            }

            // Ascending order makes the search below stop at the lowest level that passes both
            // tests.
            pLevelsByUp = pLevelsByUp.OrderBy(x => x.Elevation).ToList();

            Autodesk.Revit.DB.Level floor2 = null;
            foreach (var level in pLevelsByUp)
            {
                // The upper level must be more than 300 mm above zero and have "F2" in its name;
                // when no level matches, floor2 stays null and the command tells the user and stops.
                if (level.Elevation > JtUnitConversion.MmToFoot(300))
                {
                    if (level.Name.Contains("F2"))
                    {
                        floor2 = level;
                        break;
                    }
                }
            }
            if (floor2 == null)
            {
                JtTaskDialog.Show(TaskDialog, "该模型没有找到F2楼层，请检查");
                return Result.Succeeded;
            }

            // B1 is the F2 plan and B2 the basement plan. B2 is passed into the method's parameter
            // named B1.
            var B1 = floor2.GetViewPlan(Doc, null, "给排水建模");
            var B2 = floor.GetViewPlan(Doc, null, "给排水建模");
            using (TransactionGroup tg = new TransactionGroup(Doc, "污水立管出单体"))
            {
                tg.Start();
                var rooms = new List<Room>();
                // Rooms are read from the F2 view and go to riser generation. Room selection
                // itself happens in the basement view.
                var rooms2 = new FilteredElementCollector(Doc, B1.Id).WherePasses(new RoomFilter()).ToElements().Cast<Room>().ToList();
                var all = new List<Element>();
                StopWatchUtil.Start();
                // The error text (stack traces) and the user text are copied into the command's
                // builders only when they are non-empty.
                var monomerInformationEntityList = ArcSewageTreatmentMethod(Doc, rooms2, B2, out var message1Build, out var mess2, out all);
                if (message1Build.Length > 0)
                {
                    message1.AddLine(message1Build);
                }

                if (mess2.Length > 0)
                {
                    mess.AddLine(mess2);
                }
                var roomIdStrBuilder = new System.Text.StringBuilder();
                // A null result, returned when a level name contains "夹层", leaves rooms empty.
                // Otherwise each stored room id is resolved back to a Room for the form.
                if (monomerInformationEntityList != null)
                {
                    foreach (var monomerInformationEntity in monomerInformationEntityList)
                    {
                        foreach (var id in monomerInformationEntity.roomIdList)
                        {
                            roomIdStrBuilder.Append(id + ";");
                            rooms.Add(Doc.GetElement(id) as Room);
                        }
                    }
                }
               

                //创建一个外部事件。
                ExternalEventUtil externalEventUtil = new ExternalEventUtil();
                // The helper is registered before the form opens and is handed to the form
                // together with the rooms and the created elements.
                externalEventUtil = new ExternalEventUtil(UIDoc.Document);
                externalEventUtil.RegisterEvent();

                var form = new ArcSewageForm(UIDoc, this, rooms, all, externalEventUtil);
                ObnoRex.RevitCommon.ParentWindowHandle.ParentWPFOwner.SetWinOwner(form);
                //显示窗口自定义位置
                form.WindowStartupLocation = WindowStartupLocation.Manual;//窗口自定义位置
                form.Left = 225;//距屏幕左边距离 225
                form.Top = 150;//距屏幕上方距离 150
                // Show is modeless, so DoWork carries on at once. The timed span covers the
                // analysis and form creation, not the time the form stays open. Assimilate then
                // merges the transactions committed inside the group into one undo entry.
                form.Show();
                StopWatchUtil.Stop();
                JtTaskDialog.Show(TaskDialog, StopWatchUtil.ShowTime() + ";");
                tg.Assimilate();
            }

            // Messages are shown only after the group has closed. Error text is also written to
            // the debug log.
            if (mess.Length > 1)
            {
                JtTaskDialog.Show(TaskDialog, mess.ToString());
            }

            if (message1.Length > 1)
            {
                debugLog.Error(message1.ToString());
                Autodesk.Revit.UI.TaskDialog.Show("a", message1.ToString());
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Creates the riser and sewage elements and returns them through all. It returns null when
        /// any level name contains "夹层". Otherwise it returns one entity holding the ids of the
        /// rooms in view B1 that the created elements reach. Any exception in the try is caught:
        /// its stack trace goes to errorMessage and the list comes back empty, because the only Add
        /// is the last statement of the try.
        /// </summary>
        public List<MonomerInformationEntity> ArcSewageTreatmentMethod(Document Doc, List<Room> rooms2, View B1, out System.Text.StringBuilder errorMessage, out System.Text.StringBuilder userMessage, out List<Element> all)
        {
            all = new List<Element>();
            errorMessage = new  System.Text.StringBuilder();
            userMessage = new  System.Text.StringBuilder();
            var monomerInformationEntityList = new List<MonomerInformationEntity>();
            var wasteWaterPoints = new List<XYZ>();//废水点
            try
            {
                var id = false;
                var levels = Doc.GetLevels();
                foreach (var levelNum in levels)
                {
                    if (levelNum.Name.Contains("夹层"))
                    {
                        id = true;
                        break;
                    }
                }

                if (id)
                {
                    return null;
                }

                //200 和 250 的夹点问题
                var doors = new List<FamilyInstance>();
                // Only rooms whose names contain "水", "S" or "s" are scanned. First throws if such
                // a room has no door, and that exception ends in the catch with an empty result.
                var rooms1 = new FilteredElementCollector(Doc, B1.Id).WherePasses(new RoomFilter()).ToElements().Where(x => (x.Name.Contains("水") || x.Name.Contains("S")) || x.Name.Contains("s")).Cast<Room>().ToList();
                foreach (var room in rooms1)
                {
                    var closedDoors = room.GetDoors(Doc).First();
                    doors.Add(closedDoors);
                }
                //获得门的集散点
                doors.ForEach(x => wasteWaterPoints.Add(x.GetPoint()));

                var rooms3 = new List<Room>()
                {
                    rooms2[0]
                };

                //创建底层路由
                new SewageVentRiserCmd().MainMethodOfSewageRiser(rooms2,false,false, out _, out _, out var allOne, false);

                //获取清扫口族
                FamilySymbol pFamilySymbol = null;
                // The cleanout symbol is found by pipe-accessory category and the name "普通清扫口" and
                // passed to the sewage treatment method. That method's elements, together with the
                // riser elements, make up all, which the caller hands to the form.
                pFamilySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "普通清扫口");

                new WaterSewageTreatmentCmdTest().WaterSewageTreatmentMethod(Doc, pFamilySymbol, out var errorMessage1, out var userMessage2, out var listElements, true);
                all.AddRange(listElements);
                all.AddRange(allOne);
                // Making B1 active means Doc.ActiveView below is the basement plan. Room outlines,
                // points and pipe bounds are all flattened to its level elevation, so the
                // containment and crossing tests compare curves in one plane.
                commandData.Application.ActiveUIDocument.ActiveView = B1;
                //查找路径
                var activeView = Doc.ActiveView as ViewPlan;
                var roomList = Doc.GetRooms(activeView);
                var levelElevation = Doc.ActiveView.GenLevel;
                var keyValuePairs = new Dictionary<ElementId, List<Curve>>();
                foreach (var room in roomList)
                {
                    var curves =( room.GetCurve()).MergeCollection();
                    curves.SetCurvesZ( levelElevation.Elevation);
                    // If a room id repeats, only its first boundary is kept.
                    if (keyValuePairs.ContainsKey(room.Id))
                    {
                    }
                    else
                    {
                        keyValuePairs.Add(room.Id, curves);
                    }
                }
                var points1 = new List<XYZ>();
                var line = new List<Curve>();
                // A family instance adds its placement point. A horizontal pipe adds obstacle
                // bound lines sized from its diameter converted to mm. Any other pipe adds the
                // point GetEvaluate gives for its curve. Elements of other kinds add nothing.
                foreach (var element in all)
                {
                    #region WXY
                        if (element is FamilyInstance fam)
                        {
                            var fam1 = fam.GetPoint();
                            fam1 = fam1.UniteZ(levelElevation.Elevation);
                            points1.Add(fam1);
                        }
                        else if (element is Pipe pipe)
                        {
                            if (pipe.IsHorizontal_Kz())
                            {
                                var diameterr = pipe.Diameter;
                                var lineCurve = pipe.GetCurve().GetLine();
                                var solidify = new List<Line>() { lineCurve }.SetObstacleBounds(JtUnitConversion.FootToMm(diameterr));
                                line.AddRange(solidify);
                            }
                            else
                            {
                                points1.Add((pipe.GetCurve()).GetEvaluate());
                            }
                        }
                        #endregion
                }
                line.SetCurvesZ(levelElevation.Elevation);
                var ids1 = new List<ElementId>();
                    // A room is taken when any collected point lies inside its outline. Failing
                    // that, it is taken when the pipe bound lines cross its outline. The
                    // IsContains check stops an id being added twice.
                    foreach (var keyValuePair in keyValuePairs)
                    {
                        var flag1 = false;
                        foreach (var xyz in points1)
                        {
                            if (xyz.IsInPolygon(keyValuePair.Value))
                            {
                                flag1 = true;
                                break;
                            }
                        }
                        if (flag1)
                        {
                            if (ids1.IsContains(keyValuePair.Key))
                            {
                                
                            }
                            else
                            {
                                ids1.Add(keyValuePair.Key);
                            }
                        }
                        else
                        {
                            if (line.IsCrocess(keyValuePair.Value))
                            {
                                if (ids1.IsContains(keyValuePair.Key))
                                {
                                    
                                }
                                else
                                {
                                    ids1.Add(keyValuePair.Key);
                                }
                            }
                        }
                       
                       
                    }

                    // All chosen room ids go into a single entity, which carries no wall, path or
                    // end points.
                    var monomerInformationEntity = new MonomerInformationEntity
                    {
                        roomIdList = ids1,
                    };
                    monomerInformationEntityList.Add(monomerInformationEntity);
            }
            catch (Exception exception)
            {
                errorMessage.AddLine(exception.StackTrace);
                exception.ShowExceptionMessage(null);
            }
            return monomerInformationEntityList;
        }

        /// <summary>
        /// 集散处理
        /// </summary>
        /// <param name="monomerInformationEntityList"></param>
        /// <param name="astirsLine"></param>
        /// <param name="liness"></param>
        /// <param name="directionPoint"></param>
        /// <param name="endPoint3"></param>
        /// <param name="wall"></param>
        /// <param name="errorMessage"></param>
        /// <param name="userMessage"></param>
        public void CollectiveStorage(ref List<MonomerInformationEntity> monomerInformationEntityList,
            List<AstirsLine> astirsLine, ref List<Line> liness, XYZ directionPoint, XYZ endPoint3, Wall wall,
            out System.Text.StringBuilder errorMessage, out System.Text.StringBuilder userMessage)
        {
            errorMessage = new System.Text.StringBuilder();
            userMessage = new System.Text.StringBuilder();
            // flag starts true and is cleared whenever a segment from astirsLine is used. A null
            // astirsLine fails the first test and reaches the final branch, which reports the wall
            // id. An empty list adds no curves, so no entity is created.
            var flag = true;
            //寻找最近的墙
            if (astirsLine != null || astirsLine != null  && astirsLine.Count == 0)
            {
                var createCurves1 = new List<Curve>();
                if (astirsLine != null)
                {
                    foreach (var refList in astirsLine)
                    {
                        Line line = null;
                        // The choice depends only on the gap between directionPoint and endPoint3,
                        // and it is made again for every segment. With a 500 mm gap each segment's
                        // own Start to End line is used. With a 200 mm gap the direct
                        // directionPoint to endPoint3 line is added once per segment.
                        if (directionPoint.DistanceTo(endPoint3) > JtUnitConversion.MmToFoot(300))
                        {
                            line = Line.CreateBound(refList.Start, refList.End);
                            createCurves1.Add(line);
                            flag = false;
                        }
                        else
                        {
                            line = Line.CreateBound(directionPoint, endPoint3);
                            createCurves1.Add(line);
                        }
                    }
                }
                else if (astirsLine.Count == 0)
                {
                    if (flag)
                    {
                        var line = Line.CreateBound(directionPoint, endPoint3);
                        using (Transaction transaction = new Transaction(Doc, "ds"))
                        {
                            transaction.Start();
                            transaction.Commit();
                        }

                        createCurves1.Add(line);
                    }
                }

                if (createCurves1 != null && createCurves1.Count > 0)
                {
                    var idList = new List<ElementId>();
                    // Rooms come from the current active view. Each room outline is copied, passed
                    // through HandleCurves, sorted, and offset by 200 mm. The outline and the path
                    // are both set to endPoint3.Z so they compare at one height.
                    foreach (var keyValuePair in AllRoomAndCurveList(Doc))
                    {
                        var aLine = new List<Curve>();
                        foreach (var curve in keyValuePair.Value)
                        {
                            aLine.Add(curve);
                        }
                        SplitRectangle.HandleCurves(aLine);
                        aLine.LineGroupSorting();
                        createCurves1.SetCurvesZ(endPoint3.Z);
                        aLine.CreateViaOffset(JtUnitConversion.MmToFoot(200), true , ref aLine);
                        aLine.SetCurvesZ(endPoint3.Z);
                        // A room counts when the path crosses its offset outline. Failing that, it
                        // counts when the GetEvaluate point of the first path curve lies inside
                        // that outline.
                        var flag2 = createCurves1.IsCrocess(aLine);
                        if (flag2)
                        {
                            idList.Add(keyValuePair.Key.Id);
                        }
                        else
                        {
                            var flag3 = createCurves1.First().GetEvaluate().IsInPolygon(aLine);
                            if (flag3)
                            {
                                idList.Add(keyValuePair.Key.Id);
                            }
                        }
                    }

                    if (idList != null && idList.Count > 0)
                    {

                        // wall must be non-null here, since its Id is read. The path lines are
                        // also appended to the caller's liness through ref, so repeated calls
                        // build up every path found.
                        var monomerInformationEntity = new MonomerInformationEntity
                        {
                            wallId = wall.Id,
                            roomIdList = idList
                        };
                        var line2 = new List<Line>();
                        foreach (var curve in createCurves1)
                        {
                            line2.Add(curve.GetLine());
                        }
                        monomerInformationEntity.pathLineList = line2;
                        liness.AddRange(line2);
                        monomerInformationEntity.startPoint = directionPoint;
                        monomerInformationEntity.endPoint = endPoint3;
                        monomerInformationEntityList.Add(monomerInformationEntity);
                    }
                }
            }

            else if (astirsLine == null)
            {
                errorMessage.AddLine(wall.Id + "寻找最近的墙时出现问题");
                userMessage.AddLine(wall.Id + "寻找最近的墙时出现问题");
            }
        }

        /// <summary>
        /// 拿到单体的所有房间和单体的边界线
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="keyValuePairs"></param>
        /// <param name="elemIdAndCurve"></param>
        /// <param name="xYz"></param>
        /// <returns></returns>
        public List<Curve> AllRoomPathCurve(Document Doc,  Dictionary<Room, List<Curve>> keyValuePairs, Dictionary<ElementId, Curve> elemIdAndCurve, XYZ xYz)
        {
            // Returns the closed area built from the elemIdAndCurve curves, plus the 200 mm offset
            // outlines of selected rooms from keyValuePairs. A room is selected when xYz lies
            // inside its outline but outside that closed area, and its name contains none of the
            // excluded markers.
            var pUnitByCurves = new List<Curve>();
            //所有的房间的曲线
            var activeView = Doc.ActiveView as ViewPlan;
            var collection = new List<Curve>();
            foreach (var keyValuePair in elemIdAndCurve)
            {
                collection.Add(keyValuePair.Value);
            }

            // ClosedArea joins the values of every elemIdAndCurve entry into one boundary, which
            // is then passed through HandleCurves and sorted like the room outlines.
            pUnitByCurves = WaterGetRoomCurves.ClosedArea(collection);
            SplitRectangle.HandleCurves(pUnitByCurves);
            pUnitByCurves.LineGroupSorting();

            #region 筛选出不包含水箱等其他门(记录的是每个房间的曲线和ID)
            var pBuildRoomAndCurve = new Dictionary<Room, List<Curve>>();
            foreach (var key in keyValuePairs)
            {
                // xYz takes the height of the first room's first curve so it is tested in the same
                // plane as the outlines. If keyValuePairs is empty this line never runs and only
                // the processed closed area is returned.
                xYz = xYz.UniteZ(keyValuePairs.Values.First().First().GetEvaluate().Z);
                #region 房间编号不一样，但是房间名称一样则代表不是一个房间
                var flag = true;
                foreach (var key1 in pBuildRoomAndCurve)
                {
                    // A room already recorded by id is skipped, so each room id adds at most one
                    // outline.
                    if (key.Key.Id == key1.Key.Id)
                    {
                        flag = false;
                    }
                }

                var roomName = key.Key.Name;
                #endregion
                if (flag)
                {
                    var flag1 = xYz.IsInPolygon(key.Value);
                    if (flag1)
                    {
                        var flag2 = xYz.IsInPolygon( pUnitByCurves);
                        if (flag2)
                        {

                        }
                        else
                        {
                            // The name test is case-sensitive Contains on each listed marker, so
                            // one matching character excludes the room. For example, a name
                            // containing "梯" or "D" is dropped even though xYz lies inside it.
                            if ( roomName.Contains("水") || roomName.Contains("井") || roomName.Contains("D") || roomName.Contains("d")
                                || roomName.Contains("梯") || roomName.Contains("S") || roomName.Contains("s") || roomName.Contains("电"))
                            {

                            }
                            else
                            {
                                pBuildRoomAndCurve.Add(key.Key, key.Value);
                            }
                        }
                    }
                }
            }

            foreach (var keyValuePair in pBuildRoomAndCurve)
            {
                var aLine = keyValuePair.Value;
                var createCurves = new List<Curve>();
                // The list returned by HandleCurves is what gets sorted and offset by 200 mm. The
                // offset outline is then added to the unit boundary.
                var cruveList = SplitRectangle.HandleCurves(aLine);
                cruveList.LineGroupSorting();
                createCurves.AddRange(cruveList);
                createCurves.CreateViaOffset(JtUnitConversion.MmToFoot(200), true, ref createCurves);

                pUnitByCurves.AddRange(createCurves);
            }

            #endregion
            return pUnitByCurves;
        }


        /// <summary>
        /// Maps each room in the active view to its merged boundary curves. Results change with
        /// whichever view is active, so CollectiveStorage relies on the caller having set the view
        /// it wants.
        /// </summary>
        public static Dictionary<Room, List<Curve>> AllRoomAndCurveList(Document Doc)
        {
            var pRoomCurveList = new Dictionary<Room, List<Curve>>();
            var aListRooms = new FilteredElementCollector(Doc, Doc.ActiveView.Id).WherePasses(new RoomFilter()).ToElements().Cast<Room>().ToList();
            foreach (var room in aListRooms)
            {
                var aCurves = (room.GetCurve()).MergeCollection();
                pRoomCurveList.Add(room, aCurves);
            }
            return pRoomCurveList;
        }


        /// <summary>
        /// 删除拿出的线连
        /// </summary>
        /// <param name="all"></param>
        public void Delete(List<Element> all)
        {
            // All ids are deleted in one transaction, so either every element is removed or, on an
            // exception, the transaction is disposed uncommitted and rolled back. The stack trace
            // is then shown in a dialog.
            try
            {
                var elementIds = new List<ElementId>();
                foreach (var element in all)
                {
                    elementIds.Add(element.Id);
                }
                using (Transaction transaction = new Transaction(Doc, "删除"))
                {
                    // Starting a Transaction needs a valid Revit API context. When Delete is
                    // called from a modeless window, that means running inside an external event
                    // handler.
                    transaction.Start();
                    transaction.HandleError();

                    Doc.Delete(elementIds);
                    transaction.Commit();
                }
            }
            catch (Exception exception)
            {
                TaskDialog.Show("标题", exception.StackTrace);
            }
        }
    }
}
