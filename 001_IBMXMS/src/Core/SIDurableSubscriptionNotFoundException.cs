using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: durable subscription not found.
    /// </summary>
    [Serializable]
    public class SIDurableSubscriptionNotFoundException : SIException
    {
        public SIDurableSubscriptionNotFoundException() : base() {}

        public SIDurableSubscriptionNotFoundException(string message) : base(message) {}

        public SIDurableSubscriptionNotFoundException(string message, Exception innerException) : base(message, innerException) {}
    }
}
