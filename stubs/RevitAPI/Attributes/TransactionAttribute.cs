// Stand-in for the Revit API (Autodesk.Revit.Attributes): TransactionAttribute, plain, for running the add-in outside Revit.
using System;

namespace Autodesk.Revit.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}
