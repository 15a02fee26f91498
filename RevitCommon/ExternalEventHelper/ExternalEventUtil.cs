using Autodesk.Revit.DB;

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

        // Document, ExecutedDelegate, ClearExecutedDelegate and Execute are the base class's: a
        // caller that holds the handler as ExternalEventHandlerBase sets the same delegate that runs.
        public BimTempData TempData { get; }

        public override string GetName() => "ExternalEventUtil";

        public ExternalEventUtil(Document document) { Document = document; }
    }
}


