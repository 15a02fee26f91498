/*
 * A WPF window that collects two label texts, copies them into a command object, then has an
 * external event helper run that command's LeadLabel method; the click handler relies on both
 * objects passed to the second constructor.
 */
using System.Windows;
using System.Windows.Controls;
using ObnoRex.ResidentialWaterMonomer.AidedMark.UndergroundSprinkler.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.UndergroundSprinkler.Form
{
    /// <summary>
    /// LeadLabelForm.xaml 的交互逻辑
    /// </summary>
    public partial class LeadLabelForm : Window
    {
        private NozzleSginCmd nozzleSginCmd;
        private ExternalEventUtil eventLayoutFurniture;

        public LeadLabelForm()
        {
            InitializeComponent();
        }

        public LeadLabelForm(NozzleSginCmd nozzleSginCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.nozzleSginCmd = nozzleSginCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           
            // The texts are stored before triggering so LeadLabel reads the values entered here.
            nozzleSginCmd.label1 = tb_label1.Text;
            nozzleSginCmd.lable2 = tb_label2.Text;
            // The delegate is cleared before LeadLabel is assigned, and the event is triggered
            // last.
            this.eventLayoutFurniture.ClearExecutedDelegate();
            this.eventLayoutFurniture.ExecutedDelegate = nozzleSginCmd.LeadLabel;
            this.eventLayoutFurniture.TriggerExecute();
        }
    }
}
