using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The add-in's external-event handler, optionally tied to the document it works on.</summary>
    public class ExternalEventUtil : ExternalEventHandlerBase
    {
        public ExternalEventUtil() { }

        public ExternalEventUtil(Document document) : this(document, null) { }

        public ExternalEventUtil(Document document, string name)
        {
            Document = document;
            Name = name;
        }

        public Document Document { get; }

        public string Name { get; }

        public override string GetName() => Name ?? nameof(ExternalEventUtil);
    }
}
