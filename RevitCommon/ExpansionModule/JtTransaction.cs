using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTransaction
    {
        /// <summary>Makes the transaction drop the warnings Revit raises, so they do not stop the commit.</summary>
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
