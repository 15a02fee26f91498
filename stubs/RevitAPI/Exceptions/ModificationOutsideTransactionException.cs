// Stand-in for the Revit API (Autodesk.Revit.Exceptions): ModificationOutsideTransactionException, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.Exceptions
{
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException() { }
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
}
