// Stand-in for the Revit API (Autodesk.Revit.UI): ExternalEvent, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    /// <summary>An event a modeless window raises so that its handler runs in the API context.</summary>
    public class ExternalEvent
    {
        private readonly IExternalEventHandler handler;
        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);
    }
}
