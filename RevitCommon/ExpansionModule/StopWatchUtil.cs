using System.Diagnostics;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>One shared stopwatch that times a run: Start, Stop, and the seconds it took.</summary>
    public static class StopWatchUtil
    {
        private static readonly Stopwatch watch = new Stopwatch();

        public static void Start() => watch.Restart();

        public static void Stop() => watch.Stop();

        public static double ShowTime() => watch.Elapsed.TotalSeconds;
    }
}
