/*
 * Code-behind for the modeless window that starts system labeling. The command passes itself and
 * its external event in, the first button sets that event's delegate to the command's Label and
 * raises it, and the second button closes the window.
 */
using System.Windows;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SystemTypeLabel.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SystemTypeLabel.Form
{
    /// <summary>
    /// SystemAnnotationForm.xaml 的交互逻辑
    /// </summary>
    public partial class SystemAnnotationForm
    {
        public SystemAnnotation SystemAnnotation;

        public ExternalEventUtil EventLayoutFurniture;

        public SystemAnnotationForm(SystemAnnotation systemAnnotation
            , ExternalEventUtil eventLayoutFurniture)
        {
            SystemAnnotation = systemAnnotation;
            EventLayoutFurniture = eventLayoutFurniture;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The delegate is cleared and set again on every click, so the event runs Label when
            // it fires.
            EventLayoutFurniture.ClearExecutedDelegate();
            EventLayoutFurniture.ExecutedDelegate = SystemAnnotation.Label;
            EventLayoutFurniture.TriggerExecute();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
