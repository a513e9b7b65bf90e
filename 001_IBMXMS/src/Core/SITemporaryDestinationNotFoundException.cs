using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: temporary destination not found.
    /// </summary>
    [Serializable]
    public class SITemporaryDestinationNotFoundException : SIException
    {
        public SITemporaryDestinationNotFoundException() : base() {}

        public SITemporaryDestinationNotFoundException(string message) : base(message) {}

        public SITemporaryDestinationNotFoundException(string message, Exception innerException) : base(message, innerException) {}
    }
}
