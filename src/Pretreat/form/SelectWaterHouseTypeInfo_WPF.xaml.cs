/*
 * A WPF dialog edits a list of per-entrance, per-house-type records and hands it back to Revit.
 * The constructor's nested dictionary (entrance → house type → room ids) feeds two linked combo
 * boxes, and choosing a house type switches Revit's active view and selects those rooms. The user
 * picks one room in the model and sets the remaining combos, all stored on a single working
 * record. "Confirm create" adds a copy of that record to the list shown in the data grid and
 * starts a fresh record. "Confirm all" passes the list to `checkInfo` and runs its `KeepInfo`
 * through an external event, then closes the window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObnoRex.ResidentialWaterMonomer.Pretreat.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SelectionFilter;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using Autodesk.Revit.DB.Architecture;
using System.Xml.Serialization;
using System.IO;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.form
{
    /// <summary>
    /// SelectWaterHouseTypeInfo_WPF.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWaterHouseTypeInfo_WPF : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Revit document of `UIDoc`, used to resolve picked references and element ids into
        /// elements.
        /// </summary>
        private Document Doc;
        private UIDocument UIDoc;
        /// <summary>
        /// Receives the finished record list in `confirmAll_Click`; when it is null the window only
        /// closes.
        /// </summary>
        private CheckInfoCmd checkInfo;
        /// <summary>
        /// Runs `checkInfo.KeepInfo` as an external event, so the model work happens in a Revit API
        /// context and not inside the WPF click handler.
        /// </summary>
        private ExternalEventUtil externalEventUtil;
        #region 属性
        /// <summary>
        /// 进户及户型数据集合
        /// </summary>
        public List<DFWaterHouseTypeInfo> DFWaterHouseTypeInfos
        {
            get
            {
                return dFWaterHouseTypeInfos;
            }
            set
            {
                this.dFWaterHouseTypeInfos = value;
                // Each setter raises `PropertyChanged` with the property's own name, so bindings
                // in the XAML (`DataContext` is this window) re-read the value.
                PropertyChanged(this, new PropertyChangedEventArgs("DFWaterHouseTypeInfos"));
            }
        }

        /// <summary>
        /// 进户数据集合
        /// </summary>
        public List<string> EntranceDatas
        {
            get
            {
                return entranceDatas;
            }
            set
            {
                this.entranceDatas = value;
                PropertyChanged(this, new PropertyChangedEventArgs("EntranceDatas"));
            }
        }

        /// <summary>
        /// 户型数据集合
        /// </summary>
        public List<string> HouseTypeDatas
        {
            get
            {
                return houseTypeDatas;
            }
            set
            {
                this.houseTypeDatas = value;
                PropertyChanged(this, new PropertyChangedEventArgs("HouseTypeDatas"));
            }
        }

        #endregion

        #region 公共变量
        public event PropertyChangedEventHandler PropertyChanged;
        private string text = "";
        /// <summary>
        /// The record being built. The room pick and the combo values are written into it until
        /// `confirmCreate_Click` stores a copy and replaces it, or `empty_Click` replaces it.
        /// </summary>
        private DFWaterHouseTypeInfo dFWaterHouseTypeInfo = new DFWaterHouseTypeInfo();
        /// <summary>
        /// 进户及户型数据集合
        /// </summary>
        private List<DFWaterHouseTypeInfo> dFWaterHouseTypeInfos = new List<DFWaterHouseTypeInfo>();
        /// <summary>
        /// 进户及户型字典结合
        /// </summary>
        private Dictionary<string, Dictionary<string, List<int>>> entranceAndHouseTypes = new Dictionary<string, Dictionary<string, List<int>>>();
        private List<string> entranceDatas = new List<string>();
        private List<string> houseTypeDatas = new List<string>();

        /// <summary>
        /// 选择水暖井次数
        /// </summary>
        private int selectCount = 0;
        #endregion
        /// <summary>
        /// 选择户型信息窗口(住宅给排水)
        /// </summary>
        /// <param name="entranceAndHouseTypes">进户数据和户型数据集合</param>
        public SelectWaterHouseTypeInfo_WPF(UIDocument UIDoc,CheckInfoCmd checkInfo, ExternalEventUtil externalEventUtil, Dictionary<string, Dictionary<string, List<int>>> entranceAndHouseTypes)
        {
            // `entranceAndHouseTypes` must hold at least one entrance: `Keys.First()` throws on an
            // empty dictionary. The house-type list starts with the house types of the first
            // entrance.
            this.UIDoc = UIDoc;
            Doc = UIDoc.Document;
            this.checkInfo = checkInfo;
            this.externalEventUtil = externalEventUtil;
            this.entranceAndHouseTypes = entranceAndHouseTypes;
            entranceDatas = this.entranceAndHouseTypes.Keys.ToList();
            houseTypeDatas = this.entranceAndHouseTypes[this.entranceAndHouseTypes.Keys.First()].Keys.ToList();
            // The record list is handed to `StoreDateInfoRepair.RevitDateGet` before the window is
            // built, so the grid's source is already in place when the bindings first read it.
            StoreDateInfoRepair.RevitDateGet(Doc, dFWaterHouseTypeInfos);
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// 选择进户信息
        /// </summary>
        private void entranceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string contains = entranceCombo.Text;
                if (entranceCombo.SelectedValue != null)
                {
                    // A combo filled with `ComboBoxItem` entries in XAML returns the item itself
                    // as `SelectedValue`, and its `ToString()` is the type name, a colon and the
                    // content. Stripping that prefix leaves only the shown text. Plain strings
                    // from a bound list pass through unchanged.
                    contains = entranceCombo.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                }
                this.HouseTypeDatas = this.entranceAndHouseTypes[contains].Keys.ToList();
                houseTypeCombo.ItemsSource = null;
                // Setting the source to null first makes the combo re-read a new list. Setting
                // `SelectedIndex` to 0 changes the selection, which raises
                // `houseTypeCombo_SelectionChanged` and moves the Revit view to the first house
                // type.
                houseTypeCombo.ItemsSource = HouseTypeDatas;
                this.houseTypeCombo.SelectedIndex = 0;
            }
            catch (Exception ex) { MessageBox.Show((ex.InnerException ?? ex).Message + "\n" + (ex.InnerException ?? ex).StackTrace); }
        }

        /// <summary>
        /// 选择户型信息
        /// </summary>
        private void houseTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string entranceNum = entranceCombo.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                string contains = houseTypeCombo.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                // Room ids are stored as `int` values and are turned back into `ElementId`s. The
                // view switch reads the level of the first id's room, so the list must be
                // non-empty and that element must be a `Room`.
                List<int> roomIds = this.entranceAndHouseTypes[entranceNum][contains];
                List<ElementId> roomElementIds = roomIds.Select(x => new ElementId(x)).ToList();
                UIDoc.ActiveView = (Doc.GetElement(roomElementIds.First()) as Room).Level.GetViewPlan(Doc, null, "给排水建模", null);
                UIDoc.Selection.SetElementIds(roomElementIds);
                // Any exception here is caught and dropped. For example, clearing `ItemsSource`
                // clears the selection and runs this handler with a null `SelectedValue`.
                UIDoc.ShowElements(roomElementIds);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 选择分水器信息
        /// </summary>
        private void separatorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 选择入户阀信息
        /// </summary>
        private void indoorValveCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 选择水暖井按钮事件
        /// </summary>
        private void waterSelect_Click(object sender, RoutedEventArgs e)
        {
            // The button has two modes. With the text "查看" and a stored room id in `Tag`, it only
            // re-selects and zooms to that room. Otherwise it starts a new pick.
            if (waterSelect.Content.Equals("查看"))
            {
                if(waterSelect.Tag!=null)
                {
                    this.UIDoc.Selection.SetElementIds(new List<ElementId>() { waterSelect.Tag as ElementId});
                    this.UIDoc.ShowElements(new List<ElementId>() { waterSelect.Tag as ElementId });
                    return;
                }
            }
            // `selectCount` is 1 only while `PickObject` runs and is reset afterwards, even when
            // the pick fails. A click arriving during a pick does nothing.
            if (selectCount == 0)
            {
                selectCount++;
                try
                {
                    // Cancelling the pick makes Revit throw, which ends up in the message box
                    // below. The working record and the button then keep their previous state.
                    Reference reference = UIDoc.Selection.PickObject(ObjectType.Element, new RoomSelectionFilter());
                    Room room = Doc.GetElement(reference) as Room;
                    dFWaterHouseTypeInfo.waterRoomId = room.Id.IntegerValue;
                    dFWaterHouseTypeInfo.waterRoomName = room.Name;
                    waterSelect.Tag = room.Id;
                    waterSelect.Background = Brushes.Red;
                    // The button keeps the room id in `Tag` and turns red with "查看", which
                    // switches it to view mode for later clicks.
                    this.waterSelect.Content = "查看";
                }
                catch (Exception ex) { MessageBox.Show((ex.InnerException ?? ex).Message + "\n" + (ex.InnerException ?? ex).StackTrace); }
                selectCount = 0;
            }
        }

        /// <summary>
        /// 清空按钮
        /// </summary>
        private void empty_Click(object sender, RoutedEventArgs e)
        {
            // Starts a new working record and rebinds both combos to the full entrance list and
            // the first entrance's house types. Rows already added to the grid are kept.
            dFWaterHouseTypeInfo = new DFWaterHouseTypeInfo();
            entranceDatas = this.entranceAndHouseTypes.Keys.ToList();
            houseTypeDatas = this.entranceAndHouseTypes[this.entranceAndHouseTypes.Keys.First()].Keys.ToList();
            this.entranceCombo.ItemsSource = null;
            this.entranceCombo.ItemsSource = entranceDatas;
            this.houseTypeCombo.ItemsSource = null;
            this.houseTypeCombo.ItemsSource = houseTypeDatas;
            separatorCombo.SelectedIndex = 0;
            indoorValveCombo.SelectedIndex = 0;
            this.waterSelect.Background = null;
            this.waterSelect.Content = "选择";
        }

        /// <summary>
        /// 删除按钮
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            // Returns when no cell is selected or the row index falls outside the record list. The
            // removed object is the grid item at that row, which is then looked up in the list by
            // `List.Remove`.
            if (!GetCellXY(WaterInfo) || this.rowIndex < 0 || this.rowIndex >= dFWaterHouseTypeInfos.Count)
            {
                return;
            }
            dFWaterHouseTypeInfos.Remove(WaterInfo.Items[this.rowIndex] as DFWaterHouseTypeInfo);
            Binding();
        }

        /// <summary>
        /// 获取选择行和列的索引
        /// </summary>
        public int rowIndex, columnIndex;
        /// <summary>
        /// Takes the row and column from the first selected cell only. The row is that cell's item
        /// position in `dg.Items`, so it is -1 when the item is not found.
        /// </summary>
        private bool GetCellXY(DataGrid dg)
        {
            var listDataGridCellInfo = dg.SelectedCells;
            if (listDataGridCellInfo.Any())
            {
                rowIndex = dg.Items.IndexOf(listDataGridCellInfo.First().Item);
                columnIndex = listDataGridCellInfo.First().Column.DisplayIndex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 数据列表单元格聚焦时选中并显示对应的服务管井
        /// </summary>
        private void myDataGridMain_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGridCell dg = sender as DataGridCell;
                DFWaterHouseTypeInfo dataConstructionType = dg.DataContext as DFWaterHouseTypeInfo;
                // The handler receives a data grid cell. Only the "服务管井" column leads to a Revit
                // selection, which uses the row record's `waterRoomId`.
                text = (sender as DataGridCell).Column.Header.ToString();
                ElementId elementId = null;
                if (text.Equals("服务管井"))
                {
                    elementId = new ElementId(dataConstructionType.waterRoomId);
                }
                if (elementId != null)
                {
                    UIDoc.Selection.SetElementIds(new List<ElementId>() { elementId });
                    UIDoc.ShowElements(new List<ElementId>() { elementId });
                }
            }
            catch (Exception ex) { MessageBox.Show((ex.InnerException ?? ex).Message + "\n" + (ex.InnerException ?? ex).StackTrace); }
        }

        private void Binding()
        {
            // `List<T>` raises no change notifications, so the grid is detached and reattached to
            // make it show rows that were added or removed.
            WaterInfo.ItemsSource = null;
            WaterInfo.ItemsSource = DFWaterHouseTypeInfos;
        }

        /// <summary>
        /// 深拷贝
        /// </summary>
        private static T DeepCopy<T>(T obj)
        {
            object retval;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                xml.Serialize(ms, obj);
                // The stream is rewound to position 0 after writing, so `Deserialize` reads the
                // XML from its start.
                ms.Seek(0, SeekOrigin.Begin);
                retval = xml.Deserialize(ms);
                ms.Close();
            }
            return (T)retval;
        }

        /// <summary>
        /// 单个创建水暖井管井平面信息
        /// </summary>
        private void confirmCreate_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sB = new StringBuilder();
            // A `waterRoomId` of 0 counts as "no room picked", and then nothing is added.
            if (dFWaterHouseTypeInfo.waterRoomId == 0)
            {
                sB.Append("没有选择水暖井!\n");
            }
            if (sB.Length > 0)
            {
                MessageBox.Show(sB.ToString());
            }
            else
            {
                // Entrance and house type come from the combos' `Text`. The other three values are
                // read from `SelectedValue` and throw if a combo has no selection.
                string entranceNum = entranceCombo.Text;
                dFWaterHouseTypeInfo.entrance = entranceNum;
                string houseT = houseTypeCombo.Text;
                dFWaterHouseTypeInfo.houseType = houseT;
                string waterSeparator = separatorCombo.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                dFWaterHouseTypeInfo.waterSeparator = waterSeparator;
                string indoorValve = indoorValveCombo.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                dFWaterHouseTypeInfo.indoorValve = indoorValve;
                string installRoomName = installRoomNameCombo.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                dFWaterHouseTypeInfo.installRoomName = installRoomName;
                DFWaterHouseTypeInfo temp = new DFWaterHouseTypeInfo();
                // The list gets a separate copy, so later changes to the working record cannot
                // alter a row that is already stored.
                temp = DeepCopy(dFWaterHouseTypeInfo);
                dFWaterHouseTypeInfos.Add(temp);
                entranceDatas = this.entranceAndHouseTypes.Keys.ToList();
                houseTypeDatas = this.entranceAndHouseTypes[this.entranceAndHouseTypes.Keys.First()].Keys.ToList();
                // A fresh record and a reset button leave the next entry empty. `Tag` still holds
                // the last room id, but the "选择" text sends the next click to a new pick.
                dFWaterHouseTypeInfo = new DFWaterHouseTypeInfo();
                this.waterSelect.Background = null;
                this.waterSelect.Content = "选择";
                Binding();//数据绑定
            }
        }

        /// <summary>
        /// 创建按钮，为项目主体信息创建管井信息
        /// </summary>
        private void confirmAll_Click(object sender, RoutedEventArgs e)
        {
            if (checkInfo != null)
            {
                this.checkInfo.selectWaterHouseTypeInfos = this.dFWaterHouseTypeInfos;
                // Any earlier delegate is removed before `KeepInfo` is attached. `TriggerExecute`
                // only queues the event, and the window closes without waiting for it to run.
                this.externalEventUtil.ClearExecutedDelegate();
                this.externalEventUtil.ExecutedDelegate = this.checkInfo.KeepInfo;
                this.externalEventUtil.TriggerExecute();
            }
            this.Close();
        }

        /// <summary>
        /// 选择排水设置点位
        /// </summary>
        private void point_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string installRoomName = separatorCombo.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
            dFWaterHouseTypeInfo.installRoomName = installRoomName;
        }
    }
}
