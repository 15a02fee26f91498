// Stand-in for the Revit API (Autodesk.Revit.DB): IntersectionResult, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// One answer of Curve.Project or Curve.Intersect. For Project: the nearest point, its raw
    /// parameter on the curve and its distance. For Intersect: the point, with UVPoint holding the
    /// raw parameters on this curve (U) and on the other curve (V).
    /// </summary>
    public class IntersectionResult
    {
        public XYZ XYZPoint { get; set; }
        public UV UVPoint { get; set; }
        public double Parameter { get; set; }
        public double Distance { get; set; }
    }
}
