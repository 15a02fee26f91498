// Stand-in for the Revit API (Autodesk.Revit.DB): LocationPoint, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class LocationPoint : Location
    {
        private XYZ point;
        private double rotation;

        internal LocationPoint(Element owner, XYZ point, double rotation) : base(owner) { this.point = point; this.rotation = rotation; }

        public XYZ Point
        {
            get => point;
            set { Owner?.Touch(); point = value; }
        }

        /// <summary>The angle in radians about the Z axis.</summary>
        public double Rotation
        {
            get => rotation;
            internal set { Owner?.Touch(); rotation = value; }
        }

        public override bool Move(XYZ translation) { Point = point + translation; return true; }

        public override bool Rotate(Line axis, double angle)
        {
            Owner?.Touch();
            point = RotatePoint(point, axis, angle);
            rotation += axis.Direction.Z < 0 ? -angle : angle;
            return true;
        }
    }
}
