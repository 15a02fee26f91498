/*
 * Runs as a Revit external command that opens a hub window and then, through public methods, opens
 * selection windows for warm/hot rooms, water outlets and apartment layouts, and runs a
 * residential information check. Each window opener first replaces the shared externalEventUtil
 * with a newly registered one and hands that instance, the document and this command to the
 * window. The selections are held in public lists, which KeepInfo writes out through
 * StoreDateInfoRepair and then resets. CheckRoomInfo fills infos and, when any check has entries,
 * ShowResult opens a review form. ShowElement only works after ShowResult has created that form.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Enum;
using ObnoRex.ResidentialWaterMonomer.ReviewRAchInfo.Form;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Entity;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using System.Windows.Controls;
using ObnoRex.ResidentialWaterMonomer.Pretreat.pojo;
using ObnoRex.ResidentialWaterMonomer.Pretreat.form;
using ObnoRex.ResidentialWaterMonomer.BuildPath;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.cmd
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around DoWork, so any model change must open
    /// its own.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class CheckInfoCmd : YjBaseCommand, IReviewInfoSource
    {
        /// <summary>
        /// Replaced in DoWork and in every window opener, so the field holds the util of the latest
        /// window. Windows opened earlier keep the reference they were given at construction.
        /// </summary>
        ExternalEventUtil externalEventUtil = new ExternalEventUtil();
        /// <summary>
        /// Typed dynamic, so DATA_GRID and the other members are bound at run time. It stays null
        /// until ShowResult runs, so a call to ShowElement before that throws when DATA_GRID is
        /// read.
        /// </summary>
        private dynamic reviewRAchInfoForm;
        [STAThread]
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            {
                try
                {
                    // The event is registered before the hub is built, so the window receives a
                    // util that is already set up.
                    externalEventUtil = new ExternalEventUtil(UIDoc.Document, null);
                    externalEventUtil.RegisterEvent();

                    ShowAllCheckInfoForm();

                }
                catch (Exception ex)
                {
                    // Any exception from setup or from building the window is reported to the user
                    // here and does not reach Revit.
                    JtException.ShowExceptionMessage(ex);
                }
            }
            // Returns Succeeded on both paths, including after a caught exception. The windows are
            // modeless, so they stay open after this return.
            return Result.Succeeded;
        }
        /// <summary>Shows the hub window (a method of its own, so DoWork runs where WPF cannot).</summary>
        private void ShowAllCheckInfoForm()
        {
            AllCheckInfoForm allCheckInfoForm = new AllCheckInfoForm(this,UIDoc, externalEventUtil);
            // Sets Revit as the owner window, so the hub stays above Revit and does not get lost
            // behind it.
            ParentWPFOwner.SetWinOwner(allCheckInfoForm);
            // Manual startup location makes WPF use the fixed Left/Top values, in
            // device-independent units from the screen's top-left corner.
            allCheckInfoForm.WindowStartupLocation = WindowStartupLocation.Manual;
            allCheckInfoForm.Left = 225;
            allCheckInfoForm.Top = 150;
            // Show is modeless: the call returns at once and DoWork finishes while the hub stays
            // open.
            allCheckInfoForm.Show();
        }
        /// <summary>
        /// Holds warm/hot room selections until KeepInfo writes them and replaces the list with an
        /// empty one.
        /// </summary>
        public List<DFWarmHotRoomInfo> selectHotRoomInfos = new List<DFWarmHotRoomInfo>();
        public void CheckWarmHotInfo()
        {
            // A fresh util is created and registered for every opening of this window, replacing
            // the field.
            externalEventUtil = new ExternalEventUtil(UIDoc.Document, null);
            externalEventUtil.RegisterEvent();

            SelectHotRoom_WPF selectHotRoom_WPF = new SelectHotRoom_WPF(UIDoc, this, externalEventUtil);
            ParentWPFOwner.SetWinOwner(selectHotRoom_WPF);
            selectHotRoom_WPF.WindowStartupLocation = WindowStartupLocation.Manual;
            selectHotRoom_WPF.Left = 260;
            selectHotRoom_WPF.Top = 170;
            selectHotRoom_WPF.Show();
        }
       /// <summary>
       /// Water room partition selections, written and then reset by KeepInfo.
       /// </summary>
       public List<DFWaterRoomPartitionInfo> selectWaterRoomPartitionInfos = new List<DFWaterRoomPartitionInfo>();
        public void CheckWaterOutInfo()
        {
            // The level tree is built up front from the current document and passed to the window.
            // An empty list means no level passed the filter.
            List<LevelPropertyNodeItem> levelNodeItems = GetLevelPropertyNodeItems(Doc);
            externalEventUtil = new ExternalEventUtil(UIDoc.Document, null);
            externalEventUtil.RegisterEvent();

            SelectWaterOutInfo_WPF selectHotRoom_WPF = new SelectWaterOutInfo_WPF(UIDoc, this, externalEventUtil, levelNodeItems);
            ParentWPFOwner.SetWinOwner(selectHotRoom_WPF);
            selectHotRoom_WPF.WindowStartupLocation = WindowStartupLocation.Manual;
            selectHotRoom_WPF.Left = 260;
            selectHotRoom_WPF.Top = 170;
            selectHotRoom_WPF.Show();
        }
        /// <summary>
        /// House type selections, written and then reset by KeepInfo.
        /// </summary>
        public List<DFWaterHouseTypeInfo> selectWaterHouseTypeInfos = new List<DFWaterHouseTypeInfo>();

        public void CheckApartmentLayoutDesign()
        {
            List<LevelPropertyNodeItem> levelNodeItems = GetLevelPropertyNodeItems(Doc);
            // Gets the entrance → house-type key → room id map that the house type window is built
            // from.
            Dictionary<string, Dictionary<string, List<int>>> entrance_houseTypes = GetEntranceAndHouseType(Doc);
            externalEventUtil = new ExternalEventUtil(UIDoc.Document, null);
            externalEventUtil.RegisterEvent();
            
            SelectWaterHouseTypeInfo_WPF selectHotRoom_WPF = new SelectWaterHouseTypeInfo_WPF(UIDoc, this, externalEventUtil, entrance_houseTypes);
            ParentWPFOwner.SetWinOwner(selectHotRoom_WPF);
            selectHotRoom_WPF.WindowStartupLocation = WindowStartupLocation.Manual;
            selectHotRoom_WPF.Left = 260;
            selectHotRoom_WPF.Top = 170;
            selectHotRoom_WPF.Show();
        }
        /// <summary>
        /// Groups rooms by unit, level, house type and house type ID, then reduces the levels to
        /// one map per entrance. Only rooms with non-empty values for all three parameters are
        /// considered. The result maps entrance to house-type key to room ids, and an entrance
        /// appears only if at least one of its rooms qualifies.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<int>>> GetEntranceAndHouseType(Document Doc)
        {
            //获取所有户型
            List<Autodesk.Revit.DB.Architecture.Room> rooms = JtRoom.GetRooms(Doc).Where(x => x.LookupParameter("单元信息") != null && x.GetParameters("单元信息").First().AsString() != "" && x.GetParameters("单元信息").First().AsString() != null
                                         && x.LookupParameter("户型信息") != null && x.GetParameters("户型信息").First().AsString() != "" && x.GetParameters("户型信息").First().AsString() != null
                                         && x.LookupParameter("户型ID") != null && x.GetParameters("户型ID").First().AsString() != "" && x.GetParameters("户型ID").First().AsString() != null)
                         .ToList();
            // Each RestRoom is a flat record of one room: its parameters plus the integer ids of
            // its level and itself.
            List<RestRoom> restRoomUnits = new List<RestRoom>();
            foreach (var room in rooms)
            {
                Level level = room.Level;
                string entrance = room.LookupParameter("单元信息").AsString();
                string houseType = room.LookupParameter("户型信息").AsString();
                string houseTypeId = room.LookupParameter("户型ID").AsString();
                RestRoom restRoom = new RestRoom();
                restRoom.entrance = entrance;
                restRoom.houseType = houseType;
                restRoom.houseTypeId = houseTypeId;
                restRoom.level = level.Id.IntegerValue;
                restRoom.roomId = room.Id.IntegerValue;
                restRoomUnits.Add(restRoom);
            }
            var groupedData = restRoomUnits
                              .GroupBy(p => new { p.entrance, p.level, p.houseType, p.houseTypeId })
                              .ToList();
            // Nested grouping: entrance → level id → house type → house type ID → rooms. LINQ
            // GroupBy keeps groups in the order each key first appears in the room list, and the
            // walk below relies on that order.
            var nestedDictionary = restRoomUnits.GroupBy(x => x.entrance)
                               .ToDictionary(
                                catGroup => catGroup.Key,
                                catGroup => catGroup.GroupBy(x => x.level)
                                               .ToDictionary(
                                                formGroup1 => formGroup1.Key,
                                                formGroup1 => formGroup1.GroupBy(x => x.houseType)
                                                                .ToDictionary(
                                                                 formGroup2 => formGroup2            .Key,
                                                                 formGroup2 => formGroup2.GroupBy(x => x.houseTypeId)
                                                                                 .ToDictionary(
                                                                                  formGroup3 => formGroup3.Key,
                                                                                  formGroup3 => formGroup3.ToList()
                                                                                                )
                                                                               )
                                                                          )
                                            );
            // Copies the nested dictionary into EntranceInfo/LevelHouseTypeInfo/HouseTypeInfo
            // objects, with the same shape and order, and keeps only room ids at the leaves.
            List<EntranceInfo> entranceInfos = new List<EntranceInfo>();
            foreach (var item in nestedDictionary)
            {
                string entranceStr = item.Key;
                EntranceInfo entranceInfo = new EntranceInfo();
                entranceInfo.entranceName = entranceStr;
                var levelHouseTypes = new List<LevelHouseTypeInfo>();
                foreach (KeyValuePair<int, Dictionary<string, Dictionary<string, List<RestRoom>>>> item2 in item.Value)
                {
                    LevelHouseTypeInfo levelHouseTypeInfo = new LevelHouseTypeInfo();
                    levelHouseTypeInfo.level = item2.Key;
                    var houseTypeInfos = new List<HouseTypeInfo>();
                    foreach (var item3 in item2.Value)
                    {
                        string houseTypeNameStr = item3.Key;
                        HouseTypeInfo houseTypeInfo = new HouseTypeInfo();
                        houseTypeInfo.houseTypeName = houseTypeNameStr;
                        var houseTypeIdRooms = new List<HouseTypeIdRooms>();
                        foreach (var item4 in item3.Value)
                        {
                            HouseTypeIdRooms houseTypeIdRoom = new HouseTypeIdRooms();
                            string houseTypeId = item4.Key;
                            List<int> roomIds = new List<int>();
                            foreach (RestRoom restRoom in item4.Value)
                            {
                                roomIds.Add(restRoom.roomId);
                            }
                            houseTypeIdRoom.id = houseTypeId;
                            houseTypeIdRoom.roomIds = roomIds;
                            houseTypeIdRooms.Add(houseTypeIdRoom);
                        }
                        houseTypeInfo.houseTypeIdRooms = houseTypeIdRooms;
                        houseTypeInfos.Add(houseTypeInfo);
                    }
                    levelHouseTypeInfo.houseTypes = houseTypeInfos;
                    levelHouseTypes.Add(levelHouseTypeInfo);
                }
                entranceInfo.levelHouseTypes = levelHouseTypes;
                entranceInfos.Add(entranceInfo);
            }

            Dictionary<string, Dictionary<string, List<int>>> entranceHouseTypeRoomIds = new Dictionary<string, Dictionary<string, List<int>>>();
            foreach (EntranceInfo entranceInfo in entranceInfos)
            {
                Dictionary<string, List<int>> houseTypeIdAndRoomIds = new Dictionary<string, List<int>>();
                foreach (LevelHouseTypeInfo levelHouseTypeInfo in entranceInfo.levelHouseTypes)
                {
                    foreach (HouseTypeInfo houseTypeInfo in levelHouseTypeInfo.houseTypes)
                    {
                        // When one house type has several IDs on a level, each ID gets its own key
                        // "name-id". Example: type "A" with IDs "1" and "2" gives keys "A-1" and
                        // "A-2".
                        if (houseTypeInfo.houseTypeIdRooms.Count > 1)
                        {
                            bool containsHouseType = false;
                            // Only the first level on which a house type appears is kept for each
                            // entrance; later levels with the same type are skipped. The check
                            // matches a key equal to the name or starting with the name and "-".
                            foreach (string key in houseTypeIdAndRoomIds.Keys)
                            {
                                if (key == houseTypeInfo.houseTypeName || key.StartsWith(houseTypeInfo.houseTypeName + "-", StringComparison.Ordinal))
                                {
                                    containsHouseType = true;
                                    break;
                                }
                            }
                            if (containsHouseType == true)
                            {
                                continue;
                            }
                            else
                            {
                                foreach (HouseTypeIdRooms houseTypeIdRooms in houseTypeInfo.houseTypeIdRooms)
                                {
                                    // Dictionary.Add throws on a key that is already present. The
                                    // check above stops a second level from adding this type name
                                    // again.
                                    houseTypeIdAndRoomIds.Add(houseTypeInfo.houseTypeName + "-" + houseTypeIdRooms.id, houseTypeIdRooms.roomIds);
                                }
                            }
                        }
                        else
                        {
                            bool containsHouseType = false;
                            foreach (string key in houseTypeIdAndRoomIds.Keys)
                            {
                                if (key == houseTypeInfo.houseTypeName || key.StartsWith(houseTypeInfo.houseTypeName + "-", StringComparison.Ordinal))
                                {
                                    containsHouseType = true;
                                    break;
                                }
                            }
                            if (containsHouseType == true)
                            {
                                continue;
                            }
                            else
                            {
                                // With a single ID the key is just the type name, and the rooms
                                // are that ID's rooms. Example: type "B" with only ID "7" gives
                                // key "B" → rooms of ID 7.
                                houseTypeIdAndRoomIds.Add(houseTypeInfo.houseTypeName, houseTypeInfo.houseTypeIdRooms.First().roomIds);
                            }
                        }
                    }
                }
                // Every entrance gets an entry, even when its inner map is empty. Entrance names
                // are distinct because they came from a GroupBy key.
                entranceHouseTypeRoomIds.Add(entranceInfo.entranceName, houseTypeIdAndRoomIds);
            }

            return entranceHouseTypeRoomIds;
        }

        /// <summary>
        /// Builds a one-root tree for the level picker: a root node with one child per level. Only
        /// levels whose name lacks "地坪" and whose elevation is zero or above are used. If no level
        /// qualifies, an empty list is returned instead of a root with no children.
        /// </summary>
        public List<LevelPropertyNodeItem> GetLevelPropertyNodeItems(Document Doc)
        {
            Dictionary<int, Level> levels_dic = new Dictionary<int, Level>();
            // The list comes from the collector, so its order is not yet by elevation. The sort
            // below orders it.
            List<Level> levels = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level))
                    .Cast<Level>().Where(x => x.Name.Contains("地坪") == false && x.Elevation >= 0).ToList();
            int index = 0;

            Dictionary<Level, double> d_heights = new Dictionary<Level, double>();
            if (levels.Count == 1)
            {
                // With one level, the height is -300/304.8 (300 mm converted to Revit's internal
                // feet, about -0.984) minus its elevation.
                d_heights.Add(levels.First(), -300 / 304.8 - levels.First().get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble());
            }
            else
            {
                // Bubble sort by the LEVEL_ELEV parameter, ascending, so the next loop can take
                // differences between neighbouring levels.
                for (int i = 0; i < levels.Count - 1; i++)
                {
                    for (int j = 0; j < levels.Count - 1 - i; j++)
                    {
                        if (levels[j].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble() > levels[j + 1].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble())
                        {
                            Level te = levels[j];
                            levels[j] = levels[j + 1];
                            levels[j + 1] = te;
                        }
                    }
                }
                // Each level's height is the gap up to the next level. The top level reuses the
                // gap below it. Example: elevations 0, 3, 6 ft give heights 3, 3, 3. With zero
                // levels, neither loop runs and the dictionary stays empty.
                for (int ss = 0; ss < levels.Count; ss++)
                {
                    if (ss == levels.Count - 1)
                    {
                        double g = levels[ss].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble() - levels[ss - 1].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
                        d_heights.Add(levels[ss], g);
                    }
                    else
                    {
                        double h = levels[ss + 1].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble() - levels[ss].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
                        d_heights.Add(levels[ss], h);
                    }
                }
            }
            // The level list is rebuilt from the dictionary keys, so only levels that got a height
            // continue.
            levels = d_heights.Keys.ToList();
            List<string> levels_dic_keys = new List<string>();
            levels.ForEach(x =>
            {
                // levels_dic maps a running index 0..n-1 to each level, in list order.
                levels_dic.Add(index, x);
                index++;
                levels_dic_keys.Add(x.Name);
            });
            // index is reused below as a flag, so that only the first child is marked selected.
            index = 0;
            List<LevelPropertyNodeItem> LevelDataModels = new List<LevelPropertyNodeItem>();
            List<Level> levelViews = new FilteredElementCollector(Doc).OfClass(typeof(Level))
                  .Cast<Level>().ToList();
            LevelPropertyNodeItem rootItem = new LevelPropertyNodeItem();
            // The root node starts expanded and unchecked, so all level children show at once.
            rootItem.Name = "全楼";
            rootItem.Children = new List<LevelPropertyNodeItem>();
            rootItem.IsExpanded = true;
            rootItem.IsSelected = false;
            rootItem.isChecked = false;

            foreach (Level item in levels_dic.Values)
            {
                LevelPropertyNodeItem levelDataModel = new LevelPropertyNodeItem();
                levelDataModel.Name = item.Name;
                levelDataModel.levelInfo = item;
                // Only the first level in the list starts selected. All children start collapsed
                // and unchecked.
                if (index == 0)
                {
                    levelDataModel.IsSelected = true;
                    levelDataModel.IsExpanded = false;
                    levelDataModel.isChecked = false;
                    index += 1;
                }
                else
                {
                    levelDataModel.IsSelected = false;
                    levelDataModel.IsExpanded = false;
                    levelDataModel.isChecked = false;
                }
                rootItem.Children.Add(levelDataModel);
            }
            // A root with no children is left out, so callers get an empty list when no level
            // passed the filter.
            if (rootItem.Children.Count > 0)
            {
                LevelDataModels.Add(rootItem);
            }
            return LevelDataModels;
        }
        /// <summary>
        /// Set to 1 by KeepInfo whenever any list was written. The code shown never sets it back to
        /// 0.
        /// </summary>
        public int i = 0;
        /// <summary>
        /// Writes each non-empty selection list to the document through StoreDateInfoRepair, then
        /// replaces that list with an empty one. This way a second call does not write the same
        /// selections again, and empty lists are skipped.
        /// </summary>
        public void KeepInfo()
        {
            if (selectHotRoomInfos.Count > 0)
            {
                StoreDateInfoRepair.RevitDateSet(Doc, selectHotRoomInfos);
                selectHotRoomInfos = new List<DFWarmHotRoomInfo>();
                i = 1;
            }
            if (selectWaterRoomPartitionInfos.Count > 0)
            {
                StoreDateInfoRepair.RevitDateSet(Doc, selectWaterRoomPartitionInfos);
                selectWaterRoomPartitionInfos = new List<DFWaterRoomPartitionInfo>();
                i = 1;
            }

            if (selectWaterHouseTypeInfos.Count > 0)
            {
                StoreDateInfoRepair.RevitDateSet(Doc, selectWaterHouseTypeInfos);
                selectWaterHouseTypeInfos = new List<DFWaterHouseTypeInfo>();
                i = 1;
            }
        }
        public Dictionary<InfoCheckType, List<ListViewInfo_Model>> infos = new Dictionary<InfoCheckType, List<ListViewInfo_Model>>();
        /// <summary>
        /// The explicit interface member returns the current field. CheckRoomInfo reassigns the
        /// field, so readers see whichever dictionary is in place when they read it.
        /// </summary>
        Dictionary<InfoCheckType, List<ListViewInfo_Model>> IReviewInfoSource.Infos => infos;
        DebugLog errorLog = new DebugLog("信息检测", SoftWareType.Primary);
        /// <summary>
        /// Both builders belong to the command instance and are not cleared after export, so text
        /// from earlier CheckRoomInfo calls is logged and shown again.
        /// </summary>
        StringBuilder errorMessage = new StringBuilder();
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// Runs six residential checks, then either opens the review form (if any check found
        /// entries) or queues a pass message. It always calls ExportMessage afterwards, including
        /// when the check throws.
        /// </summary>
        public void CheckRoomInfo()
        {
            try
            {
                List<InfoCheckType> infoCheckTypes = new List<InfoCheckType>();
                infoCheckTypes.Add(InfoCheckType.RoomArea);
                infoCheckTypes.Add(InfoCheckType.RoomInfoCheck);
                infoCheckTypes.Add(InfoCheckType.FloorDrainCheck);
                infoCheckTypes.Add(InfoCheckType.FloorDrainCheckDrainageService);
                infoCheckTypes.Add(InfoCheckType.DrainArea);
                infoCheckTypes.Add(InfoCheckType.ReVent);

                // The check is given the command data, the chosen check types, and the path of a
                // helper program under the install path.
                infos = InfoCheckResidential.InfoCheck(commandData, infoCheckTypes, BPath.ProgramPath + @"\ProgressUtil\app\MsgApp.exe");
                bool show_ = false;
                // One non-empty result list is enough to show the form. Check types with zero
                // entries still stay in infos.
                foreach (var item in infos)
                {
                    if (item.Value.Count > 0)
                    {
                        show_ = true;
                        break;
                    }
                }
                if (show_)
                {
                    ShowResult();
                }
                else
                {
                    userMessage.AddLine("信息检测全部通过！");
                }
            }
            catch (Exception ex)
            {
                // On failure, the full exception text goes to the log and a short failure note
                // goes to the user.
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("信息检测失败！");
            }
            ExportMessage();
        }
        private void ExportMessage()
        {
            // Logs only when error text exists, and shows a dialog only when user text exists, so
            // neither output appears with nothing in it.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
        }
        public void ShowResult()
        {
            // This path uses the one-argument util constructor, built from the document, unlike
            // the window openers, which pass the document and null.
            externalEventUtil = new ExternalEventUtil(Doc);
            externalEventUtil.RegisterEvent();

            // The form receives this command as its IReviewInfoSource, so it can read the full
            // infos dictionary.
            reviewRAchInfoForm = new ReviewRAchInfoForm(this, externalEventUtil);
            reviewRAchInfoForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ParentWPFOwner.SetWinOwner(reviewRAchInfoForm);
            if (infos.Count > 0)
            {
                // WPF throws if ItemsSource is set while Items still holds entries, so the grid is
                // emptied first.
                reviewRAchInfoForm.DATA_GRID.Items.Clear();
                // Starts the grid on the first check type in dictionary enumeration order. That
                // list may be empty even when others are not.
                reviewRAchInfoForm.DATA_GRID.ItemsSource = infos.First().Value;
            }
            reviewRAchInfoForm.Show();
        }
        public void ShowElement()
        {
            // The cast gives null when no row is selected or the row is not a ListViewInfo_Model,
            // and then nothing is shown.
            ListViewInfo_Model listViewInfo_Model = (reviewRAchInfoForm.DATA_GRID.SelectedItem) as ListViewInfo_Model;
            if (listViewInfo_Model == null)
            {
                return;
            }
            // A row's list of ids takes priority. The single ElementId is used only when that list
            // is null. Both are shown in the view named "建筑建模平面".
            if (listViewInfo_Model.ElementIds != null)
            {
                JtElementId.ShowElements(listViewInfo_Model.ElementIds, UIDoc, "建筑建模平面");
            }
            else if (listViewInfo_Model.ElementId != null)
            {
                JtElementId.ShowElement(listViewInfo_Model.ElementId, UIDoc, "建筑建模平面");
            }
        }
    }
}
