// Stand-in for the Revit API (Autodesk.Revit.DB): LocationPoint, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A point and an orientation: an angle about the vertical while the element stands upright, a full
    /// rotation (its basis) once it is turned about a horizontal axis, as Revit turns an instance about any axis.
    /// </summary>
    public class LocationPoint : Location
    {
        private XYZ point;
        private double rotation;
        // The orientation once the element's Z no longer stands vertical (null while it is upright).
        private Transform tilted;

        internal LocationPoint(Element owner, XYZ point, double rotation) : base(owner) { this.point = point; this.rotation = rotation; }

        public XYZ Point
        {
            get => point;
            set { Owner?.Touch(); point = value; }
        }

        /// <summary>The angle in radians about the Z axis (for a tilted element: that of its X axis seen in plan).</summary>
        public double Rotation
        {
            get => tilted == null ? rotation : System.Math.Atan2(tilted.BasisX.Y, tilted.BasisX.X);
            internal set
            {
                Owner?.Touch();
                if (tilted == null) rotation = value;
                else tilted = Transform.CreateRotation(XYZ.BasisZ, value - Rotation).Multiply(tilted);
            }
        }

        /// <summary>The element's orientation, from its own axes to the model's (no translation).</summary>
        internal Transform Orientation
        {
            get
            {
                if (tilted == null) return Transform.CreateRotation(XYZ.BasisZ, rotation);
                var t = Transform.Identity;
                t.BasisX = tilted.BasisX; t.BasisY = tilted.BasisY; t.BasisZ = tilted.BasisZ;
                return t;
            }
        }

        /// <summary>The basis (X, Y, Z) of a tilted element, or null while it stands upright.</summary>
        internal XYZ[] TiltedBasis => tilted == null ? null : new[] { tilted.BasisX, tilted.BasisY, tilted.BasisZ };

        /// <summary>Sets the orientation from a basis read from the model (an upright one is kept as its angle).</summary>
        internal void SetBasis(XYZ x, XYZ y, XYZ z)
        {
            var t = Transform.Identity;
            t.BasisX = x; t.BasisY = y; t.BasisZ = z;
            SetOrientation(t);
        }

        private void SetOrientation(Transform t)
        {
            if (t.BasisZ.IsAlmostEqualTo(XYZ.BasisZ))
            {
                tilted = null;
                rotation = System.Math.Atan2(t.BasisX.Y, t.BasisX.X);
            }
            else tilted = t;
        }

        public override bool Move(XYZ translation) { Point = point + translation; return true; }

        /// <summary>Turns the point and the orientation about the axis.</summary>
        public override bool Rotate(Line axis, double angle)
        {
            Owner?.Touch();
            point = RotatePoint(point, axis, angle);
            var d = axis.Direction.Normalize();
            if (tilted == null && System.Math.Abs(d.X) < 1e-9 && System.Math.Abs(d.Y) < 1e-9)
                rotation += d.Z < 0 ? -angle : angle;
            else
                SetOrientation(Transform.CreateRotation(d, angle).Multiply(Orientation));
            return true;
        }
    }
}
