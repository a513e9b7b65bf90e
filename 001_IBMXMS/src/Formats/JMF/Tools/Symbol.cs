/*
 * Tokenizes schema text. ReadSymbol skips whitespace and comments and returns either one of the
 * shared static instances for punctuation, EOF and ERROR, or a new NumericSymbol or
 * IdentifierSymbol for a literal. Because the canned symbols are single instances, callers compare
 * them with ==, which is reference equality here. The protected helpers for reading and
 * classifying characters are shared with subclasses such as NumericSymbol that read
 * multi-character tokens. NONE marks "nothing read yet", both in ReadSymbol's loop and in
 * SymbolReader's lookahead slot.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace IBM.XMS.Formats.JMF.Tools
{
    using IBM.XMS.Util;
    /// <summary>
    /// Base type of all symbols
    /// </summary>
    internal class Symbol
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(Symbol), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
        /// <summary>
        /// Kind and name given to every NumericSymbol through the protected constructor.
        /// </summary>
        protected static readonly int NUMBERKIND = 14;
        protected static readonly String NUMBERNAME = "NUMBER";
        protected static readonly int IDENTIFIERKIND = 15;
        protected static readonly String IDENTIFIERNAME = "IDENTIFIER";
        /// <summary>
        /// Never returned by ReadSymbol. It means no symbol yet, so when ReadComment returns it,
        /// ReadSymbol reads again.
        /// </summary>
        internal static readonly Symbol NONE = new Symbol(0, "NONE");

        ///////////////////////////////////////////////////////////////////////
        // known/canned Symbols
        internal static readonly Symbol COMMA = new Symbol(1, "COMMA");
        internal static readonly Symbol COLON = new Symbol(2, "COLON");
        internal static readonly Symbol VBAR = new Symbol(3, "VBAR");
        internal static readonly Symbol LPAREN = new Symbol(4, "LPAREN");
        internal static readonly Symbol RPAREN = new Symbol(5, "RPAREN");
        internal static readonly Symbol LBRACKET = new Symbol(6, "LBRACKET");
        internal static readonly Symbol RBRACKET = new Symbol(7, "RBRACKET");
        internal static readonly Symbol LBRACE = new Symbol(8, "LBRACE");
        internal static readonly Symbol RBRACE = new Symbol(9, "RBRACE");
        internal static readonly Symbol LARRAY = new Symbol(10, "LARRAY");
        internal static readonly Symbol RARRAY = new Symbol(11, "RARRAY");
        internal static readonly Symbol LANGLE = new Symbol(12, "LANGLE");
        internal static readonly Symbol RANGLE = new Symbol(13, "RANGLE");
        /// <summary>
        /// Returned for a '*' that is not followed by '('.
        /// </summary>
        internal static readonly Symbol STAR = new Symbol(14, "RANGLE");
        /// <summary>
        /// Returned when the reader reports end of input.
        /// </summary>
        internal static readonly Symbol EOF = new Symbol(-1, "EOF");
        /// <summary>
        /// Returned for any character that starts no token, including a '/' not followed by '/' or
        /// '*'.
        /// </summary>
        internal static readonly Symbol ERROR = new Symbol(99, "ERROR");

        ///////////////////////////////////////////////////////////////////////
        // Attributes
        // ----------
        private const int FILE_EOF = -1;
        private int _kind;
        private String _name;

        ///////////////////////////////////////////////////////////////////////
        // Constructors
        // ------------
        protected Symbol(int k, String n)
        {
            _kind = k;
            _name = n;
        }

        ///////////////////////////////////////////////////////////////////////
        // static methods
        // --------------
        internal static Symbol ReadSymbol(TextReader rdr)
        {
        	if (tc.EntryEnabled) Tr.Entry(tc, "ReadSymbol");
            Symbol retVal = NONE;
            int read;

            // The loop repeats only after a comment was skipped, since every other branch leaves a
            // value other than NONE.
            while (retVal == NONE)
            {
                // ERROR is the default, so an unmatched character falls through the switch and
                // ends the loop with ERROR.
                retVal = ERROR;
                read = rdr.Read();
                // Spaces, tabs, carriage returns and newlines between tokens are discarded.
                while (IsLayout(read))
                {
                    read = rdr.Read();
                }

                switch (read)
                {
                    case FILE_EOF:
                        {
                            retVal = EOF;
                            break;
                        }
                    case ',':
                        {
                            retVal = COMMA;
                            break;
                        }
                    case ':':
                        {
                            retVal = COLON;
                            break;
                        }
                    case '(':
                        {
                            retVal = LPAREN;
                            break;
                        }
                    case '<':
                        {
                            retVal = LANGLE;
                            break;
                        }
                    case '>':
                        {
                            retVal = RANGLE;
                            break;
                        }
                    case '*':
                        {
                            // "*(" is read as one LARRAY token by also consuming the '('; a lone
                            // '*' gives STAR.
                            if (Peek(rdr) == '(')
                            {
                                GrabChar(rdr);
                                retVal = LARRAY;
                            }
                            else
                            {
                                retVal = STAR;
                            }
                            break;
                        }
                    case ')':
                        {
                            // Likewise, ")*" becomes one RARRAY token, so an array closer is never
                            // seen as RPAREN followed by STAR.
                            if (Peek(rdr) == '*')
                            {
                                GrabChar(rdr);
                                retVal = RARRAY;
                            }
                            else
                            {
                                retVal = RPAREN;
                            }
                            break;
                        }
                    case '|':
                        {
                            retVal = VBAR;
                            break;
                        }
                    case '/':
                        {
                            if (rdr.Peek() == '/'
                              || rdr.Peek() == '*')
                            {
                                char ch1 = GrabChar(rdr);
                                retVal = ReadComment(rdr, ch1);
                            }
                            break;
                        }
                    case '{':
                        {
                            retVal = LBRACE;
                            break;
                        }
                    case '}':
                        {
                            retVal = RBRACE;
                            break;
                        }
                    case '[':
                        {
                            retVal = LBRACKET;
                            break;
                        }
                    case ']':
                        {
                            retVal = RBRACKET;
                            break;
                        }
                    default:
                        // Digits start a number, and letters or '_' start an identifier. The first
                        // character has already been read and is passed on, so the subclass reader
                        // continues from it.
                        if (IsDigit(read))
                        {
                            retVal =
                              NumericSymbol.ReadNumber(rdr, (char)read);
                        }
                        else if (IsIDStart(read))
                        {
                            retVal =
                              IdentifierSymbol.ReadIdentifier(rdr, (char)read);
                        }

                        break;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ReadSymbol");
            return retVal;
        }

        /// <summary>
        /// Consumes one character.
        /// </summary>
        protected static char GrabChar(TextReader rdr)
        {
            return convertToCharacter(rdr.Read());
        }

        /// <summary>
        /// Looks at the next character without consuming it.
        /// </summary>
        protected static char Peek(TextReader rdr)
        {
            return convertToCharacter(rdr.Peek());
        }

        private static char convertToCharacter(int integer)
        {
            try
            {
                char retVal = (char)integer;
                return retVal;
            }
            catch (OverflowException)
            {
                if (integer == FILE_EOF)
                {
                    throw new JMFSchemaFormatException("An unexpected End-Of-File was encountered parsing the schema.");
                }
                throw new JMFSchemaFormatException("The value " + integer + " could not be interpreted as a character.");
            }
        }

        /// <summary>
        /// Only these four characters count as whitespace; others, such as form feed, lead to
        /// ERROR.
        /// </summary>
        protected static Boolean IsLayout(int ch)
        {
            return ch == ' '
              || ch == '\t'
              || ch == '\r'
              || ch == '\n';
        }

        protected static Boolean IsDigit(int ch)
        {
            return ch >= '0'
              && ch <= '9';
        }

        /// <summary>
        /// A token starting with an ASCII letter or underscore is an identifier; a digit cannot
        /// start one because ReadSymbol tests for digits first.
        /// </summary>
        protected static Boolean IsIDStart(int ch)
        {
            return (ch >= 'a' && ch <= 'z')
              || (ch >= 'A' && ch <= 'Z')
              || ch == '_';
        }

        /// <summary>
        /// This wider set adds digits, '.' and '-' to the start characters.
        /// </summary>
        protected static Boolean IsIDChar(int ch)
        {
            return IsIDStart(ch)
              || IsDigit(ch)
              || ch == '.'
              || ch == '-';
        }

        /// <summary>
        /// Consumes the rest of a comment and returns NONE so that ReadSymbol carries on to the
        /// next real token.
        /// </summary>
        private static Symbol ReadComment(TextReader rdr, Char startingch)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadComment");
            if (startingch == '/')
            {
                // one line comment
                String oneLineComment = rdr.ReadLine();
                if (tc.DebugEnabled) Tr.Debug(tc, "Read a one line comment: " + oneLineComment);
            }
            else
            {
                // multiple line comment
                int read = startingch;
                // The comment text is collected only when debug tracing is on, and only for the
                // trace message.
                StringBuilder commentText = new StringBuilder();

                if (tc.DebugEnabled) commentText.Append(startingch);

                // Scans to a '*' and then reads one more character: the comment ends if that
                // character is '/', otherwise scanning resumes. End of input also ends the loop,
                // so an unterminated comment runs to the end and the next read yields EOF.
                do
                {
                    while (read != '*' && read != FILE_EOF)
                    {
                        read = rdr.Read();
                        if (tc.DebugEnabled) commentText.Append((char)read);
                    }
                    read = rdr.Read();
                }
                while (read != '/' && read != FILE_EOF);

                if (tc.DebugEnabled)
                {
                    String multipleLineComment = commentText.ToString();
                    Tr.Debug(tc, "Read a comment: " + multipleLineComment);
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "ReadComment");
            return NONE;
        }

        ///////////////////////////////////////////////////////////////////////
        // Methods
        // -------
        public override String ToString()
        {
            return base.ToString() + " (" + _name + ")";
        }

        ///////////////////////////////////////////////////////////////////////
        // Properties
        // ----------
        internal virtual String Name
        {
            // Used by JSParser's error messages to name the unexpected symbol.
            get
            {
                return _name;
            }
        }
    }
}
