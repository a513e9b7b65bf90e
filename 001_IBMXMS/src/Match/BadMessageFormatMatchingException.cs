using System;

namespace IBM.XMS.Match
{
    /// <summary> This exception indicates a msg is of incorrect format or that
    /// the matching op is attempted on a value of incorrect type.
    /// </summary>
    [Serializable]
    public class BadMessageFormatMatchingException : Exception
    {
        /// <summary> Alternative constructor used when actual exception occurs
        /// and we wish to indicate a matching exception occured
        /// </summary>
        public BadMessageFormatMatchingException() : base() { }

        /// <summary> Alternative constructor used when the matching api
        /// gets an exception and we would like to encapsulate it.
        /// </summary>
        public BadMessageFormatMatchingException(String s) : base("Error in matching: " + s) { }

    }
}
