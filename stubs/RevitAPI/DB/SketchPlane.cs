// Stand-in for the Revit API (Autodesk.Revit.DB): SketchPlane, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>The plane that sketched lines lie in.</summary>
    public class SketchPlane : Element
    {
        protected internal SketchPlane() { }
        public Plane GetPlane() => Plane;
        internal Plane Plane { get; set; }
    }
}
