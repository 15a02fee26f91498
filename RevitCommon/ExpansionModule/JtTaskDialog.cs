using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTaskDialog
    {
        /// <summary>Shows the message in the command's dialog.</summary>
        public static TaskDialogResult Show(TaskDialog dialog, string message)
        {
            dialog.MainInstruction = message;
            return dialog.Show();
        }
    }
}
