// Stand-in for the Revit API (Autodesk.Revit.UI): IExternalApplication, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }
}
