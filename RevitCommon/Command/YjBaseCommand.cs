using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.Command
{
    /// <summary>
    /// The base of the add-in's commands. Execute keeps what Revit hands in (the command data, the
    /// application, the active document and its UI document) in static members, so the command and
    /// the helpers it calls can reach them, then runs DoWork and returns its result.
    /// </summary>
    public abstract class YjBaseCommand : IExternalCommand
    {
        public static ExternalCommandData commandData { get; private set; }
        public static UIApplication UIApp { get; private set; }
        public static UIDocument UIDoc { get; private set; }
        public static Document Doc { get; private set; }

        /// <summary>The dialog the command's messages are shown in.</summary>
        public static TaskDialog TaskDialog { get; private set; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            YjBaseCommand.commandData = commandData;
            UIApp = commandData.Application;
            UIDoc = UIApp.ActiveUIDocument;
            Doc = UIDoc.Document;
            TaskDialog = new TaskDialog("提示");
            return DoWork(commandData, ref message, elements);
        }

        public abstract Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
