// Stand-in for the Revit API (Autodesk.Revit.DB): FailureProcessingResult, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum FailureProcessingResult { Continue, ProceedWithRollBack, ProceedWithCommit, WaitForUserInput }
}
