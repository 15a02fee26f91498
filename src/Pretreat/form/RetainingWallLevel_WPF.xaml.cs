/*
 * A WPF dialog that shows a tree of level nodes with check boxes and lets the user tick which
 * floors to include. The first entry of the bound list is the whole-building parent named "全楼",
 * and its Children are the individual floors. Ticking or clearing the parent sets every floor to
 * match. Ticking the last unticked floor also ticks the parent, and clearing the last ticked floor
 * clears it. The confirm button hands the list back to the opening SelectWaterOutInfo_WPF window,
 * if there is one, and then closes the dialog.
 */
using ObnoRex.ResidentialWaterMonomer.Pretreat.pojo;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.form
{
    /// <summary>
    /// RetainingWallLevel_WPF.xaml 的交互逻辑
    /// </summary>
    public partial class RetainingWallLevel_WPF : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 声明进水口窗口
        /// </summary>
        private SelectWaterOutInfo_WPF selectWaterOutInfo_WPF;
        /// <summary>
        /// Raised by the LevelPropertyNodeItemForm setter with that property's name, which the XAML
        /// bindings watch because the window is its own DataContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 声明事件处理 赋值
        /// </summary>
        private ExternalEventUtil externalEventUtil;
        /// <summary>
        /// 定义一个楼层集合
        /// </summary>
        public List<LevelPropertyNodeItem> levelPropertyNodeItem_form;
        /// <summary>
        /// 定义一个楼层集合 引出特性
        /// </summary>
        public List<LevelPropertyNodeItem> LevelPropertyNodeItemForm
        {
            get
            {
                return levelPropertyNodeItem_form;
            }
            set
            {
                levelPropertyNodeItem_form = value;
                PropertyChanged(this, new PropertyChangedEventArgs("LevelPropertyNodeItemForm"));
            }
        }
        /// <summary>
        /// 设置一个变量
        /// </summary>
        int result = -1;
        /// <summary>
        /// obj is the opening window, and only a SelectWaterOutInfo_WPF opener gets the confirmed
        /// list back. The list is stored by reference, not copied, so the check boxes change the
        /// caller's own node objects.
        /// </summary>
        public RetainingWallLevel_WPF(object obj, List<LevelPropertyNodeItem> levelPropertyNodeItem_form, ExternalEventUtil externalEventUtil)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            //另一窗体调用给自己的数据
            if (obj is SelectWaterOutInfo_WPF)
            {
                selectWaterOutInfo_WPF = (obj as SelectWaterOutInfo_WPF);
            }
            //外部事件调用
            if (externalEventUtil != null)
            {
                this.externalEventUtil = externalEventUtil;
            }
            //外部楼层集合赋值 属性赋值
            this.levelPropertyNodeItem_form = levelPropertyNodeItem_form;
            InitializeComponent();
            // Set after InitializeComponent so the XAML bindings resolve LevelPropertyNodeItemForm
            // on this window.
            this.DataContext = this;
        }
        /// <summary>
        /// CheckBox选中状态改变时调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked check box's DataContext is its node. A missing or differently typed
                // context throws, and the catch shows the error in a message box.
                string levelname = ((sender as CheckBox).DataContext as LevelPropertyNodeItem).Name;
                if (levelname == "全楼")
                {
                    // An empty list makes First() throw, and the catch reports it.
                    foreach (LevelPropertyNodeItem floorItem in LevelPropertyNodeItemForm.First().Children)
                    {
                        floorItem.IsChecked = true;
                    }
                }
                else
                {
                    int count = 0;
                    foreach (LevelPropertyNodeItem floorItem in LevelPropertyNodeItemForm.First().Children)
                    {
                        if (floorItem.IsChecked == true)
                        {
                            count++;
                        }
                    }
                    // Example: with 6 floors, ticking the sixth makes count 6, which equals
                    // Children.Count, so the parent is ticked as well. With only 5 of 6 ticked,
                    // the parent is left as it was.
                    if (count == LevelPropertyNodeItemForm.First().Children.Count)
                    {
                        LevelPropertyNodeItemForm.First().IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// CheckBox选中状态取消时调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                string levelname = ((sender as CheckBox).DataContext as LevelPropertyNodeItem).Name;
                if (levelname == "全楼")
                {
                    // Clearing the parent clears every floor under it.
                    foreach (LevelPropertyNodeItem floorItem in LevelPropertyNodeItemForm.First().Children)
                    {
                        floorItem.IsChecked = false;
                    }
                }
                else
                {
                    int noSeleceCount = 0;
                    int count = 0;
                    foreach (LevelPropertyNodeItem floorItem in LevelPropertyNodeItemForm.First().Children)
                    {
                        if (floorItem.IsChecked == false)
                        {
                            noSeleceCount++;
                        }
                        if (floorItem.IsChecked == true)
                        {
                            count++;
                        }
                    }
                    //判断是否全部为false  整个楼层集合计数为0
                    if (noSeleceCount == LevelPropertyNodeItemForm.First().Children.Count)
                    {
                        result = -1;
                        //下部分全部为false  取消全选
                        if (LevelPropertyNodeItemForm.First().IsChecked)
                        {
                            LevelPropertyNodeItemForm.First().IsChecked = false;
                        }
                    }
                    else
                    {
                        result = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void define_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectWaterOutInfo_WPF != null)
                {
                    // Only the reference is passed back, so the opener ends up holding the same
                    // node objects this dialog edited.
                    selectWaterOutInfo_WPF.levelPropertyNodeItems = LevelPropertyNodeItemForm;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without assigning the list to the opener. Tick changes already made still
            // remain on the shared node objects.
            this.Close();
        }
    }
}
