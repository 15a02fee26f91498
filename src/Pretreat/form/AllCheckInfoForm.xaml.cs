/*
 * A window whose buttons each ask for one model check from the CheckInfoCmd it was given. Every
 * click handler clears the delegate held by the shared ExternalEventUtil, sets it to one
 * CheckInfoCmd method and then triggers it. The check is therefore handed to that helper to run
 * rather than being called from the click handler itself. The constructor must receive both
 * objects, because every handler uses them without a null check.
 */
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.Pretreat.cmd;
using Autodesk.Revit.UI;
using System.Windows;
using System.Windows.Controls;
using ObnoRex.ResidentialWaterMonomer.ReviewRAchInfo.Cmd;
using ObnoRex.RevitCommon.LogHelper;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.form
{
    /// <summary>
    /// AllCheckInfoForm.xaml 的交互逻辑
    /// </summary>
    public partial class AllCheckInfoForm : Window
    {
        private CheckInfoCmd checkInfo;
        private UIDocument UIDoc;
        /// <summary>
        /// One ExternalEventUtil serves all four buttons, so each click replaces whatever delegate
        /// the previous click left on it.
        /// </summary>
        private ExternalEventUtil externalEventUtil;
        public AllCheckInfoForm(CheckInfoCmd checkInfo, UIDocument UIDoc, ExternalEventUtil externalEventUtil) 
        {
            this.UIDoc = UIDoc;
            this.checkInfo = checkInfo;
            this.externalEventUtil = externalEventUtil;
            InitializeComponent();

        }

        /// <summary>
        /// 冷热水信息检查请求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WarmHotRoomInfo_Click(object sender, RoutedEventArgs e)
        {
            // Clearing before assigning leaves only the check chosen by this button attached to
            // the shared helper.
            externalEventUtil.ClearExecutedDelegate();
            externalEventUtil.ExecutedDelegate = checkInfo.CheckWarmHotInfo;
            externalEventUtil.TriggerExecute();
        }

        /// <summary>
        /// Water outlet check, sent with the same clear, assign and trigger sequence as the other
        /// buttons, using CheckWaterOutInfo.
        /// </summary>
        private void WaterOutInfo_Click(object sender, RoutedEventArgs e)
        {
            externalEventUtil.ClearExecutedDelegate();
            externalEventUtil.ExecutedDelegate = checkInfo.CheckWaterOutInfo;
            externalEventUtil.TriggerExecute();
        }

        /// <summary>
        /// 户型展开信息检查请求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApartmentLayoutDesign_Click(object sender, RoutedEventArgs e)
        {
            externalEventUtil.ClearExecutedDelegate();
            externalEventUtil.ExecutedDelegate = checkInfo.CheckApartmentLayoutDesign;
            externalEventUtil.TriggerExecute();
        }

        /// <summary>
        /// 房间信息检查请求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckRoomInfo_Click(object sender, RoutedEventArgs e)
        {
            externalEventUtil.ClearExecutedDelegate();
            externalEventUtil.ExecutedDelegate = checkInfo.CheckRoomInfo;
            externalEventUtil.TriggerExecute();
        }
    }
}
