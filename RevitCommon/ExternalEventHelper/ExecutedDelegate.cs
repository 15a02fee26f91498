namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>Work a window hands to Revit, run when the external event is raised.</summary>
    public delegate void ExecutedDelegate();
}
