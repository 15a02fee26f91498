// Stand-in for the Revit API (Autodesk.Revit.DB): SubTransaction, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A part of an open transaction that can be rolled back alone.</summary>
    public class SubTransaction : System.IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;

        public SubTransaction(Document document) { this.document = document; }

        public TransactionStatus Start()
        {
            if (!document.InTransaction) throw new Exceptions.InvalidOperationException("A sub-transaction can only be active inside an open Transaction.");
            mark = document.BeginScope(false);
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() { End(true); return status = TransactionStatus.Committed; }
        public TransactionStatus RollBack() { End(false); return status = TransactionStatus.RolledBack; }

        private void End(bool commit)
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The sub-transaction has not been started.");
            document.EndScope(mark, commit, false);
        }

        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }
}
