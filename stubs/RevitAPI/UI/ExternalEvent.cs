// Stand-in for the Revit API (Autodesk.Revit.UI): ExternalEvent, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    /// <summary>
    /// An event a modeless window raises to have its handler run with the API. Outside Revit there
    /// is no idle loop to wait for: Raise runs the handler at once, on the session's UIApplication.
    /// </summary>
    public class ExternalEvent
    {
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public bool IsPending => false;

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            handler.Execute(UIApplication.Current);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { }
    }
}
