/*
 * A WPF window that reads two label strings from its text boxes, stores them on a
 * WaterDistributionCmd and runs that command's LeadLabel method through an ExternalEventUtil. The
 * button only works if the window was built with the three-argument constructor, since the
 * one-argument constructor leaves both fields null.
 */
using System.Windows;
using ObnoRex.ResidentialWaterMonomer.AidedMark.BranchDark.Cmd;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.ResidentialWaterMonomer.AidedMark.BranchDark.Form;
using ObnoRex.RevitCommon.ExternalEventHelper.JtApiHelper;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.BranchDark.Form
{
    /// <summary>
    /// LeadLabel.xaml 的交互逻辑
    /// </summary>
    public partial class LeadLabel : Window
    {
        WaterDistributionCmd waterDistributionCmd;
        ExternalEventUtil eventLayoutFurniture;    
        public LeadLabel(BranchShadingForm branchShadingForm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the one-argument constructor and then keeps the command and event helper that
        /// the click handler needs.
        /// </summary>
        public LeadLabel(BranchShadingForm branchShadingForm, WaterDistributionCmd waterDistributionCmd, ExternalEventUtil eventLayoutFurniture)
            : this(branchShadingForm)
        {
            InitializeComponent();
            this.waterDistributionCmd = waterDistributionCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }
        /// <summary>
        /// The label fields are written before the event is triggered, so LeadLabel sees the typed
        /// values when it runs. The delegate is cleared and set to LeadLabel each time, so the
        /// event runs that method.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            waterDistributionCmd.label1 = tb_label1.Text;
            waterDistributionCmd.lable2 = tb_label2.Text;
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = waterDistributionCmd.LeadLabel;
            eventLayoutFurniture.TriggerExecute();
        }
    }
}
