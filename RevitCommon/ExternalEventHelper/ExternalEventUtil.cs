using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The external event handler the windows use, optionally tied to the document they work on and its data.</summary>
    public class ExternalEventUtil : ExternalEventHandlerBase
    {
        public ExternalEventUtil() : this(null) { }

        public ExternalEventUtil(Document document, BimTempData tempData = null)
        {
            Document = document;
            TempData = tempData;
        }

        public Document Document { get; }
        public BimTempData TempData { get; }

        public override string GetName() => "ExternalEventUtil";

        public ExternalEventUtil(Document document) { Document = document; }
        public ExecutedDelegate ExecutedDelegate { get; set; }

        public void ClearExecutedDelegate() => ExecutedDelegate = null;

        public override void Execute(UIApplication app) => ExecutedDelegate?.Invoke();


    }
}


