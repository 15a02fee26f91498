namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The work a window hands to the external event.</summary>
    public delegate void ExecutedDelegate();
}
