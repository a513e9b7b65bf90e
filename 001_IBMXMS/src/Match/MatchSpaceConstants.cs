namespace IBM.XMS.Match
{
    using System;

    /// <summary>
    /// Holds only constants, so it is never instantiated for state; the topic characters below are
    /// shared by topic parsing and matching.
    /// </summary>
    internal struct MatchSpaceConstants
    {
        /// <summary>
        /// The name of the class that implmements IMatching.
        /// </summary>
        public const String MATCHING_CLASS_NAME = "IBM.XMS.Match.Impl.MatchingImpl";
        /// <summary>
        /// Message group and resource bundle names used when looking up translated diagnostic
        /// messages.
        /// </summary>
        public const String MSG_GROUP = "XmsMatchspace";
        public const String MSG_BUNDLE = "amqmxmsstd.NLS.CWSIHMessages";

        /// <summary>
        /// This char must separate the elements of a topic.
        /// </summary>
        public static readonly char SUBTOPIC_SEPARATOR_CHAR = '/';

        /// <summary>
        /// This char matches a single element of a topic.
        /// </summary>
        public static readonly char SUBTOPIC_MATCHONE_CHAR = '*';

        /// <summary>
        /// This char must separate the general part of a topic from a specific one.
        /// </summary>
        public static readonly char SUBTOPIC_STOP_CHAR = '.';

        /// <summary>
        /// This char terminates a topic - no subtopics can be added afterwards.
        /// </summary>
        public static readonly char NONWILD_MARKER = (char)1;

        /// <summary>
        /// This string is an escape that can be used to include '/' in the Selector of a 
        /// TopicStub. Specifically, a '//' is replaced with a '/'.
        /// </summary>
        public static readonly string SUBTOPIC_DOUBLE_SEPARATOR_STRING = SUBTOPIC_SEPARATOR_CHAR.ToString() +
                                                                 SUBTOPIC_SEPARATOR_CHAR.ToString();

        /// <summary>
        /// This string is an escape that can be used to explicitly state the end of a 
        /// topic string. Specifically, a '//.' is replaced by a '/' and the TopicStub has 
        /// NonWild set.
        /// </summary>
        public static readonly string SUBTOPIC_DOUBLE_SEPARATOR_STOP_STRING = SUBTOPIC_DOUBLE_SEPARATOR_STRING +
                                                                       SUBTOPIC_STOP_CHAR;

    }
}
