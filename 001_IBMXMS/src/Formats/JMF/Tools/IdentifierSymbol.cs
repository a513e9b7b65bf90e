using System;

using System.IO;
using System.Text;
using IBM.XMS.Util;
using IBM.XMS.Impl;

namespace IBM.XMS.Formats.JMF.Tools
{
    /// <summary>
    /// IdentifierSymbol.
    /// </summary>
    class IdentifierSymbol : Symbol
    {
        /// <summary>
        /// This constant represents a Dynamic Type. 
        /// </summary>
        private const String DYNAMIC_TYPE = "Dynamic";

        /// <summary>
        /// Creates the identifier.
        /// </summary>
        /// <param name="s">The string.</param>
        public IdentifierSymbol(String s) : base(IDENTIFIERKIND, IDENTIFIERNAME)
        {
            this._string = s;
        }

        /// <summary>
        /// Reads an identifier.
        /// </summary>
        /// <param name="rdr">The rdr.</param>
        /// <param name="ch">The character.</param>
        /// <returns>The symbol.</returns>
        internal static Symbol ReadIdentifier(TextReader rdr, char ch)
        {
            // The first character was already read by the caller and is passed in as ch, so the
            // identifier starts with it before more ID characters are peeked.
            StringBuilder ans = new StringBuilder();
            ans.Append(ch);

            ch = Symbol.Peek(rdr);
            // Each character is peeked before it is grabbed, so the first non-ID character stays
            // in the reader for the next symbol.
            while (Symbol.IsIDChar(ch))
            {
                Symbol.GrabChar(rdr);
                ans.Append(ch);
                ch = Symbol.Peek(rdr);
            }

            return new IdentifierSymbol(ans.ToString());
        }

        /// <summary>
        /// Returns the name. 
        /// </summary>
        internal override String Name
        {
            get
            {
                return this._string;
            }
        }

        private String _string;

        /// <summary>
        /// The string will have type Dynamic if it is a dynamic type.
        /// </summary>
        /// <returns>True it is a dynamic type.</returns>
        internal bool IsDynamicType()
        {
            // Matching is exact and case-sensitive, so only "Dynamic" marks a dynamic type.
            return DYNAMIC_TYPE.Equals(this._string);
        }

    }
}
