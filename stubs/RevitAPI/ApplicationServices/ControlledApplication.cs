// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices): ControlledApplication, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The session as an application sees it at start-up.</summary>
    public class ControlledApplication
    {
        internal ControlledApplication() { }
        public string VersionNumber => "2018";
    }
}
