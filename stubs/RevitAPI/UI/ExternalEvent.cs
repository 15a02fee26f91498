// Stand-in for the Revit API (Autodesk.Revit.UI): ExternalEvent, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    /// <summary>
    /// An event a modeless window raises so that Revit runs its handler. Here there is no idle loop:
    /// Raise runs the handler at once, with the session of the last opened document.
    /// </summary>
    public class ExternalEvent
    {
        private readonly IExternalEventHandler handler;
        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        /// <summary>The session handed to handlers (the host's, set when it opens a document).</summary>
        internal static UIApplication Session;

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            handler.Execute(Session);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { }
    }
}
