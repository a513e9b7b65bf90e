using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: invalid destination prefix.
    /// </summary>
    [Serializable]
    public class SIInvalidDestinationPrefixException : SIException
    {
        public SIInvalidDestinationPrefixException() : base() {}

        public SIInvalidDestinationPrefixException(string message) : base(message) {}

        public SIInvalidDestinationPrefixException(string message, Exception innerException) : base(message, innerException) {}
    }
}
