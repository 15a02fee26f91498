// Stand-in for the Revit API (Autodesk.Revit.Exceptions): OperationCanceledException, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : System.OperationCanceledException
    {
        public OperationCanceledException() { }
        public OperationCanceledException(string message) : base(message) { }
    }
}
