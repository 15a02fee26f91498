using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTaskDialog
    {
        /// <summary>Shows a message in the given dialog (the command's own, titled "提示").</summary>
        public static TaskDialogResult Show(this TaskDialog taskDialog, string message)
        {
            taskDialog.MainContent = message;
            return taskDialog.Show();
        }
    }
}








