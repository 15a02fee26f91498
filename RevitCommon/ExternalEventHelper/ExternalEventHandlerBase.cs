using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>
    /// The base of the add-in's external-event handlers: a modeless window raises one to run its
    /// work inside Revit's API context.
    /// </summary>
    public abstract class ExternalEventHandlerBase : IExternalEventHandler
    {
        /// <summary>The event that runs this handler, once registered.</summary>
        protected ExternalEvent ExternalEvent { get; set; }

        public abstract void Execute(UIApplication app);

        public abstract string GetName();
    }
}
