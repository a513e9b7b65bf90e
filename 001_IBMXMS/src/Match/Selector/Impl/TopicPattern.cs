using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Parses a topic pattern, whose wildcards respect the topic level separators.
    /// </summary>
    internal class TopicPattern : Pattern
    {
        /// <summary>
        /// Returns Pattern.matchMany for a pattern that matches any topic, the topic string for a
        /// pattern with no wildcards, or a TopicPattern otherwise.
        /// </summary>
        internal static object ParsePattern(string pattern)
        {
            // The selector engine's behaviour comes with the V6 issue.
            throw new NotImplementedException("TopicPattern.ParsePattern");
        }
    }
}
