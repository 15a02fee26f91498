// Stand-in for the Revit API (Autodesk.Revit.DB): Plane, plain geometry for running the add-in outside Revit.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>A plane through Origin, with orthonormal in-plane axes XVec, YVec and Normal = XVec x YVec.</summary>
    public class Plane
    {
        private Plane(XYZ origin, XYZ xVec, XYZ yVec)
        {
            Origin = origin;
            XVec = xVec;
            YVec = yVec;
            Normal = xVec.CrossProduct(yVec);
        }

        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
        public XYZ Normal { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            if (n.IsZeroLength()) throw new Exceptions.ArgumentException("The normal must not be zero length.");
            // Any in-plane X axis will do; keep world X when the plane is horizontal.
            XYZ x = Math.Abs(n.Z) > 1 - 1e-9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(n).Normalize();
            return new Plane(origin, x, n.CrossProduct(x));
        }

        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
        {
            XYZ x = basisX.Normalize(), y = basisY.Normalize();
            if (x.IsZeroLength() || y.IsZeroLength() || Math.Abs(x.DotProduct(y)) > 1e-9)
                throw new Exceptions.ArgumentException("The basis vectors must be non-zero and perpendicular.");
            return new Plane(origin, x, y);
        }

        public static Plane CreateByThreePoints(XYZ point1, XYZ point2, XYZ point3)
        {
            XYZ x = (point2 - point1).Normalize();
            XYZ n = (point2 - point1).CrossProduct(point3 - point1).Normalize();
            if (x.IsZeroLength() || n.IsZeroLength())
                throw new Exceptions.ArgumentsInconsistentException("The points are collinear and do not define a plane.");
            return new Plane(point1, x, n.CrossProduct(x));
        }
    }
}
