// Stand-in for the Revit API (Autodesk.Revit.UI): ExternalEvent, plain, for running the add-in outside Revit.
using System;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// An event a modeless window raises to have its handler run in Revit's API context. Outside
    /// Revit nothing else runs at the same time, so Raise runs the handler at once, with the session
    /// the host opened last.
    /// </summary>
    public class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public bool IsPending => false;

        public ExternalEventRequest Raise()
        {
            handler.Execute(UIApplication.Current);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { }
    }
}


