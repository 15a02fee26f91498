using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>
    /// A plan cut into square cells for path finding: the corner of cell (0, 0), the cell size
    /// (feet), and which cells are blocked ([column, row]).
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
