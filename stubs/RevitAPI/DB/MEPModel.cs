// Stand-in for the Revit API (Autodesk.Revit.DB): MEPModel, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>The MEP side of a family instance: its connectors.</summary>
    public class MEPModel
    {
        internal MEPModel(ConnectorManager manager) { ConnectorManager = manager; }
        public ConnectorManager ConnectorManager { get; }
    }
}
