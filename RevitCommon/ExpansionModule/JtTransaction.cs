using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTransaction
    {
        /// <summary>Lets the transaction commit through warnings: they are deleted instead of shown.</summary>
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
                foreach (var message in failuresAccessor.GetFailureMessages())
                    failuresAccessor.DeleteWarning(message);
                return FailureProcessingResult.Continue;
            }
        }
    }
}
