namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>Data a window hands to its external-event handler.</summary>
    public class BimTempData
    {
    }
}
