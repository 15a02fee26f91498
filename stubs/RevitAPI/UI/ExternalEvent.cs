// Stand-in for the Revit API (Autodesk.Revit.UI): ExternalEvent, plain, for running the add-in outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// An event a modeless window raises; Revit runs its handler later, once the command has
    /// returned. Raise queues the event; the host drains the queue after the command (RunPending).
    /// </summary>
    public class ExternalEvent
    {
        private readonly IExternalEventHandler handler;

        /// <summary>The raised events that have not run yet, in the order raised.</summary>
        public static Queue<ExternalEvent> Raised { get; } = new Queue<ExternalEvent>();

        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public bool IsPending => Raised.Contains(this);

        public ExternalEventRequest Raise()
        {
            if (IsPending) return ExternalEventRequest.Pending;
            Raised.Enqueue(this);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { }

        /// <summary>Runs the raised events as Revit does when it is idle; returns how many ran.</summary>
        public static int RunPending(UIApplication app)
        {
            int count = 0;
            while (Raised.Count > 0)
            {
                Raised.Dequeue().handler.Execute(app);
                count++;
            }
            return count;
        }

        /// <summary>The session handed to handlers (the host's, set when it opens a document).</summary>
        internal static UIApplication Session;
    }
}

