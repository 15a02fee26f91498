namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The work an ExternalEventUtil runs when its event is raised.</summary>
    public delegate void ExecutedDelegate();
}
