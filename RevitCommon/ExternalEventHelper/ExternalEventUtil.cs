using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The handler the windows share; optionally bound to a document and a first delegate.</summary>
    public class ExternalEventUtil : ExternalEventHandlerBase
    {
        public ExternalEventUtil() { }

        public ExternalEventUtil(Document document) { Document = document; }

        public ExternalEventUtil(Document document, ExecutedDelegate executedDelegate)
        {
            Document = document;
            ExecutedDelegate = executedDelegate;
        }
    }
}
