// Stand-in for the Revit API (Autodesk.Revit.DB): TransactionStatus, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }
}
