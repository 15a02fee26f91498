// Stand-in for the Revit API (Autodesk.Revit.Exceptions): InvalidOperationException, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException() { }
        public InvalidOperationException(string message) : base(message) { }
    }
}
