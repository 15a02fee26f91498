namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.FireCoverage.Entity
{
    /// <summary>
    /// What one hydrant covers (mm): the hose's length, and the reach of its water jet. A point
    /// is covered when the hose, laid along the walking route, and then the jet reach it.
    /// </summary>
    public class CoverData
    {
        public CoverData(double hoseLength, double jetLength)
        {
            HoseLength = hoseLength;
            JetLength = jetLength;
        }

        public double HoseLength { get; set; }

        public double JetLength { get; set; }
    }
}
