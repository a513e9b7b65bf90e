using System;
using System.IO;

namespace IBM.XMS.Match.Impl
{
    /// <summary>
    /// A MatchSpace: holds targets under the conjunctions of their selectors, in a tree of
    /// matchers rooted at one identifier, and finds those a message satisfies.
    /// </summary>
    internal class MatchSpaceImpl : IMatchSpace
    {
        private Identifier rootId_;
        private bool enableCacheing_;
        // The tree of matchers (null while empty) and the residual expressions interned under it.
        private ContentMatcher matchTree_;
        private InternTable subExpr_ = new InternTable();

        internal MatchSpaceImpl(Identifier rootId, bool enableCacheing)
        {
            rootId_ = rootId;
            enableCacheing_ = enableCacheing;
        }

        /// <summary>
        /// Files the target below the matchers for the conjunction's simple tests (ordered by the
        /// ordinal positions of their identifiers), with its residual at the end.
        /// </summary>
        public virtual void AddTarget(IConjunction conjunction, MatchTarget obj)
        {
            lock (this)
            {
                matchTree_ = Factory.CreateMatcher(-1, conjunction, matchTree_);
                matchTree_.Put(conjunction, obj, subExpr_);
            }
        }

        /// <summary>
        /// True when the topic holds wildcards (a level that is SUBTOPIC_MATCHONE_CHAR or '%');
        /// throws InvalidTopicSyntaxException for an empty topic, an empty level, or a wildcard
        /// inside a level.
        /// </summary>
        public virtual bool CheckTopicSyntax(string topic)
        {
            if (topic == null || topic.Length == 0)
                throw new InvalidTopicSyntaxException("empty topic");
            bool wild = false;
            foreach (string level in topic.Split(MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR))
            {
                bool one = level == MatchSpaceConstants.SUBTOPIC_MATCHONE_CHAR.ToString();
                if (level.Length == 0 || (!one && level != "%" && (level.IndexOf(MatchSpaceConstants.SUBTOPIC_MATCHONE_CHAR) >= 0 || level.IndexOf('%') >= 0)))
                    throw new InvalidTopicSyntaxException(topic);
                wild |= one || level == "%";
            }
            return wild;
        }

        /// <summary>
        /// An event (publication) topic names one topic: any wildcard is an error.
        /// </summary>
        public virtual void CheckEventTopicSyntax(string topic)
        {
            if (CheckTopicSyntax(topic))
                throw new InvalidTopicSyntaxException(topic);
        }

        /// <summary>
        /// Adds to result the targets whose selectors the message satisfies; rootValue is the
        /// value of the root identifier, or null to read it from the message.
        /// </summary>
        public virtual void Search(object rootValue, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {
            ContentMatcher tree = matchTree_;
            if (tree != null)
                tree.Get(rootValue, msg, cache, result);
        }

        public virtual void RemoveTarget(IConjunction conjunction, MatchTarget target)
        {
            lock (this)
            {
                if (matchTree_ == null)
                    throw new InvalidOperationException();
                matchTree_ = matchTree_.Remove(conjunction, target, subExpr_, -1);
            }
        }

        public virtual void Statistics(StreamWriter wtr)
        {
            wtr.WriteLine("MatchSpace on " + (rootId_ == null ? null : rootId_.Name) + ": " +
                          (matchTree_ == null ? "empty" : "root " + matchTree_.GetType().Name) +
                          ", " + subExpr_.Count + " interned residuals, cacheing " + enableCacheing_);
        }

        public virtual void Clear()
        {
            lock (this)
            {
                matchTree_ = null;
                subExpr_.Clear();
            }
        }
    }
}
