using System.Diagnostics;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon
{
    /// <summary>Times a step of a command: Start, then Stop gives the elapsed time.</summary>
    public static class StopWatchUtil
    {
        private static readonly Stopwatch watch = new Stopwatch();

        public static void Start() => watch.Restart();

        public static System.TimeSpan Stop()
        {
            watch.Stop();
            return watch.Elapsed;
        }
    }
}
