/*
 * Reads and writes a version 2 rules-and-formatting header: a 36-byte fixed part, an optional
 * length-prefixed name/value area and a list of folders. The message constructor reads the struct
 * id as a big-endian integer, picks a character set from it and requires version 2. It then reads
 * the fixed fields and decodes the rest of the header with nameValueCCSID, falling back to 819 if
 * that decoding fails. AddFolder and Write both count each folder as a 4-byte length plus its
 * UTF-8 text rounded up to a multiple of four. Write writes the fixed fields, then the name/value
 * area, then every folder in list order.
 */
using System;
using System.Text;
using System.Collections;
using System.Diagnostics;

using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    // ==========================================================
    // A basic implmentation of the MQ RFH2 structure, with just 
    // the fields we need to manipulate. It has the ability to 
    // Read an RFH from, and Write one to, the MQ messaging data.
    // ==========================================================
    internal sealed class RFH2
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(RFH2), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
        
        private const string MQRFH_STRUC_ID = "RFH ";
        private const uint MQRFH_ASCII_STRUC_ID_INT = 0x52464820; // Integer value for 'RFH ' in ASCII
        private const uint MQRFH_EBCDIC_STRUC_ID_INT = 0xD9C6C840; // Integer value for 'RFH ' in EBCDIC

        private const int    MQRFH_VERSION_2 = 2;
        /// <summary>
        /// The version 1 fixed part of 32 bytes plus the 4-byte nameValueCCSID.
        /// </summary>
        private const int    MQRFH_STRUC_LENGTH_FIXED_2 = 36;

        /// <summary>
        /// These initial values describe a new header; the message constructor overwrites them from
        /// the message.
        /// </summary>
        private string strucId    = "RFH ";       // MQCHAR4
        private int    version    = MQRFH_VERSION_2;   // MQLONG
        private int    strucLength = MQRFH_STRUC_LENGTH_FIXED_2; // MQLONG
        private int    encoding = 546;     // MQLONG
        private int    codedCharSetId = -2; // MQLONG
        private string format = "MQSTR   ";        // MQCHAR8
        private int    flags = 0;         // MQLONG
        private int    nameValueCCSID = 1208;   // MQLONG
        /// <summary>
        /// Folders are rendered and written in the order they were added.
        /// </summary>
        private System.Collections.ArrayList   folders;
        
        private string nameValueString;
        private int    nameValueLength;
        private int msgCharSet;
        private int msgEncoding;

        /// <summary>
        /// Sixteen padding bytes; Write takes its 0 to 4 padding bytes from the start of this
        /// array.
        /// </summary>
        byte[] SPACES = { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 
                            0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };

        #region consructors

        /**
         * Constructor to create a new, empty RFH2
         */
        internal RFH2()
        {
            if ( tc.EntryEnabled ) Tr.Entry(tc, "ctor()");
            folders = new System.Collections.ArrayList();
            if ( tc.EntryEnabled ) Tr.Exit(tc, "ctor()");
        }

        /**
         * Constructor to create a new RFH2 from a message
         */
        internal RFH2(MQMessage message)
        {
            if ( tc.EntryEnabled ) Tr.Entry(tc, "ctor(MQMessage)");

            // Created before the null check, so ToString still works on the list even if reading
            // fails.
            folders = new System.Collections.ArrayList();

            if ( message == null ) {
                Exception ee = XMSErrUtils.NewException(typeof(IllegalStateException), "MSG_IS_NULL_CWSMQ0126", new object[0], null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, ee);
                throw ee;
            }
            
            msgCharSet = message.CharacterSet;
            msgEncoding = message.Encoding;
            

            try {
                //Read the strucID 
                byte[] id = message.ReadBytes(4);
                // The bytes are combined high byte first, whatever the message encoding; for
                // example, 52 46 48 20 gives 0x52464820, the ASCII constant.
                uint tst = unchecked((uint)((id[0] << 24) | (id[1] << 16) | (id[2] << 8) | id[3]));

                //If we're in ASCII, set the CCSID to ASCII. If we're in EBCDIC, use 500 (EBCDIC international)
                //apply the CCSID to the strucID to get it into an UTF-8 defined string
                if ( tst == MQRFH_ASCII_STRUC_ID_INT ) {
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
                // Only version 2 is accepted. This check is inside the try, so it is re-reported
                // as MSG_CANNOT_BE_READ.
                if ( version != MQRFH_VERSION_2 ) {
                    Exception ee = XMSErrUtils.NewException(typeof(IllegalStateException), "WRONG_MSG_FORMAT_CWSMQ0127", new object[] {
                        "RFH Constructor"
                    }, null, null, tc, null);
                    if (tc.DebugEnabled) Tr.Exception(tc, ee);
                    throw ee;
                }
                strucLength    = message.ReadInt();
                encoding       = message.ReadInt();
                codedCharSetId = message.ReadInt();
                
                byte[] result = new byte[8];
                result = message.ReadBytes(8);
                format         = GetString(result);

                flags          = message.ReadInt();
                nameValueCCSID = message.ReadInt();

                // After the 36 fixed bytes the length prefix is read, then the rest, up to
                // strucLength, is read as one block.
                int nameValueStringLength = strucLength - MQRFH_STRUC_LENGTH_FIXED_2;
                // For example, strucLength 60 leaves 24 bytes: a 4-byte length, then 20 bytes read
                // as one block. If fewer than 4 bytes remain, no length is read and those 0 to 3
                // bytes are read as they are.
                if ( nameValueStringLength >= 4 ) {
                    nameValueLength = message.ReadInt();
                    nameValueStringLength = nameValueStringLength - 4;
                }
                result = new byte[nameValueStringLength];
                result = message.ReadBytes(nameValueStringLength);

                try
                {
                    // Decoded with the header's own nameValueCCSID, not with the character set
                    // picked from the struct id.
                    nameValueString = GetString(result, nameValueCCSID.ToString());
                }
                catch(Exception e1)
                {
                    if ( tc.DebugEnabled ) Tr.Exception(tc, e1);

                    // If decoding throws, the same bytes are decoded again as CCSID 819.
                    nameValueString = GetString(result, "819");
                }

                if ( tc.DebugEnabled ) 
                     Tr.Debug(tc, "ctor(MQMessage) : The following fields have been read:\n" + this.ToString());
            }
            catch (Exception e) {
                // Every read failure, including the version check, surfaces as MSG_CANNOT_BE_READ
                // with the cause attached.
                Exception ee = XMSErrUtils.NewException(typeof(IllegalStateException), "MSG_CANNOT_BE_READ_CWSMQ0125", new object[0], e, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, ee);
                throw ee;
            }
            finally
            {
                if ( tc.EntryEnabled ) Tr.Exit(tc, "ctor(MQMessage)");
            }
        }
        #endregion consructors

        /// <summary>
        /// strucLength grows by the folder's 4-byte length prefix and its UTF-8 bytes, padded to a
        /// multiple of 4 as Write writes them.
        /// </summary>
        internal void    AddFolder(RFH2Folder folder)
        {
            int folderLen = System.Text.Encoding.UTF8.GetByteCount(folder.Render());
            folders.Add(folder);
            // For example, folderLen 10 adds 4 + 10 + 2 = 16. Write recomputes strucLength from
            // scratch, so this running value matters only to readers of StrucLength before Write.
            strucLength = strucLength+ 4 + folderLen + 3 - ((folderLen-1) % 4);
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
            // Any CCSID whose remainder modulo 4096 is 1200 is treated as UTF-16, with its byte
            // order taken from the integer part of msgEncoding.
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

        internal string NameValueString
        {
            get { return nameValueString;  }
            set { nameValueString = value; } 
        }

        internal int Ccsid
        {
            get  { return codedCharSetId; }
            set  { codedCharSetId = value; }
        }

        internal int Encoding
        {
            get  { return encoding; }
            set  { encoding = value; }
        }

	    internal string Format
        {
            get { return format; }
            set { format = value; }
        }

        internal int NameValueCcsid
        {
            get { return nameValueCCSID;  }
            set { nameValueCCSID = value; } 
        }

        internal int NameValueLength
        {
            get { return nameValueLength;  }
            set { nameValueLength = value; } 
        }

        private string GetString(byte[] barray) {
            
                        
            // The 1208 default is stored in the field, so later calls also use it.
            if (msgCharSet == 0) {  // Default to UTF if nothing is set
                msgCharSet = 1208;
            }
            
            //If it's Unicode, I need to get the endianness to properly decode it.  CCSID for unicode is 1200
            Encoding encoding;
            // Reversed integer encoding selects little-endian UTF-16, and anything else selects
            // big-endian.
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

            return encoding.GetString(barray);
        }

        /// <summary>
        /// The CCSID string is parsed back to an integer and mapped directly, with no UTF-16
        /// byte-order handling; if no mapping exists, UTF-8 is used.
        /// </summary>
        private string GetString(byte[] barray, string ccsid) {
            Encoding encoding = WmqCcsid.GetDotnetEncoding(Convert.ToInt32(ccsid));
            if ( encoding == null ) encoding = System.Text.Encoding.UTF8;
            return encoding.GetString(barray);
        }

        internal string StrucId
        {
            get  { return strucId; }
            set  { strucId = value; }
        }

        internal int StrucLength
        {
            get  { return strucLength; }
            set  { strucLength = value; }
        }

        /// <summary>
        /// Write replaces this with the target message's encoding.
        /// </summary>
        internal int MsgEncoding
        {
            get  { return msgEncoding; }
            set  { msgEncoding = value ; }
        }

        // ------------------------------------------------------
        // Create a debug-friendly RFH2 dump
        // ------------------------------------------------------
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();		
            try
            {
                string temp;

                sb.Append("Dumping fixed portion of RFH2");
                sb.Append("\n   StrucId        = " + strucId);
                sb.Append("\n   Version        = " + version.ToString());
                sb.Append("\n   StrucLength    = " + strucLength.ToString());
                sb.Append("\n   Encoding       = " + encoding.ToString());
                sb.Append("\n   CodedCharSetId = " + codedCharSetId.ToString());
                sb.Append("\n   Format         = " + format);
                sb.Append("\n   Flags          = " + flags.ToString());
                sb.Append("\n   NameValueCCSID = " + nameValueCCSID.ToString());

                // The same NameValueLength is printed after every folder.
                for ( int j = 0; j < folders.Count; j++ )
                {
                    temp = folders[j].ToString();
                    sb.Append("\n\nDumping folder " + (j+1).ToString());
                    sb.Append("\n   " + temp);
                    sb.Append("\n NameValueLength " + NameValueLength.ToString());
                }
                return sb.ToString();
            }
            catch(Exception)
            {
                // If anything in the dump throws, the text built so far is returned instead of an
                // error.
                return sb.ToString();
            }
        }


        // ------------------------------------------------------
        // Dumps the RFH2 (including all folders) to a byte buffer
        // and places it in the message. 
        // ------------------------------------------------------ 		
        internal void Write(MQMessage message)
        {
            try {
                if ( tc.EntryEnabled ) Tr.Entry(tc, "Write(MQMessage)");

                int padding             = 0;
                byte[] nValByteArr = null;
                    
                if (nameValueString != null) 
                {  
                    // The name/value bytes are always UTF-8, whatever nameValueCCSID says.
                    nValByteArr = System.Text.Encoding.UTF8.GetBytes(nameValueString);
                    nameValueLength = nValByteArr.Length;
                    
                    // Rounds the length up to a multiple of four; for example, 10 bytes give
                    // padding 2 and length 12, and 8 bytes give padding 0. An empty string gives
                    // -1 % 4 = -1 in C#, so padding is 4.
                    padding         = 3 - ((nameValueLength-1) % 4);
                    nameValueLength = nameValueLength+ padding;
                    
                    if(nameValueLength > 0)
                    {  
                        // The extra 4 bytes cover the length prefix written before the data.
                        // strucLength is recomputed from the fixed part each time Write is called.
                        int fmtlen = nameValueLength + 4;
                        strucLength = MQRFH_STRUC_LENGTH_FIXED_2 + fmtlen; 
                    }
                }
                else
                {
                    // Without name/value data the header is only the fixed part and the folders.
                    strucLength = MQRFH_STRUC_LENGTH_FIXED_2;
                }
                // Each folder adds its 4-byte length plus its text rounded up to four, the same
                // amounts written below.
                foreach (RFH2Folder folder in folders)
                {
                    int folderLen = System.Text.Encoding.UTF8.GetByteCount(folder.Render());
                    strucLength = strucLength + 4 + folderLen + 3 - ((folderLen-1) % 4);
                }

                // Taken from the target message, while the header's own encoding, CCSID and format
                // are written as held, not copied from the message.
                msgEncoding = message.Encoding;
                msgCharSet = message.CharacterSet;

                int tmp =  message.DataOffset;

                // The header is written at the message's current position, in the order the
                // message constructor reads it.
                message.WriteString(strucId);
                message.WriteInt   (version);
                message.WriteInt   (strucLength);
                message.WriteInt   (encoding);
                message.WriteInt   (codedCharSetId);
                message.WriteString(format);
                message.WriteInt   (flags);
                message.WriteInt   (nameValueCCSID);
                if (nameValueString != null) 
                {  
                    // The length written includes the padding that follows the data.
                    message.WriteInt   (nameValueLength);
                    message.Write      (nValByteArr);
                    message.Write      (SPACES,0,padding);
                }
                // Each folder follows as its own length prefix and data, padded like the name/value data.
                foreach (RFH2Folder folder in folders)
                {
                    byte[] folderBytes = System.Text.Encoding.UTF8.GetBytes(folder.Render());
                    // The same rounding to four as the name/value data; the length written
                    // includes the padding.
                    padding = 3 - ((folderBytes.Length-1) % 4);
                    message.WriteInt   (folderBytes.Length + padding);
                    message.Write      (folderBytes);
                    message.Write      (SPACES,0,padding);
                }
            }
            catch (Exception e) {
                // Any failure while writing is reported as MSG_CANNOT_BE_WRITTEN, with the cause
                // attached.
                Exception ee = XMSErrUtils.NewException(typeof(IllegalStateException), "MSG_CANNOT_BE_WRITTEN_CWSMQ0128", new object[0], e, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, ee);
                throw ee;
            }
            finally
            {
                if ( tc.EntryEnabled ) Tr.Exit(tc, "Write(MQMessage)");
            }
        }
    }
}
