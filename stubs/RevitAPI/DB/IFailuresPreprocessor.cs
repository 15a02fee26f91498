// Stand-in for the Revit API (Autodesk.Revit.DB): IFailuresPreprocessor, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }
}
