// Stand-in for the Revit API (Autodesk.Revit.DB): SetComparisonResult, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>How two curves relate, as answered by Curve.Intersect.</summary>
    public enum SetComparisonResult
    {
        /// <summary>No common point.</summary>
        Disjoint,
        /// <summary>They meet at isolated points, or partly overlap.</summary>
        Overlap,
        /// <summary>This curve lies within the other one.</summary>
        Subset,
        /// <summary>The other curve lies within this one.</summary>
        Superset,
        /// <summary>The two curves coincide.</summary>
        Equal,
    }
}
