/*
 * Parses selector text by recursive descent with one token of lookahead held in token_. Prime
 * stores the text and clears the cached tree; the first read of Selector then parses and caches
 * the result until the next Prime. The descent runs OrExpr, AndExpr, NotExpr, Predicate, Arith,
 * Term, Unary and then Primary, from loosest to tightest binding. Syntax and type failures become
 * a node typed INVALID instead of an exception. BETWEEN and IN are rewritten into AND and OR of
 * plain comparisons, and a negated number is folded into a single literal.
 */
using System;
using System.Globalization;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// The selector parser over MatchParserImplTokenManager: reads a selector string into a tree
    /// of ISelector nodes.
    /// </summary>
    internal class MatchParserImpl : MatchParserImplConstants, MatchParser
    {
        /// <summary>
        /// Null until Selector is first read after a Prime.
        /// </summary>
        private ISelector selector_;
        private string text_;
        private bool strict_;
        private MatchParserImplTokenManager tokens_;
        // The next token, read but not yet used.
        private Token token_;

        /// <summary>
        /// The tree of the primed selector. A selector that does not parse, or (when strict) whose
        /// operands cannot agree in type, gives a node whose Type is SelectorConstants.INVALID.
        /// </summary>
        public virtual ISelector Selector
        {
            get
            {
                // Parses at most once per Prime, because Prime resets selector_ to null.
                if (selector_ == null)
                    selector_ = Parse();
                return selector_;
            }
        }

        /// <summary>
        /// Makes the parser (a new one when parser is null) ready to parse selector, strictly to
        /// the JMS grammar when strict is set.
        /// </summary>
        internal static MatchParser Prime(MatchParser parser, string selector, bool strict)
        {
            // A parser of some other MatchParser type is not changed; a new MatchParserImpl is
            // returned in its place.
            MatchParserImpl p = parser as MatchParserImpl;
            if (p == null)
                p = new MatchParserImpl();
            p.text_ = selector;
            p.strict_ = strict;
            // Clearing the cache forces the next read of Selector to parse the new text.
            p.selector_ = null;
            return p;
        }

        private ISelector Parse()
        {
            try
            {
                // An empty selector selects every message.
                if (text_ == null || text_.Trim().Length == 0)
                    return new LiteralImpl(true);
                // A fresh token manager for each parse means a reused parser carries no tokens
                // over from earlier text.
                tokens_ = new MatchParserImplTokenManager(new StringCharStream(text_));
                // Loads the first lookahead token before the descent starts.
                token_ = tokens_.NextToken;
                ISelector sel = OrExpr();
                // Tokens left after a complete expression are an error: in a = 1 b, the b remains.
                if (token_.kind != EOF)
                    throw Syntax();
                // In strict mode the whole selector must be able to be boolean, so a + 1 fails
                // there.
                Check(sel.MayBeBoolean);
                return sel;
            }
            catch (QuerySyntaxException)
            {
            }
            catch (TokenMgrError)
            {
            }
            // Only the two caught exception types end up here; any other exception, such as one
            // raised by number parsing, leaves Parse. The failed text is kept as the value of the
            // invalid node.
            ISelector invalid = new LiteralImpl(text_);
            invalid.Type = SelectorConstants.INVALID;
            return invalid;
        }

        private QuerySyntaxException Syntax()
        {
            // Names the current lookahead token, so callers must set token_ to the offending token
            // before calling this.
            return new QuerySyntaxException("Unexpected \"" + token_.image + "\" in selector: " + text_);
        }

        // Operands that cannot agree in type are an error only in strict mode.
        private void Check(bool ok)
        {
            if (strict_ && !ok)
                throw new QuerySyntaxException("Operand types do not agree in selector: " + text_);
        }

        /// <summary>
        /// Returns the token just consumed and advances the lookahead.
        /// </summary>
        private Token Next()
        {
            Token t = token_;
            token_ = tokens_.NextToken;
            return t;
        }

        /// <summary>
        /// Consumes the token only on a match; otherwise nothing changes.
        /// </summary>
        private bool Accept(int kind)
        {
            if (token_.kind != kind)
                return false;
            Next();
            return true;
        }

        private Token Expect(int kind)
        {
            if (token_.kind != kind)
                throw Syntax();
            return Next();
        }

        private ISelector OrExpr()
        {
            ISelector left = AndExpr();
            // The loop builds a left-nested tree, so a OR b OR c becomes OR(OR(a,b),c).
            while (Accept(OR))
            {
                ISelector right = AndExpr();
                Check(left.MayBeBoolean && right.MayBeBoolean);
                left = new OperatorImpl(SelectorConstants.OR, left, right);
            }
            return left;
        }

        private ISelector AndExpr()
        {
            ISelector left = NotExpr();
            // AND binds tighter than OR because each OR operand is an AndExpr.
            while (Accept(AND))
            {
                ISelector right = NotExpr();
                Check(left.MayBeBoolean && right.MayBeBoolean);
                left = new OperatorImpl(SelectorConstants.AND, left, right);
            }
            return left;
        }

        private ISelector NotExpr()
        {
            // NOT recurses into itself, so NOT NOT a gives two nested NOT nodes.
            if (!Accept(NOT))
                return Predicate();
            ISelector operand = NotExpr();
            Check(operand.MayBeBoolean);
            return new OperatorImpl(SelectorConstants.NOT, operand);
        }

        // A comparison, BETWEEN, LIKE, IN or IS [NOT] NULL on an arithmetic expression, or the
        // expression alone.
        private ISelector Predicate()
        {
            ISelector left = Arith();
            int op;
            switch (token_.kind)
            {
                case EQ: op = SelectorConstants.EQ; break;
                case NE: op = SelectorConstants.NE; break;
                case LT: op = SelectorConstants.LT; break;
                case GT: op = SelectorConstants.GT; break;
                case LE: op = SelectorConstants.LE; break;
                case GE: op = SelectorConstants.GE; break;
                // x IS NOT NULL becomes NOT(ISNULL(x)).
                case IS:
                    Next();
                    bool notNull = Accept(NOT);
                    Expect(NULL);
                    ISelector isNull = new OperatorImpl(SelectorConstants.ISNULL, left);
                    return notNull ? new OperatorImpl(SelectorConstants.NOT, isNull) : isNull;
                // A NOT here must be followed by BETWEEN, LIKE or IN; Range consumes that keyword
                // and throws on anything else.
                case NOT:
                case BETWEEN:
                case LIKE:
                case IN:
                    bool not = Accept(NOT);
                    ISelector sel = Range(left);
                    return not ? new OperatorImpl(SelectorConstants.NOT, sel) : sel;
                default:
                    return left;
            }
            // Consumes the comparison operator token.
            Next();
            ISelector right = Arith();
            // Strings and booleans compare only for (in)equality.
            if (op == SelectorConstants.EQ || op == SelectorConstants.NE)
                Check((left.MayBeNumeric && right.MayBeNumeric) || (left.MayBeString && right.MayBeString)
                      || (left.MayBeBoolean && right.MayBeBoolean) || (left.MayBeObject && right.MayBeObject));
            else
                Check(left.MayBeNumeric && right.MayBeNumeric);
            // Comparisons do not chain. In a < b < c the second < is still the lookahead when the
            // descent returns, so Parse raises a syntax error.
            return new OperatorImpl(op, left, right);
        }

        // BETWEEN, LIKE or IN after the (optional) NOT.
        private ISelector Range(ISelector left)
        {
            // Consumes the BETWEEN, LIKE or IN keyword.
            switch (Next().kind)
            {
                case BETWEEN:
                    ISelector low = Arith();
                    Expect(AND);
                    ISelector high = Arith();
                    Check(left.MayBeNumeric && low.MayBeNumeric && high.MayBeNumeric);
                    // x BETWEEN 1 AND 5 becomes AND(GE(x,1), LE(x',5)), where x' is a copy. Low
                    // and high are parsed as Arith, so the AND between them belongs to BETWEEN and
                    // not to AndExpr.
                    return new OperatorImpl(SelectorConstants.AND,
                                            new OperatorImpl(SelectorConstants.GE, left, low),
                                            new OperatorImpl(SelectorConstants.LE, Copy(left), high));
                case LIKE:
                    string pattern = StringValue(Expect(STRING_LITERAL));
                    bool escaped = Accept(ESCAPE);
                    char escape = '\0';
                    if (escaped)
                    {
                        string esc = StringValue(Expect(STRING_LITERAL));
                        // An empty escape string, or one longer than one character, is a syntax
                        // error.
                        if (esc.Length != 1)
                            throw Syntax();
                        escape = esc[0];
                    }
                    Check(left.MayBeString);
                    IOperator like = Matching.Instance.CreateLikeOperator(left, pattern, escaped, escape);
                    // A null from CreateLikeOperator means the pattern was rejected.
                    if (like == null)
                        throw new QuerySyntaxException("Invalid LIKE pattern in selector: " + text_);
                    return like;
                case IN:
                    // Only string literals are allowed in the list, so the left side must be able
                    // to be a string.
                    Check(left.MayBeString);
                    Expect(LPAREN);
                    ISelector any = null;
                    do
                    {
                        // c IN ('a','b','c') becomes OR(OR(EQ(c,'a'),EQ(c1,'b')),EQ(c2,'c')). The
                        // first comparison uses left itself and later ones use copies.
                        ISelector eq = new OperatorImpl(SelectorConstants.EQ, any == null ? left : Copy(left),
                                                        new LiteralImpl(StringValue(Expect(STRING_LITERAL))));
                        any = any == null ? eq : new OperatorImpl(SelectorConstants.OR, any, eq);
                    } while (Accept(COMMA));
                    Expect(RPAREN);
                    return any;
                default:
                    throw Syntax();
            }
        }

        private ISelector Arith()
        {
            ISelector left = Term();
            while (token_.kind == PLUS || token_.kind == MINUS)
            {
                // The loop nests to the left, so a - b - c means (a - b) - c.
                int op = Next().kind == PLUS ? SelectorConstants.PLUS : SelectorConstants.MINUS;
                ISelector right = Term();
                Check(left.MayBeNumeric && right.MayBeNumeric);
                left = new OperatorImpl(op, left, right);
            }
            return left;
        }

        private ISelector Term()
        {
            ISelector left = Unary();
            while (token_.kind == TIMES || token_.kind == DIV)
            {
                // * and / bind tighter than + and - because each Arith operand is a Term.
                int op = Next().kind == TIMES ? SelectorConstants.TIMES : SelectorConstants.DIV;
                ISelector right = Unary();
                Check(left.MayBeNumeric && right.MayBeNumeric);
                left = new OperatorImpl(op, left, right);
            }
            return left;
        }

        private ISelector Unary()
        {
            if (!(token_.kind == PLUS || token_.kind == MINUS))
                return Primary();
            // Unary recurses into itself, so - - 5 is accepted; a lone + returns its operand
            // unchanged.
            bool minus = Next().kind == MINUS;
            ISelector operand = Unary();
            Check(operand.MayBeNumeric);
            if (!minus)
                return operand;
            // A negated number is kept as one literal.
            if (operand is ILiteral && ((ILiteral)operand).Value is ValueType && !(((ILiteral)operand).Value is bool))
                return new LiteralImpl(Matching.Evaluator.Eval(new OperatorImpl(SelectorConstants.NEG, operand)));
            return new OperatorImpl(SelectorConstants.NEG, operand);
        }

        private ISelector Primary()
        {
            // Consumes the token before the switch, so the default branch has to put it back.
            Token t = Next();
            switch (t.kind)
            {
                case LPAREN:
                    ISelector sel = OrExpr();
                    Expect(RPAREN);
                    return sel;
                case IDENTIFIER:
                    return new IdentifierImpl(t.image);
                case QUOTED_IDENTIFIER:
                    // Strips the first and last characters, which are the quotes.
                    return new IdentifierImpl(t.image.Substring(1, t.image.Length - 2));
                case STRING_LITERAL:
                    return new LiteralImpl(StringValue(t));
                case TRUE:
                    return new LiteralImpl(true);
                case FALSE:
                    return new LiteralImpl(false);
                case INTEGER_LITERAL:
                    return new LiteralImpl(IntegerValue(t.image));
                case FLOATING_POINT_LITERAL:
                    return new LiteralImpl(FloatValue(t.image));
                default:
                    // Restores the token so the syntax message names it and not the token after
                    // it.
                    token_ = t;
                    throw Syntax();
            }
        }

        // An identifier used twice in a rewritten form (BETWEEN, IN) is a separate node each time,
        // since resolving renames the node.
        private static ISelector Copy(ISelector sel)
        {
            // Literals are shared between uses; only identifiers are cloned.
            return sel is Identifier ? (ISelector)sel.Clone() : sel;
        }

        // 'it''s' is the string it's.
        private static string StringValue(Token t)
        {
            // Strips the enclosing quotes before collapsing each doubled quote.
            return t.image.Substring(1, t.image.Length - 2).Replace("''", "'");
        }

        // Decimal, octal (leading 0) or hex (0x) digits with an optional L; an int when it fits.
        private static object IntegerValue(string image)
        {
            // 0x1FL is hex 31 kept as a long because of the L. 017 is octal 15 and becomes an int.
            // 0 on its own is decimal, because of the Length > 1 check.
            bool isLong = image.EndsWith("L") || image.EndsWith("l");
            string digits = isLong ? image.Substring(0, image.Length - 1) : image;
            bool negative = digits.StartsWith("-");
            if (negative)
                digits = digits.Substring(1);
            long value;
            // The hex prefix is checked before octal because 0x also starts with 0.
            if (digits.StartsWith("0x") || digits.StartsWith("0X"))
                value = Convert.ToInt64(digits.Substring(2), 16);
            else if (digits.Length > 1 && digits[0] == '0')
                value = Convert.ToInt64(digits, 8);
            else
                value = Int64.Parse(digits, CultureInfo.InvariantCulture);
            if (negative)
                value = -value;
            // 5000000000 lies past Int32.MaxValue and stays a long even without the L.
            if (!isLong && value >= Int32.MinValue && value <= Int32.MaxValue)
                return (int)value;
            return value;
        }

        // A float with an F suffix, otherwise a double.
        private static object FloatValue(string image)
        {
            // 1.5f gives float 1.5, 2d becomes 2 and gives double 2.0, and 1e3 gives double 1000.
            char last = image[image.Length - 1];
            if (last == 'f' || last == 'F')
                return Single.Parse(image.Substring(0, image.Length - 1), CultureInfo.InvariantCulture);
            if (last == 'd' || last == 'D')
                image = image.Substring(0, image.Length - 1);
            return Double.Parse(image, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The selector text as the token manager reads it; reading past the end throws
        /// IOException, which the token manager takes as the end of the input.
        /// </summary>
        private class StringCharStream : ICharStream
        {
            private string text_;
            /// <summary>
            /// Index of the last character read; -1 before any read.
            /// </summary>
            private int pos_ = -1;
            private int begin_;

            internal StringCharStream(string text)
            {
                text_ = text;
            }

            /// <summary>
            /// Columns are 1-based, and the text always counts as a single line.
            /// </summary>
            public int EndColumn { get { return pos_ + 1; } }
            public int EndLine { get { return 1; } }
            public int BeginColumn { get { return begin_ + 1; } }
            public int BeginLine { get { return 1; } }

            public char ReadChar()
            {
                // Reading past the end throws, which the token manager takes as the end of input.
                if (pos_ + 1 >= text_.Length)
                    throw new System.IO.IOException();
                return text_[++pos_];
            }

            public void Backup(int amount)
            {
                // Moves the position back so the given number of characters are read again.
                pos_ -= amount;
            }

            public char BeginToken()
            {
                // A token begins at the next unread character.
                begin_ = pos_ + 1;
                return ReadChar();
            }

            public String GetImage()
            {
                // Spans from begin_ through pos_ inclusive: in ab = 1, with begin_ 0 and pos_ 1,
                // the image is ab.
                return text_.Substring(begin_, pos_ - begin_ + 1);
            }

            public char[] GetSuffix(int len)
            {
                // Returns the last len characters read, ending at pos_.
                return text_.Substring(pos_ + 1 - len, len).ToCharArray();
            }

            public void Done()
            {
            }
        }
    }
}
