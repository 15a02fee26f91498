// Stand-in for the Revit API (Autodesk.Revit.UI): UIControlledApplication, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    /// <summary>The session as an external application sees it while Revit starts.</summary>
    public class UIControlledApplication
    {
        public UIControlledApplication() { ControlledApplication = new ApplicationServices.ControlledApplication(); }
        public ApplicationServices.ControlledApplication ControlledApplication { get; }
    }
}
