/*
 * Code-behind for a window that lets the user pick a floor or floor group and then starts hydrant
 * placement. typeCmd picks the source: 1 lists above-ground partitions from an
 * AutoPlaceFireHydrantCmd, any other value lists below-ground ones from a BasemenFireHydrantCmd.
 * On load, each listed entry is mapped to a level and its nearby plan view, and changing the
 * selection makes that plan Revit's active view. The button copies the document and mode onto
 * SaveFireHydrantInfo, points the external event at its IsOk and triggers it before closing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.form
{
    /// <summary>
    /// AutoPlaceFireHydrantForm.xaml 的交互逻辑
    /// </summary>
    public partial class AutoPlaceFireHydrantForm
    {
        /// <summary>
        /// Kept so floors_SelectionChanged can set the active view through the UI application.
        /// </summary>
        ExternalCommandData commandData = null;
        Autodesk.Revit.DB.Document Doc = null;

        /// <summary>
        /// The form itself does not place anything; it only sets this handler's delegate and
        /// triggers it.
        /// </summary>
        ExternalEventHandlerBase externalEvent = null;
        SaveFireHydrantInfo cmd = null;
        /// <summary>
        /// 1 means above-ground floors from autoPlaceFireHydrantCmd; any other value means basement
        /// floors from basemenFireHydrantCmd. It is also forwarded to cmd on click.
        /// </summary>
        public int typeCmd;
        AutoPlaceFireHydrantCmd autoPlaceFireHydrantCmd = null;
        BasemenFireHydrantCmd basemenFireHydrantCmd = null;

        /// <summary>
        /// key  层镜像 value 对应层镜像下的[层Level字典[层Level, 附近层ViewPlan]
        /// </summary>
        Dictionary<string, Dictionary<Autodesk.Revit.DB.Level, ViewPlan>> keyValuePairs1
            = new Dictionary<string, Dictionary<Autodesk.Revit.DB.Level, ViewPlan>>() { };
        public AutoPlaceFireHydrantForm(ExternalCommandData _commandData, ExternalEventHandlerBase _externalEventLayout, SaveFireHydrantInfo saveFireHydrantInfo, int typeCmd)
        {
            InitializeComponent();
            commandData = _commandData;
            Doc = _commandData.Application.ActiveUIDocument.Document;
            cmd = saveFireHydrantInfo;
            externalEvent = _externalEventLayout;
            this.typeCmd = typeCmd;
        }

        /// <summary>
        /// Pair with typeCmd 1: Window_Loaded reads levelPartition from this command.
        /// </summary>
        public AutoPlaceFireHydrantForm(ExternalCommandData _commandData, ExternalEventHandlerBase _externalEventLayout, SaveFireHydrantInfo saveFireHydrantInfo, int typeCmd, AutoPlaceFireHydrantCmd _autoPlaceFireHydrantCmd)
        {
            InitializeComponent();
            commandData = _commandData;
            Doc = _commandData.Application.ActiveUIDocument.Document;
            cmd = saveFireHydrantInfo;
            externalEvent = _externalEventLayout;
            this.typeCmd = typeCmd;
            autoPlaceFireHydrantCmd = _autoPlaceFireHydrantCmd;
        }

        /// <summary>
        /// Pair with any typeCmd other than 1: Window_Loaded reads keyValuePairs from this command.
        /// </summary>
        public AutoPlaceFireHydrantForm(ExternalCommandData _commandData, ExternalEventHandlerBase _externalEventLayout, SaveFireHydrantInfo saveFireHydrantInfo, int typeCmd, BasemenFireHydrantCmd _basemenFireHydrantCmd)
        {
            InitializeComponent();
            commandData = _commandData;
            Doc = _commandData.Application.ActiveUIDocument.Document;
            cmd = saveFireHydrantInfo;
            externalEvent = _externalEventLayout;
            this.typeCmd = typeCmd;
            this.basemenFireHydrantCmd = _basemenFireHydrantCmd;
        }

        /// <summary>
        /// 放置消火栓
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            // cmd carries the document and mode to the delegate, so both are set before the
            // trigger.
            cmd.Doc = Doc;
            cmd.typeCmd = typeCmd;
            externalEvent.ExecutedDelegate = new ExecutedDelegate(cmd.IsOk);
            externalEvent.TriggerExecute();
            Close();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                List<string> listString = new List<string>();
                // Counts plain floors added before the first multi-level group. For example,
                // floors A and B followed by group G give index 2, which is G's position; if a
                // group comes first, index 0 selects it.
                int selectIndex = 0; //下拉框显示的选项索引
                //地上或地下
                if (typeCmd == 1)
                {
                    var levelPartition = autoPlaceFireHydrantCmd.levelPartition;
                    //人防选项默认值 false 没有人防房间 否则true
                    var isNull = false;
                    foreach (var keyValuePair in levelPartition)
                    {
                        //地下层 跳过
                        if (keyValuePair.Value.First().Elevation < 0)
                        {
                            continue;
                        }
                        //如果不是人防 则层镜像下的层只有一层
                        if (keyValuePair.Value.Count == 1)
                        {
                            //获取附近平面视图
                            var viewPlan = JtElement.GetViewPlan(keyValuePair.Value.First(), AutoPlaceFireHydrantCmd.document, null, "建筑建模平面", null);
                            if (null != viewPlan)
                            {
                                if (!isNull) selectIndex++;
                                listString.Add(keyValuePair.Key);
                                var levelPlan = new Dictionary<Autodesk.Revit.DB.Level, Autodesk.Revit.DB.ViewPlan>() { };
                                levelPlan.Add(keyValuePair.Value.First(), viewPlan);
                                keyValuePairs1.Add(keyValuePair.Key, levelPlan);
                            }
                        }
                        else
                        {
                            isNull = true;
                            // Multi-level groups are shown as first level name, then ~, then last
                            // level name. For example, levels 3F to 10F give "3F~10F". Only the
                            // first level's plan is stored for the group.
                            var key = keyValuePair.Value.First().Name + "~" + keyValuePair.Value.Last().Name;
                            listString.Add(key);
                            //获取附近平面视图
                            var viewPlan = JtElement.GetViewPlan(keyValuePair.Value.First(), AutoPlaceFireHydrantCmd.document, null, "建筑建模平面", null);
                            var levelPlan = new Dictionary<Autodesk.Revit.DB.Level, Autodesk.Revit.DB.ViewPlan>() { };
                            levelPlan.Add(keyValuePair.Value.First(), viewPlan);
                            // The label is in the list even when no view is found, but it is
                            // mapped only when one is, so selecting an unmapped label leaves the
                            // active view unchanged.
                            if (null != viewPlan) keyValuePairs1.Add(key, levelPlan);
                        }
                    }
                }
                else//地下选中的条目逻辑
                {
                    var levelPartition = basemenFireHydrantCmd.keyValuePairs;
                    foreach (var keyValuePair in levelPartition)
                    {
                        //地上层 跳过
                        if (keyValuePair.Value.First().Elevation >= 0)
                        {
                            continue;
                        }
                        //获取附近平面视图
                        var viewPlan = JtElement.GetViewPlan(keyValuePair.Value.First(), basemenFireHydrantCmd.document, null, "建筑建模平面", null);
                        if (null != viewPlan)
                        {
                            listString.Add(keyValuePair.Key);
                            var levelPlan = new Dictionary<Autodesk.Revit.DB.Level, Autodesk.Revit.DB.ViewPlan>() { };
                            levelPlan.Add(keyValuePair.Value.First(), viewPlan);
                            keyValuePairs1.Add(keyValuePair.Key, levelPlan);
                        }
                    }
                    // Reversed so the entries run opposite to partition order: B1, B2, B3 becomes
                    // B3, B2, B1. selectIndex stays 0 here, so the last partition added is
                    // preselected.
                    listString.Reverse();
                }

                floors.ItemsSource = listString;
                // When this picks an item, WPF raises floors_SelectionChanged, so the preselected
                // floor's plan becomes the active view.
                floors.SelectedIndex = selectIndex;
            }
            catch (Exception exception)
            {
                // Any failure while building the list is shown to the user. If it happens before
                // ItemsSource is set, the drop-down stays empty.
                JtException.ShowExceptionMessage(exception);
            }

        }


        private void floors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is one of the display strings built in Window_Loaded, so it is compared
            // against the keyValuePairs1 keys.
            var levelRangeStr = floors.SelectedItem.ToString();
            foreach (var keyValuePair1 in keyValuePairs1)
            {
                if (levelRangeStr.Equals(keyValuePair1.Key))
                {
                    // Each map value holds exactly one level-plan pair, so First().Value is that
                    // entry's plan view.
                    commandData.Application.ActiveUIDocument.ActiveView = keyValuePair1.Value.First().Value;
                    return;
                }
            }

        }
    }
}
