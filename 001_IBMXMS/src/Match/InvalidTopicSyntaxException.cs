using System;

namespace IBM.XMS.Match
{

    /// <summary> This exception indicates an invalid character is found in a topic
    /// string that is to be parsed by a TopicParser.
    /// </summary>
    [Serializable]
    public class InvalidTopicSyntaxException : Exception
    {
        /// <summary> Alternative constructor that takes a message. Used to give the illegal
        /// character ?
        /// </summary>
        /// <param name="msg">message containing the mad character.
        /// </param>
        public InvalidTopicSyntaxException(String msg) : base(msg) { }
    }
}
