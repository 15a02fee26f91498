using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTaskDialog
    {
        /// <summary>Shows the message in the command's dialog.</summary>
        public static TaskDialogResult Show(TaskDialog taskDialog, string message)
        {
            taskDialog.MainInstruction = message;
            return taskDialog.Show();
        }
    }
}
