using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: connection lost.
    /// </summary>
    [Serializable]
    public class SIConnectionLostException : SIException
    {
        public SIConnectionLostException() : base() {}

        public SIConnectionLostException(string message) : base(message) {}

        public SIConnectionLostException(string message, Exception innerException) : base(message, innerException) {}
    }
}
