// Stand-in for the Revit API (Autodesk.Revit.UI): IExternalEventHandler, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    /// <summary>The work a modeless window hands to Revit through an ExternalEvent.</summary>
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }
}




