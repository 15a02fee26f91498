using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>
    /// An external-event handler that runs the work queued in ExecutedDelegate: a window clears it,
    /// sets its work, then triggers the event; Revit runs it in a valid API context.
    /// </summary>
    public abstract class ExternalEventHandlerBase : IExternalEventHandler
    {
        private ExternalEvent externalEvent;

        public ExecutedDelegate ExecutedDelegate { get; set; }

        /// <summary>Creates the Revit event this handler answers.</summary>
        public void RegisterEvent() => externalEvent = ExternalEvent.Create(this);

        public void ClearExecutedDelegate() => ExecutedDelegate = null;

        /// <summary>Raises the event (registering it first when that was not done).</summary>
        public ExternalEventRequest TriggerExecute()
        {
            if (externalEvent == null) RegisterEvent();
            return externalEvent.Raise();
        }

        public virtual void Execute(UIApplication app) => ExecutedDelegate?.Invoke();

        public abstract string GetName();
    }
}
