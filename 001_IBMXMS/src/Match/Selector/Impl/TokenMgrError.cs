using System;
using System.Text;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Raised by the token manager when the selector text holds a character it cannot read.
    /// </summary>
    [Serializable]
    internal class TokenMgrError : Error
    {
        /// <summary>Reason: a lexical error.</summary>
        internal const int LEXICAL_ERROR = 0;
        /// <summary>Reason: an invalid lexical state was asked for.</summary>
        internal const int INVALID_LEXICAL_STATE = 2;

        internal int errorCode;

        internal TokenMgrError(string message, int reason) : base(message)
        {
            errorCode = reason;
        }

        internal TokenMgrError(bool EOFSeen, int lexState, int errorLine, int errorColumn, string errorAfter, char curChar, int reason)
            : this(LexicalError(EOFSeen, lexState, errorLine, errorColumn, errorAfter, curChar), reason)
        {
        }

        private static string LexicalError(bool EOFSeen, int lexState, int errorLine, int errorColumn, string errorAfter, char curChar)
        {
            return "Lexical error at line " + errorLine + ", column " + errorColumn + ".  Encountered: " +
                   (EOFSeen ? "<EOF> " : ("\"" + curChar + "\"") + " (" + (int)curChar + "), ") +
                   "after : \"" + errorAfter + "\"";
        }
    }
}
