/*
 * Revit external command that passes the command data and message straight to
 * CommandEvent.FireHydrantRoomArrangementEvent and returns its Result.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.ExcelTableSet.ExcelEntity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System.Windows;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.Widgets;

namespace FireHydrantRoomArrangementProgram2018
{
    /// <summary>
    /// With TransactionMode.Manual, Revit opens no transaction for the command, so the called event
    /// code must open its own before changing the model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return CommandEvent.FireHydrantRoomArrangementEvent(commandData, ref message);
        }
    }
}
