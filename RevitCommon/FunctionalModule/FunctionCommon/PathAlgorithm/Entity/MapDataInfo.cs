using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>
    /// The grid a route is searched on: Column x Row square cells of side Step (feet) from Origin (the
    /// lower-left corner) at height Z. PointGroups[column, row] is the cell, free (IsWalk) where a pipe may pass.
    /// </summary>
    public class MapDataInfo
    {
        public XYZ Origin { get; set; }
        public double Step { get; set; }
        public double Z { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public PointGroup[,] PointGroups { get; set; }

        /// <summary>The centre of a cell.</summary>
        public XYZ GetPoint(int column, int row) => new XYZ(Origin.X + (column + 0.5) * Step, Origin.Y + (row + 0.5) * Step, Z);

        /// <summary>The cell a point falls in, clamped to the grid.</summary>
        public void GetCell(XYZ point, out int column, out int row)
        {
            column = Math.Min(Column - 1, Math.Max(0, (int)Math.Floor((point.X - Origin.X) / Step)));
            row = Math.Min(Row - 1, Math.Max(0, (int)Math.Floor((point.Y - Origin.Y) / Step)));
        }

        public bool IsFree(int column, int row) => column >= 0 && row >= 0 && column < Column && row < Row && PointGroups[column, row];

        /// <summary>Makes the cell free or blocked (a new cell at its centre).</summary>
        public void SetFree(int column, int row, bool free) => PointGroups[column, row] = new PointGroup { IsWalk = free, Real = GetPoint(column, row) };
        /// <summary>The plan (UV) points of the A* grid, when the caller keeps them; null on a map not yet built.</summary>
        public UV[,] AstairUVs { get; set; }
    }
}
