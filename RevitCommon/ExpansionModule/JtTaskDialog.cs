using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTaskDialog
    {
        /// <summary>Shows the text in the command's dialog.</summary>
        public static TaskDialogResult Show(TaskDialog taskDialog, string text)
        {
            taskDialog.MainInstruction = text;
            return taskDialog.Show();
        }
    }
}
