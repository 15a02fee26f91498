// Stand-in for the Revit API (Autodesk.Revit.DB): Options, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>How to compute an element's geometry.</summary>
    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public View View { get; set; }
    }
}
