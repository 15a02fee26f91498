/*
 * A window whose two buttons each pass one fire water tank step of a shared command object to the
 * external event it was given, so the model work happens when that handler runs rather than inside
 * the click.
 */
using System.Windows;
using Autodesk.Revit.DB;
using ObnoRex.ResidentialWaterMonomer.AidedMark.FireWaterTank.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.FireWaterTank.Form
{
    /// <summary>The fire water tank section tools: each button runs one of FireWaterTankCmd's steps through the external event.</summary>
    public partial class WaterTankForm : Window
    {
        FireWaterTankCmd fireWaterTankCmd;
        Document doc;
        ExternalEventUtil eventLayoutFurniture;

        /// <summary>
        /// The command, document and event come from the caller and are kept, so every click reuses
        /// the same command object and handler.
        /// </summary>
        public WaterTankForm(FireWaterTankCmd fireWaterTankCmd, Document doc, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.fireWaterTankCmd = fireWaterTankCmd;
            this.doc = doc;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        /// <summary>
        /// The method group is passed, not called, so the step runs only when the event handler
        /// executes it.
        /// </summary>
        private void LeadLabel_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(fireWaterTankCmd.LeadLabel);
        private void FigureNameAnnotation_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(fireWaterTankCmd.FigureNameAnnotation);
    }
}
