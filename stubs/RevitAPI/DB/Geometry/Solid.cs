// Stand-in for the Revit API (Autodesk.Revit.DB): Solid, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A solid; here the box of an element, with its six faces referring to the element.</summary>
    public class Solid : GeometryObject
    {
        public FaceArray Faces { get; } = new FaceArray();
        public double Volume { get; internal set; }

        /// <summary>The box between two corners, its faces referring to an element.</summary>
        internal static Solid Box(XYZ min, XYZ max, Element element)
        {
            var s = new Solid();
            double dx = max.X - min.X, dy = max.Y - min.Y, dz = max.Z - min.Z;
            s.Volume = dx * dy * dz;
            var c = (min + max) / 2;
            void Add(XYZ origin, XYZ normal, double area) => s.Faces.items.Add(new PlanarFace(origin, normal, new Reference(element.Id, origin), area));
            Add(new XYZ(c.X, c.Y, max.Z), XYZ.BasisZ, dx * dy);
            Add(new XYZ(c.X, c.Y, min.Z), -XYZ.BasisZ, dx * dy);
            Add(new XYZ(max.X, c.Y, c.Z), XYZ.BasisX, dy * dz);
            Add(new XYZ(min.X, c.Y, c.Z), -XYZ.BasisX, dy * dz);
            Add(new XYZ(c.X, max.Y, c.Z), XYZ.BasisY, dx * dz);
            Add(new XYZ(c.X, min.Y, c.Z), -XYZ.BasisY, dx * dz);
            return s;
        }
    }
}
