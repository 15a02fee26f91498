using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFace
    {
        /// <summary>The face's base line: the lowest of its edges (for a wall's side, the line along its foot).</summary>
        public static Curve GetCurve(this Face face) =>
            face.GetEdgesAsCurveLoops().SelectMany(l => l).OrderBy(c => c.GetEndPoint(0).Z + c.GetEndPoint(1).Z).FirstOrDefault();
    }
}
