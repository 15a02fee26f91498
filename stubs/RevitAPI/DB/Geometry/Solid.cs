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
            XYZ P(double x, double y, double z) => new XYZ(x, y, z);
            void Add(XYZ origin, XYZ normal, double area, params XYZ[] corners) =>
                s.Faces.items.Add(new PlanarFace(origin, normal, new Reference(element.Id, origin), area) { Corners = new System.Collections.Generic.List<XYZ>(corners) });
            double x0 = min.X, y0 = min.Y, z0 = min.Z, x1 = max.X, y1 = max.Y, z1 = max.Z;
            Add(new XYZ(c.X, c.Y, z1), XYZ.BasisZ, dx * dy, P(x0, y0, z1), P(x1, y0, z1), P(x1, y1, z1), P(x0, y1, z1));
            Add(new XYZ(c.X, c.Y, z0), -XYZ.BasisZ, dx * dy, P(x0, y0, z0), P(x0, y1, z0), P(x1, y1, z0), P(x1, y0, z0));
            Add(new XYZ(x1, c.Y, c.Z), XYZ.BasisX, dy * dz, P(x1, y0, z0), P(x1, y1, z0), P(x1, y1, z1), P(x1, y0, z1));
            Add(new XYZ(x0, c.Y, c.Z), -XYZ.BasisX, dy * dz, P(x0, y1, z0), P(x0, y0, z0), P(x0, y0, z1), P(x0, y1, z1));
            Add(new XYZ(c.X, y1, c.Z), XYZ.BasisY, dx * dz, P(x1, y1, z0), P(x0, y1, z0), P(x0, y1, z1), P(x1, y1, z1));
            Add(new XYZ(c.X, y0, c.Z), -XYZ.BasisY, dx * dz, P(x0, y0, z0), P(x1, y0, z0), P(x1, y0, z1), P(x0, y0, z1));
            return s;
        }

        /// <summary>The edges of the solid: each side of its faces, once.</summary>
        public EdgeArray Edges
        {
            get
            {
                var edges = new EdgeArray();
                foreach (Face f in Faces.items)
                    for (int i = 0; i < f.Corners.Count; i++)
                    {
                        XYZ a = f.Corners[i], b = f.Corners[(i + 1) % f.Corners.Count];
                        if (edges.items.Exists(e => e.AsCurve().GetEndPoint(0).IsAlmostEqualTo(b) && e.AsCurve().GetEndPoint(1).IsAlmostEqualTo(a))) continue;
                        edges.items.Add(new Edge(Line.CreateBound(a, b)));
                    }
                return edges;
            }
        }
    }
}
