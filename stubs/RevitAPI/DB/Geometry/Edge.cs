// Stand-in for the Revit API (Autodesk.Revit.DB): Edge, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>An edge of a solid, between two of its corners.</summary>
    public class Edge : GeometryObject
    {
        private readonly Curve curve;

        internal Edge(Curve curve) { this.curve = curve; }

        public Curve AsCurve() => curve;
    }
}
