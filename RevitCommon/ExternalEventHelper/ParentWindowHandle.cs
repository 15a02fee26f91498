using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>Makes the add-in's windows children of Revit's main window, so they stay over it.</summary>
    public class ParentWindowHandle
    {
        public static ParentWindowHandle ParentWPFOwner { get; } = new ParentWindowHandle();

        /// <summary>Sets the window's owner to the main window of the process it runs in.</summary>
        public void SetWinOwner(Window window)
        {
            new WindowInteropHelper(window).Owner = Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
