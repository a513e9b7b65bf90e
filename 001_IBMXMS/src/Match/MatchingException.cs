using System;

namespace IBM.XMS.Match
{
    /// <summary> This exception indicates an error has occurred within the matching api.
    /// </summary>
    [Serializable]
    public class MatchingException : Exception
    {
        /// <summary> Default constructor.
        /// </summary>
        public MatchingException() : base() { }

        /// <summary> Alternative constructor that takes one arg
        /// Used when we want to rethrow an ex (discarding the original
        /// exception).
        /// </summary>
        public MatchingException(String s) : base("Severe error in matching: " + s) { }

        /// <summary> Alternative constructor that takes the causing exception
        /// </summary>
        /// <param name="e">the exception thrown 
        /// </param>
        public MatchingException(Exception e) : base("Severe error in matching: ",e) { }



    }
}
