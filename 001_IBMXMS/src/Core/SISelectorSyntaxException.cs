using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: selector syntax.
    /// </summary>
    [Serializable]
    public class SISelectorSyntaxException : SIException
    {
        public SISelectorSyntaxException() : base() {}

        public SISelectorSyntaxException(string message) : base(message) {}

        public SISelectorSyntaxException(string message, Exception innerException) : base(message, innerException) {}
    }
}
