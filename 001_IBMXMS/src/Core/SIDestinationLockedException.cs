using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: destination locked.
    /// </summary>
    [Serializable]
    public class SIDestinationLockedException : SIException
    {
        public SIDestinationLockedException() : base() {}

        public SIDestinationLockedException(string message) : base(message) {}

        public SIDestinationLockedException(string message, Exception innerException) : base(message, innerException) {}
    }
}
