using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: session unavailable.
    /// </summary>
    [Serializable]
    public class SISessionUnavailableException : SIException
    {
        public SISessionUnavailableException() : base() {}

        public SISessionUnavailableException(string message) : base(message) {}

        public SISessionUnavailableException(string message, Exception innerException) : base(message, innerException) {}
    }
}
