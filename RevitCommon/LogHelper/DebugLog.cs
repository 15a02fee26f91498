/*
 * Writes leveled log lines to one file per log name under the temp folder: the constructor fixes
 * the file path and creates its folder, then Debug and Error each append one timestamped line, and
 * empty or null messages are skipped.
 */
using System;
using System.IO;
using System.Text;

namespace ObnoRex.RevitCommon.LogHelper
{
    /// <summary>
    /// A named log: each entry is a dated line appended to
    /// %TEMP%/ObnoRex/Log/&lt;product&gt;/&lt;name&gt;.log.
    /// </summary>
    public class DebugLog
    {
        public DebugLog(string name) : this(name, SoftWareType.Revit) { }

        public DebugLog(string name, SoftWareType softWareType)
        {
            var folder = Path.Combine(Path.GetTempPath(), "ObnoRex", "Log", softWareType.Name);
            // The folder must exist before any write, because AppendAllText creates a missing file
            // but not a missing folder.
            Directory.CreateDirectory(folder);
            FilePath = Path.Combine(folder, name + ".log");
        }

        public string FilePath { get; }

        public void Debug(string message) => Write("DEBUG", message);

        public void Error(string message) => Write("ERROR", message);

        public void Error(Exception exception) => Write("ERROR", exception.ToString());

        private void Write(string level, string message)
        {
            if (string.IsNullOrEmpty(message)) return;
            File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + message + Environment.NewLine, Encoding.UTF8);
        }
    }
}
