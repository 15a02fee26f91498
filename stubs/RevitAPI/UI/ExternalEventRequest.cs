// Stand-in for the Revit API (Autodesk.Revit.UI): ExternalEventRequest, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
        Denied,
        TimedOut
    }
}



