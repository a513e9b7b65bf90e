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

        internal MatchSpaceImpl(Identifier rootId, bool enableCacheing)
        {
            rootId_ = rootId;
            enableCacheing_ = enableCacheing;
        }

        // The matcher tree comes with the selector engine (V6 issue).
        public virtual void AddTarget(IConjunction conjunction, MatchTarget obj)
        {
            throw new NotImplementedException("MatchSpaceImpl.AddTarget");
        }

        public virtual bool CheckTopicSyntax(string topic)
        {
            throw new NotImplementedException("MatchSpaceImpl.CheckTopicSyntax");
        }

        public virtual void CheckEventTopicSyntax(string topic)
        {
            throw new NotImplementedException("MatchSpaceImpl.CheckEventTopicSyntax");
        }

        public virtual void Search(object rootValue, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {
            throw new NotImplementedException("MatchSpaceImpl.Search");
        }

        public virtual void RemoveTarget(IConjunction conjunction, MatchTarget target)
        {
            throw new NotImplementedException("MatchSpaceImpl.RemoveTarget");
        }

        public virtual void Statistics(StreamWriter wtr)
        {
            throw new NotImplementedException("MatchSpaceImpl.Statistics");
        }

        public virtual void Clear()
        {
            throw new NotImplementedException("MatchSpaceImpl.Clear");
        }
    }
}
