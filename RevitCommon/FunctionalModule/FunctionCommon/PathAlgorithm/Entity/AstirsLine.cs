using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>One straight stretch of a found route.</summary>
    public class AstirsLine
    {
        public AstirsLine() { }
        public AstirsLine(XYZ start, XYZ end) { Start = start; End = end; }

        public XYZ Start { get; set; }
        public XYZ End { get; set; }
    }
}

