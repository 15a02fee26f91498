// Stand-in for the Revit API (Autodesk.Revit.DB): Grid, plain, for running the add-in outside Revit.
using System.Linq;
namespace Autodesk.Revit.DB
{
    public class Grid : Element
    {
        protected internal Grid() { CategoryValue = BuiltInCategory.OST_Grids; }
        public Curve Curve => ((LocationCurve)Location).Curve;

        /// <summary>A grid is a vertical datum plane: its extent spans every height, so every plan shows it.</summary>
        protected internal override BoundingBoxXYZ GetBox()
        {
            XYZ a = Curve.GetEndPoint(0), b = Curve.GetEndPoint(1);
            return new BoundingBoxXYZ
            {
                Min = new XYZ(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), -1e4),
                Max = new XYZ(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), 1e4)
            };
        }
    }
}

