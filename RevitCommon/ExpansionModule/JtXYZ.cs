using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);
    

        /// <summary>Whether the two points lie within tolerance (feet) of each other.</summary>
        public static bool IsEqual(this XYZ point, XYZ other, double tolerance) => point.DistanceTo(other) <= tolerance;
}
}
