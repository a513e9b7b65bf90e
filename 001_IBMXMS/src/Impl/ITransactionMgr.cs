using System;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// Transaction manager.
  /// </summary>
	internal interface ITransactionMgr : IDisposable
	{
    /// <summary>
    /// Transaction.
    /// </summary>
    ISITransaction Transaction { get; }

    /// <summary>
    /// Commits a transaction.
    /// </summary>
    void Commit();

    /// <summary>
    /// Rollback a transaction.
    /// </summary>
    void Rollback();

    /// <summary>
    /// Closes the transaction manager.
    /// </summary>
    void Close();
	}
}
