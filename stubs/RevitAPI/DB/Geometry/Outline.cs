// Stand-in for the Revit API (Autodesk.Revit.DB): Outline, plain geometry for running the add-in outside Revit.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>An axis-aligned box given by its minimum and maximum corners (kept as given).</summary>
    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint)
        {
            MinimumPoint = minimumPoint ?? throw new Exceptions.ArgumentNullException(nameof(minimumPoint));
            MaximumPoint = maximumPoint ?? throw new Exceptions.ArgumentNullException(nameof(maximumPoint));
        }

        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }

        /// <summary>Grows the box so that it holds <paramref name="point"/>.</summary>
        public void AddPoint(XYZ point)
        {
            MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, point.X), Math.Min(MinimumPoint.Y, point.Y), Math.Min(MinimumPoint.Z, point.Z));
            MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, point.X), Math.Max(MaximumPoint.Y, point.Y), Math.Max(MaximumPoint.Z, point.Z));
        }

        /// <summary>Whether the two boxes share a point, give or take <paramref name="tolerance"/>.</summary>
        public bool Intersects(Outline outline, double tolerance) =>
            MinimumPoint.X <= outline.MaximumPoint.X + tolerance && outline.MinimumPoint.X <= MaximumPoint.X + tolerance
            && MinimumPoint.Y <= outline.MaximumPoint.Y + tolerance && outline.MinimumPoint.Y <= MaximumPoint.Y + tolerance
            && MinimumPoint.Z <= outline.MaximumPoint.Z + tolerance && outline.MinimumPoint.Z <= MaximumPoint.Z + tolerance;
    }
}
