// Stand-in for the Revit API (Autodesk.Revit.DB): Grid, plain, for running the add-in outside Revit.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Grid : Element
    {
        protected internal Grid() { CategoryValue = BuiltInCategory.OST_Grids; }
        public Curve Curve => ((LocationCurve)Location).Curve;

        protected internal override BoundingBoxXYZ GetBox()
        {
            // A grid's 3D extents reach from the lowest level to above the highest, so every plan shows it.
            XYZ a = Curve.GetEndPoint(0), b = Curve.GetEndPoint(1);
            var levels = Document.Elements.OfType<Level>().Select(l => l.Elevation).ToList();
            double bottom = levels.Count > 0 ? System.Math.Min(levels.Min(), a.Z) : a.Z, top = (levels.Count > 0 ? levels.Max() : a.Z) + 10;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), bottom),
                Max = new XYZ(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), top)
            };
        }
    }
}
