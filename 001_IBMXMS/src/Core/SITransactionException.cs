using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: transaction.
    /// </summary>
    [Serializable]
    public class SITransactionException : SIException
    {
        public SITransactionException() : base() {}

        public SITransactionException(string message) : base(message) {}

        public SITransactionException(string message, Exception innerException) : base(message, innerException) {}
    }
}
