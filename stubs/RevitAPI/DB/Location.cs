// Stand-in for the Revit API (Autodesk.Revit.DB): Location, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Where an element stands: a point or a curve.</summary>
    public abstract class Location
    {
        protected Location(Element owner) { Owner = owner; }
        internal Element Owner { get; }

        public abstract bool Move(XYZ translation);

        /// <summary>Rotates about the axis (a point-located element turns its orientation too, about any axis).</summary>
        public abstract bool Rotate(Line axis, double angle);

        internal static XYZ RotatePoint(XYZ p, Line axis, double angle) =>
            Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin).OfPoint(p);
    }
}
