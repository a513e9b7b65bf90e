namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Token kinds and lexical states shared by the selector parser and its token manager.
    /// </summary>
    internal class MatchParserImplConstants
    {
        /// <summary>End of the selector text.</summary>
        internal const int EOF = 0;

        /// <summary>Operators and punctuation, in the token manager's kind numbers.</summary>
        internal const int LT = 1, GT = 2, LE = 3, GE = 4, NE = 5, EQ = 6, PLUS = 7, MINUS = 8,
            TIMES = 9, DIV = 10, LPAREN = 11, RPAREN = 12, COMMA = 13;

        /// <summary>Keywords (case-insensitive).</summary>
        internal const int IS = 19, IN = 20, BETWEEN = 21, LIKE = 22, ESCAPE = 23, OR = 24, AND = 25,
            NOT = 26, NULL = 27, TRUE = 28, FALSE = 29;

        /// <summary>Identifiers, a double-quoted identifier, numeric and string literals.</summary>
        internal const int IDENTIFIER = 30, QUOTED_IDENTIFIER = 31, INTEGER_LITERAL = 35,
            FLOATING_POINT_LITERAL = 36, STRING_LITERAL = 38;

        /// <summary>The only lexical state.</summary>
        internal const int DEFAULT = 0;
    }
}
