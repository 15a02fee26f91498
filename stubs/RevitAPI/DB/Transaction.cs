// Stand-in for the Revit API (Autodesk.Revit.DB): Transaction, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>One undoable change to the document; only one may be open at a time.</summary>
    public class Transaction : System.IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;
        private string name;
        private FailureHandlingOptions options = new FailureHandlingOptions();

        public Transaction(Document document) { this.document = document; }
        public Transaction(Document document, string name) : this(document) { this.name = name; }

        public string GetName() => name;
        public void SetName(string name) { this.name = name; }

        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            if (string.IsNullOrEmpty(name)) throw new Exceptions.InvalidOperationException("The transaction has no name.");
            mark = document.BeginScope(true);
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name) { this.name = name; return Start(); }

        public TransactionStatus Commit()
        {
            RequireStarted();
            document.EndScope(mark, true, true);
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            RequireStarted();
            document.EndScope(mark, false, true);
            return status = TransactionStatus.RolledBack;
        }

        private void RequireStarted()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
        }

        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public FailureHandlingOptions GetFailureHandlingOptions() => options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { this.options = options; }
        public bool IsValidObject => true;

        /// <summary>A transaction left open is rolled back when disposed, as in Revit.</summary>
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }
}
