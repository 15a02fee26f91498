// Stand-in for the Revit API (Autodesk.Revit.DB): HostObject, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>An element that hosts others (floors here).</summary>
    public class HostObject : Element
    {
        protected internal HostObject() { }
    }
}
