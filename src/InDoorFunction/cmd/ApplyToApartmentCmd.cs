/*
 * Loads five valve, manifold and faucet families, reads the apartment groups from the model, and
 * opens a modeless WPF form that drives the rest of the work. The form gets this instance and an
 * external event handler, then calls the public methods. Jump switches to the floor plan and
 * selects the current unit's rooms. The other methods place globe valves, manifolds, faucets and
 * angle valves, then pipes, component connections and pipe diameter calculation for that unit.
 * They share state through the public fields. Each step collects log text in one StringBuilder for
 * a debug log and user-facing messages in another shown in a task dialog.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionPublic;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.FormUtil.entity;
using ObnoRex.ResidentialWaterMonomer.FormUtil.form;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.form;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.cmd
{
    //将设计信息应用到户内
    [TransactionAttribute(TransactionMode.Manual)]
    public class ApplyToApartmentCmd : YjBaseCommand
    {
        //外部事件
        private ExternalEventHandlerBase externalEventLayout = null;
        private dynamic form;//UI窗体 (dynamic: a field of a WPF type keeps the command from loading outside Revit)
        /// <summary>
        /// Filled in DoWork from the model's room data; each group's unitTypes list is then
        /// reordered by floor and door X coordinate.
        /// </summary>
        public List<UnitTypeSum> sumUnitTypes;
        /// <summary>
        /// The unit the form is working on. No method in this class assigns it, so it must be set
        /// before Jump or any creation method runs; they read its rooms, door and floor.
        /// </summary>
        public UnitType unitTypeReturn = null;
        public UnitTypeSum unit = null;
        /// <summary>
        /// Starts empty and is replaced with the current unit's rooms in Jump. GlobeValueInstance
        /// and ManifoldInstance read parameters from its first room, so on an empty list First()
        /// throws and their catch shows the message.
        /// </summary>
        public List<Room> rooms = new List<Room>();
        /// <summary>
        /// Assigned by TubeCalculation from the current unit's door just before this instance is
        /// passed to the diameter command.
        /// </summary>
        public FamilyInstance door = null;
        /// <summary>
        /// Read by Jump to find the plan view; it is never assigned inside this class.
        /// </summary>
        public Level level;//跳转楼层
        /// <summary>
        /// Entry point. It loads the families, sorts the unit data, registers the external event
        /// and shows the form. It returns Succeeded even when a step fails, because failures are
        /// only reported in a dialog.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbError = new StringBuilder();
            try
            {
                ///加载工具族
                JtFamily.Load(Doc, "分水器", BPath.ProgramPath + @"\FamilyLib\2018\ApplyToApartmentFamily\分水器-不带阀件.rfa", out sb);//加载分水器
                JtFamily.Load(Doc, "角阀-冷水", BPath.ProgramPath + @"\FamilyLib\2018\ApplyToApartmentFamily\角阀-冷水.rfa", out sb);//加载角阀-冷水
                JtFamily.Load(Doc, "角阀-热水", BPath.ProgramPath + @"\FamilyLib\2018\ApplyToApartmentFamily\角阀-热水.rfa", out sb);//加载角阀-热水
                JtFamily.Load(Doc, "截止阀", BPath.ProgramPath + @"\FamilyLib\2018\ApplyToApartmentFamily\截止阀.rfa", out sb);//加载截止阀
                JtFamily.Load(Doc, "洗衣机水龙头", BPath.ProgramPath + @"\FamilyLib\2018\ApplyToApartmentFamily\洗衣机水龙头.rfa", out sb);//加载洗衣机水龙头
                //获取户型信息
                sumUnitTypes = UseRoomInfoUtil.GetRoomInfo(Doc);
                /// 将每个户型序号排序
                foreach (UnitTypeSum unit in sumUnitTypes)
                {
                    List<UnitType> lUnit = new List<UnitType>();
                    // Sorts by floor, then by the X coordinate of the door's location point. For
                    // example, doors at (floor 2, X=10), (floor 2, X=-5) and (floor 1, X=30) end
                    // up ordered floor 1 X=30, floor 2 X=-5, floor 2 X=10. A door whose Location
                    // is not a LocationPoint gives null here, throws, and lands in the catch
                    // below.
                    lUnit = unit.unitTypes.OrderBy(x => x.floor).ThenBy(x => (x.door.Location as LocationPoint).Point.X).ToList<UnitType>();
                    // The sorted copy replaces the group's list in place, so the form sees units
                    // in floor-then-X order.
                    unit.unitTypes = new List<UnitType>();
                    unit.unitTypes.AddRange(lUnit);
                }

                // The handler is created and registered before the form receives it. Model changes
                // started from the modeless window run through this Revit external event.
                externalEventLayout = new ExternalEventUtil(Doc);
                externalEventLayout.RegisterEvent();
                // The form receives this command, so its buttons can call back into Jump and the
                // creation methods and set the shared fields.
                form = new ApplyToApartmentForm(commandData, externalEventLayout, this);
                // Parents the window to Revit and places it at a fixed screen position. Show is
                // modeless, so DoWork returns while the form stays open.
                ParentWindowHandle.ParentWPFOwner.SetWinOwner(form);
                form.WindowStartupLocation = WindowStartupLocation.Manual;
                form.Left = 225;
                form.Top = 150;
                form.Show();
            }
            catch (Exception ex)
            {
                // Any failure while loading families, reading units or building the form is shown
                // here; the command still reports success.
                Autodesk.Revit.UI.TaskDialog.Show("a", JtException.ExceptionMessage(ex));
            }
            return Result.Succeeded;
        }

        //跳转到当前操作的层级
        public void Jump()
        {
            // Gets the plan view with the given name on the target level and makes it the active
            // view before the rooms are shown.
            View view = level.GetViewPlan(Doc, null, "给排水建模平面");
            YjBaseCommand.commandData.Application.ActiveUIDocument.ActiveView = view;
            List<ElementId> eles = new List<ElementId>();
            // Collects the unit's room ids and copies its room list into the rooms field. The
            // later creation methods all work on this list.
            unitTypeReturn.rooms.ForEach(x => eles.Add(x.Id));
            rooms = unitTypeReturn.rooms;
            // Zooms to the unit's rooms and also selects them, so the user can see which unit the
            // following steps will act on.
            UIDoc.ShowElements(eles);
            UIDoc.Selection.SetElementIds(eles);
        }

        /// <summary>
        /// 创建截止阀
        /// </summary>
        public void GlobeValueInstance()
        {
            // Places a globe valve only if a stored house-type record for this unit asks for one.
            // The valve goes in the kitchen, starting from the pipe line nearest the entrance
            // door.
            try
            {
                DebugLog debugLog = new DebugLog("创建截止阀", SoftWareType.ECW_RESIDENTIAL);
                StringBuilder sb = new StringBuilder();
                StringBuilder sbError = new StringBuilder();
                bool flagHave = false;
                // The unit and house-type values come from the first room only; all rooms of the
                // unit are assumed to carry the same values.
                string entrance = rooms.First().LookupParameter("单元信息").AsString();//获取单元
                string houseType = rooms.First().LookupParameter("户型信息").AsString();//户型
                List<DFWaterHouseTypeInfo> waterHouseTypes = new List<DFWaterHouseTypeInfo>();
                // Fills waterHouseTypes with the design records saved in the document.
                StoreDateInfoRepair.RevitDateGet(Doc, waterHouseTypes);//读取户型信息
                foreach (DFWaterHouseTypeInfo water in waterHouseTypes)
                {
                    // A record matches when its entrance equals the unit value and its houseType
                    // contains the room's house type. Any matching record whose indoorValve is
                    // "安装" enables creation; non-matching records are skipped.
                    if (water.entrance.Equals(entrance) && water.houseType.Contains(houseType))
                    {
                        if (water.indoorValve.Equals("安装"))
                        {
                            flagHave = true;
                            break;
                        }
                    }
                }
                if (flagHave)
                {
                    // Collects the kitchens, then picks the first one whose name has no "西". If
                    // every kitchen contains it, kitRoom stays null and creation stops below.
                    List<Room> kitRooms = new List<Room>();
                    foreach (Room item in rooms)
                    {
                        if (item.IsKitchen())
                        {
                            kitRooms.Add(item);
                        }
                    }
                    Room kitRoom = null;//厨房
                    ///筛选不是西厨的厨房
                    foreach (Room rs in kitRooms)
                    {
                        /// 西厨
                        if (!rs.Name.Contains("西"))
                        {
                            kitRoom = rs;
                            break;
                        }
                    }
                    // Rooms used for the boundary curves: every room of the unit except balconies,
                    // bedrooms, bathrooms and cloakrooms.
                    List<Room> listRoom = new List<Room>();//筛选去除阳台，卧室，卫生间，衣帽间的房间
                    foreach (Room rss in rooms)
                    {
                        if (!rss.IsBalcony() && !rss.IsBedroom() && !rss.IsBathroom() && !rss.IsCloakRoom())
                        {
                            listRoom.Add(rss);
                        }
                    }
                    // Builds the outline curves of those rooms on the unit's floor; warnings go to
                    // sb and blocking problems to sbError.
                    List<Curve> curves = WaterGetRoomCurves.GetRoomLineList(listRoom, Doc, unitTypeReturn.floor, out sb, out sbError);
                    if (sb.Length > 0)
                    {
                        debugLog.Error(sb.ToString());
                    }
                    // A blocking curve error ends the method after showing the dialog, before any
                    // valve is created.
                    if (sbError.Length > 0)
                    {
                        JtTaskDialog.Show(TaskDialog, sbError.ToString());
                        return;
                    }
                    /// 获取门点位
                    XYZ doorPoint = unitTypeReturn.door.GetPoint();
                    /// 获取最小墙宽
                    int width = Convert.ToInt32(SegmentationUtil.GetMinWallWidthByRooms(Doc, rooms));

                    // The kitchen check comes after the curve and wall-width work; without a
                    // kitchen the method stops with a message.
                    if (kitRoom == null)
                    {
                        sbError.AddLine("请查看此户型是否存在厨房!");
                        JtTaskDialog.Show(TaskDialog, sbError.ToString());
                        return;
                    }

                    /// 获取管路(临近门的直线)
                    Line line = WaterLine.GetNearLine(doorPoint, WaterLine.GetLinesByCurves(curves));
                    /// 垂足
                    XYZ foot = doorPoint.GetProject(line);
                    /// 创建截至阀
                    CreateGlobeValueUtil createGlobeValueUtil = new CreateGlobeValueUtil();
                    StringBuilder sbValveLog;
                    StringBuilder sbValveError;
                    // The valve is created from the foot of the perpendicular dropped from the
                    // door point onto the curve line nearest the door, together with the kitchen,
                    // the curves and the rounded wall width.
                    createGlobeValueUtil.CreateGlobeValueInstance(Doc, kitRoom, curves, foot, width, out sbValveLog, out sbValveError);
                    if (sbValveError.Length > 0)
                    {
                        sbError.Append(sbValveError);
                    }
                    if (sbValveLog.Length > 0)
                    {
                        sb.Append(sbValveLog);
                    }
                }
                else
                {
                    // Reported as a dialog message when no record enabled the valve.
                    sbError.AddLine("此户型无需创建截止阀");
                }
                // Log text from all steps goes to the debug log, and collected user messages are
                // shown once at the end.
                if (sb.Length > 0)
                {
                    debugLog.Error(sb.ToString());
                }
                if (sbError.Length > 0)
                {
                    JtTaskDialog.Show(TaskDialog, sbError.ToString());
                }

            }
            catch (Exception ex)
            {
                JtTaskDialog.Show(TaskDialog, JtException.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// 创建分水器
        /// </summary>
        public void ManifoldInstance()
        {
            // Places a manifold when a matching stored record has waterSeparator set to "安装", then
            // opens a window listing the created elements.
            try
            {
                List<Elemente> createrEleList = new List<Elemente>();
                DebugLog debugLog = new DebugLog("创建分水器", SoftWareType.ECW_RESIDENTIAL);
                StringBuilder sb = new StringBuilder();
                StringBuilder sbError = new StringBuilder();
                bool flagHave = false;
                string entrance = rooms.First().LookupParameter("单元信息").AsString();//获取单元
                string houseType = rooms.First().LookupParameter("户型信息").AsString();//户型
                List<DFWaterHouseTypeInfo> waterHouseTypes = new List<DFWaterHouseTypeInfo>();
                StoreDateInfoRepair.RevitDateGet(Doc, waterHouseTypes);//读取户型信息
                foreach (DFWaterHouseTypeInfo water in waterHouseTypes)
                {
                    // Same matching rule as the globe valve: equal entrance and a houseType that
                    // contains the room's house type.
                    if (water.entrance.Equals(entrance) && water.houseType.Contains(houseType))
                    {
                        if (water.waterSeparator.Equals("安装"))
                        {
                            flagHave = true;
                            break;
                        }
                    }
                }
                if (flagHave)
                {
                    List<Elemente> createredEleList;
                    // The creation call writes its own log and error text into sb and sbError
                    // through the out parameters.
                    new CreateManifoldUtil().CreateManifoldInstance(Doc, rooms, out sb, out sbError, out createredEleList);
                    if (createredEleList != null && createredEleList.Count > 0)
                    {
                        foreach (Elemente ele in createredEleList)
                        {
                            createrEleList.Add(ele);
                        }
                    }
                }
                else
                {
                    sbError.AddLine("此户型无需创建分水器");
                }
                // The result window opens only when at least one element was created; it is
                // centred and modeless.
                if (createrEleList != null && createrEleList.Count > 0)
                {
                    ///外部事件
                    ExternalEventUtil externalEventLayout = new ExternalEventUtil();
                    externalEventLayout = new ExternalEventUtil(UIDoc.Document);
                    externalEventLayout.RegisterEvent();
                    ShowElement showEle = new ShowElement(UIDoc, createrEleList);//创建过得元素
                    ParentWindowHandle.ParentWPFOwner.SetWinOwner(showEle);
                    showEle.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    showEle.Left = 225;
                    showEle.Top = 150;
                    showEle.Show();
                }
                if (sb.Length > 0)
                {
                    debugLog.Error(sb.ToString());
                }
                if (sbError.Length > 0)
                {
                    JtTaskDialog.Show(TaskDialog, sbError.ToString());
                }
            }
            catch (Exception ex)
            {
                JtTaskDialog.Show(TaskDialog, JtException.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// 创建角阀水龙头
        /// </summary>
        public void AngleValveAndFaucet()
        {
            // Inside one transaction group, creates washing-machine faucets and then angle valves
            // for the current unit, then shows the created elements.
            DebugLog debugLog = new DebugLog("角阀水龙头", SoftWareType.ECW_RESIDENTIAL);
            StringBuilder sb = new StringBuilder();
            StringBuilder sbError = new StringBuilder();
            ///创建的元素
            List<Elemente> createrEleList = new List<Elemente>();
            try
            {
                // The group is assimilated only on the success path, so all its transactions
                // become one undo step. If the group is disposed without that, Revit rolls back
                // the work done inside it.
                using (TransactionGroup tranGroup = new TransactionGroup(Doc, "创建"))
                {
                    tranGroup.Start();
                    // With no rooms selected, only an error is recorded and nothing is created.
                    if (rooms == null || rooms.Count == 0)
                    {
                        sbError.AddLine("请选择要创建的户型");
                    }
                    else
                    {
                        //创建洗衣机使用的水龙头
                        List<FamilyInstance> faucetInstances = new List<FamilyInstance>();/// 洗衣机水龙头
                        foreach (Room room in rooms)
                        {
                            // Only bathrooms, wash rooms, balconies and rooms whose name contains
                            // "厨房" are scanned for fixtures.
                            if (room.IsBathroom() || room.IsWashRoom() || room.IsBalcony() || room.Name.Contains("厨房"))
                            {
                                ///获取当前室内设备
                                List<ElementId> elemIds = room.GetAllElements(Doc);
                                if (elemIds != null)
                                {
                                    List<FamilyInstance> tapInstances = new List<FamilyInstance>();/// 水龙头
                                    foreach (ElementId eleId in elemIds)
                                    {
                                        // Every element id from the room is cast to
                                        // FamilyInstance. An element that is not a family instance
                                        // gives null here and is skipped.
                                        FamilyInstance fam = Doc.GetElement(eleId) as FamilyInstance;
                                        if (fam == null)
                                        {
                                            continue;
                                        }
                                        string name = fam.Symbol.FamilyName;
                                        // Plumbing fixtures whose family name contains "水龙头" are
                                        // collected as existing faucets; electrical equipment
                                        // named "洗衣机" is checked against them.
                                        if (fam.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures)
                                        {
                                            if (name.Contains("水龙头"))
                                            {
                                                tapInstances.Add(fam);
                                            }
                                        }
                                        else if (fam.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ElectricalEquipment)
                                        {
                                            if (name.Contains("洗衣机"))
                                            {
                                                bool flag = false;
                                                // A washing machine counts as served if a faucet
                                                // already collected in this room has stored
                                                // angle-valve data whose MemberId equals the
                                                // machine's id. Only faucets that came earlier in
                                                // elemIds have been collected at this point.
                                                foreach (FamilyInstance tap in tapInstances)
                                                {
                                                    DFAngleValueInfoEntity dFAngleValueInfo = new DFAngleValueInfoEntity();
                                                    StoreDateInfoRepair.RevitDateGet(Doc, tap.Id, dFAngleValueInfo);
                                                    if (dFAngleValueInfo != null)
                                                    {
                                                        ElementId eId = new ElementId(Convert.ToInt32(dFAngleValueInfo.MemberId));
                                                        if (eId == fam.Id)
                                                        {
                                                            flag = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                // Machines without a linked faucet are queued so a
                                                // faucet is created for each of them.
                                                if (!flag)
                                                {
                                                    faucetInstances.Add(fam);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        //创建水龙头
                        StringBuilder sbTapLog;
                        StringBuilder sbTapError;
                        List<Elemente> tapEleList;
                        // Creates faucets for the queued washing machines; the returned element
                        // list is iterated directly.
                        CreateWaterTapUtil.CreateWaterDrangesInstances(Doc, faucetInstances, out sbTapLog, out sbTapError, out tapEleList);
                        foreach (Elemente e in tapEleList)
                        {
                            createrEleList.Add(e);
                        }
                        if (sbTapError.Length > 0)
                        {
                            sbError.AddLine("水龙头:\n" + sbTapError?.ToString());
                        }
                        if (sbTapLog.Length > 0)
                        {
                            sb.Append(sbTapLog);
                        }
                        //创建角阀
                        StringBuilder sbAngleLog;
                        StringBuilder sbAngleError;
                        List<Elemente> angleEleList;
                        // Angle valves are created for the whole room list, not just the rooms
                        // scanned above.
                        CreateAngleValueUtil.CreateAngleValuesInstance(Doc, rooms, out sbAngleLog, out sbAngleError, out angleEleList);
                        if (angleEleList != null && angleEleList.Count > 0)
                        {
                            foreach (Elemente e in angleEleList)
                            {
                                createrEleList.Add(e);
                            }
                        }
                        if (sbAngleError.Length > 0)
                        {
                            sbError.AddLine("角阀:\n" + sbAngleError?.ToString());
                        }
                        if (sbAngleLog.Length > 0)
                        {
                            sb.AddLine(sbAngleLog);
                        }
                        tranGroup.Assimilate();
                    }
                }
                // Opens the list window for all faucets and valves created, at a fixed position
                // slightly offset from the main form.
                if (createrEleList != null && createrEleList.Count > 0)
                {
                    //看显示元素

                    ExternalEventUtil externalEventLayout = new ExternalEventUtil();
                    externalEventLayout = new ExternalEventUtil(UIDoc.Document);
                    externalEventLayout.RegisterEvent();
                    ShowElement showEle = new ShowElement(UIDoc, createrEleList);//创建的元素
                    ParentWindowHandle.ParentWPFOwner.SetWinOwner(showEle);
                    showEle.WindowStartupLocation = WindowStartupLocation.Manual;
                    showEle.Left = 250;
                    showEle.Top = 170;
                    showEle.Show();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written only to the debug log; the dialog shows only the
                // collected user messages.
                sb.AddLine(JtException.ExceptionMessage(ex));
            }
            if (sb.Length > 0)
            {
                debugLog.Debug(sb.ToString());
            }
            if (sbError.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, sbError.ToString());
            }
        }

        /// <summary>
        /// 给水管道创建
        /// </summary>
        public void GsPipes()
        {
            try
            {
                // Cold supply pipes are built from the current unit data; failures are shown in a
                // dialog.
                GsPipesCmd.GsPipes(Doc, unitTypeReturn);
            }
            catch (Exception ex)
            {
                JtTaskDialog.Show(TaskDialog, JtException.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// 给水热管道创建
        /// </summary>
        public void HotGsPipes()
        {
            try
            {
                // Hot supply pipes take only the document, not the current unit.
                GsPipesCmd.HotPipes(Doc);
            }
            catch (Exception ex)
            {
                JtTaskDialog.Show(TaskDialog, JtException.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// 构件连接
        /// </summary>
        public void Connection()
        {
            // Connects placed components in the unit's wet rooms and reports errors in a dialog.
            DebugLog debugLog = new DebugLog("构件连接", SoftWareType.ECW_RESIDENTIAL);
            StringBuilder sb = new StringBuilder();
            StringBuilder sbError = new StringBuilder();
            List<Room> roomsConnection = new List<Room>();
            foreach (Room item in rooms)
            {
                // Rooms taken: bathrooms, balconies, wash rooms, and kitchens found by
                // RoomUtil.IsCf whose name does not contain "西厨".
                if (item.IsBathroom() || item.IsBalcony() || (RoomUtil.IsCf(item) && !item.Name.Contains("西厨")) || item.IsWashRoom())
                {
                    roomsConnection.Add(item);
                }
            }
            StringBuilder sbConLog;
            StringBuilder sbConError;
            new ComponentConCmd().ComponentConnection(roomsConnection, out sbConLog, out sbConError);
            if (sbConLog.Length > 0)
            {
                sb.AddLine(sbConLog);
            }
            if (sbConError.Length > 0)
            {
                sbError.AddLine(sbConError);
            }
            if (sb.Length > 0)
            {
                debugLog.Error(sb.ToString());
            }
            if (sbError.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, sbError.ToString());
            }
        }

        /// <summary>
        /// 管径推算
        /// </summary>
        public void TubeCalculation()
        {
            // Runs the indoor pipe diameter step inside a transaction group so its changes become
            // one undo step.
            DebugLog debugLog = new DebugLog("管径推算", SoftWareType.ECW_RESIDENTIAL);
            StringBuilder sb = new StringBuilder();
            StringBuilder sbError = new StringBuilder();
            using (TransactionGroup tranGroup = new TransactionGroup(Doc, "室内管径推算"))
            {
                tranGroup.Start();
                door = unitTypeReturn.door;
                StringBuilder sbCalcLog;
                StringBuilder sbCalcError;
                // The diameter command gets this instance, the command data and the handler
                // registered in DoWork, along with the unit's door and rooms.
                new IndoorPipeDiameterCmd().CreatePrerequisite(Doc, this, unitTypeReturn.door, rooms, YjBaseCommand.commandData, externalEventLayout, out sbCalcLog, out sbCalcError);
                if (sbCalcLog.Length > 0)
                {
                    sb.AddLine(sbCalcLog);
                }
                if (sbCalcError.Length > 0)
                {
                    sbError.AddLine(sbCalcError);
                }
                tranGroup.Assimilate();
            }
            if (sb.Length > 0)
            {
                debugLog.Error(sb.ToString());
                // Unlike the other steps, log text here is shown to the user as well as written to
                // the debug log.
                JtTaskDialog.Show(TaskDialog, sb.ToString());
            }
            if (sbError.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, sbError.ToString());
            }


        }
    }
}
