using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTaskDialog
    {
        /// <summary>Shows the text in the dialog (as its main content); nothing when the text is empty.</summary>
        public static TaskDialogResult Show(TaskDialog dialog, string text)
        {
            if (string.IsNullOrEmpty(text)) return TaskDialogResult.None;
            dialog.MainContent = text;
            return dialog.Show();
        }
    }
}
