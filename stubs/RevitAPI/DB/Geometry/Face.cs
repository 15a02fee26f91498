// Stand-in for the Revit API (Autodesk.Revit.DB): Face, plain geometry for running the add-in outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A face of a solid, with the reference a dimension can take and its corners.</summary>
    public abstract class Face : GeometryObject
    {
        internal List<XYZ> Corners { get; set; } = new List<XYZ>();

        public Reference Reference { get; internal set; }
        public double Area { get; internal set; }

        /// <summary>The face's outline, one loop through its corners.</summary>
        public IList<CurveLoop> GetEdgesAsCurveLoops()
        {
            var loop = new CurveLoop();
            for (int i = 0; i < Corners.Count; i++) loop.Append(Line.CreateBound(Corners[i], Corners[(i + 1) % Corners.Count]));
            return new List<CurveLoop> { loop };
        }
    }
}
