using System.Windows.Forms;

namespace ObnoRex.RevitCommon.Hook.ShortKey
{
    public static class PressKeys
    {
        /// <summary>Sends a key sequence (a Revit keyboard shortcut) to the active window.</summary>
        public static void Keys(string keys) => SendKeys.SendWait(keys);
    }
}
