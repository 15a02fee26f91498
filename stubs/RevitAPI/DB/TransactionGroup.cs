// Stand-in for the Revit API (Autodesk.Revit.DB): TransactionGroup, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Groups the transactions made while it is open, so they can be rolled back together.</summary>
    public class TransactionGroup : System.IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;
        private string name;

        public TransactionGroup(Document document) { this.document = document; }
        public TransactionGroup(Document document, string name) : this(document) { this.name = name; }

        public TransactionStatus Start()
        {
            if (document.InTransaction) throw new Exceptions.InvalidOperationException("A transaction group cannot be started inside an open transaction.");
            mark = document.LogMark;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name) { this.name = name; return Start(); }

        public TransactionStatus Commit() { RequireStarted(); return status = TransactionStatus.Committed; }

        /// <summary>Merges the group's transactions into one undo step; here it commits them.</summary>
        public TransactionStatus Assimilate() => Commit();

        public TransactionStatus RollBack()
        {
            RequireStarted();
            if (document.InTransaction) throw new Exceptions.InvalidOperationException("A transaction inside the group is still open.");
            document.UndoTo(mark);
            return status = TransactionStatus.RolledBack;
        }

        private void RequireStarted()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction group has not been started.");
        }

        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public string GetName() => name;
        public void Dispose() { if (status == TransactionStatus.Started && !document.InTransaction) RollBack(); }
    }
}
