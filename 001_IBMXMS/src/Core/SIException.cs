using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Base of the exceptions the core (SI) connection layer raises.
    /// </summary>
    [Serializable]
    public class SIException : Exception
    {
        public SIException() : base() {}

        public SIException(string message) : base(message) {}

        public SIException(string message, Exception innerException) : base(message, innerException) {}
    }
}
