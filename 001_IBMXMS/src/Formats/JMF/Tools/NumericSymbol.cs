/*
 * Lexer token for an unsigned decimal integer literal. Symbol.ReadSymbol builds it once it sees a
 * digit, and JSParser reads it as a field priority.
 */
using System;
using System.Collections;
using System.IO;

namespace IBM.XMS.Formats.JMF.Tools
{
    using IBM.XMS.Util;
    /// <summary>
    /// Descriptions of numeric literals
    /// </summary>
    internal class NumericSymbol : Symbol
    {
        ///////////////////////////////////////////////////////////////////////
        // Attributes
        // ----------
        private ArrayList _numer__list = new ArrayList();
        /// <summary>
        /// The literal's value, fixed at construction.
        /// </summary>
        private int _number;

        /// <param name="n">Number.Int32 value that represnets the nunmber. </param>
        public NumericSymbol(int n)
            : base(NUMBERKIND, NUMBERNAME)
        {
            _number = n;
        }

        ///////////////////////////////////////////////////////////////////////
        // Properties
        // ----------

        internal int Number
        {
            get
            {
                return _number;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // Static methods
        // --------------
        static private readonly TraceComponent tc = Tr.Register(typeof(NumericSymbol), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
        /// <summary>
        /// ReadSymbol has already consumed the first digit and passes it in as ch. Further
        /// characters are peeked and consumed only while they are digits, so the first non-digit
        /// stays in the reader for the next symbol.
        /// </summary>
        internal static Symbol ReadNumber(TextReader rdr, Char ch)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReadNumber");
            int number = ch - '0';
            char peeked = Peek(rdr);
            while (IsDigit(peeked))
            {
                GrabChar(rdr);
                // For "305" the value goes 3, then 3*10+0 = 30, then 30*10+5 = 305.
                number = (number * 10) + (peeked - '0');
                peeked = Peek(rdr);
            }

            NumericSymbol retVal = new NumericSymbol(number);
            if (tc.EntryEnabled) Tr.Exit(tc, "ReadNumber");
            return retVal;
        }
    }
}
