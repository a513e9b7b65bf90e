/*
 * Wraps a TextReader to give JSParser one symbol of lookahead. PeekSymbol reads a symbol and keeps
 * it in a single slot, and the next call to either method returns that kept symbol before reading
 * further input.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace IBM.XMS.Formats.JMF.Tools
{
    using IBM.XMS.Util;
    /// <summary>
    /// A class to deliver Symbols from a StreamReader.
    /// </summary>
    internal class SymbolReader
    {
        ///////////////////////////////////////////////////////////////////////
        // Attributes
        // ----------
        static private readonly TraceComponent tc = Tr.Register(typeof(SymbolReader), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
        private TextReader rdr;
        /// <summary>
        /// The lookahead slot, where NONE means empty. ReadSymbol never returns NONE, so the marker
        /// cannot be confused with a real symbol.
        /// </summary>
        private Symbol mostRecentSymbol = Symbol.NONE;

        ///////////////////////////////////////////////////////////////////////
        // Constructors
        // ------------
        public SymbolReader(TextReader reader)
        {
            rdr = reader;
        }

        ///////////////////////////////////////////////////////////////////////
        // Methods
        // -------
        internal Symbol PeekSymbol()
        {
            return NextSymbol(false);
        }

        internal Symbol GrabSymbol()
        {
            return NextSymbol(true);
        }

        ///////////////////////////////////////////////////////////////////////
        // Private methods
        // ---------------
        private Symbol NextSymbol(Boolean consume)
        {
            Symbol retVal;
            // A kept symbol is handed out and the slot cleared first, so two peeks in a row return
            // the same symbol.
            if (mostRecentSymbol != Symbol.NONE)
            {
                retVal = mostRecentSymbol;
                mostRecentSymbol = Symbol.NONE;
            }
            else
            {
                retVal = Symbol.ReadSymbol(rdr);
            }

            // EOF is put back even when grabbed, so every call after end of input returns EOF
            // without touching the reader again.
            if (consume == false || retVal == Symbol.EOF)
            {
                mostRecentSymbol = retVal;
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "Read symbol: " + retVal.Name);
            return retVal;
        }
    }
}
