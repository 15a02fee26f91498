// Stand-in for the Revit API (Autodesk.Revit.UI): PostableCommand, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    /// <summary>Revit commands an add-in can post (the ones the add-in names; others by number).</summary>
    public enum PostableCommand { FloorPlan = 32949, Section = 32955 }
}
