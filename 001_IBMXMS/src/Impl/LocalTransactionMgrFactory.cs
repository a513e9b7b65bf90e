/*
 * Supplies a LocalTransactionMgr for each call, wrapping the given core connection; a null
 * connection makes that constructor throw ArgumentNullException.
 */
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
    class LocalTransactionMgrFactory : TransactionMgrFactory
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public LocalTransactionMgrFactory()
        {
        } // Constructor

        #endregion Constructors

        #region Methods

        override public ITransactionMgr CreateTransactionMgr(ISICoreConnection connection)
        {
            return new LocalTransactionMgr(connection);
        } // CreateTransactionMgr

        #endregion Methods
    }
}
