using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>One cell of a route map: its centre (Real) and whether a pipe may pass it (IsWalk). A cell reads as its IsWalk.</summary>
    public class PointGroup
    {
        public bool IsWalk { get; set; }
        public XYZ Real { get; set; }

        public static implicit operator bool(PointGroup cell) => cell != null && cell.IsWalk;
    }
}
