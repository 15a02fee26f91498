using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObnoRex.RevitApplication.Util
{
    public static class SysPathUtil
    {
        /// <summary>
        /// Puts folders in front of this process's PATH (once each), so native libraries in them
        /// are found when they are loaded.
        /// </summary>
        public static void AddEnvironmentPaths(List<string> paths)
        {
            var current = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Where(p => p.Length > 0).ToList();
            var added = paths.Where(p => !current.Contains(p, StringComparer.OrdinalIgnoreCase)).Distinct().ToList();
            Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator.ToString(), added.Concat(current)));
        }
    }
}
