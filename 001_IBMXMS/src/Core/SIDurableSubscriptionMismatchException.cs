using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: durable subscription mismatch.
    /// </summary>
    [Serializable]
    public class SIDurableSubscriptionMismatchException : SIException
    {
        public SIDurableSubscriptionMismatchException() : base() {}

        public SIDurableSubscriptionMismatchException(string message) : base(message) {}

        public SIDurableSubscriptionMismatchException(string message, Exception innerException) : base(message, innerException) {}
    }
}
