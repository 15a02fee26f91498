/*
 * A WPF dialog over a Revit UIDocument in which the user builds a list of DFWarmHotRoomInfo
 * records, each linking a heat room, the shaft room it serves, an entry wall and a heat-gain
 * device type. Three pick buttons fill a draft record from elements chosen in the model and turn
 * red once their pick succeeds. Confirming checks that all three ids are set, adds an
 * XML-serialized deep copy of the draft to the list, and resets the draft for the next entry. The
 * HotInfo grid shows the list. Focusing one of its cells selects and shows the matching element in
 * Revit. "Confirm all" gives the list to CheckInfoCmd and triggers the external event with
 * KeepInfo as its delegate.
 */
using Autodesk.Revit.DB;
using ObnoRex.ResidentialWaterMonomer.Pretreat.cmd;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SelectionFilter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

using Microsoft.Win32;
using System.Windows.Media;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.form
{
    /// <summary>
    /// SelectHotRoom_WPF.xaml 的交互逻辑
    /// </summary>
    public partial class SelectHotRoom_WPF : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Used to turn picked references into elements. Both fields come from the UIDocument
        /// passed to the constructor.
        /// </summary>
        private Document Doc;
        private UIDocument UIDoc;
        /// <summary>
        /// 定义已选热力小间集合
        /// </summary>
        private List<DFWarmHotRoomInfo> selectHotRoomInfos = new List<DFWarmHotRoomInfo>();
        /// <summary>
        /// 定义已选热力小间集合
        /// </summary>
        public List<DFWarmHotRoomInfo> SelectHotRoomInfos
        {
            get
            {
                return selectHotRoomInfos;
            }
            set
            {
                selectHotRoomInfos = value;
                PropertyChanged(this, new PropertyChangedEventArgs("SelectHotRoomInfos"));
            }
        }
        /// <summary>
        /// 声明属性接受值
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 定义一个新实体存放已选择 单个热力小间
        /// </summary>
        private DFWarmHotRoomInfo selectHotRoomInfo = new DFWarmHotRoomInfo();
        /// <summary>
        /// 用以判断是否下次选择
        /// </summary>
        int selectCount = 0;
        /// <summary>
        /// 主窗口
        /// </summary>
        CheckInfoCmd checkInfo;
        /// <summary>
        /// 声明事件处理 赋值
        /// </summary>
        private ExternalEventUtil externalEventUtil;
        /// <summary>
        /// 构造函数 引进参数
        /// </summary>
        /// <param name="doc"></param>
        public SelectHotRoom_WPF(UIDocument UIDoc, CheckInfoCmd checkInfo, ExternalEventUtil externalEventUtil)
        {
            // A null UIDoc throws at the next line. The other two arguments are stored without
            // checks, and confirmAll_Click only uses them when checkInfo is not null.
            this.UIDoc = UIDoc;
            Doc = UIDoc.Document;
            this.checkInfo = checkInfo;
            this.externalEventUtil = externalEventUtil;
            //取出存储的数据
            StoreDateInfoRepair.RevitDateGet(Doc, selectHotRoomInfos);
            //链接
            InitializeComponent();
            //属性导入
            this.DataContext = this;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            //判断选中的某行
            if (GetCellXY(HotInfo))
            {
                //删除对应的数据
                SelectHotRoomInfos.Remove(HotInfo.Items[rowIndex] as DFWarmHotRoomInfo);
                //绑定数据
                Binding();
            }
        }
        /// <summary>
        /// rowIndex is set by GetCellXY and read by delete_Click to find the record to remove.
        /// </summary>
        public int rowIndex;
        public int columnIndex;
        /// <summary>
        /// 获取某行坐标方法
        /// </summary>
        /// <param name="dg"></param>
        /// <returns></returns>
        bool GetCellXY(DataGrid dg)
        {
            // With no selected cell this returns false, and delete_Click does nothing.
            IList<DataGridCellInfo> cellList = dg.SelectedCells;
            if (cellList.Any())
            {
                // The index of the first selected cell's item in the grid's view, which the user
                // may have sorted; delete removes the item at that place in the view.
                rowIndex = dg.Items.IndexOf(cellList.First().Item);
                // The column position is stored, but delete_Click only uses rowIndex.
                columnIndex = cellList.First().Column.DisplayIndex;
                return true;
            }
            return false;
        }
        /// <summary>
        /// 清空
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void empty_Click(object sender, RoutedEventArgs e)
        {
            //初始化选择
            selectHotRoomInfo = new DFWarmHotRoomInfo();
            //背景色初始
            hotSelect.Background = null;
            waterSelect.Background = null;
            inWallSelect.Background = null;
            // If the index was not already 0, this raises thermalDevice_SelectionChanged, which
            // writes the first item's text into the new draft.
            thermalDevice.SelectedIndex = 0;
        }
        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void confirmCreate_Click(object sender, RoutedEventArgs e)
        {
            //新建一个字符串
            StringBuilder create = new StringBuilder();
            //判断是否将数据填充
            if (selectHotRoomInfo.hotRoomId == 0)
            {
                // A value of 0 means no pick has set that id yet. Every missing piece adds its own
                // line, so the user sees all gaps in one message.
                create.Append("没有选择热力小间!\n");
            }
            if (selectHotRoomInfo.waterRoomId == 0)
            {
                create.Append("没有选择热力小间服务的水暖井!\n");
            }
            if (selectHotRoomInfo.enterWallId == 0)
            {
                create.Append("没有选择入户墙!\n");
            }
            //判断 弹出提示框
            if (create.Length > 0)
            {
                MessageBox.Show(create + "");
            }
            else
            {
                // ToString on a ComboBoxItem gives "System.Windows.Controls.ComboBoxItem: "
                // followed by its content, so removing that prefix leaves the item text. Example:
                // an item whose content is X yields X.
                string selectValue = thermalDevice.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                selectHotRoomInfo.thermalDevice = selectValue;
                DFWarmHotRoomInfo copySelecHotRoomInfo = new DFWarmHotRoomInfo();
                //强制交换 相当于新建单独一个 以备选集合
                copySelecHotRoomInfo = DeepCopy(selectHotRoomInfo);
                //添加到 已选集合
                selectHotRoomInfos.Add(copySelecHotRoomInfo);
                //初始化选择
                selectHotRoomInfo = new DFWarmHotRoomInfo();
                //背景色初始
                hotSelect.Background = null;
                waterSelect.Background = null;
                inWallSelect.Background = null;
                thermalDevice.SelectedIndex = 0;
                // Called after the draft is reset so the grid shows the new record.
                Binding();
            }
        }
        /// <summary>
        /// 确认全部
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void confirmAll_Click(object sender, RoutedEventArgs e)
        {
            //赋值给主窗体 
            if (checkInfo != null)
            {
                // The list is handed over by reference. The delegate is then replaced so that the
                // triggered execution runs checkInfo.KeepInfo.
                checkInfo.selectHotRoomInfos = SelectHotRoomInfos;
                externalEventUtil.ClearExecutedDelegate();
                externalEventUtil.ExecutedDelegate = new ExecutedDelegate(checkInfo.KeepInfo);
                externalEventUtil.TriggerExecute();
            }
            //关闭子窗体
            this.Close();
        }
        /// <summary>
        /// 热力小间选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hotSelect_Click(object sender, RoutedEventArgs e)
        {
            // selectCount is 1 while a pick is in progress. A click that arrives during the pick
            // finds it non-zero and is ignored.
            if (selectCount.Equals(0))
            {
                selectCount++;
                try
                {
                    //选择房间
                    Reference reference = UIDoc.Selection.PickObject(ObjectType.Element, new RoomSelectionFilter());
                    // Pressing Escape makes PickObject throw, and a null cast result makes the
                    // next line throw. The empty catch swallows both, which leaves the draft and
                    // the button colour unchanged.
                    Room selectR = Doc.GetElement(reference) as Room;
                    //结果值赋给主窗体的数据输出
                    selectHotRoomInfo.hotRoomId = selectR.Id.IntegerValue;
                    selectHotRoomInfo.hotRoomName = selectR.Name;
                    //红色
                    hotSelect.Background = Brushes.Red;
                }
                catch
                {
                }
                // Reset whether or not the pick succeeded, so the next click can start a new pick.
                selectCount = 0;
            }
        }
        /// <summary>
        /// 入墙墙选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void inWallSelect_Click(object sender, RoutedEventArgs e)
        {
            if (selectCount.Equals(0))
            {
                selectCount++;
                try
                {
                    //选择墙
                    Reference reference = UIDoc.Selection.PickObject(ObjectType.Element, new WallSelectionFilter());
                    // Works like the room pick, but filters for walls and fills the entry-wall
                    // fields of the draft.
                    Wall selectR = Doc.GetElement(reference) as Wall;
                    //结果值赋给主窗体的数据输出
                    selectHotRoomInfo.enterWallId = selectR.Id.IntegerValue;
                    selectHotRoomInfo.enterWallName = selectR.Name;
                    //红色
                    inWallSelect.Background = Brushes.Red;
                }
                catch
                {
                }
                selectCount = 0;
            }
        }
        /// <summary>
        /// 服务水暖井选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void waterSelect_Click(object sender, RoutedEventArgs e)
        {
            if (selectCount == 0)
            {
                selectCount++;
                try
                {
                    //选择房间
                    Reference reference = UIDoc.Selection.PickObject(ObjectType.Element, new RoomSelectionFilter());
                    Room selectR = Doc.GetElement(reference) as Room;
                    //结果值赋给主窗体的数据输出
                    selectHotRoomInfo.waterRoomId = selectR.Id.IntegerValue;
                    selectHotRoomInfo.waterRoomName = selectR.Name;
                    //红色
                    waterSelect.Background = Brushes.Red;
                }
                catch
                {
                }
                selectCount = 0;
            }
        }
        /// <summary>
        /// 得热设备下拉框选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void thermalDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the draft's device text in step with the combo box, using the same prefix
            // removal as confirmCreate_Click.
            string selectValue = thermalDevice.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
            selectHotRoomInfo.thermalDevice = selectValue;
        }
        #region 方法集

        /// <summary>
        /// 数据绑定
        /// </summary>
        private void Binding()
        {
            // List<T> raises no collection-change notifications, so the source is cleared and
            // reassigned to make the grid reread its items after an add or a remove.
            this.HotInfo.ItemsSource = null;
            this.HotInfo.ItemsSource = SelectHotRoomInfos;
        }
        /// <summary>
        /// 序列化赋值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static T DeepCopy<T>(T obj)
        {
            // Copies through XmlSerializer, so T needs a public parameterless constructor and only
            // its public read/write fields and properties are carried over.
            object retval;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                xml.Serialize(ms, obj);
                ms.Seek(0, SeekOrigin.Begin);
                retval = xml.Deserialize(ms);
                ms.Close();
            }
            return (T)retval;

        }
        #endregion
        /// <summary>
        /// Maps the focused cell's column header to one id of its row's record: the heat room, the
        /// entry wall or the served shaft. A cell in any other column leaves elementId null, and
        /// nothing is selected.
        /// </summary>
        private void myDataGridMain_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGridCell dataGridCell = sender as DataGridCell;
                DFWarmHotRoomInfo df = dataGridCell.DataContext as DFWarmHotRoomInfo;
                // The header text is kept in the text field. A cell without a header or a record
                // throws, and the catch reports it.
                text = (sender as DataGridCell).Column.Header.ToString();
                Autodesk.Revit.DB.ElementId elementId = null;
                if (text.Equals("热表间名称"))
                {
                    elementId = new ElementId(df.hotRoomId);
                }
                else if (text.Equals("入单体墙体"))
                {
                    elementId = new ElementId(df.enterWallId);
                }
                else if (text.Equals("服务的管井"))
                {
                    elementId = new ElementId(df.waterRoomId);
                }
                if (elementId != null)
                {
                    // The element is selected first and then brought into view in the active Revit
                    // view.
                    UIDoc.Selection.SetElementIds(new List<ElementId>() { elementId });
                    UIDoc.ShowElements(new List<ElementId>() { elementId });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// 输出值
        /// </summary>
        string text = "";

    }
}
