/*
 * One straight run of a route, held by its two end points; Length and Line are recomputed on every
 * read.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>One straight run of a route that SafePath found.</summary>
    public class AstirsLine
    {
        public AstirsLine(XYZ start, XYZ end)
        {
            Start = start;
            End = end;
        }

        public XYZ Start { get; set; }
        public XYZ End { get; set; }
        public double Length => Start.DistanceTo(End);
        /// <summary>
        /// Line.CreateBound throws for ends closer than Revit's short-curve tolerance.
        /// </summary>
        public Line Line => Line.CreateBound(Start, End);
        public AstirsLine() { }
    }
}

