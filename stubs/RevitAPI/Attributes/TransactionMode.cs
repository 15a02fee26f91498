// Stand-in for the Revit API (Autodesk.Revit.Attributes): TransactionMode, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
}
