/*
 * A window for the pipe-shaft detail tools: buttons for steps needing no input pass a method of
 * the shared command to the external event, while the others open a child window. Positioning,
 * lead labels and image labels receive this window, the same command and the same event, so their
 * work also runs through that one handler. Every child goes through Open, which sets its owner and
 * shows it modelessly.
 */
using System.Windows;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Form
{
    /// <summary>
    /// The main window of the pipe-shaft detail tools: each button runs one of TubeWellCmd's tools
    /// through the external event, or opens the window that asks for its values first.
    /// </summary>
    public partial class LordFeaturesForm : Window
    {
        TubeWellCmd tubeWellCmd;
        ExternalEventUtil eventLayoutFurniture;

        public LordFeaturesForm(TubeWellCmd tubeWellCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.tubeWellCmd = tubeWellCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        /// <summary>
        /// Show returns at once, unlike ShowDialog, so this window and the new one both stay
        /// usable; the owner is set before showing.
        /// </summary>
        private void Open(Window window)
        {
            ParentWPFOwner.SetWinOwner(window);
            window.Show();
        }

        /// <summary>
        /// Every click builds a new window, so repeated clicks open several copies.
        /// </summary>
        private void Positioning_Click(object sender, RoutedEventArgs e) => Open(new HorizoPositionForm(this, tubeWellCmd, eventLayoutFurniture));
        private void FigureAnnotation_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(tubeWellCmd.FigureAnnotation);
        private void LeadLabel_Click(object sender, RoutedEventArgs e) => Open(new LeadLabelForm(this, tubeWellCmd, eventLayoutFurniture));
        private void DiameterMarking_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(tubeWellCmd.DiameterMarking);
        private void FlowDirection_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(tubeWellCmd.FlowDirection);
        private void TempControl_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(tubeWellCmd.TempControl);
        private void CasingLabel_Click(object sender, RoutedEventArgs e) => eventLayoutFurniture.TriggerExecute(tubeWellCmd.CasingLabel);
        private void ImageLabel_Click(object sender, RoutedEventArgs e) => Open(new ImageLabelForm(this, tubeWellCmd, eventLayoutFurniture));
        /// <summary>
        /// The case window gets neither the command nor the event.
        /// </summary>
        private void CaseShow_Click(object sender, RoutedEventArgs e) => Open(new FormCaseShow());
    }
}
