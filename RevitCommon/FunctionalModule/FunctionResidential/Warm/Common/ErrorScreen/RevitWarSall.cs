using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.ErrorScreen
{
    public static class RevitWarSall
    {
        /// <summary>Makes the transaction pass over warnings (deleted before commit, not shown).</summary>
        public static void HandleError(Transaction transaction) => JtTransaction.HandleError(transaction, null);
    }
}
