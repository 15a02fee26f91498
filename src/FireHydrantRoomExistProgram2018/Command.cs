/*
 * Revit external command that forwards to CommandEvent.Command_XHXF_5_9Event, using manual
 * transactions, and returns its Result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace FireHydrantRoomExistProgram2018
{
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return CommandEvent.Command_XHXF_5_9Event(commandData, ref message);
        }
    }
}
