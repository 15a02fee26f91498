// Stand-in for the Revit API (Autodesk.Revit.DB): BoundingBoxXYZ, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A box from Min to Max, in the coordinates given by Transform (identity unless set).</summary>
    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
    }
}
