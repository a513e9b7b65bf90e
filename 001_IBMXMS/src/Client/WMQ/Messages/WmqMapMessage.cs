/*
 * Holds a map message body as name/value entries in a synchronized Hashtable and converts it to
 * and from the XML-like text carried on the wire. The Set methods store typed values under a name.
 * GetObject and ItemExists read them back, and ClearBody empties the table. ExportBody renders the
 * entries between <map> and </map> through ToXml and WmqMarshalUtils.WriteTriplet, then encodes
 * the text for the requested CCSID. ImportBody decodes bytes the same way, checks the root tags
 * and feeds each child element back through SetObject. The mapNameStyle flag, true by default,
 * decides whether names are checked: while it is false, every setter, and so every import, rejects
 * names that fail CheckMapNameStyle.
 */
namespace IBM.XMS.Client.WMQ.Messages
{
    using System;
    using System.Collections;
    using System.Xml;
    using IBM.XMS;
    using IBM.XMS.Util;
    using System.Text;
    using System.Xml.Schema;
    using System.Globalization;

    /// <summary>
    /// Provider-side map message: it inherits the common message state from WmqMessage and
    /// implements the provider map contract, so callers reach the body only through the Set/Get
    /// methods and the export/import pair.
    /// </summary>
    public class WmqMapMessage : WmqMessage, IBM.XMS.Provider.ProviderMapMessage
    {
        #region Constructor(s)

