/*
 * A WPF window for applying water-supply layout steps to one apartment unit type. The user picks a
 * unit type, and each button hands one ApplyToApartmentCmd operation to the shared external event
 * handler. Revit model changes have to run inside Revit's API context, so the buttons queue work
 * there rather than calling cmd directly. Selecting a unit type writes unit, level and
 * unitTypeReturn onto cmd, and the later operations share that state. The hot-water pipe button
 * stays disabled after each new selection until the supply-pipe button has been clicked.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.cmd;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.form
{
    /// <summary>
    /// ApplyToApartmentForm.xaml 的交互逻辑
    /// </summary>
    public partial class ApplyToApartmentForm : Window
    {
        /// <summary>
        /// Held for the window's lifetime. All operations go through cmd, which keeps the selected
        /// unit between button clicks.
        /// </summary>
        private ExternalCommandData commandData = null;
        private Document Doc = null;
        private ExternalEventHandlerBase externalEventLayout = null;
        private ApplyToApartmentCmd cmd = null;
        /// <summary>
        /// The document is read from the active UI document once, at construction, and is not
        /// refreshed later.
        /// </summary>
        public ApplyToApartmentForm(ExternalCommandData _commandData, ExternalEventHandlerBase _externalEventLayout, ApplyToApartmentCmd applyToApartmentCmd)
        {
            InitializeComponent();
            commandData = _commandData;
            Doc = _commandData.Application.ActiveUIDocument.Document;
            cmd = applyToApartmentCmd;
            externalEventLayout = _externalEventLayout;
        }
        /// <summary>
        /// 窗口初始化时执行的函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // cmd.sumUnitTypes must already be filled before the window loads, because the list
            // binds to it directly.
            LB_HouseType.ItemsSource = cmd.sumUnitTypes;
        }
        /// <summary>
        /// 关闭窗口时触发的函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
        /// <summary>
        /// 户型列表选择更改事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LB_HouseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change enables the step buttons but disables hotGsPipes again. Hot
            // water can then only follow a supply-pipe run for the current selection.
            globeValue.IsEnabled = true;
            angleValue.IsEnabled = true;
            GsPipes.IsEnabled = true;
            manifold.IsEnabled = true;
            calculation.IsEnabled = true;
            connect.IsEnabled = true;
            hotGsPipes.IsEnabled = false;
            // SelectedItem can be null, for example when the selection is cleared. cmd then keeps
            // its previous unit, but Jump is still queued.
            if(LB_HouseType.SelectedItem!=null)
            {
               var un = LB_HouseType.SelectedItem as RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo.UnitTypeSum;
               cmd.unit = un;
               // The level and returned unit type come from the first entry in unitTypes, so the
               // selected sum needs at least one entry.
               cmd.level = un.unitTypes[0].level;
               cmd.unitTypeReturn = un.unitTypes[0];
            }
            // Any delegate left from an earlier click is cleared first, so the handler runs only
            // Jump for this selection.
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
               cmd.Jump();
            });
            // The call only queues the work. Jump runs later, when Revit raises the external
            // event.
            externalEventLayout.TriggerExecute();
         }
      /// <summary>
      /// 全局阀门
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each button repeats the same pattern: clear the handler, install a single cmd call,
            // and trigger it.
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.GlobeValueInstance();
            });
            externalEventLayout.TriggerExecute();
        }
        /// <summary>
        /// 分水器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.ManifoldInstance();
            });
            externalEventLayout.TriggerExecute();
        }
        /// <summary>
        /// 角阀及水嘴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.AngleValveAndFaucet();
            });
            externalEventLayout.TriggerExecute();
        }
        /// <summary>
        /// 给水管创建
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.GsPipes();
            });
            externalEventLayout.TriggerExecute();
            // Hot-water creation is enabled as soon as the request is raised. Nothing here checks
            // whether GsPipes succeeded.
            hotGsPipes.IsEnabled = true;
        }
      /// <summary>
      /// 热水管创建
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void hotGsPipes_Click(object sender, RoutedEventArgs e)
      {
         externalEventLayout.ClearExecutedDelegate();
         externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
         {
            cmd.HotGsPipes();
         });
         externalEventLayout.TriggerExecute();
      }

      /// <summary>
      /// 与卫浴连管
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.Connection();
            });
            externalEventLayout.TriggerExecute();
        }
      /// <summary>
      /// 管径计算
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.TubeCalculation();
            });
            externalEventLayout.TriggerExecute();
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {

        }

      private void Button_Click_7(object sender, RoutedEventArgs e)
      {

      }
    }
}
