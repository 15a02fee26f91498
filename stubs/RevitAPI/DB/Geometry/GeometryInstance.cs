// Stand-in for the Revit API (Autodesk.Revit.DB): GeometryInstance, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>The geometry of a family instance: its type's geometry placed by the instance's transform (here already in place).</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement geometry;
        internal GeometryInstance(GeometryElement geometry, Transform transform) { this.geometry = geometry; Transform = transform; }

        public Transform Transform { get; }
        public GeometryElement GetInstanceGeometry() => geometry;
        public GeometryElement GetSymbolGeometry() => geometry;
    }
}
