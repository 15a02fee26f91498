using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm
{
    /// <summary>
    /// Finds pipe routes in plan: GetMapData lays a grid over the area bounded by the given curves (the room
    /// outlines), GetPath runs an A* search on it and returns the route as straight runs.
    /// </summary>
    public static class SafePath
    {
        /// <summary>Side of a grid cell, in mm.</summary>
        public const double CellSizeMm = 50;

        /// <summary>
        /// The grid over the area the curves enclose (a point is inside when a ray from it crosses the curves
        /// an odd number of times, or when it lies inside one of the closed loops the curves make: where two
        /// areas overlap, as a search area laid over a room, the overlap stays open). A cell is free when its
        /// centre is inside and at least half of clearWidth (mm) from every curve, so that every curve, loop
        /// or open run, stands as a wall. With a seed point only the free cells joined to the seed's cell
        /// stay free.
        /// </summary>
        public static MapDataInfo GetMapData(this Document document, ViewPlan viewPlan, List<Curve> curves, double clearWidth, XYZ seed = null)
        {
            var step = CellSizeMm / 304.8;
            var points = curves.SelectMany(c => c.Tessellate()).ToList();
            double minX = points.Min(p => p.X), minY = points.Min(p => p.Y), maxX = points.Max(p => p.X), maxY = points.Max(p => p.Y);
            var z = viewPlan?.GenLevel?.Elevation ?? points[0].Z;
            var map = new MapDataInfo
            {
                Origin = new XYZ(minX, minY, z),
                Step = step,
                Z = z,
                Column = Math.Max(1, (int)Math.Ceiling((maxX - minX) / step)),
                Row = Math.Max(1, (int)Math.Ceiling((maxY - minY) / step)),
            };
            map.PointGroups = new PointGroup[map.Column, map.Row];
            var segments = Segments(curves);
            var half = clearWidth / 2 / 304.8;
            var loops = ClosedLoops(segments);
            for (int i = 0; i < map.Column; i++)
                for (int j = 0; j < map.Row; j++)
                {
                    var p = map.GetPoint(i, j);
                    map.SetFree(i, j, (IsInside(p, segments) || loops.Any(l => IsInside(p, l))) && segments.All(s => DistanceToSegment(p, s.a, s.b) >= half));
                }
            if (seed != null) KeepRegionOf(map, seed);
            return map;
        }

        /// <summary>
        /// The route from start to end through the free cells of the map (A*, four directions). Start and end
        /// are moved to the nearest free cell; where that moves them, a first or last run joins the given
        /// point. Runs lie at the height of start. Null when no route exists.
        /// </summary>
        public static List<AstirsLine> GetPath(this Document document, XYZ start, XYZ end, MapDataInfo mapData, double clearWidth, SearchType searchType = SearchType.Normal)
        {
            if (!NearestFree(mapData, start, out var sc, out var sr) || !NearestFree(mapData, end, out var ec, out var er)) return null;
            var cells = Search(mapData, sc, sr, new HashSet<(int, int)> { (ec, er) }, searchType);
            if (cells == null) return null;
            return Route(mapData, cells, start, end);
        }

        /// <summary>
        /// The A* search for the route's cells, weighted by the search type (Fast: no turn cost, a greedier heuristic). Among
        /// states of one cost the oldest is taken first, but for Vertical the newest: where two L shapes of one length tie,
        /// a Vertical route runs along X first and ends on its vertical (Y) run, whichever run is longer.
        /// </summary>
        private static List<(int c, int r)> Search(MapDataInfo map, int sc, int sr, HashSet<(int, int)> goals, SearchType searchType) =>
            AStar(map, sc, sr, goals, searchType != SearchType.Fast ? 4.0 : 0.0, searchType == SearchType.Fast ? 2.0 : 1.0,
                searchType == SearchType.Vertical ? -1 : 1);

        /// <summary>
        /// The cells where a found route turns, with its first and last cell; the first and last runs are shifted (by
        /// less than a cell) onto the line of the given point, so that the joining runs keep the route square.
        /// </summary>
        private static List<XYZ> Corners(MapDataInfo mapData, List<(int c, int r)> cells, XYZ start, XYZ end)
        {
            var mid = new List<XYZ> { mapData.GetPoint(cells[0].c, cells[0].r) };
            for (int k = 1; k < cells.Count - 1; k++)
            {
                var (c0, r0) = cells[k - 1];
                var (c1, r1) = cells[k];
                var (c2, r2) = cells[k + 1];
                if (c1 - c0 != c2 - c1 || r1 - r0 != r2 - r1) mid.Add(mapData.GetPoint(c1, r1));
            }
            if (cells.Count > 1)
            {
                mid.Add(mapData.GetPoint(cells[cells.Count - 1].c, cells[cells.Count - 1].r));
                AlignRun(mid, 0, 1, start, mapData.Step);
                AlignRun(mid, mid.Count - 1, mid.Count - 2, end, mapData.Step);
            }
            return mid;
        }

        /// <summary>The runs of a found route of cells from start to end.</summary>
        private static List<AstirsLine> Route(MapDataInfo mapData, List<(int c, int r)> cells, XYZ start, XYZ end)
        {
            var mid = Corners(mapData, cells, start, end);
            var corners = new List<XYZ> { start };
            corners.AddRange(mid);
            corners.Add(end);
            corners = corners.Select(p => new XYZ(p.X, p.Y, start.Z)).ToList();
            var lines = new List<AstirsLine>();
            var tolerance = 1 / 304.8;
            // A joining run that the shifts above could not square (both ends of a one-run route off its line) gets an
            // elbow: it turns onto the next run's line, or (the last one) goes on along the run before it.
            for (int k = 1; k < corners.Count; k++)
            {
                XYZ a = corners[k - 1], b = corners[k];
                if (Math.Abs(a.X - b.X) <= tolerance || Math.Abs(a.Y - b.Y) <= tolerance) continue;
                XYZ next = k + 1 < corners.Count ? corners[k + 1] : null, prev = k >= 2 ? corners[k - 2] : null;
                var turnOntoY = next != null ? Math.Abs(next.Y - b.Y) <= tolerance : prev != null && Math.Abs(prev.X - a.X) <= tolerance;
                corners.Insert(k, turnOntoY ? new XYZ(a.X, b.Y, a.Z) : new XYZ(b.X, a.Y, a.Z));
                k++;
            }
            // Corners on a straight line (a joining run that goes on, or steps back, along the next run) are dropped.
            var kept = new List<XYZ>();
            foreach (var p in corners)
            {
                if (kept.Count > 0 && kept[kept.Count - 1].DistanceTo(p) < tolerance) continue;
                if (kept.Count > 1)
                {
                    var d1 = (kept[kept.Count - 1] - kept[kept.Count - 2]).Normalize();
                    var d2 = (p - kept[kept.Count - 1]).Normalize();
                    if (Math.Abs(Math.Abs(d1.DotProduct(d2)) - 1) < 1e-9) kept.RemoveAt(kept.Count - 1);
                }
                kept.Add(p);
            }
            for (int k = 1; k < kept.Count; k++) lines.Add(new AstirsLine(kept[k - 1], kept[k]));
            return lines;
        }

        /// <summary>
        /// The route from start to the nearest reachable place within reach (mm) of one of the target curves; end
        /// is where it arrives (on the target). Null when none is reachable.
        /// </summary>
        public static List<AstirsLine> GetPath(this Document document, XYZ start, List<Curve> targets, MapDataInfo mapData, out XYZ end, double clearWidth,
            double reach = 200, SearchType searchType = SearchType.Normal)
        {
            end = null;
            var segments = Segments(targets);
            var goals = new HashSet<(int, int)>();
            for (int i = 0; i < mapData.Column; i++)
                for (int j = 0; j < mapData.Row; j++)
                    if (mapData.PointGroups[i, j] && segments.Any(s => DistanceToSegment(mapData.GetPoint(i, j), s.a, s.b) <= reach / 304.8)) goals.Add((i, j));
            if (goals.Count == 0 || !NearestFree(mapData, start, out var sc, out var sr)) return null;
            var cells = Search(mapData, sc, sr, goals, searchType);
            if (cells == null) return null;
            var last = mapData.GetPoint(cells[cells.Count - 1].c, cells[cells.Count - 1].r);
            var onTarget = segments.Select(s => Nearest(last, s.a, s.b)).OrderBy(p => p.DistanceTo(last)).First();
            var square = SquareArrival(mapData, cells, start, last, segments.OrderBy(s => DistanceToSegment(last, s.a, s.b)).First());
            if (square != null) onTarget = square;
            end = new XYZ(onTarget.X, onTarget.Y, start.Z);
            return Route(mapData, cells, start, end);
        }

        /// <summary>The rectangle (four lines, a closed loop) around each line, width (mm) wide.</summary>
        public static List<Curve> SetObstacleBounds(this List<Line> lines, double width)
        {
            var result = new List<Curve>();
            foreach (var line in lines)
            {
                var d = line.Direction;
                var n = new XYZ(-d.Y, d.X, 0).Normalize() * (width / 2 / 304.8);
                XYZ a = line.GetEndPoint(0) - n, b = line.GetEndPoint(1) - n, c = line.GetEndPoint(1) + n, e = line.GetEndPoint(0) + n;
                result.AddRange(new Curve[] { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, e), Line.CreateBound(e, a) });
            }
            return result;
        }

        /// <summary>A copy of the map with the cells the curves pass through made free (free true) or blocked.</summary>
        public static MapDataInfo SetMapData(this MapDataInfo mapData, List<Curve> curves, bool free = false)
        {
            var segments = Segments(curves);
            var copy = new MapDataInfo { Origin = mapData.Origin, Step = mapData.Step, Z = mapData.Z, Column = mapData.Column, Row = mapData.Row, PointGroups = (PointGroup[,])mapData.PointGroups.Clone() };
            var near = mapData.Step * 0.75;
            for (int i = 0; i < copy.Column; i++)
                for (int j = 0; j < copy.Row; j++)
                    if (segments.Any(s => DistanceToSegment(copy.GetPoint(i, j), s.a, s.b) <= near)) copy.SetFree(i, j, free);
            return copy;
        }

        /// <summary>The runs of a route as lines.</summary>
        public static List<Line> GetNewLines(this IEnumerable<AstirsLine> path) => path.Select(l => l.Line).ToList();

        /// <summary>The runs of a route searched from its far end, as lines in the forward order.</summary>
        public static List<Line> GetNewLines2(this List<AstirsLine> path) =>
            path.AsEnumerable().Reverse().Select(l => Line.CreateBound(l.End, l.Start)).ToList();

        private static List<(XYZ a, XYZ b)> Segments(List<Curve> curves) => curves.SelectMany(c =>
        {
            var t = c.Tessellate();
            return Enumerable.Range(0, t.Count - 1).Select(i => (a: t[i], b: t[i + 1]));
        }).ToList();

        private static XYZ Nearest(XYZ p, XYZ a, XYZ b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            var t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            return new XYZ(a.X + t * dx, a.Y + t * dy, p.Z);
        }

        private static void AlignRun(List<XYZ> mid, int i, int j, XYZ point, double step)
        {
            if (Math.Abs(mid[i].Y - mid[j].Y) < 1e-9 && Math.Abs(point.Y - mid[i].Y) <= step)
            {
                mid[i] = new XYZ(mid[i].X, point.Y, mid[i].Z);
                mid[j] = new XYZ(mid[j].X, point.Y, mid[j].Z);
            }
            else if (Math.Abs(mid[i].X - mid[j].X) < 1e-9 && Math.Abs(point.X - mid[i].X) <= step)
            {
                mid[i] = new XYZ(point.X, mid[i].Y, mid[i].Z);
                mid[j] = new XYZ(point.X, mid[j].Y, mid[j].Z);
            }
        }

        private static List<(int c, int r)> AStar(MapDataInfo map, int sc, int sr, HashSet<(int, int)> goals, double turnCost, double heuristicWeight, int order)
        {
            int[] dc = { 1, -1, 0, 0 }, dr = { 0, 0, 1, -1 };
            // A state is a cell and the direction the route entered it by (4 = start), so bends can be charged.
            int Key(int c, int r, int d) => ((c * map.Row) + r) * 5 + d;
            var g = new Dictionary<int, double>();
            var parent = new Dictionary<int, int>();
            var open = new SortedSet<(double f, int n, int key)>();
            int counter = 0;
            var startKey = Key(sc, sr, 4);
            g[startKey] = 0;
            open.Add((Heuristic(sc, sr, goals) * heuristicWeight, counter++, startKey));
            var closed = new HashSet<int>();
            while (open.Count > 0)
            {
                var current = open.Min;
                open.Remove(current);
                var key = current.key;
                if (!closed.Add(key)) continue;
                int d = key % 5, cell = key / 5, c = cell / map.Row, r = cell % map.Row;
                if (goals.Contains((c, r)))
                {
                    var cells = new List<(int, int)>();
                    for (var k = key; ; k = parent[k])
                    {
                        cells.Add(((k / 5) / map.Row, (k / 5) % map.Row));
                        if (!parent.ContainsKey(k)) break;
                    }
                    cells.Reverse();
                    return cells;
                }
                for (int n = 0; n < 4; n++)
                {
                    int nc = c + dc[n], nr = r + dr[n];
                    if (!map.IsFree(nc, nr)) continue;
                    var nk = Key(nc, nr, n);
                    if (closed.Contains(nk)) continue;
                    var cost = g[key] + 1 + (d != 4 && d != n ? turnCost : 0);
                    if (g.TryGetValue(nk, out var old) && old <= cost) continue;
                    g[nk] = cost;
                    parent[nk] = key;
                    open.Add((cost + Heuristic(nc, nr, goals) * heuristicWeight, counter += order, nk));
                }
            }
            return null;
        }

        private static double Heuristic(int c, int r, HashSet<(int, int)> goals) => goals.Min(g => Math.Abs(c - g.Item1) + Math.Abs(r - g.Item2));

        private static bool NearestFree(MapDataInfo map, XYZ point, out int column, out int row)
        {
            map.GetCell(point, out column, out row);
            if (map.IsFree(column, row)) return true;
            var best = double.MaxValue;
            int bc = -1, br = -1;
            for (int i = 0; i < map.Column; i++)
                for (int j = 0; j < map.Row; j++)
                {
                    if (!map.PointGroups[i, j]) continue;
                    var p = map.GetPoint(i, j);
                    var dist = Math.Pow(p.X - point.X, 2) + Math.Pow(p.Y - point.Y, 2);
                    if (dist < best) { best = dist; bc = i; br = j; }
                }
            column = bc;
            row = br;
            return bc >= 0;
        }

        private static void KeepRegionOf(MapDataInfo map, XYZ seed)
        {
            if (!NearestFree(map, seed, out var c0, out var r0)) return;
            var keep = new bool[map.Column, map.Row];
            var queue = new Queue<(int, int)>();
            queue.Enqueue((c0, r0));
            keep[c0, r0] = true;
            while (queue.Count > 0)
            {
                var (c, r) = queue.Dequeue();
                foreach (var (nc, nr) in new[] { (c + 1, r), (c - 1, r), (c, r + 1), (c, r - 1) })
                    if (map.IsFree(nc, nr) && !keep[nc, nr]) { keep[nc, nr] = true; queue.Enqueue((nc, nr)); }
            }
            for (int i = 0; i < map.Column; i++)
                for (int j = 0; j < map.Row; j++)
                    if (!keep[i, j]) map.SetFree(i, j, false);
        }

        /// <summary>The closed loops among the segments: chains of segments joined end to end (in plan) that come back to their start.</summary>
        private static List<List<(XYZ a, XYZ b)>> ClosedLoops(List<(XYZ a, XYZ b)> segments)
        {
            bool Same(XYZ u, XYZ v) => Math.Abs(u.X - v.X) < 1e-6 && Math.Abs(u.Y - v.Y) < 1e-6;
            var loops = new List<List<(XYZ a, XYZ b)>>();
            var left = new List<(XYZ a, XYZ b)>(segments);
            while (left.Count > 0)
            {
                var loop = new List<(XYZ a, XYZ b)> { left[0] };
                left.RemoveAt(0);
                var end = loop[0].b;
                int k;
                while (!Same(end, loop[0].a) && (k = left.FindIndex(s => Same(s.a, end) || Same(s.b, end))) >= 0)
                {
                    end = Same(left[k].a, end) ? left[k].b : left[k].a;
                    loop.Add(left[k]);
                    left.RemoveAt(k);
                }
                if (loop.Count > 2 && Same(end, loop[0].a)) loops.Add(loop);
            }
            return loops;
        }

        private static bool IsInside(XYZ p, List<(XYZ a, XYZ b)> segments)
        {
            var inside = false;
            foreach (var (a, b) in segments)
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                    inside = !inside;
            return inside;
        }

        private static double DistanceToSegment(XYZ p, XYZ a, XYZ b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            var t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// A map saved as XML in the folder: a MapDataInfo element with its origin, step, height and size as
        /// attributes and one Row element per grid row (column by column, 1 free, 0 blocked).
        /// </summary>
        public static MapDataInfo ReadMapDataInfoXMLData(string folder, string fileName)
        {
            var root = System.Xml.Linq.XElement.Load(System.IO.Path.Combine(folder, fileName));
            double A(string n) => double.Parse((string)root.Attribute(n), System.Globalization.CultureInfo.InvariantCulture);
            var map = new MapDataInfo
            {
                Origin = new XYZ(A("OriginX"), A("OriginY"), A("Z")),
                Step = A("Step"),
                Z = A("Z"),
                Column = (int)A("Column"),
                Row = (int)A("Row"),
            };
            map.PointGroups = new PointGroup[map.Column, map.Row];
            var rows = root.Elements("Row").Select(r => r.Value).ToList();
            for (int j = 0; j < map.Row && j < rows.Count; j++)
                for (int i = 0; i < map.Column && i < rows[j].Length; i++)
                    map.SetFree(i, j, rows[j][i] == '1');
            return map;
        }

        /// <summary>
        /// The route from start to the nearest of the target curves through the rooms of the plan's level (their
        /// outlines make the map), keeping clear of the pipes it leaves from (startCurves); end is where it arrives.
        /// </summary>
        public static List<AstirsLine> GetPath(this Document document, ViewPlan viewPlan, XYZ start, List<Curve> startCurves, List<Curve> targets, out XYZ end,
            double clearWidth, double reach, SearchType searchType)
        {
            var outlines = new FilteredElementCollector(document).OfClass(typeof(Autodesk.Revit.DB.Architecture.Room)).Cast<Autodesk.Revit.DB.Architecture.Room>()
                .Where(r => r.LevelId == viewPlan.GenLevel.Id)
                .SelectMany(r => r.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l).Select(s => s.GetCurve())).ToList();
            var map = GetMapData(document, viewPlan, outlines, clearWidth);
            var obstacles = SetObstacleBounds(startCurves.Select(c => Line.CreateBound(c.GetEndPoint(0), c.GetEndPoint(1))).ToList(), clearWidth);
            return GetPath(document, start, targets, SetMapData(map, obstacles, false), out end, clearWidth, reach, searchType);
        }
        /// <summary>Runs each search of the batch; each keeps its route (the list stays the same).</summary>
        public static void GetPathThread(ref List<ThreadEntity.PathPointLineThread> threads)
        {
            foreach (var thread in threads) thread.Run();
        }

        /// <summary>
        /// The route from start to end through the free cells of the map, as its runs between the free
        /// cells nearest the two points, keyed by the joining runs it still needs: AddStart, AddEnd or
        /// AddStartAndEndPoint when start, end or both lie off their cell; NoAdd when both lie on it.
        /// Empty when no route exists.
        /// </summary>
        public static Dictionary<PointGroupType, List<PointGroupResultData>> GetPointGroupTypePaths(Document document, XYZ start, XYZ end, MapDataInfo mapData, int clearWidth)
        {
            var result = new Dictionary<PointGroupType, List<PointGroupResultData>>();
            if (!NearestFree(mapData, start, out var sc, out var sr) || !NearestFree(mapData, end, out var ec, out var er)) return result;
            var cells = Search(mapData, sc, sr, new HashSet<(int, int)> { (ec, er) }, SearchType.Normal);
            if (cells == null || cells.Count < 2) return result;
            XYZ first = mapData.GetPoint(sc, sr), last = mapData.GetPoint(ec, er);
            first = new XYZ(first.X, first.Y, start.Z);
            last = new XYZ(last.X, last.Y, start.Z);
            var tolerance = 1 / 304.8;
            bool addStart = first.DistanceTo(start) > tolerance, addEnd = last.DistanceTo(new XYZ(end.X, end.Y, start.Z)) > tolerance;
            var type = addStart && addEnd ? PointGroupType.AddStartAndEndPoint : addStart ? PointGroupType.AddStart : addEnd ? PointGroupType.AddEnd : PointGroupType.NoAdd;
            result.Add(type, new List<PointGroupResultData> { new PointGroupResultData { AstirsLines = Route(mapData, cells, first, last) } });
            return result;
        }

        /// <summary>A copy of the map whose cells can be changed without touching the original.</summary>
        public static MapDataInfo CopyMapData(this MapDataInfo mapData)
        {
            var copy = new MapDataInfo { Origin = mapData.Origin, Step = mapData.Step, Z = mapData.Z, Column = mapData.Column, Row = mapData.Row, PointGroups = new PointGroup[mapData.Column, mapData.Row] };
            for (int i = 0; i < copy.Column; i++)
                for (int j = 0; j < copy.Row; j++)
                    copy.SetFree(i, j, mapData.PointGroups[i, j]);
            return copy;
        }

        /// <summary>
        /// The free cells a pipe of clearWidth (mm) standing at the point would need: those whose centre lies within
        /// clearWidth / 2 x factor of it in plan. Empty when the point has no free room around it.
        /// </summary>
        public static List<PointGroup> GetNeedPointGroup(XYZ point, PointGroup[,] pointGroups, int clearWidth, double factor)
        {
            var radius = clearWidth / 2.0 * factor / 304.8;
            var result = new List<PointGroup>();
            foreach (var cell in pointGroups)
                if (cell && Math.Sqrt(Math.Pow(cell.Real.X - point.X, 2) + Math.Pow(cell.Real.Y - point.Y, 2)) <= radius) result.Add(cell);
            return result;
        }

        /// <summary>
        /// The point itself when it lies inside the outline the curves enclose; else the nearest point of the
        /// outline, moved half a grid cell inside, at the point's height.
        /// </summary>
        public static XYZ MoveInBounds(List<Curve> curves, XYZ point)
        {
            var segments = Segments(curves);
            if (IsInside(point, segments)) return point;
            var near = segments.Select(s => Nearest(point, s.a, s.b)).OrderBy(p => p.DistanceTo(point)).First();
            var step = CellSizeMm / 2 / 304.8;
            foreach (var d in new[] { XYZ.BasisX, XYZ.BasisY, -XYZ.BasisX, -XYZ.BasisY })
            {
                var moved = near + d * step;
                if (IsInside(moved, segments)) return new XYZ(moved.X, moved.Y, point.Z);
            }
            return new XYZ(near.X, near.Y, point.Z);
        }

        /// <summary>
        /// The routes from start to end through the free cells, by how each was joined to its end points: the runs
        /// go from the cell of start to the cell of end (the first and last runs brought onto the line of the given
        /// point, as GetPath does), the caller joins the points to them. When start (or end) lies in a blocked cell
        /// the route leaves from (arrives at) the nearest free cell (AddStart, AddEnd, AddStartAndEndPoint), else
        /// NoAdd. Empty when no route exists or both points fall in one cell.
        /// </summary>
        public static Dictionary<PointGroupType, List<PointGroupResultData>> GetPointGroupTypePaths(this Document document, XYZ start, XYZ end, MapDataInfo mapData,
            double clearWidth, SearchType searchType)
        {
            var result = new Dictionary<PointGroupType, List<PointGroupResultData>>();
            if (!NearestFree(mapData, start, out var sc, out var sr) || !NearestFree(mapData, end, out var ec, out var er)) return result;
            var cells = Search(mapData, sc, sr, new HashSet<(int, int)> { (ec, er) }, searchType);
            if (cells == null || cells.Count < 2) return result;
            var mid = Corners(mapData, cells, start, end);
            var path = new List<AstirsLine>();
            for (int k = 1; k < mid.Count; k++)
                if (mid[k - 1].DistanceTo(mid[k]) > 1 / 304.8) path.Add(new AstirsLine(new XYZ(mid[k - 1].X, mid[k - 1].Y, start.Z), new XYZ(mid[k].X, mid[k].Y, start.Z)));
            if (path.Count == 0) return result;
            mapData.GetCell(start, out var gc, out var gr);
            mapData.GetCell(end, out var hc, out var hr);
            bool addStart = !mapData.IsFree(gc, gr), addEnd = !mapData.IsFree(hc, hr);
            var type = addStart && addEnd ? PointGroupType.AddStartAndEndPoint : addStart ? PointGroupType.AddStart : addEnd ? PointGroupType.AddEnd : PointGroupType.NoAdd;
            result.Add(type, new List<PointGroupResultData> { new PointGroupResultData { AstirsLines = path } });
            return result;
        }

        /// <summary>Saves the map in the folder as ReadMapDataInfoXMLData reads it (the folder is made when missing).</summary>
        public static void WriteMapDataInfoXMLData(MapDataInfo mapData, string folder, string fileName)
        {
            System.IO.Directory.CreateDirectory(folder);
            string F(double v) => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            var root = new System.Xml.Linq.XElement("MapDataInfo",
                new System.Xml.Linq.XAttribute("OriginX", F(mapData.Origin.X)), new System.Xml.Linq.XAttribute("OriginY", F(mapData.Origin.Y)),
                new System.Xml.Linq.XAttribute("Z", F(mapData.Z)), new System.Xml.Linq.XAttribute("Step", F(mapData.Step)),
                new System.Xml.Linq.XAttribute("Column", mapData.Column), new System.Xml.Linq.XAttribute("Row", mapData.Row));
            for (int j = 0; j < mapData.Row; j++)
            {
                var row = new System.Text.StringBuilder(mapData.Column);
                for (int i = 0; i < mapData.Column; i++) row.Append(mapData.PointGroups[i, j] ? '1' : '0');
                root.Add(new System.Xml.Linq.XElement("Row", row.ToString()));
            }
            root.Save(System.IO.Path.Combine(folder, fileName));
        }
        /// <summary>The route through the rooms of the plan's level to the nearest of the targets, searched the Normal way (see the form with a SearchType).</summary>
        public static List<AstirsLine> GetPath(this Document document, ViewPlan viewPlan, XYZ start, List<Curve> startCurves, List<Curve> targets, out XYZ end,
            double clearWidth, double reach) => GetPath(document, viewPlan, start, startCurves, targets, out end, clearWidth, reach, SearchType.Normal);
        /// <summary>The grid over the area the curves enclose, kept clear for a DN100 pipe (100 mm).</summary>
        public static MapDataInfo GetMapData(this Document document, ViewPlan viewPlan, List<Curve> curves) =>
            GetMapData(document, viewPlan, curves, 100);

        /// <summary>The route from start to end through the map, clear for a DN100 pipe (100 mm).</summary>
        public static List<AstirsLine> GetPath(this Document document, XYZ start, XYZ end, MapDataInfo mapData) =>
            GetPath(document, start, end, mapData, 100);

        /// <summary>
        /// Where the route's last run, carried on along its line, meets the target segment (so that it arrives square,
        /// as Route then aligns the run onto that point): the run's line is the last cell's row or column, or the start's
        /// when the whole route is one straight run that Route keeps on the start's line. Null when the run's line does
        /// not cross the segment.
        /// </summary>
        private static XYZ SquareArrival(MapDataInfo mapData, List<(int c, int r)> cells, XYZ start, XYZ last, (XYZ a, XYZ b) target)
        {
            if (cells.Count < 2) return null;
            var (pc, pr) = cells[cells.Count - 2];
            var (lc, lr) = cells[cells.Count - 1];
            bool horizontal = pr == lr;
            double along = horizontal ? last.Y : last.X;
            double fromStart = horizontal ? start.Y : start.X;
            if (cells.All(k => horizontal ? k.r == lr : k.c == lc) && Math.Abs(fromStart - along) <= mapData.Step) along = fromStart;
            double a = horizontal ? target.a.Y : target.a.X, b = horizontal ? target.b.Y : target.b.X;
            if (Math.Abs(b - a) < 1e-9) return null;
            var t = (along - a) / (b - a);
            if (t < 0 || t > 1) return null;
            return new XYZ(target.a.X + t * (target.b.X - target.a.X), target.a.Y + t * (target.b.Y - target.a.Y), last.Z);
        }
    }
}
