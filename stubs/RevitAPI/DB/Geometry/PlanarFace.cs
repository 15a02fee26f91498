// Stand-in for the Revit API (Autodesk.Revit.DB): PlanarFace, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A flat face: a point on it and its outward normal.</summary>
    public class PlanarFace : Face
    {
        internal PlanarFace(XYZ origin, XYZ normal, Reference reference, double area)
        {
            Origin = origin; FaceNormal = normal; Reference = reference; Area = area;
        }

        public XYZ Origin { get; }
        public XYZ FaceNormal { get; }
        public XYZ ComputeNormal(UV point) => FaceNormal;
    }
}
