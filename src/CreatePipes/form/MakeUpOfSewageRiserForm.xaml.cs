/*
 * Asks the user how to handle a sewage riser. Two buttons record a choice and close the window,
 * and the closing handler turns that choice into a queued call to the riser command. "Enlarge"
 * sets the diameter flag and "Increase" sets the vent riser flag. MainMethodOfSewageRiser is then
 * queued on the shared external event handler with the rooms given at construction. Closing the
 * window any other way leaves judgment empty, so nothing is queued.
 */
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.form;
using ObnoRex.RevitCommon.AdditayoryModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.DrawBuildingData;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.form
{
    /// <summary>
    /// MakeUpOfSewageRiserForm.xaml 的交互逻辑
    /// </summary>
    public partial class MakeUpOfSewageRiserForm : Window
    {
        SewageVentRiserCmd sewageVentRiserCmd = null;
        ExternalEventHandlerBase external = null;
        ExternalCommandData commandData;

        /// <summary>
        /// 能不能增大
        /// </summary>
        public bool isNeed;
        /// <summary>
        /// 是否增大管径
        /// </summary>
        public bool isIncreaseDiameter;
        /// <summary>
        /// 基准实体
        /// </summary>
        public ReferenceEntity referenceEntity;

        /// <summary>
        /// 生成水管参数确定加里是否有透气管
        /// </summary>
        public bool isThereTubeWell;
        /// <summary>
        /// 判断用户是否增大或者增加通气立管
        /// </summary>
        public string judgment = "";

        /// <summary>
        /// 生成套管的房间
        /// </summary>
        public List<Room> Rooms;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="sewageVentRiserCmd"></param>
        /// <param name="external"></param>
        /// <param name="commandData"></param>
        /// <param name="rooms"></param>
        public MakeUpOfSewageRiserForm(SewageVentRiserCmd sewageVentRiserCmd, ExternalEventHandlerBase external, ExternalCommandData commandData, List<Room> rooms)
        {
            InitializeComponent();
            this.sewageVentRiserCmd = sewageVentRiserCmd;
            this.external = external;
            this.commandData = commandData;
            this.Rooms = rooms;

        }
        /// <summary>
        /// 增大管径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The choice must be stored before Close, because Window_Closing reads it during that
            // call.
            judgment = "Enlarge";
            this.Close();

        }
        /// <summary>
        /// 增加通气立管
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            judgment = "Increase";
            this.Close();
        }
        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only the two exact strings set by the buttons trigger work; the initial empty string
            // falls through both branches.
            if (judgment == "Enlarge")
            {
                // The flag stays true on this instance afterwards. The other flag passes whatever
                // value the caller put in the public field, false by default.
                this.isIncreaseDiameter = true;
                this.external.ClearExecutedDelegate();
                this.external.ExecutedDelegate = new ExecutedDelegate(() =>
                {
                    // The lambda reads Rooms and both flags when the handler executes, not when it
                    // is queued. The three out results are discarded, and the last argument is
                    // true in both branches.
                    this.sewageVentRiserCmd.MainMethodOfSewageRiser(Rooms, this.isIncreaseDiameter, isNeed, out _, out _, out _, true);
                });
                this.external.TriggerExecute();
            }
            else if(judgment== "Increase")
            {
                // Mirrors the Enlarge branch with isNeed set instead. If the caller had already
                // set isIncreaseDiameter, both flags are passed as true.
                this.isNeed = true;
                this.external.ClearExecutedDelegate();
                this.external.ExecutedDelegate = new ExecutedDelegate(() =>
                {
                    this.sewageVentRiserCmd.MainMethodOfSewageRiser(Rooms, isIncreaseDiameter, this.isNeed, out _, out _, out _, true);
                });
                this.external.TriggerExecute();
            }
        }
    }
}
