using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: connection unavailable.
    /// </summary>
    [Serializable]
    public class SIConnectionUnavailableException : SIException
    {
        public SIConnectionUnavailableException() : base() {}

        public SIConnectionUnavailableException(string message) : base(message) {}

        public SIConnectionUnavailableException(string message, Exception innerException) : base(message, innerException) {}
    }
}
