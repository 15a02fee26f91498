using System.Diagnostics;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon
{
    /// <summary>Times a command: Start, then Stop writes the elapsed time to the debug output.</summary>
    public static class StopWatchUtil
    {
        private static readonly Stopwatch watch = new Stopwatch();

        public static void Start() => watch.Restart();

        public static void Stop()
        {
            watch.Stop();
            Debug.WriteLine("耗时: " + watch.Elapsed.TotalSeconds + " s");
        }

        public static double ShowTime() => watch.Elapsed.TotalSeconds;
    }
}


