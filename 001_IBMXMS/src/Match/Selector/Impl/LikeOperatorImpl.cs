/*
 * A LIKE node over a single operand. It keeps the pattern text, for printing and for Pattern,
 * alongside the parsed Pattern that is used internally. The escape flag and character travel with
 * them.
 */
using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// A LIKE (or topic LIKE) operator over one operand, holding both the pattern text and its
    /// parsed form.
    /// </summary>
    internal class LikeOperatorImpl : OperatorImpl, ILikeOperator
    {
        private Pattern internalPattern_;
        private string pattern_;
        private bool escaped_;
        /// <summary>
        /// Holds '\0' when there is no ESCAPE clause; escaped_ says whether it counts.
        /// </summary>
        private char escape_;

        internal LikeOperatorImpl(int op, ISelector operand, Pattern internalPattern, string pattern, bool escaped, char escape)
            : base(op, operand)
        {
            internalPattern_ = internalPattern;
            pattern_ = pattern;
            escaped_ = escaped;
            escape_ = escape;
        }

        internal virtual Pattern InternalPattern
        {
            get { return internalPattern_; }
        }

        public virtual string Pattern
        {
            get { return pattern_; }
        }

        public virtual bool Escaped
        {
            get { return escaped_; }
        }

        public virtual char Escape
        {
            get { return escape_; }
        }

        public override string ToString()
        {
            // Rebuilds selector text through LiteralImpl quoting. For example, a with pattern
            // it's_x and escape \ prints as a LIKE 'it''s_x' ESCAPE '\'; with no escape, the
            // ESCAPE part is left off.
            return Wrap(operands_[0]) + " LIKE " + new LiteralImpl(pattern_) + (escaped_ ? " ESCAPE " + new LiteralImpl(escape_.ToString()) : "");
        }
    }
}
