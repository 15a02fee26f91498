namespace ObnoRex.RevitCommon.FunctionalModule.Wpf
{
    /// <summary>The WPF event helpers; the add-in imports them with using static and calls none yet.</summary>
    public static class WPFEvent
    {
    }
}
