/*
 * A WPF window that drives a shared IndexLeaderLabel object. Two buttons switch the annotation
 * mode between 索引族 and 引线族. Each one sets the label's instructions string, highlights the active
 * button in light gray, and relabels the two captions. Two other buttons register an
 * IndexLeaderLabel method on the ExternalEventUtil and trigger it, while a list selection change
 * calls SelectInstance directly. Both collaborators come only from the parameterized constructor.
 */
using ObnoRex.ResidentialWaterMonomer.AidedMark.LeadingIndexCallout.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.LeadingIndexCallout.Form
{
    /// <summary>
    /// IndexLabelForm.xaml 的交互逻辑
    /// </summary>
    public partial class IndexLabelForm : Window
    {
        //构造
        public IndexLabelForm()
        {
            // This constructor leaves IndexLeaderLabel and EventLayoutFurniture null.
            InitializeComponent();
        }
        /// <summary>
        /// 带参构造
        /// </summary>
        /// <param name="indexLeaderLabel">索引或引线标识</param>
        /// <param name="eventLayoutFurniture">单独执行</param>
        public IndexLabelForm(IndexLeaderLabel indexLeaderLabel, ExternalEventUtil eventLayoutFurniture)
        {
            this.IndexLeaderLabel = indexLeaderLabel;
            this.EventLayoutFurniture = eventLayoutFurniture;
            InitializeComponent();
        }

        /// <summary>
        /// 索引或引线标识
        /// </summary>
        public IndexLeaderLabel IndexLeaderLabel { get; }
        /// <summary>
        /// 单独执行
        /// </summary>
        public ExternalEventUtil EventLayoutFurniture { get; }

        /// <summary>
        /// 选中并显示族实例
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs straight away on each selection change, not through the external event used by
            // the labeling buttons.
            IndexLeaderLabel.SelectInstance();
        }
        /// <summary>
        /// 索引族
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only records the mode on the shared label object. Nothing is executed until a
            // labeling button triggers the event.
            IndexLeaderLabel.instructions = "索引族";
            index.Background = Brushes.LightGray;
            lead.Background = Brushes.White;
            // The hd element is visible only in index mode and is collapsed again in leader mode.
            hd.Visibility = Visibility.Visible;
            AtlasName.Content = "图集名称";
            PracticeName.Content = "做法名称";

        }
        /// <summary>
        /// 引线族
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            IndexLeaderLabel.instructions = "引线族";
            index.Background = Brushes.White;
            lead.Background = Brushes.LightGray;
            hd.Visibility = Visibility.Collapsed;
            AtlasName.Content = "线上文字";
            PracticeName.Content = "线下文字";
        }
        /// <summary>
        /// 自动标注,注册函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Clears, then assigns, then triggers: the delegate must be registered before
            // TriggerExecute runs it.
            EventLayoutFurniture.ClearExecutedDelegate();
            EventLayoutFurniture.ExecutedDelegate = IndexLeaderLabel.AutomaticLabeling;
            EventLayoutFurniture.TriggerExecute();
        }


        /// <summary>
        /// 注释
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {

            EventLayoutFurniture.ClearExecutedDelegate();
            // Same sequence as automatic labeling, differing only in the registered method.
            EventLayoutFurniture.ExecutedDelegate = IndexLeaderLabel.FreeAnnotation;
            EventLayoutFurniture.TriggerExecute();

        }

    }
}
