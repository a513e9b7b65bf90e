/*
 * Reads and writes a version 1 rules-and-formatting header: a 32-byte fixed part followed by a
 * name/value string. The message constructor reads the four struct-id bytes and uses them to pick
 * a character set: 819 for the ASCII form, 500 for the EBCDIC form, otherwise 1208. It then
 * requires version 1 and decodes strucLength − 32 bytes of name/value data with that character
 * set. GetValue reads the name/value string as alternating name and value tokens. Write and
 * WriteRFHFields both pad the string to a multiple of four and recompute strucLength; only Write
 * also copies the message's encoding, CCSID and format into the header.
 */
using System;
using System.Text;

using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    // ==========================================================
    // A basic implmentation of the MQ RFH structure, with just 
    // the fields we need to manipulate. It has the ability to 
    // Read an RFH from, and Write one to, the MQ messaging data.
    // ==========================================================
    internal sealed class RFH
    {
        /// <summary>
        /// Trace component shared by every method here.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(RFH), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        private const string MQRFH_STRUC_ID = "RFH ";
        private const uint   MQRFH_ASCII_STRUC_ID_INT = 0x52464820; // Integer value for 'RFH ' in ASCII
        private const uint   MQRFH_EBCDIC_STRUC_ID_INT  = 0xD9C6C840; // Integer value for 'RFH ' in EBCDIC
        private const int    MQRFH_VERSION_1 = 1;
        /// <summary>
        /// 4 struct id + 4 version + 4 length + 4 encoding + 4 CCSID + 8 format + 4 flags = 32
        /// bytes.
        /// </summary>
        private const int    MQRFH_STRUC_LENGTH_FIXED = 32;

        private string strucId;        // MQCHAR4
        private int    version;        // MQLONG
        private int    strucLength;    // MQLONG
        private int    encoding;       // MQLONG
        private int    codedCharSetId; // MQLONG
        private string format;         // MQCHAR8
        private int    flags;          // MQLONG
        private string nameValueString;
        /// <summary>
        /// Overwritten by the message constructor from the struct id; GetString and GetByteArray
        /// use it to choose a decoder.
        /// </summary>
        private int msgCharSet;
        private int msgEncoding;

        #region consructors

        // -----------------------------------------------------
        // Constructor to create a new, empty RFH
        // -----------------------------------------------------
        internal RFH()
        {
            // A new header has no name/value data, so strucLength is the fixed 32.
            if ( tc.EntryEnabled ) Tr.Entry(tc, "ctor()");

            strucId         = MQRFH_STRUC_ID;
            version         = MQRFH_VERSION_1;
            strucLength     = MQRFH_STRUC_LENGTH_FIXED;
            encoding        = 546;
            codedCharSetId  = 819;
            // Eight spaces, the full width of the format field.
            format          = "        ";
            flags           = 0;
            nameValueString = null;
            if ( tc.EntryEnabled ) Tr.Exit(tc, "ctor()");
        } // end no-arg constructor

        // -----------------------------------------------------
        // Constructor to create a new RFH from a message
        // -----------------------------------------------------
        internal RFH(MQMessage message)
        {
            if ( tc.EntryEnabled ) Tr.Entry(tc, "ctor(MQMessage)");
            // Checked before the try, so a null message is reported as MSG_IS_NULL and not wrapped
            // as unreadable.
            if ( message == null ) {
                Exception ee = XMSErrUtils.NewException(typeof(IllegalStateException), "MSG_IS_NULL_CWSMQ0126", new object[0], null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, ee);
                throw ee;
            }
            
            msgCharSet = message.CharacterSet;
            // Must be set before GetRFHStrucId, which uses its integer part to decide how to order
            // the id bytes.
            msgEncoding = message.Encoding;

            try {
                //Read the strucID 
                byte[] result = message.ReadBytes(4);
                // On a little-endian host the ASCII bytes 52 46 48 20 are reversed to 20 48 46 52
                // and read as 0x52464820, which matches the ASCII constant.
                uint tst = GetRFHStrucId(result);

                //If we're in ASCII, set the CCSID to ASCII. If we're in EBCDIC, use 500 (EBCDIC international)
                //apply the CCSID to the strucID to get it into an UTF-8 defined string
                if ( tst == MQRFH_ASCII_STRUC_ID_INT ) {
                    // strucId is set to the constant in all three branches; only the character set
                    // used for the later strings differs.
                    msgCharSet = 819;
                    strucId = MQRFH_STRUC_ID;
                }
                else if ( tst == MQRFH_EBCDIC_STRUC_ID_INT ) {
                    msgCharSet = 500;
                    strucId = MQRFH_STRUC_ID;
                }
                else {
                    //assume unicode
                    msgCharSet = 1208;
                    strucId = MQRFH_STRUC_ID;
                }

                version = message.ReadInt();
                // Only version 1 is accepted. Because this is inside the try, the exception is
                // caught below and re-reported as MSG_CANNOT_BE_READ, with this one as the inner
                // exception.
                if ( version != MQRFH_VERSION_1 ) {
                    Exception ee = XMSErrUtils.NewException(typeof(IllegalStateException), "WRONG_MSG_FORMAT_CWSMQ0127", new object[] {
                        "ctor(MQMessage)"
                    }, null, null, tc, null);
                    if (tc.DebugEnabled) Tr.Exception(tc, ee);
                    throw ee;
                }
                strucLength = message.ReadInt();
                encoding = message.ReadInt();
                codedCharSetId = message.ReadInt();
                result = new byte[8];
                result = message.ReadBytes(8);
                format = GetString(result);
                flags = message.ReadInt();
                // The rest of the header is the name/value data; for example, strucLength 48 gives
                // 16 bytes. A strucLength below 32 makes the array size negative, which throws and
                // is reported as MSG_CANNOT_BE_READ.
                int nameValueStringLength = strucLength - MQRFH_STRUC_LENGTH_FIXED;
                result = new byte[nameValueStringLength]; ;
                result = message.ReadBytes(nameValueStringLength);
                nameValueString = GetString(result);

                if ( tc.DebugEnabled ) Tr.Debug(tc, "ctor(MQMessage) : The following fields have been read:\n" + this.ToString());
            }
            catch (Exception e) {
                // Every read failure, including the version check, surfaces as this one exception
                // type with the cause attached.
                Exception ee = XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "MSG_CANNOT_BE_READ_CWSMQ0125",
                    new object[0],
                    e,
                    null,
                    tc,
                    null
                );
                if ( tc.DebugEnabled ) Tr.Exception(tc, ee);
                throw ee;
            }
            finally
            {
                if ( tc.EntryEnabled ) Tr.Exit(tc, "ctor(MQMessage)");
            }
        }
        #endregion constructors  
        
        internal string NameValueString
        {
            get { return nameValueString;  }
            set { nameValueString = value; } 
        }
        // ------------------------------------------------------
        // Parses the NameValueString string to determine
        // the value associated with the name that was passed 
        // in. 
        // ------------------------------------------------------
        internal string GetValue(string name)
        {
            if ( tc.EntryEnabled ) Tr.Entry(tc, "GetValue");
            // The string is consumed two tokens at a time, as a name followed by its value.
            WmqV6XMSUtil.Tokenizer tokenizer = new WmqV6XMSUtil.Tokenizer(  NameValueString);
            
            while ( tokenizer.HasMoreTokens() ) 
            {
                String key = tokenizer.NextToken();
                String val = tokenizer.NextToken();
        
                // Matching is case-sensitive and ends at the first matching name, so a later
                // duplicate is never returned; null is returned if no name matches.
                if ( key.Equals(name))
                    return val;
            }

            if ( tc.EntryEnabled ) Tr.Exit(tc, "GetValue");
            return null;
        }

        // ------------------------------------------------------
        // Write an RFH out to a message.
        // ------------------------------------------------------ 		
        internal void Write(MQMessage message)
        {
            if ( tc.EntryEnabled ) Tr.Entry(tc, "Write");
            try {
                if ( nameValueString != null ) {
                    // The field itself is padded with spaces to a multiple of four characters; for
                    // example, 10 characters become 12, giving strucLength 32 + 12 = 44.
                    for (int pad = nameValueString.Length ; ( pad % 4 ) != 0 ; pad++ )
                    {
                        nameValueString += " ";
                    }
                    strucLength = MQRFH_STRUC_LENGTH_FIXED + nameValueString.Length;
                }
                else {
                    strucLength = MQRFH_STRUC_LENGTH_FIXED;
                }
                // The header records the message's current descriptor values, which describe the
                // data that follows the header.
                encoding = message.Encoding;
                codedCharSetId = message.CharacterSet;
                format = message.Format;
            
                // Fields go out in the order the message constructor reads them.
                message.WriteBytes (strucId );
                message.WriteInt   (version );
                message.WriteInt   (strucLength );
                message.WriteInt   (encoding );
                message.WriteInt   (codedCharSetId );
                message.WriteString(format );
                message.WriteInt   (flags );
                if ( nameValueString != null )
                    message.WriteBytes (nameValueString );
            }
            catch (MQException e) {
                throw XMSErrUtils.NewException(
                   typeof(XMSException),
                   "EXCEPTION_RECEIVED_CWSMQ0006",
                   new object[] { 
                   e,
                   "RFH.Write"
                   },
                   e,
                   null,
                   null,
                   null
                   );
            }
            catch (Exception e) {
                // Any other failure is reported as MSG_CANNOT_BE_WRITTEN, with the cause attached.
                Exception ee = XMSErrUtils.NewException(typeof(IllegalStateException), "MSG_CANNOT_BE_WRITTEN_CWSMQ0128", new object[0], e, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, ee);
                throw ee;
            }
            finally {
                if ( tc.EntryEnabled ) Tr.Exit(tc, "Write");
            }
        }

        // ------------------------------------------------------
        // Write an RFH out to a message.
        // ------------------------------------------------------ 				
        internal void WriteRFHFields(MQMessage msg)
        {
            // Pads the same way as Write. When nameValueString is null, strucLength keeps whatever
            // value it already had, and encoding, CCSID and format are written as held rather than
            // taken from the message.
            if ( nameValueString != null ) {
                while ( (nameValueString.Length % 4) != 0 ) {
                    nameValueString += " ";
                }
                strucLength = MQRFH_STRUC_LENGTH_FIXED + nameValueString.Length; 
            }
            msg.WriteString(strucId);
            msg.WriteInt   (version);
            msg.WriteInt   (strucLength);
            msg.WriteInt   (encoding);
            msg.WriteInt   (codedCharSetId );
            msg.WriteString(format );
            msg.WriteInt   (flags );
            if ( nameValueString != null)
                msg.WriteString(nameValueString);
        } 

        
        /// <summary>
        /// All three accepted integer encodings reverse the bytes before the conversion; any other
        /// integer encoding throws an IllegalStateException.
        /// </summary>
        private uint GetRFHStrucId(byte[] bytes) {
            uint value;

            //get the integer part of the MQMessage encoding to determine the ordering
                
            switch( msgEncoding & MQC.MQENC_INTEGER_MASK ) {
                case MQC.MQENC_INTEGER_UNDEFINED:
                case MQC.MQENC_INTEGER_REVERSED:
                    value = BitConverter.ToUInt32(ReadReverse(bytes), 0);
                    break;
                case MQC.MQENC_INTEGER_NORMAL:
                    value = BitConverter.ToUInt32(ReadReverse(bytes), 0);
                    break;
                default:
                    Exception e = XMSErrUtils.NewException(typeof(IllegalStateException), "INVALID_ENCODING_CWSMQ0125", new object[0], null, null, tc, null);
                    if (tc.DebugEnabled) Tr.Debug(tc, "Invalid Message Encoding, creating, throwing IllegalStateException exception");
                    throw e;
            }

            return value;
        }

        /// <summary>
        /// Reverses the caller's array in place and returns that same array.
        /// </summary>
        private byte[] ReadReverse(byte[] bytes) {
            Array.Reverse(bytes, 0, bytes.Length);
            return bytes;
        }

        private string GetString(byte[] barray) {
            
                        
            // The 1208 default is stored in the field, so later calls also use it.
            if (msgCharSet == 0) {  // Default to UTF if nothing is set
                msgCharSet = 1208;
            }
            
            //If it's Unicode, I need to get the endianness to properly decode it.  CCSID for unicode is 1200
            Encoding encoding;
            // Any CCSID whose remainder modulo 4096 is 1200 is read as UTF-16; for example, 13488
            // % 4096 = 1200. Reversed integer encoding selects little-endian, and anything else
            // selects big-endian.
            if( msgCharSet % 4096 == 1200 ) {
            
                if( (msgEncoding & MQC.MQENC_INTEGER_MASK) == MQC.MQENC_INTEGER_REVERSED ) {
                    encoding = System.Text.Encoding.Unicode;
                }
                else {
                    encoding = System.Text.Encoding.BigEndianUnicode;
                }
            }
            else {
                // Other CCSIDs map through WmqCcsid; if no mapping exists, UTF-8 is used.
                encoding = WmqCcsid.GetDotnetEncoding(msgCharSet);
                if ( encoding == null ) encoding = System.Text.Encoding.UTF8;
            }

            return encoding.GetString(barray);
        }
        /// <summary>
        /// Chooses the encoding the same way as GetString, but converts a string to bytes.
        /// </summary>
        private byte[] GetByteArray(string str) {
            
                        
            if (msgCharSet == 0) {  // Default to UTF if nothing is set
                msgCharSet = 1208;
            }
            
            //If it's Unicode, I need to get the endianness to properly decode it.  CCSID for unicode is 1200
            Encoding encoding;
            if( msgCharSet % 4096 == 1200 ) {
            
                if( (msgEncoding & MQC.MQENC_INTEGER_MASK) == MQC.MQENC_INTEGER_REVERSED ) {
                    encoding = System.Text.Encoding.Unicode;
                }
                else {
                    encoding = System.Text.Encoding.BigEndianUnicode;
                }
            }
            else {
                encoding = WmqCcsid.GetDotnetEncoding(msgCharSet);
                if ( encoding == null ) encoding = System.Text.Encoding.UTF8;
            }

            return encoding.GetBytes(str);
        }
        // ------------------------------------------------------
        // Create a debug-friendly RFH dump
        // ------------------------------------------------------
        public override string ToString()
        {
            StringBuilder sb =  new StringBuilder();		
            sb.Append("StrucId='"+ strucId + "'\n");
            sb.Append("Version="+version.ToString() + "\n");
            sb.Append("StrucLength="+ strucLength.ToString() + "\n");
            sb.Append("Encoding="+ encoding.ToString() + "\n");
            sb.Append("CodedCharSetId="+ codedCharSetId.ToString() + "\n");
            sb.Append("Format='"+ format + "'\n");
            sb.Append("Flags="+ flags.ToString() + "\n");
            // The name/value line is left out when no data is set.
            if ( nameValueString != null)
                sb.Append("NameValueString='"+ nameValueString +"'");
            return sb.ToString();
        }

	
        internal int Encoding
        {
            get  { return encoding; }
            set  { encoding = value; }
        }

        internal int Ccsid
        {
            get  { return codedCharSetId; }
            set  { codedCharSetId = value; }
        }

        internal string Format
        {
            get {  return format; }
            set { format = value; }
        }

    }
}
