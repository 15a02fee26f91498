using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>One straight leg of a route found on the search grid.</summary>
    public class AstirsLine
    {
        public AstirsLine() { }

        public AstirsLine(XYZ start, XYZ end)
        {
            Start = start;
            End = end;
        }

        public XYZ Start { get; set; }

        public XYZ End { get; set; }

        public double Length => Start.DistanceTo(End);
    }
}
