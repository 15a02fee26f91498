namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The work a window hands to Revit through an external event.</summary>
    public delegate void ExecutedDelegate();
}




