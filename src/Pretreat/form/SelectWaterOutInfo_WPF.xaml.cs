/*
 * A WPF window that lets the user build a list of shaft entries for a Revit model. Each entry
 * pairs a picked room, a picked wall used as the supply inlet, a supply mode and a span of levels.
 * The picks and combo boxes fill one working DFWaterRoomPartitionInfo, and confirmCreate_Click
 * validates it and appends a copy to SelectWaterRoomPartitionInfos, which the WaterInfo grid
 * shows. confirmAll_Click passes the finished list to CheckInfoCmd through an external event and
 * closes the window. Clicking cells in the grid selects and zooms to the referenced room or wall.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SelectionFilter;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.Pretreat.cmd;
using ObnoRex.ResidentialWaterMonomer.Pretreat.pojo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.form
{
    public partial class SelectWaterOutInfo_WPF : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region 基本参数
        UIDocument UIDoc;
        Document Doc;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Working entry that the pick buttons, the supply mode combo box and the level range write
        /// into; it is replaced with a fresh instance after each successful add or a clear.
        /// </summary>
        private DFWaterRoomPartitionInfo selectWaterRoomPartitionInfo = new DFWaterRoomPartitionInfo();
        /// <summary>
        /// Raises PropertyChanged only when the whole list is reassigned; Add and Remove on the
        /// list raise nothing, which is why Binding resets the grid's source by hand.
        /// </summary>
        public List<DFWaterRoomPartitionInfo> SelectWaterRoomPartitionInfos
        {
            get { return selectWaterRoomPartitionInfos; }
            set { selectWaterRoomPartitionInfos = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectWaterRoomPartitionInfos")); }
        }
        private List<DFWaterRoomPartitionInfo> selectWaterRoomPartitionInfos = new List<DFWaterRoomPartitionInfo>();
        private CheckInfoCmd checkInfo;
        private ExternalEventUtil externalEventUtil;
        public int rowIndex;
        public int columnIndex;
        /// <summary>
        /// Re-entry guard for the pick handlers: while a PickObject call is running it is 1, so a
        /// second click does not start another pick; it returns to 0 after the pick ends or fails.
        /// </summary>
        private int selectCount = 0;
        #endregion


        public SelectWaterOutInfo_WPF(UIDocument UIDoc, CheckInfoCmd checkInfo, ExternalEventUtil externalEventUtil, List<LevelPropertyNodeItem> levelPropertyNodeItems)
        {
            this.UIDoc = UIDoc;
            this.Doc = UIDoc.Document;
            this.checkInfo = checkInfo;
            this.externalEventUtil = externalEventUtil;
            this.levelPropertyNodeItems = levelPropertyNodeItems;
            // Gives the document and the still-empty list to StoreDateInfoRepair.RevitDateGet
            // before the controls are built.
            StoreDateInfoRepair.RevitDateGet(Doc, selectWaterRoomPartitionInfos);
            InitializeComponent();
            // Makes XAML bindings resolve against this window's own public members, such as
            // SelectWaterRoomPartitionInfos and levelPropertyNodeItems.
            this.DataContext = this;
        }

        #region 点击事件
        private void waterSelect_Click(object sender, RoutedEventArgs e)
        {
            // Once a room has been picked, the button reads "查看" and carries the room id in Tag,
            // so a click selects and shows that room instead of starting a new pick.
            if (waterSelect.Content.Equals("查看"))
            {
                if (waterSelect.Tag != null)
                {
                    UIDoc.Selection.SetElementIds(new List<ElementId> { waterSelect.Tag as ElementId });
                    UIDoc.ShowElements(new List<ElementId> { waterSelect.Tag as ElementId });
                    return;
                }
            }
            if (selectCount == 0)
            {

                selectCount += 1;
                try
                {
                    // PickObject throws if the user cancels, and a null cast result would throw on
                    // the next line; the empty catch leaves the working entry and the button
                    // unchanged in both cases.
                    Reference reference = UIDoc.Selection.PickObject(ObjectType.Element, new RoomSelectionFilter()); //水暖井选择
                    Room room = Doc.GetElement(reference) as Room;
                    selectWaterRoomPartitionInfo.waterRoomId = room.Id.IntegerValue;
                    selectWaterRoomPartitionInfo.waterRoomName = room.Name;
                    waterSelect.Background = System.Windows.Media.Brushes.Red;
                    waterSelect.Content = "查看";
                    waterSelect.Tag = room.Id;
                }
                catch { }
                // Reset sits outside the try so that a cancelled pick still frees the guard.
                selectCount = 0;
            }

        }

        private void supplyMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ToString on a ComboBoxItem gives "System.Windows.Controls.ComboBoxItem: " followed
            // by its content, so removing that prefix leaves only the item's text, e.g.
            // "System.Windows.Controls.ComboBoxItem: X" becomes "X".
            string value = supplyMode.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
            selectWaterRoomPartitionInfo.supplyMode = value;
        }

        private void supplyInlet_Click(object sender, RoutedEventArgs e)
        {
            if (supplyInlet.Content.Equals("查看"))
            {
                if (supplyInlet.Tag != null)
                {
                    UIDoc.Selection.SetElementIds(new List<ElementId> { supplyInlet.Tag as ElementId });
                    UIDoc.ShowElements(new List<ElementId> { supplyInlet.Tag as ElementId });
                    return;
                }
            }
            if (selectCount == 0)
            {
                selectCount += 1;
                try
                {
                    // Same guarded pick as the room button, restricted by WallSelectionFilter; it
                    // stores the wall id and name in the working entry and marks the button red.
                    Reference reference = UIDoc.Selection.PickObject(ObjectType.Element, new WallSelectionFilter()); //选择墙体
                    Wall wall = Doc.GetElement(reference) as Wall;
                    selectWaterRoomPartitionInfo.supplyInletWallId = wall.Id.IntegerValue;
                    selectWaterRoomPartitionInfo.supplyInletWallName = wall.Name;
                    supplyInlet.Tag = wall.Id;
                    supplyInlet.Background = System.Windows.Media.Brushes.Red;
                }
                catch { }
                selectCount = 0;
            }

        }
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            // GetCellXY sets rowIndex from the first selected cell; the bounds check keeps the
            // removal to rows that exist in the list.
            if (GetCellXY(WaterInfo) && rowIndex >= 0 && rowIndex < selectWaterRoomPartitionInfos.Count)
            {
                // Removes by object reference, so the grid item at rowIndex must be the same
                // instance that is held in the list.
                selectWaterRoomPartitionInfos.Remove(WaterInfo.Items[rowIndex] as DFWaterRoomPartitionInfo);
            }
            Binding();
        }

        private void empty_Click(object sender, RoutedEventArgs e)
        {
            // Discards every pick and choice in the working entry; the level combo boxes keep
            // their current selection.
            selectWaterRoomPartitionInfo = new DFWaterRoomPartitionInfo();
            waterSelect.Background = null;
            waterSelect.Content = "选择";
            supplyInlet.Background = null;
            supplyInlet.Content = "选择";
            supplyMode.SelectedIndex = 0;
        }


        private void confirmCreate_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            IList<Element> levels = JtLevel.GetLevels(this.Doc); //获取当前文档中所有的楼层
            List<ElementId> levelIds = levels.ToList().ConvertAll(x => x.Id); //处理楼层的ElementId
            // Both combo boxes are filled and set to index 0 in Window_Loaded, so this only fires
            // if a selection was cleared.
            if (level_tb.SelectedIndex == -1 || level_tb2.SelectedIndex == -1)
            {
                System.Windows.MessageBox.Show("请选中分段的层", "提示");
                return;
            }
            LevelHelp_Combobox levelInfo = level_tb.SelectedItem as LevelHelp_Combobox;
            LevelHelp_Combobox levelInfo2 = level_tb2.SelectedItem as LevelHelp_Combobox;
            List<int> levelSpace = new List<int>();
            Level level = Doc.GetElement(new ElementId(levelInfo.LevelId)) as Level;
            Level level2 = Doc.GetElement(new ElementId(levelInfo2.LevelId)) as Level;
            double g = level.Elevation;
            double d = level2.Elevation;
            // Collects every level whose elevation lies within [g, d], inclusive at both ends. If
            // the upper box holds a lower level than the lower box, g > d, nothing matches, and
            // the empty list is reported below as "没有选择使用楼层".
            foreach (ElementId elementId in levelIds)
            {
                Level level_1 = Doc.GetElement(elementId) as Level;  //楼层
                double elevation = level_1.Elevation;  //判读楼层
                if (elevation <= d && elevation >= g)
                {
                    levelSpace.Add(elementId.IntegerValue);
                }
            }

            selectWaterRoomPartitionInfo.systemLevels = levelSpace;  //添加选择层面信息
            selectWaterRoomPartitionInfo.startElevation = g;
            selectWaterRoomPartitionInfo.endElevation = d;
            selectWaterRoomPartitionInfo.systemLevel = level.Name + "-" + level2.Name;
            double height = 0;

            #region 系统高度关联楼层
            // The height runs from the lower level up to the level returned by GetTopLevel for the
            // upper bound, or just to the upper bound when none is returned. E.g. g = 0, d = 20
            // and a level found at 30 gives 30 feet; with no level found it gives 20.
            Level topLevel = JtLevel.GetTopLevel(level2, Doc); //计算层高
            if (topLevel == null)
            {
                height = d - g;
            }
            else
            {
                height = topLevel.Elevation - g;
            }
            #endregion

            // Elevations are in Revit's internal feet; the height is converted by FootToMm and
            // rounded to a whole number.
            selectWaterRoomPartitionInfo.systemHeight = Math.Round(JtUnitConversion.FootToMm(height), 0);

            // An id of 0 means the pick was never made, since a new DFWaterRoomPartitionInfo
            // leaves these ids at their default; all missing items are gathered so that one
            // message lists them together.
            if (selectWaterRoomPartitionInfo.waterRoomId == 0)
            {
                sb.Append("没有选择水暖井!\n");
            }
            if (selectWaterRoomPartitionInfo.systemLevels.Count == 0)
            {
                sb.Append("没有选择使用楼层!\n");
            }
            if (selectWaterRoomPartitionInfo.supplyInletWallId == 0)
            {
                sb.Append("没有选择给水入口(墙)!\n");
            }
            if (sb.Length > 0)
            {
                System.Windows.MessageBox.Show(sb.ToString());
            }
            else
            {
                string value = supplyMode.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                selectWaterRoomPartitionInfo.supplyMode = value; //添加方式信息
                DFWaterRoomPartitionInfo waterRoomPartitionInfo = new DFWaterRoomPartitionInfo();
                // The list gets an XML-serialized copy rather than the working object itself, so
                // the stored entry is a separate instance from anything the form keeps editing.
                waterRoomPartitionInfo = DeepCopy(selectWaterRoomPartitionInfo); //深拷贝操作
                selectWaterRoomPartitionInfos.Add(waterRoomPartitionInfo);
                waterSelect.Background = null;
                waterSelect.Content = "选择";
                supplyInlet.Background = null;
                supplyInlet.Content = "选择";
                supplyMode.SelectedIndex = 0;
                selectWaterRoomPartitionInfo = new DFWaterRoomPartitionInfo();
                // Clears the check marks on the root level node and on each of its children.
                levelPropertyNodeItems.First().isChecked = false;
                foreach (var item in levelPropertyNodeItems.First().Children)
                {
                    item.isChecked = false;//将楼层信息置为非选中
                }

                Binding();
            }
        }

        private void confirmAll_Click(object sender, RoutedEventArgs e)
        {
            if (checkInfo != null)
            {
                // Hands the whole list to the command, then replaces any earlier delegate with
                // KeepInfo and raises the external event, because changes to the Revit document
                // have to run in Revit's API context and not in this window's handler.
                checkInfo.selectWaterRoomPartitionInfos = SelectWaterRoomPartitionInfos;
                externalEventUtil.ClearExecutedDelegate();
                externalEventUtil.ExecutedDelegate = new ExecutedDelegate(checkInfo.KeepInfo);
                externalEventUtil.TriggerExecute();
            }
            // Closes the window even when no command was supplied; in that case the list is not
            // passed anywhere.
            this.Close();
        }
        #endregion
        #region 函数部分
        private void Binding()  //绑定信息
        {
            // Setting the source to null first makes the DataGrid rebuild its rows, since
            // reassigning the same List instance would not refresh it.
            WaterInfo.ItemsSource = null;
            WaterInfo.ItemsSource = SelectWaterRoomPartitionInfos;
        }

        /// <summary>
        /// Copies by serializing to XML and reading the result back, so only members that
        /// XmlSerializer handles are copied, and T must be a public type with a parameterless
        /// constructor.
        /// </summary>
        private static T DeepCopy<T>(T obj)   //深拷贝方法  序列化后的反序列化的发方式解决问题
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                xmlSerializer.Serialize(stream, obj);
                stream.Position = 0;
                var res = xmlSerializer.Deserialize(stream);
                stream.Close();
                return (T)res;
            }
        }

        /// <summary>
        /// 生成楼层对象
        /// </summary>
        /// <returns></returns>
        public List<LevelPropertyNodeItem> GetLevelPropertyNodeItems(Document Doc)
        {
            Dictionary<int, Level> levels_dic = new Dictionary<int, Level>();
            //筛选出不为地平的楼层并且必须要在地平之上
            List<Level> levels = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).Cast<Level>().Where(x => x.Name.Contains("地坪") == false && x.Elevation >= 0).ToList();
            Dictionary<Level, double> levels_height = new Dictionary<Level, double>();
            // With a single level there is no neighbour to measure against, so its value is
            // computed from its own LEVEL_ELEV alone.
            if (levels.Count == 1)
            {
                //如果只有一层
                levels_height.Add(levels.First(), -300 - levels.First().get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble());
            }
            else
            {
                //从小到大排序
                for (int i = 0; i < levels.Count - 1; i++)
                {
                    // Bubble sort that puts the levels in ascending order of LEVEL_ELEV, which the
                    // height pass below relies on.
                    for (int j = 0; j < levels.Count - 1 - i; j++)
                    {
                        if (levels[j].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble() > levels[j + 1].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble())
                        {
                            Level tem = levels[j];
                            levels[j] = levels[j + 1];
                            levels[j + 1] = tem;
                        }
                    }
                }


                // Each level gets the distance up to the next level, and the top level reuses the
                // gap below it. E.g. elevations 0, 10 and 25 give 10, 15 and 15.
                for (int i = 0; i < levels.Count; i++)
                {
                    if (i == levels.Count - 1)
                    {
                        double height = levels[i].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble() - levels[i - 1].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
                        levels_height.Add(levels[i], height);
                    }
                    else
                    {

                        double height = levels[i + 1].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble() - levels[i].get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
                        levels_height.Add(levels[i], height);
                    }
                }
            }
            levels = levels_height.Keys.ToList();
            List<string> levels_dic_keys = new List<string>();
            int index = 0;
            // Numbers the levels from 0 in the order the height map returns them; levels_dic_keys
            // collects their names.
            levels.ForEach(x =>
            {
                levels_dic.Add(index, x);
                index++;
                levels_dic_keys.Add(x.Name);
            });

            index = 0;

            List<LevelPropertyNodeItem> levelPropertyNodeItems = new List<LevelPropertyNodeItem>();
            #region 修改版层面对象
            // Root node shown expanded; one child per level is attached below it.
            LevelPropertyNodeItem nodeItem = new LevelPropertyNodeItem();  //添加新楼层面信息
            nodeItem.Name = "全楼";
            nodeItem.Children = new List<LevelPropertyNodeItem>();
            nodeItem.IsExpanded = true;
            nodeItem.IsSelected = false;
            nodeItem.isChecked = false;
            #endregion
            #region 旧层面信息
            index = 0;
            foreach (Level level in levels_dic.Values)
            {
                LevelPropertyNodeItem node = new LevelPropertyNodeItem();//生成新的属性对象   为每一个层面生成给水排水信息
                node.Name = level.Name;
                node.levelInfo = level;
                // Only the first child is marked IsSelected; every child starts unchecked and
                // collapsed.
                if (index == 0)
                {
                    node.IsSelected = true;
                    node.IsExpanded = false;
                    node.isChecked = false;
                    index++;
                }
                else
                {
                    node.IsSelected = false;
                    node.IsExpanded = false;
                    node.isChecked = false;
                }
                nodeItem.Children.Add(node);
            }
            #endregion

            // With no qualifying levels the root is left out and an empty list is returned.
            if (nodeItem.Children.Count > 0)
            {
                levelPropertyNodeItems.Add(nodeItem);
            }
            return levelPropertyNodeItems;
        }

        //鼠标选择数据转移
        private void myDataGridMain_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGridCell dataGridCell = sender as DataGridCell;  //赋值
                DFWaterRoomPartitionInfo waterRoomPartitionInfo = dataGridCell.DataContext as DFWaterRoomPartitionInfo; //赋值
                // The column header text decides which id the cell refers to; cells in other
                // columns leave ele null and do nothing.
                text = (sender as DataGridCell).Column.Header.ToString();
                ElementId ele = null;
                if (text.Equals("管井名称"))
                {
                    ele = new ElementId(waterRoomPartitionInfo.waterRoomId);
                }
                else if (text.Equals("给水入口"))
                {
                    ele = new ElementId(waterRoomPartitionInfo.supplyInletWallId);
                }
                if (ele != null)
                {
                    UIDoc.Selection.SetElementIds(new List<ElementId> { ele });
                    UIDoc.ShowElements(new List<ElementId> { ele });
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as a cell with no bound entry, is shown to the user in a
                // message box instead of being thrown.
                System.Windows.MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        #endregion

        private string text = "";


        public List<LevelPropertyNodeItem> levelPropertyNodeItems = new List<LevelPropertyNodeItem>();  //添加楼层


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IList<Element> levels = JtLevel.GetLevels(this.Doc); //从Revit文档获取楼层  获取楼层
            List<ElementId> levelIds = levels.ToList().ConvertAll(x => x.Id); //获取楼层的ElementId
            List<LevelHelp_Combobox> levelSelecteInfos = new List<LevelHelp_Combobox>(); //添加新的楼层ID
            foreach (ElementId levelId in levelIds)
            {
                LevelHelp_Combobox levelHelp_Combobox = new LevelHelp_Combobox(); //添加楼层操作对象
                Level level = Doc.GetElement(levelId) as Level; //从ID获取楼层信息
                levelHelp_Combobox.LevelId = level.Id.IntegerValue; //将楼层ID设置到操作对象
                // Level.Elevation is in feet; multiplying by 0.3048 gives metres for sorting and
                // display, e.g. 10 ft becomes 3.048.
                levelHelp_Combobox.Elevation = level.Elevation * 0.3048;
                levelHelp_Combobox.LevelName = level.Name + ":" + (level.Elevation * 0.3048).ToString();
                levelSelecteInfos.Add(levelHelp_Combobox); //加入新的信息
            }
            // The lower bound box lists levels in ascending order and the upper bound box in
            // descending order, so index 0 in each defaults the range to the lowest through the
            // highest level.
            level_tb.ItemsSource = levelSelecteInfos.OrderBy(x => x.Elevation).ToList();
            level_tb2.ItemsSource = levelSelecteInfos.OrderByDescending(x => x.Elevation).ToList();

            //决定哪块地板被显示
            level_tb.SelectedIndex = 0;
            level_tb2.SelectedIndex = 0;
        }

        /// <summary>
        /// 用来计算datagrid选中控件位置
        /// </summary>
        /// <returns></returns>
        private bool GetCellXY(DataGrid dg)
        {
            IList<DataGridCellInfo> dataGridCellInfos = dg.SelectedCells;
            if (dataGridCellInfos.Any())
            {
                // Uses only the first selected cell. IndexOf returns -1 if the item is not found,
                // which the caller's range check rejects.
                this.rowIndex = dg.Items.IndexOf(dataGridCellInfos.First().Item);
                this.columnIndex = dataGridCellInfos.First().Column.DisplayIndex;
                return true;
            }
            else
                return false;
        }

        private void level_tb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void WaterInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void level_tb2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
