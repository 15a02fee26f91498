// Stand-in for the Revit API (Autodesk.Revit.UI): UIApplication, plain, for running the add-in outside Revit.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>The session with its user interface; the host opens one model and makes it active.</summary>
    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }

        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName));
            ExternalEvent.Session = this;
            ActiveUIDocument.Application = this;
            return ActiveUIDocument;
        }

        /// <summary>Asks Revit to run one of its commands once the add-in returns; here it writes which.</summary>
        public void PostCommand(RevitCommandId commandId) => System.Console.WriteLine("[PostCommand] " + commandId.Name);

    }
}


