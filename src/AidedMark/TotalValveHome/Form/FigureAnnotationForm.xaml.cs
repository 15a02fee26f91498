/*
 * Lets the user edit the command's view name and then start text-annotation placement. On load,
 * the text box shows totalValveCmd.viewName; on button click, the edited name is written back, the
 * shared external event is pointed at PlaceTextAnnotation and triggered, and the window closes.
 */
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TotalValveHome.Cmd;
using System.Windows;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TotalValveHome.Form
{
    /// <summary>
    /// FigureAnnotationForm.xaml 的交互逻辑
    /// </summary>
    public partial class FigureAnnotationForm : Window
    {
        private TotalValveForm totalValveForm;

        private TotalValveCmd totalValveCmd;

        private ExternalEventUtil eventLayoutFurniture;

        public FigureAnnotationForm()
        {
            InitializeComponent();
        }

        public FigureAnnotationForm(TotalValveForm totalValveForm, TotalValveCmd totalValveCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.totalValveForm = totalValveForm;
            this.totalValveCmd = totalValveCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This reads totalValveCmd, which only the three-argument constructor sets.
            tb_name.Text = totalValveCmd.viewName;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The name is stored before the trigger, so the command holds the edited text when its
            // delegate runs.
            totalValveCmd.viewName = tb_name.Text;
            // Clearing first leaves PlaceTextAnnotation as the only delegate assigned to the
            // event.
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = new ExecutedDelegate(totalValveCmd.PlaceTextAnnotation);
            eventLayoutFurniture.TriggerExecute();
            this.Close();
        }
    }
}
