namespace ObnoRex.RevitCommon.FrameworkModule.JtRevit
{
    /// <summary>
    /// How a line of a set meets the others (see JtLine.GetTypeLines): 递增 a line with one free end (a spur
    /// that goes on from the set), 递减 one with both ends free (standing alone).
    /// </summary>
    public static class ConnectType
    {
        public static string 递增 => "递增";
        public static string 递减 => "递减";
    }
}
