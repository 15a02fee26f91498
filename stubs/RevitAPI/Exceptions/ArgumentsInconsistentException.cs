// Stand-in for the Revit API (Autodesk.Revit.Exceptions): ArgumentsInconsistentException, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.Exceptions
{
    /// <summary>Thrown when arguments are valid alone but not together, e.g. a line whose ends are too close.</summary>
    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
}
