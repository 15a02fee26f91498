using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The external event handler the windows use, optionally tied to the document they work on.</summary>
    public class ExternalEventUtil : ExternalEventHandlerBase
    {
        private readonly string name;

        public ExternalEventUtil() : this(null, null) { }

        public ExternalEventUtil(Document document) : this(document, null) { }

        public ExternalEventUtil(Document document, string name)
        {
            Document = document;
            this.name = name;
        }

        public Document Document { get; }

        public override string GetName() => name ?? "ExternalEventUtil";
    }
}
