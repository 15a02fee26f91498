using System.Collections.Generic;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>A route found between two point groups, as its legs.</summary>
    public class PointGroupResultData
    {
        public List<AstirsLine> AstirsLines { get; set; } = new List<AstirsLine>();
    }
}
