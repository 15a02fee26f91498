/*
 * A review window that lists check results from an IReviewInfoSource. On load, it fills the
 * erroType selector with the remark of every check type that has entries and selects the first.
 * Each selection change binds DATA_GRID to that type's list. A double click first commits pending
 * row edits if it lands inside a TabItem, then asks the shared ExternalEventUtil to run the
 * source's ShowElement, which reads the grid selection.
 */
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.BasicElement;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Entity;
using ObnoRex.RevitCommon.FunctionalModule.Model;
using ObnoRex.ResidentialWaterMonomer.Pretreat.cmd;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ObnoRex.ResidentialWaterMonomer.ReviewRAchInfo.Form
{
    /// <summary>
    /// ReviewRAchInfoForm.xaml 的交互逻辑
    /// </summary>
    public partial class ReviewRAchInfoForm : Window
    {       
        private ExternalEventUtil externalEventPro;
        public ReviewRAchInfoForm(IReviewInfoSource reviewRAchInfoCmd, ExternalEventUtil externalEventUtil)
        {
            this.reviewRAchInfo = reviewRAchInfoCmd;
            this.externalEventPro = externalEventUtil;
            InitializeComponent();
        }

        private IReviewInfoSource reviewRAchInfo;
        /// <summary>
        /// Selecting index 0 changes the selection and so fills the grid through
        /// erroType_SelectionChanged. The selector's order follows the dictionary's enumeration,
        /// and check types with no entries are left out.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> typelist = new List<string>();           
            foreach (var item in reviewRAchInfo.Infos)
            {
                if(item.Value.Count > 0)
                {
                    typelist.Add(item.Key.GetRemark());
                }
            }
            erroType.ItemsSource = typelist;
            erroType.SelectedIndex = 0;                
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //双击修改时修改内容数据绑定更新
            if (IsUnderTabHeader(e.OriginalSource as DependencyObject))
                CommitTables(DATA_GRID);
            // The delegate is replaced on every double click; ShowElement reads the grid's
            // selection when it runs, not at the time of the click.
            externalEventPro.ClearExecutedDelegate();
            externalEventPro.ExecutedDelegate = reviewRAchInfo.ShowElement;
            externalEventPro.TriggerExecute();
        }

        /// <summary>
        /// Recursively walks up the visual tree, returning true if the element or any ancestor is a
        /// TabItem and false on reaching the root.
        /// </summary>
        private bool IsUnderTabHeader(DependencyObject control)
        {
            if (control is TabItem) return true;
            DependencyObject parent = VisualTreeHelper.GetParent(control);
            if (parent == null) return false;
            return IsUnderTabHeader(parent);           
        }

        /// <summary>
        /// Depth-first search down the visual tree that commits the current row edit of each
        /// DataGrid found, without descending into a grid's own children. When called with
        /// DATA_GRID itself, it commits that grid at once.
        /// </summary>
        private void CommitTables(DependencyObject control)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(control);
            if (control is DataGrid)
            {
                DataGrid dg = control as DataGrid;
                dg.CommitEdit(DataGridEditingUnit.Row, true);
            }
            else
            {
                for (int i = 0; i < childrenCount; i++)
                    CommitTables(VisualTreeHelper.GetChild(control, i));
            }
        }

        private void GridLoad(object sender, DataGridRowEventArgs e)
        {
            
        }

        private void closeClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void erroType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected text is matched back to a check type by comparing remarks; a matching
            // type with no entries leaves the grid and the prompt unchanged.
            string type = erroType.SelectedItem as string;
            foreach (var item in reviewRAchInfo.Infos)
            {                
                if (item.Key.GetRemark().Equals(type))
                {                   
                    if (item.Value.Count > 0)
                    {
                        DATA_GRID.ItemsSource = item.Value;
                        // The prompt depends on this literal remark text, so it must stay equal to
                        // the GetRemark text of the check type it belongs to.
                        if(type == "墙体信息")
                        {
                            wallPrompt.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            wallPrompt.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }
    }
}
