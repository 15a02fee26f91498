/*
 * A WPF window that lets the user choose where the pipe well is placed: on the entry pipe or on
 * the casing. Both buttons use the same steps. Each one sets tubeWellCmd.isok to record the
 * choice, puts tubeWellCmd.Positioning into the shared external event and triggers that event, so
 * the placement runs through Revit's external event mechanism instead of directly from the WPF
 * click handler.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExternalEventHelper;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd;
using ObnoRex.RevitCommon.MEP.RooM.WaterSupplyPipeRoomDesign;
using ObnoRex.RevitCommon.MEP.RooM.CommonUtility;
using ObnoRex.RevitCommon.MEP.Pipeing.MainPipe.WaterSupplyPipe;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Helper;
using ObnoRex.RevitCommon.Snoop.Collections;
using ObnoRex.RevitCommon;
using UIExtend;
using ObnoRex.ResidentialWaterMonomer.BuildPath;//绘制平面路径(新)
using ObnoRex.RevitCommon.Maths;
using ObnoRex.RevitCommon.MEP.System;//管线方法(新)
using ObnoRex.ResidentialWaterMonomer.Relevance.EnvUtils.General;
namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Form
{
    /// <summary>
    /// Interaction logic for HorizoPositionForm.xaml
    /// </summary>
    public partial class HorizoPositionForm : Window
    {               
        LordFeaturesForm lordFeaturesForm;//主特征定义窗体引用
        TubeWellCmd tubeWellCmd;//管井命令类引用
        ExternalEventUtil eventLayoutFurniture;//布置管井放置外部事件
        /// <summary>
        /// This constructor leaves all three references null. Both button handlers use tubeWellCmd
        /// and eventLayoutFurniture, so only the three-argument constructor gives a window whose
        /// buttons work.
        /// </summary>
        public HorizoPositionForm()
        {

            InitializeComponent();
        }
        public HorizoPositionForm(LordFeaturesForm lordFeaturesForm, TubeWellCmd tubeWellCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.lordFeaturesForm = lordFeaturesForm;
            this.tubeWellCmd = tubeWellCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }
        /// <summary>
        /// 进户管上放置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The choice is written before the event is triggered, so isok already holds true (on
            // the entry pipe) when the triggered Positioning delegate reads the command's state.
            tubeWellCmd.isok = true;
            //清除布置委托
            eventLayoutFurniture.ClearExecutedDelegate();
            //赋值
            eventLayoutFurniture.ExecutedDelegate = tubeWellCmd.Positioning;
            //调用外部事件
            eventLayoutFurniture.TriggerExecute();

        }
        /// <summary>
        /// 套管上放置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Same steps as the entry-pipe button. The only difference is the value false, which
            // selects placement on the casing.
            tubeWellCmd.isok = false;
            //清除布置委托
            eventLayoutFurniture.ClearExecutedDelegate();
            //赋值
            eventLayoutFurniture.ExecutedDelegate = tubeWellCmd.Positioning;
            //调用外部事件
            eventLayoutFurniture.TriggerExecute();
        }
    }
}
