/*
 * Edits and stores per-family water fixture parameters for the open Revit project, and starts a
 * follow-up step when editing ends. On load, fixture-like family instances are gathered from four
 * categories and grouped by family name, giving one row per family. Stored rows whose ProName
 * equals the document path are reused, and any family without a stored row gets defaults from
 * fuzhi. When the user confirms or closes, the rows are merged back into the stored list, which is
 * then saved. Next, the external event handler is pointed at Pretreatment and triggered. The flag1
 * field stops this save-and-trigger step from running a second time when the confirm button closes
 * the window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.GreenBuilding;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.cmd;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.entity;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.form
{
    /// <summary>
    /// DeviceInformation.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceInformation : System.Windows.Window
    {
        private Document doc = null;
        private ExternalEventHandlerBase external = null;
        private ExternalCommandData commandData = null;
        public List<FamilyInstance> zongLists = new List<FamilyInstance>();
        /// <summary>
        /// Static, so it is shared by every instance of this window; each new window overwrites the
        /// value the last one set.
        /// </summary>
        public static IndoorPipeDiameterCmd cmd;
        public List<DFTubePartitionInfo> levelListHelps = new List<DFTubePartitionInfo>();
        public ObservableCollection<DFTubePartitionInfo> levelHelps = new ObservableCollection<DFTubePartitionInfo>();
        /// <summary>
        /// Static Revit application object taken from the command data, overwritten by each
        /// constructed window like cmd.
        /// </summary>
        public static Autodesk.Revit.ApplicationServices.Application app;
        /// <summary>
        /// Rows bound to the preiInfo grid; the close and confirm handlers read them back, so edits
        /// made in the grid are what gets saved.
        /// </summary>
        public ObservableCollection<PreInfoEntity> preInfoEntities = new ObservableCollection<PreInfoEntity>();
        public int isInter = 0;
        private string isEnter = "";
        public DeviceInformation(IndoorPipeDiameterCmd indoorPipeDiameterCmd, ExternalEventHandlerBase external, ExternalCommandData commandData)
        {
            this.InitializeComponent();
            cmd = indoorPipeDiameterCmd;
            this.external = external;
            this.commandData = commandData;
            // The document is taken from the active UI document at construction; every path
            // comparison below uses this document's PathName.
            this.doc = commandData.Application.ActiveUIDocument.Document;
            app = commandData.Application.Application;
        }
        /// <summary>
        /// True once the confirm button has saved and triggered Pretreatment, so Window_Closing,
        /// raised by its Close call, does not repeat that work.
        /// </summary>
        public bool flag1 = false;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception is swallowed, leaving the grid unbound or partly filled without any
            // message to the user.
            try
            {
                // Every plumbing fixture instance is taken unfiltered; the other three queries
                // keep only instances whose family or instance name contains the listed
                // substrings.
                var JD = new FilteredElementCollector(this.doc).OfCategory(BuiltInCategory.OST_PlumbingFixtures).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
                var SLT = new FilteredElementCollector(this.doc).OfCategory(BuiltInCategory.OST_PipeAccessory).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.FamilyName.Contains("龙头") || x.Name.Contains("龙头")).ToList();
                var DJ = new FilteredElementCollector(this.doc).OfCategory(BuiltInCategory.OST_ElectricalEquipment).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.FamilyName.Contains("洗衣机") || x.Name.Contains("洗衣机") || x.Symbol.FamilyName.Contains("热水器") || x.Symbol.FamilyName.Contains("热水器") || (x.Symbol.FamilyName.Contains("集热器"))).ToList();
                var DWJ = new FilteredElementCollector(this.doc).OfCategory(BuiltInCategory.OST_MechanicalEquipment).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.FamilyName.Contains("太阳能") || x.Name.Contains("太阳能") || x.Symbol.FamilyName.Contains("热水器") || x.Symbol.FamilyName.Contains("热水器") || (x.Symbol.FamilyName.Contains("集热器"))).ToList();

                this.zongLists = new List<FamilyInstance>();
                this.zongLists.AddRange(JD);
                this.zongLists.AddRange(SLT);
                this.zongLists.AddRange(DJ);
                this.zongLists.AddRange(DWJ);
                // Grouping by family name means many placed instances of one family give one row,
                // and the group key is later used as EquipmentName.
                var preiInfoLists = this.zongLists.GroupBy(x => x.Symbol.FamilyName).ToList();
                // Reads the persisted list that Save writes back when the window closes; its
                // LevelHelps holds rows for all projects.
                var preiInfoListsHelps = new PreInfoEntityLists().Load<PreInfoEntityLists>(null);
                for (int c = 0; c < preiInfoListsHelps.LevelHelps.Count; c++)
                {
                    // Rows with no project path can never match a document, so they are dropped
                    // before the count test below.
                    if (preiInfoListsHelps.LevelHelps[c].ProName == "" || preiInfoListsHelps.LevelHelps[c].ProName == null)
                    {
                        preiInfoListsHelps.LevelHelps.Remove(preiInfoListsHelps.LevelHelps[c]);
                        // Stepping back keeps the index on the element that Remove shifted into
                        // slot c, so consecutive empty rows are all removed.
                        c--;
                    }
                }
                if (preiInfoListsHelps.LevelHelps.Count > 0)
                {
                    // Rows are keyed by the full file path string, so a project opened from a
                    // different path does not see its earlier rows.
                    string projectPath = this.doc.ActiveView.Document.PathName;
                    foreach (var item in preiInfoListsHelps.LevelHelps)
                    {
                        if (item.ProName != null && item.ProName != "" && item.ProName.Equals(projectPath))
                        {
                            this.preInfoEntities.Add(item);
                        }
                    }
                    foreach (var item in preiInfoLists)
                    {
                        // Only families with no stored row for this project get a new default row;
                        // existing stored values, including user edits, are kept as loaded.
                        var isTrue = this.preInfoEntities.Where(x => x.EquipmentName != null && x.EquipmentName.Equals(item.Key)).FirstOrDefault();
                        if (isTrue == null)
                        {
                            var preInfoEntity = new PreInfoEntity();
                            preInfoEntity.ProName = projectPath;
                            preInfoEntity.EquipmentName = item.Key;
                            fuzhi(item.Key.ToString(), preInfoEntity);
                            this.preInfoEntities.Add(preInfoEntity);
                        }
                    }
                    this.preiInfo.ItemsSource = this.preInfoEntities;
                }
                else
                {

                    // When the store held no usable rows at all, every grouped family gets a fresh
                    // default row.
                    foreach (var item in preiInfoLists)
                    {
                        var preInfoEntity = new PreInfoEntity();
                        preInfoEntity.EquipmentName = item.Key;
                        preInfoEntity.ProName = this.doc.PathName;
                        fuzhi(item.Key.ToString(), preInfoEntity);
                        this.preInfoEntities.Add(preInfoEntity);
                    }
                    this.preiInfo.ItemsSource = this.preInfoEntities;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 设置设备默认参数
        /// </summary>
        /// <param name="preInfoEntity"></param>
        public void fuzhi(string name, PreInfoEntity preInfoEntity)
        {
            if (name.Contains("洗涤") || name.Contains("拖布") || name.Contains("污水"))
            {
                preInfoEntity.Gsequivalent = 1;
                preInfoEntity.GsTraffic = 0.2;
                preInfoEntity.GsPressure = 0.1;
                preInfoEntity.Psequivalent = 1;
                preInfoEntity.PsTraffic = 0.33;
            }
            else if (name.Contains("厨房水槽"))
            {
                preInfoEntity.Gsequivalent = 1;
                preInfoEntity.GsTraffic = 0.14;
                preInfoEntity.GsPressure = 0.1;
                preInfoEntity.Psequivalent = 0.33;
                preInfoEntity.PsTraffic = 1;
            }
            else if (name.Contains("洗面器"))
            {
                preInfoEntity.Gsequivalent = 0.5;
                preInfoEntity.GsTraffic = 0.1;
                preInfoEntity.GsPressure = 0.1;
                preInfoEntity.Psequivalent = 0.75;
                preInfoEntity.PsTraffic = 0.25;
            }
            else if (name.Contains("浴盆"))
            {
                preInfoEntity.Gsequivalent = 1;
                preInfoEntity.GsTraffic = 0.2;
                preInfoEntity.GsPressure = 0.1;
                preInfoEntity.Psequivalent = 3.0;
                preInfoEntity.PsTraffic = 1;
            }
            else if (name.Contains("淋浴器"))
            {
                preInfoEntity.Gsequivalent = 0.5;
                preInfoEntity.GsTraffic = 0.1;
                preInfoEntity.GsPressure = 0.2;
                preInfoEntity.Psequivalent = 0.45;
                preInfoEntity.PsTraffic = 0.15;
            }
            else if ((name.Contains("便器") && !name.Contains("小便")) || name.Contains("坐便器"))
            {
                preInfoEntity.Gsequivalent = 0.5;
                preInfoEntity.GsTraffic = 0.1;
                preInfoEntity.GsPressure = 0.05;
                preInfoEntity.Psequivalent = 4.5;
                preInfoEntity.PsTraffic = 1.5;
            }
            else if (name.Contains("小便"))
            {
                preInfoEntity.Gsequivalent = 0.5;
                preInfoEntity.GsTraffic = 0.1;
                preInfoEntity.GsPressure = 0.05;
                preInfoEntity.Psequivalent = 0.3;
                preInfoEntity.PsTraffic = 0.1;
            }
            else if (name.Contains("洗衣机水龙头"))
            {
                preInfoEntity.Gsequivalent = 1;
                preInfoEntity.GsTraffic = 0.2;
                preInfoEntity.GsPressure = 0.1;
                preInfoEntity.Psequivalent = 0;
                preInfoEntity.PsTraffic = 0;
            }
            else if (name.Contains("集热器水箱") || name.Contains("集热器"))
            {
                preInfoEntity.Gsequivalent = 1;
                preInfoEntity.GsTraffic = 0.2;
                preInfoEntity.GsPressure = 0.1;
                preInfoEntity.Psequivalent = 0;
                preInfoEntity.PsTraffic = 0;
            }
            else if (name.Contains("洗衣机"))
            {
                preInfoEntity.Gsequivalent = 1;
                preInfoEntity.GsTraffic = 0.0;
                preInfoEntity.GsPressure = 0.0;
                preInfoEntity.Psequivalent = 1.5;
                preInfoEntity.PsTraffic = 0.5;
            }
        }
        /// <summary>
        /// Runs on every close. It saves and triggers Pretreatment only when the confirm button has
        /// not already done both.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var isTrue = true;
            try
            {
                if (!this.flag1)
                {
                    // The stored list is reloaded here rather than reused from load time, and the
                    // rows in preInfoEntities are merged into it.
                    var preiInfoLists = new PreInfoEntityLists().Load<PreInfoEntityLists>(null);
                    if (this.preInfoEntities.Count > 0)
                    {
                        string projectPath = this.doc.ActiveView.Document.PathName;
                        // Drops stored rows that have no project path, stepping the index back
                        // after each removal so no row is skipped.
                        for (int c = 0; c < preiInfoLists.LevelHelps.Count; c++)
                        {
                            if (preiInfoLists.LevelHelps[c].ProName == "" || preiInfoLists.LevelHelps[c].ProName == null)
                            {
                                preiInfoLists.LevelHelps.Remove(preiInfoLists.LevelHelps[c]);
                                c--;
                            }
                        }
                        // Only grid rows carrying this document's path take part in the merge.
                        var preInfoEntitiesHelps = new List<PreInfoEntity>();
                        foreach (var item in this.preInfoEntities)
                        {
                            if (item.ProName != null && item.ProName != "" && item.ProName.Equals(projectPath))
                            {
                                preInfoEntitiesHelps.Add(item);
                            }
                        }
                        // Snapshot of stored rows for this project; it is a separate list, so
                        // removing from LevelHelps later does not shift its indexes.
                        var preiInfoListsHelps = preiInfoLists.LevelHelps.Where(x => x.ProName != "" && x.ProName != null && x.ProName.Equals(projectPath)).ToList();
                        foreach (var item in preInfoEntitiesHelps)
                        {
                            // Match by EquipmentName: an existing stored row is overwritten field
                            // by field, otherwise a copy is appended. For example, stored {A, B}
                            // and grid {A edited, C} gives A updated and C added.
                            var isTrues = preiInfoListsHelps.Where(x => x.EquipmentName != null && x.EquipmentName.Equals(item.EquipmentName)).FirstOrDefault();
                            if (isTrues != null)
                            {
                                isTrues.ProName = item.ProName;
                                isTrues.EquipmentName = item.EquipmentName;
                                isTrues.Gsequivalent = item.Gsequivalent;
                                isTrues.GsTraffic = item.GsTraffic;
                                isTrues.GsPressure = item.GsPressure;
                                isTrues.Psequivalent = item.Psequivalent;
                                isTrues.PsTraffic = item.PsTraffic;
                            }
                            else
                            {
                                var preInfoEntity = new PreInfoEntity();
                                preInfoEntity.ProName = item.ProName;
                                preInfoEntity.EquipmentName = item.EquipmentName;
                                preInfoEntity.Gsequivalent = item.Gsequivalent;
                                preInfoEntity.GsTraffic = item.GsTraffic;
                                preInfoEntity.GsPressure = item.GsPressure;
                                preInfoEntity.Psequivalent = item.Psequivalent;
                                preInfoEntity.PsTraffic = item.PsTraffic;
                                preiInfoLists.LevelHelps.Add(preInfoEntity);
                            }
                        }
                        // Stored rows for this project whose family no longer appears in the grid
                        // are removed. Continuing the example, B is dropped, leaving {A, C}.
                        for (int i = 0; i < preiInfoListsHelps.Count(); i++)
                        {
                            var isTrues = preInfoEntitiesHelps.Where(x => x.EquipmentName != null && x.EquipmentName.Equals(preiInfoListsHelps[i].EquipmentName)).FirstOrDefault();
                            if (isTrues == null)
                            {
                                preiInfoLists.LevelHelps.Remove(preiInfoListsHelps[i]);
                            }
                        }
                        preiInfoLists.Save();
                    }
                    else if (this.preInfoEntities.Count == 0)
                    {
                        string projectPath = this.doc.ActiveView.Document.PathName;
                        for (int c = 0; c < preiInfoLists.LevelHelps.Count; c++)
                        {
                            if (preiInfoLists.LevelHelps[c].ProName == projectPath)
                            {
                                preiInfoLists.LevelHelps.Remove(preiInfoLists.LevelHelps[c]);
                                c--;
                            }
                        }
                        preiInfoLists.Save();
                    }

                    // Clearing first leaves Pretreatment as the handler's only delegate before the
                    // event is raised.
                    this.external.ClearExecutedDelegate();
                    this.external.ExecutedDelegate += new ExecutedDelegate(Pretreatment);
                    this.external.TriggerExecute();
                }
            }
            catch (Exception)
            {

            }           
        }
        /// <summary>
        /// 选中全部
        /// </summary>
        public void GetVisualChild(DependencyObject parent, bool check)
        {
            ///获取可视化树的孩子结点的数量
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            ///循环，遍历可视化树的所有孩子结点
            for (int i = 0; i < childrenCount; i++)
            {
                ///获取索引为i的孩子结点
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                ///判断获取的子结点是否为CheckBox控件
                CheckBox button = child as CheckBox;
                // A CheckBox's own subtree is not searched; only non-CheckBox children are
                // recursed into.
                if (button == null)
                {
                    ///如果不是，则进行递归
                    GetVisualChild(child, check);
                }
                else
                {
                    ///设置选中状态
                    button.IsChecked = check;
                    // After one CheckBox among a node's children is set, the loop stops, so later
                    // siblings and their subtrees are not visited.
                    break;
                }
            }
        }

        /// <summary>
        /// The confirm action runs the same merge and save as Window_Closing, then starts
        /// Pretreatment and closes the window.
        /// </summary>
        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            // Set before Close raises Window_Closing, so that handler skips its own save and
            // trigger.
            flag1 = true;
            var preiInfoLists = new PreInfoEntityLists().Load<PreInfoEntityLists>(null);
            if (this.preInfoEntities.Count > 0)
            {
                string projectPath = this.doc.ActiveView.Document.PathName;
                // Stored rows without a project path are removed, with the index stepped back
                // after each removal.
                for (int c = 0; c < preiInfoLists.LevelHelps.Count; c++)
                {
                    if (preiInfoLists.LevelHelps[c].ProName == "" || preiInfoLists.LevelHelps[c].ProName == null)
                    {
                        preiInfoLists.LevelHelps.Remove(preiInfoLists.LevelHelps[c]);
                        c--;
                    }
                }
                var preInfoEntitiesHelps = new List<PreInfoEntity>();
                foreach (var item in this.preInfoEntities)
                {
                    if (item.ProName != null && item.ProName != "" && item.ProName.Equals(projectPath))
                    {
                        preInfoEntitiesHelps.Add(item);
                    }
                }
                // Separate snapshot of this project's stored rows; later removals from LevelHelps
                // leave its indexes intact.
                var preiInfoListsHelps = preiInfoLists.LevelHelps.Where(x => x.ProName != "" && x.ProName != null && x.ProName.Equals(projectPath)).ToList();
                foreach (var item in preInfoEntitiesHelps)
                {
                    // Updates the stored row with the same EquipmentName in place, or appends a
                    // copy of the grid row when none exists.
                    var isTrues = preiInfoListsHelps.Where(x => x.EquipmentName != null && x.EquipmentName.Equals(item.EquipmentName)).FirstOrDefault();
                    if (isTrues != null)
                    {
                        isTrues.ProName = item.ProName;
                        isTrues.EquipmentName = item.EquipmentName;
                        isTrues.Gsequivalent = item.Gsequivalent;
                        isTrues.GsTraffic = item.GsTraffic;
                        isTrues.GsPressure = item.GsPressure;
                        isTrues.Psequivalent = item.Psequivalent;
                        isTrues.PsTraffic = item.PsTraffic;
                    }
                    else
                    {
                        var preInfoEntity = new PreInfoEntity();
                        preInfoEntity.ProName = item.ProName;
                        preInfoEntity.EquipmentName = item.EquipmentName;
                        preInfoEntity.Gsequivalent = item.Gsequivalent;
                        preInfoEntity.GsTraffic = item.GsTraffic;
                        preInfoEntity.GsPressure = item.GsPressure;
                        preInfoEntity.Psequivalent = item.Psequivalent;
                        preInfoEntity.PsTraffic = item.PsTraffic;
                        preiInfoLists.LevelHelps.Add(preInfoEntity);
                    }
                }
                // Removes this project's stored rows whose EquipmentName is no longer among the
                // grid rows.
                for (int i = 0; i < preiInfoListsHelps.Count(); i++)
                {
                    var isTrues = preInfoEntitiesHelps.Where(x => x.EquipmentName != null && x.EquipmentName.Equals(preiInfoListsHelps[i].EquipmentName)).FirstOrDefault();
                    if (isTrues == null)
                    {
                        preiInfoLists.LevelHelps.Remove(preiInfoListsHelps[i]);
                    }
                }
                preiInfoLists.Save();
            }
            else if (this.preInfoEntities.Count == 0)
            {
                string projectPath = this.doc.ActiveView.Document.PathName;
                for (int c = 0; c < preiInfoLists.LevelHelps.Count; c++)
                {
                    if (preiInfoLists.LevelHelps[c].ProName == projectPath)
                    {
                        preiInfoLists.LevelHelps.Remove(preiInfoLists.LevelHelps[c]);
                        c--;
                    }
                }
                preiInfoLists.Save();
            }
            this.external.ClearExecutedDelegate();
            // After the clear, assigning the delegate leaves Pretreatment as the only handler when
            // the event fires.
            this.external.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                Pretreatment();
            });
            this.external.TriggerExecute();
            // Close raises Window_Closing, which finds flag1 true and does nothing more.
            this.Close();
        }
        private void preiInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
