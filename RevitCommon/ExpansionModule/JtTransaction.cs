using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTransaction
    {
        /// <summary>Lets a transaction commit past its warnings: they are deleted as they come.</summary>
        public static void HandleError(Transaction transaction)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new WarningDeleter());
            transaction.SetFailureHandlingOptions(options);
        }

        private class WarningDeleter : IFailuresPreprocessor
        {
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                foreach (var f in failuresAccessor.GetFailureMessages()) failuresAccessor.DeleteWarning(f);
                return FailureProcessingResult.Continue;
            }
        }
    }
}
