using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTransaction
    {
        /// <summary>Lets the transaction commit over warnings: they are deleted instead of shown.</summary>
        public static void HandleError(this Transaction transaction)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new WarningSwallower());
            transaction.SetFailureHandlingOptions(options);
        }

        private class WarningSwallower : IFailuresPreprocessor
        {
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                foreach (var failure in failuresAccessor.GetFailureMessages()) failuresAccessor.DeleteWarning(failure);
                return FailureProcessingResult.Continue;
            }
        }
    }
}
