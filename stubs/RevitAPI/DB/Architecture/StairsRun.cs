// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): StairsRun, plain, for running the add-in outside Revit.
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A run of a stair; its location curve is its walking path, its "宽度" its width.</summary>
    public class StairsRun : Element
    {
        protected internal StairsRun() { CategoryValue = BuiltInCategory.OST_StairsRuns; }

        /// <summary>The run's walking path.</summary>
        public CurveLoop GetStairsPath()
        {
            var loop = new CurveLoop();
            if (Location is LocationCurve lc) loop.Append(lc.Curve);
            return loop;
        }

        public double ActualRunWidth => LookupParameter("宽度")?.AsDouble() ?? 0;

        protected internal override BoundingBoxXYZ GetBox()
        {
            if (!(Location is LocationCurve lc)) return null;
            var half = ActualRunWidth / 2;
            var points = lc.Curve.Tessellate();
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X) - half, points.Min(p => p.Y) - half, points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X) + half, points.Max(p => p.Y) + half, points.Max(p => p.Z)),
            };
        }
    }
}
