// Stand-in for the Revit API (Autodesk.Revit.DB): LocationCurve, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class LocationCurve : Location
    {
        private Curve curve;

        internal LocationCurve(Element owner, Curve curve) : base(owner) { this.curve = curve; }

        public Curve Curve
        {
            get => curve?.Clone(); // Revit hands out a copy: changing it (MakeUnbound) leaves the element as it is
            set { Owner?.Touch(); curve = value; }
        }

        public override bool Move(XYZ translation) { Curve = curve.CreateTransformed(Transform.CreateTranslation(translation)); return true; }

        public override bool Rotate(Line axis, double angle)
        {
            Curve = curve.CreateTransformed(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            return true;
        }
    }
}
