using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The general external-event handler for a document, with the data handed to it.</summary>
    public class ExternalEventUtil : ExternalEventHandlerBase
    {
        public Document Document { get; }
        public BimTempData TempData { get; }

        public ExternalEventUtil() { }

        public ExternalEventUtil(Document document, BimTempData tempData = null)
        {
            Document = document;
            TempData = tempData;
        }

        /// <summary>Creates the external event that runs this handler.</summary>
        public void RegisterEvent() => ExternalEvent = ExternalEvent.Create(this);

        public override void Execute(UIApplication app) { }

        public override string GetName() => nameof(ExternalEventUtil);
    }
}
