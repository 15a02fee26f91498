// Stand-in for the Revit API (Autodesk.Revit.DB): OverrideGraphicSettings, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>How a view draws one element differently: here its line colour.</summary>
    public class OverrideGraphicSettings
    {
        public Color ProjectionLineColor { get; private set; }
        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = color; return this; }
    }
}
