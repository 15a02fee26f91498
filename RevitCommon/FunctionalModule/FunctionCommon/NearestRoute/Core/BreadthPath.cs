using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.NearestRoute.Core
{
    /// <summary>The shortest way along a network of lines (an evacuation route), searched breadth first by length.</summary>
    public static class BreadthPath
    {
        /// <summary>
        /// The lines, in order from start to end, of the shortest way along the network between the points where start and
        /// end come nearest to it (in plan, at start's height); length is its length. Empty (length 0) when the two are not
        /// joined by the network.
        /// </summary>
        public static List<Line> GetNearPathByPath(List<Curve> paths, XYZ start, XYZ end, out double length)
        {
            length = 0;
            var z = start.Z;
            var lines = paths.Select(c => c.GetLine().UniteZ(z)).Where(l => l.Length > 1e-6).ToList();
            if (lines.Count == 0) return new List<Line>();
            XYZ a = Nearest(lines, start.UniteZ(z)), b = Nearest(lines, end.UniteZ(z));
            // The network's nodes: the line ends, where lines cross, and the two points.
            var nodes = new List<XYZ>();
            int Node(XYZ p)
            {
                var i = nodes.FindIndex(n => n.DistanceTo(p) < 1e-4);
                if (i >= 0) return i;
                nodes.Add(p);
                return nodes.Count - 1;
            }
            var cuts = lines.Select(l => new List<XYZ> { l.GetEndPoint(0), l.GetEndPoint(1) }).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                for (int j = i + 1; j < lines.Count; j++)
                {
                    var p = lines[i].GetInterPoint(lines[j], false);
                    if (p == null) continue;
                    cuts[i].Add(p);
                    cuts[j].Add(p);
                }
                foreach (var p in new[] { a, b })
                    if (lines[i].Distance(p) < 1e-4) cuts[i].Add(p);
            }
            var edges = new Dictionary<int, List<(int to, double w)>>();
            for (int i = 0; i < lines.Count; i++)
            {
                var o = lines[i].GetEndPoint(0);
                var d = lines[i].Direction;
                var ordered = cuts[i].OrderBy(p => (p - o).DotProduct(d)).Select(Node).ToList();
                for (int k = 1; k < ordered.Count; k++)
                {
                    int u = ordered[k - 1], v = ordered[k];
                    if (u == v) continue;
                    var w = nodes[u].DistanceTo(nodes[v]);
                    if (!edges.ContainsKey(u)) edges[u] = new List<(int, double)>();
                    if (!edges.ContainsKey(v)) edges[v] = new List<(int, double)>();
                    edges[u].Add((v, w));
                    edges[v].Add((u, w));
                }
            }
            int from = Node(a), to = Node(b);
            var dist = new Dictionary<int, double> { [from] = 0 };
            var prev = new Dictionary<int, int>();
            var open = new SortedSet<(double d, int n)> { (0, from) };
            while (open.Count > 0)
            {
                var (du, u) = open.Min;
                open.Remove(open.Min);
                if (u == to) break;
                if (!edges.ContainsKey(u)) continue;
                foreach (var (v, w) in edges[u])
                {
                    if (dist.TryGetValue(v, out var dv) && dv <= du + w) continue;
                    if (dist.ContainsKey(v)) open.Remove((dv, v));
                    dist[v] = du + w;
                    prev[v] = u;
                    open.Add((du + w, v));
                }
            }
            if (!dist.ContainsKey(to) || from == to) return new List<Line>();
            var chain = new List<int> { to };
            while (chain.Last() != from) chain.Add(prev[chain.Last()]);
            chain.Reverse();
            // Corners on a straight line are dropped, so that each run is one line.
            var points = new List<XYZ> { nodes[chain[0]] };
            for (int k = 1; k < chain.Count; k++)
            {
                var p = nodes[chain[k]];
                if (points.Count > 1 && (points[points.Count - 1] - points[points.Count - 2]).Normalize().IsAlmostEqualTo((p - points[points.Count - 1]).Normalize(), 1e-6))
                    points[points.Count - 1] = p;
                else points.Add(p);
            }
            var result = new List<Line>();
            for (int k = 1; k < points.Count; k++) result.Add(Line.CreateBound(points[k - 1], points[k]));
            length = dist[to];
            return result;
        }

        private static XYZ Nearest(List<Line> lines, XYZ point) =>
            lines.Select(l => l.Project(point).XYZPoint).OrderBy(p => p.DistanceTo(point)).First();
    }
}
