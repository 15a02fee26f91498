// Stand-in for the Revit API (Autodesk.Revit.DB): SketchPlane, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A work plane; a plan's sketch plane is horizontal at its level.</summary>
    public class SketchPlane : Element
    {
        protected internal SketchPlane() { }

        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, (Document?.GetElement(LevelId) as Level)?.Elevation ?? 0));
    }
}
