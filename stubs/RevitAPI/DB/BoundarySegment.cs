// Stand-in for the Revit API (Autodesk.Revit.DB): BoundarySegment, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class BoundarySegment
    {
        private readonly Curve curve;
        internal BoundarySegment(Curve curve, ElementId elementId) { this.curve = curve; ElementId = elementId; }
        /// <summary>The element (usually a wall) the segment runs along.</summary>
        public ElementId ElementId { get; }
        public Curve GetCurve() => curve.Clone(); // a copy, as Revit hands out, so callers cannot change the room
    }
}
