using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>One straight run of a found path.</summary>
    public class AstirsLine
    {
        public XYZ Start { get; set; }
        public XYZ End { get; set; }
    }
}
