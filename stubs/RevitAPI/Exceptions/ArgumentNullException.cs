// Stand-in for the Revit API (Autodesk.Revit.Exceptions): ArgumentNullException, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.Exceptions
{
    public class ArgumentNullException : System.ArgumentNullException
    {
        public ArgumentNullException() { }
        public ArgumentNullException(string message) : base(message) { }
    }
}
