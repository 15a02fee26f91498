/*
 * WPF window whose two buttons pass work on through an external event helper and a shared command
 * object. One button sets the command's LabelText as the helper's delegate and triggers it. The
 * other opens a LeadLabelForm that gets this window, the same command and the same helper. Both
 * click handlers rely on the fields set by the two-argument constructor.
 */
using System.Windows;
using System.Windows.Controls;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SolarSupply.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SolarSupply.Form
{
    /// <summary>
    /// SolarSupplyForm.xaml 的交互逻辑
    /// </summary>
    public partial class SolarSupplyForm : Window
    {
        SolarDrainageCmd solarDrainageCmd = null;
        ExternalEventUtil eventLayoutFurniture = null;
        public SolarSupplyForm()
        {
            this.InitializeComponent();
        }
        public SolarSupplyForm(SolarDrainageCmd solarDrainageCmd, ExternalEventUtil eventLayoutFurniture)
        {
            this.InitializeComponent();
            this.solarDrainageCmd=solarDrainageCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = new ExecutedDelegate(solarDrainageCmd.LabelText);
            eventLayoutFurniture.TriggerExecute();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            LeadLabelForm leadLabelWin = new LeadLabelForm(this,solarDrainageCmd, eventLayoutFurniture);
            ParentWPFOwner.SetWinOwner(leadLabelWin);
            // With Manual startup, WPF places the window at its Left and Top values instead of
            // centring it.
            leadLabelWin.WindowStartupLocation = WindowStartupLocation.Manual;
            leadLabelWin.Show();
        }
       
    }
}
