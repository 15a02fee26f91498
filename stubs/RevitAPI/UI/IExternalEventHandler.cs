// Stand-in for the Revit API (Autodesk.Revit.UI): IExternalEventHandler, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    /// <summary>The work an external event runs when Revit raises it, with the API available.</summary>
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }
}
