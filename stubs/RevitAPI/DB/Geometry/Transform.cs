// Stand-in for the Revit API (Autodesk.Revit.DB): Transform, plain geometry for running the add-in outside Revit.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An affine map: a point p goes to Origin + p.X*BasisX + p.Y*BasisY + p.Z*BasisZ,
    /// a vector goes to the same without Origin.
    /// </summary>
    public class Transform
    {
        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin; BasisX = basisX; BasisY = basisY; BasisZ = basisZ;
        }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public static Transform CreateTranslation(XYZ vector) =>
            new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        /// <summary>Rotation by <paramref name="angle"/> radians about an axis through the origin (right-hand rule).</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            XYZ k = axis.Normalize();
            if (k.IsZeroLength()) throw new Exceptions.ArgumentException("The axis must not be zero length.");
            return new Transform(XYZ.Zero, Rotate(XYZ.BasisX, k, angle), Rotate(XYZ.BasisY, k, angle), Rotate(XYZ.BasisZ, k, angle));
        }

        /// <summary>Rotation by <paramref name="angle"/> radians about the axis through <paramref name="point"/>.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            Transform rotation = CreateRotation(axis, angle);
            rotation.Origin = point - rotation.OfVector(point);
            return rotation;
        }

        // Rodrigues' formula.
        private static XYZ Rotate(XYZ v, XYZ k, double angle)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return v * cos + k.CrossProduct(v) * sin + k * (k.DotProduct(v) * (1 - cos));
        }

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);
        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;

        /// <summary>The transform that undoes this one.</summary>
        public Transform Inverse
        {
            get
            {
                double det = BasisX.TripleProduct(BasisY, BasisZ);
                if (Math.Abs(det) < 1e-12) throw new Exceptions.InvalidOperationException("The transform is not invertible.");
                // Rows of the inverse matrix are the cross products of the columns, divided by det.
                XYZ r0 = BasisY.CrossProduct(BasisZ) / det;
                XYZ r1 = BasisZ.CrossProduct(BasisX) / det;
                XYZ r2 = BasisX.CrossProduct(BasisY) / det;
                XYZ bx = new XYZ(r0.X, r1.X, r2.X), by = new XYZ(r0.Y, r1.Y, r2.Y), bz = new XYZ(r0.Z, r1.Z, r2.Z);
                var inverse = new Transform(XYZ.Zero, bx, by, bz);
                inverse.Origin = -inverse.OfVector(Origin);
                return inverse;
            }
        }

        /// <summary>This * right: applying the result is applying <paramref name="right"/> first, then this.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);
    }
}
