namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Token kinds and lexical states shared by the selector parser and its token manager.
    /// </summary>
    internal class MatchParserImplConstants
    {
        /// <summary>End of the selector text.</summary>
        internal const int EOF = 0;

        /// <summary>The only lexical state.</summary>
        internal const int DEFAULT = 0;
    }
}
