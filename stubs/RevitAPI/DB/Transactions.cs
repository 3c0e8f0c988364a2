// Stand-in for Autodesk Revit's API: transactions with the rules the add-in relies on (one open transaction per
// document, writes only inside one, roll-back restores the model as it was at Start).
using System;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public partial class Transaction : IDisposable
    {
        readonly Document doc;
        JObject snapshot;
        TransactionStatus status = TransactionStatus.Uninitialized;
        FailureHandlingOptions options = new FailureHandlingOptions();
        public Transaction(Document document) { doc = document; }
        public Transaction(Document document, string name) : this(document) { Name = name; }
        string Name;
        public string GetName() => Name;
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Start()
        {
            if (doc.OpenTransaction != null || status == TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed yet, or the document is in a state in which it cannot start a new transaction.");
            snapshot = doc.Write();
            doc.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }
        public TransactionStatus Commit()
        {
            // No regeneration or failure processing runs here, so Commit never comes back
            // RolledBack, as it can in Revit when errors remain unresolved.
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started yet.");
            doc.OpenTransaction = null;
            return status = TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started yet.");
            doc.Read(snapshot);
            doc.OpenTransaction = null;
            return status = TransactionStatus.RolledBack;
        }
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public bool IsValidObject => true;
        public FailureHandlingOptions GetFailureHandlingOptions() => options;
        public void SetFailureHandlingOptions(FailureHandlingOptions o) => options = o;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public partial class SubTransaction : IDisposable
    {
        readonly Document doc;
        JObject snapshot;
        TransactionStatus status = TransactionStatus.Uninitialized;
        public SubTransaction(Document document) { doc = document; }
        public TransactionStatus Start()
        {
            if (doc.OpenTransaction == null) throw new Exceptions.InvalidOperationException("The document has no open transaction.");
            snapshot = doc.Write();
            return status = TransactionStatus.Started;
        }
        /// <summary>
        /// There is no check that Start was called first; Revit throws for a sub-transaction that
        /// has not been started.
        /// </summary>
        public TransactionStatus Commit() => status = TransactionStatus.Committed;
        public TransactionStatus RollBack() { doc.Read(snapshot); return status = TransactionStatus.RolledBack; }
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public partial class FailureHandlingOptions
    {
        /// <summary>
        /// The flag is ignored; this stub keeps no failure messages to clear.
        /// </summary>
        public FailureHandlingOptions SetClearAfterRollback(bool b) => this;
    }

}

namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException { public ApplicationException(string m) : base(m) { } }
    public partial class InvalidOperationException : ApplicationException { public InvalidOperationException(string m) : base(m) { } }
    public partial class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string m) : base(m) { } }
    public partial class ArgumentException : ApplicationException { public ArgumentException(string m) : base(m) { } }
    public partial class ArgumentNullException : ArgumentException { public ArgumentNullException(string m) : base(m) { } }
    public partial class OperationCanceledException : ApplicationException { public OperationCanceledException(string m) : base(m) { } }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }
    [AttributeUsage(AttributeTargets.Class)] public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode m) { Mode = m; } public TransactionMode Mode { get; } }
    [AttributeUsage(AttributeTargets.Class)] public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption o) { } }
}
