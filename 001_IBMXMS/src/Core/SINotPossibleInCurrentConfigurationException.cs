using System;

namespace IBM.XMS.Core
{
    /// <summary>
    /// Raised by the core connection layer: not possible in current configuration.
    /// </summary>
    [Serializable]
    public class SINotPossibleInCurrentConfigurationException : SIException
    {
        public SINotPossibleInCurrentConfigurationException() : base() {}

        public SINotPossibleInCurrentConfigurationException(string message) : base(message) {}

        public SINotPossibleInCurrentConfigurationException(string message, Exception innerException) : base(message, innerException) {}
    }
}
