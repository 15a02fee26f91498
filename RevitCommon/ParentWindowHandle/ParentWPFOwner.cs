using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace ObnoRex.RevitCommon.ParentWindowHandle
{
    public static class ParentWPFOwner
    {
        /// <summary>Makes the host application's main window the owner of the window, so it stays in front of it.</summary>
        public static void SetWinOwner(this Window window)
        {
            new WindowInteropHelper(window).Owner = Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
