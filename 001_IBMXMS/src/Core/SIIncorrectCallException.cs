using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: incorrect call.
    /// </summary>
    [Serializable]
    public class SIIncorrectCallException : SIException
    {
        public SIIncorrectCallException() : base() {}

        public SIIncorrectCallException(string message) : base(message) {}

        public SIIncorrectCallException(string message, Exception innerException) : base(message, innerException) {}
    }
}
