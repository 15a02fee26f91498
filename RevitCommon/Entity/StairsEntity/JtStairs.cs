/*
 * Builds one StairsLineEntity per requested kind, in the order of types, each keyed by run or
 * landing id. Every line starts from ElectricStairs.PathLine; face kinds then swap the path for
 * the run's footprint edge parallel to it on the requested side.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.Entity.StairsEntity;

namespace ObnoRex.RevitCommon.Entity.StairsEntity
{
    public static class JtStairs
    {
        /// <summary>
        /// The lines of a stair whose runs turn at right angles (their paths cross), one entity a
        /// requested kind: for each run its left face, path or right face; for each landing its path.
        /// </summary>
        public static List<StairsLineEntity> GetRightAngleStairsLines(Stairs stairs, Document document, List<Curve> runPaths, List<StairsLineType> types)
        {
            var result = new List<StairsLineEntity>();
            foreach (var type in types)
            {
                var lines = new Dictionary<ElementId, Line>();
                if (type == StairsLineType.LandingPath)
                {
                    foreach (var id in stairs.GetStairsLandings())
                        if (document.GetElement(id) is StairsLanding landing) lines[id] = ElectricStairs.PathLine(landing);
                }
                else
                {
                    foreach (var id in stairs.GetStairsRuns())
                    {
                        if (!(document.GetElement(id) is StairsRun run)) continue;
                        var path = ElectricStairs.PathLine(run);
                        if (type == StairsLineType.RunPath) { lines[id] = path; continue; }
                        // Z crossed with the path direction points left in plan: a path along +X
                        // gives +Y. Kinds other than RunPath and RunRightFace keep this left side.
                        var side = XYZ.BasisZ.CrossProduct(path.Direction);
                        if (type == StairsLineType.RunRightFace) side = side.Negate();
                        // Keeps the footprint edges parallel to the path and takes the one whose
                        // midpoint lies farthest toward side.
                        var face = run.GetFootprintBoundary().OfType<Line>()
                            .Where(l => l.Direction.CrossProduct(path.Direction).GetLength() < 1e-6)
                            .OrderByDescending(l => (l.Evaluate(0.5, true) - path.Evaluate(0.5, true)).DotProduct(side))
                            .FirstOrDefault();
                        // A run with no straight parallel edge gets no entry.
                        if (face != null) lines[id] = face;
                    }
                }
                // Added even when empty, so the result always has one entity per element of types.
                result.Add(new StairsLineEntity(type, lines));
            }
            return result;
        }
    }
}

