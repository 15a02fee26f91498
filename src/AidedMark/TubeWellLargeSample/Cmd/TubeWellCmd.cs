/*
 * Starts a Revit tool that prepares shared command state and then hands control to a modeless
 * window. DoWork loads families, keeps the command data, registers an external event, records the
 * active view's name and a fixed list of drawing scales, and runs the valve selection. It then
 * opens the form with this command and the event. The form does not block, so the command returns
 * Succeeded while the window stays open.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.RevitCommon.Utils;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Form;
using ObnoRex.RevitCommon.WindowsFormAPI.MassageBox;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Model;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Events;
using ObnoRex.ResidentialWaterMonomer.Adjustment;
using ObnoRex.RevitCommon.Configuration;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    [Transaction(TransactionMode.Manual)]
    public partial class TubeWellCmd : YjBaseCommand
    {
        private ExternalEventUtil eventLayoutFurniture;

        public ExternalCommandData CmdData { get => cmdData; }

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            LoadFamily();
            cmdData = commandData;

            eventLayoutFurniture = new ExternalEventUtil();
            eventLayoutFurniture.RegisterEvent();

            viewName = Doc.ActiveView.Name;
            // Seven scale choices, ordered from 1:5 to 1:500.
            ratios = new List<string> { "1:5", "1:10", "1:20", "1:50", "1:100", "1:200", "1:500" };
            SelectValve();


            var win = new LordFeaturesForm(this, eventLayoutFurniture);
            ParentWPFOwner.SetWinOwner(win);
            // Manual placement makes WPF use the Left and Top values below instead of choosing the
            // position itself.
            win.WindowStartupLocation = WindowStartupLocation.Manual;
            win.Left = 25;
            win.Top = 130;  //定位窗口位置
            win.Show();
            return Result.Succeeded;
        }
    }
}
