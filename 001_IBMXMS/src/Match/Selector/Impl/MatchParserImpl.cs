using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// The selector parser over MatchParserImplTokenManager: reads a selector string into a tree
    /// of ISelector nodes.
    /// </summary>
    internal class MatchParserImpl : MatchParser
    {
        private ISelector selector_;

        public virtual ISelector Selector
        {
            get { return selector_; }
        }

        /// <summary>
        /// Makes the parser (a new one when parser is null) ready to parse selector, strictly to
        /// the JMS grammar when strict is set.
        /// </summary>
        internal static MatchParser Prime(MatchParser parser, string selector, bool strict)
        {
            // The grammar comes with the selector engine (V6 issue).
            throw new NotImplementedException("MatchParserImpl.Prime");
        }
    }
}
