using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Parses a topic pattern, whose wildcards respect the topic level separators: a level that is
    /// SUBTOPIC_MATCHONE_CHAR matches exactly one level, and a level that is '%' matches any
    /// number of levels (none included).
    /// </summary>
    internal class TopicPattern : Pattern
    {
        private string[] levels_;

        /// <summary>
        /// Returns Pattern.matchMany for a pattern that matches any topic, the topic string for a
        /// pattern with no wildcards, or a TopicPattern otherwise.
        /// </summary>
        internal static object ParsePattern(string pattern)
        {
            string[] levels = pattern.Split(MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR);
            if (pattern == "%")
                return matchMany;
            string one = MatchSpaceConstants.SUBTOPIC_MATCHONE_CHAR.ToString();
            if (Array.IndexOf(levels, "%") < 0 && Array.IndexOf(levels, one) < 0)
                return pattern;
            TopicPattern result = new TopicPattern();
            result.levels_ = levels;
            return result;
        }

        internal override bool Match(string value)
        {
            return Match(value.Split(MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR), 0, 0);
        }

        private bool Match(string[] topic, int t, int p)
        {
            if (p == levels_.Length)
                return t == topic.Length;
            if (levels_[p] == "%")
            {
                for (int skip = t; skip <= topic.Length; skip++)
                    if (Match(topic, skip, p + 1))
                        return true;
                return false;
            }
            if (t == topic.Length)
                return false;
            return (levels_[p] == MatchSpaceConstants.SUBTOPIC_MATCHONE_CHAR.ToString() || levels_[p] == topic[t])
                   && Match(topic, t + 1, p + 1);
        }
    }
}
