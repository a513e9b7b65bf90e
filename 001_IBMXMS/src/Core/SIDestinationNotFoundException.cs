using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: destination not found.
    /// </summary>
    [Serializable]
    public class SIDestinationNotFoundException : SIException
    {
        public SIDestinationNotFoundException() : base() {}

        public SIDestinationNotFoundException(string message) : base(message) {}

        public SIDestinationNotFoundException(string message, Exception innerException) : base(message, innerException) {}
    }
}
