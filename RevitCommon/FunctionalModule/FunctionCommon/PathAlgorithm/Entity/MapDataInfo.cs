using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>
    /// A plan grid for route search: Column x Row square cells of CellSize (feet) from Origin;
    /// a cell that a boundary line crosses is blocked.
    /// </summary>
    public class MapDataInfo
    {
        public XYZ Origin { get; set; }
        public double CellSize { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public bool[,] Blocked { get; set; }
    }
}

