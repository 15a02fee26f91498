using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>
    /// Runs the work a modeless window sets in ExecutedDelegate in Revit's API context: the window
    /// sets the delegate and calls TriggerExecute, which raises the external event made by
    /// RegisterEvent; Revit then calls Execute, which runs the delegate.
    /// </summary>
    public abstract class ExternalEventHandlerBase : IExternalEventHandler
    {
        private ExternalEvent externalEvent;

        public ExecutedDelegate ExecutedDelegate { get; set; }

        /// <summary>Makes the external event (done in the command, in the API context).</summary>
        public void RegisterEvent()
        {
            externalEvent = ExternalEvent.Create(this);
            ExternalEvent = externalEvent;
        }

        public void ClearExecutedDelegate()
        {
            ExecutedDelegate = null;
        }

        /// <summary>Asks Revit to run the delegate.</summary>
        public void TriggerExecute()
        {
            if (externalEvent == null) RegisterEvent();
            externalEvent.Raise();
        }

        /// <summary>Sets the work to run, in place of the one set before, and asks Revit to run it.</summary>
        public void TriggerExecute(ExecutedDelegate work)
        {
            ClearExecutedDelegate();
            ExecutedDelegate = work;
            TriggerExecute();
        }

        public virtual void Execute(UIApplication app)
        {
            ExecutedDelegate?.Invoke();
        }

        public abstract string GetName();

        public Document Document { get; set; }
        /// <summary>The event; null until RegisterEvent.</summary>
        public ExternalEvent ExternalEvent { get; protected set; }
    }
}





