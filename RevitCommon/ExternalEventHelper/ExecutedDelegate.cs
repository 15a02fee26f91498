namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The work a window queues on an external event handler.</summary>
    public delegate void ExecutedDelegate();
}
