using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: durable subscription already exists.
    /// </summary>
    [Serializable]
    public class SIDurableSubscriptionAlreadyExistsException : SIException
    {
        public SIDurableSubscriptionAlreadyExistsException() : base() {}

        public SIDurableSubscriptionAlreadyExistsException(string message) : base(message) {}

        public SIDurableSubscriptionAlreadyExistsException(string message, Exception innerException) : base(message, innerException) {}
    }
}
