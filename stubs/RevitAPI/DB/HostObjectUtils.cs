// Stand-in for the Revit API (Autodesk.Revit.DB): HostObjectUtils, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class HostObjectUtils
    {
        /// <summary>The references of a host's upward faces (the top of its box here).</summary>
        public static IList<Reference> GetTopFaces(HostObject hostObject) =>
            hostObject.get_Geometry(new Options()).OfType<Solid>().SelectMany(s => s.Faces.Cast<PlanarFace>())
                .Where(f => f.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ)).Select(f => f.Reference).ToList();

        public static IList<Reference> GetBottomFaces(HostObject hostObject) =>
            hostObject.get_Geometry(new Options()).OfType<Solid>().SelectMany(s => s.Faces.Cast<PlanarFace>())
                .Where(f => f.FaceNormal.IsAlmostEqualTo(-XYZ.BasisZ)).Select(f => f.Reference).ToList();
    }
}
