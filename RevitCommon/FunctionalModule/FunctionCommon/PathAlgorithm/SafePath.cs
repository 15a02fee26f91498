using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm
{
    /// <summary>Route search in plan: a grid of cells blocked by boundary lines, and A* over it.</summary>
    public static class SafePath
    {
        /// <summary>
        /// The grid over the lines' extent (one cell of margin) with cells of cellSize (mm); cells a
        /// line passes through are blocked, except the one holding point when one is given.
        /// </summary>
        public static MapDataInfo GetMapData(Document document, ViewPlan viewPlan, List<Curve> curves, double cellSize, XYZ point = null)
        {
            double size = cellSize.MmToFoot();
            var pts = curves.SelectMany(c => c.Tessellate()).ToList();
            double x0 = pts.Min(p => p.X) - size, y0 = pts.Min(p => p.Y) - size, x1 = pts.Max(p => p.X) + size, y1 = pts.Max(p => p.Y) + size;
            var map = new MapDataInfo
            {
                Origin = new XYZ(x0, y0, 0), CellSize = size,
                Column = (int)Math.Ceiling((x1 - x0) / size), Row = (int)Math.Ceiling((y1 - y0) / size)
            };
            map.Blocked = new bool[map.Column, map.Row];
            foreach (var c in curves)
            {
                var ps = c.Tessellate();
                for (int k = 0; k < ps.Count - 1; k++)
                {
                    double len = ps[k].UniteZ(0).DistanceTo(ps[k + 1].UniteZ(0));
                    int steps = Math.Max(1, (int)Math.Ceiling(len / (size / 4)));
                    for (int s = 0; s <= steps; s++)
                    {
                        var p = ps[k] + (ps[k + 1] - ps[k]) * ((double)s / steps);
                        var (i, j) = Cell(map, p);
                        if (i >= 0 && j >= 0 && i < map.Column && j < map.Row) map.Blocked[i, j] = true;
                    }
                }
            }
            if (point != null)
            {
                var (i, j) = Cell(map, point);
                if (i >= 0 && j >= 0 && i < map.Column && j < map.Row) map.Blocked[i, j] = false;
            }
            return map;
        }

        /// <summary>
        /// The shortest route (4-way moves) from the start cell to the end cell through free cells,
        /// as straight stretches between cell centres at the start's height; null when there is none.
        /// </summary>
        public static List<AstirsLine> GetPath(Document document, XYZ start, XYZ end, MapDataInfo map, double cellSize)
        {
            var s = Cell(map, start);
            var e = Cell(map, end);
            if (!Inside(map, s) || !Inside(map, e)) return null;
            var open = new SortedSet<(double f, int i, int j)>();
            var g = new Dictionary<(int, int), double> { [s] = 0 };
            var from = new Dictionary<(int, int), (int, int)>();
            Func<(int i, int j), double> h = c => Math.Abs(c.i - e.Item1) + Math.Abs(c.j - e.Item2);
            open.Add((h(s), s.Item1, s.Item2));
            var steps = new[] { (1, 0), (-1, 0), (0, 1), (0, -1) };
            while (open.Count > 0)
            {
                var cur = open.Min;
                open.Remove(cur);
                var c = (cur.i, cur.j);
                if (c == e) break;
                foreach (var (di, dj) in steps)
                {
                    var n = (cur.i + di, cur.j + dj);
                    if (!Inside(map, n) || map.Blocked[n.Item1, n.Item2] && n != e) continue;
                    double ng = g[c] + 1;
                    if (g.TryGetValue(n, out var old) && old <= ng) continue;
                    if (g.ContainsKey(n)) open.Remove((old + h(n), n.Item1, n.Item2));
                    g[n] = ng;
                    from[n] = c;
                    open.Add((ng + h(n), n.Item1, n.Item2));
                }
            }
            if (!g.ContainsKey(e)) return null;
            var cells = new List<(int, int)> { e };
            while (cells.Last() != s) cells.Add(from[cells.Last()]);
            cells.Reverse();
            var result = new List<AstirsLine>();
            int a = 0;
            for (int k = 1; k < cells.Count; k++)
            {
                bool turn = k == cells.Count - 1 || Dir(cells[k - 1], cells[k]) != Dir(cells[k], cells[k + 1]);
                if (!turn) continue;
                result.Add(new AstirsLine(Center(map, cells[a], start.Z), Center(map, cells[k], start.Z)));
                a = k;
            }
            return result;
        }

        private static (int, int) Cell(MapDataInfo map, XYZ p) =>
            ((int)Math.Floor((p.X - map.Origin.X) / map.CellSize), (int)Math.Floor((p.Y - map.Origin.Y) / map.CellSize));

        private static bool Inside(MapDataInfo map, (int i, int j) c) => c.i >= 0 && c.j >= 0 && c.i < map.Column && c.j < map.Row;

        private static (int, int) Dir((int i, int j) a, (int i, int j) b) => (b.i - a.i, b.j - a.j);

        private static XYZ Center(MapDataInfo map, (int i, int j) c, double z) =>
            new XYZ(map.Origin.X + (c.i + 0.5) * map.CellSize, map.Origin.Y + (c.j + 0.5) * map.CellSize, z);
    }
}
