using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: error.
    /// </summary>
    [Serializable]
    public class SIErrorException : SIException
    {
        public SIErrorException() : base() {}

        public SIErrorException(string message) : base(message) {}

        public SIErrorException(string message, Exception innerException) : base(message, innerException) {}
    }
}
