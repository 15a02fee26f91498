/*
 * Copies the water-supply and drainage modelling of one apartment onto the other apartments of the
 * same unit type. DoWork calls ApplyToMainMethod, which runs GetTheInformationOfHouseType for "排水"
 * and then for "给水". Each pass picks a driver apartment, records its content through
 * GetAllTheFamilies as offsets from its door, and clears the old piping behind every other door.
 * Targets stacked over the driver's room get a view-to-view copy that is then reconnected; the
 * rest are rebuilt by OuseTypeReproductionMethod, reflected about their own door. The fields
 * riserPipes, selfPipeList and geishui are refilled early in each pass and read by its later
 * steps.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.DrainagePipes.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using DesignTaskBook.Common;
using View = Autodesk.Revit.DB.View;

#endregion

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// Manual mode lets the command open its own transactions. Every change happens in Transaction
    /// and SubTransaction blocks nested inside the TransactionGroup that
    /// GetTheInformationOfHouseType starts for each pass.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ApplyToHouseTypeCmd : YjBaseCommand
    {
        /// <summary>
        /// Reports whether pipe still resolves to an element of Doc. A null id, InvalidElementId,
        /// or an id that GetElement cannot find all give false. Reading Id on an element that has
        /// already been deleted throws in the Revit API, and the catch turns that into false as
        /// well.
        /// </summary>
        public static bool IsValid(Pipe pipe, Document Doc)
        {
            try
            {
                ElementId elementId = pipe.Id;
                if (elementId == null || elementId == ElementId.InvalidElementId || Doc.GetElement(elementId) == null)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     获取房间范围内的图元
        /// </summary>
        /// <param name="room"></param>
        /// <param name="Doc"></param>
        /// <param name="view"></param>
        /// <param name="distance"></param>
        /// <param name="isExpand"></param>
        /// <returns></returns>
        public static List<Element> GetRoomElements(Element room, Document Doc, View view, double distance,
            bool isExpand = true)
        {
            // Builds a search box from the room's bounding box in view. The plan extent comes from
            // the box; the vertical extent runs from the view level's "立面" value minus distance up
            // to that value plus 10. With distance 2 and a "立面" value of 30, elements are searched
            // between Z 28 and Z 40. The view must have a GenLevel, because its parameter is read
            // without a check.
            BoundingBoxXYZ roomBox = room.get_BoundingBox(view);
            Level viewLevel = view.GenLevel;
            double elevation = viewLevel.GetParameter("立面").AsDouble();
            XYZ minPoint = null;
            XYZ maxPoint = null;
            // With isExpand, the plan extent grows by 100.MmToFoot() on each side, so a room box
            // from X 10 to X 20 searches from 10 − 100.MmToFoot() to 20 + 100.MmToFoot(). Without
            // it the box is used as it stands, and GetAllTheFamilies then trims instances to the
            // room outline itself.
            if (isExpand)
            {
                minPoint = new XYZ(roomBox.Min.X - 100.MmToFoot(), roomBox.Min.Y - 100.MmToFoot(), elevation - distance);
                maxPoint = new XYZ(roomBox.Max.X + 100.MmToFoot(), roomBox.Max.Y + 100.MmToFoot(), elevation + 10);
            }
            else
            {
                minPoint = new XYZ(roomBox.Min.X, roomBox.Min.Y, elevation - distance);
                maxPoint = new XYZ(roomBox.Max.X, roomBox.Max.Y, elevation + 10);
            }
            Outline outline = new Outline(minPoint, maxPoint);
            // BoundingBoxIntersectsFilter keeps every element whose bounding box touches the
            // outline, of any category. The result can therefore include rooms, walls and
            // annotation as well as pipes and fixtures, so callers pick out FamilyInstance, Pipe
            // and FlexPipe themselves.
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);
            FilteredElementCollector collector = new FilteredElementCollector(Doc);
            // The collector runs over the whole document rather than the view, so anything from
            // another level that falls into the Z band is returned too. This is why
            // GetAllTheFamilies compares each element's level with the door's level.
            List<Element> elements = collector.WherePasses(filter).ToList();
            return elements;
        }

        /// <summary>
        /// Riser pipes for the current pass: sewage pipes found below vent caps at the start of the
        /// "排水" pass, plus the curves that tee and four-way fittings created on them hand back
        /// later. The list is replaced by an empty one at the start of every pass, so during the
        /// "给水" pass it stays empty and the riser steps find nothing.
        /// </summary>
        public List<Pipe> riserPipes = new List<Pipe>();
        /// <summary>
        /// The pipes that cross the doors of the non-driver apartments and survive the clean-up in
        /// GetTheInformationOfHouseType, each added once. The "给水" branch of the stacked copy uses
        /// them to rejoin the copied network to the pipe that already enters each target apartment.
        /// </summary>
        public List<Pipe> selfPipeList = new List<Pipe>();
        /// <summary>
        /// Horizontal pipes whose "系统类型" contains "家用冷水", collected near the start of each pass
        /// before any element is deleted. OuseTypeReproductionMethod searches this list for the
        /// pipe that crosses a target door, so it can join the rebuilt network to it.
        /// </summary>
        public List<Pipe> geishui = new List<Pipe>();

        /// <summary>
        ///     应用于户型
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // One log object collects the error text of both passes and writes it once at the end.
            // Nothing is written when no error text was produced.
            var debugLog = new DebugLog("应用于户型-给排水", SoftWareType.Water);
            var catchMessage = new StringBuilder();
            var userMessage = new StringBuilder();
            try
            {
                StringBuilder catchMess, userMess;
                // catchMess gathers stack traces and diagnostic lines, while userMess gathers text
                // meant for the user. They are kept apart so that only the second reaches the
                // dialog.
                ApplyToMainMethod(out catchMess, out userMess);
                if (catchMess.Length > 0)
                {
                    catchMessage.AddLine(catchMess);
                }
                if (userMess.Length > 0)
                {
                    userMessage.AddLine(userMess);
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is stored, so the exception message itself does not reach
                // the log.
                catchMessage.AddLine(ex.StackTrace);
            }
            if (catchMessage.Length > 0)
            {
                debugLog.Error(catchMessage.ToString());
            }
            // A dialog appears only when some step produced user text, for example from elbow
            // creation in OuseTypeReproductionMethod. The command reports Succeeded in every case,
            // so errors are visible only in the log.
            if (userMessage.Length > 0)
            {
                TaskDialog.Show("a", userMessage.ToString());
            }
            return Result.Succeeded;
        }

        public void ApplyToMainMethod(out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Both builders are created before anything can throw, so the caller always receives
            // non-null builders even if a pass fails at once.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // The drainage pass runs first and the supply pass second, each in its own try block,
            // so an exception in one still lets the other run. Each pass resets riserPipes,
            // selfPipeList and geishui and rebuilds them from the model as the previous pass left
            // it.
            try
            {
                StringBuilder catchMess, userMess;
                GetTheInformationOfHouseType("排水", out catchMess, out userMess);
                if (userMess.Length > 0)
                {
                    userMessage.AddLine(userMess);
                }
                if (catchMess.Length > 0)
                {
                    catchMessage.AddLine(catchMess);
                }
            }
            catch (Exception ex)
            {
                catchMessage.AddLine(ex.StackTrace);
            }
            try
            {
                StringBuilder catchMess, userMess;
                GetTheInformationOfHouseType("给水", out catchMess, out userMess);
                if (catchMess.Length > 0)
                {
                    catchMessage.AddLine(catchMess);
                }
                if (userMess.Length > 0)
                {
                    userMessage.AddLine(userMess);
                }
            }
            catch (Exception ex)
            {
                catchMessage.AddLine(ex.StackTrace);
            }
        }

        /// <summary>
        ///     获取户型信息
        /// </summary>
        /// <returns></returns>
        public List<HouseTypeClass> GetTheInformationOfHouseType(string system, out StringBuilder catchMessage,
            out StringBuilder userMessage)
        {
            // For one system name, this gathers each unit type's apartments and picks the lowest
            // door as the driver. It records the driver's content, removes the existing in-unit
            // piping behind every other door, and then replicates the driver's content into each
            // of those apartments. The returned list holds only drivers with at least one recorded
            // target, and their ElseHouseTypeList holds those targets.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            //查询出来之后等待应用于户型时需要再次获取该数据
            List<HouseTypeClass> houseTypeList = new List<HouseTypeClass>();
            // All transactions of the pass run inside this group, and Assimilate at the end merges
            // them into a single undo step named "应用于". If an exception escapes before Assimilate,
            // the group is disposed unfinished, which rolls back every change of the pass.
            using (TransactionGroup tg = new TransactionGroup(Doc, "应用于"))
            {
                tg.Start();
                //获取统一房间信息
                List<UnitTypeSum> unitTypeSumList = UseRoomInfoUtil.GetRoomInfo(Doc);
                // Maps a non-driver door to the pipe found crossing it. It is filled at most once
                // per door during the clean-up below.
                Dictionary<FamilyInstance, Pipe> FamilyInstancePipeDic = new Dictionary<FamilyInstance, Pipe>();
                List<Pipe> shuifenshuigancan = null;
                //保存所有立管
                riserPipes = new List<Pipe>();
                //如果是排水系统
                if (system.Equals("排水"))
                {
                    //保存所有通气帽
                    var tongqimaoList = new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance))
                        .OfCategory(BuiltInCategory.OST_PipeAccessory)
                        .Where(x => x.Name.Contains("通气帽")).Cast<FamilyInstance>().ToList();
                    //保存所有竖向污水管
                    shuifenshuigancan = new FilteredElementCollector(Doc)
                        .OfClass(typeof(Pipe)).Where(
                            x => x.LookupParameter("系统类型").AsValueString().Contains("污水") &&
                                 !(Math.Round(x.GetCurve().GetEndPoint(0).Z, 2) ==
                                   Math.Round(x.GetCurve().GetEndPoint(1).Z, 2))).Cast<Pipe>().ToList();
                    // A sloped sewage pipe counts as a riser when its curve's GetEvaluate point
                    // matches a vent cap's point in X and Y, after rounding to two decimals. The Z
                    // filter only requires the two end heights to differ after rounding, so any
                    // pipe with a rise qualifies, not only vertical ones.
                    foreach (var tongqimao in tongqimaoList)
                    {
                        //通气帽的点
                        XYZ tupoint = tongqimao.GetPoint();
                        //遍历竖管
                        for (int i = 0; i < shuifenshuigancan.Count; i++)
                        {
                            XYZ pipepoint = shuifenshuigancan[i].GetCurve().GetEvaluate();
                            //平面位置与通气帽一致，则是立管
                            if (Math.Round(tupoint.X, 2) == Math.Round(pipepoint.X, 2) &&
                                Math.Round(tupoint.Y, 2) == Math.Round(pipepoint.Y, 2))
                            {
                                riserPipes.Add(shuifenshuigancan[i]);
                                shuifenshuigancan.Remove(shuifenshuigancan[i]);
                                // The matched pipe is moved out of shuifenshuigancan, and i = -1
                                // makes the next increment restart the scan at index 0. Every
                                // stacked segment under the same cap is therefore found: with
                                // three segments at the cap's plan position, all three end up in
                                // riserPipes and the scan then runs to the end without a match.
                                i = -1;
                            }
                        }
                    }
                }
                // Collected before any clean-up, so it still holds the pipes of every apartment. A
                // pipe counts as horizontal when its end heights agree after rounding to two
                // decimals.
                geishui = new FilteredElementCollector(Doc)
                    .OfClass(typeof(Pipe)).Where(
                        x => x.LookupParameter("系统类型").AsValueString().Contains("家用冷水") &&
                             Math.Round(x.GetCurve().GetEndPoint(0).Z, 2) == Math.Round(x.GetCurve().GetEndPoint(1).Z, 2))
                    .Cast<Pipe>().ToList();
                selfPipeList = new List<Pipe>();
                //遍历每个统一户型房间
                foreach (UnitTypeSum unitTypeSum in unitTypeSumList)
                {
                    HouseTypeClass htc = new HouseTypeClass();
                    // Collects the doors that can serve as the driver. In the "排水" pass, doors on
                    // a level whose elevation is at most 200.MmToFoot() are left out, for example
                    // a level at elevation 0. The same test is repeated in the loop below, so
                    // those apartments are neither driver nor target.
                    List<FamilyInstance> numberList = new List<FamilyInstance>();
                    foreach (UnitType unitType in unitTypeSum.unitTypes)
                    {
                        if (system.Equals("排水"))
                        {
                            var lvl = Doc.GetElement(unitType.door.LevelId) as Level;
                            if (lvl.Elevation <= 200.MmToFoot())
                            {
                                continue;
                            }
                        }
                        numberList.Add(unitType.door);
                    }
                    //对门的编号进行排序
                    numberList = numberList.OrderBy(x => x.GetPoint().X).ToList();
                    // LINQ OrderBy is a stable sort, so sorting by X and then by Z leaves the
                    // doors ordered by height, with X breaking ties. For doors at (5,0,30),
                    // (2,0,30) and (8,0,0) the order becomes (8,0,0), (2,0,30), (5,0,30). The
                    // lowest door, and then the leftmost one at that height, becomes the driver.
                    numberList = numberList.OrderBy(x => x.GetPoint().Z).ToList();
                    FamilyInstance fi = null;
                    //取第一个门为该户型的门
                    if (numberList != null && numberList.Count > 0)
                    {
                        // The first door identifies the driver apartment. Every other door of the
                        // same unit type that passes the level filter becomes a target in the loop
                        // below.
                        fi = numberList.First();
                        //定义其他户型数据类
                        List<HouseTypeClass> otherhouseTypeClassList = new List<HouseTypeClass>();
                        //遍历所有同类型的户型，生成所有其他户型的数据集合
                        foreach (UnitType unitType in unitTypeSum.unitTypes)
                        {
                            FamilyInstance doorJiHe = unitType.door;
                            if (system.Equals("排水"))
                            {
                                var lvl = Doc.GetElement(doorJiHe.LevelId) as Level;
                                if (lvl.Elevation <= 200.MmToFoot())
                                {
                                    continue;
                                }
                            }
                            //如果该门为第一个门，则为驱动户型
                            if (doorJiHe.Id == fi.Id)
                            {
                                // htc.HouseType is set only on the first visit, so if the driver
                                // door is listed twice, the second entry is skipped instead of
                                // being collected again.
                                if (htc != null && htc.HouseType != null)
                                {
                                    continue;
                                }
                                else
                                {
                                    try
                                    {
                                        htc.HouseType = unitTypeSum.unitTypeName;
                                        htc.door = doorJiHe;
                                        htc.AllRooms = unitType.rooms;
                                        List<PipeClass> pipeClassList = new List<PipeClass>();
                                        List<FamilyInstanceClass> fixtureClassList = new List<FamilyInstanceClass>();
                                        List<FlexPipeClass> flexPipeClassList = new List<FlexPipeClass>();
                                        List<FamilyInstance> familyInstanceList = null;
                                        try
                                        {
                                            StringBuilder mess1, mess2;
                                            // The three lists are filled through ref. The returned
                                            // list holds the sanitary fixtures, which
                                            // GetAllTheFamilies keeps apart from the accessories
                                            // stored in fixtureClassList.
                                            familyInstanceList = GetAllTheFamilies(system, unitType.rooms, doorJiHe,
                                                ref pipeClassList, ref fixtureClassList, ref flexPipeClassList, out mess1,
                                                out mess2);
                                        }
                                        catch (Exception ex2)
                                        {
                                            // On failure the lists stay empty. The reference is
                                            // then skipped later because PipeClassList is empty.
                                            catchMessage.AddLine(ex2.StackTrace);
                                        }
                                        htc.FixtureClassList = fixtureClassList;
                                        htc.PipeClassList = pipeClassList;
                                        htc.flexPipeClassList = flexPipeClassList;
                                        //标准户型
                                        htc.familyInstance = familyInstanceList;
                                    }
                                    catch (Exception e)
                                    {
                                        catchMessage.AddLine(e.StackTrace);
                                    }
                                }
                            }
                            //非标准户型
                            else
                            {
                                try
                                {
                                    // For a non-driver apartment, this first clears the existing
                                    // piping reached from the inside end of the pipe crossing its
                                    // door. It then records what remains, so the later copy has
                                    // fixtures to connect to.
                                    FamilyInstance fi2 = unitType.door;
                                    Line winDoorLine = fi2.GetWinDoorLine();
                                    Autodesk.Revit.DB.Architecture.Room ownRoom = null;
                                    // The apartment's own room is the door's FromRoom when that
                                    // room's "户型信息" parameter holds a non-empty string, and
                                    // otherwise the ToRoom. The same rule is used for every door
                                    // later in this file.
                                    if (fi2.FromRoom.GetParameter("户型信息") != null &&
                                        fi2.FromRoom.GetParameter("户型信息").AsString() != null &&
                                        fi2.FromRoom.GetParameter("户型信息").AsString() != "")
                                    {
                                        ownRoom = fi2.FromRoom;
                                    }
                                    else
                                    {
                                        ownRoom = fi2.ToRoom;
                                    }
                                    View view2 = ownRoom.GetViewPlan(Doc, null, "给排水建模");
                                    //获取门的开间，查询出所围房间的立管
                                    List<Element> allElements = WaterPipe.GetRoomPipes(ownRoom, Doc, view2);
                                    Level lvl = Doc.GetElement(fi2.LevelId) as Level;
                                    Pipe lifu = null;
                                    // When the room yields no elements, only a diagnostic line is
                                    // recorded. Nothing is deleted, lifu stays null, and the
                                    // apartment is still recorded below as a target.
                                    if (allElements == null || allElements.Count == 0)
                                    {
                                        catchMessage.AddLine("在房间内没有找到给水管道，请检查是否已执行井到户功能" + ownRoom.Id);
                                    }
                                    else
                                    {
                                        // A pipe in the room is treated as entering through the
                                        // door when it is valid and horizontal, and its line,
                                        // flattened to the Z of the door line's GetEvaluate point,
                                        // intersects the door line.
                                        foreach (Element elel in allElements)
                                        {
                                            //判断如果是管的话，计算管道的图元信息
                                            if (elel is Pipe)
                                            {
                                                lifu = elel as Pipe;
                                                //得到房间内所有的管
                                                if (WaterPipe.IsValid(lifu, Doc))
                                                {
                                                    //判断管是否为水平的
                                                    if (MepCurveCheck.IsHorizontal_Kz(lifu))
                                                    {
                                                        //获取管的线信息
                                                        Line wallLine = lifu.GetCurve().GetLine();
                                                        //压平管线的z值
                                                        wallLine = wallLine.UniteZ(winDoorLine.GetEvaluate().Z);
                                                        //获取管与门的交点
                                                        XYZ intersectionPoint =
                                                            wallLine.GetInterPoint(winDoorLine, false, null);
                                                        if (intersectionPoint != null)
                                                        {
                                                            // The next steps decide which end of the crossing
                                                            // pipe lies inside the apartment. The room point is
                                                            // projected onto the door line, and the direction
                                                            // from the room point to its projection is compared
                                                            // with the same direction taken from each connector.
                                                            List<Connector> connectors = lifu.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                            Connector firstConnector = connectors.First();
                                                            Connector lastConnector = connectors.Last();
                                                            XYZ firstOrigin = firstConnector.Origin;
                                                            XYZ lastOrigin = lastConnector.Origin;
                                                            Connector dock = null;
                                                            XYZ xyz = ownRoom.GetPoint();
                                                            xyz = xyz.UniteZ(winDoorLine.GetEvaluate().Z);
                                                            //投影到门上
                                                            XYZ p1s = xyz.GetProject(winDoorLine);
                                                            //获取门的法向量
                                                            XYZ normal1 = Line.CreateBound(xyz, p1s).Direction.GetNormal();
                                                            firstOrigin = firstOrigin.UniteZ(winDoorLine.GetEvaluate().Z);
                                                            lastOrigin = lastOrigin.UniteZ(winDoorLine.GetEvaluate().Z);
                                                            //投影到门上
                                                            XYZ p1_ = firstOrigin.GetProject(winDoorLine);
                                                            XYZ p2_ = lastOrigin.GetProject(winDoorLine);
                                                            //获取投影方向
                                                            XYZ normal2 = Line.CreateBound(firstOrigin, p1_).Direction.GetNormal();
                                                            XYZ normal3 = Line.CreateBound(lastOrigin, p2_).Direction.GetNormal();
                                                            // If the first connector lies on the room's side of
                                                            // the door line, its direction toward the line
                                                            // matches normal1 within 0.001 and it becomes dock;
                                                            // otherwise the last connector is used.
                                                            // Line.CreateBound throws when a connector sits on
                                                            // the door line itself; the catch around this
                                                            // apartment then records the trace and skips the
                                                            // rest of its handling.
                                                            if (normal2.IsEqual(normal1, 0.001))
                                                            {
                                                                dock = firstConnector;
                                                            }
                                                            else
                                                            {
                                                                dock = lastConnector;
                                                            }
                                                            //剔除多余管道
                                                            List<ParentPipe> pipeList = new List<ParentPipe>();
                                                            // MainGetConnectorPipe walks the network reachable
                                                            // from dock and returns ParentPipe entries holding
                                                            // each element and its ParentType. Starting from the
                                                            // inside end keeps the walk inside the apartment.
                                                            pipeList =
                                                                CommonUtil.MainGetConnectorPipe(dock, pipeList);

                                                            using (Transaction transaction =
                                                                new Transaction(Doc, "删除"))
                                                            {
                                                                transaction.Start();
                                                                if (pipeList != null && pipeList.Count > 0)
                                                                {
                                                                    // Every entry on the door's level except lifu is
                                                                    // deleted: equipment and pipe fittings are matched
                                                                    // through "标高", other elements through "参照标高". After
                                                                    // each deletion, i = -1 restarts the scan from the
                                                                    // first entry. Deleted entries then fail
                                                                    // WaterElementId.IsValid and are skipped, so the
                                                                    // loop ends once a full scan deletes nothing.
                                                                    // Elements on other levels are kept.
                                                                    for (int i = 0; i < pipeList.Count; i++)
                                                                    {
                                                                        if (WaterElementId.IsValid(pipeList[i].Element, Doc))
                                                                        {
                                                                            // The crossing pipe itself is never deleted. It is
                                                                            // stored once in selfPipeList for the supply
                                                                            // reconnection during the stacked copy.
                                                                            if (pipeList[i].Element.Id == lifu.Id)
                                                                            {
                                                                                if (!selfPipeList.Contains(pipeList[i].Element as Pipe))
                                                                                {
                                                                                    selfPipeList.Add(pipeList[i].Element as Pipe);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                if (pipeList[i].ParentType == ParentType.Equipment
                                                                                    || pipeList[i].ParentType == ParentType.PipeFitting)
                                                                                {
                                                                                    ElementId bac1 = pipeList[i].Element.GetParameter("标高").AsElementId();
                                                                                    if (bac1 == lvl.Id)
                                                                                    {
                                                                                        Doc.Delete(pipeList[i].Element.Id);
                                                                                        i = -1;
                                                                                        continue;
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    ElementId bacType =
                                                                                        pipeList[i].Element.GetParameter("参照标高")
                                                                                            .AsElementId();
                                                                                    if (bacType == lvl.Id)
                                                                                    {
                                                                                        Doc.Delete(pipeList[i].Element.Id);
                                                                                        i = -1;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    if (fi2 != null && fi2.Id != null
                                                                        && lifu != null && lifu.Id != null)
                                                                    {
                                                                        //记录到map中，为产生倒角做准备
                                                                        if (!FamilyInstancePipeDic.ContainsKey(fi2))
                                                                        {
                                                                            FamilyInstancePipeDic.Add(fi2, lifu);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // An empty walk means nothing connected needs
                                                                    // clearing. The transaction is still committed,
                                                                    // without changes.
                                                                    catchMessage.AddLine("请检查是否已运行井到户");
                                                                }
                                                                // Regenerating before the commit makes the deletions
                                                                // visible to the geometry and connector reads that
                                                                // follow.
                                                                Doc.Regenerate();
                                                                transaction.Commit();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    //把通过每个户型信息设定为每个户型的数据类型
                                    //系统类型
                                    HouseTypeClass htcTemp = new HouseTypeClass();
                                    // The target record is built after the clean-up, so
                                    // GetAllTheFamilies sees only what is left in the apartment.
                                    // Its familyInstance list is the set of fixtures that copied
                                    // or rebuilt pipes are later connected to.
                                    htcTemp.HouseType = unitTypeSum.unitTypeName;
                                    //门
                                    htcTemp.door = unitType.door;
                                    //房间
                                    htcTemp.AllRooms = unitType.rooms;
                                    //立管
                                    htcTemp.HousetypePipe = lifu;
                                    //集合管
                                    List<PipeClass> pipeClassTemp = new List<PipeClass>();
                                    // 集合卫浴设备
                                    List<FamilyInstanceClass> fixtureClassTemp = new List<FamilyInstanceClass>();
                                    // 软管
                                    List<FlexPipeClass> flexPipeTemp = new List<FlexPipeClass>();
                                    //设置族编号为了创建新的族进行赋值
                                    List<FamilyInstance> numberList2 = null;
                                    // If collection throws, the target is not added to
                                    // otherhouseTypeClassList and is left out of the replication.
                                    try
                                    {
                                        StringBuilder mess1, mess2;
                                        numberList2 = GetAllTheFamilies(system, unitType.rooms, unitType.door, ref pipeClassTemp,
                                            ref fixtureClassTemp, ref flexPipeTemp, out mess1, out mess2);
                                        htcTemp.FixtureClassList = fixtureClassTemp;
                                        htcTemp.PipeClassList = pipeClassTemp;
                                        htcTemp.flexPipeClassList = flexPipeTemp;
                                        //标准户型
                                        htcTemp.familyInstance = numberList2;
                                        otherhouseTypeClassList.Add(htcTemp);
                                    }
                                    catch (Exception e)
                                    {
                                        catchMessage.AddLine(e.StackTrace);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    catchMessage.AddLine(ex.StackTrace);
                                }
                            }
                        }
                        //判断如果该户型下存在其他户型，则运行复制指定建模功能
                        if (otherhouseTypeClassList != null && otherhouseTypeClassList.Count > 0)
                        {
                            htc.ElseHouseTypeList = otherhouseTypeClassList;
                            //把所有的户型驱动户型存入到列表当中
                            houseTypeList.Add(htc);
                        }
                    }
                }
                // Second phase: for every driver, each target is either copied view to view or
                // rebuilt from offsets, in order of door height.
                foreach (var item in houseTypeList)
                {
                    // A driver without recorded pipes is skipped entirely. This includes the case
                    // where collecting its content failed and the lists stayed empty.
                    if (item.PipeClassList == null || item.PipeClassList.Count == 0)
                    {
                        continue;
                    }
                    var item_door = item.door;
                    Autodesk.Revit.DB.Architecture.Room doorFromRoom = null;
                    if (item_door.FromRoom.GetParameter("户型信息") != null &&
                        item_door.FromRoom.GetParameter("户型信息").AsString() != null &&
                        item_door.FromRoom.GetParameter("户型信息").AsString() != "")
                    {
                        doorFromRoom = item_door.FromRoom;
                    }
                    else
                    {
                        doorFromRoom = item_door.ToRoom;
                    }
                    XYZ roomCenterPoint = doorFromRoom.GetPoint();
                    // These are the rooms stacked vertically over the driver room's point. A
                    // target whose own room is among them lies directly above or below the driver
                    // and gets the direct copy; every other target is rebuilt.
                    List<Autodesk.Revit.DB.Architecture.Room> doorVeticalCenterPointRoom =
                        Doc.GetVerticalRooms(roomCenterPoint);
                    // The driver's "给排水建模" plan view is the source view of the copy.
                    View fromView3 = item_door.GetViewPlan(Doc, null, "给排水建模");
                    // The ids to copy are all driver pipes, flex pipes, and the accessories in
                    // FixtureClassList. Sanitary fixtures are not in that list, so the copies
                    // connect to the target's own fixtures.
                    List<ElementId> eIdlist = new List<ElementId>();
                    foreach (var temp in item.PipeClassList)
                    {
                        eIdlist.Add(temp.pipe.Id);
                    }
                    foreach (var temp in item.flexPipeClassList)
                    {
                        eIdlist.Add(temp.flexPipe.Id);
                    }
                    foreach (var temp in item.FixtureClassList)
                    {
                        eIdlist.Add(temp.FamilyInstance.Id);
                    }
                    var otherHouseTypeList = item.ElseHouseTypeList;
                    //排列其他户型
                    otherHouseTypeList = otherHouseTypeList.OrderBy(x => x.door.GetPoint().Z).ToList();
                    foreach (var temp in otherHouseTypeList)
                    {
                        var temp_lvl = Doc.GetElement(temp.door.LevelId) as Level;
                        var temp_door = temp.door;
                        Autodesk.Revit.DB.Architecture.Room temp_doorFromRoom = null;
                        // The door curve of the target is flattened later to a pipe's height, to
                        // test whether that pipe passes through this door.
                        Line tempDoorLine = temp_door.GetDoorCurve();
                        if (temp_door.FromRoom.GetParameter("户型信息") != null &&
                            temp_door.FromRoom.GetParameter("户型信息").AsString() != null &&
                            temp_door.FromRoom.GetParameter("户型信息").AsString() != "")
                        {
                            temp_doorFromRoom = temp_door.FromRoom;
                        }
                        else
                        {
                            temp_doorFromRoom = temp_door.ToRoom;
                        }
                        View fromView = temp_doorFromRoom.GetViewPlan(Doc, null, "给排水建模");
                        //该户型的卫浴设备
                        var fixtures = temp.familyInstance;
                        //该户型是否属于驱动户型所在垂直的立管上，属于封套内
                        if (doorVeticalCenterPointRoom.IsContains(temp_doorFromRoom))
                        {
                            try
                            {
                                //复制管
                                using (Transaction transaction = new Transaction(Doc, "复制"))
                                {
                                    transaction.Start();
                                    //复制管和卫浴并且产生连接件
                                    if (eIdlist != null && eIdlist.Count > 0)
                                    {
                                        //定义复制生成的管
                                        List<ElementId> copiedEIdList = new List<ElementId>();
                                        using (SubTransaction copiedTransaction = new SubTransaction(Doc))
                                        {
                                            copiedTransaction.Start();
                                            // With no extra transform, CopyElements places the
                                            // copies in the target's plan view at the driver's
                                            // plan position, which suits a target lying directly
                                            // over the driver. The returned ids are the only
                                            // handle the later repair steps have on the copies.
                                            copiedEIdList = ElementTransformUtils.CopyElements(fromView3, eIdlist,
                                                fromView, null, null).ToList();
                                            copiedTransaction.Commit();
                                        }
                                        // Regenerate so the copies report their positions and
                                        // IsConnected state correctly before they are inspected.
                                        Doc.Regenerate();
                                        //复制直线之后调整移动后的管的属性
                                        try
                                        {
                                            // Supply only: for a self pipe on the same level as a
                                            // copy, find the copied pipe that duplicates it and
                                            // remove what the copy attached at its connected end.
                                            // The remaining copied pipe is then joined to the self
                                            // pipe, so the target keeps its existing entry pipe.
                                            if (system.Equals("给水"))
                                            {
                                                foreach (Pipe waterPipe in selfPipeList)
                                                {
                                                    if (WaterPipe.IsValid(waterPipe, Doc))
                                                    {
                                                        Level selfLvl = Doc.GetElement(waterPipe.GetParameter("参照标高").AsElementId()) as Level;
                                                        Line selfPipeLine = waterPipe.GetCurve().GetLine();
                                                        XYZ endPointSelfPipe1 = selfPipeLine.GetEndPoint(0);
                                                        XYZ endPointSelfPipe2 = selfPipeLine.GetEndPoint(1);
                                                        // The self pipe's end points are rounded to two
                                                        // decimals, so comparisons with the rounded copy
                                                        // lines below do not fail on tiny coordinate
                                                        // differences. A pipe shorter than the rounding step
                                                        // would make Line.CreateBound throw and end this
                                                        // branch through the catch.
                                                        selfPipeLine = Line.CreateBound(new XYZ(Math.Round(endPointSelfPipe1.X, 2), Math.Round(endPointSelfPipe1.Y, 2), Math.Round(endPointSelfPipe1.Z, 2)), new XYZ(Math.Round(endPointSelfPipe2.X, 2), Math.Round(endPointSelfPipe2.Y, 2), Math.Round(endPointSelfPipe2.Z, 2)));
                                                        Pipe shipeiPepe = null;
                                                        foreach (ElementId icCopiedEid in copiedEIdList)
                                                        {
                                                            Element copyElement1 = Doc.GetElement(icCopiedEid);
                                                            if (copyElement1 is Pipe)
                                                            {
                                                                Pipe pipe1 = copyElement1 as Pipe;
                                                                // Copies whose "系统类型" value is "家用热水" are ignored.
                                                                // Copies on a different reference level from the
                                                                // self pipe are skipped as well.
                                                                if (pipe1.GetParameter("系统类型").AsValueString().Equals("家用热水"))
                                                                {
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    Level copyLvl = Doc.GetElement(pipe1.GetParameter("参照标高").AsElementId()) as Level;
                                                                    //层不是一层的话，跳过
                                                                    if (copyLvl.Id != selfLvl.Id)
                                                                    {
                                                                        continue;
                                                                    }
                                                                    // The self pipe has to cross this target's door. If
                                                                    // the target door line, flattened to the self pipe's
                                                                    // height, does not meet it, the self pipe belongs to
                                                                    // another apartment and no copy is matched to it.
                                                                    tempDoorLine = tempDoorLine.UniteZ(selfPipeLine.GetEvaluate().Z);
                                                                    XYZ lineInterpoint = tempDoorLine.GetInterPoint(selfPipeLine, false, null);
                                                                    if (lineInterpoint == null)
                                                                    {
                                                                        continue;
                                                                    }
                                                                    //判断两根管是否平行一致
                                                                    Line copyLine = pipe1.GetCurve().GetLine();
                                                                    XYZ endPointcopy1 = copyLine.GetEndPoint(0);
                                                                    XYZ endPointcopy2 = copyLine.GetEndPoint(1);
                                                                    copyLine = Line.CreateBound(new XYZ(Math.Round(endPointcopy1.X, 2), Math.Round(endPointcopy1.Y, 2), Math.Round(endPointcopy1.Z, 2)), new XYZ(Math.Round(endPointcopy2.X, 2), Math.Round(endPointcopy2.Y, 2), Math.Round(endPointcopy2.Z, 2)));
                                                                    // A copy matches the self pipe when the rounded
                                                                    // lines are equal within 0.01, overlap, or are
                                                                    // parallel with the same rounded length. The first
                                                                    // match stops the search.
                                                                    if (copyLine.IsEqual(selfPipeLine, 0.01) || copyLine.GetOverlappingCurve(selfPipeLine) != null)
                                                                    {
                                                                        shipeiPepe = pipe1;
                                                                        break;
                                                                    }
                                                                    else if (copyLine.IsParallel(selfPipeLine)
                                                                        && Math.Round(copyLine.Length, 2) == Math.Round(selfPipeLine.Length, 2))
                                                                    {
                                                                        shipeiPepe = pipe1;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (shipeiPepe != null && shipeiPepe.Id != null)
                                                        {
                                                            Connector connector = null;
                                                            // The first connected connector of the matched copy
                                                            // is the end attached to the rest of the copied
                                                            // network, and the walk starts there.
                                                            foreach (Connector con in shipeiPepe.ConnectorManager.Connectors)
                                                            {
                                                                if (con.IsConnected)
                                                                {
                                                                    connector = con;
                                                                    break;
                                                                }
                                                            }
                                                            if (connector != null && connector.Origin != null)
                                                            {
                                                                List<ParentPipe> conList = new List<ParentPipe>();
                                                                // In walk order, the first Pipe and then the first
                                                                // FamilyInstance are deleted and taken out of
                                                                // conList. The next Pipe in the list becomes
                                                                // connecterPipe and is joined to the self pipe with
                                                                // MEPCurveLinkUtils.ElowOrMerge.
                                                                conList = CommonUtil.MainGetConnectorPipe(connector, conList);
                                                                for (int i = 0; i < conList.Count; i++)
                                                                {
                                                                    if (conList[i].Element is Pipe)
                                                                    {
                                                                        Doc.Delete(conList[i].Element.Id);
                                                                        conList.Remove(conList[i]);
                                                                        break;
                                                                    }
                                                                }
                                                                for (int i = 0; i < conList.Count; i++)
                                                                {
                                                                    if (conList[i].Element is FamilyInstance)
                                                                    {
                                                                        Doc.Delete(conList[i].Element.Id);
                                                                        conList.Remove(conList[i]);
                                                                        break;
                                                                    }
                                                                }
                                                                Pipe connecterPipe = null;
                                                                for (int i = 0; i < conList.Count; i++)
                                                                {
                                                                    if (conList[i].Element is Pipe)
                                                                    {
                                                                        connecterPipe = conList[i].Element as Pipe;
                                                                        break;
                                                                    }
                                                                }
                                                                if (connecterPipe != null && connecterPipe.Id != null)
                                                                {
                                                                    if (WaterPipe.IsValid(connecterPipe, Doc) && WaterPipe.IsValid(waterPipe, Doc))
                                                                    {
                                                                        MEPCurveLinkUtils.ElowOrMerge(connecterPipe, waterPipe);
                                                                    }
                                                                }
                                                            }
                                                            // Once the first self pipe that found a match is
                                                            // handled, the loop over selfPipeList ends, so at
                                                            // most one entry pipe is rejoined per target.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            catchMessage.AddLine(e.StackTrace);
                                        }
                                        try
                                        {
                                            #region 修复了移动后的管和连接件
                                            // Repair step: each copied pipe or flex pipe with
                                            // exactly one connected end gets its free end joined
                                            // to a connector of the target's own fixtures. Ids
                                            // whose element no longer exists, or that belong to
                                            // accessories, give no connector list and are skipped.
                                            try
                                            {
                                                //遍历所有卫浴设备和管
                                                foreach (ElementId repairnInicateElementId in copiedEIdList)
                                                {
                                                    //保存连接件的集合
                                                    List<Connector> element_ConnMgrMEPs = null;
                                                    //获取元素
                                                    Element repairnElement = Doc.GetElement(repairnInicateElementId);
                                                    //管还是软管
                                                    Pipe repairPipe = null;
                                                    if (repairnElement is Pipe)
                                                    {
                                                        repairPipe = repairnElement as Pipe;
                                                        element_ConnMgrMEPs = repairPipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                    }
                                                    else if (repairnElement is FlexPipe)
                                                    {
                                                        var flexPipe = repairnElement as FlexPipe;
                                                        element_ConnMgrMEPs = flexPipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                    }
                                                    //只有一端连接的管,则进一步操作
                                                    if (element_ConnMgrMEPs != null && element_ConnMgrMEPs.Count > 0)
                                                    {
                                                        if ((element_ConnMgrMEPs.First().IsConnected && !element_ConnMgrMEPs.Last().IsConnected) ||
                                                            (!element_ConnMgrMEPs.First().IsConnected && element_ConnMgrMEPs.Last().IsConnected))
                                                        {
                                                            //定义要连接的连接件
                                                            Connector connector1 = null;
                                                            // The free end is the connector to attach. When both
                                                            // ends are free or both are connected, the element
                                                            // is left alone.
                                                            if (!element_ConnMgrMEPs.First().IsConnected)
                                                            {
                                                                connector1 = element_ConnMgrMEPs.First();
                                                            }
                                                            else
                                                            {
                                                                connector1 = element_ConnMgrMEPs.Last();
                                                            }
                                                            //获取复制的设备的连接件
                                                            Connector connector2 = null;
                                                            //遍历宿主卫浴设备
                                                            foreach (FamilyInstance hostFixture in fixtures)
                                                            {
                                                                //遍历和管连接的设备是否与宿主卫浴设备属于同一设备
                                                                foreach (Connector fatherConnector in hostFixture.MEPModel.ConnectorManager.Connectors)
                                                                {
                                                                    // && binds tighter than ||, so a fixture connector
                                                                    // matches when X and Y agree after rounding to two
                                                                    // decimals, or when it lies within 20.MmToFoot() in
                                                                    // 3D. The first fixture with a matching connector
                                                                    // wins.
                                                                    if (Math.Round(fatherConnector.Origin.X, 2) == Math.Round(connector1.Origin.X, 2)
                                                                        && Math.Round(fatherConnector.Origin.Y, 2) == Math.Round(connector1.Origin.Y, 2) ||
                                                                        fatherConnector.Origin.DistanceTo(connector1.Origin) < 20.MmToFoot())
                                                                    {
                                                                        connector2 = fatherConnector;
                                                                        break;
                                                                    }
                                                                }
                                                                //当找到管设备和卫浴设备都属于统一设备
                                                                if (connector2 != null)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                            // Each join runs in its own SubTransaction. If
                                                            // ConnectTo throws, the sub-transaction is disposed
                                                            // without commit and rolled back, and the catch
                                                            // around the loop ends the repair for the remaining
                                                            // copies of this target.
                                                            using (SubTransaction transaction_conne = new SubTransaction(Doc))
                                                            {
                                                                transaction_conne.Start();
                                                                // On equal rounded heights, the two connectors are
                                                                // joined directly. Otherwise a rigid pipe has its
                                                                // free end moved onto the fixture connector with
                                                                // WaterPipe.MovePipeCon, and after regeneration the
                                                                // pipe connector within 0.1 of the fixture connector
                                                                // is joined. A flex pipe is not moved, so its
                                                                // connector is only joined if it already coincides
                                                                // within that tolerance.
                                                                if (connector1 != null && connector2 != null)
                                                                {
                                                                    //判断Z值一致的话，直接进行连接件的连接
                                                                    if (Math.Round(connector1.Origin.Z, 2) == Math.Round(connector2.Origin.Z, 2))
                                                                    {
                                                                        connector1.ConnectTo(connector2);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (repairPipe != null && repairPipe.Id != null)
                                                                        {
                                                                            //调整另外一端的坐标
                                                                            WaterPipe.MovePipeCon(repairPipe, connector1.Origin, connector2.Origin);
                                                                            //调整后重新获取连接件
                                                                            element_ConnMgrMEPs = repairPipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                                        }
                                                                        Doc.Regenerate();
                                                                        foreach (Connector connectorTemp in element_ConnMgrMEPs)
                                                                        {
                                                                            if (connectorTemp.Origin.IsEqual(connector2.Origin, 0.1))
                                                                            {
                                                                                connector1 = connectorTemp;
                                                                                break;
                                                                            }
                                                                        }
                                                                        if (connector1 != null && connector2 != null)
                                                                        {
                                                                            connector1.ConnectTo(connector2);
                                                                        }
                                                                    }
                                                                }
                                                                transaction_conne.Commit();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                catchMessage.AddLine(e.StackTrace);
                                            }
                                            #endregion

                                            #region 立管和主管的连接
                                            try
                                            {
                                                // Drainage only: each copied pipe with exactly one
                                                // connected end is assigned to the nearest riser,
                                                // then moved onto it and joined with a tee or a
                                                // four-way fitting.
                                                if (system.Equals("排水"))
                                                {
                                                    //定义立管和主管的连接集合
                                                    Dictionary<Pipe, List<Pipe>> riserMainPipeDic =
                                                        new Dictionary<Pipe, List<Pipe>>();
                                                    foreach (ElementId eId in copiedEIdList)
                                                    {
                                                        Element element2 = Doc.GetElement(eId);
                                                        if (element2 is Pipe)
                                                        {
                                                            Pipe pipe2 = Doc.GetElement(eId) as Pipe;
                                                            List<Connector> connectors = pipe2.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                            if (connectors.First().IsConnected && connectors.Last().IsConnected ||
                                                                !connectors.First().IsConnected && !connectors.Last().IsConnected)
                                                            {
                                                                continue;
                                                            }
                                                            Connector connector2 = null;
                                                            foreach (Connector connector in pipe2.ConnectorManager.Connectors)
                                                            {
                                                                if (!connector.IsConnected)
                                                                {
                                                                    connector2 = connector;
                                                                    break;
                                                                }
                                                            }
                                                            if (connector2 != null && connector2.Origin != null)
                                                            {
                                                                //找到未连接的一端的连接件的坐标点
                                                                XYZ point = connector2.Origin;
                                                                //临时变量，用来存储两点距离的最小值
                                                                double tempDistance = 200.MmToFoot();
                                                                //用来保存
                                                                Pipe disPipe = null;
                                                                foreach (Pipe pipe in riserPipes)
                                                                {
                                                                    if (WaterPipe.IsValid(pipe, Doc))
                                                                    {
                                                                        // The free end's projection onto a riser line must
                                                                        // fall strictly between the riser's end heights, and
                                                                        // the perpendicular distance must be below the
                                                                        // running minimum, which starts at 200.MmToFoot().
                                                                        // With risers at 150 mm and 80 mm, the 80 mm one is
                                                                        // chosen. A riser whose end is level with the free
                                                                        // point is never chosen.
                                                                        Line StereoidLine = pipe.GetCurve().GetLine();
                                                                        XYZ stereoidLinePoint = StereoidLine.Project(point).XYZPoint;
                                                                        //找到立管的起点坐标Z
                                                                        double stereoidLinePointZ = stereoidLinePoint.Z;
                                                                        double piplinep1 = StereoidLine.GetEndPoint(0).Z;
                                                                        double piplinep2 = StereoidLine.GetEndPoint(1).Z;
                                                                        //判断垂点如果是Z值在起始点之间
                                                                        if (stereoidLinePointZ < piplinep1 && stereoidLinePointZ > piplinep2 ||
                                                                            stereoidLinePointZ > piplinep1 && stereoidLinePointZ < piplinep2)
                                                                        {
                                                                            //找到距离最近的立管
                                                                            if (StereoidLine.Distance(point) < tempDistance)
                                                                            {
                                                                                tempDistance = StereoidLine.Distance(point);
                                                                                disPipe = pipe;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                //如果存在立管
                                                                if (disPipe != null && disPipe.Id != null)
                                                                {
                                                                    // Pipes are grouped by the riser they were assigned
                                                                    // to, so two branches reaching the same riser can be
                                                                    // joined together in one fitting.
                                                                    if (riserMainPipeDic.ContainsKey(disPipe))
                                                                    {
                                                                        riserMainPipeDic[disPipe].Add(pipe2);
                                                                    }
                                                                    else
                                                                    {
                                                                        riserMainPipeDic.Add(disPipe, new List<Pipe>() { pipe2 });
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    catchMessage.AddLine("未找到该管连接的主立管，请检查" + pipe2.Id);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                catchMessage.AddLine("没有找到该管道未连接的一端，请检查" + pipe2.Id);
                                                            }
                                                        }
                                                    }
                                                    foreach (var item2 in riserMainPipeDic)
                                                    {
                                                        Pipe riserPipe = item2.Key;
                                                        Line riserLine = riserPipe.GetCurve().GetLine();
                                                        //移动主立管
                                                        if (item2.Value != null && item2.Value.Count > 0)
                                                        {
                                                            foreach (Pipe singlePipe in item2.Value)
                                                            {
                                                                // Each grouped pipe has its free end moved to the
                                                                // foot of the perpendicular on the riser line, so
                                                                // the branch ends on the riser axis before the
                                                                // fitting is created.
                                                                Connector desconnectors = null;
                                                                foreach (Connector connector in singlePipe.ConnectorManager.Connectors)
                                                                {
                                                                    if (!connector.IsConnected)
                                                                    {
                                                                        desconnectors = connector;
                                                                        break;
                                                                    }
                                                                }
                                                                //获得点到线的垂点
                                                                XYZ point = riserLine.Project(desconnectors.Origin).XYZPoint;
                                                                if (point != null)
                                                                {
                                                                    using (SubTransaction transactionMove = new SubTransaction(Doc))
                                                                    {
                                                                        transactionMove.Start();
                                                                        WaterPipe.MovePipeCon(singlePipe, desconnectors.Origin, point);
                                                                        Doc.Regenerate();
                                                                        transactionMove.Commit();
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    catchMessage.AddLine("没有找到映射点");
                                                                }
                                                            }
                                                        }
                                                        //在映射点之间创建三通
                                                        if (item2.Value.Count == 1)
                                                        {
                                                            // One branch on a riser is joined with a tee. Two
                                                            // branches get a four-way fitting when their mid
                                                            // heights agree after rounding, and otherwise tees
                                                            // one at a time. Groups of three or more are moved
                                                            // onto the riser but get no fitting in this step.
                                                            using (SubTransaction transactionT2 = new SubTransaction(Doc))
                                                            {
                                                                transactionT2.Start();
                                                                Autodesk.Revit.DB.MEPCurve pipeCurve = null;
                                                                Autodesk.Revit.DB.MEPCurve pipeCurve2 = riserPipe;
                                                                Autodesk.Revit.DB.MEPCurve pipeCurve3 = item2.Value.First();
                                                                // The riser is passed by ref together with an empty
                                                                // curve variable that NewTeeFitting fills. In this
                                                                // one-branch case the returned curve is not kept.
                                                                MEPCurveLinkUtils.NewTeeFitting(Doc, ref pipeCurve2, pipeCurve3,
                                                                    ref pipeCurve);
                                                                transactionT2.Commit();
                                                            }
                                                        }
                                                        else if (item2.Value.Count == 2)
                                                        {
                                                            using (SubTransaction transactionT2 = new SubTransaction(Doc))
                                                            {
                                                                transactionT2.Start();
                                                                Pipe pipe1 = item2.Value.First();
                                                                Pipe pipe2 = item2.Value.Last();
                                                                double pipe1Height = pipe1.GetCurve().GetEvaluate().Z;
                                                                double pipe2Height = pipe2.GetCurve().GetEvaluate().Z;
                                                                var pointElement = new List<Pipe>();
                                                                //加入之前的立管
                                                                pointElement.Add(riserPipe);
                                                                if (Math.Round(pipe1Height, 2) == Math.Round(pipe2Height, 2))
                                                                {
                                                                    StringBuilder cusMess;
                                                                    ConnectionSewagePipeCmd.CreateFourLinks(riserPipe, pipe1, pipe2, temp_lvl, out cusMess);
                                                                    if (cusMess.Length > 0)
                                                                    {
                                                                        catchMessage.AddLine(cusMess);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Each branch tees into whichever segment in
                                                                    // pointElement strictly spans its end(1) height.
                                                                    // pointElement starts with the riser and gains each
                                                                    // curve that NewTeeFitting hands back. For a riser
                                                                    // from Z 0 to Z 10, a branch ending at Z 6
                                                                    // qualifies, while one ending at Z 10 does not and
                                                                    // gets no tee.
                                                                    foreach (Pipe pipeTemp1 in item2.Value)
                                                                    {
                                                                        double pipe1HeightHigh = pipeTemp1.GetCurve().GetEndPoint(1).Z;
                                                                        Pipe maxheightPipe = null;
                                                                        //获取之前的管排序，找到跨越当前高度的管
                                                                        foreach (Pipe maxpipe in pointElement)
                                                                        {
                                                                            Line maxCurve = maxpipe.GetCurve().GetLine();
                                                                            double minz = maxCurve.GetEndPoint(0).Z;
                                                                            double maxz = maxCurve.GetEndPoint(1).Z;
                                                                            if (minz > pipe1HeightHigh && maxz < pipe1HeightHigh ||
                                                                                minz < pipe1HeightHigh && maxz > pipe1HeightHigh)
                                                                            {
                                                                                maxheightPipe = maxpipe;
                                                                                break;
                                                                            }
                                                                        }
                                                                        if (maxheightPipe != null && maxheightPipe.Id != null)
                                                                        {
                                                                            Autodesk.Revit.DB.MEPCurve pipeCurve = maxheightPipe;
                                                                            Autodesk.Revit.DB.MEPCurve pipeCurve2 = pipeTemp1;
                                                                            Autodesk.Revit.DB.MEPCurve pipeCurve3 = null;
                                                                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref pipeCurve, pipeCurve2,
                                                                                ref pipeCurve3);
                                                                            pointElement.Add(pipeCurve3 as Pipe);
                                                                        }
                                                                    }
                                                                }
                                                                transactionT2.Commit();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                catchMessage.AddLine(e.StackTrace);
                                            }
                                            #endregion
                                        }
                                        catch (Exception e)
                                        {
                                            catchMessage.AddLine(e.StackTrace);
                                        }
                                    }
                                    // The commit covers the copy, the repairs and the riser joins
                                    // of this target together.
                                    transaction.Commit();
                                }
                            }
                            catch (Exception e1)
                            {
                                catchMessage.AddLine(e1.StackTrace);
                            }
                        }
                        else
                        {
                            //获取门的朝向 
                            XYZ facingOrientationJi = item_door.FacingOrientation;
                            // The angle between the driver door's and the target door's
                            // FacingOrientation is handed to OuseTypeReproductionMethod, which
                            // uses it only to rotate rebuilt traps.
                            XYZ facingOrientationFei = temp_door.FacingOrientation;
                            double angle = facingOrientationJi.GetAngle(facingOrientationFei, false);
                            try
                            {
                                //执行户型修改功能
                                StringBuilder catchMess, userMess;
                                // The driver's recorded lists, with offsets measured from the
                                // driver door, are rebuilt at the target door. The target record
                                // supplies the door, the rooms, and the fixtures to connect to.
                                OuseTypeReproductionMethod(system, angle, temp_lvl, fromView3, item.PipeClassList, item.FixtureClassList,
                                    item.flexPipeClassList, temp, out catchMess, out userMess);
                                if (catchMess.Length > 0)
                                {
                                    catchMessage.AddLine(catchMess);
                                }
                                if (userMess.Length > 0)
                                {
                                    userMessage.AddLine(userMess);
                                }
                            }
                            catch (Exception e1)
                            {
                                catchMessage.AddLine(e1.StackTrace);
                            }
                        }
                    }
                }
                // Assimilate folds all transactions of this pass into one undo entry. It is
                // reached only when no exception escaped the code above.
                tg.Assimilate();
            }
            return houseTypeList;
        }


        /// <summary>
        ///     获取所有的管
        /// </summary>
        /// <param name="houseTypeDoor"></param>
        /// <returns></returns>
        public List<FamilyInstance> GetAllTheFamilies(string sysName, List<Autodesk.Revit.DB.Architecture.Room> rooms,
            FamilyInstance houseTypeDoor, ref List<PipeClass> pipeClassList, ref List<FamilyInstanceClass> fixtureClassList,
            ref List<FlexPipeClass> flexPipeClassList, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Collects one apartment's content on the door's level. Sanitary fixtures are
            // returned; accessories matching the system go to fixtureClassList, system pipes to
            // pipeClassList, and in "给水" flex pipes to flexPipeClassList. Each record stores
            // positions as a distance and direction from the door point, which
            // OuseTypeReproductionMethod replays around another door. The ref lists are appended
            // to, not cleared, and an element already present by id is not added again.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            List<FamilyInstance> familyInstanceList = new List<FamilyInstance>();
            List<FamilyInstance> fixtureList = new List<FamilyInstance>();
            List<Pipe> pipeList = new List<Pipe>();
            List<FlexPipe> flexPipeList = new List<FlexPipe>();
            // Holds the riser pipes of the rooms stacked over this apartment's rooms, read from
            // the room piping information. Accessories and pipes at the same plan position are
            // treated as part of the riser and left out, and pipes ending at one are flagged.
            List<Pipe> tongqimaoInCurPoint = new List<Pipe>();
            try
            {
                //如果是排水系统
                if (sysName.Equals("排水"))
                {
                    foreach (Autodesk.Revit.DB.Architecture.Room eRoom in rooms)
                    {
                        XYZ point = eRoom.GetPoint();
                        //获取垂直的房间
                        List<Autodesk.Revit.DB.Architecture.Room> pointRooms = Doc.GetVerticalRooms(point);
                        foreach (Autodesk.Revit.DB.Architecture.Room pointRoom in pointRooms)
                        {
                            try
                            {
                                // RoomPipingInformation is filled by
                                // SewageVentRiserCmd.RevitDateGet for each stacked room. pipeId is
                                // used when set, otherwise ventilationId. The id text goes through
                                // Int32.Parse, so a non-numeric value throws and only that room is
                                // skipped. The value 1 is ignored, and an id that does not resolve
                                // to a Pipe is dropped.
                                SewageVentRiserCmd.RoomPipingInformation roomInfor = new SewageVentRiserCmd.RoomPipingInformation();
                                SewageVentRiserCmd.RevitDateGet(Doc, pointRoom.Id, roomInfor);
                                if (roomInfor.pipeId != null)
                                {
                                    int infor1 = Int32.Parse(roomInfor.pipeId);
                                    if (infor1 != 1)
                                    {
                                        Pipe pipeId = Doc.GetElement(new ElementId(infor1)) as Pipe;
                                        if (pipeId != null && pipeId.Id != null)
                                        {
                                            tongqimaoInCurPoint.Add(pipeId);
                                        }
                                    }
                                }
                                else if (roomInfor.ventilationId != null)
                                {
                                    int infor1 = Int32.Parse(roomInfor.ventilationId);
                                    if (infor1 != 1)
                                    {
                                        Pipe pipeId = Doc.GetElement(new ElementId(infor1)) as Pipe;
                                        if (pipeId != null && pipeId.Id != null)
                                        {
                                            tongqimaoInCurPoint.Add(pipeId);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                catchMessage.AddLine(e.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                catchMessage.AddLine(e.StackTrace);
            }
            List<string> families = new List<string>();
            List<string> accessories = new List<string>();
            List<string> strs = new List<string>();
            List<PipeSystemType> pipeSystemTypes = new List<PipeSystemType>();
            //判断是排水系统还是给水系统
            try
            {
                // Each system has its own name fragments: families picks sanitary fixtures,
                // accessories picks accessories and fittings by family name, and strs picks pipes
                // by "系统类型" text. pipeSystemTypes restricts accessories by the system of their
                // first connector. An unknown system name leaves all lists empty, so no fixtures,
                // accessories or pipes are collected.
                if (sysName.Equals("给水"))
                {
                    families = new List<string>() { "浴盆", "淋浴", "热水器", "水槽", "洗面器", "便器" };
                    accessories = new List<string>() { "水龙头", "角阀", "分水器", "截止阀", "三通", "四通", "弯头", "止回阀", "过渡件" };
                    strs = new List<string>() { "家用热水", "家用冷水" };
                    pipeSystemTypes.Add(PipeSystemType.DomesticHotWater);
                    pipeSystemTypes.Add(PipeSystemType.DomesticColdWater);
                }
                else if (sysName.Equals("排水"))
                {
                    families = new List<string>() { "水槽", "洗面器", "便器" };
                    accessories = new List<string>() { "地漏", "清扫口", "存水弯", "三通", "四通", "弯头", "过渡件" };
                    strs = new List<string>() { "污水" };
                    pipeSystemTypes.Add(PipeSystemType.Sanitary);
                }
                else
                {
                    catchMessage.AddLine("所传入的系统名称不正确，请检查");
                }
            }
            catch (Exception e)
            {
                catchMessage.AddLine(e.StackTrace);
            }
            // The door point is the origin of every stored offset, and only elements on the door's
            // level are recorded.
            View fromView = houseTypeDoor.GetViewPlan(Doc, null, "给排水建模");
            ElementId doorLvl = houseTypeDoor.LevelId;
            XYZ doorPoint = houseTypeDoor.GetPoint();
            try
            {
                foreach (Autodesk.Revit.DB.Architecture.Room room in rooms)
                {
                    List<Element> roomElements = new List<Element>();
                    // Balconies, wash rooms, bathrooms and kitchens are searched with the 100 mm
                    // margin and no outline test. Other rooms are searched without the margin, and
                    // family instances whose point, flattened to the boundary height, lies outside
                    // the merged room outline are removed. Pipes are not tested against the
                    // outline.
                    if (room.IsBalcony() || room.IsWashRoom() || room.IsBathroom() || room.IsKitchen())
                    {
                        roomElements = GetRoomElements(room, Doc, fromView, 2, true);
                    }
                    else
                    {
                        roomElements = GetRoomElements(room, Doc, fromView, 2, false);
                        List<Line> roomLines = room.GetCurve().MergeCollection().GetLinesByCurves();
                        JtLine.Merge(ref roomLines);
                        for (int i = 0; i < roomElements.Count; i++)
                        {
                            Element ele1 = roomElements[i];
                            if (ele1 is FamilyInstance)
                            {
                                XYZ ele1Point = ele1.GetPoint();
                                ele1Point = ele1Point.UniteZ(roomLines.First().GetEvaluate().Z);
                                bool isIn = ele1Point.IsInPolygon(roomLines, false);
                                if (!isIn)
                                {
                                    // Removing at index i and stepping i back keeps the next
                                    // element at the same index, so none is skipped.
                                    roomElements.Remove(roomElements[i]);
                                    i--;
                                }
                            }
                        }
                    }
                    foreach (Element ele in roomElements)
                    {
                        if (ele is FamilyInstance)
                        {
                            FamilyInstance fi = (ele as FamilyInstance);
                            string fiName = fi.GetParameter("族").AsValueString();
                            bool flag = false;
                            if (fi.LevelId == doorLvl)
                            {
                                bool del1 = false;
                                foreach (string s in families)
                                {
                                    // A family whose "族" name contains one of the fixture
                                    // fragments goes into the returned list only. flag stays false
                                    // for it, so it gets no FamilyInstanceClass and is not copied
                                    // or rebuilt, only connected to.
                                    if (fiName.Contains(s))
                                    {
                                        del1 = true;
                                        break;
                                    }
                                }
                                if (del1)
                                {
                                    familyInstanceList.Add(fi);
                                }
                                else
                                {
                                    bool del2 = false;
                                    foreach (string s in accessories)
                                    {
                                        if (fiName.Contains(s))
                                        {
                                            // An accessory needs a matching name fragment and a
                                            // first connector whose PipeSystemType is in
                                            // pipeSystemTypes. For example, a "三通" fitting on a
                                            // DomesticColdWater network is taken in "给水" and
                                            // ignored in "排水".
                                            ConnectorSet mgr = fi.MEPModel.ConnectorManager.Connectors;
                                            var con1 = mgr.Cast<Connector>().ToList().First();
                                            if (pipeSystemTypes.Contains(con1.PipeSystemType))
                                            {
                                                del2 = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (del2)
                                    {
                                        bool flagB = false;
                                        XYZ fiPoint = fi.GetPoint();
                                        foreach (Pipe tongqimaoT in tongqimaoInCurPoint)
                                        {
                                            XYZ tongqimao = tongqimaoT.GetCurve().GetEvaluate();
                                            // An accessory at the plan position of a stacked riser
                                            // pipe's GetEvaluate point, compared to two decimals,
                                            // is skipped so riser parts are not copied into each
                                            // apartment.
                                            if (Math.Round(fiPoint.X, 2) == Math.Round(tongqimao.X, 2) &&
                                                Math.Round(fiPoint.Y, 2) == Math.Round(tongqimao.Y, 2))
                                            {
                                                flagB = true;
                                            }
                                        }
                                        if (flagB)
                                        {
                                            continue;
                                        }
                                        fixtureList.Add(fi);
                                        flag = true;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                if (flag)
                                {
                                    // The offset is taken in plan: the point is flattened to the
                                    // door's height before measuring. For a door at (0,0,0) and an
                                    // accessory at (3,4,1), DistanceToDoor is 5 and DirToDoor is
                                    // (0.6,0.8,0). An accessory exactly at the door point would
                                    // make Line.CreateBound throw; the catch around the room loop
                                    // then ends collection for the remaining rooms.
                                    XYZ point = fi.GetPoint();
                                    point = point.UniteZ(doorPoint.Z);
                                    double distance = doorPoint.DistanceTo(point);
                                    XYZ dir = Line.CreateBound(doorPoint, point).Direction;
                                    //获取元素朝向
                                    XYZ instanceFacingOrientation = fi.FacingOrientation;
                                    FamilyInstanceClass fic = new FamilyInstanceClass();
                                    fic.FamilyInstance = fi;
                                    fic.DistanceToDoor = distance;
                                    fic.DirToDoor = dir;
                                    fic.InstanceDir = instanceFacingOrientation;
                                    fic.door = houseTypeDoor;
                                    //判断之前是否记录过了
                                    bool firstOrNot = false;
                                    // Neighbouring room boxes overlap, so the same element can be
                                    // found from two rooms. A second record for the same id is
                                    // skipped.
                                    foreach (var tt in fixtureClassList)
                                    {
                                        if (tt.FamilyInstance.Id == fi.Id)
                                        {
                                            firstOrNot = true;
                                        }
                                    }
                                    if (firstOrNot)
                                    {
                                        continue;
                                    }
                                    fixtureClassList.Add(fic);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (ele is Pipe)
                        {
                            Pipe pipe = ele as Pipe;
                            ElementId lvlId = pipe.GetParameter("参照标高").AsElementId();
                            // Pipes are matched on "参照标高" against the door's level and on "系统类型"
                            // text against strs, so "家用热水" and "家用冷水" pipes are both taken in
                            // "给水".
                            if (lvlId == doorLvl)
                            {
                                string sysType = pipe.GetParameter("系统类型").AsValueString();
                                bool del1 = false;
                                foreach (string s in strs)
                                {
                                    if (sysType.Contains(s))
                                    {
                                        del1 = true;
                                        break;
                                    }
                                }
                                if (del1)
                                {
                                    bool flagA = false;
                                    // A pipe whose GetEvaluate point matches a stacked riser
                                    // pipe's in plan is a riser segment and is not recorded.
                                    XYZ point12 = pipe.GetCurve().GetEvaluate();
                                    foreach (Pipe tongqimaoT in tongqimaoInCurPoint)
                                    {
                                        XYZ tongqimao = tongqimaoT.GetCurve().GetEvaluate();
                                        if (Math.Round(point12.X, 2) == Math.Round(tongqimao.X, 2) &&
                                            Math.Round(point12.Y, 2) == Math.Round(tongqimao.Y, 2))
                                        {
                                            flagA = true;
                                        }
                                    }
                                    if (flagA)
                                    {
                                        continue;
                                    }
                                    // flagB is set when the pipe's end(1) lies at the plan
                                    // position of a stacked riser pipe. It is stored as
                                    // isConnSupervisor.
                                    bool flagB = false;
                                    XYZ point2 = pipe.GetCurve().GetEndPoint(1);
                                    foreach (Pipe tongqimaoT in tongqimaoInCurPoint)
                                    {
                                        XYZ tongqimao = tongqimaoT.GetCurve().GetEvaluate();
                                        tongqimao = tongqimao.UniteZ(point2.Z);
                                        if (Math.Round(point2.X, 2) == Math.Round(tongqimao.X, 2) &&
                                            Math.Round(point2.Y, 2) == Math.Round(tongqimao.Y, 2))
                                        {
                                            flagB = true;
                                        }
                                        else
                                        {
                                            List<Connector> ventConnectors = tongqimaoT.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                            if (ventConnectors.First().IsConnected && !ventConnectors.Last().IsConnected &&
                                                (!ventConnectors.First().IsConnected && ventConnectors.Last().IsConnected))
                                            {
                                                if (point2.DistanceTo(tongqimao) < 200.MmToFoot())
                                                {
                                                    flagB = true;
                                                }
                                            }
                                        }
                                    }
                                    // Unlike accessories, pipe offsets are measured in 3D from the
                                    // door point: for a door at (0,0,0) and a start point at
                                    // (3,0,4), startToDoor is 5 and startDirDoor is (0.6,0,0.8).
                                    // The original end points are kept in qiDian and zhongDian so
                                    // the rebuild can restore their heights.
                                    PipeClass pipeClass = new PipeClass();
                                    XYZ firstPoint = pipe.GetCurve().GetEndPoint(0);
                                    XYZ endPoint = pipe.GetCurve().GetEndPoint(1);
                                    pipeClass.qiDian = firstPoint;
                                    pipeClass.zhongDian = endPoint;
                                    double firstPointDoDoorDis = firstPoint.DistanceTo(doorPoint);
                                    double endPointToDoorDis = endPoint.DistanceTo(doorPoint);
                                    XYZ firstPointDoDoorDir = Line.CreateBound(doorPoint, firstPoint).Direction;
                                    XYZ endPointToDoorDir = Line.CreateBound(doorPoint, endPoint).Direction;
                                    pipeClass.pipe = pipe;
                                    pipeClass.startToDoor = firstPointDoDoorDis;
                                    pipeClass.endToDoor = endPointToDoorDis;
                                    pipeClass.startDirDoor = firstPointDoDoorDir;
                                    pipeClass.endDirDoor = endPointToDoorDir;
                                    pipeClass.door = houseTypeDoor;
                                    ConnectorSet connectors = pipe.ConnectorManager.Connectors;
                                    List<Connector> connectorList = connectors.Cast<Connector>().ToList();
                                    //与卫浴设备连接判定
                                    Connector connector4First = connectorList.First();
                                    Connector connector4Last = connectorList.Last();
                                    // connId1 and connId2 record the id of the first family
                                    // instance attached at each end, found through the connector's
                                    // AllRefs. An end attached only to pipes leaves its field
                                    // untouched.
                                    foreach (Connector connec in connector4First.AllRefs)
                                    {
                                        if (connec.Owner is FamilyInstance)
                                        {
                                            pipeClass.connId1 = connec.Owner.Id.IntegerValue;
                                            break;
                                        }
                                    }
                                    foreach (Connector connec in connector4Last.AllRefs)
                                    {
                                        if (connec.Owner is FamilyInstance)
                                        {
                                            pipeClass.connId2 = connec.Owner.Id.IntegerValue;
                                            break;
                                        }
                                    }
                                    if (flagB)
                                    {
                                        pipeClass.isConnSupervisor = true;
                                    }
                                    else
                                    {
                                        pipeClass.isConnSupervisor = false;
                                    }
                                    Line doorLine = houseTypeDoor.GetWinDoorLine();
                                    // isWellToHome is true only for a horizontal pipe whose line,
                                    // flattened to the door line's height, meets the door line. A
                                    // vertical pipe is never marked.
                                    if (!MepCurveCheck.IsHorizontal_Kz(pipe))
                                    {
                                        pipeClass.isWellToHome = false;
                                    }
                                    else
                                    {
                                        Line pipeLine = pipe.GetCurve().GetLine();
                                        //把pipeLine的高度调整至门的高度
                                        pipeLine = pipeLine.UniteZ(doorLine.GetEvaluate().Z);
                                        //只要与门线存在交点即视为当前户型是含有井到户
                                        XYZ interPoint = doorLine.GetInterPoint(pipeLine, false, null);
                                        if (interPoint != null)
                                        {
                                            pipeClass.isWellToHome = true;
                                        }
                                        else
                                        {
                                            pipeClass.isWellToHome = false;
                                        }
                                    }
                                    //在管的集合中判断如果是添加过了，则应该排除
                                    bool firstOrNot = false;
                                    // Duplicate check by id, for the same reason as with
                                    // accessories. Only a pipe not seen before is also added to
                                    // pipeList.
                                    foreach (var tt in pipeClassList)
                                    {
                                        if (tt.pipe.Id == pipe.Id)
                                        {
                                            firstOrNot = true;
                                        }
                                    }
                                    if (firstOrNot)
                                    {
                                        continue;
                                    }
                                    pipeClassList.Add(pipeClass);
                                    //把管加入到集合中
                                    pipeList.Add(pipe);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        //全部管道的集合中添加软管（给水）
                        try
                        {
                            // Flex pipes are taken only in "给水". They are not filtered by level or
                            // system, so every flex pipe in a room's search box is recorded. Their
                            // offsets come from the first and last connector origins, measured in
                            // 3D from the door point.
                            if (sysName.Equals("给水") && ele is FlexPipe)
                            {
                                FlexPipe flexPipe = ele as FlexPipe;
                                flexPipeList.Add(flexPipe);
                                //计算点到门的距离和方向
                                List<Connector> conns = flexPipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                XYZ conn1 = conns.First().Origin;
                                XYZ conn2 = conns.Last().Origin;
                                double Distanceconn1 = conn1.DistanceTo(doorPoint);
                                double Distanceconn2 = conn2.DistanceTo(doorPoint);
                                XYZ dirconn1 = Line.CreateBound(doorPoint, conn1).Direction;
                                XYZ dirconn2 = Line.CreateBound(doorPoint, conn2).Direction;
                                FlexPipeClass fileClass = new FlexPipeClass();
                                fileClass.flexPipe = flexPipe;
                                fileClass.startToDoor = Distanceconn1;
                                fileClass.endToDoor = Distanceconn2;
                                fileClass.startDirDoor = dirconn1;
                                fileClass.endDirDoor = dirconn2;
                                fileClass.door = houseTypeDoor;
                                flexPipeClassList.Add(fileClass);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failing flex pipe only logs its trace, and the room loop continues
                            // with the next element.
                            catchMessage.AddLine(e.StackTrace);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                catchMessage.AddLine(e1.StackTrace);
            }

            // The returned list holds only sanitary fixtures. Accessories, pipes and flex pipes
            // come back through the ref lists.
            return familyInstanceList;
        }

        /// <summary>
        ///     户型修改方法
        /// </summary>
        /// <returns></returns>
        public List<ElementId> OuseTypeReproductionMethod(string system, double angle, Level level, View view,
            List<PipeClass> pipeClasses, List<FamilyInstanceClass> fixtureClasses, List<FlexPipeClass> flexPipeClassList,
            HouseTypeClass currentHouseType, out StringBuilder catchMessge, out StringBuilder userMessage)
        {
            // Rebuilds the driver's recorded pipes, accessories, traps and flex pipes around the
            // target's door, with each point reflected across a line through that door. It then
            // connects the new elements to each other, to the target's fixtures and, for "排水", to
            // the risers. Each stage runs in its own transaction with its own catch, so a failing
            // stage loses only its own changes and later stages still run on whatever exists.
            catchMessge = new StringBuilder();
            userMessage = new StringBuilder();
            List<ElementId> copiedEIdList = new List<ElementId>();
            FamilyInstance door = currentHouseType.door;
            XYZ doorPoint = door.GetPoint();
            ElementId doorLvl = door.LevelId;
            //过门点的辅助线，用于镜像定位
            XYZ fiveDoorStart = new XYZ(doorPoint.X, doorPoint.Y + 200, doorPoint.Z);
            XYZ fiveDoorEnd = new XYZ(doorPoint.X, doorPoint.Y - 200, doorPoint.Z);
            Line fiveDoor = Line.CreateBound(fiveDoorStart, fiveDoorEnd);
            List<FamilyInstance> houseFamilyInstances = currentHouseType.familyInstance;
            List<Connector> ctreatePipeConList = new List<Connector>();
            //与立管相关联的管
            List<Pipe> riserLinkPipes = new List<Pipe>();
            List<ElementClass> elementList = new List<ElementClass>();
            Line winDoorLine = door.GetWinDoorLine();
            //穿过户门的管
            Pipe fivePipe = null;
            List<Pipe> pipeCopyList = new List<Pipe>();
            try
            {
                using (Transaction trans = new Transaction(Doc, "创建管道 "))
                {
                    trans.Start();
                    foreach (PipeClass pipeClass in pipeClasses)
                    {
                        XYZ startPointToDirection = pipeClass.startDirDoor;
                        XYZ endPointToDirection = pipeClass.endDirDoor;
                        double startPointToDoorDis = pipeClass.startToDoor;
                        double endPointToDoorDis = pipeClass.endToDoor;
                        // The variable names are crossed: mepsys holds the pipe type id and
                        // mepType the system type id. That is the order Pipe.Create takes them in,
                        // system type first and pipe type second.
                        ElementId mepsys = WaterPipe.GetMEPCurveType(pipeClass.pipe, Doc).Id;
                        ElementId mepType = WaterPipe.GetMepSystemType(pipeClass.pipe, Doc).Id;

                        // Worked example: with the target door at (10,0,0), a recorded direction
                        // of (0.6,0.8,0) and a distance of 5, startPos is (13,4,0). Its projection
                        // on fiveDoor is (10,4,0), the direction from there is (1,0,0), and the
                        // reflected startPoint is (7,4,0). A point lying on fiveDoor gives a
                        // zero-length Line.CreateBound, which throws and rolls back every pipe
                        // created in this transaction.
                        XYZ startPos = doorPoint + startPointToDoorDis * startPointToDirection;
                        XYZ endPos = doorPoint + endPointToDoorDis * endPointToDirection;
                        XYZ interLineProjection_start = fiveDoor.Project(startPos).XYZPoint;
                        XYZ interLineProjection_end = fiveDoor.Project(endPos).XYZPoint;
                        XYZ insideDir_start = Line.CreateBound(interLineProjection_start, startPos).Direction;
                        XYZ insideDir_end = Line.CreateBound(interLineProjection_end, endPos).Direction;
                        double startdistance = interLineProjection_start.DistanceTo(startPos);
                        double enddistance = interLineProjection_end.DistanceTo(endPos);
                        XYZ startPoint = interLineProjection_start + startdistance * insideDir_start.Negate();
                        XYZ endPoint = interLineProjection_end + enddistance * insideDir_end.Negate();
                        double pipeRadius = pipeClass.pipe.GetParameter("直径").AsDouble();
                        // Pipes whose reflected ends are within 0.01 of each other are not
                        // created. Otherwise each end gets back the height of the driver pipe's
                        // original end, and the diameter and "偏移" are copied from the driver pipe.
                        if (startPoint.DistanceTo(endPoint) > 0.01)
                        {
                            startPoint = startPoint.UniteZ(pipeClass.qiDian.Z);
                            endPoint = endPoint.UniteZ(pipeClass.zhongDian.Z);
                            Pipe newpipe = Pipe.Create(Doc, mepType, mepsys, doorLvl, startPoint, endPoint);
                            WaterPipe.UpdateMepCurveDiameter(newpipe, pipeRadius);
                            newpipe.GetParameter("偏移").Set(pipeClass.pipe.GetParameter("偏移").AsDouble());
                            pipeCopyList.Add(newpipe);
                            //记录穿过户门的水平管
                            if (MepCurveCheck.IsHorizontal_Kz(newpipe))
                            {
                                // fivePipe ends up as the last created horizontal pipe that
                                // crosses the target's door line. The final "给水" step joins it to
                                // the existing supply.
                                if (winDoorLine != null)
                                {
                                    Line newPipeLine = Line.CreateBound(startPoint, endPoint);
                                    newPipeLine = newPipeLine.UniteZ(winDoorLine.GetEvaluate().Z);
                                    XYZ doorInterPoint = newPipeLine.GetInterPoint(winDoorLine, false, null);
                                    if (doorInterPoint != null)
                                    {
                                        fivePipe = newpipe;
                                    }
                                }
                            }
                            ConnectorSet ConnMgrMEP = newpipe.ConnectorManager.Connectors;
                            ctreatePipeConList.AddRange(ConnMgrMEP.Cast<Connector>().ToList());
                            // For each connector of the driver pipe, the last owner in AllRefs
                            // other than the pipe itself is taken. If that owner is a family
                            // instance, the new pipe is recorded with that instance's driver-side
                            // position, which later groups new pipes that met at the same fixture
                            // or fitting.
                            foreach (Connector connectorPipe in pipeClass.pipe.ConnectorManager.Connectors)
                            {
                                Element connectorElement = null;
                                foreach (Connector connectorLast in connectorPipe.AllRefs)
                                {
                                    if (connectorLast.Owner.Id == pipeClass.pipe.Id)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        connectorElement = connectorLast.Owner;
                                    }
                                }
                                if (connectorElement != null && connectorElement.Id != null && connectorElement is FamilyInstance)
                                {
                                    ElementClass element = new ElementClass();
                                    var fiTemp = connectorElement as FamilyInstance;
                                    element.element = newpipe;
                                    element.point = fiTemp.GetPoint();
                                    elementList.Add(element);
                                }
                            }
                            //记录与立管相关联的管
                            if (system.Equals("排水"))
                            {
                                //找到距离立管最近的管线
                                if (MepCurveCheck.IsHorizontal_Kz(newpipe))
                                {
                                    // A horizontal new drainage pipe is recorded as linked to a
                                    // riser when one of its ends lies within 200.MmToFoot() of
                                    // that riser's GetEvaluate point, brought to the pipe's end
                                    // height.
                                    bool bol1 = false;
                                    foreach (Pipe pipe in riserPipes)
                                    {
                                        if (WaterPipe.IsValid(pipe, Doc))
                                        {
                                            XYZ StereoidLine1 = pipe.GetCurve().GetEvaluate();
                                            StereoidLine1 = StereoidLine1.UniteZ(endPoint.Z);
                                            if (StereoidLine1.DistanceTo(startPoint) < 200.MmToFoot() || StereoidLine1.DistanceTo(endPoint) < 200.MmToFoot())
                                            {
                                                bol1 = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (bol1)
                                    {
                                        riserLinkPipes.Add(newpipe);
                                    }
                                }
                            }
                        }
                    }
                    trans.Commit();
                }
            }
            catch (Exception e)
            {
                catchMessge.AddLine(e.StackTrace);
            }
            // The flex pipe type is looked up once by the name "软管" and used for every flex pipe
            // created below.
            var flexType = WaterPipe.GetMEPCurveTypeByName(Doc, "软管", "");
            //复制卫浴设备并修改参数
            try
            {
                using (Transaction transaction = new Transaction(Doc, "创建族"))
                {
                    transaction.Start();
                    foreach (FamilyInstanceClass fic in fixtureClasses)
                    {
                        FamilyInstance fi = fic.FamilyInstance;
                        // Floor drains, cleanouts, taps and valves are placed at their reflected
                        // offset on the target door's level with the driver instance's symbol.
                        // They are then rotated about a vertical axis through the new point, and
                        // their "偏移" is copied from the driver instance.
                        string fiName = fi.GetParameter("族").AsValueString();
                        //判断族名称
                        if (fiName.Contains("地漏") || fiName.Contains("清扫口") || fiName.Contains("水龙头")
                            || fiName.Contains("角阀") || fiName.Contains("分水器") || fiName.Contains("截止阀"))
                        {
                            double distance = fic.DistanceToDoor;
                            XYZ dir = fic.DirToDoor;
                            XYZ point = doorPoint + distance * dir;
                            //投影到门线上
                            XYZ interLineProjection = fiveDoor.Project(point).XYZPoint;
                            XYZ insideDir = Line.CreateBound(interLineProjection, point).Direction;
                            double interPoints = interLineProjection.DistanceTo(point);
                            XYZ fiPoint = interLineProjection + interPoints * insideDir.Negate();
                            FamilyInstance fi1 = fic.FamilyInstance;
                            FamilySymbol fs = fi1.Symbol;
                            FamilyInstance familyInstance = WaterFamilyInstance.CreateInstance(Doc, fiPoint,
              fs, Doc.GetElement(doorLvl) as Level, -1);
                            houseFamilyInstances.Add(familyInstance);
                            if (fiName.Contains("角阀") || fiName.Contains("截止阀"))
                            {
                                //其他本族方向
                                XYZ fTemp = familyInstance.FacingOrientation;
                                //获取两者间的角度
                                double tempAngle = fi1.FacingOrientation.GetAngle(fTemp, false);
                                // Angle and stop valves are turned by the angle between the driver
                                // instance's facing and the new instance's facing. The value goes
                                // through AngleToRadian before rotating.
                                ElementTransformUtils.RotateElement(Doc, familyInstance.Id,
                                    Line.CreateBound(fiPoint, new XYZ(fiPoint.X, fiPoint.Y, fiPoint.Z + 1)),
                                    tempAngle.AngleToRadian());
                                Doc.Regenerate();
                                // Stop valves get "R" set to 10.MmToFoot(). Each of their
                                // connectors is then joined to a driver pipe connector in
                                // pipeClasses that coincides with it within 0.001.
                                if (fiName.Contains("截止阀"))
                                {
                                    //半径调整为10mm
                                    familyInstance.GetParameter("R").Set(10.MmToFoot());
                                    Doc.Regenerate();
                                    //重新获取连接件
                                    foreach (Connector cop in familyInstance.MEPModel.ConnectorManager.Connectors)
                                    {
                                        Connector copTemp = null;
                                        foreach (PipeClass pipe1 in pipeClasses)
                                        {
                                            Pipe pipe = pipe1.pipe;
                                            foreach (Connector connec in pipe.ConnectorManager.Connectors)
                                            {
                                                if (connec.Origin.IsEqual(cop.Origin, 0.001))
                                                {
                                                    copTemp = connec;
                                                    break;
                                                }
                                            }
                                        }
                                        //首次比较如果相等，则进行连接
                                        if (copTemp != null && copTemp.Origin != null)
                                        {
                                            copTemp.ConnectTo(cop);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //获取门的方向
                                XYZ doorDir = Line.CreateBound(doorPoint, fiPoint).Direction;
                                //设备的前进方向
                                double angleTwo =
                                    (Line.CreateBound(doorPoint, point).Direction).GetAngle(doorDir, false);
                                // Other accessories are turned by the angle between two
                                // directions: from the door to the unreflected point, and from the
                                // door to the reflected point.
                                ElementTransformUtils.RotateElement(Doc, familyInstance.Id,
               Line.CreateBound(fiPoint, new XYZ(fiPoint.X, fiPoint.Y, fiPoint.Z + 1)), angleTwo.AngleToRadian());
                            }
                            familyInstance.GetParameter("偏移").Set(fi1.GetParameter("偏移").AsDouble());
                        }
                        else if (fiName.Contains("存水弯"))
                        {
                            double distance = fic.DistanceToDoor;
                            XYZ dir = fic.DirToDoor;
                            XYZ point = doorPoint + distance * dir;
                            //投影到门线上
                            XYZ interLineProjection = fiveDoor.Project(point).XYZPoint;
                            XYZ insideDir = Line.CreateBound(interLineProjection, point).Direction;
                            double interPoints = interLineProjection.DistanceTo(point);
                            XYZ fiPoint = interLineProjection + interPoints * insideDir.Negate();
                            FamilyInstance fi1 = fic.FamilyInstance;
                            FamilySymbol fs = fi1.Symbol;
                            FamilyInstance familyInstance = WaterFamilyInstance.CreateInstance(Doc, fiPoint, fs,
                                                          Doc.GetElement(doorLvl) as Level, -1);
                            familyInstance.GetParameter("偏移").Set(fi1.GetParameter("偏移").AsDouble());
                            familyInstance.GetParameter("公称直径").Set(fi1.GetParameter("公称直径").AsDouble());
                            //获取存水弯的旋转角度
                            XYZ ewTemp = fi1.FacingOrientation;
                            XYZ ewTemp2 = familyInstance.FacingOrientation;
                            // Traps are turned by the angle between the driver's and the new
                            // instance's facing, plus the door angle passed in, plus 180; for
                            // equal facings and doors facing the same way, that is 180. Afterwards
                            // each trap connector is joined to a newly created pipe connector
                            // lying within 0.001 or 0.2 of it.
                            double filterangle = ewTemp.GetAngle(ewTemp2, false) + angle + 180.0;
                            ElementTransformUtils.RotateElement(Doc, familyInstance.Id,
                                Line.CreateBound(fiPoint, new XYZ(fiPoint.X, fiPoint.Y, fiPoint.Z + 1)),
                                filterangle.AngleToRadian());
                            Doc.Regenerate();
                            foreach (Connector cop in familyInstance.MEPModel.ConnectorManager.Connectors)
                            {
                                Connector copTemp = null;
                                foreach (Pipe pipe1 in pipeCopyList)
                                {
                                    Pipe pipe = pipe1;
                                    foreach (Connector connec in pipe.ConnectorManager.Connectors)
                                    {
                                        if (connec.Origin.IsEqual(cop.Origin, 0.001) || connec.Origin.DistanceTo(cop.Origin) < 0.2)
                                        {
                                            copTemp = connec;
                                            break;
                                        }
                                    }
                                }
                                if (copTemp != null && copTemp.Origin != null)
                                {
                                    copTemp.ConnectTo(cop);
                                }
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                catchMessge.AddLine(e.StackTrace);
            }
            //处理软管
            try
            {
                // Holds the reflected ends of the flex pipes already created. A flex pipe whose
                // reflected start equals one of them within 0.001 is skipped, so two records
                // producing the same start give one flex pipe.
                List<XYZ> everySoftPipeList = new List<XYZ>();
                using (Transaction transaction = new Transaction(Doc, "处理软管"))
                {
                    transaction.Start();
                    foreach (FlexPipeClass flexPipeClass in flexPipeClassList)
                    {
                        XYZ startPointToDirection = flexPipeClass.startDirDoor;
                        XYZ endPointToDirection = flexPipeClass.endDirDoor;
                        double startPointToDoorDis = flexPipeClass.startToDoor;
                        double endPointToDoorDis = flexPipeClass.endToDoor;
                        // Both ends are first placed at their recorded offset from the target
                        // door. fiveDoor is then brought to each end's height before projecting,
                        // so the projection is horizontal and the reflection keeps that end's Z.
                        XYZ startPointToDoor = doorPoint + startPointToDoorDis * startPointToDirection;
                        XYZ endPointToDoor = doorPoint + endPointToDoorDis * endPointToDirection;
                        //用来投影远点
                        fiveDoor = fiveDoor.UniteZ(startPointToDoor.Z);
                        //设置软管的起始点
                        XYZ maptolineStartPoint = startPointToDoor.GetProject(fiveDoor);
                        fiveDoor = fiveDoor.UniteZ(endPointToDoor.Z);
                        XYZ maptolineEndPoint = endPointToDoor.GetProject(fiveDoor);
                        XYZ startdir = Line.CreateBound(maptolineStartPoint, startPointToDoor).Direction;
                        XYZ endDir = Line.CreateBound(maptolineEndPoint, endPointToDoor).Direction;

                        double startRadious = maptolineStartPoint.DistanceTo(startPointToDoor);
                        double endRaduis = maptolineEndPoint.DistanceTo(endPointToDoor);

                        // Same reflection as for rigid pipes: each end is placed on the opposite
                        // side of fiveDoor at the same distance.
                        XYZ flexPipeSp = maptolineStartPoint + startRadious * startdir.Negate();
                        XYZ flexPipeSe = maptolineEndPoint + endRaduis * endDir.Negate();
                        bool flagRepair = false;
                        foreach (XYZ everySoftPipe in everySoftPipeList)
                        {
                            if (everySoftPipe.IsEqual(flexPipeSp, 0.001))
                            {
                                flagRepair = true;
                            }
                        }
                        if (flagRepair)
                        {
                            continue;
                        }
                        else
                        {
                            everySoftPipeList.Add(flexPipeSp);
                            everySoftPipeList.Add(flexPipeSe);
                        }
                        List<XYZ> ptsList = new List<XYZ>() { flexPipeSp, flexPipeSe };
                        var flexpipe1 = Doc.Create.NewFlexPipe(ptsList, flexType as FlexPipeType);
                        // The new flex pipe is put on the target door's level, and its connectors
                        // join the list that the connection stage goes through.
                        flexpipe1.GetParameter("参照标高").Set(doorLvl);
                        ConnectorSet ConnMgrMEP = flexpipe1.ConnectorManager.Connectors;
                        List<Connector> connectors = ConnMgrMEP.Cast<Connector>().ToList();
                        ctreatePipeConList.AddRange(connectors);
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                catchMessge.AddLine(e.StackTrace);
            }
            // Collects the GetEvaluate point of each pipe named in the piping information of the
            // target rooms. Int32.Parse here is outside any try block, so a non-numeric id ends
            // the method with an exception that the caller records.
            List<XYZ> orientationList22 = new List<XYZ>();
            foreach (Autodesk.Revit.DB.Architecture.Room room in currentHouseType.AllRooms)
            {
                var r1 = new SewageVentRiserCmd.RoomPipingInformation();
                SewageVentRiserCmd.RevitDateGet(Doc, room.Id, r1);
                if (r1.pipeId != null)
                {
                    int infor1 = Int32.Parse(r1.pipeId);
                    Pipe pipeId = Doc.GetElement(new ElementId(infor1)) as Pipe;
                    if (pipeId != null && pipeId.Id != null)
                    {
                        orientationList22.Add(pipeId.GetCurve().GetEvaluate());
                    }
                }
            }
            try
            {
                using (Transaction transaction = new Transaction(Doc, "连接"))
                {
                    transaction.Start();
                    // JtTransaction.HandleError is attached before any ConnectTo call in this
                    // transaction.
                    JtTransaction.HandleError(transaction);
                    foreach (Connector con in ctreatePipeConList)
                    {
                        // Connectors of elements removed or replaced by earlier steps are no
                        // longer valid objects and are skipped.
                        if (!con.IsValidObject)
                        {
                            continue;
                        }
                        if (!con.IsConnected)
                        {
                            //判断如果创建的管上的点与立管垂直投影，则记录为立管相关的管
                            bool flagLifu22 = false;
                            XYZ repairPoint = con.Origin;
                            // A free connector lying within 200.MmToFoot() of a riser's end(0),
                            // brought to the connector's height, marks its owner as linked to that
                            // riser.
                            foreach (Pipe riserPipe in riserPipes)
                            {
                                if (WaterPipe.IsValid(riserPipe, Doc))
                                {
                                    XYZ rpoint1 = riserPipe.GetCurve().GetEndPoint(0);
                                    rpoint1 = rpoint1.UniteZ(repairPoint.Z);
                                    if (rpoint1.DistanceTo(repairPoint) < 200.MmToFoot())
                                    {
                                        flagLifu22 = true;
                                        break;
                                    }
                                }
                            }
                            if (flagLifu22)
                            {
                                riserLinkPipes.Add(con.Owner as Pipe);
                            }
                            foreach (FamilyInstance houseFamilyInstance in houseFamilyInstances)
                            {
                                Connector flexCon = null;
                                foreach (Connector fi11 in houseFamilyInstance.MEPModel.ConnectorManager.Connectors)
                                {
                                    // A target fixture connector within 0.001 or 15.MmToFoot() is
                                    // taken as the candidate, but the join happens only when it is
                                    // still unconnected, the plan positions agree to two decimals,
                                    // and the origins coincide within 0.001. In effect, only
                                    // coincident connectors are joined.
                                    if (fi11.Origin.IsEqual(con.Origin, 0.001) || fi11.Origin.DistanceTo(con.Origin) < 15.MmToFoot())
                                    {
                                        flexCon = fi11;
                                        break;
                                    }
                                }
                                if (flexCon != null && flexCon.Origin != null && !flexCon.IsConnected)
                                {
                                    try
                                    {
                                        XYZ conOrigin = con.Origin;
                                        XYZ flexConOrigin = flexCon.Origin;
                                        if (Math.Round(conOrigin.X, 2) == Math.Round(flexConOrigin.X, 2) &&
                                            Math.Round(conOrigin.Y, 2) == Math.Round(flexConOrigin.Y, 2))
                                        {
                                            if (con.Origin.IsEqual(flexCon.Origin, 0.001))
                                            {
                                                con.ConnectTo(flexCon);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        catchMessge.AddLine(e.StackTrace);
                                    }
                                }
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                catchMessge.AddLine(e.StackTrace);
            }
            //按卫浴设备位置对新建的管分组
            Dictionary<XYZ, List<Pipe>> pointPipeDic = new Dictionary<XYZ, List<Pipe>>();
            List<XYZ> distinctPoints = new List<XYZ>();
            List<XYZ> mergedPoints = new List<XYZ>();
            foreach (ElementClass elementClass in elementList)
            {
                bool exist = false;
                foreach (XYZ distinctPoint in distinctPoints)
                {
                    if (distinctPoint != null && elementClass.point != null)
                    {
                        if (elementClass.point.IsEqual(distinctPoint, 0.001))
                        {
                            exist = true;
                        }
                    }
                }
                if (!exist)
                {
                    distinctPoints.Add(elementClass.point);
                }
            }
            foreach (XYZ distinctPoint in distinctPoints)
            {
                bool merged = false;
                foreach (XYZ mergedPoint in mergedPoints)
                {
                    if (distinctPoint.IsEqual(mergedPoint, 0.001))
                    {
                        merged = true;
                    }
                }
                if (merged)
                {
                    continue;
                }
                List<Pipe> pointPipes = new List<Pipe>();
                foreach (ElementClass elementClass in elementList)
                {
                    if (elementClass.point.IsEqual(distinctPoint, 0.001))
                    {
                        if (!pointPipes.Contains(elementClass.element as Pipe))
                        {
                            pointPipes.Add(elementClass.element as Pipe);
                        }
                    }
                    else if (elementClass.point.DistanceTo(distinctPoint) < 30.MmToFoot())
                    {
                        if (!pointPipes.Contains(elementClass.element as Pipe))
                        {
                            pointPipes.Add(elementClass.element as Pipe);
                            mergedPoints.Add(distinctPoint);
                        }
                    }
                }
                if (pointPipes != null && pointPipes.Count > 0)
                {
                    pointPipeDic.Add(distinctPoint, pointPipes);
                }
            }
            //连接污水主立管
            try
            {
                if (system.Equals("排水"))
                {
                    using (Transaction transaction = new Transaction(Doc, "污水主立管"))
                    {
                        transaction.Start();
                        //剔除重复记录的管
                        for (int i = 0; i < riserLinkPipes.Count; i++)
                        {
                            // Duplicates in riserLinkPipes are removed: on a second occurrence of
                            // the same id, the first occurrence is removed and the scan restarts,
                            // so each pipe is left once.
                            if (WaterPipe.IsValid(riserLinkPipes[i], Doc))
                            {
                                int sameCount = 0;
                                for (int k = 0; k < riserLinkPipes.Count; k++)
                                {
                                    if (WaterPipe.IsValid(riserLinkPipes[k], Doc))
                                    {
                                        if (riserLinkPipes[i].Id == riserLinkPipes[k].Id)
                                        {
                                            if (sameCount < 1)
                                            {
                                                sameCount++;
                                            }
                                            else
                                            {
                                                riserLinkPipes.Remove(riserLinkPipes[i]);
                                                i = -1;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        double closeDis = 200.MmToFoot();
                        // riserPipes.Count is read on every iteration, so segments appended by the
                        // fittings below are visited too.
                        for (int r = 0; r < riserPipes.Count; r++)
                        {
                            if (WaterPipe.IsValid(riserPipes[r], Doc))
                            {
                                List<Pipe> disloop = new List<Pipe>();
                                Line riserLine = riserPipes[r].GetCurve().GetLine();
                                foreach (Pipe linkPipe in riserLinkPipes)
                                {
                                    if (WaterPipe.IsValid(linkPipe, Doc))
                                    {
                                        Line linkLine = linkPipe.GetCurve().GetLine();
                                        XYZ linkEndPoint = linkLine.GetEndPoint(1);
                                        Connector desconnectors = null;
                                        foreach (Connector connector in linkPipe.ConnectorManager.Connectors)
                                        {
                                            // Only a link pipe whose free connector sits at its
                                            // end(1) is considered. That end has to project
                                            // strictly between the riser's end heights and lie
                                            // closer than 200.MmToFoot() to the riser line.
                                            if (!connector.IsConnected && linkEndPoint.IsEqual(connector.Origin, 0.001))
                                            {
                                                desconnectors = connector;
                                                break;
                                            }
                                        }
                                        if (desconnectors != null && desconnectors.Origin != null)
                                        {
                                            XYZ desconnectorsOrigin = desconnectors.Origin;
                                            if (WaterPipe.IsValid(linkPipe, Doc))
                                            {
                                                XYZ piple1 = riserLine.Project(desconnectorsOrigin).XYZPoint;
                                                double zDinpiple1 = piple1.Z;
                                                double p1 = riserLine.GetEndPoint(0).Z;
                                                double p2 = riserLine.GetEndPoint(1).Z;
                                                if (zDinpiple1 > p1 && zDinpiple1 < p2 || zDinpiple1 < p1 && zDinpiple1 > p2)
                                                {
                                                    double projectDis = piple1.DistanceTo(desconnectorsOrigin);
                                                    if (projectDis < closeDis)
                                                    {
                                                        bool exist = false;
                                                        foreach (Pipe disPipe in disloop)
                                                        {
                                                            if (disPipe.Id == linkPipe.Id)
                                                            {
                                                                exist = true;
                                                                break;
                                                            }
                                                        }
                                                        if (!exist)
                                                        {
                                                            disloop.Add(linkPipe);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                Doc.Regenerate();
                                if (disloop != null && disloop.Count > 0)
                                {
                                    // One pipe on a riser gets a tee, and the returned curve is
                                    // added to riserPipes. An exception from this tee is discarded
                                    // without a log entry.
                                    if (disloop.Count == 1)
                                    {
                                        Pipe branchPipe = disloop.First();
                                        Autodesk.Revit.DB.MEPCurve pipeCurve = null;
                                        Autodesk.Revit.DB.MEPCurve pipeCurve2 = riserPipes[r];
                                        Autodesk.Revit.DB.MEPCurve pipeCurve3 = branchPipe;
                                        try
                                        {
                                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref pipeCurve2, pipeCurve3, ref pipeCurve);
                                            if (WaterElementId.IsValid(pipeCurve, Doc))
                                            {
                                                riserPipes.Add(pipeCurve as Pipe);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    else if (disloop.Count == 2)
                                    {
                                        // Two pipes are first extended to the intersection of
                                        // their lines, then joined to the riser with
                                        // ConnectionSewagePipeCmd.CreateFourLinks, and a valid
                                        // returned curve is added to riserPipes. Three or more
                                        // pipes are left for the later steps.
                                        Pipe pipe1 = disloop.First();
                                        Pipe pipe2 = disloop.Last();
                                        Line pipeLine1 = pipe1.GetCurve().GetLine();
                                        Line pipeLine2 = pipe2.GetCurve().GetLine();
                                        XYZ interPoint = pipeLine1.GetInterPoint(pipeLine2, true, null);
                                        WaterPipe.MovePipeCon(pipe1, pipeLine1.GetEndPoint(1), interPoint);
                                        WaterPipe.MovePipeCon(pipe2, pipeLine2.GetEndPoint(1), interPoint);
                                        Doc.Regenerate();
                                        StringBuilder cusMess;
                                        Autodesk.Revit.DB.MEPCurve pipeF = ConnectionSewagePipeCmd.CreateFourLinks(riserPipes[r], pipe1, pipe2, level, out cusMess);
                                        if (WaterElementId.IsValid(pipeF, Doc))
                                        {
                                            riserPipes.Add(pipeF as Pipe);
                                            if (cusMess.Length > 0)
                                            {
                                                catchMessge.AddLine(cusMess);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                catchMessge.AddLine(e.StackTrace);
            }
            //创建弯头
            try
            {
                using (Transaction transaction = new Transaction(Doc, "创建弯头"))
                {
                    transaction.Start();
                    // Elbows are made only for groups of exactly two pipes. Groups where both
                    // pipes are riser-linked, or where neither is horizontal, are skipped.
                    foreach (var product in pointPipeDic)
                    {
                        if (product.Value.Count == 2)
                        {
                            Pipe pipeF = product.Value.First();
                            Pipe pipeL = product.Value.Last();
                            if (WaterPipe.IsExit(pipeF, riserLinkPipes) && WaterPipe.IsExit(pipeL, riserLinkPipes))
                            {
                                continue;
                            }
                            if (!MepCurveCheck.IsHorizontal_Kz(pipeF) && !MepCurveCheck.IsHorizontal_Kz(pipeL))
                            {
                                continue;
                            }
                            if (MepCurveCheck.IsHorizontal_Kz(pipeF) && MepCurveCheck.IsHorizontal_Kz(pipeL))
                            {
                                Line pipe1 = pipeF.GetCurve().GetLine();
                                Line pipe2 = pipeL.GetCurve().GetLine();
                                // For two horizontal pipes, a pair is skipped if the pipes are
                                // parallel, or if their intersection lies at or within
                                // 200.MmToFoot() of a riser's GetEvaluate point in plan. It is
                                // also skipped if the end of either pipe nearer the intersection
                                // is already connected. A horizontal pipe paired with a vertical
                                // one goes straight to elbow creation.
                                if (pipe1.IsParallel(pipe2))
                                {
                                    continue;
                                }
                                XYZ point = pipe1.GetInterPoint(pipe2, true, null);
                                bool flagLifu2 = false;
                                foreach (Pipe riserPipe in riserPipes)
                                {
                                    if (WaterPipe.IsValid(riserPipe, Doc))
                                    {
                                        XYZ repairPoint = riserPipe.GetCurve().GetLine().GetEvaluate();
                                        repairPoint = repairPoint.UniteZ(point.Z);
                                        if ((Math.Round(repairPoint.X, 2) == Math.Round(point.X, 2) && Math.Round(repairPoint.Y, 2) == Math.Round(point.Y, 2)) || repairPoint.DistanceTo(point) < 200.MmToFoot())
                                        {
                                            flagLifu2 = true;
                                            break;
                                        }
                                    }
                                }
                                if (flagLifu2)
                                {
                                    continue;
                                }
                                List<Connector> connectors = pipeF.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                if (connectors.First().Origin.DistanceTo(point) < connectors.Last().Origin.DistanceTo(point))
                                {
                                    if (connectors.First().IsConnected)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (connectors.Last().IsConnected)
                                    {
                                        continue;
                                    }
                                }
                                connectors = pipeL.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                if (connectors.First().Origin.DistanceTo(point) < connectors.Last().Origin.DistanceTo(point))
                                {
                                    if (connectors.First().IsConnected)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (connectors.Last().IsConnected)
                                    {
                                        continue;
                                    }
                                }
                            }
                            try
                            {
                                StringBuilder elbowCatchMess, elbowUserMess;
                                // Elbow errors and user text are collected separately. A throw is
                                // logged, and the next group continues inside the same
                                // transaction.
                                WaterPipe.CreateElbowInstance(Doc, pipeL, pipeF, out elbowCatchMess, out elbowUserMess);
                                if (elbowCatchMess.Length > 0)
                                {
                                    catchMessge.AddLine(elbowCatchMess);
                                }
                                if (elbowUserMess.Length > 0)
                                {
                                    userMessage.AddLine(elbowUserMess);
                                }
                            }
                            catch (Exception e)
                            {
                                catchMessge.AddLine(e.StackTrace);
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                catchMessge.AddLine(e.StackTrace);
            }
            //创建三通
            try
            {
                List<Pipe> teePipes = new List<Pipe>();
                List<Pipe> branchPipes = new List<Pipe>();
                List<Pipe> runPipes = new List<Pipe>();
                int teeCount;
                using (Transaction transaction = new Transaction(Doc, "创建三通"))
                {
                    transaction.Start();
                    foreach (var product in pointPipeDic)
                    {
                        List<Pipe> validPipes = new List<Pipe>();
                        foreach (Pipe pointPipe in product.Value)
                        {
                            if (WaterPipe.IsValid(pointPipe, Doc))
                            {
                                if (!WaterPipe.IsExit(pointPipe, validPipes))
                                {
                                    validPipes.Add(pointPipe);
                                }
                            }
                        }
                        // Only groups of exactly three distinct valid pipes take part in the tee
                        // step. If another pipe is parallel to the first, the parallel ones,
                        // including the first, are runs and the rest are branches; otherwise the
                        // first is a branch and the other two are runs. For A and B east-west and
                        // C north-south, A and B are runs and C is a branch.
                        if (validPipes.Count == 3)
                        {
                            teePipes.AddRange(validPipes);
                            Pipe firstPipe = validPipes.First();
                            bool hasParallel = false;
                            Line firstLine = firstPipe.GetCurve().GetLine();
                            foreach (Pipe otherPipe in validPipes)
                            {
                                if (otherPipe.Id == firstPipe.Id)
                                {
                                    continue;
                                }
                                Line otherLine = otherPipe.GetCurve().GetLine();
                                if (otherLine.IsParallel(firstLine))
                                {
                                    hasParallel = true;
                                }
                            }
                            if (hasParallel)
                            {
                                foreach (Pipe validPipe in validPipes)
                                {
                                    Line validLine = validPipe.GetCurve().GetLine();
                                    if (!validLine.IsParallel(firstLine))
                                    {
                                        if (!WaterPipe.IsExit(validPipe, branchPipes))
                                        {
                                            branchPipes.Add(validPipe);
                                        }
                                    }
                                    else
                                    {
                                        if (!WaterPipe.IsExit(validPipe, runPipes))
                                        {
                                            runPipes.Add(validPipe);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (Pipe validPipe in validPipes)
                                {
                                    Line validLine = validPipe.GetCurve().GetLine();
                                    if (validLine.IsParallel(firstLine))
                                    {
                                        if (!WaterPipe.IsExit(validPipe, branchPipes))
                                        {
                                            branchPipes.Add(validPipe);
                                        }
                                    }
                                    else
                                    {
                                        if (!WaterPipe.IsExit(validPipe, runPipes))
                                        {
                                            runPipes.Add(validPipe);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Doc.Regenerate();
                    transaction.Commit();
                }
                //合并同一直线上的管
                using (Transaction transaction = new Transaction(Doc, "创建三通二"))
                {
                    transaction.Start();
                    // Runs of the same system that are parallel, with an end within 100.MmToFoot()
                    // ("给水") or 250.MmToFoot() (otherwise) of each other's line, are merged with
                    // ElowOrMerge. When the result is a pipe, it replaces both in the lists and
                    // the scan restarts at the first run.
                    for (int i = 0; i < runPipes.Count; i++)
                    {
                        Pipe mergePipe = null;
                        if (WaterPipe.IsValid(runPipes[i], Doc))
                        {
                            Line runLine = runPipes[i].GetCurve().GetLine();
                            for (int k = 0; k < runPipes.Count; k++)
                            {
                                if (!WaterPipe.IsValid(runPipes[k], Doc))
                                {
                                    continue;
                                }
                                if (!runPipes[i].GetParameter("系统类型").AsValueString().Equals(runPipes[k].GetParameter("系统类型").AsValueString()))
                                {
                                    continue;
                                }
                                if (runPipes[i].Id == runPipes[k].Id)
                                {
                                    continue;
                                }
                                Line otherLine = runPipes[k].GetCurve().GetLine();
                                if (otherLine.IsParallel(runLine))
                                {
                                    if (system.Equals("给水"))
                                    {
                                        if (runLine.Distance(otherLine.GetEndPoint(0)) < 100.MmToFoot() || runLine.Distance(otherLine.GetEndPoint(1)) < 100.MmToFoot())
                                        {
                                            mergePipe = runPipes[k];
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (runLine.Distance(otherLine.GetEndPoint(0)) < 250.MmToFoot() || runLine.Distance(otherLine.GetEndPoint(1)) < 250.MmToFoot())
                                        {
                                            mergePipe = runPipes[k];
                                            break;
                                        }
                                    }
                                }
                            }
                            if (mergePipe != null && mergePipe.Id != null)
                            {
                                if (WaterPipe.IsValid(mergePipe, Doc))
                                {
                                    if (WaterPipe.IsValid(runPipes[i], Doc))
                                    {
                                        Line mergeLine = mergePipe.GetCurve().GetLine();
                                        Line currentLine = runPipes[i].GetCurve().GetLine();
                                        if (mergeLine.IsParallel(currentLine))
                                        {
                                            Element mergedElement = MEPCurveLinkUtils.ElowOrMerge(mergePipe, runPipes[i]);
                                            if (mergedElement is Pipe)
                                            {
                                                Doc.Regenerate();
                                                Pipe currentPipe = runPipes[i];
                                                if (WaterPipe.IsValid(mergePipe, Doc))
                                                {
                                                    runPipes.Remove(mergePipe);
                                                }
                                                if (WaterPipe.IsValid(currentPipe, Doc))
                                                {
                                                    runPipes.Remove(currentPipe);
                                                }
                                                runPipes.Add(mergedElement as Pipe);
                                                if (WaterPipe.IsValid(mergePipe, Doc))
                                                {
                                                    branchPipes.Remove(mergePipe);
                                                }
                                                if (WaterPipe.IsValid(currentPipe, Doc))
                                                {
                                                    branchPipes.Remove(currentPipe);
                                                }
                                                branchPipes.Add(mergedElement as Pipe);
                                                runPipes.Remove(currentPipe);
                                                i = -1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        Doc.Regenerate();
                    }
                    transaction.Commit();
                }
                //未连接的管与最近的同系统管创建三通
                teeCount = 0;
                // A tee pipe with a free connector is joined to the nearest other tee pipe of the
                // same system whose line contains the projection of the free point, brought to
                // that line's height, within 400.MmToFoot(). For candidates at 150 mm and 300 mm,
                // the first is chosen. Each tee restarts the scan, and teeCount stops new tees
                // after 100 so the loop ends.
                for (int i = 0; i < teePipes.Count; i++)
                {
                    if (teeCount < 100)
                    {
                        if (WaterPipe.IsValid(teePipes[i], Doc))
                        {
                            bool allConnected = true;
                            Connector freeConnector = null;
                            foreach (Connector connector in teePipes[i].ConnectorManager.Connectors)
                            {
                                if (!connector.IsConnected)
                                {
                                    allConnected = false;
                                    freeConnector = connector;
                                    break;
                                }
                            }
                            if (!allConnected && freeConnector != null && freeConnector.Origin != null)
                            {
                                double minDistance = 400.MmToFoot();
                                Pipe mainPipe = null;
                                for (int k = 0; k < teePipes.Count; k++)
                                {
                                    if (!WaterPipe.IsValid(teePipes[k], Doc))
                                    {
                                        continue;
                                    }
                                    if (!teePipes[k].GetParameter("系统类型").AsValueString().Equals(teePipes[i].GetParameter("系统类型").AsValueString()))
                                    {
                                        continue;
                                    }
                                    if (teePipes[k].Id == teePipes[i].Id)
                                    {
                                        continue;
                                    }
                                    Line otherLine = teePipes[k].GetCurve().GetLine();
                                    XYZ freePoint = freeConnector.Origin;
                                    freePoint = freePoint.UniteZ(otherLine.GetEvaluate().Z);
                                    XYZ projectPoint = freePoint.GetProject(otherLine);
                                    if (projectPoint.IsInLine(otherLine, false))
                                    {
                                        if (projectPoint.DistanceTo(freePoint) < minDistance)
                                        {
                                            minDistance = projectPoint.DistanceTo(freePoint);
                                            mainPipe = teePipes[k];
                                        }
                                    }
                                }
                                if (mainPipe != null && mainPipe.Id != null)
                                {
                                    using (Transaction transaction = new Transaction(Doc, "创建三通"))
                                    {
                                        transaction.Start();
                                        try
                                        {
                                            Autodesk.Revit.DB.MEPCurve pipeCurve3 = null;
                                            Autodesk.Revit.DB.MEPCurve pipeCurve = mainPipe;
                                            Autodesk.Revit.DB.MEPCurve pipeCurve2 = teePipes[i];
                                            // Each tee has its own transaction. The curve returned
                                            // by NewTeeFitting joins teePipes, so later free ends
                                            // can tee into it.
                                            teeCount++;
                                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref pipeCurve, pipeCurve2, ref pipeCurve3);
                                            teePipes.Add(pipeCurve3 as Pipe);
                                            teePipes.Add(pipeCurve3 as Pipe);
                                            i = -1;
                                        }
                                        catch (Exception e)
                                        {
                                            catchMessge.AddLine(e.StackTrace);
                                        }
                                        transaction.Commit();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                catchMessge.AddLine(e.StackTrace);
            }
            //处理户型信息
            try
            {
                using (Transaction transaction = new Transaction(Doc, "处理户型"))
                {
                    transaction.Start();
                    //获取新建的管的列表
                    if (system.Equals("给水"))
                    {
                        // Supply: nowPipe is the pipe in geishui that matches fivePipe's system
                        // type, is on the door's level, is horizontal, and crosses the target's
                        // door line. It is the existing pipe that enters this apartment.
                        Pipe nowPipe = null;
                        if (fivePipe != null && WaterPipe.IsValid(fivePipe, Doc))
                        {
                            foreach (Pipe waterPipe in geishui)
                            {
                                if (WaterPipe.IsValid(waterPipe, Doc))
                                {
                                    if (waterPipe.GetParameter("系统类型").AsValueString().Equals(fivePipe.GetParameter("系统类型").AsValueString()))
                                    {
                                        Level toplvl1 = Doc.GetElement(waterPipe.GetParameter("参照标高").AsElementId()) as Level;
                                        if (toplvl1.Id == doorLvl)
                                        {
                                            Line topcurve = waterPipe.GetCurve().GetLine();
                                            if (winDoorLine != null && Math.Round(topcurve.GetEndPoint(0).Z, 2) == Math.Round(topcurve.GetEndPoint(1).Z, 2))
                                            {
                                                topcurve = topcurve.UniteZ(winDoorLine.GetEvaluate().Z);
                                                XYZ lineInterpoint = winDoorLine.GetInterPoint(topcurve, false, null);
                                                //判断是否穿过户门
                                                if (lineInterpoint != null)
                                                {
                                                    nowPipe = waterPipe;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (fivePipe != null && WaterPipe.IsValid(fivePipe, Doc))
                        {
                            if (nowPipe != null && WaterPipe.IsValid(nowPipe, Doc))
                            {
                                // Same sequence as in the stacked copy: from fivePipe's first
                                // connected connector, the first Pipe and then the first
                                // FamilyInstance in the walk are deleted, and the next Pipe is
                                // joined to nowPipe with ElowOrMerge.
                                Connector con = null;
                                foreach (Connector conConnection in fivePipe.ConnectorManager.Connectors)
                                {
                                    if (conConnection.IsConnected)
                                    {
                                        con = conConnection;
                                        break;
                                    }
                                }
                                if (con != null && con.Origin != null)
                                {
                                    List<ParentPipe> conList = new List<ParentPipe>();
                                    conList = CommonUtil.MainGetConnectorPipe(con, conList);
                                    for (int i = 0; i < conList.Count; i++)
                                    {
                                        if (conList[i].Element is Pipe)
                                        {
                                            Doc.Delete(conList[i].Element.Id);
                                            conList.Remove(conList[i]);
                                            break;
                                        }
                                    }
                                    for (int i = 0; i < conList.Count; i++)
                                    {
                                        if (conList[i].Element is FamilyInstance)
                                        {
                                            Doc.Delete(conList[i].Element.Id);
                                            conList.Remove(conList[i]);
                                            break;
                                        }
                                    }
                                    Pipe connecterPipe = null;
                                    for (int i = 0; i < conList.Count; i++)
                                    {
                                        if (conList[i].Element is Pipe)
                                        {
                                            connecterPipe = conList[i].Element as Pipe;
                                            break;
                                        }
                                    }
                                    if (connecterPipe != null && connecterPipe.Id != null)
                                    {
                                        if (WaterPipe.IsValid(nowPipe, Doc))
                                        {
                                            MEPCurveLinkUtils.ElowOrMerge(connecterPipe, nowPipe);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    transaction.Commit();
                }
                // Drainage: each riser-linked pipe with a free connector is teed into the riser it
                // reaches, but only when exactly one riser qualified.
                if (system.Equals("排水"))
                {
                    //存在立管，且需要进入立管内找到对应的立管连接
                    using (Transaction transaction = new Transaction(Doc, "污水主立管"))
                    {
                        transaction.Start();
                        foreach (Pipe mm in riserLinkPipes)
                        {
                            if (WaterPipe.IsValid(mm, Doc))
                            {
                                Connector desconnectors = null;
                                foreach (Connector connector in mm.ConnectorManager.Connectors)
                                {
                                    if (!connector.IsConnected)
                                    {
                                        desconnectors = connector;
                                        break;
                                    }
                                }
                                if (desconnectors != null && desconnectors.Origin != null)
                                {
                                    XYZ desconnectorsOrigin = desconnectors.Origin;
                                    //找到距离最近的立管，最大距离200
                                    List<Pipe> disloop = new List<Pipe>();
                                    // closeDis shrinks with each closer riser, and every such
                                    // riser is added, so disloop can hold more than one. With
                                    // risers met at 150 mm and then 100 mm, both are added and no
                                    // tee is made. Met at 100 mm and then 150 mm, only the first
                                    // is added and gets the tee.
                                    double closeDis = 200.MmToFoot();
                                    foreach (Pipe riserPipe1 in riserPipes)
                                    {
                                        if (WaterPipe.IsValid(riserPipe1, Doc))
                                        {
                                            Line riserLine1 = riserPipe1.GetCurve().GetLine();
                                            XYZ piple1 = riserLine1.Project(desconnectorsOrigin).XYZPoint;
                                            var zDinpiple1 = piple1.Z;
                                            var p1 = riserLine1.GetEndPoint(0).Z;
                                            var p2 = riserLine1.GetEndPoint(1).Z;
                                            if (zDinpiple1 > p1 && zDinpiple1 < p2 || zDinpiple1 < p1 && zDinpiple1 > p2)
                                            {
                                                if (piple1.DistanceTo(desconnectorsOrigin) < closeDis)
                                                {
                                                    closeDis = piple1.DistanceTo(desconnectorsOrigin);
                                                    disloop.Add(riserPipe1);
                                                }
                                            }
                                        }
                                    }
                                    Doc.Regenerate();
                                    if (disloop != null && disloop.Count > 0)
                                    {
                                        if (disloop.Count == 1)
                                        {
                                            Autodesk.Revit.DB.MEPCurve pipeCurve = null;
                                            Autodesk.Revit.DB.MEPCurve pipeCurve2 = disloop.First();
                                            Autodesk.Revit.DB.MEPCurve pipeCurve3 = mm;
                                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref pipeCurve2, pipeCurve3, ref pipeCurve);
                                            // The returned curve is added to riserPipes. The list
                                            // being enumerated is riserLinkPipes, so growing
                                            // riserPipes here does not disturb the loop.
                                            riserPipes.Add(pipeCurve as Pipe);
                                        }
                                    }
                                }
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                catchMessge.AddLine(e.StackTrace);
            }
            return copiedEIdList;
        }
    }
}
