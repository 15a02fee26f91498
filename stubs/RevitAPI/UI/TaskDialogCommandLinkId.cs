// Stand-in for the Revit API (Autodesk.Revit.UI): TaskDialogCommandLinkId, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }
}
