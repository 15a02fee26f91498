/*
 * WPF window that takes two label texts from its text boxes. On click it writes them into the
 * command object and hands that command's LeadLabel method to the external event helper to run.
 */
using ObnoRex.ResidentialWaterMonomer.AidedMark.SolarSupply.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SolarSupply.Form
{
    /// <summary>
    /// LeadLabelForm.xaml 的交互逻辑
    /// </summary>
    public partial class LeadLabelForm : Window
    {
        private SolarSupplyForm solarSupplyForm;
        private SolarDrainageCmd solarDrainageCmd;
        private ExternalEventUtil eventLayoutFurniture;
        /// <summary>
        /// Leaves all three fields null, so only the three-argument constructor prepares the window
        /// for Button_Click.
        /// </summary>
        public LeadLabelForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="solarSupplyForm">窗口</param>
        /// <param name="solarDrainageCmd">主程序</param>
        /// <param name="eventLayoutFurniture">交互类</param>
        public LeadLabelForm(SolarSupplyForm solarSupplyForm, SolarDrainageCmd solarDrainageCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.solarSupplyForm = solarSupplyForm;
            this.solarDrainageCmd = solarDrainageCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The texts are copied before triggering so LeadLabel reads the values typed at click
            // time.
            solarDrainageCmd.label1 = tb_label1.Text;
            solarDrainageCmd.lable2 = tb_label2.Text;
            // Clears any delegate left from an earlier request, so LeadLabel is the one assigned.
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = solarDrainageCmd.LeadLabel;
            // Fired last, after both texts and the delegate are in place.
            eventLayoutFurniture.TriggerExecute();
        }
    }
}
