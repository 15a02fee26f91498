/*
 * Gathers, per level, the hydrant and cabinet family instances and the marker arcs drawn in each
 * level's "给排水建模平面" plan, and stores them as AutoPlaceFireHydrantEntity records through
 * StoreDateInfoRepair. IsOk drives the work: it picks a full rebuild or a merge with the stored
 * data by typeCmd, then writes the list and deletes the drawn elements. GetCollectInstances
 * records each element it reads, and on grouped levels the elements in the other levels' plans,
 * into deleteIds, which IsOk deletes after saving. Doc must be set, and typeCmd chosen, before
 * IsOk is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Constant;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.Entity.CommonEntity;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExpansionModule.RevitData;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils
{
/// <summary>
/// 保存标高下管道点位置数据
/// </summary>
    public class SaveFireHydrantInfo
    {
        /// <summary>
        /// Set by the two-argument constructor; the parameterless constructor leaves it null, so it
        /// must be assigned before IsOk.
        /// </summary>
        public Document Doc;
        /// <summary>
        /// Filled by GetCollectInstances and emptied nowhere in this class, so ids pile up across
        /// calls on the same object; IsOk deletes them all in one transaction.
        /// </summary>
        private List<ElementId> deleteIds = new List<ElementId>();
        /// <summary>
        /// 判断保存内容
        /// </summary>
        public int typeCmd;

        /// <summary>
        /// Optional grouping of levels under a string key; in each list the first level is the one
        /// whose plan is read, and the rest receive copies of its data.
        /// </summary>
        private Dictionary<string,List<Level>> levels;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="Doc"></param>
        public SaveFireHydrantInfo(Document Doc,Dictionary<string,List<Level>> levels)
        {
            this.Doc = Doc;
            this.levels = levels;
        }
        public SaveFireHydrantInfo()
        {

        }
        /// <summary>
        ///设计布置完成以后保存当前信息
        /// </summary>
        public void IsOk()
        {
            try
            {
                using (var tran = new TransactionGroup(Doc, "保存数据"))
                {
                    tran.Start();
                    var autoPlaceFireHydrantEntities = new List<AutoPlaceFireHydrantEntity>();
                    // Value 1 rebuilds the stored data from every level group; any other value
                    // keeps the stored data and refreshes only levels with negative elevation.
                    if (typeCmd == 1)
                    {
                        if (levels != null)
                        {
                            // When no grouping was given, GetCollectInstances falls back to
                            // Doc.GetEntityLevels.
                            GetCollectInstances(false,ref autoPlaceFireHydrantEntities,levels);
                        }
                        else
                        {
                            GetCollectInstances(false, ref autoPlaceFireHydrantEntities);
                        }
                    }
                    else
                    {
                        // The list passed to RevitDateGet is then treated as the previously stored
                        // per-level entries.
                        StoreDateInfoRepair.RevitDateGet(Doc,autoPlaceFireHydrantEntities);
                        var autoPlaceFireHydrantEntities1 = new List<AutoPlaceFireHydrantEntity>();
                        // isHave is true, so only levels whose Elevation is below zero are
                        // collected here.
                        GetCollectInstances(true, ref autoPlaceFireHydrantEntities1);
                        bool isAdd = false;
                        // A stored entry whose LevelId matches a collected one takes over its
                        // XyzAndSystem and XyzsAndType, and its other fields stay as stored.
                        // Example: stored levels A and B, collected B and C gives A unchanged, B
                        // refreshed, and C appended by the next line.
                        foreach (var x in autoPlaceFireHydrantEntities)
                        {
                            foreach (var y in autoPlaceFireHydrantEntities1)
                            {
                                if (x.LevelId.Equals(y.LevelId))
                                {
                                    isAdd = true;
                                    x.XyzAndSystem = y.XyzAndSystem;
                                    x.XyzsAndType = y.XyzsAndType;
                                }
                            }
                        }
                        // Collected levels that no stored entry matched are appended.
                        autoPlaceFireHydrantEntities.AddRange(autoPlaceFireHydrantEntities1.Where(y => !autoPlaceFireHydrantEntities.Any(x => x.LevelId.Equals(y.LevelId))).ToList());
                    }
                    // The merged or rebuilt list is written before deleting, while both steps are
                    // still inside the transaction group.
                    StoreDateInfoRepair.RevitDateSet(Doc,autoPlaceFireHydrantEntities);
                    using (var trans = new Transaction(Doc, "Transaction"))
                    {
                        trans.Start();
                        trans.HandleError();
                        // Removes every instance and arc read during collection, along with those
                        // found in the plans of grouped levels.
                        Doc.Delete(deleteIds);
                        trans.Commit();
                    }
                    TaskDialog.Show("1", "\n数据保存成功");
                    // Assimilate merges the inner transaction into one undo step; if anything
                    // above throws, the group is disposed without it and Revit rolls the group
                    // back.
                    tran.Assimilate();
                }
            }
            catch (System.Exception e)
            {
                e.ShowExceptionMessage();
            }
        }
        /// <summary>
        /// Same per-level collection as GetCollectInstances, but over the flat Doc.GetLevels list
        /// with no grouping. It does not add to deleteIds and does not copy data to other levels,
        /// so IsOk deletes nothing on its behalf.
        /// </summary>
        public void GetCollectInstances2(bool isHave, ref List<AutoPlaceFireHydrantEntity> autoPlaceFireHydrantEntities)
        {
            var lvl = Doc.GetLevels();
            foreach (var t in lvl)
            {
                var level = t as Level;
                var levelId = level.Id;
                var plan = level.GetViewPlan(Doc, null, "给排水建模平面", null);
                // With isHave set, only levels below zero elevation are read; a level with no such
                // plan is skipped and gets no entry.
                if (isHave && level.Elevation >= 0) continue;
                if (plan == null) continue;
                // Keeps instances whose family name contains "消火栓" but not "按钮", or contains
                // "消防柜".
                var lst = new FilteredElementCollector(Doc, plan.Id)
                    .OfCategory(BuiltInCategory.OST_FireAlarmDevices)
                    .OfClass(typeof(FamilyInstance))
                    .Cast<FamilyInstance>()
                    .Where(x => (x.Symbol.FamilyName.Contains("消火栓") && !x.Symbol.FamilyName.Contains("按钮")) || x.Symbol.FamilyName.Contains("消防柜")).ToList();
                var fireHydrantXyzEntities = new List<FireHydrantXyzEntity>();
                foreach (var familyInstance in lst)
                {
                    var lstLine = new List<Line>();
                    var lineStyleNames = new List<string>();
                    lineStyleNames.Add("大风_单双栓专用线");
                    var xyzFireHydrant = familyInstance.GetPoint();
                    string familyType = "";
                    //获取族类型
                    var type = familyInstance.Symbol.FamilyName;
                    //消防柜
                    if (type.Contains("消防柜"))
                    {
                        lstLine = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, lineStyleNames, "辅助线");
                        familyType = "familySymbolUtensil";
                    }
                    //消火栓
                    else if (type.Contains("消火栓箱"))
                    {
                        lstLine = familyInstance.GetBoxLines(Doc);
                        familyType = "familySymbol";
                    }
                    //兼做
                    else if (type.Contains("兼做"))
                    {
                        lstLine = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, lineStyleNames, "辅助线");
                        familyType = "familySymbolUtensilAndTest";
                    }
                    //试验消火栓
                    else if (type.Contains("试验"))
                    {
                        lstLine = familyInstance.GetBoxLines(Doc);
                        familyType = "familySymbolTest";
                    }
                    // Each point entity keeps the instance's integer "id" parameter next to its
                    // location, type tag and outline lines.
                    var param = familyInstance.GetParameter("id").AsInteger();
                    //添加当前族类型
                    var fireHydrantXyzFamilyType = new FireHydrantXyzEntity(xyzFireHydrant, familyType, lstLine, param);
                    //添加至族点列表
                    fireHydrantXyzEntities.Add(fireHydrantXyzFamilyType);
                }
                var fireHydrantXyzEntitiesSys = new List<FireHydrantXyzEntity>();
                //点位数据
                var arcLst = Doc.GetElementsByClassAndCategory<CurveElement>(
                        BuiltInCategory.OST_Lines, plan.Id)
                    .Where(x => x is ModelArc && ((x as ModelArc).LineStyle.Name.Contains("立管") || (x as ModelArc).LineStyle.Name.Contains("环管") || (x as ModelArc).LineStyle.Name.Contains("高区管") || (x as ModelArc).LineStyle.Name.Contains("低区管") ||(x as ModelArc).LineStyle.Name.Contains("试验消火栓管道")))
                    .Cast<ModelArc>()
                    .ToList();
                foreach (var t1 in arcLst)
                {
                    fireHydrantXyzEntitiesSys.Add(new FireHydrantXyzEntity(((t1.Location as LocationCurve).Curve as Arc).Center, t1.LineStyle.Name));
                }
                //获取当前楼层下关联数据
                var autoPlaceFireHydrantEntity = new AutoPlaceFireHydrantEntity(levelId, fireHydrantXyzEntities, fireHydrantXyzEntitiesSys);
                autoPlaceFireHydrantEntities.Add(autoPlaceFireHydrantEntity);
            }
        }
        /// <summary>
        /// Reads the first level of each group from its plan, adds one entity for it and one for
        /// each other level in the group, and queues the read elements for deletion. With no levels
        /// argument, the groups come from Doc.GetEntityLevels.
        /// </summary>
        public void GetCollectInstances(bool isHave, ref List<AutoPlaceFireHydrantEntity> autoPlaceFireHydrantEntities,
            Dictionary<string, List<Level>> levels = null)
        {
            Dictionary<string, List<Level>> lvl = null;
            if (levels == null)
            {
                lvl = Doc.GetEntityLevels();
            }
            else
            {
                lvl = levels;
            }
            
            foreach (var t in lvl)
            {
                // Only the first level of each group is read; First throws if a group's list is
                // empty.
                var level = t.Value.First();
                var levelId = level.Id;
                var plan = level.GetViewPlan(Doc, null, "给排水建模平面", null);
                // The elevation test and the plan test use the first level only, so failing either
                // skips the whole group, including its other levels.
                if (isHave && level.Elevation >= 0) continue;
                if (plan == null) continue;
                var lst = new FilteredElementCollector(Doc, plan.Id)
                    .OfCategory(BuiltInCategory.OST_FireAlarmDevices)
                    .OfClass(typeof(FamilyInstance))
                    .Cast<FamilyInstance>()
                    .Where(x => (x.Symbol.FamilyName.Contains("消火栓") && !x.Symbol.FamilyName.Contains("按钮")) || x.Symbol.FamilyName.Contains("消防柜")).ToList();
                var fireHydrantXyzEntities = new List<FireHydrantXyzEntity>();
                foreach (var familyInstance in lst)
                {
                    var lstLine = new List<Line>();
                    // "大风_单双栓专用线" is the line style, and "辅助线" the further argument, passed to the
                    // side-line lookup for cabinet and dual-use families.
                    var lineStyleNames = new List<string> {"大风_单双栓专用线"};
                    var xyzFireHydrant = familyInstance.GetPoint();
                    var familyType = "";
                    //获取族类型
                    var type = familyInstance.Symbol.FamilyName;
                    //消防柜
                    if (type.Contains("消防柜"))
                    {
                        // "消防柜" is tested first, so a cabinet name that also contains "兼做" takes
                        // this branch and is tagged "familySymbolUtensil".
                        lstLine = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, lineStyleNames, "辅助线");
                        familyType = "familySymbolUtensil";
                    }
                    //消火栓
                    else if (type.Contains("消火栓箱"))
                    {
                        lstLine = familyInstance.GetBoxLines(Doc);
                        familyType = "familySymbol";
                    }
                    //兼做
                    else if (type.Contains("兼做"))
                    {
                        lstLine = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, lineStyleNames, "辅助线");
                        familyType = "familySymbolUtensilAndTest";
                    }
                    //试验消火栓
                    else if (type.Contains("试验"))
                    {
                        lstLine = familyInstance.GetBoxLines(Doc);
                        familyType = "familySymbolTest";
                    }
                    // The integer "id" parameter of the instance is stored with its point, type
                    // tag and lines.
                    var param = familyInstance.GetParameter("id").AsInteger();
                    //添加当前族类型
                    var fireHydrantXyzFamilyType = new FireHydrantXyzEntity(xyzFireHydrant, familyType, lstLine, param);
                    //添加至族点列表
                    fireHydrantXyzEntities.Add(fireHydrantXyzFamilyType);
                }
                // Arc centres, paired with their line style names, become the pipe point entries
                // for this level.
                var fireHydrantXyzEntitiesSys = new List<FireHydrantXyzEntity>();
                //点位数据
                var arcLst = Doc.GetElementsByClassAndCategory<CurveElement>(
                        BuiltInCategory.OST_Lines, plan.Id)
                    .Where(x => x is ModelArc && ((x as ModelArc).LineStyle.Name.Contains("立管") || (x as ModelArc).LineStyle.Name.Contains("环管") || (x as ModelArc).LineStyle.Name.Contains("高区管") || (x as ModelArc).LineStyle.Name.Contains("低区管") || (x as ModelArc).LineStyle.Name.Contains("试验消火栓管道")))
                    .Cast<ModelArc>()
                    .ToList();
                foreach (var t1 in arcLst)
                {
                    fireHydrantXyzEntitiesSys.Add(new FireHydrantXyzEntity(((t1.Location as LocationCurve).Curve as Arc).Center, t1.LineStyle.Name));
                }
                //获取当前楼层下关联数据
                var autoPlaceFireHydrantEntity = new AutoPlaceFireHydrantEntity(levelId, fireHydrantXyzEntities, fireHydrantXyzEntitiesSys);
                autoPlaceFireHydrantEntities.Add(autoPlaceFireHydrantEntity);
                // The source plan's elements are queued for deletion only after their data has
                // been recorded above.
                lst.ForEach(x => deleteIds.Add(x.Id));
                arcLst.ForEach(x => deleteIds.Add(x.Id));
                //获取当前标高下面的消火栓布置
                for (int j = 1; j < t.Value.Count; j++)
                {
                    var levelIdD = t.Value[j].Id;
                    var fireHydrantXyzEntitiesSysD = new List<FireHydrantXyzEntity>();
                    foreach (var t1 in arcLst)
                    {
                        // Each arc centre is passed through UniteZ with the target level's
                        // Elevation, so the copy carries that level's height. The same
                        // fireHydrantXyzEntities list object is given to every level of the group.
                        fireHydrantXyzEntitiesSysD.Add(new FireHydrantXyzEntity(((t1.Location as LocationCurve).Curve as Arc).Center.UniteZ(t.Value[j].Elevation), t1.LineStyle.Name));
                    }
                    //获取当前楼层下关联数据
                    var autoPlaceFireHydrantEntityD = new AutoPlaceFireHydrantEntity(levelIdD, fireHydrantXyzEntities, fireHydrantXyzEntitiesSysD);
                    autoPlaceFireHydrantEntities.Add(autoPlaceFireHydrantEntityD);
                    //得到视图
                    var viewPlanD = t.Value[j].GetViewPlan(Doc, null, "给排水建模平面", null);
                    // A level without that plan keeps its copy and has nothing drawn to delete.
                    if (viewPlanD == null) continue;
                    //获取消火栓族
                    var lstD = new FilteredElementCollector(Doc, viewPlanD.Id)
                        .OfCategory(BuiltInCategory.OST_FireAlarmDevices)
                        .OfClass(typeof(FamilyInstance))
                        .Cast<FamilyInstance>()
                        .Where(x => (x.Symbol.FamilyName.Contains("消火栓") && !x.Symbol.FamilyName.Contains("按钮")) || x.Symbol.FamilyName.Contains("消防柜")).ToList();
                    //得到管道视图
                    var arcLstD = Doc.GetElementsByClassAndCategory<CurveElement>(
                        BuiltInCategory.OST_Lines, viewPlanD.Id).Where(x => x is ModelArc && ((x as ModelArc).LineStyle.Name.Contains("立管") || (x as ModelArc).LineStyle.Name.Contains("环管") || (x as ModelArc).LineStyle.Name.Contains("高区管") || (x as ModelArc).LineStyle.Name.Contains("低区管") || (x as ModelArc).LineStyle.Name.Contains("试验消火栓管道")))
                        .Cast<ModelArc>()
                        .ToList();
                    // Elements already drawn in a grouped level's own plan are deleted without
                    // being read, because that level's entry is the copy built above.
                    lstD.ForEach(x => deleteIds.Add(x.Id));
                    arcLstD.ForEach(x => deleteIds.Add(x.Id));
                }
            }
        }
    }
}
