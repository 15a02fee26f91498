using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTaskDialog
    {
        /// <summary>Shows a message in a dialog (the command's dialog keeps its title).</summary>
        public static TaskDialogResult Show(TaskDialog taskDialog, string message)
        {
            taskDialog.MainInstruction = message;
            return taskDialog.Show();
        }
    }
}
