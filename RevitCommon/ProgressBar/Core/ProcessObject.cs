using System.Diagnostics;
using System.IO;

namespace ObnoRex.RevitCommon.ProgressBar.Core
{
    /// <summary>
    /// The outside progress window (a separate program): OpenProcess starts it at a screen point with a size,
    /// SendMsg hands it the text to show, CloseProcess ends it. Where the program is not installed nothing is shown.
    /// </summary>
    public static class ProcessObject
    {
        private static Process process;

        public static void OpenProcess(System.Drawing.Point location, int width, int height, string exePath)
        {
            if (!File.Exists(exePath)) return;
            process = Process.Start(new ProcessStartInfo(exePath, location.X + " " + location.Y + " " + width + " " + height)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
            });
        }

        /// <summary>Shows the message; progress is the percentage done, or -1 when unknown.</summary>
        public static void SendMsg(string message, int progress)
        {
            if (process == null || process.HasExited) return;
            process.StandardInput.WriteLine(progress + "|" + message);
        }

        /// <summary>The centre of the primary screen's working area, where the window is put; (0, 0) where there is no screen.</summary>
        public static System.Drawing.Point ScreenCentre()
        {
            try
            {
                var area = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                return new System.Drawing.Point(area.Width / 2, area.Height / 2);
            }
            catch (System.TypeInitializationException)
            {
                return new System.Drawing.Point(0, 0);
            }
        }

        public static void CloseProcess(int exitCode)
        {
            if (process == null) return;
            if (!process.HasExited) process.Kill();
            process = null;
        }
    }
}
