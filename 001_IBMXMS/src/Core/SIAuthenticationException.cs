using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: authentication.
    /// </summary>
    [Serializable]
    public class SIAuthenticationException : SIException
    {
        public SIAuthenticationException() : base() {}

        public SIAuthenticationException(string message) : base(message) {}

        public SIAuthenticationException(string message, Exception innerException) : base(message, innerException) {}
    }
}
