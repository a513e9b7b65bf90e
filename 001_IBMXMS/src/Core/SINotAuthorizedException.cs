using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: not authorized.
    /// </summary>
    [Serializable]
    public class SINotAuthorizedException : SIException
    {
        public SINotAuthorizedException() : base() {}

        public SINotAuthorizedException(string message) : base(message) {}

        public SINotAuthorizedException(string message, Exception innerException) : base(message, innerException) {}
    }
}
