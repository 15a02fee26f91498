namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>
    /// The base of the add-in's external-event handlers: a modeless window raises one to run its
    /// work inside Revit's API context.
    /// </summary>
    public abstract class ExternalEventHandlerBase
    {
    }
}
