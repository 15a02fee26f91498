using System;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtException
    {
        /// <summary>The message of an exception and of its inner exceptions, with where it was thrown.</summary>
        public static string ExceptionMessage(this Exception exception)
        {
            var text = "";
            for (var e = exception; e != null; e = e.InnerException) text += e.GetType().Name + ": " + e.Message + Environment.NewLine;
            return text + exception.StackTrace;
        }

        /// <summary>Shows an exception to the user in a dialog.</summary>
        public static void ShowExceptionMessage(this Exception exception, string title = null)
        {
            TaskDialog.Show(title ?? "错误", exception.ExceptionMessage());
        }

        /// <summary>The exception's message as ExceptionMessage gives it, headed by a note (none when null).</summary>
        public static string ExceptionMessage(this Exception exception, string note) =>
            (string.IsNullOrEmpty(note) ? "" : note + Environment.NewLine) + exception.ExceptionMessage();
    }
}






