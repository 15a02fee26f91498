/*
 * Builds the list of heating zones for the building and hands it to the tube-well routine that
 * generates the in-unit risers. GetWarmPartitionData takes its zones from one of three sources, in
 * this order: the design task book if a task-book id is set, then the zone records saved in the
 * project information's extensible storage, and only when neither applies does it split the
 * model's levels by height. When it splits the levels and the caller is the application, it saves
 * the result through SetWarmPartitionData. The saved keys are the ones the stored-data branch
 * reads back. For application calls, it also orders the zones by top elevation and attaches supply
 * and return piping systems to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using DesignTaskBook.Warm;
using DesignTaskBook.Warm.Entity.DesignContent.HeatingSystem;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionReColder.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.TubeWell.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Entity.Heating;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// 管井算法生产户内立管
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class UnitProductionFromTubeWellCmd : YjBaseCommand
    {
        /// <summary>
        /// Loads the zones for the application caller, then passes them to TubeWellComprehensive
        /// under the HouseRiser major. Succeeded is returned whatever those calls produce, because
        /// GetWarmPartitionData catches its own exceptions and returns a possibly empty list.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            List<HeatingAutoDesignEntity> heatingZones = new List<HeatingAutoDesignEntity>();
            // Passing null for the level helpers makes GetWarmPartitionData load the standard
            // levels from the document itself when it needs them.
            heatingZones = GetWarmPartitionData(Doc, CallObject.Application, null);
            

            TubeWellComprehensive tubewell = new TubeWellComprehensive();
            tubewell.Comprehensive(Doc, MajorEnum.HouseRiser, heatingZones);

            return Result.Succeeded;
        }

        /// <summary>
        /// 创建采暖分区对象
        /// </summary>
        /// <param name="applicableFloor"></param>
        /// <param name="partitionName"></param>
        /// <param name="systemHeight"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        private static HeatingAutoDesignEntity CreateHeatingAutoDesignEntity(string applicableFloor
            , string partitionName, double systemHeight, Document document)
        {
            // A floor list without a comma cannot name two levels, so it is rejected before
            // parsing; a zone needs at least two levels anyway. The systemHeight argument is not
            // read by this method.
            if (!applicableFloor.Contains(",")) return null;
            HeatingZone heatingZone = new HeatingZone();
            // The floor text is parsed as a JSON array of strings, and each entry is resolved
            // through the string overload of GetElement, so the entries are element unique ids.
            List<string> levelIdStr = JsonParseUtil.ParseJsonArray(applicableFloor);
            heatingZone.SectionName = partitionName;

            List<Level> levels = new List<Level>();
            foreach (var levelId in levelIdStr)
            {
                var level = document.GetElement(levelId) as Level;
                if (level != null)
                {
                    levels.Add(level);
                }
            }
            // Entries that do not resolve to a Level are dropped, and a zone is only built when
            // two or more real levels remain.
            if (levels.Count <= 1) return null;
            // Sorting by elevation makes the first level the zone's start (S*) and the last its
            // end (E*), regardless of the order in the task book.
            levels = levels.OrderBy(x => x.Elevation).ToList();
            heatingZone.LevelIds = levels.ConvertAll(x => x.Id.IntegerValue);
            heatingZone.SLevelId = heatingZone.LevelIds[0];
            heatingZone.ELevelId = heatingZone.LevelIds.LastOrDefault();
            heatingZone.SLevelName = levels[0].Name;
            heatingZone.ELevelName = levels.LastOrDefault().Name;
            heatingZone.SElevation = JtUnitConversion.FootToM(levels[0].Elevation);
            heatingZone.EElevation = JtUnitConversion.FootToM(levels.LastOrDefault().Elevation);

            // The zone length is the sum of each story's height between consecutive levels, which
            // equals top minus bottom elevation in feet before conversion. Example: levels at 0,
            // 9.84 and 19.69 ft sum to 19.69 ft, giving 6.0 m.
            for (var i = 0; i < levels.Count - 1; i++)
            {
                var sLevel = levels[i];
                var eLevel = levels[i + 1];
                var dbHeight = eLevel.Elevation - sLevel.Elevation;
                heatingZone.SumMeter += dbHeight;
            }
            heatingZone.SumMeter = JtUnitConversion.FootToM(heatingZone.SumMeter);

            var autoDesign = new HeatingAutoDesignEntity();
            autoDesign.HeatingZone = heatingZone;
            autoDesign.Scope = heatingZone.SLevelName + "-" + heatingZone.ELevelName;
            return autoDesign;
        }

        /// <summary>
        /// Returns the heating zones as HeatingAutoDesignEntity items, each carrying the default
        /// pipe type. Any exception is shown to the user and swallowed, so the caller gets whatever
        /// zones were added before the failure, possibly none. Only a CallObject.Application caller
        /// triggers saving of derived zones and assignment of supply and return systems.
        /// </summary>
        public static List<HeatingAutoDesignEntity> GetWarmPartitionData( Document document
            ,CallObject callObject, List<LevelEntity> allLevelHelps = null)
        {
            StringBuilder sb = null;
            var list = new List<HeatingAutoDesignEntity>();
            try
            {
                // One default pipe type is shared by every zone returned from any branch.
                var pipetype = PipeUtils.GetDefaultPipeType(document);
                var result = WarmDTBUtil.SetDesginTaskBookId(document);
                // A result other than -1 means a design task book is linked. In that case at most
                // two zones are read from its heating zoning, one per
                // ApplicableFloor/ApplicableFloor1 pair, and the storage and level-splitting paths
                // are skipped.
                if (result != -1)
                {
                    var heating = WarmDTBUtil.GetHeatingSystemZoning(ref sb);
                    var allLevels = JtLevel.GetLevels(document).ConvertAll(x => x as Level);
                    if (!string.IsNullOrEmpty(heating.ApplicableFloor))
                    {
                        var autoDesign = CreateHeatingAutoDesignEntity(heating.ApplicableFloor, heating.PartitionName,
                            heating.SystemHeight, document);
                        if (autoDesign != null)
                        {
                            autoDesign.PipeType = pipetype;
                            list.Add(autoDesign);
                        }
                    }
                    if (!string.IsNullOrEmpty(heating.ApplicableFloor1))
                    {
                        var autoDesign = CreateHeatingAutoDesignEntity(heating.ApplicableFloor1, heating.PartitionName1,
                            heating.SystemHeight1, document);
                        if (autoDesign != null)
                        {
                            autoDesign.PipeType = pipetype;
                            list.Add(autoDesign);
                        }
                    }
                }
                else
                {
                    // No task book is linked, so the zones come from project-information storage,
                    // or from the levels when nothing is stored.
                    ProjectInfo pri = document.ProjectInformation;

                    if (allLevelHelps == null)
                    {
                        // Standard-level helpers are only loaded here when the caller did not
                        // supply them. They are used only by the single-zone case to attach
                        // marker-bed data.
                        allLevelHelps = GetModelData.GetStandardLevel(document, true);
                    }
                    // The entity name "heating_partition" is the same one SetWarmPartitionData
                    // writes, so zones saved earlier are read back instead of being recomputed.
                    List<ModelData> modelDatas = JtExtensibleStorage.GetStoreDataEnitys(pri, "heating_partition");
                    if (modelDatas.Count < 1)
                    {
                        var levels1 = JtLevel.GetLevels(document);
                        // Only levels at or above elevation zero take part, ordered bottom to top.
                        var levs = levels1.Cast<Level>().Where(l => l.Elevation >= 0).OrderBy(l => l.Elevation).ToList();
                        int index = 0;
                        List<Level> delLevel = new List<Level>();
                        // Scans from the top level downward and collects levels whose names
                        // contain 跃层, 机房 or 屋. It keeps scanning past non-matching levels and
                        // stops once three matches are collected, so at most three levels are
                        // excluded.
                        for (int i = levs.Count - 1; i >= 0; i--)
                        {
                            if (levs[i].Name.Contains("跃层") || levs[i].Name.Contains("机房") || levs[i].Name.Contains("屋"))
                            {
                                delLevel.Add(levs[i]);
                                index++;
                            }
                            if (index >= 3)
                            {
                                break;
                            }
                        }
                        // Removes the collected levels from the ordered list. The index is stepped
                        // back after each removal so the level that shifts into the freed slot is
                        // still checked.
                        for (int i = 0; i < levs.Count; i++)
                        {
                            foreach (var j in delLevel)
                            {
                                if (levs[i] == j)
                                {
                                    levs.Remove(levs[i]);
                                    i--;
                                }
                            }
                        }

                        // The top remaining level's elevation converted from feet to metres. It
                        // decides whether the building is split into several zones above 50 m.
                        var hei = levs.LastOrDefault().Elevation * 0.3048;
                        if (hei > 50)
                        {
                            // The number of zones is the building height divided by 50 m, rounded
                            // up. Example: 120.5 m gives (int)120.5 / 50 = 2, and the 20.5 m
                            // remainder raises it to 3, so each zone aims for about 40.17 m.
                            int val = (int)hei / 50;
                            if (hei % 50 != 0)
                            {
                                val += 1;
                            }
                            double avg = hei / val;

                            double sum = 0;
                            int count = levs.Count();
                            List<Level> listLevel = new List<Level>();
                            int txt = 1;
                            // Walks each story from level i to level i+1, with dbHeight as that
                            // story's height in feet. The break stops the loop before i+1 would
                            // run past the last level.
                            for (int i = 0; i < count; i++)
                            {
                                if (count == i + 1)
                                {
                                    break;
                                }
                                var item = levs[i + 1];
                                var item1 = levs[i];
                                var dbHeight = item.Elevation - item1.Elevation;
                                // The && binds tighter than ||. A story joins the current zone if
                                // the running height stays within the average (converted back to
                                // feet), or if this is already the last planned zone (txt == val)
                                // and the story is not the topmost one.
                                if (sum + dbHeight <= avg / 0.3048 || val == txt && i != count - 2)
                                {
                                    listLevel.Add(levs[i]);
                                    sum += dbHeight;
                                }
                                else
                                {
                                    // The current zone is closed because the story would overflow
                                    // the average, or because the topmost story was reached in the
                                    // last zone. In the latter case both of that story's levels
                                    // are added, so the top level ends the zone.
                                    HeatingZone heatingZone = new HeatingZone();
                                    if (val == txt && i == count - 2)
                                    {
                                        listLevel.Add(levs[i]);
                                        listLevel.Add(levs[i + 1]);
                                        sum += dbHeight;
                                    }
                                    // Zones are numbered from 1 in bottom-to-top order via txt,
                                    // which also tracks which planned zone is being filled.
                                    heatingZone.SectionName = "第" + txt + "分区";
                                    heatingZone.LevelIds = listLevel.ConvertAll(x => x.Id.IntegerValue);

                                    Level sLevel = listLevel.FirstOrDefault();
                                    heatingZone.SLevelId = sLevel.Id.IntegerValue;
                                    heatingZone.SLevelName = sLevel.Name;
                                    heatingZone.SElevation = sLevel.Elevation * 0.3048;
                                    Level eLevel = listLevel.LastOrDefault();
                                    heatingZone.ELevelId = eLevel.Id.IntegerValue;
                                    heatingZone.ELevelName = eLevel.Name;
                                    heatingZone.EElevation = eLevel.Elevation * 0.3048;
                                    // SumMeter is the accumulated story heights converted to
                                    // metres and rounded to two decimals. It covers stories up to
                                    // level i, while listLevel ends at level i-1 unless the
                                    // last-zone case above added level i+1.
                                    heatingZone.SumMeter = Math.Round(sum * 0.3048, 2);
                                    heatingZone.LayerNumber = listLevel.Count;
                                    var autoDesign = new HeatingAutoDesignEntity();
                                    autoDesign.HeatingZone = heatingZone;
                                    autoDesign.IsSelected = true;
                                    autoDesign.Scope = heatingZone.SLevelName + "-" + heatingZone.ELevelName;
                                    autoDesign.PipeType = pipetype;
                                    list.Add(autoDesign);

                                    // The next zone starts with level i and already counts story
                                    // i's height, so the level where the split happens opens the
                                    // following zone rather than ending the closed one.
                                    sum = 0;
                                    txt++;
                                    listLevel = new List<Level>();
                                    listLevel.Add(item1);
                                    sum += dbHeight;
                                }
                            }
                        }
                        else
                        {
                            //单个采暖系统
                            HeatingZone heatingZone = new HeatingZone();

                            // Buildings of 50 m or less become one zone spanning every remaining
                            // level from lowest to highest.
                            var sLevel = levs.FirstOrDefault();
                            heatingZone.SLevelId = sLevel.Id.IntegerValue;
                            heatingZone.SLevelName = sLevel.Name;
                            heatingZone.SElevation = sLevel.Elevation * 0.3048;
                            var eLevel = levs.LastOrDefault();
                            heatingZone.ELevelId = eLevel.Id.IntegerValue;
                            heatingZone.ELevelName = eLevel.Name;
                            heatingZone.EElevation = eLevel.Elevation * 0.3048;

                            heatingZone.LevelIds = levs.ConvertAll(x => x.Id.IntegerValue);
                            heatingZone.SectionName = "第一段";
                            // SumMeter here is the rounded top-level elevation in metres, not top
                            // minus bottom elevation.
                            heatingZone.SumMeter = Math.Round(hei, 2);
                            heatingZone.LayerNumber = levs.Count;;
                            heatingZone.LevelEntitys = new List<LevelEntity>();
                            // Each zone level is matched to a standard-level helper by integer
                            // element id. Levels with no helper get no LevelEntity, so
                            // LevelEntitys can be shorter than LevelIds.
                            foreach (var levelId in heatingZone.LevelIds)
                            {
                                var allLevelHelp = allLevelHelps.Find(x => x.ElementId.IntegerValue == levelId);
                                if (allLevelHelp != null)
                                {
                                    heatingZone.LevelEntitys.Add(new LevelEntity() { ElementId = allLevelHelp.ElementId, LevelName = allLevelHelp.LevelName, MarkerBed = allLevelHelp.MarkerBed });
                                }
                            }
                            // Levels sharing a non-empty MarkerBed are grouped into one
                            // StandardCopy. The lowest level of each group is its representative,
                            // and all its levels are listed in elevation order. Example: marker
                            // "A" on levels at 3 m and 6 m yields one copy represented by the 3 m
                            // level.
                            heatingZone.StandardCopys = new List<StandardCopy>();
                            var standardLevelEntitys = heatingZone.LevelEntitys.Where(x => !string.IsNullOrEmpty(x.MarkerBed));
                            if (standardLevelEntitys.Count() > 0)
                            {
                                var standardLevels = standardLevelEntitys.GroupBy(x => x.MarkerBed);
                                foreach (var standardLevel in standardLevels)
                                {
                                    var standardLevelEntity = standardLevel.ToList().OrderBy(x => (document.GetElement(x.ElementId) as Level).Elevation).FirstOrDefault();
                                    if (standardLevelEntity != null)
                                    {
                                        StandardCopy standardCopy = new StandardCopy();
                                        standardCopy.LevelEntity = standardLevelEntity;
                                        standardCopy.LevelEntitys = standardLevel.ToList().OrderBy(x => (document.GetElement(x.ElementId) as Level).Elevation).ToList();
                                        heatingZone.StandardCopys.Add(standardCopy);
                                    }
                                }
                            }
                            var autoDesign = new HeatingAutoDesignEntity();
                            autoDesign.IsSelected = true;
                            autoDesign.HeatingZone = heatingZone;
                            autoDesign.Scope = heatingZone.SLevelName + "-" + heatingZone.ELevelName;
                            autoDesign.PipeType = pipetype;
                            list.Add(autoDesign);
                        }
                        // Freshly derived zones are saved only for the application caller. Zones
                        // read from storage or the task book are not written back here.
                        if (callObject == CallObject.Application)
                        {
                            SetWarmPartitionData(document, list);
                        }
                    }
                    else
                    {
                        // Each stored record is one zone, and its sub-records are key/value
                        // strings written by SetWarmPartitionData. The numeric keys are parsed
                        // with int.Parse or double.Parse, which throw on malformed text; that is
                        // caught by the outer handler.
                        foreach (var modelData in modelDatas)
                        {
                            HeatingZone heatingZone = new HeatingZone();
                            foreach (var subModelData in modelData.SubModelDatas)
                            {
                                // The keys must match the ParameterName values written in
                                // SetWarmPartitionData. Unknown keys are ignored here.
                                switch (subModelData.ParameterName)
                                {
                                    case "sLevelId":
                                        heatingZone.SLevelId = int.Parse(subModelData.DateToStore);
                                        break;
                                    case "eLevelId":
                                        heatingZone.ELevelId = int.Parse(subModelData.DateToStore);
                                        break;
                                    case "sLevelName":
                                        heatingZone.SLevelName = subModelData.DateToStore;
                                        break;
                                    case "eLevelName":
                                        heatingZone.ELevelName = subModelData.DateToStore;
                                        break;
                                    case "levelids":
                                        // Level ids are stored comma-separated without a trailing
                                        // comma, so every piece is parsed as an integer.
                                        var levelidsStrs = subModelData.DateToStore.Split(',');
                                        heatingZone.LevelIds = levelidsStrs.ToList().ConvertAll(x => int.Parse(x));
                                        break;
                                    case "eElevation":
                                        heatingZone.EElevation = double.Parse(subModelData.DateToStore);
                                        break;
                                    case "sElevation":
                                        heatingZone.SElevation = double.Parse(subModelData.DateToStore);
                                        break;
                                    case "placeState":
                                        heatingZone.State = subModelData.DateToStore;
                                        break;
                                    case "fenqvManager":
                                        // Level entries are stored as "name,state,marker,id"
                                        // separated by '|'. The trailing '|' produces an empty
                                        // last piece, which is skipped. Field positions must stay
                                        // in step with the writer: name 0, state 1, marker 2, id
                                        // 3.
                                        var levelEntityStrs = subModelData.DateToStore.Split('|');
                                        heatingZone.LevelEntitys = new List<LevelEntity>();
                                        foreach (var levelEntityStr in levelEntityStrs)
                                        {
                                            if (!string.IsNullOrEmpty(levelEntityStr))
                                            {
                                                var levelEntityStr1s = levelEntityStr.Split(',');
                                                heatingZone.LevelEntitys.Add(new LevelEntity()
                                                {
                                                    ElementId = new ElementId(int.Parse(levelEntityStr1s[3])),
                                                    LevelName = levelEntityStr1s[0],
                                                    State = levelEntityStr1s[1],
                                                    MarkerBed = levelEntityStr1s[2],
                                                });
                                            }
                                        }
                                        break;
                                    case "sectionName":
                                        heatingZone.SectionName = subModelData.DateToStore;
                                        break;
                                    case "sumMeter":
                                        heatingZone.SumMeter = Math.Round(double.Parse(subModelData.DateToStore), 2);
                                        break;
                                    case "layerNumber":
                                        heatingZone.LayerNumber = int.Parse(subModelData.DateToStore);
                                        break;
                                }
                            }
                            // Rebuilds the StandardCopy groups from the stored level entries in
                            // the same way as the single-zone case, since copies are not part of
                            // the saved data.
                            heatingZone.StandardCopys = new List<StandardCopy>();
                            var standardLevelEntitys = heatingZone.LevelEntitys.Where(x => !string.IsNullOrEmpty(x.MarkerBed));
                            if (standardLevelEntitys.Count() > 0)
                            {
                                var standardLevels = standardLevelEntitys.GroupBy(x => x.MarkerBed);
                                foreach (var standardLevel in standardLevels)
                                {
                                    var standardLevelEntity = standardLevel.ToList().OrderBy(x => (document.GetElement(x.ElementId) as Level).Elevation).FirstOrDefault();
                                    if (standardLevelEntity != null)
                                    {
                                        StandardCopy standardCopy = new StandardCopy();
                                        standardCopy.LevelEntity = standardLevelEntity;
                                        standardCopy.LevelEntitys = standardLevel.ToList().OrderBy(x => (document.GetElement(x.ElementId) as Level).Elevation).ToList();
                                        heatingZone.StandardCopys.Add(standardCopy);
                                    }
                                }
                            }
                            var autoDesign = new HeatingAutoDesignEntity();
                            autoDesign.IsSelected = true;
                            autoDesign.HeatingZone = heatingZone;
                            autoDesign.Scope = heatingZone.SLevelName + "-" + heatingZone.ELevelName;
                            autoDesign.PipeType = pipetype;
                            list.Add(autoDesign);
                        }
                    }
                }
                // Supply and return systems are attached only for the application caller.
                // GetOrSetHeatingPipeSystem supplies the candidate systems, matched here by exact
                // name.
                if (callObject == CallObject.Application)
                {
                    var alltypes = GetModelData.GetOrSetHeatingPipeSystem(document);
                    // Sorting by top elevation puts the lowest zone first, so index 0 always gets
                    // the low-zone systems when there are several zones.
                    list = list.OrderBy(x => x.HeatingZone.EElevation).ToList();
                    if (list.Count == 1)
                    {
                        // A single zone uses the plain heating supply and return systems.
                        // List.Find returns null when no system has that name, leaving the zone
                        // without a system.
                        list[0].SupplySystem = alltypes.Find(x => x.Name.Equals("采暖热供水"));
                        list[0].ReturnSystem = alltypes.Find(x => x.Name.Equals("采暖热回水"));
                    }
                    else if (list.Count == 2)
                    {
                        list[0].SupplySystem = alltypes.Find(x => x.Name.Equals("低区采暖热供水"));
                        list[0].ReturnSystem = alltypes.Find(x => x.Name.Equals("低区采暖热回水"));
                        list[1].SupplySystem = alltypes.Find(x => x.Name.Equals("高区采暖热供水"));
                        list[1].ReturnSystem = alltypes.Find(x => x.Name.Equals("高区采暖热回水"));
                    }
                    else if (list.Count > 2)
                    {
                        // With more than two zones, only the lowest gets the low-zone systems, and
                        // every zone above it shares the high-zone systems.
                        list[0].SupplySystem = alltypes.Find(x => x.Name.Equals("低区采暖热供水"));
                        list[0].ReturnSystem = alltypes.Find(x => x.Name.Equals("低区采暖热回水"));
                        list[1].SupplySystem = alltypes.Find(x => x.Name.Equals("高区采暖热供水"));
                        list[1].ReturnSystem = alltypes.Find(x => x.Name.Equals("高区采暖热回水"));
                        for (int i = 2; i < list.Count; i++)
                        {
                            list[i].SupplySystem = alltypes.Find(x => x.Name.Equals("高区采暖热供水"));
                            list[i].ReturnSystem = alltypes.Find(x => x.Name.Equals("高区采暖热回水"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the branches above is reported through the shared exception
                // dialog instead of propagating to DoWork.
                JtException.ShowExceptionMessage(ex, null);
            }
            return list;
        }

        /// <summary>
        /// 保存采暖分区数据
        /// </summary>
        /// <param name="document"></param>
        /// <param name="heatingZones"></param>
        public static void SetWarmPartitionData(Document document, List<HeatingAutoDesignEntity> heatingZones)
        {
            // Writes the zones to the project information's "heating_partition" storage, one
            // dictionary record per zone. Each record holds string copies of the zone fields, the
            // level ids and the per-level entries that GetWarmPartitionData parses back. Marker
            // beds for the level entries come from level data read through StoreDateInfoRepair, or
            // from the "heating_markerBed" storage when that read yields nothing.
            ProjectInfo pri = document.ProjectInformation;



            List<LevelHelp> levelHelps = new List<LevelHelp>();
            List<DFLevelMsg> dfLevelMsgs = new List<DFLevelMsg>();
            // The list is passed in to be filled, and its count afterwards decides which source
            // supplies the marker beds.
            StoreDateInfoRepair.RevitDateGet(document, dfLevelMsgs);
            if (dfLevelMsgs.Count == 0)
            {
                // Stored marker-bed records are turned into LevelHelp items key by key. Keys other
                // than the four handled ones are ignored, and their fields keep default values.
                var markerBed = JtExtensibleStorage.GetStoreDataEnitys(pri, "heating_markerBed");
                if (markerBed.Count > 0)
                {
                    foreach (var modelData in markerBed)
                    {
                        if (modelData.SubModelDatas != null)
                        {
                            LevelHelp levelHelp = new LevelHelp();
                            
                            foreach (var subModelData in modelData.SubModelDatas)
                            {
                                switch (subModelData.ParameterName)
                                {
                                    case "levelName":
                                        levelHelp.LevelName = subModelData.DateToStore;
                                        break;
                                    case "elevation":
                                        levelHelp.Elevation = double.Parse(subModelData.DateToStore);
                                        break;
                                    case "markerBed":
                                        levelHelp.MarkerBed = subModelData.DateToStore;
                                        break;
                                    case "elementid":
                                        levelHelp.ElementId = new ElementId(int.Parse(subModelData.DateToStore));
                                        break;
                                }
                            }
                            levelHelps.Add(levelHelp);
                        }
                    }
                }
            }
            else
            {
                // Level messages are matched to model levels by exact name. Messages whose name
                // matches no level are dropped, because the element id is needed to look up
                // markers later.
                var allLevels=JtLevel.GetLevels(document);
                foreach (var dfLevelMsg in dfLevelMsgs)
                {
                    LevelHelp levelHelp = new LevelHelp()
                    {
                        LevelName = dfLevelMsg.LevelName,
                        Elevation = dfLevelMsg.LevelHeight,
                        MarkerBed = dfLevelMsg.MarkerLevel,
                    };
                    var level = allLevels.Where(x => dfLevelMsg.LevelName.Equals(x.Name)).FirstOrDefault();
                    if (level != null)
                    {
                        levelHelp.ElementId = level.Id;
                        levelHelps.Add(levelHelp);
                    }
                }
            }

            List<ModelData> modelDatas = new List<ModelData>();
            // Builds one record per zone. All values are stored as strings, with SimpleType.String
            // for each field and SimpleType.Dictionary for the zone record.
            foreach (var heatingZone in heatingZones)
            {
                var heatingZone1 = heatingZone.HeatingZone;
                var list = new List<ModelData>();
                #region
                list.Add(new ModelData() { ParameterName = "sLevelId", DateToStore = heatingZone1.SLevelId.ToString() ?? "", SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "eLevelId", DateToStore = heatingZone1.ELevelId.ToString() ?? "", SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "sLevelName", DateToStore = heatingZone1.SLevelName, SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "sElevation", DateToStore = heatingZone1.SElevation.ToString() ?? "", SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "eLevelName", DateToStore = heatingZone1.ELevelName ?? "", SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "eElevation", DateToStore = heatingZone1.EElevation.ToString() ?? "", SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "sectionName", DateToStore = heatingZone1.SectionName ?? "", SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "sumMeter", DateToStore = heatingZone1.SumMeter.ToString() ?? "", SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "layerNumber", DateToStore = heatingZone1.LayerNumber.ToString() ?? "", SimpleType = SimpleType.String, });
                list.Add(new ModelData() { ParameterName = "placeState", DateToStore = heatingZone1.State, SimpleType = SimpleType.String, });
                #endregion
                List<ModelData> childs = list;
                var levelidsData = new ModelData();
                levelidsData.ParameterName = "levelids";
                levelidsData.SimpleType = SimpleType.String;
                var levelEntitysData = new ModelData();
                levelEntitysData.ParameterName = "fenqvManager";
                levelEntitysData.SimpleType = SimpleType.String;
                // LevelIds order is kept in both the id list and the level entries. Each id is
                // resolved to its Level for the name, so the ids must still exist in the document.
                foreach (var levelId in heatingZone1.LevelIds)
                {
                    levelidsData.DateToStore += levelId + ",";
                    var level = document.GetElement(new ElementId(levelId)) as Level;

                    // A level id with no matching LevelHelp gets an empty marker. The record is
                    // written as "name,state,marker,id|", and every level starts as 未布置.
                    var marker = levelHelps.Find(x => x.ElementId != null && x.ElementId.IntegerValue == levelId)?.MarkerBed;
                    levelEntitysData.DateToStore += level.Name + ",未布置," + marker + "," + levelId + "|";
                }
                // Drops the trailing comma so the reader's Split yields only numbers. Example:
                // "101,102," becomes "101,102". A zone with no levels leaves DateToStore null and
                // skips this step.
                if (!string.IsNullOrEmpty(levelidsData.DateToStore) && levelidsData.DateToStore.Contains(","))
                {
                    levelidsData.DateToStore = levelidsData.DateToStore.Substring(0, levelidsData.DateToStore.Count() - 1);
                }
                // The level entries and the id list are appended after the scalar fields, giving
                // each zone record twelve sub-records.
                childs.Add(levelEntitysData);
                childs.Add(levelidsData);

                // The record key joins the start and end level names. The reader does not use the
                // key, because it takes every field from the sub-records.
                ModelData modelData = new ModelData() { ParameterName = heatingZone1.SLevelName + heatingZone1.ELevelName, SubModelDatas = childs, SimpleType = SimpleType.Dictionary };
                modelDatas.Add(modelData);
            }
            // Read access is public, but write access is restricted to the vendor id, so this
            // storage is rewritten only through code registered under that vendor.
            StoreDataSetting sd = new StoreDataSetting()
            {
                EntityName = "heating_partition",	//加载划分列表
                SetReadAccessLevel = Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public,
                SetWriteAccessLevel = Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Vendor,
                SetVendorId = "examplevendor",
                SetDocumentation = "暖通住宅供暖分区",
            };
            // Writes all zone records under "heating_partition" on the project information, the
            // same entity GetWarmPartitionData reads before deciding to derive zones from levels.
            JtExtensibleStorage.SetStoreDataEnitys(document, pri, modelDatas, sd);
        }

    }
}
