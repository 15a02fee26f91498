using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>A handler of an external event, with the event that raises it.</summary>
    public abstract class ExternalEventHandlerBase : IExternalEventHandler
    {
        /// <summary>The event; null until RegisterEvent.</summary>
        public ExternalEvent ExternalEvent { get; protected set; }

        /// <summary>Creates the external event for this handler.</summary>
        public void RegisterEvent() => ExternalEvent = ExternalEvent.Create(this);

        /// <summary>Asks Revit to run the handler.</summary>
        public void TriggerExecute() => ExternalEvent.Raise();

        public abstract void Execute(UIApplication app);

        public virtual string GetName() => GetType().Name;
    }
}
