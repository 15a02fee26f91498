using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace ObnoRex.RevitCommon.ParentWindowHandle
{
    public static class ParentWPFOwner
    {
        /// <summary>Makes Revit's main window the owner of a WPF window, so it stays above Revit and closes with it.</summary>
        public static void SetWinOwner(this Window window)
        {
            new WindowInteropHelper(window).Owner = Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}



