using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>
    /// An external event whose work is a delegate: a modeless window sets ExecutedDelegate and
    /// calls TriggerExecute; Revit then runs the delegate where the model may be changed.
    /// </summary>
    public class ExternalEventUtil : ExternalEventHandlerBase
    {
        public ExecutedDelegate ExecutedDelegate { get; set; }

        public void ClearExecutedDelegate() => ExecutedDelegate = null;

        public override void Execute(UIApplication app) => ExecutedDelegate?.Invoke();
    }
}
