/*
 * Shows four pump water-level heights from a shared FireElevatorCmd in metres, lets the user edit
 * them, writes them back in millimetres, then sets the command's WaterLevel as the external
 * event's delegate, triggers it and closes. Window_Loaded reads fireElevatorCmd, so the window
 * must be built with the three-argument constructor.
 */
using ObnoRex.ResidentialWaterMonomer.AidedMark.FireElevatorShaft.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.FireElevatorShaft.Form
{
    /// <summary>
    /// WaterMarkForm.xaml 的交互逻辑
    /// </summary>
    public partial class WaterMarkForm : Window
    {
        FireElevatorForm fireElevatorForm;
        FireElevatorCmd fireElevatorCmd;
        /// <summary>
        /// Carries the command's WaterLevel method to TriggerExecute when the user confirms.
        /// </summary>
        ExternalEventUtil eventLayoutFurniture;
        public WaterMarkForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The command is held by reference, so heights written in Button_Click change the same
        /// object the caller passed in.
        /// </summary>
        public WaterMarkForm(FireElevatorForm fireElevatorForm, FireElevatorCmd fireElevatorCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.fireElevatorForm = fireElevatorForm;
            this.fireElevatorCmd = fireElevatorCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Heights are kept in millimetres and shown in metres, so 2500 displays as "2.5",
            // formatted with the current culture.
            tb_police.Text = ( fireElevatorCmd.policePumpHeight / 1000d ).ToString();
            tb_DoublePump.Text = ( fireElevatorCmd.doubleStartHeight / 1000d ).ToString();
            tb_open.Text = ( fireElevatorCmd.startPumpHeight / 1000d ).ToString();
            tb_stop.Text = ( fireElevatorCmd.stopPumpHeight / 1000d ).ToString();
        }
        private void Button_Click( object sender, RoutedEventArgs e )
        {
            // Values go back in millimetres, so "1.5" becomes 1500. Parsing uses the current
            // culture; if any field is empty or non-numeric, nothing is changed and the form
            // stays open.
            double doublePump, stop, open, police;
            if (!double.TryParse(tb_DoublePump.Text, out doublePump)
                || !double.TryParse(tb_stop.Text, out stop)
                || !double.TryParse(tb_open.Text, out open)
                || !double.TryParse(tb_police.Text, out police))
                return;
            fireElevatorCmd.doubleStartHeight = doublePump * 1000;
            fireElevatorCmd.stopPumpHeight = stop * 1000;
            fireElevatorCmd.startPumpHeight = open * 1000;
            fireElevatorCmd.policePumpHeight = police * 1000;
            //设置当前任务执行delegate   
            eventLayoutFurniture.ClearExecutedDelegate();
            // The delegate is assigned before TriggerExecute so the triggered event runs
            // WaterLevel with the heights just written.
            eventLayoutFurniture.ExecutedDelegate = fireElevatorCmd.WaterLevel;
            //提交进行处理  
            eventLayoutFurniture.TriggerExecute();
            Close();
        }
    }
}
