// Stand-in for the Revit API (Autodesk.Revit.Exceptions): ArgumentException, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException() { }
        public ArgumentException(string message) : base(message) { }
    }
}
