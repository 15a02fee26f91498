// Stand-in for the Revit API (Autodesk.Revit.DB): UV, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>An immutable 2D point or vector (surface or curve-pair parameters). Equality is by reference, as in Revit.</summary>
    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }

        public double U { get; }
        public double V { get; }
    }
}
