namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>
    /// Runs work from a modeless window inside Revit: the window sets ExecutedDelegate and calls
    /// TriggerExecute, which raises the external event whose handler runs the delegate.
    /// </summary>
    public abstract class ExternalEventHandlerBase
    {
        public ExecutedDelegate ExecutedDelegate { get; set; }

        public void ClearExecutedDelegate() => ExecutedDelegate = null;

        public abstract void TriggerExecute();
    }
}
