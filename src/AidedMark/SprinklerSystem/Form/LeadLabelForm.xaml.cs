/*
 * Window that copies two typed labels into a SprinkSystemCmd and has the ExternalEventUtil run
 * that command's LeadLabel. Both collaborators come in through the two-argument constructor.
 */
using ObnoRex.ResidentialWaterMonomer.AidedMark.SprinklerSystem.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System.Windows;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SprinklerSystem.Form
{
    /// <summary>
    /// LeadLabelForm.xaml 的交互逻辑
    /// </summary>
    public partial class LeadLabelForm : Window
    {
        SprinkSystemCmd sprinkSystemCmd;
        ExternalEventUtil eventLayoutFurniture;
        /// <summary>
        /// Leaves both collaborators unset, so Button_Click needs the other constructor.
        /// </summary>
        public LeadLabelForm()
        {
            InitializeComponent();
        }
        public LeadLabelForm(SprinkSystemCmd sprinkSystemCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.sprinkSystemCmd = sprinkSystemCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The labels are stored before the trigger, so LeadLabel reads this click's text.
            sprinkSystemCmd.label1 = tb_label1.Text;
            sprinkSystemCmd.lable2 = tb_label2.Text;
            // The helper is reset and given LeadLabel before triggering.
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = sprinkSystemCmd.LeadLabel;
            eventLayoutFurniture.TriggerExecute();
        }
    }
}
