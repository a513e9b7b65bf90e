/*
 * Exception for malformed UTF data; its three constructors pass a message and an inner exception
 * through to Exception.
 */
using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Signals malformed UTF data.
    /// </summary>
    public class UTFDataFormatException : Exception
    {
        public UTFDataFormatException()
        {
        }

        public UTFDataFormatException(string message)
            : base(message)
        {
        }

        public UTFDataFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
