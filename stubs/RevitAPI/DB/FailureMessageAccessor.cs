// Stand-in for the Revit API (Autodesk.Revit.DB): FailureMessageAccessor, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class FailureMessageAccessor
    {
        internal FailureMessageAccessor() { }
        public FailureDefinitionId GetFailureDefinitionId() => null;
    }
}