        public WmqMapMessage()
            : base()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "WmqMapMessage_ctor()");
            }

            // Tags the instance with the map class constant in the base's messageClass_ field; the
            // body itself starts as an empty table.
            messageClass_ = CLASS_MAP;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "WmqMapMessage_ctor()");
            }
        }

        #endregion Constructor(s)

        #region IBM.XMS.MapMessage Members

        #region Methods

        public bool ItemExists(String name)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ItemExists()");
            }

            // ContainsKey throws ArgumentNullException for a null name. A key stored with a null
            // value still counts as present, so ItemExists can be true while GetObject returns
            // null.
            bool result = mapBody.ContainsKey(name);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ItemExists()");
            }

            return result;
        }

        #region Set_Methods

        /// <summary>
        /// Every setter follows one pattern: trace the entry and arguments, validate the name only
        /// when mapNameStyle is false, then store the boxed value. The exit trace sits in finally,
        /// so it is written even when validation or storage throws.
        /// </summary>
        public void SetBoolean(String name, bool value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetBoolean()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBoolean(): name = " + name);
                Tr.Debug(tc, "SetBoolean(): value = " + value);
            }

            try
            {
                // With the default mapNameStyle of true this check is skipped, so any non-null
                // name, including an empty one, is accepted.
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                // The indexer replaces any value already stored under the name. A null name throws
                // ArgumentNullException.
                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetBoolean()");
                }
            }
        }

        /// <summary>
        /// Stored as a boxed byte, so GetObject returns it with that type and WriteTriplet receives
        /// it as an Object on export.
        /// </summary>
        public void SetByte(String name, byte value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetByte()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetByte(): name = " + name);
                Tr.Debug(tc, "SetByte(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetByte()");
                }
            }
        }

        public void SetBytes(String name, byte[] value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetBytes()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBytes(): name = " + name);
                Tr.Debug(tc, "SetBytes(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                // Stores the caller's array itself, not a copy, so later changes the caller makes
                // to that array show up in the exported body. A null array is stored as a null
                // entry.
                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetBytes()");
                }
            }
        }

        /// <summary>
        /// Unlike the two-argument overload, this stores a fresh array holding only the requested
        /// range, independent of the caller's buffer.
        /// </summary>
        public void SetBytes(String name, byte[] value, int offset, int length)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetBytes()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetBytes(): name = " + name);
                Tr.Debug(tc, "SetBytes(): value = " + value);
                Tr.Debug(tc, "SetBytes(): offset = " + offset);
                Tr.Debug(tc, "SetBytes(): length = " + length);
            }

            if (!this.mapNameStyle)
            {
                this.CheckMapNameStyle(name);
            }

            try
            {
                // Example: a 10-byte value with offset 2 and length 3 stores a new 3-byte array of
                // value[2], value[3] and value[4]. A negative length makes the allocation throw,
                // and a null value or a range past the end makes Buffer.BlockCopy throw; in each
                // case nothing is stored.
                byte[] array_truncated = new byte[length];
                Buffer.BlockCopy(value, offset, array_truncated, 0, length);

                mapBody[name] = array_truncated;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetBytes()");
                }
            }
        }

        /// <summary>
        /// The char is boxed as System.Char, not turned into a one-character string.
        /// </summary>
        public void SetChar(String name, char value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetChar()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetChar(): name = " + name);
                Tr.Debug(tc, "SetChar(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetChar()");
                }
            }
        }

        public void SetDouble(String name, double value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetDouble()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetDouble(): name = " + name);
                Tr.Debug(tc, "SetDouble(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetDouble()");
                }
            }
        }

        public void SetFloat(String name, float value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetFloat()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetFloat(): name = " + name);
                Tr.Debug(tc, "SetFloat(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetFloat()");
                }
            }
        }

        public void SetInt(String name, int value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetInt()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetInt(): name = " + name);
                Tr.Debug(tc, "SetInt(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetInt()");
                }
            }
        }

        public void SetLong(String name, long value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetLong()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetLong(): name = " + name);
                Tr.Debug(tc, "SetLong(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetLong()");
                }
            }
        }

        /// <summary>
        /// Accepts any object, including null, with no type check. ImportBody stores every parsed
        /// entry through this method, so name validation applies to imported entries as well.
        /// </summary>
        public void SetObject(String name, Object value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetObject()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetObject(): name = " + name);
                Tr.Debug(tc, "SetObject(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetObject()");
                }
            }
        }

        public void SetShort(String name, short value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetShort()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetShort(): name = " + name);
                Tr.Debug(tc, "SetShort(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetShort()");
                }
            }
        }

        /// <summary>
        /// A null string is stored as a null entry, the same as a null passed to SetObject.
        /// </summary>
        public void SetString(String name, String value)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetString()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetString(): name = " + name);
                Tr.Debug(tc, "SetString(): value = " + value);
            }

            try
            {
                if (!this.mapNameStyle)
                {
                    this.CheckMapNameStyle(name);
                }

                mapBody[name] = value;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SetString()");
                }
            }
        }

        #endregion Set_Methods

        #region Get_Methods

        public Object GetObject(String name)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GetObject()");
            }

            // The Hashtable indexer returns null for an absent name, so a missing entry and one
            // stored as null look the same here; a null name throws ArgumentNullException.
            Object result = mapBody[name];

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "GetObject()");
            }

            return result;
        }

        #endregion Get_Methods


        public virtual System.Collections.IEnumerator MapNames
        {
            get
            {
                // Enumerates the live key collection. A Hashtable keeps no insertion order, and
                // changing the map while this enumerator is in use makes MoveNext throw
                // InvalidOperationException.
                return mapBody.Keys.GetEnumerator();
            }
        }

        /// <summary>
        /// Method to clear the body of the message.
        ///
        /// <p>The JMS message's payload part is emptied.
        ///
        /// <p>This does not affect the properties of the JMS message.
        /// </summary>
        public override void ClearBody()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ClearBody()");
            }

            // Only the entries are removed; mapNameStyle keeps its current value.
            mapBody.Clear();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ClearBody()");
            }
        }

        #endregion Methods

        #endregion IBM.XMS.MapMessage Members

        #region Private Methods

        /// <summary>
        /// Builds the body text: the root start tag, one serialized element per entry in the
        /// table's enumeration order, then the root end tag. An empty map yields just
        /// &lt;map&gt;&lt;/map&gt;, which ImportBody accepts and reads as no entries.
        /// </summary>
        private string ToXml()
        {
            StringBuilder sb = new StringBuilder(100);

            sb.Append(MAP_BODY_START);

            System.Collections.IEnumerator enu = this.MapNames;
            if (enu != null)
            {
                while (enu.MoveNext())
                {
                    string name = (string)enu.Current;

                    // The value is looked up by key during the walk, so whatever the key holds at
                    // that moment is what gets written, null included.
                    Object value = GetObject(name);

                    // Serialize <NAME, VALUE> pair
                    WmqMarshalUtils.WriteTriplet(sb, name, value, true);
                }
            }

            sb.Append(MAP_BODY_END);

            return sb.ToString();
        }

        #endregion Private Methods


        #region WmqMessageBase Abstract Methods

        /// <summary>
        /// Only characterSet affects the bytes; encoding is traced but not passed to the
        /// conversion. Any failure is traced when entry tracing is on and rethrown unchanged, and
        /// the exit trace in finally runs on both paths.
        /// </summary>
        public override byte[] ExportBody(int encoding, int characterSet)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ExportBody()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ExportBody() : Encoding = " + encoding);
                Tr.Debug(tc, "ExportBody() : CharacterSet = " + characterSet);
            }

            try
            {
                byte[] body = WmqMessageBase.StringToBytesForDesiredCcsid(this.ToXml(), characterSet);

                if (tc.DebugEnabled)
                {
                    Tr.Bytes(tc, body, 0, body.Length, "ExportBody() resultant byte[]");
                }

                return body;
            }
            catch (Exception ex)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exception(tc, ex);
                }

                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "ExportBody()");
                }
            }
        }

        /// <summary>
        /// Adds the entries found in input to this map. A null or empty input throws
        /// ArgumentNullException built by XMSErrUtils. Text that, once trimmed, does not start with
        /// &lt;map&gt; and end with &lt;/map&gt; throws MessageFormatException. Any exception is
        /// traced when entry tracing is on and rethrown unchanged.
        /// </summary>
        public override void ImportBody(byte[] input, int offset, int length, int encoding, int characterSet)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ImportBody()");
            }
            try
            {
                if (input == null || input.Length == 0)
                {
                    Exception jmsExp = (System.ArgumentNullException)XMSErrUtils.NewException(typeof(System.ArgumentNullException), "NULL_ARGUMENT_CWSMQ0270", new object[] { "input", "ImportBody(byte[], int, int, int)" }, null, this, tc, null);
                    throw jmsExp;
                }

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
                    Tr.Debug(tc, "ImportBody() : CharacterSet = " + characterSet);
                    Tr.Bytes(tc, input, offset, length - offset, "ImportBody() input byte[]");
                }

                // Convert the input using the CharacterSet.
                // length is the end index of the body (-1: the end of input), as the receive marshal passes it.
                string bodyString = WmqMessageBase.BytesToStringForDesiredCcsid(input, characterSet, offset, ((length == -1) ? input.Length : length) - offset);
                // Example of the byte count passed above: offset 36 and length 100 decode 64
                // bytes, and offset 36 with length -1 on a 100-byte input also decodes 64. Trim
                // then strips surrounding whitespace so padding does not defeat the root-tag check
                // below.
                bodyString = bodyString.Trim();

                if (!bodyString.StartsWith(MAP_BODY_START) || !bodyString.EndsWith(MAP_BODY_END))
                {
                    Exception jmsExp = (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException), "MALFORMED_FOLDER_CWSMQ0271", new object[] { bodyString, "ImportBody(byte[], int, int, int)" }, null, this, tc, "XMS_WMQ_400");
                    throw jmsExp;
                }

                /*
                 * Determine if this is a name style message,
                 * by checking for the presence of a "name" attribute
                 * in the body.
                 */

                bool nameStyle;

                // The test is a plain substring search over the whole body, element text included,
                // and matches only double-quoted attributes. The second search removes every space
                // first, so a form like name = "k" becomes name="k" and also counts.
                if (bodyString.IndexOf("name=\"") != -1)
                {
                    nameStyle = true;
                }
                else
                {
                    // FVT compatibility
                    if (bodyString.Replace(" ", "").IndexOf("name=\"") != -1)
                    {
                        nameStyle = true;
                    }
                    else
                    {
                        // With no name attribute found, ProcessXmlTextReaderNode is told the
                        // entries are not in name style.
                        nameStyle = false;
                    }
                }

                // create an XML TextReader for the body string
                XmlTextReader xmlSchemaReader = WmqMessageBase.CreateXmlTextReader(bodyString);

                // Reused for each element: ProcessXmlTextReaderNode overwrites the name through
                // its out parameter on every call.
                String nameStyleElementName = null;
                Object obj = null;

                // Entries are added on top of any already in the map. If a name is already
                // present, SetObject replaces its value.
                while (xmlSchemaReader.Read())
                {
                    // The entries are the children of <map> (depth 1); elements at every other
                    // depth are skipped.
                    if ((xmlSchemaReader.NodeType == XmlNodeType.Element) && (xmlSchemaReader.Depth == 1))
                    {
                        if (tc.DebugEnabled && xmlSchemaReader != null)
                        {
                            Tr.Debug(tc, "ImportBody() : Entering element node = " + xmlSchemaReader.Name);
                        }

                        // Reads the current child element and hands back its value, with the entry
                        // name in nameStyleElementName; nameStyle tells it how that name is to be
                        // found.
                        obj = WmqMessageBase.ProcessXmlTextReaderNode(xmlSchemaReader, out nameStyleElementName, nameStyle);

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ImportBody() : Processed element node = " + nameStyleElementName);
                            if (obj != null)
                            {
                                Tr.Debug(tc, "ImportBody() : Processed element value = [" + obj.ToString() + "]");
                            }
                            else
                            {
                                Tr.Debug(tc, "ImportBody() : Processed element value = <null>");
                            }
                        }

                        // Going through SetObject means that, when mapNameStyle is false, a name
                        // failing CheckMapNameStyle aborts the import and leaves the entries
                        // already read in the map. A null name here throws ArgumentNullException.
                        SetObject(nameStyleElementName, obj);
                    }
                }

                if (xmlSchemaReader != null)
                {
                    xmlSchemaReader.Close();
                }

                return;
            }
            catch (Exception ex)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exception(tc, ex);
                }

                throw;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "ImportBody()");
                }
            }
        }

        #endregion WmqMessageBase Abstract Methods


        #region Private static void Methods

        #region (Private) XML based MAP parsing methods.

        /// <summary>
        /// Returns the flag set by SetMapNameStyle, or its default of true.
        /// </summary>
        private bool IsMapNameStyle()
        {
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "IsMapNameStyle()");
            }

            return this.mapNameStyle;
        }

        /// <summary>
        /// Accepts a name whose first character passes IsCSharpIdentifierStart and whose other
        /// characters pass IsCSharpIdentifierPart; otherwise it throws XMSException XMSWMQ1047
        /// carrying the name. An empty name passes because the loop never runs, and a null name
        /// throws at name.Length. Example: "$total_2" passes, "2abc" fails on its first character
        /// and "a-b" fails on the hyphen.
        /// </summary>
        private void CheckMapNameStyle(String name)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CheckMapNameStyle(String)");
            }

            try
            {
                bool valid = true;

                for (int i = 0; i < name.Length; i++)
                {
                    char c = name[i];

                    if (i == 0)
                    {
                        if (!IsCSharpIdentifierStart(c))
                        {
                            valid = false;
                            break;
                        }
                    }
                    else
                    {
                        if (!IsCSharpIdentifierPart(c))
                        {
                            valid = false;
                            break;
                        }
                    }
                }

                if (!valid)
                {
                    Exception jmsExp = XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1047", new object[] { name }, null, null);
                    throw jmsExp;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "CheckMapNameStyle(String)");
                }
            }
        }

        // unicode class Lm are considered OK in CSharp identifiers but not java compiler rules
        internal static bool IsCSharpIdentifierStart(char c)
        {
            // Check for non-Ascii letters too
            if (Char.IsLetter(c))
            {
                return (true);
            }

            // A non-letter can still start a name if it is a currency symbol such as $ or a
            // connector such as _. Digits and combining marks are refused here but allowed in
            // later positions.
            UnicodeCategory uc = Char.GetUnicodeCategory(c);
            if (uc == UnicodeCategory.CurrencySymbol || uc == UnicodeCategory.ConnectorPunctuation)
            {
                return (true);
            }
            else
            { return (false); }
        }

        /// <summary>
        /// After the first character, accepts letters, currency symbols, connectors, decimal
        /// digits, letter numbers, both kinds of combining mark, the Format category and three
        /// fixed control-character ranges. Everything else is refused, including spaces, hyphens,
        /// dots and the control characters 0x09 to 0x0D and 0x1C to 0x1F.
        /// </summary>
        internal static bool IsCSharpIdentifierPart(char c)
        {
            // Check for non-Ascii letters too
            if (Char.IsLetter(c))
            {
                return (true);
            }

            UnicodeCategory uc = Char.GetUnicodeCategory(c);
            if (uc == UnicodeCategory.CurrencySymbol)
            { return true; }  // $ isn't Unicode-XID but is part of C# id
            if (uc == UnicodeCategory.ConnectorPunctuation)
            { return true; }  // _ is valid in both C# and Java

            if (uc == UnicodeCategory.DecimalDigitNumber)
            { return true; }   // Unicode-XID
            if (uc == UnicodeCategory.LetterNumber)
            { return true;}

            if (uc == UnicodeCategory.SpacingCombiningMark)
            { return true; } // Unicode-XID
            if (uc == UnicodeCategory.NonSpacingMark)
            { return true; }  // Unicode-XID

            // Ignorable ascii chars - from Unicode 3.1.1, FormatControlCharacter
            // Need these, even though class Cf isn't a default unicode category
            if (c >= 0x0000 && c <= 0x0008)
            { return true; }
            if (c >= 0x000E && c <= 0x001B)
            { return true; }
            if (c >= 0x007F && c <= 0x009F)
            { return true; }

            if (uc == UnicodeCategory.Format)
            { return true; }


            return (false);
        }

        #endregion (Private) XML based MAP parsing methods.

        #endregion Private static void Methods


        #region Public methods

        /// <summary>
        /// Passing false turns on name validation in every setter and in ImportBody; entries
        /// already in the map are not rechecked.
        /// </summary>
        public void SetMapNameStyle(bool mapNameStyle)
        {
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetMapNameStyle(bool)");
            }

            this.mapNameStyle = mapNameStyle;
        }

        #endregion Public methods

        #region Data members

        #region Static data members

        #endregion Static data members

        #region WMQ XML Schema string constants

        /// <summary>
        /// ToXml writes these tags around the body, and ImportBody requires the trimmed text to
        /// start and end with them exactly, so a root tag carrying attributes or inner whitespace,
        /// such as &lt;map &gt;, is rejected.
        /// </summary>
        private const String MAP_BODY_START = "<map>";
        private const String MAP_BODY_END = "</map>";

        private const String DATATYPE_CHAR = " dt='char'>";
        private const String DATATYPE_STRING = " dt='string'>";
        private const String DATATYPE_BOOL = " dt='boolean'>";
        private const String DATATYPE_BYTEARRAY = " dt='bin.hex'>";
        private const String DATATYPE_BYTE = " dt='i1'>";
        private const String DATATYPE_SHORT = " dt='i2'>";
        private const String DATATYPE_INT = " dt='i4'>";
        private const String DATATYPE_LONG = " dt='i8'>";
        private const String DATATYPE_FLOAT = " dt='r4'>";
        private const String DATATYPE_DOUBLE = " dt='r8'>";
        private const String DATA_NULL_VALUE = " xsi:nil='true'>";

        private const String ESC_SEQUENCE_LT = "&lt;";
        private const String ESC_SEQUENCE_GT = "&gt;";
        private const String ESC_SEQUENCE_AMP = "&amp;";
        private const String ESC_SEQUENCE_QUOT = "&quot;";
        private const String ESC_SEQUENCE_APOS = "&apos;";

        #endregion WMQ XML Schema string constants

        /**
        * Should only be accessed by synchronized methods.
        * Used for WMQ MapMessage properties.
        */
        private Hashtable mapBody = Hashtable.Synchronized(new Hashtable());

        // Default to true so that we never break java Topic Pub/Sub behaviour.
        private bool mapNameStyle = true;

        /// <summary>
        /// Shared by all instances. Its EntryEnabled and DebugEnabled flags gate every trace call
        /// in the class, so trace strings are only built when tracing is on.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMapMessage), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        #endregion Data members
    }
}
