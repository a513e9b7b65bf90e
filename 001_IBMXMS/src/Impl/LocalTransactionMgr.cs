/*
 * Manages one local transaction for a core connection: the Transaction getter creates it lazily on
 * first read, and Commit or Rollback ends it and clears the field so the next read starts a new
 * one. Commit and Rollback with nothing pending do nothing. Close, Dispose and the finalizer all
 * pass through Dispose(bool), but only the explicit calls roll back an outstanding transaction and
 * mark the manager disposed. After that, Transaction, Commit and Rollback throw
 * IllegalStateException.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    class LocalTransactionMgr : ITransactionMgr, IDisposable
    {
        #region Private members

        private bool disposed_ = false;
        /// <summary>
        /// Null whenever no transaction is pending. Set by the Transaction getter and cleared after
        /// commit, rollback or dispose.
        /// </summary>
        private ISIUncoordinatedTransaction transaction_ = null;
        private ISICoreConnection conn_ = null;
        private static readonly TraceComponent tc = Tr.Register(typeof(LocalTransactionMgr),
                                                       "XmsExternal",
                                                       "amqmxmsstd.NLS.CWSIAXMSMessages");

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conn">A reference to the underlying
        /// core ISICoreConnection</param>
        public LocalTransactionMgr(ISICoreConnection conn)
        {
            if(tc.EntryEnabled) Tr.Entry(tc,"ctor()");
            try
            {
                // Checked here so a null connection fails at construction instead of on the first
                // Transaction read.
                if(conn == null)
                {
                    if(tc.DebugEnabled) Tr.Debug(tc, "ctor(): conn == null");
                    throw new ArgumentNullException("conn");
                }
                conn_ = conn;
            }
            finally
            {
                if(tc.EntryEnabled) Tr.Exit(tc,"ctor()");
            }
        }
        #endregion Constructors

        #region Destructor

        ~LocalTransactionMgr()
        {
            // With disposing false nothing is rolled back and disposed_ stays unchanged; only the
            // trace calls run.
            Dispose(false);
        }

        #endregion Destructor

        #region Private methods

        private void Dispose(bool disposing)
        {
            if(tc.EntryEnabled) Tr.Entry(tc,"Dispose");
            // The disposed_ test makes a second Dispose or Close a no-op, so an outstanding
            // transaction is rolled back once at most.
            if (disposing && !disposed_)
            {
                // Rollback any changes if we are disposing
                if(transaction_ != null)
                {
                    transaction_.Rollback();
                    transaction_ = null;
                }
                disposed_ = true;
            }
            if(tc.EntryEnabled) Tr.Exit(tc, "Dispose");
        }
        #endregion Private methods

        #region ITransactionMgr methods

        /// <summary>
        /// The next three methods are the ITransactionMgr methods.
        /// </summary>
        public ISITransaction Transaction
        {
            get
            {
                if(tc.EntryEnabled) Tr.Entry(tc, "Transaction_get");
                // Without this check a disposed manager would silently create a new transaction on
                // the connection.
                if(disposed_)
                {
                    throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                                   "ILLEGAL_STATE_CWSJR1123",
                                                   new object[] { "Transaction.get_" },
                                                   null,
                                                   this, tc, null);
                }
                // Create a transaction if we don't have one
                if(transaction_ == null)
                {
                    // Later reads return this same transaction until Commit, Rollback or Dispose
                    // clears transaction_.
                    transaction_ = conn_.CreateUncoordinatedTransaction();
                }
                if(tc.EntryEnabled) Tr.Exit(tc, "Transaction_get");
                return transaction_;
            }
        } // Transaction

        public void Commit()
        {
            if(tc.EntryEnabled) Tr.Entry(tc, "Commit");
            if(disposed_)
            {
                throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                               "ILLEGAL_STATE_CWSJR1123",
                                               new object[] { "Commit" },
                                               null,
                                               this, tc, null);
            }
            // Committing with no pending transaction, such as before any Transaction read, is a
            // no-op and not an error.
            if(transaction_ != null)
            {
                transaction_.Commit();
                // Cleared so the next Transaction read creates a fresh transaction instead of
                // reusing a finished one.
                transaction_ = null;
            }
            if(tc.EntryEnabled) Tr.Exit(tc, "Commit");
        } // Commit

        public void Rollback()
        {
            if(tc.EntryEnabled) Tr.Entry(tc, "Rollback");
            if(disposed_)
            {
                throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                               "ILLEGAL_STATE_CWSJR1123",
                                               new object[] { "Rollback" },
                                               null,
                                               this, tc, null);
            }
            if(transaction_ != null)
            {
                transaction_.Rollback();
                transaction_ = null;
            }
            if(tc.EntryEnabled) Tr.Exit(tc, "Rollback");
        } // Rollback

        /// <summary>
        /// Close and Dispose release the transaction manager,
        ///    rolling back any outstanding transaction.
        /// </summary>
        public void Close()
        {
            if(tc.EntryEnabled) Tr.Entry(tc, "Close");
            // Close is another route into Dispose(), so calling both is harmless because of the
            // disposed_ guard.
            Dispose();
	        if(tc.EntryEnabled) Tr.Exit(tc, "Close");
        } // Close

        public void Dispose()
        {
            if(tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
            Dispose(true);
            // The finalizer is suppressed because Dispose(true) has already done the rollback; the
            // finalizer path would only trace.
            GC.SuppressFinalize(this);
            if(tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
        } // Dispose

        #endregion ITransactionMgr methods
    }
}
