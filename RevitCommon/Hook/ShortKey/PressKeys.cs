using System.Windows.Forms;

namespace ObnoRex.RevitCommon.Hook.ShortKey
{
    public static class PressKeys
    {
        /// <summary>Sends a key sequence (a Revit keyboard shortcut) to Revit's main window; a session without one has nothing to press it in.</summary>
        public static void Keys(string keys)
        {
            if (System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle == System.IntPtr.Zero) return;
            SendKeys.SendWait(keys);
        }
    }
}
