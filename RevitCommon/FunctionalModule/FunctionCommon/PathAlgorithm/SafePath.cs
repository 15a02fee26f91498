using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using Autodesk.Revit.DB.Architecture;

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
        /// <summary>
        /// The map of the plan: cells of cellMm (millimetres) over the extent of its rooms, walls
        /// and the obstacles (with a margin of two cells); the cells the walls (their thickness) or
        /// the obstacle curves pass through are blocked.
        /// </summary>
        public static MapDataInfo GetMapData(Document document, ViewPlan view, List<Curve> obstacles, double cellMm, object options = null)
        {
            var size = cellMm / 304.8;
            var walls = new FilteredElementCollector(document, view.Id).OfClass(typeof(Wall)).Cast<Wall>().Where(w => w.GetCurve() != null).ToList();
            var rooms = new FilteredElementCollector(document, view.Id).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().Where(r => r.Area > 0).ToList();
            var points = walls.SelectMany(w => w.GetCurve().Tessellate())
                .Concat(rooms.Select(r => r.get_BoundingBox(view)).Where(b => b != null).SelectMany(b => new[] { b.Min, b.Max }))
                .Concat((obstacles ?? new List<Curve>()).SelectMany(c => c.Tessellate())).ToList();
            if (points.Count == 0) return new MapDataInfo { Origin = XYZ.Zero, CellSize = size, Blocked = new bool[0, 0] };
            var origin = new XYZ(points.Min(p => p.X) - 2 * size, points.Min(p => p.Y) - 2 * size, view.GenLevel?.Elevation ?? 0);
            var map = new MapDataInfo
            {
                Origin = origin,
                CellSize = size,
                Column = (int)Math.Ceiling((points.Max(p => p.X) + 2 * size - origin.X) / size),
                Row = (int)Math.Ceiling((points.Max(p => p.Y) + 2 * size - origin.Y) / size),
            };
            map.Blocked = new bool[map.Column, map.Row];
            foreach (var wall in walls) Block(map, wall.GetCurve(), wall.Width / 2);
            return SetMapData(map, obstacles, false);
        }

        /// <summary>Blocks the cells the curves pass through (with clear, frees them instead). The same map.</summary>
        public static MapDataInfo SetMapData(MapDataInfo map, List<Curve> curves, bool clear)
        {
            foreach (var curve in curves ?? new List<Curve>()) Block(map, curve, 0, !clear);
            return map;
        }

        /// <summary>The outline, clearance (millimetres) wide on every side, around each line: four sides a line.</summary>
        public static List<Curve> SetObstacleBounds(List<Line> lines, double clearanceMm)
        {
            var d = clearanceMm / 304.8;
            var result = new List<Curve>();
            foreach (var line in lines)
            {
                var u = line.Direction.UniteZ(0).Normalize();
                var v = XYZ.BasisZ.CrossProduct(u);
                XYZ a = line.GetEndPoint(0) - u * d, b = line.GetEndPoint(1).UniteZ(line.GetEndPoint(0).Z) + u * d;
                var p = new[] { a - v * d, b - v * d, b + v * d, a + v * d };
                for (var i = 0; i < 4; i++) result.Add(Line.CreateBound(p[i], p[(i + 1) % 4]));
            }
            return result;
        }

        /// <summary>
        /// The shortest way over free cells from start to end, as straight runs (at start's
        /// height), the first from start and the last to end; empty when there is none.
        /// </summary>
        public static List<AstirsLine> GetPath(Document document, XYZ start, XYZ end, MapDataInfo map, double cellMm, SearchType searchType)
        {
            var result = new List<AstirsLine>();
            if (map?.Blocked == null || map.Column == 0) return result;
            var s = Cell(map, start);
            var e = Cell(map, end);
            if (!Inside(map, s) || !Inside(map, e)) return result;
            var steps = searchType == SearchType.SharpLine
                ? new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }
                : new[] { (1, 0), (-1, 0), (0, 1), (0, -1), (1, 1), (1, -1), (-1, 1), (-1, -1) };
            var cost = new Dictionary<(int, int), double> { [s] = 0 };
            var from = new Dictionary<(int, int), (int, int)>();
            var open = new SortedSet<(double, int, int, int)> { (Heuristic(s, e), 0, s.Item1, s.Item2) };
            var order = 0;
            while (open.Count > 0)
            {
                var top = open.Min;
                open.Remove(top);
                var c = (top.Item3, top.Item4);
                if (c == e) break;
                foreach (var (dx, dy) in steps)
                {
                    var n = (c.Item1 + dx, c.Item2 + dy);
                    if (!Inside(map, n) || (map.Blocked[n.Item1, n.Item2] && n != e)) continue;
                    if (dx != 0 && dy != 0 && (map.Blocked[c.Item1 + dx, c.Item2] || map.Blocked[c.Item1, c.Item2 + dy])) continue;
                    var turn = from.TryGetValue(c, out var p) && (c.Item1 - p.Item1, c.Item2 - p.Item2) != (dx, dy) ? 0.5 : 0;
                    var g = cost[c] + Math.Sqrt(dx * dx + dy * dy) + turn;
                    if (cost.TryGetValue(n, out var old) && old <= g) continue;
                    cost[n] = g;
                    from[n] = c;
                    open.Add((g + Heuristic(n, e), ++order, n.Item1, n.Item2));
                }
            }
            if (!from.ContainsKey(e) && s != e) return result;
            var cells = new List<(int, int)> { e };
            while (cells.Last() != s) cells.Add(from[cells.Last()]);
            cells.Reverse();
            var corners = new List<XYZ> { start };
            for (var i = 1; i + 1 < cells.Count; i++)
            {
                var d1 = (cells[i].Item1 - cells[i - 1].Item1, cells[i].Item2 - cells[i - 1].Item2);
                var d2 = (cells[i + 1].Item1 - cells[i].Item1, cells[i + 1].Item2 - cells[i].Item2);
                if (d1 != d2) corners.Add(Centre(map, cells[i], start.Z));
            }
            corners.Add(end.UniteZ(start.Z));
            for (var i = 0; i + 1 < corners.Count; i++)
                if (corners[i].DistanceTo(corners[i + 1]) > 1e-6) result.Add(new AstirsLine { Start = corners[i], End = corners[i + 1] });
            return result;
        }

        private static double Heuristic((int, int) a, (int, int) b) => Math.Sqrt(Math.Pow(a.Item1 - b.Item1, 2) + Math.Pow(a.Item2 - b.Item2, 2));

        private static XYZ Centre(MapDataInfo map, (int, int) c, double z) =>
            new XYZ(map.Origin.X + (c.Item1 + 0.5) * map.CellSize, map.Origin.Y + (c.Item2 + 0.5) * map.CellSize, z);


        /// <summary>Marks the cells within halfWidth (feet) of the curve, in plan.</summary>
        private static void Block(MapDataInfo map, Curve curve, double halfWidth, bool blocked = true)
        {
            var points = curve.Tessellate();
            for (var k = 0; k + 1 < points.Count; k++)
            {
                XYZ a = points[k].UniteZ(0), b = points[k + 1].UniteZ(0);
                var steps = Math.Max(1, (int)Math.Ceiling(a.DistanceTo(b) / (map.CellSize / 2)));
                var reach = (int)Math.Ceiling(halfWidth / map.CellSize);
                for (var i = 0; i <= steps; i++)
                {
                    var c = Cell(map, a + (b - a) * ((double)i / steps));
                    for (var x = c.Item1 - reach; x <= c.Item1 + reach; x++)
                        for (var y = c.Item2 - reach; y <= c.Item2 + reach; y++)
                            if (Inside(map, (x, y))) map.Blocked[x, y] = blocked;
                }
            }
        }
    }
}

