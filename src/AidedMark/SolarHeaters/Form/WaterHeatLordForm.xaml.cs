/*
 * A window whose three buttons hand solar water heater steps of one shared command to the external
 * event it was given, so each step's model work happens when that handler runs, not within the
 * click.
 */
using System.Windows;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SolarHeaters.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SolarHeaters.Form
{
    /// <summary>The solar water heater tools: each button runs one of WaterHeaterCmd's steps through the external event.</summary>
    public partial class WaterHeatLordForm : Window
    {
        WaterHeaterCmd waterHeaterCmd;
        ExternalEventUtil eventLayoutFurniture;

        /// <summary>
        /// Both objects come from the caller, so state held on the command stays shared across the
        /// steps run from here.
        /// </summary>
        public WaterHeatLordForm(WaterHeaterCmd waterHeaterCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.waterHeaterCmd = waterHeaterCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        /// <summary>
        /// Each handler passes the method itself.
        /// </summary>
        private void ConnInstance_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(waterHeaterCmd.ConnInstance);
        private void Dimensioning_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(waterHeaterCmd.Dimensioning);
        private void FigureAnnotation_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(waterHeaterCmd.FigureAnnotation);
    }
}
