using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtTransaction
    {
        /// <summary>
        /// Makes the transaction pass over warnings: they are deleted before commit instead of being
        /// shown (their count is noted in message when one is given).
        /// </summary>
        public static void HandleError(Transaction transaction, StringBuilder message)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new WarningSwallower(message));
            transaction.SetFailureHandlingOptions(options);
        }

        private class WarningSwallower : IFailuresPreprocessor
        {
            private readonly StringBuilder message;
            public WarningSwallower(StringBuilder message) { this.message = message; }

            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                var failures = failuresAccessor.GetFailureMessages();
                foreach (var f in failures) failuresAccessor.DeleteWarning(f);
                if (failures.Count > 0) message?.AppendLine("已忽略警告: " + failures.Count);
                return FailureProcessingResult.Continue;
            }
        }
        /// <summary>Lets the transaction commit through warnings: they are deleted instead of shown.</summary>
        public static void HandleError(this Transaction transaction)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new WarningSwallower(null));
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





