/*
 * Drives a drainage-layout window. On load it lists the unit-type summaries held by the command
 * object, and selecting one copies that summary and its first unit type's level onto the command.
 * Every selection change and every button click follows the same pattern: clear the shared
 * external event handler's delegate, assign a lambda that calls one method on the command, then
 * trigger the handler. The form does no model work itself. The command object is shared state, so
 * what a queued method works on depends on the selection made before the handler executes.
 */
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.utils;
using ObnoRex.RevitCommon.AdditayoryModule;
using ObnoRex.RevitCommon.DuoduoData;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.form
{
    /// <summary>
    /// DrainageApplicationForm.xaml 的交互逻辑
    /// </summary>
    public partial class DrainageApplicationForm : Window
    {
        /// <summary>
        /// 命令数据
        /// </summary>
        private ExternalCommandData commandData = null;
        /// <summary>
        /// 外部事件
        /// </summary>
        private ExternalEventHandlerBase externalEventLayout = null;
        /// <summary>
        /// Shared with the caller: the form writes the chosen unit, level and unit type into it,
        /// and every queued delegate calls back into it.
        /// </summary>
        private DrainageApplicationCmd cmd = null;
        /// <summary>
        /// 操作文件
        /// </summary>
        private Document Doc = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="externalEventLayout"></param>
        public DrainageApplicationForm(ExternalCommandData commandData, ExternalEventHandlerBase externalEventLayout, DrainageApplicationCmd cmd)
        {
            InitializeComponent();
            this.commandData = commandData;
            this.externalEventLayout = externalEventLayout;
            // Taken from the active UI document at construction, so it refers to whichever
            // document was active when the form was opened.
            Doc = commandData.Application.ActiveUIDocument.Document;
            this.cmd = cmd;
        }
        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list shows whatever cmd.trueSumUnitTypes refers to at load time, so the command
            // must fill it before the window loads; replacing that field afterwards does not
            // change the list.
            LB_HouseType.ItemsSource = cmd.trueSumUnitTypes;
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e) { }

        /// <summary>
        /// 切换房间数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LB_HouseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //设置按钮可用
            riser.IsEnabled = true;
            transverseTube.IsEnabled = true;
            cleanout.IsEnabled = true;
            floordrain.IsEnabled = true;
            component.IsEnabled = true;
            pipeConnection.IsEnabled = true;
            connect.IsEnabled = true;
            pipeDiameter.IsEnabled = true;

            // Selection can become null. Jump is still queued then, but cmd.unit, level and
            // unitTypeReturn keep their values from an earlier selection.
            if (LB_HouseType.SelectedItem == null)
            {
                externalEventLayout.ClearExecutedDelegate();
                externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
                {
                    cmd.Jump();
                });
                externalEventLayout.TriggerExecute();
            }
            else
            {
                // The cast assumes every list item is a UnitTypeSum.
                UnitTypeSum unitTypeSum = LB_HouseType.SelectedItem as UnitTypeSum;
                this.cmd.unit = unitTypeSum;
                // Only the first unit type supplies the level and the returned unit type. With a
                // null or empty list, cmd.unit is already updated while level and unitTypeReturn
                // stay from the previous selection, so they can belong to different units.
                if (unitTypeSum.unitTypes != null && unitTypeSum.unitTypes.Count > 0)
                {
                    this.cmd.level= unitTypeSum.unitTypes[0].level;
                    this.cmd.unitTypeReturn = unitTypeSum.unitTypes[0];
                }
                // Both branches end by queuing Jump, so it runs after every selection change once
                // the handler executes.
                externalEventLayout.ClearExecutedDelegate(); 
                externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
                {
                    cmd.Jump();
                });
                externalEventLayout.TriggerExecute();
            }

        }

        /// <summary>
        /// 设置污水立管
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The handler is shared by every control on the form, so its delegate is cleared and
            // replaced before triggering. The same three steps recur in each button handler below,
            // each naming one command method.
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.SewageRiser();
            });
            externalEventLayout.TriggerExecute();
        }

        /// <summary>
        /// 设置清扫口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.CreateAcleaningPort();
            });
            externalEventLayout.TriggerExecute();
        }
        /// <summary>
        /// 设置横支管布置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                // No arguments are passed. The command works from the unit, level and unit type
                // stored on it by the last list selection.
                cmd.WastewaterHorizontalPipe();
            });
            externalEventLayout.TriggerExecute();
        }

        /// <summary>
        /// 设置器具连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.ComponentConnection();
            });
            externalEventLayout.TriggerExecute();
        }
        /// <summary>
        /// 设置横立管连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hotGsPipes_Click(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.HorizontalRiserConnection();
            });
            externalEventLayout.TriggerExecute();
        }
        /// <summary>
        /// 设置检查口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                cmd.CreateCheckpointAndConnector();
            });
            externalEventLayout.TriggerExecute();
        }
        /// <summary>
        /// 管径判别
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                // Diameter checking likewise uses only the command's stored state, so it reflects
                // the last selected unit and whatever the earlier actions produced.
                cmd.Calculation();
            });
            externalEventLayout.TriggerExecute();
        }
        /// <summary>
        /// 生成地漏方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void foorDrain_Click(object sender, RoutedEventArgs e)
        {
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = new ExecutedDelegate(() =>
            {
                // The lambda captures the form's cmd field, so the command instance held when the
                // handler executes is the one that generates the floor drains.
                cmd.FloorDrainGeneration();
            });
            externalEventLayout.TriggerExecute();
        }
    }
}
