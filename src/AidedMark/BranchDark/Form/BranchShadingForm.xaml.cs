/*
 * A WPF window with two buttons that pass work to a shared external event helper: one sets the
 * command's LabelText as the event's delegate and triggers it, the other opens a LeadLabel window.
 * The parameterless constructor leaves both fields null, so the handlers need the two-argument
 * constructor.
 */
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.ResidentialWaterMonomer.AidedMark.BranchDark.Cmd;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.BranchDark.Form
{
    /// <summary>
    /// BranchShadingForm.xaml 的交互逻辑
    /// </summary>
    public partial class BranchShadingForm : Window
    {
        WaterDistributionCmd waterDistributionCmd;
        ExternalEventUtil eventLayoutFurniture;

        public BranchShadingForm()
        {
            InitializeComponent();
        }

        public BranchShadingForm(WaterDistributionCmd waterDistributionCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.waterDistributionCmd = waterDistributionCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = waterDistributionCmd.LabelText;
            eventLayoutFurniture.TriggerExecute();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // LeadLabel gets this window plus the same command and event helper, so both windows
            // drive one external event.
            var formLeadLabel = new  LeadLabel(this, waterDistributionCmd, eventLayoutFurniture);
            ParentWPFOwner.SetWinOwner(formLeadLabel);
            // With Manual, WPF places the window by its Left and Top values instead of centering
            // it.
            formLeadLabel.WindowStartupLocation = WindowStartupLocation.Manual;
            formLeadLabel.Show();
        }
    }
}
