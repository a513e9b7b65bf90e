using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// One token of the selector text, as the token manager returns it.
    /// </summary>
    internal class Token
    {
        /// <summary>The kind of the token, one of the constants of MatchParserImplConstants.</summary>
        internal int kind;

        internal int beginLine;
        internal int beginColumn;
        internal int endLine;
        internal int endColumn;

        /// <summary>The text of the token.</summary>
        internal string image;

        /// <summary>The next token, once the parser has read ahead.</summary>
        internal Token next;

        public override string ToString()
        {
            return image;
        }

        internal static Token NewToken(int ofKind)
        {
            return new Token();
        }
    }
}
