// Stand-in for the Revit API (Autodesk.Revit.DB): Options, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>What geometry to return for an element.</summary>
    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;
    }
}

