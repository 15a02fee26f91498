/*
 * Lets the user split a Revit model's levels into vertical water-supply partitions and saves them
 * to the document before riser pipes are created. On load, stored partitions are read back; if
 * there are none, init puts every level up to the first one above zero elevation into a first
 * partition and divides the levels above it into runs of similar height, with a 35 m limit
 * deciding how many. The user can add a partition from two combo-box levels or delete one, after
 * which the list is re-sorted by start elevation and renamed by position. Saving runs inside an
 * external event: it computes heights and writes the list back to the document, and on the confirm
 * path it closes the window and queues riser pipe creation. Elevations are read in Revit's
 * internal feet and converted to metres with 0.3048 for display and storage.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.Common;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.Function;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.form
{

    public partial class PretreatmentForm : Window
    {
        public static Autodesk.Revit.ApplicationServices.Application app;
        private Document doc = null;
        private ExternalEventHandlerBase external = null;
        private ExternalCommandData commandData = null;
        /// <summary>
        /// Command whose CreateRiserPipe is queued after a confirmed save.
        /// </summary>
        private PipeWellRiserBranchCmd cmd = null;

        public List<FamilyInstance> zongLists = new List<FamilyInstance>();
        /// <summary>
        /// Staging list handed to RevitDateSet in saveStandPipePart, then replaced by a new empty
        /// list.
        /// </summary>
        public List<DFTubePartitionInfo> levelListHelps = new List<DFTubePartitionInfo>();

        /// <summary>
        /// Working set of partitions shown in lv3; the add and delete handlers rebuild it as a new
        /// collection sorted by SElevation, so lv3 is refreshed by reassigning ItemsSource.
        /// </summary>
        public ObservableCollection<DFTubePartitionInfo> levelHelps = new ObservableCollection<DFTubePartitionInfo>();
        public ObservableCollection<PreInfoEntity> preInfoEntities = new ObservableCollection<PreInfoEntity>();
        /// <summary>
        /// Counts closings that did not come from the confirm button; saveStandPipePart closes the
        /// window and queues pipe creation only when this is not 1.
        /// </summary>
        public int isInter = 0;
        /// <summary>
        /// Set by the confirm button so that Window_Closing, reached through Close() in
        /// saveStandPipePart, does not queue a second save.
        /// </summary>
        private bool flag = false;
        public PretreatmentForm(PipeWellRiserBranchCmd cmd, ExternalEventHandlerBase external, ExternalCommandData commandData)
        {
           
            InitializeComponent();
            this.cmd = cmd;
            this.external = external;
            this.commandData = commandData;
            // The document is taken once from the active UI document and used by every level
            // lookup in the form.
            this.doc = commandData.Application.ActiveUIDocument.Document;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<DFTubePartitionInfo> infos = new List<DFTubePartitionInfo>();
            // Fills infos with the partitions stored in the document; an empty list means the
            // model has not been partitioned yet.
            StoreDateInfoRepair.RevitDateGet(doc, infos);
            //判断是否初始化
            if (infos.Count != 0)
            {
                foreach (var item in infos)
                {
                    // Each stored partition carries the pressure, so the text box ends up showing
                    // the value from the last item.
                    pressure.Text = item.Pressure.ToString();
                    this.levelHelps.Add(item);
                }
                this.lv3.ItemsSource = infos;
                // The combo boxes offer only levels that no stored partition covers.
                ComboxLoad(infos);
            }
            else
            {
                init();
            }

        }

        /// <summary>
        ///  市政分区赋值操作
        /// </summary>
        /// <param name="levelIdList"></param>
        public void FirstPartition(List<ElementId> levelIdList)
        {
            // Sums consecutive elevation gaps in feet; for an ascending list this equals top minus
            // bottom, e.g. levels at 0, 10 and 20 ft give 20 ft, which is 6.1 m after the
            // conversion below.
            double HightSum = 0.0;
            int count = levelIdList.Count();
            for (int i = 0; i < levelIdList.Count; i++)
            {
                // Stops at the last index because each step reads the level at i + 1.
                if (count == i + 1)
                {
                    break;
                }
                else
                {
                    Level upLevel = this.doc.GetElement(levelIdList[i + 1]) as Level;
                    Level downLevel = this.doc.GetElement(levelIdList[i]) as Level;
                    double val = upLevel.Elevation - downLevel.Elevation;
                    HightSum += val;
                }

            }
            HightSum = HightSum * 0.3048;
            DFTubePartitionInfo df1 = new DFTubePartitionInfo();
            // init passes the ids in ascending elevation, so the first and last ids are the bottom
            // and top levels of the partition.
            var f1 = levelIdList.FirstOrDefault();
            df1.SLevelId = (this.doc.GetElement(f1) as Level).Id.IntegerValue;
            df1.SLevelName = (this.doc.GetElement(f1) as Level).Name;
            df1.SElevation = (this.doc.GetElement(f1) as Level).Elevation * 0.3048;
            var f2 = levelIdList.LastOrDefault();
            df1.ELevelId = (this.doc.GetElement(f2) as Level).Id.IntegerValue;
            df1.ELevelName = (this.doc.GetElement(f2) as Level).Name;
            df1.EElevation = (this.doc.GetElement(f2) as Level).Elevation * 0.3048;
            df1.LevelIds = levelIdList.ConvertAll(x => x.IntegerValue);
            df1.SectionName = "市政分区";
            df1.SumMeter = Math.Round(HightSum, 2);
            // LayerNumber counts levels, both boundary levels included.
            df1.LayerNumber = levelIdList.Count;
            df1.ProName = this.doc.PathName;
            df1.Pressure = Convert.ToDouble(pressure.Text);
            this.levelHelps.Add(df1);
        }
        /// <summary>
        /// 首次分区
        /// </summary>
        public void init()
        {
            try
            {
                //获取所有标高
                List<Element> levels = JtLevel.GetLevels(doc);
                //转换成Level类型并且以标高由低到高进行排列
                List<Level> lvs = levels.Cast<Level>().OrderBy(l => l.Elevation).ToList();
                // An empty pressure box gets the default 0.20 before it is parsed into every
                // partition.
                if (pressure.Text == "")
                {
                    pressure.Text = "0.20";
                }
                double val = Convert.ToDouble(this.pressure.Text);
                Level BaseLevel = null;
                // BaseLevel is the first level at exactly zero elevation; the next loop
                // dereferences it, so with no such level it throws and the catch below shows the
                // exception.
                foreach (var item in lvs)
                {
                    if (item.Elevation == 0.0)
                    {
                        BaseLevel = item;
                        break;
                    }
                }
                Level nearestLevel = null;
                double min = Double.MaxValue;
                // Finds the closest level above the base, skipping the base itself and negative
                // levels; e.g. levels at -10, 0, 12 and 24 ft give the 12 ft level.
                foreach (var item in lvs)
                {
                    if (BaseLevel.Id == item.Id || item.Elevation < 0.0)
                    {
                        continue;
                    }
                    else if (Math.Abs(item.Elevation - BaseLevel.Elevation) < min)
                    {
                        min = Math.Abs(item.Elevation - BaseLevel.Elevation);
                        nearestLevel = item;
                    }
                }
                List<ElementId> firstpartList = new List<ElementId>();
                firstpartList = firstpartList.OrderBy(x => (doc.GetElement(x) as Level).Elevation).ToList();
                // lvs is ascending, so this takes every level up to nearestLevel, basements
                // included, and stops at the first higher one; in the example above the first
                // partition is -10, 0 and 12 ft.
                for (int j = 0; j < lvs.Count(); j++)
                {
                    Level lv = lvs[j];
                    if (lv.Elevation <= nearestLevel.Elevation)
                    {
                        firstpartList.Add(lv.Id);
                    }
                    else
                    {
                        break;
                    }
                }

                FirstPartition(firstpartList);

                // Except keeps the ascending order of lvs, so subsection holds the remaining
                // levels from bottom to top.
                List<ElementId> getAllCDList = lvs.ConvertAll(x => x.Id).ToList();
                List<ElementId> subsection = getAllCDList.Except(firstpartList).ToList();

                double updownPar = 0.0;

                // Sums the gaps across the remaining levels in feet; the result is converted to
                // metres below.
                for (int i = 0; i < subsection.Count; i++)
                {
                    if (i == subsection.Count - 1)
                    {
                        break;
                    }
                    else
                    {
                        Level upLevel1 = this.doc.GetElement(subsection[i + 1]) as Level;
                        Level downLevel1 = this.doc.GetElement(subsection[i]) as Level;
                        updownPar += upLevel1.Elevation - downLevel1.Elevation;
                    }

                }
                updownPar *= 0.3048;
                // Above 35 m the upper levels are split; ceilNum is the ceiling of height / 35,
                // e.g. 80 m gives floor 2 plus 1 for the remainder, so 3 partitions with avgVal
                // about 26.67 m.
                if (updownPar > 35)
                {
                    int ceilNum = (int)Math.Floor(updownPar / 35);
                    if (updownPar % 35 != 0)
                    {
                        ceilNum += 1;
                    }
                    double avgVal = updownPar / ceilNum;
                    double sumVal = 0.0;
                    int lenVal = subsection.Count();
                    List<Level> getHiLs = new List<Level>();
                    // divideCount counts partitions started in this loop; names use divideCount +
                    // 1 so numbering continues after the partition built by FirstPartition.
                    int divideCount = 1;
                    for (int k = 0; k < lenVal; k++)
                    {
                        // addVal is the gap from level k to level k + 1 in feet; on the last index
                        // it stays 0 and currLevel stays null.
                        double addVal = 0.0;
                        Level currLevel = null;
                        if (lenVal != k + 1)
                        {
                            Level nextLevel = this.doc.GetElement(subsection[k + 1]) as Level;
                            currLevel = this.doc.GetElement(subsection[k]) as Level;
                            addVal = nextLevel.Elevation - currLevel.Elevation;
                        }
                        #region
                        // At the second-to-last level the current partition is closed; when
                        // divideCount has reached ceilNum the last two levels are appended to it
                        // first.
                        if (k == lenVal - 2)
                        {

                            DFTubePartitionInfo df = new DFTubePartitionInfo();
                            if (ceilNum == divideCount && k == lenVal - 2)
                            {
                                //表示最后一个分区的底层
                                getHiLs.Add(this.doc.GetElement(subsection[k]) as Level);
                                getHiLs.Add(this.doc.GetElement(subsection[k + 1]) as Level);
                                sumVal += addVal;
                            }
                            df.SectionName = "第" + (divideCount + 1).ToString() + "分区";
                            df.LevelIds = getHiLs.ConvertAll(x => x.Id.IntegerValue);
                            Level firstLev = getHiLs.FirstOrDefault();
                            df.SLevelId = firstLev.Id.IntegerValue;
                            df.SLevelName = firstLev.Name;
                            df.SElevation = firstLev.Elevation * 0.3048;

                            Level lastLev = getHiLs.LastOrDefault();
                            df.ELevelId = lastLev.Id.IntegerValue;
                            df.ELevelName = lastLev.Name;
                            df.EElevation = lastLev.Elevation * 0.3048;

                            // SumMeter is the span from the partition's first to its last level,
                            // in metres.
                            df.SumMeter = Math.Round((lastLev.Elevation - firstLev.Elevation) * 0.3048, 2);
                            df.LayerNumber = getHiLs.Count;
                            df.ProName = this.doc.PathName;
                            df.Pressure = Convert.ToDouble(pressure.Text);
                            this.levelHelps.Add(df);
                            sumVal = 0.0;
                            divideCount++;
                            // After closing, a new partition starts at level k with the gap above
                            // it already counted in sumVal.
                            getHiLs = new List<Level>();
                            getHiLs.Add(currLevel);
                            sumVal += addVal;
                            continue;
                        }
                        #endregion
                        // && binds tighter than ||, so level k joins the current partition while
                        // the accumulated height stays within avgVal (converted back to feet), or
                        // unconditionally once divideCount equals ceilNum, which sends the
                        // remaining levels into the final partition.
                        if (sumVal + addVal <= ((avgVal / 0.3048)) || ceilNum == divideCount && k != lenVal - 2)
                        {
                            getHiLs.Add(this.doc.GetElement(subsection[k]) as Level);
                            sumVal += addVal;
                        }
                        else
                        {
                            // Otherwise the partition is closed with the levels before k, and
                            // level k starts the next one, so adjacent partitions share no level.
                            DFTubePartitionInfo df = new DFTubePartitionInfo();
                            if (ceilNum == divideCount && k == lenVal - 2)
                            {
                                //表示最后一个分区的底层
                                getHiLs.Add(this.doc.GetElement(subsection[k]) as Level);
                                getHiLs.Add(this.doc.GetElement(subsection[k + 1]) as Level);
                                sumVal += addVal;
                            }
                            df.SectionName = "第" + (divideCount + 1).ToString() + "分区";
                            df.LevelIds = getHiLs.ConvertAll(x => x.Id.IntegerValue);
                            Level firstLev = getHiLs.FirstOrDefault();
                            df.SLevelId = firstLev.Id.IntegerValue;
                            df.SLevelName = firstLev.Name;
                            df.SElevation = firstLev.Elevation * 0.3048;

                            Level lastLev = getHiLs.LastOrDefault();
                            df.ELevelId = lastLev.Id.IntegerValue;
                            df.ELevelName = lastLev.Name;
                            df.EElevation = lastLev.Elevation * 0.3048;

                            df.SumMeter = Math.Round((lastLev.Elevation - firstLev.Elevation) * 0.3048, 2);
                            df.LayerNumber = getHiLs.Count;
                            df.ProName = this.doc.PathName;
                            df.Pressure = Convert.ToDouble(pressure.Text);
                            this.levelHelps.Add(df);

                            sumVal = 0.0;
                            divideCount++;
                            getHiLs = new List<Level>();
                            getHiLs.Add(currLevel);
                            sumVal += addVal;
                        }
                    }
                }
                else
                {
                    // At 35 m or less, all remaining levels form a single partition numbered 2.
                    DFTubePartitionInfo df1 = new DFTubePartitionInfo();
                    var f3 = subsection.FirstOrDefault();
                    df1.SLevelId = f3.IntegerValue;
                    df1.SLevelName = (this.doc.GetElement(f3) as Level).Name;
                    df1.SElevation = (this.doc.GetElement(f3) as Level).Elevation * 0.3048;
                    var f4 = subsection.LastOrDefault();
                    df1.ELevelId = f4.IntegerValue;
                    df1.ELevelName = (this.doc.GetElement(f4) as Level).Name;
                    df1.EElevation = (this.doc.GetElement(f4) as Level).Elevation * 0.3048;
                    df1.LevelIds = subsection.ConvertAll(x => x.IntegerValue);
                    df1.SectionName = "第2分区";
                    df1.SumMeter = Math.Round(updownPar, 2);
                    df1.LayerNumber = subsection.Count;
                    df1.ProName = this.doc.PathName;
                    df1.Pressure = Convert.ToDouble(pressure.Text);
                    this.levelHelps.Add(df1);
                }

                this.lv3.ItemsSource = this.levelHelps;
                //加载楼层选择框
                List<DFTubePartitionInfo> getHels = new List<DFTubePartitionInfo>();
                // ComboxLoad takes a plain list, so the working collection is copied into one.
                foreach (var item in this.levelHelps)
                {

                    getHels.Add(item);
                }
                ComboxLoad(getHels);
            }
            catch (Exception e)
            {
                JtException.ShowExceptionMessage(e);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Closing without confirming still saves through the external event; isInter++
                // tells saveStandPipePart not to close the window again or create pipes.
                if (!flag)
                {
                    isInter++;
                    external.ClearExecutedDelegate();
                    external.ExecutedDelegate += new ExecutedDelegate(saveStandPipePart);
                    external.TriggerExecute();
                }
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }

        }
        /// <summary>
        /// 加载楼层信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            try
            {
                //判断是否选中楼层

                
                if (this.level_tb.SelectedIndex == -1 || this.level_tb2.SelectedIndex == -1)
                {
                    // Both combo boxes need a selection to define the new partition's bottom and
                    // top.
                    MessageBox.Show("请选中分段的层", "提示");
                    return;
                }
                LevelHelp_Combobox sel1 = this.level_tb.SelectedItem as LevelHelp_Combobox;
                LevelHelp_Combobox sel2 = this.level_tb2.SelectedItem as LevelHelp_Combobox;
                // Combo elevations are in metres; the filter below divides by 0.3048 to compare
                // them with level elevations in feet.
                double val1 = sel1.Elevation;
                double val2 = sel2.Elevation;
                double bigVal = 0.0, smallVal = 0.0;
                // The two selections may be in either order; they are sorted into top and bottom
                // here.
                if (val1 >= val2)
                {
                    bigVal = val1;
                    smallVal = val2;
                }
                else
                {
                    bigVal = val2;
                    smallVal = val1;
                }
                DFTubePartitionInfo df = new DFTubePartitionInfo();
                List<Element> levels = JtLevel.GetLevels(doc);
                // Takes every level between the two selected elevations, inclusive, in ascending
                // order.
                List<Level> lvs = levels.Where(l => (l as Level).Elevation <= (bigVal / 0.3048) && (l as Level).Elevation >= smallVal / 0.3048).OrderBy(l => (l as Level).Elevation).Select(l => l as Level).ToList();
                // Rejects the range if any of its levels already belongs to a partition, so
                // partitions do not overlap; the same prompt as for a missing selection is shown.
                if (lvs.Any(l => this.levelHelps.Any(h => h.LevelIds != null && h.LevelIds.Contains(l.Id.IntegerValue))))
                {
                    MessageBox.Show("请选中分段的层", "提示");
                    return;
                }
                Level lw1 = lvs.FirstOrDefault();
                df.SLevelId = lw1.Id.IntegerValue;
                df.SLevelName = lw1.Name;
                df.SElevation = lw1.Elevation * 0.3048;

                Level lw2 = lvs.LastOrDefault();
                df.ELevelId = lw2.Id.IntegerValue;
                df.ELevelName = lw2.Name;
                df.EElevation = lw2.Elevation * 0.3048;


                df.LevelIds = lvs.ConvertAll(x => x.Id.IntegerValue);
                df.LayerNumber = lvs.Count;
                // TotalMeter gives the span from the lowest to the highest level in metres.
                df.SumMeter = Math.Round(TotalMeter(lvs), 2);
                df.ProName = this.doc.PathName;
                df.Pressure = Convert.ToDouble(pressure.Text);
                this.levelHelps.Add(df);
                // Re-sorting by start elevation and renaming by position keeps the lowest
                // partition under the first name and numbers the rest by index, e.g. a partition
                // inserted below an existing third one becomes third and the old one fourth.
                var last = this.levelHelps.OrderBy(x => x.SElevation);
                // levelHelps is replaced by a new collection, while last still enumerates the
                // previous collection, which holds the same item objects.
                this.levelHelps = new ObservableCollection<DFTubePartitionInfo>();
                foreach (var item in last)
                {
                    this.levelHelps.Add(item);
                }
                for (int i = 0; i < this.levelHelps.Count; i++)
                {
                    if (i == 0)
                    {
                        this.levelHelps[i].SectionName = "市政分区";
                    }
                    else
                    {
                        this.levelHelps[i].SectionName = "第" + (i + 1).ToString() + "分区";
                    }
                }
                //加载楼层选择框
                List<DFTubePartitionInfo> getHels = new List<DFTubePartitionInfo>();
                foreach (var item in last)
                {
                    getHels.Add(item);
                }
                ComboxLoad(getHels);
                // lv3 is bound to the sorted sequence so the table shows the new order and names.
                this.lv3.ItemsSource = last;
            }
            catch (Exception ex)
            {

                JtException.ShowExceptionMessage(ex);
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    //绑定要删除的数据
                    string sectionName = btn.Tag as string;
                    // The button's Tag carries the section name of its row; removing that
                    // partition frees its levels for the combo boxes again.
                    DFTubePartitionInfo deleteItem = this.levelHelps.Where(x => x.SectionName.Equals(sectionName)).FirstOrDefault();
                    this.levelHelps.Remove(deleteItem);
                    var last = this.levelHelps.OrderBy(x => x.SElevation);
                    this.levelHelps = new ObservableCollection<DFTubePartitionInfo>();
                    foreach (var item in last)
                    {
                        this.levelHelps.Add(item);
                    }
                    List<DFTubePartitionInfo> getHels = new List<DFTubePartitionInfo>();
                    foreach (var item in last)
                    {
                        getHels.Add(item);
                    }
                    ComboxLoad(getHels);
                    // Remaining partitions are renamed by position, so the numbering has no gap
                    // after a deletion.
                    for (int i = 0; i < this.levelHelps.Count; i++)
                    {
                        if (i == 0)
                        {
                            this.levelHelps[i].SectionName = "市政分区";
                        }
                        else
                        {
                            this.levelHelps[i].SectionName = "第" + (i + 1).ToString() + "分区";
                        }
                    }
                    this.lv3.ItemsSource = last;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 加载楼层选择框值
        /// </summary>
        public void ComboxLoad(List<DFTubePartitionInfo> levelListHelps2)
        {
            //获取所有标高
            IList<Element> levels = JtLevel.GetLevels(doc);
            // All level ids in the document, later compared with the ids the partitions cover.
            List<ElementId> getAllLevelsId = levels.ToList().ConvertAll(x => x.Id);
            List<ElementId> levelIdList = new List<ElementId>();
            foreach (var item in levelListHelps2)
            {
                if (item.LevelIds == null)
                {
                    continue;
                }
                // Collects every level id covered by a partition; entries with null LevelIds are
                // skipped.
                levelIdList.AddRange(item.LevelIds.ConvertAll(x => new ElementId(x)));
            }
            // Levels not covered by any partition are the only choices offered in the combo boxes.
            var val = getAllLevelsId.Except(levelIdList);
            //进行转换
            List<LevelHelp_Combobox> lch = new List<LevelHelp_Combobox>();
            foreach (var item in val)
            {
                LevelHelp_Combobox lcu = new LevelHelp_Combobox();
                Level lev = doc.GetElement(item) as Level;
                lcu.LevelId = lev.Id.IntegerValue;
                lcu.Elevation = lev.Elevation * 0.3048;
                // The label shows the level name and its elevation in metres, separated by a
                // colon.
                lcu.LevelName = lev.Name + ":" + (lev.Elevation * 0.3048).ToString();
                lch.Add(lcu);
            }

            // One list ascending and one descending, so the default selection at index 0 is the
            // lowest free level in level_tb and the highest in level_tb2.
            this.level_tb.ItemsSource = lch.OrderBy(x => x.Elevation).ToList();
            this.level_tb2.ItemsSource = lch.OrderByDescending(x => x.Elevation).ToList();
            this.level_tb.SelectedIndex = 0;
            this.level_tb2.SelectedIndex = 0;

            // The add panel is hidden when the partitions' layer counts add up to the number of
            // levels or when no free level is left; the count comparison relies on partitions not
            // overlapping.
            double layCount = 0;
            foreach (var item in levelListHelps2)
            {
                layCount += item.LayerNumber;
            }
            if (layCount == getAllLevelsId.Count)
            {
                this.fenduan_sp.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (lch.Count > 0)
                {
                    this.fenduan_sp.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.fenduan_sp.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 计算总米数
        /// </summary>
        private double TotalMeter(List<Level> levels)
        {
            // Sums consecutive gaps, e.g. levels at 0, 9.84 and 19.69 ft give 19.69 ft, about 6.0
            // m; fewer than two levels give 0.
            double LevelHeg = 0.0;
            for (int i = 0; i < levels.Count; i++)
            {
                if (levels.Count == i + 1)
                {
                    break;
                }
                double val = levels[i + 1].Elevation - levels[i].Elevation;
                LevelHeg += val;
            }
            return LevelHeg * 0.3048;
        }
        /// <summary>
        /// 压力改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Pressure_TextChanged(object sender, TextChangedEventArgs args)
        {
            TextBox tb = sender as TextBox;
            TextChange[] tcs = new TextChange[args.Changes.Count];

            args.Changes.CopyTo(tcs, 0);

            // Only the first change is checked: an insertion that leaves a space or text that does
            // not parse as a double is removed and the caret returns to where it began, e.g.
            // typing "a" after "0.2" restores "0.2". Deletions are kept, so the box can become
            // empty.
            int offset = tcs[0].Offset;
            if (tcs[0].AddedLength > 0)
            {
                double num = 0;
                if (tb.Text.IndexOf(' ') != -1 || !Double.TryParse(tb.Text, out num))
                {
                    tb.Text = tb.Text.Remove(offset, tcs[0].AddedLength);
                    tb.Select(offset, 0);
                }
            }
        }

        /// <summary>
        /// 计算建筑标高最高的标高
        /// </summary>
        /// <returns></returns>
        public double Highest()
        {
            // Returns the largest top elevation among the partitions, in metres; with no
            // partitions it returns 0.
            double val = 0.0;
            double maxValue = double.MinValue;
            foreach (var item in this.levelHelps)
            {
                if (item.EElevation > maxValue)
                {
                    maxValue = item.EElevation;
                    val = item.EElevation;
                }
            }
            return val;
        }

        /// <summary>
        /// 保存立管信息
        /// </summary>
        public void saveStandPipePart()
        {
            // Runs from the external event handler, which is where the document write below takes
            // place.
            try
            {
                //获取到最高点
                double huVal = Highest();
                // Every partition gets the building top as TotalHight; RegionHight is its own top
                // for the highest partition, otherwise the elevation in metres of the level
                // JtLevel.GetTopLevel returns for the partition's end level.
                foreach (var item in this.levelHelps)
                {
                    item.TotalHight = huVal;
                    if (item.EElevation == huVal)
                    {
                        item.RegionHight = huVal;
                    }
                    else
                    {
                        //获取到后一个楼层

                        Level belowLev = this.doc.GetElement(new ElementId(item.ELevelId)) as Level;
                        item.RegionHight = JtLevel.GetTopLevel(belowLev, doc).Elevation * 0.3048;
                    }
                }

                foreach (var item in this.levelHelps)
                {
                    this.levelListHelps.Add(item);
                }
                // Writes the partitions into the document, which Window_Loaded reads back the next
                // time the form opens.
                StoreDateInfoRepair.RevitDateSet(doc, this.levelListHelps);
                // On the confirm path isInter is 0, so the window closes (flag keeps
                // Window_Closing from queuing another save) and riser creation is queued as a
                // separate external event; after a direct close isInter is 1, so only the
                // partitions are saved.
                if (isInter != 1)
                {
                    Close();
                    external.ClearExecutedDelegate();
                    external.ExecutedDelegate = () =>
                    {
                        //方法回调
                        cmd.CreateRiserPipe();
                    };
                    external.TriggerExecute();
                }
                // Both lists are reset so that a later save starts from new collections.
                this.levelListHelps = new List<DFTubePartitionInfo>();
                this.levelHelps = new ObservableCollection<DFTubePartitionInfo>();
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Walks the visual tree depth first: in each container the children are searched
        /// recursively until the first direct CheckBox child, which gets check, and its later
        /// siblings are skipped.
        /// </summary>
        public void GetVisualChild(DependencyObject parent, bool check)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                CheckBox checkBox = child as CheckBox;
                if (checkBox == null)
                {
                    GetVisualChild(child, check); //递归,继续查找
                }
                else
                {
                    checkBox.IsChecked = check;
                    break;
                }
            }
        }


        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            try
            {
                // Confirm path; the delegate is cleared before assignment so the save is the only
                // action the event runs.
                this.flag = true;
                external.ClearExecutedDelegate();
                external.ExecutedDelegate = () =>
                {
                    saveStandPipePart();
                };
                external.TriggerExecute();
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex);
            }

        }
    }
}
