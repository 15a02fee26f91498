using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>
    /// An external event handler that runs the delegate a modeless window sets: the window clears
    /// the old delegate, sets the new one and triggers; Revit then runs it with the API available.
    /// </summary>
    public abstract class ExternalEventHandlerBase : IExternalEventHandler
    {
        private ExternalEvent externalEvent;

        public Document Document { get; set; }

        public ExecutedDelegate ExecutedDelegate { get; set; }

        public void ClearExecutedDelegate() => ExecutedDelegate = null;

        /// <summary>Creates the Revit external event that runs this handler.</summary>
        public void RegisterEvent()
        {
            if (externalEvent == null) externalEvent = ExternalEvent.Create(this);
        }

        /// <summary>Asks Revit to run the delegate.</summary>
        public void TriggerExecute()
        {
            RegisterEvent();
            externalEvent.Raise();
        }

        public virtual void Execute(UIApplication app)
        {
            ExecutedDelegate?.Invoke();
        }

        public virtual string GetName() => GetType().Name;
    }
}
