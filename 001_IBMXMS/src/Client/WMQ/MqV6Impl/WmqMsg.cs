/*
 * Converts messages between the MQ message object and XMS provider messages, in both directions.
 * On receive, CreateXMSMessage reads the whole payload into messageData and walks any chain of MQ
 * headers with readCursor, noting where the mcd, jms, usr and mqext folders of an RFH2 sit. It
 * then builds a message of the matching class, fills header fields and properties from the
 * descriptor through SetHeaderFromMQMD and SetHeaderFromMQMD_on_Receive, and imports the remaining
 * bytes as the body. On send, CreateMQMessage fills the descriptor with WriteMQMD, optionally
 * places an RFH and/or RFH2 into messageData through the Append methods, appends the exported body
 * and writes the buffer into the MQ message. messageData, readCursor, messageDataOffset and the
 * cached RFH2 prefix are instance state that persists between these calls.
 */
using System;
using System.Collections;
using System.IO;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// This class is used to encapsulate operations manipulating a MQMessage object.
    /// </summary>
    sealed class WmqMsg
    {
        /// <summary>
        /// Trace component shared by all instances; every method tests EntryEnabled or DebugEnabled
        /// before building trace text, so disabled tracing costs only the flag check.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMsg), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        #region Member variables

        /// <summary>
        /// The wrapped MQ message whose descriptor and data every method reads or writes. The
        /// constructor traces whether it is null but does not reject null, so a null message only
        /// fails when a method first touches it.
        /// </summary>
        internal MQMessage mqMessage;

        /// <summary>
        /// Encoding derived from the message's character set. SetHeaderFromMQMD sets it, falling
        /// back to UTF-8 when the lookup throws, and WriteTo sets it lazily from ccsidInt.
        /// GetFormatAsLong uses it when non-null, so on the first receive on an instance, before
        /// SetHeaderFromMQMD has run, Format is encoded as UTF-8.
        /// </summary>
        private System.Text.Encoding ccsidEncoding;

        /// <summary>
        /// 24-byte array that WriteMQMD assigns as the message id on every send, and as the
        /// correlation id and group id when none is given.
        /// </summary>
        private byte[] MQ_NONE = new byte[24];

        /// <summary>
        /// Eight-byte pad that WriteTo writes twice after the put application name, either decoded
        /// and re-encoded through ccsidEncoding or raw.
        /// </summary>
        private byte[] blank8 = new byte[] { 32, 32, 32, 32, 32, 32, 32, 32 };

        /// <summary>
        /// Four bytes that WriteTo emits as the MQMD struct id; static because they never change.
        /// </summary>
        private static byte[] eyecatcherMQMD = new byte[] { 77, 68, 32, 32 };

        /// <summary>
        /// Struct id, version and flag values for the RFH headers. The two format names are eight
        /// characters each, so they fill an eight-byte format field exactly.
        /// </summary>
        internal const string MQRFH_STRUC_ID = "RFH ";
        internal const int MQRFH_VERSION_1 = 1;
        internal const int MQRFH_VERSION_2 = 2;
        internal const int MQRFH_NO_FLAGS = 0;
        internal const string MQFMT_RF_HEADER_1 = "MQHRF   ";
        internal const string MQFMT_RF_HEADER_2 = "MQHRF2  ";
        /// <summary>
        /// Fixed part sizes: 32 bytes for an RFH (WriteRFH adds the padded directive to it) and 36
        /// bytes for an RFH2, which is exactly what CreateXMSMessage has consumed when it starts
        /// reading folders.
        /// </summary>
        internal const int MQRFH_STRUC_LENGTH_FIXED_1 = 32;
        internal const int MQRFH_STRUC_LENGTH_FIXED_2 = 36;
        /// <summary>
        /// A header CCSID of this value means inherit; CreateXMSMessage then leaves the message
        /// character set as it was instead of adopting the header's value.
        /// </summary>
        internal const int MQCCSI_INHERIT = -2;
        
        /// <summary>
        /// Format names packed into 64 bits the way GetFormatAsLong packs the descriptor Format,
        /// with the first byte in the highest bits. The mask keeps only the top three bytes, so any
        /// format whose first three bytes match the header prefix, in ASCII or in EBCDIC, is
        /// treated as a chained header by the loop in CreateXMSMessage.
        /// </summary>
        internal const long MQHEADER_ASCII = 0x4D51480000000000;
        internal const ulong MQHEADER_EBCDIC = 0xD4D8C80000000000;
        internal const ulong MQHEADER_MASK = 0xFFFFFF0000000000;

        /// <summary>
        /// Exact packed values compared against the whole msgType. The RFH2 pair selects folder
        /// parsing; any other header that passes the mask test, RFH1 included, takes the skip
        /// branch.
        /// </summary>
        internal const ulong MQRFH2_ASCII = 0x4D51485246322020;
        internal const ulong MQRFH2_EBCDIC = 0xD4D8C8D9C6F24040;

        internal const long MQRFH1_ASCII = 0x4D51485246202020;
        internal const ulong MQRFH1_EBCDIC = 0xD4D8C8D9C6404040;

        /// <summary>
        /// The STR pair marks a string body: CreateXMSMessage then uses the text class and sets
        /// bodyFormat to the eight-character string format name.
        /// </summary>
        internal const long MQSTR_ASCII = 0x4D51535452202020;
        internal const ulong MQSTR_EBCDIC = 0xD4D8E2E3D9404040;

        /// <summary>
        /// Byte offsets inside the 36-byte RFH2 prefix that WriteRFH2 patches in place on later
        /// sends: version at 4, struct length at 8, encoding at 12, CCSID at 16, format at 20, and
        /// the name/value CCSID at 32, after the eight format bytes and four flag bytes.
        /// </summary>
        private const int RFH2_FIXED_SIZE = 36;
        private const int MQRFH_VERSION_OFFSET = 4;
        private const int RFH2_LENGTH_OFFSET = 8;
        private const int RFH2_ENCODING_OFFSET = 12;
        private const int RFH2_CHARSET_OFFSET = 16;
        private const int RFH2_FORMAT_OFFSET = 20;
        private const int RFH_CHAR_SET_OFFSET = 32;

        /// <summary>
        /// Priority that WriteMQMD substitutes when the message's JMSPriority is -1.
        /// </summary>
        private const int XMS_DEFAULT_PRIORITY = 4;

        /// <summary>
        /// Name/value CCSID that WriteRFH2 writes into the last four bytes of every RFH2 prefix,
        /// matching the 1208 that CreateXMSMessage tests to choose byte-level folder matching.
        /// </summary>
        private int RFH_CHARACTER_SET = 1208;

        /// <summary>
        /// Source of pad bytes for WriteRFH2; a folder never needs more than 3 pad bytes, so 16
        /// entries are enough.
        /// </summary>
        private byte[] SPACES = new byte[] { 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32 };

        private byte[] dateText = new byte[8];

        private byte[] timeText = new byte[8];

        /// <summary>
        /// 36-byte RFH2 prefix built on the first WriteRFH2 call and patched on later ones. The
        /// cachedRFH2 fields below hold the values currently stored in it, so only fields whose
        /// value changed get rewritten.
        /// </summary>
        private byte[] cachedFixedRFH2 = null;

        private int cachedRFH2Length = 0;

        private int cachedRFH2Encoding = 0;

        private int cachedRFH2CharSet = 0;

        internal string cachedRFH2Format = null;

        /// <summary>
        /// Taken from the session's WMQ_PERSISTENCE_FROM_MD property in CreateXMSMessage. When
        /// true, SetHeaderFromMQMD takes delivery mode from the descriptor persistence; it is also
        /// passed to jms-folder parsing and creation.
        /// </summary>
        private bool persistenceFromMD = false;

        // Target client matching
        private bool targetClientMatching = true;

        /// <summary>
        /// Data buffer
        /// </summary>
        internal byte[] messageData = new byte[0];

        /// <summary>
        /// Read cursor
        /// </summary>
        private int readCursor = 0;

        /// <summary>
        /// Next available offset to write to
        /// </summary>
        internal int messageDataOffset = 0;

        /// <summary>
        /// Copied onto the outgoing message as PubSubTopic and PubSubConnID by WriteRFH2 before the
        /// psc folder is queried, so they must be assigned before CreateMQMessage for that send to
        /// see them.
        /// </summary>
        internal string psTopic = null;
        internal string connectionID = null;

        /// <summary>
        /// Properties context for this message.
        /// </summary>
        private XmsPropertyContext propContext;

        /// <summary>
        /// Cached topic string
        /// </summary>
        private string jmsDstn;

        /// <summary>
        /// Cached full topic string
        /// </summary>
        private string jmsDstnBuffer;

        /// <summary>
        /// Cached topic string
        /// </summary>
        private string jmsReplyTo;

        /// <summary>
        /// Cached full topic string
        /// </summary>
        private string jmsReplyToBuffer;

        #endregion Member variables
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="msg">MQMessage object</param>
        /// <param name="props">XmsPropertyContext containing message properties</param>
        internal WmqMsg(MQMessage msg, XmsPropertyContext props)
        {
            // Stores the references only; no validation happens here beyond the null trace below.
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()"); // LIDB9062.1.11.1
            
            if (tc.DebugEnabled)
            {
                if (msg == null)
                {
                    Tr.Debug(tc, "ctor() : MQMessage msg is null!");
                }
                else 
                {
                    Tr.Debug(tc, "ctor() : MQMessage msg is non-null");
                }
            }
            
            // Later calls rely on mqMessage being the message whose data is to be parsed or
            // written; nothing here reads from it yet.
            mqMessage = msg;
            propContext = props;

            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        #region Create

        /// <summary>
        /// Attempts to create an appropriate WmqMessage based on the contents of this
        /// MQMessage.
        /// </summary>
        internal WmqMessage CreateXMSMessage(WmqV6Session session)
        {
            // Receive path: parse headers, pick a message class, fill header fields, then import
            // the body, in that order.
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateXMSMessage()"); // LIDB9062.1.11.1
            
            // The header loop overwrites the message's CharacterSet and Encoding with each
            // header's values so the body import sees the innermost ones; the originals are saved
            // here and restored in the finally block.
            int originalCharSet = mqMessage.CharacterSet;
            int originalEncoding = mqMessage.Encoding;

            // Check for persistenceFromMD option
            if (session != null && session.Connection != null)
            {
                // Session property; when it is absent, persistenceFromMD keeps whatever value this
                // instance already had.
                if (session.PropertyExists("WMQ_PERSISTENCE_FROM_MD"))
                {
                    persistenceFromMD = session.GetBooleanProperty("WMQ_PERSISTENCE_FROM_MD");
                }

                // Check for targetClient
                if (session.Connection.PropertyExists("targetClient"))
                {
                    // Matching is on only when the connection's targetClient property equals 1;
                    // any other value turns it off.
                    targetClientMatching = (session.Connection.GetIntProperty("targetClient") == 1);
                }
            }
            
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "CreateXMSMessage() : persistenceFromMD = " + persistenceFromMD);
                Tr.Debug(tc, "CreateXMSMessage() : targetClientMatching = " + targetClientMatching);
            }
            
            try
            {

                WmqMessage msg = null;

                string bodyFormat = null; // The format of the body only

                int currentHeaderStartOffset;
                int totalReadBytes;

                int ccsid;
                int encoding;

                int mcdOffset = 0;
                int mcdLength = 0;

                int usrOffset = 0;
                int usrLength = 0;

                int jmsOffset = 0;
                int jmsLength = 0;

                int readEncoding;

                int mqRFH2Length = 0;

                int mqExtOffset = 0; // MQRFH2 LIDSAM002.1 start
                int mqExtLength = 0;

                string mcdString = null;
                string usrString = null;
                string jmsString = null;
                string mqExtString = null; // MQRFH2 LIDSAM002.1 end

                bool isUTF8 = false;

                bool hasJmsFolder = false;

                byte[] eyecatcherBytes = new byte[8];

                System.Text.Encoding actualEncoding = null;

                // The first header's integers use the descriptor's encoding; each header processed
                // below replaces readEncoding with its own Encoding field for whatever follows it.
                readEncoding = originalEncoding;

                // The first format comes from the descriptor. Each header replaces msgType with
                // the format of the data after it, so once the loop ends msgType describes the
                // body.
                ulong msgType = GetFormatAsLong();

                // Used only to decode the body format name when the body is not a string. The
                // header branches overwrite it with the character set in force before that
                // header's CCSID is applied.
                int bodyCcsid = 1208;

                totalReadBytes = 0;
                currentHeaderStartOffset = 0;

                // Headers and body are read once into messageData; the header loop then walks this
                // buffer with readCursor and never returns to the MQ message for data.
                messageData = new byte[mqMessage.MessageLength];

                if (tc.DebugEnabled && mqMessage != null)
                {
                    Tr.Debug(tc, "CreateXMSMessage() : mqMessage message length = " + mqMessage.MessageLength);    
                }
                
                // ReadFully runs only for a positive length. A zero-length payload leaves an empty
                // buffer, which skips the header loop's parsing and, with no mcd folder, leads to
                // a plain message from session.CreateMessage.
                if (mqMessage.MessageLength > 0)
                {
                    mqMessage.ReadFully(ref messageData, 0, mqMessage.MessageLength);
                }
                // Runs once per chained header while the current format's first three bytes match
                // the header prefix. Each pass assumes readCursor sits at
                // currentHeaderStartOffset. Example: descriptor format RFH2, RFH2 naming a string
                // body: the first pass parses the RFH2 and sets msgType to the packed string name;
                // the next test fails and the loop ends.
                while ((msgType & MQHEADER_MASK) == MQHEADER_ASCII || (msgType & MQHEADER_MASK) == MQHEADER_EBCDIC)
                {
                    /* Read MQRFH2 to remember offsets etc in messageData */
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CreateXMSMessage() : Found a header.");
                    }
                    
                    // Skips the 4-byte struct id and 4-byte version, so the struct length at
                    // offset 8 is read next; the id is not checked again because the previous
                    // format already named this header.
                    SkipReadingBytes(8); // Skip the eyecatcher (already read) & version
                    // Integers in this header use readEncoding: the descriptor's encoding for the
                    // first header, and after that the Encoding field of the header before it.
                    mqRFH2Length = ReadInt(readEncoding);

                    // A length below 28 cannot hold the fields read here (4 id, 4 version, 4
                    // length, 4 encoding, 4 CCSID, 8 format = 28), and one larger than the bytes
                    // left from this header's start would run past the buffer. Either case throws
                    // IOException, which the catch below rethrows unchanged.
                    if (mqRFH2Length < 28 || mqRFH2Length > messageData.Length - currentHeaderStartOffset)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Invalid header length = " + mqRFH2Length);
                        }
                        throw new IOException();
                    }

                    // Encoding and CCSID describe the data after this header; they are applied to
                    // readEncoding and mqMessage only once the whole header has been consumed.
                    encoding = ReadInt(readEncoding);
                    ccsid = ReadInt(readEncoding);

                    // Exact RFH2 match: its folders are located; any other header is skipped
                    // whole.
                    if (msgType == MQRFH2_ASCII || msgType == MQRFH2_EBCDIC)
                    {
                        /* The rest of this header contains:
                          2 flag character set ints
                          8 format bytes
                          2 flag encoding & character set ints
                          4 name value length
                          44 bytes of headers (including name value length) with up to 4 folders */
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Found MQRFH2. Processing it now.");
                        }
                        
                        // The next eight bytes are the format of what follows. ReadInt(1) reads
                        // big-endian whatever the header encoding, so the bytes are packed in
                        // stored order, the same layout GetFormatAsLong produces.
                        msgType = ((ulong)ReadInt(1)) << 32;
                        // The cast to uint stops a low word whose top bit is set from
                        // sign-extending into the high 32 bits already placed by the shift.
                        msgType |= (uint)ReadInt(1);

                        // Recorded before this header's CCSID is applied, so the body format name
                        // is decoded with the character set in force when this header was reached.
                        bodyCcsid = mqMessage.CharacterSet;

                        // Skips the 4-byte Flags field; the int read next is the NameValueCCSID at
                        // offset 32 of the header.
                        SkipReadingBytes(4);
                        int num = ReadInt(readEncoding);

                        // With name/value data in 1208 the folders are matched by raw bytes; any
                        // other CCSID needs its .NET encoding so each folder can be decoded to
                        // text below.
                        if (num == 1208)
                        {
                            isUTF8 = true;
                        }
                        else
                        {
                            isUTF8 = false; // If the message is not UTF-8, we must be able to convert it

                            // We'll need it for the decoding later, so load it now
                            actualEncoding = WmqCcsid.GetDotnetEncoding(num);
                        }
                        
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Is MQRFH2 in UTF8 = " + isUTF8);
                        }
                        
                        // totalReadBytes is an absolute offset into messageData: the end of all
                        // earlier headers plus the 36 fixed bytes just read. Folders are then
                        // consumed until it reaches this header's end, mqRFH2Length +
                        // currentHeaderStartOffset.
                        totalReadBytes += MQRFH_STRUC_LENGTH_FIXED_2; // We have now read out the MQRFH version 2 including folder length
                        while (totalReadBytes < (mqRFH2Length + currentHeaderStartOffset))
                        {
                            // Each folder is a 4-byte NameValueLength in this header's encoding,
                            // followed by that many bytes.
                            int folderLength = ReadInt(readEncoding);
                            totalReadBytes += 4;
                            // A negative length, or one reaching past the buffer end, throws
                            // IOException; a zero length is accepted and only moves past the
                            // 4-byte length field.
                            if (folderLength < 0 || folderLength > messageData.Length - totalReadBytes)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "CreateXMSMessage() : Invalid folder length = " + folderLength);
                                }
                                throw new IOException();
                            }
                            // Only the opening tag is compared, and the length guards keep the
                            // comparison inside the folder. Folders with any other tag are
                            // skipped; if the same tag appears twice, the later folder's offset
                            // and length win.
                            if (isUTF8)
                            {
                                int start = totalReadBytes;

                                // Compare mcd
                                if (folderLength >= 5 &&
                                    messageData[start + 0] == '<' &&
                                    messageData[start + 1] == 'm' &&
                                    messageData[start + 2] == 'c' &&
                                    messageData[start + 3] == 'd' &&
                                    messageData[start + 4] == '>')
                                {
                                    // Only offset and length are kept; parsing waits until after
                                    // the loop, when all folders and the final body format are
                                    // known.
                                    mcdOffset = totalReadBytes;
                                    mcdLength = folderLength;
                                }
                      
                                else if (folderLength >= 5 &&
                                    messageData[start + 0] == '<' &&
                                    messageData[start + 1] == 'j' &&
                                    messageData[start + 2] == 'm' &&
                                    messageData[start + 3] == 's' &&
                                    messageData[start + 4] == '>')
                                {
                                    jmsOffset = totalReadBytes;
                                    jmsLength = folderLength;
                                }

                                else if (folderLength >= 5 &&
                                    messageData[start + 0] == '<' &&
                                    messageData[start + 1] == 'u' &&
                                    messageData[start + 2] == 's' &&
                                    messageData[start + 3] == 'r' &&
                                    messageData[start + 4] == '>')
                                {
                                    usrOffset = totalReadBytes;
                                    usrLength = folderLength;
                                }

                                else if (folderLength >= 7 &&
                                    messageData[start + 0] == '<' &&
                                    messageData[start + 1] == 'm' &&
                                    messageData[start + 2] == 'q' &&
                                    messageData[start + 3] == 'e' &&
                                    messageData[start + 4] == 'x' &&
                                    messageData[start + 5] == 't' &&
                                    messageData[start + 6] == '>')
                                {
                                    mqExtOffset = totalReadBytes;
                                    mqExtLength = folderLength;
                                }
                            }
                            else
                            {
                                // The whole folder is decoded with the NameValueCCSID encoding and
                                // kept as text; classification uses StartsWith on that text, and a
                                // repeated folder replaces the earlier string.
                                string folderType = actualEncoding.GetString(messageData, totalReadBytes, folderLength);
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "CreateXMSMessage() : (Non-UTF8) Found folder = " + folderType);
                                }
                  
                                if (folderType.StartsWith("<mcd>"))
                                {
                                    mcdString = folderType;
                                }
                                else if (folderType.StartsWith("<usr>"))
                                {
                                    usrString = folderType;
                                }
                                else if (folderType.StartsWith("<jms>"))
                                {
                                    jmsString = folderType;
                                }
                                else if (folderType.StartsWith("<mqext>"))
                                {
                                    mqExtString = folderType; // MQRFH2 LIDSAM002.1
                                }
                            }

                            // Both positions advance past the folder: totalReadBytes for the
                            // bounds checks, and readCursor so the next ReadInt lands on the next
                            // folder's length field.
                            totalReadBytes += folderLength;

                            SkipReadingBytes(folderLength);

                        } /* End while there's headers to read */

                    } /* End MQRFH2 */
                    else /* Not MQRFH2, must be RFH1, so just skip it - LIDB5563 */
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Found a non-MQRFH2 header, skipping it.");
                        }
                        // Any non-RFH2 header contributes only its next-format field. After these
                        // reads 28 bytes of it are consumed (8 + 4 + 4 + 4 + 8), so skipping
                        // mqRFH2Length - 28 reaches its end.
                        msgType = ((ulong)ReadInt(1)) << 32;
                        msgType |= (uint)ReadInt(1);

                        bodyCcsid = mqMessage.CharacterSet;

                        SkipReadingBytes(mqRFH2Length - 28);
                        // The whole header length is counted so totalReadBytes stays the absolute
                        // offset of the next element.
                        totalReadBytes += mqRFH2Length;
                    }

                    // This header's values now govern what follows: the next header's integers are
                    // read with its Encoding, and mqMessage's Encoding and CharacterSet become the
                    // ones passed to ImportBody and stored in the JMS_IBM properties.
                    readEncoding = encoding;
                    mqMessage.Encoding = encoding;

                    // If the loop continues, the next header begins where this one ended.
                    currentHeaderStartOffset += mqRFH2Length; // Move onto the next header, if there is one.

                    // With an inheriting CCSID the message keeps the character set it already had,
                    // which the next element then also uses.
                    if (ccsid != MQCCSI_INHERIT)
                    {
                        mqMessage.CharacterSet = ccsid;
                    }

                } /* End while there's headers to read */

                /* Use mcd/usr folders if available, otherwise just build a message of the
                   correct type */

                if (isUTF8 && mcdLength > 0)
                {
                    /* UTF8 message */

                    string fallbackClass;

                    // msgType now names the body format. A string format makes the text class the
                    // fallback handed to the mcd parser and fixes bodyFormat; any other format
                    // falls back to bytes and leaves bodyFormat to be rebuilt from msgType later.
                    if (msgType == MQSTR_ASCII || msgType == MQSTR_EBCDIC)
                    {
                        /* Text message */
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : mcd folder exists as UTF8. messageClass set to be 'text'.");
                        }
                        
                        fallbackClass = WmqMessage.CLASS_TEXT;

                        // Eight characters, the full width of the format field.
                        bodyFormat = "MQSTR   ";
                    }
                    else
                    {
                        /* Bytes message */
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : mcd folder exists as UTF8. messageClass set to be 'bytes'.");
                        }
                        
                        fallbackClass = WmqMessage.CLASS_BYTES;
                    }

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CreateXMSMessage() : Processing mcd folder in MQRFH2 UTF8");
                    }
                    
                    // The mcd folder produces the message object; the jms, usr and mqext folders
                    // are then parsed into it in that order, each only when a non-zero length was
                    // recorded.
                    msg = WmqMessageBase.ParseFolderMcdFromBytes(messageData, mcdOffset, mcdLength, fallbackClass);

                    if (jmsLength > 0)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Processing jms folder in MQRFH2 UTF8");    
                        }
                        
                        // Remembered so the persistence marker below is not applied to a message
                        // whose jms folder supplied its own values.
                        msg.ParseFolderJmsFromBytes(messageData, jmsOffset, jmsLength, persistenceFromMD);

                        // Remember if this message has a jms folder
                        hasJmsFolder = true;
                    }

                    if (usrLength > 0)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Processing usr folder in MQRFH2 UTF8");    
                        }
                        
                        msg.ParseFolderUsrFromBytes(messageData, usrOffset, usrLength);
                    }

                    if (mqExtLength > 0)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Processing mqext folder in MQRFH2 UTF8");    
                        }
                        
                        msg.ParseFolderMqextFromBytes(messageData, mqExtOffset, mqExtLength);
                    }
                }
                else
                {
                    // Reached when the last RFH2's NameValueCCSID was not 1208, or when no mcd
                    // folder was found at all; the folder strings are set only by the non-1208
                    // path, so without an mcd string the message is built from the format alone.
                    if (mcdString != null)
                    {
                        string fallbackClass;

                        if (msgType == MQSTR_ASCII || msgType == MQSTR_EBCDIC)
                        {
                            /* Text message */
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "CreateXMSMessage() : mcd folder exists as non-UTF8. messageClass set to be 'text'.");
                            }
                            
                            // The fallback class is given as a type-name string to ParseMcdFolder.
                            fallbackClass = "XMS_MESSAGE_TYPE_TEXT";

                            bodyFormat = "MQSTR   ";
                        }
                        else
                        {
                            /* Bytes message */
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "CreateXMSMessage() : mcd folder exits as non-UTF8. messageClass set to be 'bytes'.");
                            }
                            
                            fallbackClass = "XMS_MESSAGE_TYPE_BYTES";
                        }

                        // Debug
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Processing mcd folder in MQRFH2 (non-UTF8)");
                            Tr.Debug(tc, "CreateXMSMessage() : Fallback class = " + fallbackClass);
                        }
                        
                        // As on the byte path, the mcd folder yields the message and the jms, usr
                        // and mqext folders follow in that order when present.
                        msg = WmqMessageBase.ParseMcdFolder(mcdString, fallbackClass);

                        if (jmsString != null)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "CreateXMSMessage() : Processing jms folder in MQRFH2 (non-UTF8)");
                            }
                            
                            // jms folder parsing also receives persistenceFromMD, so the session
                            // option reaches the folder values.
                            msg.ParseJmsFolder(jmsString, persistenceFromMD);

                            // Remember if this message has a jms folder
                            hasJmsFolder = true;
                        }
                        if (usrString != null)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "CreateXMSMessage() : Processing usr folder in MQRFH2 (non-UTF8)");    
                            }

                            msg.ParseUsrFolder(usrString);
                        }
                        //<MQ EXTENSIONS TS003268875 >
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : Processing mqext folder in MQRFH2 (non-UTF8)for Sf TS003268875 ");
                        }
                        if (mqExtString != null) // MQRFH2 LIDSAM002.1 start
                        { 
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "CreateXMSMessage() : Processing mqext folder in MQRFH2 (non-UTF8)");
                            }
                            
                            msg.ParseMQExtFolder(mqExtString);
                        } 
                        //</MQ EXTENSIONS TS003268875 >// MQRFH2 LIDSAM002.1 end
                    }
                    else
                    {
                        // If the message doesn't contain an mcd folder it is not a real JMS message.
                        // Create an appropriate WmqMessage to fit the format of the MQMessage.
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CreateXMSMessage() : No mcd folder found. Not a real JMS message. Trying to create a suitable WmqMessage.");
                        }
                        
                        // With no folders: an empty payload becomes a plain message, a
                        // string-format body a text message, and anything else a bytes message.
                        // session must be non-null on this path, since the message comes from its
                        // factory methods.
                        if (messageData.Length == 0)
                        {
                            msg = session.CreateMessage();
                        }
                        else
                        {
                            if (msgType == MQSTR_ASCII || msgType == MQSTR_EBCDIC)
                            {
                                /* Text message */
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "CreateXMSMessage() : mcd folder does not exist. messageClass set to be 'text'.");
                                }
                                
                                bodyFormat = "MQSTR   ";

                                msg = session.CreateTextMessage();
                            }
                            else
                            {
                                /* Bytes message */
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "CreateXMSMessage() : mcd folder does not exist. messageClass set to be 'bytes'.");
                                }
                                
                                msg = session.CreateBytesMessage();
                                
                            }
                        }
                    }
                }

                /* LIDB 9059.B */
                if (!hasJmsFolder)
                {
                    // Persistence -3 marks a message built without a jms folder. SetHeaderFromMQMD
                    // then takes delivery mode from the descriptor, and WriteMQMD maps -3 to
                    // persistence-as-queue-definition if the message is sent again.
                    msg.Persistence = -3;
                }

                // Must run before SetHeaderFromMQMD_on_Receive, which fills the correlation id and
                // expiration only when this step and the folders left them null or 0.
                SetHeaderFromMQMD(msg, session);
                if (bodyFormat == null)
                {
                    // For non-string bodies the format name is rebuilt from msgType, highest byte
                    // first, reversing the packing. Example: packed bytes b0..b7 become
                    // eyecatcherBytes b0..b7, which bodyCcsid's encoding then decodes to the name
                    // stored as JMS_IBM_Format.
                    eyecatcherBytes[0] = (byte)((msgType >> 56) & 0xff);
                    eyecatcherBytes[1] = (byte)((msgType >> 48) & 0xff);
                    eyecatcherBytes[2] = (byte)((msgType >> 40) & 0xff);
                    eyecatcherBytes[3] = (byte)((msgType >> 32) & 0xff);
                    eyecatcherBytes[4] = (byte)((msgType >> 24) & 0xff);
                    eyecatcherBytes[5] = (byte)((msgType >> 16) & 0xff);
                    eyecatcherBytes[6] = (byte)((msgType >> 8) & 0xff);
                    eyecatcherBytes[7] = (byte)(msgType & 0xff);

                    bodyFormat = WmqCcsid.GetDotnetEncoding(bodyCcsid).GetString(eyecatcherBytes);
                }
                // Sets the remaining header fields and properties, recording bodyFormat as
                // JMS_IBM_Format.
                SetHeaderFromMQMD_on_Receive(msg, bodyFormat);

                /* Set body data - 
                   if the format is an eyecatcher for one of the headers we know about,
                   we have already read past it */
                if (totalReadBytes < messageData.Length)
                {
                    // Bytes remain after the last header only when there is a body. A payload made
                    // only of headers keeps whatever isNullMessage value the message object
                    // already had.
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CreateXMSMessage() : Importing body.");
                    }
                    
                    // The import starts at totalReadBytes, the end of the last header, and uses
                    // the Encoding and CharacterSet left on mqMessage by that header; the finally
                    // block restores them only after this.
                    msg.isNullMessage = false;
                    msg.ImportBody(messageData, totalReadBytes, messageData.Length, mqMessage.Encoding, mqMessage.CharacterSet);
                    // The body's character set and encoding are also exposed as properties, taken
                    // before the originals are restored.
                    msg.SetStringProperty("JMS_IBM_Character_Set", mqMessage.CharacterSet.ToString());
                    msg.SetIntProperty("JMS_IBM_Encoding", mqMessage.Encoding);
                }
                // After import the body is read-only, as a received message's body is.
                msg.BodyReadOnly = true;

                return msg;
            }
            catch (IOException e)
            {
                // Invalid header or folder lengths and short buffers reach here; ReadInt's
                // EndOfStreamException derives from IOException, so it is caught here too and
                // rethrown unchanged.
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateXMSMessage() via IOException, throwing " + e);
                }
                
                throw;
            }
            catch (MQException e)
            {
                // MQ failures are converted into an XMSException built by XMSErrUtils with key
                // EXCEPTION_RECEIVED_CWSMQ0006, the MQException and this method's name as inserts.
                Exception exception = XMSErrUtils.NewException(
                    typeof(XMSException),
                    "EXCEPTION_RECEIVED_CWSMQ0006",
                    new object[] { e, "WmqMsg.CreateXMSMessage" },
                    e, this, tc, null);

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateXMSMessage() via MQException, create and Throwing Exception");
                    Tr.Exception(tc, exception);
                }
                throw exception;
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateXMSMessage() via XMSException, throwing " + e);
                }
                
                throw;
            }
            finally
            {
                // restore the original values
                mqMessage.CharacterSet = originalCharSet;
                // Done in finally, so the caller sees the descriptor's original character set and
                // encoding whether parsing succeeded or threw.
                mqMessage.Encoding = originalEncoding;
            
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateXMSMessage()");
            }

        } /* CreateXMSMessage() */


        /// <summary>
        /// Create a plain BytesMessage 
        /// </summary>
        internal WmqMessage CreateXMSBytesMessage(WmqV6Session session)
        {
            // Builds a bytes message without any header parsing: every payload byte, including any
            // RFH or RFH2, becomes the body.
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateXMSBytesMessage");

            try
            {
                WmqMessage msg = session.CreateBytesMessage();

                // Header fields are copied before the data is read; unlike CreateXMSMessage this
                // path does not call SetHeaderFromMQMD_on_Receive, so properties such as
                // JMS_IBM_Format and JMSXDeliveryCount are not set here.
                SetHeaderFromMQMD(msg, session);
                messageData = new byte[mqMessage.MessageLength];

                if (tc.DebugEnabled && mqMessage != null)
                {
                    Tr.Debug(tc, "CreateXMSMessage() : mqMessage message length = " + mqMessage.MessageLength);    
                }
                
                if (mqMessage.MessageLength > 0)
                {
                    mqMessage.ReadFully(ref messageData, 0, mqMessage.MessageLength);
                }

                // The body is imported from offset 0 with the descriptor's own encoding and
                // character set, since no header has changed them.
                msg.ImportBody(messageData, 0, mqMessage.MessageLength, mqMessage.Encoding, mqMessage.CharacterSet);

                return msg;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateXMSBytesMessage()");
            }
        }

        /// <summary>
        /// Add properties common to both the XMS v1 messages and the 3rd party vendor
        /// messages. With WebSphere MQ V7, more properties are available.
        /// </summary>
        /// <param name="msg">Message to be updated</param>
        internal void SetHeaderFromMQMD(ProviderMessage msg, WmqV6Session s)
        {
            try
            {
                // Copies priority, delivery mode, expiration, ids, user, application and group
                // data from the descriptor, then rebuilds the reply-to destination when the rules
                // below allow.
                if (tc.EntryEnabled) Tr.Entry(tc, "SetHeaderFromMQMD");

                /* JMSPriority */
                msg.JMSPriority = mqMessage.Priority;
                if (tc.DebugEnabled && msg != null)
                {
                    Tr.Debug(tc, "SetHeaderFromMQMD() : JMSPriority = " + msg.JMSPriority);    
                }
                

                /* JMSDeliveryMode */
                if (((WmqMessage)msg).Persistence == -2 || ((WmqMessage)msg).Persistence == -3 || persistenceFromMD)
                {
                    // Delivery mode comes from the descriptor only when Persistence is -2 or -3
                    // (CreateXMSMessage sets -3 when there was no jms folder) or persistenceFromMD
                    // is on; otherwise the mode parsed from the jms folder stays. Only
                    // not-persistent maps to NonPersistent; persistent, as-parent and every other
                    // value map to Persistent.
                    int per = mqMessage.Persistence; // MQPER_PERSISTENCE_AS_PARENT is being treated as PERSISTENT otherwise

                    if (per == MQC.MQPER_PERSISTENT)
                    {
                        msg.JMSDeliveryMode = DeliveryMode.Persistent;
                    }
                    else if (per == MQC.MQPER_NOT_PERSISTENT)
                    {
                        msg.JMSDeliveryMode = DeliveryMode.NonPersistent;
                    }
                    else
                    {
                        msg.JMSDeliveryMode = DeliveryMode.Persistent;
                    }
                }
                if (tc.DebugEnabled && msg != null)
                {
                    Tr.Debug(tc, "SetHeaderFromMQMD() : JMSDeliveryMode = " + msg.JMSDeliveryMode);    
                }
                
                /* JMSExpiration */
                if (mqMessage.Expiry == -2 || mqMessage.Expiry == MQC.MQEI_UNLIMITED)
                {
                    // Descriptor expiry -2 or unlimited: a non-negative JMSExpiration parsed from
                    // the RFH2 is kept, otherwise it becomes 0, meaning no expiry. Other
                    // descriptor values leave it for SetHeaderFromMQMD_on_Receive, which converts
                    // a positive expiry only when JMSExpiration is still 0.
                    if (msg.JMSExpiration >= 0)
                    { // Has been set by RFH2.
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "SetHeaderFromMQMD() : Using JMSExpiration from RFH2 instead of MQMD value");    
                        }
                        
                    }
                    else
                    {
                        msg.JMSExpiration = 0;
                    }
                }
                if (tc.DebugEnabled && msg != null)
                {
                    Tr.Debug(tc, "SetHeaderFromMQMD() : JMSExpiration = " + msg.JMSExpiration);    
                }
                

                // "Those Others" will have the more default ReplyTo fields set.
                bool originatedFromJMS = false;

                // XMS messages get the full set of descriptor properties; other provider messages
                // only get the message id and the reply-to handling below.
                if (msg is WmqMessage)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "SetHeaderFromMQMD() : Message is from IBM.XMS.Client.WMQ.Messages");    
                    }
                    
                    WmqMessage jmsMessage = (WmqMessage)msg;

                    try
                    {
                        // Cached on the instance, so GetFormatAsLong and WriteTo reuse it on later
                        // calls; any exception from the lookup falls back to UTF-8.
                        ccsidEncoding = WmqCcsid.GetDotnetEncoding(mqMessage.CharacterSet);
                    }
                    catch (Exception)
                    {
                        ccsidEncoding = System.Text.Encoding.UTF8;
                    }

                    // The message id is kept both as raw bytes and as the string form produced by
                    // IdToString.
                    jmsMessage.JMSMessageIDAsBytes = mqMessage.MessageId;
                    jmsMessage.JMSMessageID = WmqV6XMSUtil.IdToString(mqMessage.MessageId);
                    jmsMessage.SetStringProperty("JMSXUserID", mqMessage.UserId);
                    // The put application name is trimmed of the blank padding of its fixed-length
                    // field.
                    jmsMessage.SetStringProperty("JMSXAppID", mqMessage.PutApplicationName.Trim());

                    // Group properties are set only when the message is in a group or is its last
                    // member.
                    if (((mqMessage.MessageFlags & MQC.MQMF_MSG_IN_GROUP) != 0) ||
                        ((mqMessage.MessageFlags & MQC.MQMF_LAST_MSG_IN_GROUP) != 0))
                    { // if part of a group, defect 108351.

                        jmsMessage.SetIntProperty("JMSXGroupSeq", mqMessage.MessageSequenceNumber);
                        // Group id bytes are decoded as ASCII and NUL characters are trimmed from
                        // both ends before storing.
                        string strgroupId = System.Text.Encoding.ASCII.GetString(mqMessage.GroupId).Trim('\0');
                        if (strgroupId != null)
                        {
                            jmsMessage.SetStringProperty("JMSXGroupID", strgroupId);
                        }
                    }


                    // Special note: between the new variables in V5.3 and
                    // ones here, there are ones that I'm not copying since
                    // they're triggers and MQRC Feedbacks. I'm also not
                    // copying characterSet and encoding, since we already
                    // have these in the messageHeader.

                    // bug LIDB2798. Reverted back to pre-LI10 behaviour.
                    System.DateTime putDateTime = mqMessage.PutDateTime;

                    // The put date uses the current culture's short date format; the put time
                    // keeps the first 8 characters of TimeOfDay (hh:mm:ss), dropping fractions of
                    // a second.
                    jmsMessage.SetStringProperty("JMS_IBM_PutDate", putDateTime.Date.ToShortDateString());
                    jmsMessage.SetStringProperty("JMS_IBM_PutTime", putDateTime.TimeOfDay.ToString().Substring(0, 8));

                    jmsMessage.SetIntProperty("JMS_IBM_PutApplType", mqMessage.PutApplicationType);

                    // A reply-to already set, which on this path can only come from the jms
                    // folder, marks the message as sent by JMS and changes the reply-to rule
                    // below.
                    if (jmsMessage.JMSReplyToAsString != null)
                    {
                        originatedFromJMS = true;
                    }

                    if (tc.DebugEnabled && jmsMessage != null)
                    {
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMSMessageIDAsBytes = " + jmsMessage.JMSMessageIDAsBytes);    
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMSMessageID = " + jmsMessage.JMSMessageID);    
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMSXUserID = " + jmsMessage.GetStringProperty("JMSXUserID"));    
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMSXAppID = " + jmsMessage.GetStringProperty("JMSXAppID"));    
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMSXGroupSeq = " + jmsMessage.GetStringProperty("JMSXGroupSeq"));    
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMSXGroupId = " + jmsMessage.GetStringProperty("JMSXGroupID"));    
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMS_IBM_PutDate = " + jmsMessage.GetStringProperty("JMS_IBM_PutDate"));    
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMS_IBM_PutTime = " + jmsMessage.GetStringProperty("JMS_IBM_PutTime"));    
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMS_IBM_PutApplType = " + jmsMessage.GetStringProperty("JMS_IBM_PutApplType"));    
                    }
                    
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "SetHeaderFromMQMD() : Message is from another vendor. Only updating subset of properties");    
                    }

                    // Non-XMS messages receive the raw message id bytes decoded as UTF-8 text, not
                    // the IdToString form.
                    msg.JMSMessageID = System.Text.Encoding.UTF8.GetString(mqMessage.MessageId);
                    if (tc.DebugEnabled && msg != null)
                    {
                        Tr.Debug(tc, "SetHeaderFromMQMD() : (alien) JMSMessageID = " + msg.JMSMessageID);    
                    }

                    if (msg.JMSReplyToAsString != null)
                    {
                        originatedFromJMS = true;
                    }
                }

                /* JMSReplyTo */
                if (
                    ((!originatedFromJMS) && ((mqMessage.ReplyToQueueName != null) && !mqMessage.ReplyToQueueName.Trim().Equals(""))) ||
                    (
                        (originatedFromJMS) &&
                        ((msg.JMSReplyToAsString.StartsWith("queue:///") || (!(msg.JMSReplyToAsString.StartsWith("topic://")))))
                    )
                   )
                {
                    string pathAndProperties = msg.JMSReplyToAsString;
                    string properties = null;
                    if (pathAndProperties != null)
                    {
                        int questionIndex = pathAndProperties.IndexOf('?');
                        // A '?' at position 0 is not treated as the start of a query.
                        if (questionIndex > 0)
                        {
                            properties = pathAndProperties.Substring(questionIndex);
                        }
                    }

                    string queueName = mqMessage.ReplyToQueueName;
                    string qmName = mqMessage.ReplyToQueueManagerName;

                    System.Text.StringBuilder jmsReplyTo = new System.Text.StringBuilder("queue://");
                    jmsReplyTo.Append(qmName.Trim()).Append("/");
                    jmsReplyTo.Append(queueName.Trim());

                    if (properties != null)
                    {
                        jmsReplyTo.Append(properties);
                    }
                    msg.JMSReplyToAsString = jmsReplyTo.ToString();

                    if (tc.DebugEnabled && msg != null)
                    {
                        Tr.Debug(tc, "SetHeaderFromMQMD() : JMSReplyTo = " + msg.JMSReplyToAsString);    
                    }
                    
                }
            }

            catch (MQException e)
            {
                // MQ failures here become an IllegalStateException built by XMSErrUtils with key
                // EXCEPTION_RECEIVED_CWSMQ0006.
                Exception exception = XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "EXCEPTION_RECEIVED_CWSMQ0006",
                    new object[] { e, "WmqMsg.SetHeaderFromMQMD" },
                    null, e, tc, null);
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, exception);
                }
                throw exception;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetHeaderFromMQMD");
            }
        } /* SetHeaderFromMQMD */

        /// <summary>
        /// Called after the above. Set up all the remaining message properties, but
        /// don't overwrite existing properties.
        /// </summary>
        /// <param name="msg">Message to be updated</param>
        internal void SetHeaderFromMQMD_on_Receive(ProviderMessage msg, string bodyFormat)
        {
            try
            {
                // Runs after SetHeaderFromMQMD and fills only values not already supplied, plus
                // delivery count, message type, encoding, format, feedback and report properties.
                if (tc.EntryEnabled) Tr.Entry(tc, "SetHeaderFromMQMD_on_Receive");

                /* JMSCorrelationID */
                if (msg.JMSCorrelationID == null)
                {
                    // The descriptor correlation id is used only when the folders supplied none.
                    msg.JMSCorrelationIDAsBytes = mqMessage.CorrelationId;
                }

                /* JMSExpiration */
                if ((msg.JMSExpiration == 0) && (mqMessage.Expiry > 0))
                {
                    // Descriptor expiry counts tenths of a second, so multiplying by 100 gives
                    // milliseconds, added to the time of receipt. Example: Expiry 50 received at T
                    // gives JMSExpiration T + 5000.
                    long currentTimeMillis = Time.CurrentTimeMillis();
                    msg.JMSExpiration = currentTimeMillis + (mqMessage.Expiry * 100L);
                }

                /* JMSRedelivered */
                if (mqMessage.BackoutCount > 0)
                {
                    // Any backout marks the message redelivered; the delivery count set next is
                    // the backout count plus one, so a first delivery with backout 0 reports 1.
                    msg.JMSRedelivered = true;
                }

                /* JMSXDeliveryCount */
                msg.SetIntProperty("JMSXDeliveryCount", mqMessage.BackoutCount + 1);

                /* JMS_IBM_MsgType */
                msg.SetObjectProperty("JMS_IBM_MsgType", mqMessage.MessageType);

                /* JMS_IBM_Encoding */
                msg.SetObjectProperty("JMS_IBM_Encoding", mqMessage.Encoding);

                /* JMS_IBM_Format */
                msg.SetObjectProperty("JMS_IBM_Format", bodyFormat);

                /* JMS_IBM_Feedback */
                if (mqMessage.Feedback != MQC.MQFB_NONE)
                {
                    // Feedback is recorded only when the descriptor carries a value other than
                    // none.
                    msg.SetIntProperty("JMS_IBM_Feedback", mqMessage.Feedback);
                }

                int reportOption;
                // Each report option is isolated with its mask and stored only when non-zero; the
                // property holds the masked bits, not a boolean. WriteMQMD ORs them back into
                // Report using the same masks.
                reportOption = mqMessage.Report & MQC.MQRO_EXCEPTION_WITH_FULL_DATA;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_Exception", reportOption);
                }

                reportOption = mqMessage.Report & MQC.MQRO_EXPIRATION_WITH_FULL_DATA;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_Expiration", reportOption);
                }

                reportOption = mqMessage.Report & MQC.MQRO_COA_WITH_FULL_DATA;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_COA", reportOption);
                }

                reportOption = mqMessage.Report & MQC.MQRO_COD_WITH_FULL_DATA;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_COD", reportOption);
                }

                reportOption = mqMessage.Report & MQC.MQRO_PAN;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_PAN", reportOption);
                }

                reportOption = mqMessage.Report & MQC.MQRO_NAN;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_NAN", reportOption);
                }

                reportOption = mqMessage.Report & MQC.MQRO_PASS_CORREL_ID;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_Pass_Correl_ID", reportOption);
                }

                reportOption = mqMessage.Report & MQC.MQRO_PASS_MSG_ID;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_Pass_Msg_ID", reportOption);
                }

                reportOption = mqMessage.Report & MQC.MQRO_DISCARD_MSG;
                if (reportOption != 0)
                {
                    msg.SetIntProperty("JMS_IBM_Report_Discard_Msg", reportOption);
                }

                // Make life easier by using the flag saying whether this is the last MQMD in the group instead
                if ((mqMessage.MessageFlags & MQC.MQMF_LAST_MSG_IN_GROUP) != 0)
                {
                    // Only set when the last-in-group flag is present; it is never stored as
                    // false.
                    msg.SetBooleanProperty("JMS_IBM_Last_Msg_In_Group", true);
                }
            }
            catch (MQException e)
            {
                Exception exception = XMSErrUtils.NewException(
                    typeof(XMSException),
                    "EXCEPTION_RECEIVED_CWSMQ0006",
                    new object[] { e, "WmqMsg.SetHeaderFromMQMD_on_Receive" },
                    e, this, tc, null);
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : Create and Throwing Exception");
                    Tr.Exception(tc, exception);
                }
                throw exception;
            }
            finally
            {
                if (tc.DebugEnabled && msg != null)
                {
                    // Trace of the resulting values, also emitted when the method threw.
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMSTimestamp = " + msg.JMSTimestamp); /* LIDB9062.1.31.1 */
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMSExpiration = " + msg.JMSExpiration);
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMSRedelivered = " + msg.JMSRedelivered);
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMSXDeliveryCount = " + msg.GetStringProperty("JMSXDeliveryCount"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_MsgType = " + msg.GetStringProperty("JMS_IBM_MsgType"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Format = " + msg.GetStringProperty("JMS_IBM_Format"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Feedback = " + msg.GetStringProperty("JMS_IBM_Feedback"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_Exception = " + msg.GetStringProperty("JMS_IBM_Report_Exception"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_Expiration = " + msg.GetStringProperty("JMS_IBM_Report_Expiration"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_COA = " + msg.GetStringProperty("JMS_IBM_Report_COA"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_COD = " + msg.GetStringProperty("JMS_IBM_Report_COD"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_PAN = " + msg.GetStringProperty("JMS_IBM_Report_PAN"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_NAN = " + msg.GetStringProperty("JMS_IBM_Report_NAN"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_PASS_CORREL_ID = " + msg.GetStringProperty("JMS_IBM_Report_Pass_Correl_ID"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_PASS_MSG_ID = " + msg.GetStringProperty("JMS_IBM_Report_Pass_Msg_ID"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Report_Discard_Msg = " + msg.GetStringProperty("JMS_IBM_Report_Discard_Msg"));    
                    Tr.Debug(tc, "SetHeaderFromMQMD_on_Receive() : JMS_IBM_Last_Msg_In_Group = " + msg.GetStringProperty("JMS_IBM_Last_Msg_In_Group"));    
                }
                
                if (tc.EntryEnabled) Tr.Exit(tc, "SetHeaderFromMQMD_on_Receive");

            }
        } /* SetHeaderFromMQMD_on_Receive() */

        /// <summary>
        /// Convert MQMD headers into a bitwise long - LIDB5563
        /// </summary>
        private ulong GetFormatAsLong()
        {
            // Packs the first eight bytes of the encoded Format big-endian, byte 0 ending in bits
            // 56 to 63, using ccsidEncoding when set and UTF-8 otherwise; Format must encode to at
            // least eight bytes. Example: bytes 01 02 03 04 05 06 07 08 give 0x0102030405060708.
            ulong lResult = 0;
            byte[] bData = null;

            if (ccsidEncoding != null)
            {
                bData = ccsidEncoding.GetBytes(mqMessage.Format);
            }
            else
            {
                bData = System.Text.Encoding.UTF8.GetBytes(mqMessage.Format);
            }

            for (int i = 0; i < 8; i++)
            {
                // Shifting before adding places each new byte below the ones already packed.
                lResult <<= 8;

                ulong bValue = bData[i];
                if (bValue < 0)
                {
                    bValue += 256;
                }

                lResult += bValue;
            }

            return lResult;
        }
        #endregion Create

        ///////////// Message data manipulation methods

        /// <summary>
        /// When appending data to the messageData buffer, call this method
        /// if we've reached the end of the buffer. It will expand it in increments.
        /// </summary>
        /// <param name="newMinSize"></param>
        private void ExpandMessageData(int newMinSize)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ExpandMessageData");
            
            if (tc.DebugEnabled) 
            { 
                Tr.Debug(tc, "ExpandMessageData newMinSize = " + newMinSize); 
            }
            
            // Allocates exactly newMinSize bytes and copies only the first messageDataOffset
            // bytes, the written part. Callers pass the total size wanted, not an increment, and
            // newMinSize must be at least messageDataOffset.
            byte[] newData = new byte[newMinSize];

            for (int i = 0; i < messageDataOffset; i++)
            {
                newData[i] = messageData[i];
            }

            messageData = newData;

            if (tc.EntryEnabled) Tr.Exit(tc, "ExpandMessageData");

        } /* ExpandMessageData() */


        /// <summary>
        /// Sets the data buffer.
        /// </summary>
        /// 
        /// <param name="data">
        /// A buffer containing data for this message.
        /// </param>
        public void SetMessageData(byte[] data, int messageLength)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetMessageData");
            
            /** if the input data array is the same size as our
              * message length, we can safely use a reference to it.
              * Otherwise, we need to create a copy. **/
            if (messageLength == data.Length)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SetMessageData() : Using reference to buffer for byte array");    
                }
                
                messageData = data;
            }
            else
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SetMessageData() : Array size mismatch: Making copy of byte array");    
                }
            
                messageData = new byte[messageLength];
            
                for (int i = 0; i < messageLength; i++)
                {
                    messageData[i] = data[i];
                }
            }
            // The write offset moves to the end of the data so appends continue after it, and
            // reading restarts at 0.
            messageDataOffset = messageLength;
            readCursor = 0;

            if (tc.EntryEnabled) Tr.Exit(tc, "SetMessageData");

        } /* SetMessageData() */

        /// <summary>
        /// Appends an Int a after the last byte in the data buffer
        /// </summary>
        /// <param name="value">value to append</param>
        /// <param name="encoding">Encoding used to fill the buffer</param>
        public void AppendInt(int value, int encoding)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AppendInt");
            
            if (tc.DebugEnabled) 
            { 
                Tr.Debug(tc, "AppendInt() : value = " + value);
            }
            
            // Grows the buffer by exactly the 4 bytes needed, so a series of appends reallocates
            // on each call unless the caller pre-sized the buffer, as WriteRFH and WriteRFH2 do.
            if (messageData.Length < (messageDataOffset + 4))
            {
                ExpandMessageData(messageDataOffset + 4);
            }

            try
            {
                // The low four bits of the MQ encoding choose integer byte order: 0 or 1
                // big-endian, 2 little-endian, anything else IOException with the offset
                // unchanged. Example: 0x01020304 is written 01 02 03 04 with encoding 1 and 04 03
                // 02 01 with encoding 2.
                int shortEncoding = encoding & 0x0F;
                switch (shortEncoding)
                {
                    case 0:
                    case 1:
                        {
                            messageData[messageDataOffset] = (byte)((value >> 24) & 0xFF);
                            messageData[messageDataOffset + 1] = (byte)((value >> 16) & 0xFF);
                            messageData[messageDataOffset + 2] = (byte)((value >> 8) & 0xFF);
                            messageData[messageDataOffset + 3] = (byte)((value & 0xFF));

                            messageDataOffset += 4;
                            if (tc.DebugEnabled) 
                            { 
                                Tr.Debug(tc, "AppendInt() : encoding is BigEndian or Unknown."); 
                            }
                            break;
                        }

                    case 2:
                        {
                            messageData[messageDataOffset + 3] = (byte)((value >> 24) & 0xFF);
                            messageData[messageDataOffset + 2] = (byte)((value >> 16) & 0xFF);
                            messageData[messageDataOffset + 1] = (byte)((value >> 8) & 0xFF);
                            messageData[messageDataOffset] = (byte)((value & 0xFF));

                            messageDataOffset += 4;
                            if (tc.DebugEnabled) 
                            { 
                                Tr.Debug(tc, "AppendInt() : encoding is LittleEndian."); 
                            }
                            break;
                        }

                    default:
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Invalid encoding: " + (encoding & 0x0F));
                            }
                            if (tc.EntryEnabled) Tr.Exit(tc, "AppendInt (via exception)");
                            throw new IOException();
                        }

                } /* switch */
            }
            catch (System.Exception)
            {
                // Any exception, including the IOException above and index errors, is rethrown as
                // a new IOException without the original attached.
                if (tc.EntryEnabled) Tr.Exit(tc, "AppendInt via Exception");
                throw new IOException();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "AppendInt");
            }
        } /* AppendInt() */

        /// <summary>
        /// Appends a byte array after the last byte of the data buffer
        /// </summary>
        /// <param name="data">array of bytes to append</param>
        public void AppendByteArray(byte[] data)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AppendByteArray(byte[])");
            
            if ((tc.DebugEnabled) && (data != null))
            {
                Tr.Debug(tc, "AppendByteArray(byte[]) : length = " + data.Length);    
            }
            
            // data must be non-null; the buffer grows to exactly the size needed when the data
            // does not fit.
            if (messageData.Length < (messageDataOffset + data.Length))
            {
                ExpandMessageData(messageDataOffset + data.Length);
            }
            for (int i = 0; i < data.Length; i++)
            {
                messageData[messageDataOffset + i] = data[i];
            }
            messageDataOffset += data.Length;

            if (tc.EntryEnabled) Tr.Exit(tc, "AppendByteArray(byte[])");

        } /* AppendByteArray(byte[])() */

        /// <summary>
        /// Appends a byte array after the last byte of the data buffer
        /// </summary>
        /// <param name="data">array of bytes to append</param>
        /// <param name="offset">index in the "data" array to start at</param>
        /// <param name="length">length of the byte range to append</param>
        public void AppendByteArray(byte[] data, int offset, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AppendByteArray(byte[], int, int)");
            
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "AppendByteArray(byte[], int, int) : offset = " + offset + ", length = " + length);    
            }
            
            // Copies data[offset] to data[offset + length - 1]; a length of 0 appends nothing,
            // which WriteRFH2 relies on when a folder needs no padding.
            if (messageData.Length < (messageDataOffset + length))
            {
                ExpandMessageData(messageDataOffset + length);
            }
            for (int i = 0; i < length; i++)
            {
                messageData[messageDataOffset + i] = data[offset + i];
            }
            messageDataOffset += length;

            if (tc.EntryEnabled) Tr.Exit(tc, "AppendByteArray(byte[], int, int)");

        } /* AppendByteArray(byte[], int, int)() */

        /// <summary>
        /// Clears the buffer
        /// </summary>
        /// <remarks>
        /// After using this method the data can be appended again.
        /// </remarks>
        public void ClearMessageData()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearMessageData");
            
            // Resets both cursors and the buffer and clears the MQ message's own data, so the next
            // send's appends start at offset 0.
            readCursor = 0;
            messageDataOffset = 0;
            messageData = new byte[0];
            mqMessage.DataOffset = 0;
            mqMessage.ClearMessage();

            if (tc.EntryEnabled) Tr.Exit(tc, "ClearMessageData");
            
        } /* ClearMessageData() */

        /// <summary>
        /// This method takes four bytes from the input stream starting at the 
        /// current read location. It composes from those bytes a 32 bit integer 
        /// value using the specified byte order.
        /// </summary>
        /// <param name="encoding">this parameter determines the byte order,
        /// that is, how the integer is composed from the bytes.</param>
        /// <returns>32 bit integer</returns>
        public int ReadInt(int encoding)
        {
            // Four bytes must remain from readCursor, otherwise EndOfStreamException, which
            // derives from IOException, so callers catching IOException see it too.
            if (messageData.Length - readCursor < 4)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt via Exception");
                throw new EndOfStreamException();
            }

            int ia = messageData[readCursor];
            int ib = messageData[readCursor + 1];
            int ic = messageData[readCursor + 2];
            int id = messageData[readCursor + 3];
            // The cursor advances before the encoding is checked, so a read with an invalid
            // encoding still consumes four bytes.
            readCursor += 4;

            if (ia < 0) { ia += 256; }
            if (ib < 0) { ib += 256; }
            if (ic < 0) { ic += 256; }
            if (id < 0) { id += 256; }

            int value;
            try
            {
                // Same byte-order rule as AppendInt. Example: bytes 00 00 00 24 read as 36 with
                // encoding 0 or 1 and as 0x24000000 with encoding 2.
                switch (encoding & 0x0f)
                {
                    case 0:
                    case 1:
                    {
                        value = (ia << 24) + (ib << 16) + (ic << 8) + id;
                        break;
                    }

                    case 2:
                    {
                        value = (id << 24) + (ic << 16) + (ib << 8) + ia;
                        break;
                    }

                    default:
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Invalid encoding: {0}", encoding & 0x0f);
                        }
                        if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt via Exception");
                        throw new IOException();
                    }
                }
            }
            catch (System.Exception)
            {
                // Any failure in composing the value is rethrown as a new IOException.
                if (tc.EntryEnabled) Tr.Exit(tc, "ReadInt via Exception");
                throw new IOException();
            }
            
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ReadInt () : value = " + value);    
            }

            return value;
        } /* ReadInt() */

        /// <summary>
        /// Advances the read cursor to skip past some bytes in the message
        /// </summary>
        public void SkipReadingBytes(int bytesToSkip)
        {
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SkipReadingBytes() : Bytes being skipped = " + bytesToSkip);
            }
            
            // No bounds check: a cursor moved past the end only fails at the next ReadInt or Read.
            readCursor += bytesToSkip;
        }

        /// <summary>
        /// Will read a number of bytes from this messages message data buffer.
        /// The number of bytes will be the length supplied by the caller. Returns
        /// the number of bytes actually read, or -1 when hitting end of data
        /// </summary>
        public int Read(byte[] data)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Read");
            
            // Reads are bounded by mqMessage.DataOffset, not by the length of messageData, so only
            // bytes before that offset can be returned.
            int lengthOfRead = data.Length;

            // If max read ability is less than requested bytes, make reading
            // "non-blocking"
            if (mqMessage.DataOffset - readCursor < lengthOfRead)
            {
                // Short reads return fewer bytes instead of failing. Example: DataOffset 10,
                // readCursor 8 and a 4-byte array copy 2 bytes and return 2; the next call finds
                // nothing left and returns -1.
                lengthOfRead = mqMessage.DataOffset - readCursor;
            }

            // Read out the bytes
            if (lengthOfRead > 0)
            {
                for (int i = 0; i < lengthOfRead; i++)
                {
                    data[i] = messageData[readCursor + i];
                }
            }

            // Move the cursor with the amount of bytes read
            readCursor += lengthOfRead;

            // Return how many bytes were read
            int bytesRead = (lengthOfRead > 0) ? lengthOfRead : -1;
            
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Read() : result = " + bytesRead);    
            }
            
            if (tc.EntryEnabled) Tr.Exit(tc, "Read");

            return bytesRead;
        }

        /// <summary>
        /// Resets reading position to the begining of the body data.
        /// </summary>
        public void ResetReadPosition()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ResetReadPosition");
            
            // Only the cursor is reset; the buffer and the write offset are untouched.
            readCursor = 0;
           
            if (tc.EntryEnabled) Tr.Exit(tc, "ResetReadPosition");
        } /* ResetReadPosition() */

        #region Write Methods

        /// <summary>
        /// Writes an MQMessage object to a "BinaryWriter" data buffer object
        /// </summary>
        /// 
        /// <param name="dataBuffer">BinaryWriter buffer to write the MQMessage to</param>
        /// <param name="ccsidInt">CCSID to use in case the location of the MQMessage
        /// integer values cannot be identified</param>
        /// <returns>The updated BinaryWriter buffer</returns>
        internal BinaryWriter WriteTo(BinaryWriter dataBuffer, int ccsidInt)
        {
            // Serialises the descriptor fields in MQMD order. Integers go through
            // BinaryWriter.Write(int), which writes little-endian whatever the descriptor Encoding
            // says.
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteTo");
            
            string strStructId = null;
            string strFormat = null;
            string strMsgId = null;
            string strCorrelId = null;
            string strReplyQ = null;
            string strReplyQMgr = null;
            string strUser = null;
            string strAccToken = null;
            string strAppId = null;
            string strPutApp = null;
            string strAppOrigin = null;
            string gmoPAD = null;

            try
            {
                // Build an encoding object to use
                if (ccsidEncoding == null)
                {
                    // ccsidEncoding is created here only when no earlier call set it; an encoding
                    // cached by SetHeaderFromMQMD is reused even if ccsidInt differs.
                    ccsidEncoding = WmqCcsid.GetDotnetEncoding(ccsidInt);
                    if (ccsidEncoding == null)
                    {
                        ccsidEncoding = System.Text.Encoding.UTF8;
                    }
                }

                // Byte fields such as the struct id are decoded with ccsidEncoding and re-encoded
                // with the ccsidInt encoding. Message and correlation ids are written as their
                // raw bytes.
                strStructId = ccsidEncoding.GetString(eyecatcherMQMD);
                // Text fields are taken as strings and re-encoded below with the encoder for
                // ccsidInt.
                strFormat = mqMessage.Format;
                strMsgId = ccsidEncoding.GetString(mqMessage.MessageId);
                strCorrelId = ccsidEncoding.GetString(mqMessage.CorrelationId);
                strReplyQ = mqMessage.ReplyToQueueName;
                strReplyQMgr = mqMessage.ReplyToQueueManagerName;
                strUser = mqMessage.UserId;
                strAccToken = mqMessage.AccountingToken;
                strAppId = mqMessage.ApplicationIdData;
                strPutApp = mqMessage.PutApplicationName;
                strAppOrigin = mqMessage.ApplicationOriginData;
                gmoPAD = ccsidEncoding.GetString(blank8);

                // Do a bunch of rewriting to ensure that all character classes are UTF8
                System.Text.Encoding utf8 = WmqCcsid.GetDotnetEncoding(ccsidInt);
                if (utf8 == null)
                {
                    utf8 = System.Text.Encoding.UTF8;
                }

                if (strStructId != null)
                {
                    // The struct id is decoded with ccsidEncoding and re-encoded with the output
                    // encoder.
                    dataBuffer.Write(utf8.GetBytes(strStructId));
                }
                else
                {
                    dataBuffer.Write(eyecatcherMQMD);
                }
                // Version, report, type, expiry, feedback, encoding and character set follow as
                // 4-byte integers.
                dataBuffer.Write(mqMessage.Version);
                dataBuffer.Write(mqMessage.Report);
                dataBuffer.Write(mqMessage.MessageType);
                dataBuffer.Write(mqMessage.Expiry);
                dataBuffer.Write(mqMessage.Feedback);
                dataBuffer.Write(mqMessage.Encoding);
                dataBuffer.Write(mqMessage.CharacterSet);
                if (strFormat != null)
                {
                    dataBuffer.Write(utf8.GetBytes(strFormat));
                }
                else
                {
                    dataBuffer.Write(mqMessage.Format);
                }
                dataBuffer.Write(mqMessage.Priority);
                dataBuffer.Write(mqMessage.Persistence);
                // Message and correlation ids are written as their raw bytes.
                if (strMsgId != null)
                {
                    dataBuffer.Write(mqMessage.MessageId);
                }
                else
                {
                    dataBuffer.Write(mqMessage.MessageId);
                }
                if (strCorrelId != null)
                {
                    dataBuffer.Write(mqMessage.CorrelationId);
                }
                else
                {
                    dataBuffer.Write(mqMessage.CorrelationId);
                }
                dataBuffer.Write(mqMessage.BackoutCount);
                if (strReplyQ != null)
                {
                    dataBuffer.Write(utf8.GetBytes(strReplyQ));
                }
                else
                {
                    dataBuffer.Write(mqMessage.ReplyToQueueName);
                }
                if (strReplyQMgr != null)
                {
                    dataBuffer.Write(utf8.GetBytes(strReplyQMgr));
                }
                else
                {
                    dataBuffer.Write(mqMessage.ReplyToQueueManagerName);
                }
                if (strUser != null)
                {
                    dataBuffer.Write(utf8.GetBytes(strUser));
                }
                else
                {
                    dataBuffer.Write(mqMessage.UserId);
                }
                if (strAccToken != null)
                {
                    dataBuffer.Write(utf8.GetBytes(strAccToken));
                }
                else
                {
                    dataBuffer.Write(mqMessage.AccountingToken);
                }
                if (strAppId != null)
                {
                    dataBuffer.Write(utf8.GetBytes(strAppId));
                }
                else
                {
                    dataBuffer.Write(mqMessage.ApplicationIdData);
                }
                dataBuffer.Write(mqMessage.PutApplicationType);
                if (strPutApp != null)
                {
                    dataBuffer.Write(utf8.GetBytes(strPutApp));
                }
                else
                {
                    dataBuffer.Write(mqMessage.PutApplicationName);
                }
                if (gmoPAD != null)
                {
                    // The same pad bytes are written twice, 16 bytes in all.
                    byte[] gmoPADbytes = utf8.GetBytes(gmoPAD);
                    dataBuffer.Write(gmoPADbytes);
                    dataBuffer.Write(gmoPADbytes);
                }
                else
                {
                    dataBuffer.Write(blank8);
                    dataBuffer.Write(blank8);
                }
                if (strAppOrigin != null)
                {
                    dataBuffer.Write(utf8.GetBytes(strAppOrigin));
                }
                else
                {
                    dataBuffer.Write(mqMessage.ApplicationOriginData);
                }
                // Group id, sequence number, offset, flags and original length exist only in
                // version 2 and later descriptors, so they are written only then.
                if (mqMessage.Version > MQC.MQMD_VERSION_1)
                {
                    dataBuffer.Write(mqMessage.GroupId);
                    dataBuffer.Write(mqMessage.MessageSequenceNumber);
                    dataBuffer.Write(mqMessage.Offset);
                    dataBuffer.Write(mqMessage.MessageFlags);
                    dataBuffer.Write(mqMessage.OriginalLength);
                }
            }
            catch (Exception e)
            {
                // Any failure is traced and reported as an MQException with completion code failed
                // and reason unexpected error; the original exception is not attached.
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteTo Via Exception");
                throw (new MQException(MQC.MQCC_FAILED, MQC.MQRC_UNEXPECTED_ERROR));
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "WriteTo");
            
            return dataBuffer;
        }

        /// <summary>
        /// Create an MQMessage from a jmsMsg and a bodyBytes array
        /// </summary>
        /// <param name="jmsMessage">XMS message object</param>
        /// <param name="rfh2Req">Whether to include an rfh2</param>
        /// <param name="pubSubRFH">Whether to include an rfh</param>
        /// <param name="directive">Directive to add to the rfh</param>
        /// <param name="bodyCharacterSet">Ccsid set for the message including RFH, but NOT the body</param>
        /// <returns></returns>
        internal MQMessage CreateMQMessage(WmqMessage jmsMessage, bool rfh2Req, bool pubSubRFH, string directive, int bodyCharacterSet)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateMQMessage");
      
            try
            {
                // Set the redelivered flag and the deliveryCount to zero
                jmsMessage.JMSRedelivered = false;
                // Outgoing messages are reset to not redelivered with delivery count 0 before the
                // descriptor is built.
                jmsMessage.SetIntProperty("JMSXDeliveryCount", 0);

                if (!pubSubRFH && !rfh2Req)
                {
                    // Without any header the descriptor's character set describes the body itself;
                    // with headers it describes the first header instead.
                    mqMessage.CharacterSet = bodyCharacterSet;
                }

                if (pubSubRFH)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CreateMQMessage() : Writing RFH.");
                    }
                    
                    // Order matters: the RFH is appended first so it starts the data, WriteMQMD
                    // then sets the descriptor, and the RFH2 follows. WriteRFH2 must come after
                    // WriteMQMD because it copies mqMessage.Format into the RFH2's format field
                    // before replacing Format with the RFH2 name.
                    WriteRFH(jmsMessage, directive, rfh2Req, bodyCharacterSet);
                }
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateMQMessage() : Writing MQMD.");
                }
                
                WriteMQMD(jmsMessage);
                if (rfh2Req)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CreateMQMessage() : Writing RFH2.");
                    }
                    
                    WriteRFH2(jmsMessage, bodyCharacterSet);
                }

                // The data starts with the RFH, so the descriptor names the RFH format.
                if (pubSubRFH)
                {
                    // WriteMQMD and WriteRFH2 may have replaced Format, so the RFH name is set
                    // last to make the descriptor name the header the data starts with.
                    mqMessage.Format = MQFMT_RF_HEADER_1;
                }

                // Now, write the body
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateMQMessage() : Exporting body.");
                }
                
                // The body is exported with the descriptor encoding as left by the header writers
                // and with bodyCharacterSet, and is appended only if it has bytes.
                byte[] bytes = jmsMessage.ExportBody(mqMessage.Encoding, bodyCharacterSet);
                if ((bytes != null) && (bytes.Length != 0))
                {
                    AppendByteArray(bytes);
                }

                // Combine MQMessage and this message data in one single chunk
                messageDataOffset = messageData.Length;
                // WriteRFH and WriteRFH2 pre-size the buffer and the Append methods grow it
                // exactly, so the full buffer length is the written data and headers and body go
                // to the MQ message in one write.
                mqMessage.Write(messageData, 0, messageDataOffset);

                return mqMessage;
            }
            catch (MQException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                
                throw XMSErrUtils.NewException(
                    typeof(XMSException),
                    "EXCEPTION_RECEIVED_CWSMQ0006",
                    new object[] { e, "WmqMsg.CreateMQMessage" },
                    e, null, null, null);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateMQMessage");
            }
        }

        /// <summary>
        /// Sets the CorrelationID from a byte buffer by converting to a 24 byte array
        /// </summary>
        /// <param name="input">byte array to set as the CorrelationID</param>
        private void SetCorrelationId(byte[] input)
        {
            // Normalises any input to exactly 24 bytes: longer input is cut, shorter input is
            // zero-filled. Example: 'abc' as UTF-8 gives 3 bytes followed by 21 zero bytes.
            byte[] aCorrelId = new byte[24];
            int length = input.Length;
            if (length > 24)
            {
                length = 24;
            }

            System.Buffer.BlockCopy(input, 0, aCorrelId, 0, length);
            for (int i = length; i < 24; i++)
            {
                aCorrelId[i] = 0;
            }

            mqMessage.CorrelationId = aCorrelId;
        }

        /// <summary>
        /// Add in the options for the report header. No error processing as
        /// we don't expect to fail at this, as we've just set the values in the
        /// first place!
        /// </summary>
        /// <param name="jmsMessage">XMS message we're reading the MQMD from</param>
        /// <param name="reportPropName">With which Report option we're working with</param>
        /// <param name="mask">Use as a mask to filter out stuff we don't want</param>
        private void WriteMQMDReportOption(WmqMessage jmsMessage, string reportPropName, int mask)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteMQMDReportOption()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "WriteMQMDReportOption() : Processing report option: " + reportPropName);    
            }
            
            int reportValue = 0;

            try
            {
                // The property value is ANDed with this option's mask and ORed into Report, so
                // bits outside the mask are dropped and options from several properties
                // accumulate; WriteMQMD sets Report to 0 before its loop.
                reportValue = jmsMessage.GetIntProperty(reportPropName);
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "WriteMQMDReportOption() : value = " + reportValue + ", mask = " + mask);    
                }
                
                mqMessage.Report |= (reportValue & mask);
                if (tc.DebugEnabled && mqMessage != null)
                {
                    Tr.Debug(tc, "WriteMQMDReportOption() : new mqMessage.Report = " + mqMessage.Report);    
                }
                
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException during the read or update is traced and ignored,
                // leaving Report unchanged.
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "WriteMQMDReportOption() : Unexpected NullReferenceException (" + reportPropName + ").");    
                }
                
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "WriteMQMDReportOption()");

        } /* WriteMQMDReportOption() */

        /// <summary>
        /// Create a new MQMD header based on information available from
        /// the supplied XMS message.
        /// </summary>
        /// <param name="jmsMessage">XMS Message to get information from</param>
        internal void WriteMQMD(WmqMessage jmsMessage)
        {
            // Sets priority, ids, persistence, format, expiry, reply-to and message type, then
            // lets JMS and JMS_IBM properties override group, format, type, feedback and report
            // fields.
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteMQMD()");

            // See if the priority has been set explicitly. If not use the
            // priority as specified in the queue definition.
            if (jmsMessage.JMSPriority == -1)
            {
                // Priority not specified, use default
                jmsMessage.JMSPriority = XMS_DEFAULT_PRIORITY;
            }
            // -1 means unset; the default is written onto the XMS message itself, so the message
            // keeps priority 4 after the send.
            mqMessage.Priority = jmsMessage.JMSPriority;

            // Each send starts with the none message id.
            mqMessage.MessageId = MQ_NONE;

            // If a correlID was directly set, then it is safe to assume that the user
            // has set the correlID value with the right values
            if (jmsMessage.CorrelIdIsNative)
            {
                // Native correlation ids are bytes and go to SetCorrelationId unchanged; every
                // branch ends with a 24-byte id.
                SetCorrelationId(jmsMessage.JMSCorrelationIDAsBytes);
            }
            else
            {
                string strCorrelId = jmsMessage.JMSCorrelationID;
                if (strCorrelId == null)
                {
                    mqMessage.CorrelationId = MQ_NONE;
                }
                else
                {
                    // "ID:" correlation ids drop the prefix, and the rest is taken as hex and
                    // converted to binary. Other ids are taken as UTF-8 text.
                    if ((strCorrelId.Length >= 3) && (strCorrelId.Substring(0, 3).Equals("ID:")))
                    {
                        // Only the text after 'ID:' is passed to HexToBin; ids without the prefix
                        // are taken as UTF-8 text.
                        strCorrelId = strCorrelId.Substring(3, strCorrelId.Length - 3);
                        SetCorrelationId(WmqV6XMSUtil.HexToBin(strCorrelId, 0));
                    }
                    else
                    {
                        SetCorrelationId(System.Text.Encoding.UTF8.GetBytes(strCorrelId));
                    }
                }
            }
            // End correlationID handling

            int tempPersistence = jmsMessage.Persistence;

            // Persistence 2, -2 or -3 map to persistence-as-queue-definition, so a message
            // received without a jms folder (-3) keeps the queue's default when sent on. Otherwise
            // the delivery mode decides, and any other mode leaves the descriptor persistence as
            // it was.
            if ((tempPersistence == 2) ||
                (tempPersistence == -2) ||
                (tempPersistence == -3))
            {
                mqMessage.Persistence = MQC.MQPER_PERSISTENCE_AS_Q_DEF;
            }
            else if (jmsMessage.JMSDeliveryMode == DeliveryMode.Persistent)
            {
                mqMessage.Persistence = MQC.MQPER_PERSISTENT;
            }
            else if (jmsMessage.JMSDeliveryMode == DeliveryMode.NonPersistent)
            {
                mqMessage.Persistence = MQC.MQPER_NOT_PERSISTENT;
            }

            #region Format
            if ((jmsMessage is WmqTextMessage) ||
                (jmsMessage is WmqStreamMessage) ||
                (jmsMessage is WmqMapMessage))
            {
                // Text, stream and map bodies are string-format; everything else gets format none.
                // A JMS_IBM_Format property processed later in the loop replaces either.
                mqMessage.Format = MQC.MQFMT_STRING;
            }
            else
            {
                mqMessage.Format = MQC.MQFMT_NONE;
            }

            #endregion

            #region Expiry
            // Expiration 0 means unlimited. Otherwise milliseconds to live after JMSTimestamp
            // become tenths of a second: below 1 (already past or under 100 ms) becomes the
            // minimum 1, and too large for an int becomes unlimited. Example: expiration 10,000 ms
            // after the timestamp gives Expiry 100.
            long tempExpiration = jmsMessage.JMSExpiration;
            if (tempExpiration == 0)
            {
                mqMessage.Expiry = MQC.MQEI_UNLIMITED;
            }
            else
            {
                long timeToLive = tempExpiration - jmsMessage.JMSTimestamp;
                timeToLive /= 100;
                if (timeToLive < 1)
                {
                    mqMessage.Expiry = 1; // 0.1 seconds, the smallest allowed expiry
                }
                else if (timeToLive < 0x7fffffff)
                {
                    mqMessage.Expiry = (int)timeToLive;
                }
                else
                {
                    mqMessage.Expiry = MQC.MQEI_UNLIMITED;
                }
            }
            #endregion


            // Ensure that the put date time is updated, JMS Features defect 117345.
            mqMessage.PutDateTime = DateTime.Now;

            // def:408637 there is more than one replyTo option avaliable - check for either setting.
            string replyTo = jmsMessage.JMSReplyToAsString;
            // Reply fields are cleared first so a reused MQ message never keeps an earlier reply
            // queue.
            mqMessage.ReplyToQueueManagerName = "";
            mqMessage.ReplyToQueueName = "";

            if (replyTo != null)
            {
                WmqDestinationURIParser parser = new WmqDestinationURIParser();
                parser.URI = replyTo;
                // Only domain 1 fills the reply queue and queue manager names and makes the
                // message a request; any other domain, or no reply-to, leaves the fields blank and
                // makes a datagram.
                if (parser.Domain == 1)
                {

                    string qName = parser.DestinationName;
                    if (qName != null)
                    {
                        mqMessage.ReplyToQueueName = qName;
                    }

                    string qmName = parser.QmName;
                    if (qmName != null)
                    {
                        mqMessage.ReplyToQueueManagerName = qmName;
                    }

                    mqMessage.MessageType = MQC.MQMT_REQUEST;
                }
                else
                {
                    mqMessage.MessageType = MQC.MQMT_DATAGRAM;
                }
            }
            else
            {
                mqMessage.MessageType = MQC.MQMT_DATAGRAM;
            }

            // Property names are enumerated after the defaults below are set, so only properties
            // on this message change them.
            IEnumerator e = jmsMessage.PropertyNames;

            // Report, feedback, group id, sequence number and flags are reset for each send so
            // nothing carries over from an earlier use of this MQ message.
            mqMessage.Report = 0;

            // New values seen in Nov 2002
            mqMessage.Feedback = 0;
            mqMessage.GroupId = MQ_NONE;
            mqMessage.MessageSequenceNumber = 1;
            mqMessage.MessageFlags = 0;

            string dest = jmsMessage.JMSDestinationAsString;
            if (dest == null)
            {
                dest = "";
            }
            bool isqueue = dest.StartsWith("queue://");

            Hashtable reportItems = null;
            IEnumerator reportKeys = null;
            string item;
            try
            {
                while (e.MoveNext())
                {
                    // Names not starting with JMS are skipped; the correlation id was handled
                    // above and is not read again here.
                    item = (string)e.Current;

                    if (item.StartsWith("JMS"))
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "WriteMQMD() : Processing property : " + item);    
                        }

                        /* Correlation ID processed above. */

                        if (isqueue && item.Equals("JMSXGroupID"))
                        {
                            string groupID = jmsMessage.GetStringProperty("JMSXGroupID");
                            // An 'ID:' group id is hex-converted from index 3; any other id is
                            // used as its UTF-8 bytes. Either way the in-group flag is set.
                            if (groupID.StartsWith("ID:"))
                            {
                                mqMessage.GroupId = WmqV6XMSUtil.HexToBin(groupID, 3);
                            }
                            else
                            {
                                mqMessage.GroupId = System.Text.Encoding.UTF8.GetBytes(groupID);
                            }
                            mqMessage.MessageFlags |= MQC.MQMF_MSG_IN_GROUP;

                        } /* GroupID is set*/

                        else if (isqueue && item.Equals("JMSXGroupSeq"))
                        {
                            try
                            {
                                /* The value of the integer property might have been
                                  set before the group ID, so always a good idea to reset
                                  this property in case we're reusing messages */
                                mqMessage.MessageSequenceNumber = jmsMessage.GetIntProperty("JMSXGroupSeq");
                                // The sequence number sets the in-group flag too, and is read
                                // fresh each send because it may have been set before the group
                                // id.
                                mqMessage.MessageFlags |= MQC.MQMF_MSG_IN_GROUP;
                                continue;
                            }
                            catch (NullReferenceException)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "WriteMQMD() : Unexpected NullReferenceException (JMSX_GROUPSEQ).");    
                                }
                                continue;
                            }
                        } /* GroupSeq is set */



                        else if (item.StartsWith("JMS_IBM_"))
                        {
                            if (item.Equals("JMS_IBM_Format"))
                            {
                                // JMS_IBM_Format is forced to exactly eight characters: longer
                                // values are cut and shorter ones right-padded with ' '. Example:
                                // "MQSTR" becomes "MQSTR" plus three trailing spaces.
                                string format = jmsMessage.GetStringProperty("JMS_IBM_Format");
                                if (format.Length > 8)
                                {
                                    format = format.Substring(0, 8);
                                }
                                else if (format.Length < 8)
                                {
                                    format = format.PadRight(8, ' ');
                                }
                                mqMessage.Format = format;
                            }



                            else if (item.Equals("JMS_IBM_MsgType"))
                            {
                                try
                                {
                                    // Overrides the request or datagram type chosen from the
                                    // reply-to above.
                                    mqMessage.MessageType = jmsMessage.GetIntProperty("JMS_IBM_MsgType");
                                    continue;
                                }
                                catch (NullReferenceException)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "WriteMQMD() : Unexpected NullReferenceException (JMS_IBM_MSGTYPE).");    
                                    }
                                    continue;
                                }
                            } /* MsgType is set */
                            else if (item.Equals("JMS_IBM_Feedback"))
                            {
                                try {
                                    mqMessage.Feedback = jmsMessage.GetIntProperty("JMS_IBM_Feedback");
                                    continue;
                                }
                                catch (NullReferenceException)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "WriteMQMD() : Unexpected NullReferenceException (JMS_IBM_FEEDBACK).");    
                                    }
                                    continue;
                                }
                            }/* Feedback is set */

                            /* Create its own "last in group" flag to work out whether it's part
                               of a message group or not */

                            else if (isqueue && item.Equals("JMS_IBM_Last_Msg_In_Group"))
                            {
                                bool inGroup = false;
                                try
                                {
                                    // Any failure reading the property leaves inGroup false, so
                                    // the last-in-group flag is only set when the property reads
                                    // as true.
                                    inGroup = jmsMessage.GetBooleanProperty("JMS_IBM_Last_Msg_In_Group");
                                }
                                catch (Exception)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "WriteMQMD() : Unexpected Exception (JMS_IBM_LAST_MSG_IN_GROUP)."); 
                                    }
                                }
                                if (inGroup)
                                {
                                    mqMessage.MessageFlags |= MQC.MQMF_LAST_MSG_IN_GROUP;
                                }
                            } /* InGroup is set */


                            else if (item.StartsWith("JMS_IBM_Report"))
                            {

                                // The table of nine report property names and their masks is built
                                // on the first report property and reused for the rest of the
                                // loop; names starting JMS_IBM_Report that are not in it are
                                // ignored.
                                if (reportItems == null)
                                {
                                    reportItems = new Hashtable(9);
                                    reportItems["JMS_IBM_Report_Exception"]
                                        = (int)(MQC.MQRO_EXCEPTION_WITH_FULL_DATA);
                                    reportItems["JMS_IBM_Report_Expiration"]
                                        = (int)(MQC.MQRO_EXPIRATION_WITH_FULL_DATA);
                                    reportItems["JMS_IBM_Report_COA"]
                                        = (int)(MQC.MQRO_COA_WITH_FULL_DATA);
                                    reportItems["JMS_IBM_Report_COD"]
                                        = (int)(MQC.MQRO_COD_WITH_FULL_DATA);
                                    reportItems["JMS_IBM_Report_PAN"]
                                        = (int)(MQC.MQRO_PAN);
                                    reportItems["JMS_IBM_Report_NAN"]
                                        = (int)(MQC.MQRO_NAN);
                                    reportItems["JMS_IBM_Report_Pass_Correl_ID"]
                                        = (int)(MQC.MQRO_PASS_CORREL_ID);
                                    reportItems["JMS_IBM_Report_Pass_Msg_ID"]
                                        = (int)(MQC.MQRO_PASS_MSG_ID);
                                    reportItems["JMS_IBM_Report_Discard_Msg"]
                                        = (int)(MQC.MQRO_DISCARD_MSG);
                                    reportKeys = reportItems.Keys.GetEnumerator();
                                }

                                // The key enumerator is shared across loop iterations, so it is
                                // rewound before each scan for the matching report name.
                                reportKeys.Reset();
                                while (reportKeys.MoveNext())
                                {
                                    string reportOption = (string)reportKeys.Current;
                                    if (item.Equals(reportOption))
                                    {
                                        WriteMQMDReportOption(jmsMessage, reportOption, (int)reportItems[reportOption]);
                                    }
                                }
                            } /* Report is set */
                        } /* Start with JMS_IBM */
                    } /* Start with JMS */
                } /* End while loop */
                return;
            }
            catch (MQException ex)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, ex);
                }
                
                // MQ failures during descriptor updates are wrapped in an XMSException with key
                // EXCEPTION_RECEIVED_CWSMQ0006.
                throw XMSErrUtils.NewException(
                    typeof(XMSException),
                    "EXCEPTION_RECEIVED_CWSMQ0006",
                    new object[] { ex, "WmqMsg.WriteMQMD" },
                    ex, null, null, null);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteMQMD()");
            }
        } /* WriteMQMD() */

        /// <summary>
        /// Create the MQRFH2 header in messageData
        /// </summary>
        /// <param name="jmsMsg">Message to create the header for.</param>
        internal void WriteRFH2(WmqMessage jmsMsg, int bodyCharacterSet)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteRFH2");
            
            try
            {

                byte[] mcdFolder;

                // In the unlikely event VisuaBroaker receives an empty JMSTextMessage
                // without gettext having been called, VisuaBroker will throw it away.
                if ((jmsMsg is WmqTextMessage) && (((WmqTextMessage)jmsMsg).Text == null))
                {
                    // The mcd folder is created with argument true only for a text message whose
                    // Text is null.
                    mcdFolder = jmsMsg.CreateFolderMcdAsBytes(true);
                }
                else
                {
                    mcdFolder = jmsMsg.CreateFolderMcdAsBytes(false);
                }

                // Pads each folder to a multiple of 4 with pad = 3 - ((length - 1) % 4). Example:
                // a 37-byte folder gives 3 - (36 % 4) = 3, so 40; a 40-byte folder gives 3 - 3 =
                // 0.
                int padMcd = 3 - ((mcdFolder.Length - 1) % 4);
                int mcdLengthWithPadding = mcdFolder.Length + padMcd;

                // The jms folder also receives persistenceFromMD and the four cached destination
                // and reply-to strings by reference, so those caches can be updated and reused
                // across sends on this instance.
                byte[] jmsFolder = jmsMsg.CreateFolderJmsAsBytes(persistenceFromMD, ref jmsDstn, ref jmsDstnBuffer, ref jmsReplyTo, ref jmsReplyToBuffer);

                int padJms = 3 - ((jmsFolder.Length - 1) % 4);
                int jmsLengthWithPadding = jmsFolder.Length + padJms;

                /* 44 = RFH2 header length, 4 = length to describe each folder, 4 = length
                   to describe length of all headers */
                int rfh2Length = 44 + mcdLengthWithPadding + jmsLengthWithPadding;

                // rfh2Length started at 44: the 36-byte fixed part plus the 4-byte length fields
                // of the mcd and jms folders, which are always written. Each optional folder adds
                // its padded size and its own 4-byte length. Example: mcd padded to 40 and jms to
                // 80 give 164.
                byte[] usrFolder;
                int padUsr;
                int usrLengthWithPadding;

                // The usr folder is written only when it holds more than the empty "<usr></usr>".
                if (!jmsMsg.GetUsrFolder().Equals("<usr></usr>"))
                {
                    usrFolder = jmsMsg.CreateFolderUsrAsBytes();
                    padUsr = 3 - ((usrFolder.Length - 1) % 4);
                    usrLengthWithPadding = usrFolder.Length + padUsr;
                    rfh2Length += usrLengthWithPadding;
                    rfh2Length += 4;
                }
                else
                {
                    usrFolder = null;
                    padUsr = 0;
                    usrLengthWithPadding = 0;
                }

                // Set WmqMessageBase variables to Stream We are subscribed to
                jmsMsg.PubSubTopic = psTopic;
                // The topic and connection id are copied onto the message before the psc folder is
                // queried and built below.
                jmsMsg.PubSubConnID = connectionID;

                byte[] pscFolder;
                int padPsc;
                int pscLengthWithPadding;

                // An empty "<psc></psc>" folder is left out entirely, length field included.
                if (jmsMsg.GetPscFolder().Equals("<psc></psc>"))
                {
                    pscFolder = null;
                    padPsc = 0;
                    pscLengthWithPadding = 0;
                }
                else
                {
                    pscFolder = jmsMsg.CreateFolderPscAsBytes();
                    padPsc = 3 - ((pscFolder.Length - 1) % 4);
                    pscLengthWithPadding = pscFolder.Length + padPsc;
                    rfh2Length += pscLengthWithPadding;
                    rfh2Length += 4;
                }

                byte[] mqext;
                int padMqext; // LIDSAM002.1 start
                int mqextLengthWithPadding;

                // The mqext folder is written only when the message returns one.
                if (jmsMsg.GetMQExtFolder() == null)
                {
                    mqext = null;
                    padMqext = 0;
                    mqextLengthWithPadding = 0;
                }
                else
                {
                    mqext = jmsMsg.CreateFolderMqextAsBytes();
                    padMqext = 3 - ((mqext.Length - 1) % 4);
                    mqextLengthWithPadding = mqext.Length + padMqext;
                    rfh2Length += mqextLengthWithPadding;
                    rfh2Length += 4; // LIDSAM002.1 end
                }

                /* The first 36 bytes of an MQRFH2 are identical - so create a "fixedRFH2" unless
                   that has been created and the fields set are the same */

                if (cachedFixedRFH2 == null)
                {
                    // First call: the prefix gets struct id, version 2, total length, encoding,
                    // body CCSID, the format of what follows (mqMessage.Format as set by
                    // WriteMQMD), flags 0 and name/value CCSID 1208. Integers use the descriptor
                    // encoding; the string writes receive the descriptor's character set before it
                    // becomes 1208 below.
                    cachedRFH2Length = rfh2Length;
                    cachedRFH2Encoding = mqMessage.Encoding;
                    cachedRFH2CharSet = bodyCharacterSet;
                    cachedRFH2Format = mqMessage.Format;

                    int offset = 0;
                    cachedFixedRFH2 = new byte[(int)WmqMsg.RFH2_FIXED_SIZE];

                    WmqV6XMSUtil.InsertStrIntoByteArray(WmqMsg.MQRFH_STRUC_ID, 4,
                        cachedFixedRFH2, offset, mqMessage.CharacterSet, cachedRFH2Encoding);
                    offset += WmqMsg.MQRFH_STRUC_ID.Length;

                    WmqV6XMSUtil.InsertIntIntoByteArray(WmqMsg.MQRFH_VERSION_2, cachedFixedRFH2, offset,
                        cachedRFH2Encoding);
                    offset += 4;

                    WmqV6XMSUtil.InsertIntIntoByteArray(cachedRFH2Length, cachedFixedRFH2, offset,
                        cachedRFH2Encoding);
                    offset += 4;

                    WmqV6XMSUtil.InsertIntIntoByteArray(cachedRFH2Encoding, cachedFixedRFH2, offset,
                        cachedRFH2Encoding);
                    offset += 4;

                    WmqV6XMSUtil.InsertIntIntoByteArray(cachedRFH2CharSet, cachedFixedRFH2, offset,
                        cachedRFH2Encoding);
                    offset += 4;

                    WmqV6XMSUtil.InsertStrIntoByteArray(cachedRFH2Format, 8, cachedFixedRFH2, offset,
                        mqMessage.CharacterSet, cachedRFH2Encoding);
                    offset += 8;

                    WmqV6XMSUtil.InsertIntIntoByteArray(WmqMsg.MQRFH_NO_FLAGS, cachedFixedRFH2, offset,
                        cachedRFH2Encoding);
                    offset += 4;

                    /* The NameValue data is in UTF-8 */
                    WmqV6XMSUtil.InsertIntIntoByteArray(RFH_CHARACTER_SET, cachedFixedRFH2, offset,
                        cachedRFH2Encoding);
                }
                else
                {
                    /* Only need to update this fixedRFH2 if the encoding has changed or
                       if the variable parts have changed */

                    bool replaceFixedRFH2 = false;

                    // A changed encoding rewrites encoding, name/value CCSID and version in the
                    // new byte order and forces the length and CCSID to be rewritten below as
                    // well.
                    if (cachedRFH2Encoding != mqMessage.Encoding)
                    {
                        replaceFixedRFH2 = true;
                        cachedRFH2Encoding = mqMessage.Encoding;

                        WmqV6XMSUtil.InsertIntIntoByteArray(cachedRFH2Encoding,
                            cachedFixedRFH2, WmqMsg.RFH2_ENCODING_OFFSET, cachedRFH2Encoding);
                        WmqV6XMSUtil.InsertIntIntoByteArray(RFH_CHARACTER_SET,
                            cachedFixedRFH2, WmqMsg.RFH_CHAR_SET_OFFSET, cachedRFH2Encoding);
                        WmqV6XMSUtil.InsertIntIntoByteArray(WmqMsg.MQRFH_VERSION_2,
                            cachedFixedRFH2, WmqMsg.MQRFH_VERSION_OFFSET, cachedRFH2Encoding);
                    }

                    // Length and body CCSID are rewritten only when the encoding changed or their
                    // value differs from the one stored in the prefix.
                    if ((replaceFixedRFH2) || (cachedRFH2Length != rfh2Length))
                    {
                        cachedRFH2Length = rfh2Length;
                        WmqV6XMSUtil.InsertIntIntoByteArray(cachedRFH2Length, cachedFixedRFH2,
                            WmqMsg.RFH2_LENGTH_OFFSET, cachedRFH2Encoding);
                    }

                    if ((replaceFixedRFH2) || (cachedRFH2CharSet != bodyCharacterSet))
                    {
                        cachedRFH2CharSet = bodyCharacterSet;
                        WmqV6XMSUtil.InsertIntIntoByteArray(cachedRFH2CharSet, cachedFixedRFH2,
                            WmqMsg.RFH2_CHARSET_OFFSET, cachedRFH2Encoding);
                    }

                    // The format field is rewritten when the descriptor format differs from the
                    // one stored, so the RFH2 always names the body format WriteMQMD chose.
                    if (!cachedRFH2Format.Equals(mqMessage.Format))
                    {
                        cachedRFH2Format = mqMessage.Format;
                        WmqV6XMSUtil.InsertStrIntoByteArray(cachedRFH2Format, 8, cachedFixedRFH2,
                            (long)WmqMsg.RFH2_FORMAT_OFFSET, mqMessage.CharacterSet,
                            cachedRFH2Encoding);
                    }
                }

                // The descriptor now names the RFH2 because the data after the descriptor starts
                // with it. The size computed next subtracts the unused space after
                // messageDataOffset, so the expansion leaves exactly messageDataOffset plus header
                // bytes and the appends do not reallocate.
                mqMessage.Format = WmqMsg.MQFMT_RF_HEADER_2;
                mqMessage.CharacterSet = 1208; /* RFH is always UTF-8 encoded */

                // Work out how big a buffer we are going to need (almost!)
                int expectedNewMessageSize = cachedFixedRFH2.Length
                    + ((pscFolder != null) ? (4 + pscFolder.Length + padPsc) : 0)
                    + (4 + mcdFolder.Length + padMcd)
                    + (4 + jmsFolder.Length + padJms)
                    + ((mqext != null) ? 4 + mqext.Length + padMqext : 0) // LIDSAM002.1
                    + ((usrFolder != null) ? (4 + usrFolder.Length + padUsr) : 0)
                    - (messageData.Length - messageDataOffset);


                /* Format of MQRFH2 */

                ExpandMessageData(messageData.Length + expectedNewMessageSize);

                // The header is always UTF8 as created above.
                AppendByteArray(cachedFixedRFH2);


                // Psc needs to be the first folder as we are providing RFH2 after we have subscribed
                // and IMA will only look at the first folder in the RFH2 and expect it to be PSC if
                // the message is to go to that subscription.
                if (pscFolder != null)
                {
                    // Each folder is written as its padded length, the folder bytes, then the pad
                    // bytes; the length written matches what was counted into rfh2Length.
                    AppendInt(pscLengthWithPadding, mqMessage.Encoding);
                    AppendByteArray(pscFolder);
                    AppendByteArray(SPACES, 0, padPsc);
                }
                // After any psc folder the order is mcd, jms, then mqext and usr when present.
                AppendInt(mcdLengthWithPadding, mqMessage.Encoding);
                AppendByteArray(mcdFolder);
                AppendByteArray(SPACES, 0, padMcd);

                AppendInt(jmsLengthWithPadding, mqMessage.Encoding);
                AppendByteArray(jmsFolder);
                AppendByteArray(SPACES, 0, padJms);

                if (mqext != null) // LIDSAM002.1 start
                {
                    AppendInt(mqextLengthWithPadding, mqMessage.Encoding);
                    AppendByteArray(mqext);
                    AppendByteArray(SPACES, 0, padMqext);
                } // LIDSAM002.1 end

                if (usrFolder != null)
                {
                    AppendInt(usrLengthWithPadding, mqMessage.Encoding);
                    AppendByteArray(usrFolder);
                    AppendByteArray(SPACES, 0, padUsr);
                }
            }
            catch (Exception e)
            {
                // Any failure is traced and rethrown unchanged.
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "WriteRFH2() : Unexpected Exception.");
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteRFH2");
            }
        }


        /// <summary>
        /// Create an RFH header taking information from directive String
        /// </summary>
        /// <param name="jmsMsg">Message to create the header for.</param>
        /// <param name="directive">StreamIt! Special Directive.</param>
        /// <param name="rfh2req">Are we wishing to write an RFH2 header afterwards?</param>
        internal void WriteRFH(WmqMessage jmsMsg, string directive, bool rfh2req, int bodyCharacterSet)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteRFH");

            // Pad the directive with blanks and cut it to a multiple of 16 characters.
            try
            {
                // Example: a 20-character directive plus 15 blanks is 35 characters; 35 / 16 = 2,
                // so 32 characters are kept, the directive and 12 blanks. A directive of exactly
                // 16 keeps 16, and an empty or null directive keeps none.
                string directiveString = directive + "               ";
                string paddedDirective;

                int pad = directiveString.Length / 16;
                pad *= 16;
                paddedDirective = directiveString.Substring(0, pad);

                int version = MQRFH_VERSION_1;
                // The struct length is the 32-byte fixed part plus the padded directive's
                // character count.
                int length = MQRFH_STRUC_LENGTH_FIXED_1 + pad;
                int encoding = mqMessage.Encoding;
                int ccsid = mqMessage.CharacterSet;
                System.Text.Encoding u = System.Text.Encoding.UTF8;
                // Encoder: UTF-8 unless the descriptor CCSID modulo 4096 is 1200, then UTF-16
                // big-endian when the encoding's low four bits are 1, and little-endian otherwise.
                if ((encoding & 0x0F) == 1)
                {
                    if (ccsid % 4096 == 1200)
                    {
                        u = System.Text.Encoding.BigEndianUnicode;
                    }
                }
                else
                {
                    if (ccsid % 4096 == 1200)
                    {
                        u = System.Text.Encoding.Unicode;
                    }
                }
                byte[] bStructId = u.GetBytes(MQRFH_STRUC_ID);
                byte[] bFormat = u.GetBytes(MQFMT_RF_HEADER_2);
                byte[] directiveBytes = u.GetBytes(paddedDirective);

                /* This byte array will be created, but we want it to go at the START of the
                   message. So, increase the buffer size in one go, and append it. Of course,
                   if a message is clear then appended twice, then it's wastage, but it
                   should cope with being called once. If a message is cleared between calls
                   then it will have to try and expand the Message Data again. */

                //
                // Format of the MQRFH message.
                //
                // strucId (4)
                // version (4)
                // length (4)
                // encoding (4)
                // CCSID (4)
                // Format (8)
                // flags (4)
                // NameValueCCSID (4)
                // Value

                int expectedNewMessageSize = MQRFH_STRUC_LENGTH_FIXED_1 + directiveBytes.Length - (messageData.Length - messageDataOffset);
                // Pre-sized the same way as in WriteRFH2: the buffer ends up exactly
                // messageDataOffset plus the fixed part and directive bytes, so the appends do not
                // reallocate.
                ExpandMessageData(messageData.Length + expectedNewMessageSize); // expand message data - LIDAM010.1

                AppendByteArray(bStructId);
                AppendInt(version, encoding);
                AppendInt(length, encoding);
                AppendInt(encoding, encoding);
                // With an RFH2 to follow, the CCSID field carries the descriptor's CCSID and the
                // format field names the RFH2, chaining the headers; otherwise it carries the body
                // CCSID and format none, and the descriptor format becomes the RFH name.
                if (rfh2req)
                {
                    AppendInt(ccsid, encoding);
                    AppendByteArray(bFormat);
                }
                else
                {
                    AppendInt(bodyCharacterSet, encoding);
                    AppendByteArray(u.GetBytes(MQC.MQFMT_NONE));
                    mqMessage.Format = MQFMT_RF_HEADER_1;
                }
                // Flags come last in the fixed part, followed by the padded directive bytes.
                AppendInt(MQRFH_NO_FLAGS, encoding);
                AppendByteArray(directiveBytes);
                return;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "WriteRFH() : Unexpected Exception.");
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WriteRFH");
            }
        }

        #endregion Write Methods
    } /* WmqMsg {} */
} /* IBM.XMS.Client.WMQ.MqV6Impl Namespace */
