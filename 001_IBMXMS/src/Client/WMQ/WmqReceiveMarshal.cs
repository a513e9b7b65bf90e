/*
 * Turns a received MQ message, meaning its descriptor and raw byte buffer, into a provider message
 * object. ImportMQMDMesageBuffer first clears the previous message's state and stores the
 * descriptor and buffer. ExportProviderMessage then runs only if something was imported: it walks
 * any chained MQ headers, pulls named folders out of RFH2 headers, picks the message class,
 * applies descriptor fields and imports the body from where header parsing stopped. A single read
 * cursor over rfhBytes is advanced by ReadInt and SkipReadingBytes. The encoding, CCSID and format
 * of the last header before the body are kept in fields for the body step, so import must come
 * before export for each message.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Globalization;
using System.IO;

using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
  #region Receive Marshal

  /// <summary>
  /// Holds the receive-side parsing state for one message at a time; every import overwrites the
  /// buffer, descriptor and cursor of the previous one.
  /// </summary>
  public class WmqReceiveMarshal : WmqMarshal
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqReceiveMarshal),
     "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

    /// <summary>
    /// A header format is recognised by masking the packed format with MQHEADER_MASK and comparing
    /// it with the two header values. The RFH2 and string formats are compared as whole packed
    /// values, with two byte forms accepted for each.
    /// </summary>
    private static readonly ulong MQHEADER_ASCII = 5571313378871214080;
    private static readonly ulong MQHEADER_EBCDIC = 15337228433335779328;
    private static readonly ulong MQHEADER_MASK = 18446742974197923840;
    private static readonly ulong MQRFH2_ASCII = 5571313732236222496;
    private static readonly ulong MQRFH2_EBCDIC = 15337229368681447488;
    private static readonly ulong MQSTR_ASCII = 5571325835654209568;
    private static readonly ulong MQSTR_EBCDIC = 15337257999240544320;

    /// <summary>
    /// A fixed culture keeps ParseExact of the descriptor's put date and time independent of the
    /// thread's current culture.
    /// </summary>
    private static CultureInfo dateTimeCulture = new CultureInfo("en-US");

    /// <summary>
    /// The whole received buffer. Header parsing indexes it directly through readCursor, and the
    /// body is imported from an offset within it.
    /// </summary>
    internal byte[] rfhBytes;
    /// <summary>
    /// bufferStart is the body offset for MQ-style bodies. A bufferEnd of -1 means no end was
    /// given, and GetSafeBufferEnd then falls back to the buffer length.
    /// </summary>
    internal int bufferStart;
    /// <summary>
    /// These three describe the block that follows the last header.
    /// ConstructProviderMessageFromRFH2 sets them, and AddBodyToProviderMessage uses them for
    /// unspecified and JMS body styles.
    /// </summary>
    internal int ccsidFromLastHeaderBeforeBody = 0;
    internal int encodingFromLastHeaderBeforeBody = 0;
    internal String formatFromLastHeaderBeforeBody = null;
    /// <summary>
    /// When true, the header walk is skipped entirely and the message class is chosen from the
    /// descriptor's format alone.
    /// </summary>
    internal Boolean isPoisonMsg = false;
    /// <summary>
    /// Set when an RFH2 header is met. UpdateProviderMessageFromMQMD uses it to decide whether to
    /// add the targetClient option to the reply-to address.
    /// </summary>
    private Boolean hasRFH2;
    /// <summary>
    /// Passed to ParseJmsFolder. The constructor's final value comes from the connection.
    /// </summary>
    private Boolean persistenceFromMD = false;
    private Boolean targetClientMatching = false;
    /// <summary>
    /// Byte position of the next read in rfhBytes. It is shared by ReadInt, SkipReadingBytes and
    /// the direct format copies, and it ends at the first body byte.
    /// </summary>
    private int readCursor;
    internal int bufferEnd = -1;
    private const String DT_ATTR_CHAR = "char";
    private const String DT_ATTR_STRING = "string";
    private const String DT_ATTR_BOOL = "boolean";
    private const String DT_ATTR_BYTEARRAY = "bin.hex";
    private const String DT_ATTR_BYTE = "i1";
    private const String DT_ATTR_SHORT = "i2";
    private const String DT_ATTR_INT = "i4";
    private const String DT_ATTR_LONG = "i8";
    private const String DT_ATTR_FLOAT = "r4";
    private const String DT_ATTR_DOUBLE = "r8";
    private const String DT_ATTR_INT_ANY = "int";
    private const int INT_SIZEOF = 4;
    /// <summary>
    /// Length of a format field: eight bytes, packed into one ulong by GetFormatAsLong.
    /// </summary>
    private const int MQC_FMT_SIZEOF = 8;
    internal const int MQCCSI_INHERIT = -2;
    /// <summary>
    /// Reads the session's descriptor-persistence setting and the connection's targetClient
    /// setting, then takes the NMQI environment from the session. Throws XMSException if the
    /// environment or the connection is null.
    /// </summary>
    public WmqReceiveMarshal(WmqSession session, WmqDestination destination)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WmqReceiveMarshal_ctor()");
      }
      this.session = session;
      this.destination = destination;

      try
      {
        // Both property reads are guarded, so a null session or connection skips them here. The
        // checks below then raise the error.
        if ((session != null) && (session.GetConnection() != null))
        {
          if (session.PropertyExists("WMQ_PERSISTENCE_FROM_MD"))
          {
            persistenceFromMD = session.GetBooleanProperty("WMQ_PERSISTENCE_FROM_MD");
          }
          if (session.GetConnection().PropertyExists("targetClient"))
          {
            targetClientMatching = (session.GetConnection().GetIntProperty("targetClient") == 1);
          }
        }
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "WmqReceiveMarshal_ctor() : persistenceFromMD = " + persistenceFromMD.ToString());
          Tr.Debug(tc, "WmqReceiveMarshal_ctor() : targetClientMatching = " + targetClientMatching.ToString());
        }
        // Initialise the NMQI Environment
        this.env = session.NmqiEnvironment;
        if (this.env == null)
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "WmqReceiveMarshal_ctor(), env is null. throwing exception..."); }
          throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new object[] {
            "NmqiEnvironment = <> NULL", "WmqReceiveMarshal(WmqSession session, WmqDestination destination)"}, null, null, tc);
        }
        WmqConnection connection = session.GetConnection();
        if (connection == null)
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "WmqReceiveMarshal_ctor(), connection is null. writing ffdc..."); }
          throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new object[] {
            "connection = <> NULL", "WmqReceiveMarshal(WmqSession session, WmqDestination destination)"}, null, null, tc);
        }
        // This replaces any value read from the session property above, so the connection's
        // setting is the one used.
        persistenceFromMD = connection.GetPersistenceFromMD();
        if (tc.DebugEnabled) { Tr.Debug(tc, "WmqReceiveMarshal_ctor(), Persistent from MD ", persistenceFromMD); }
      }
      finally
      {
        // Exit is traced in finally, so it is logged even when the constructor throws.
        if (tc.EntryEnabled) { Tr.Exit(tc, "WmqReceiveMarshal_ctor()"); }
      }
    }

    /// <summary>
    /// Walks the chain of headers at the front of the buffer, starting from the format in the
    /// descriptor. It collects the mcd, jms, usr, mqext and mqps folders from RFH2 headers and
    /// skips other headers. It then creates providerMessage, applies the folders to it, and returns
    /// the cursor position, which is where the body begins.
    /// </summary>
    private int ConstructProviderMessageFromRFH2(int messageBodyStyle)
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "ConstructProviderMessageFromRFH2(int)", messageBodyStyle); }

      try
      {
        int curHeaderOffset = 0;
        int headerLength;
        int nextEncoding;
        int nextEncodingCcsid;
        string nameValueData;
        string mcdFolderValue = null, usrFolderValue = null, jmsFolderValue = null, mqextFolderValue = null, psFolderValue = null;
        int mcdFolderOffset = 0, mcdFolderLength = 0;
        int usrFolderOffset = 0, usrFolderLength = 0;
        int jmsFolderOffset = 0, jmsFolderLength = 0;
        int mqextFolderOffset = 0, mqextFolderLength = 0;
        int psMQFolderOffset = 0, psMQFolderLength = 0;
        int nameValueCcsid;

        int defaultCcsid;

        hasRFH2 = false;
        Boolean isUtf8 = false;
        Boolean jmsProcessingRequired = false;
        // previousFormat holds the format describing the block about to be read; format receives
        // the next-format field of the current header.
        byte[] previousFormat = new byte[8];
        byte[] format = new byte[8];

        string mqmdFormat = "";
        Encoding expectedEncoding = null;

        // defaultCcsid is loaded with the descriptor's encoding and defaultCcsid1 with its CCSID.
        // Each later header replaces them with its own next values.
        defaultCcsid = mqmd.Encoding;
        int defaultCcsid1 = mqmd.CodedCharacterSetId;
        System.Buffer.BlockCopy(mqmd.Format, 0, previousFormat, 0, mqmd.Format.Length);
        ulong previousfmtL = GetFormatAsLong(null, previousFormat);
        // These are seeded from the descriptor, so with no headers at all the body is described by
        // the descriptor's own CCSID, encoding and format.
        ccsidFromLastHeaderBeforeBody = defaultCcsid1;
        encodingFromLastHeaderBeforeBody = defaultCcsid;
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : CurrentEncoding:" + defaultCcsid.ToString());
          Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : CurrentCset:" + defaultCcsid1.ToString());
          Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : CurrentFormatLong:" + previousfmtL.ToString());
          Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : CcsidFromLastHeaderBeforeBody:" + ccsidFromLastHeaderBeforeBody.ToString());
          Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : EncodingFromLastHeaderBeforeBody:" + encodingFromLastHeaderBeforeBody.ToString());
        }

        // A recognised format name is kept in its ASCII form. Any other is decoded with the .NET
        // encoding for the current CCSID, with trailing NUL characters trimmed.
        if (IsFormatFromMQMDValid(previousFormat, ref mqmdFormat))
        {
          formatFromLastHeaderBeforeBody = mqmdFormat;
        }
        else
        {
          formatFromLastHeaderBeforeBody = GetFormatAsString(WmqCcsid.GetDotnetEncoding(defaultCcsid1), previousFormat);
        }
        if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : formatFromLastHeaderBeforeBody is set to:" + formatFromLastHeaderBeforeBody);

        curHeaderOffset = 0;
        // Total length of the headers already consumed, so headerLength + totalHeaderLength marks
        // the end of the current RFH2. Example: a 40-byte non-RFH2 header followed by a 100-byte
        // RFH2 gives folders from offset 76 (40 + 36) up to 140.
        int totalHeaderLength = 0;

        // Keep parsing until the next format isn't a header, ie, next block of data is the message body
        if (tc.DebugEnabled && (rfhBytes != null)) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) :Message Buffer length = " + rfhBytes.Length.ToString()); }
        // A poison message or an empty buffer skips the walk, so previousfmtL stays at the
        // descriptor's format and the class is chosen from it below.
        if (!isPoisonMsg && (rfhBytes.Length != 0))
        {
          // Loops while the format describing the next block is a header format; the first
          // non-header format marks the body.
          while (((previousfmtL & MQHEADER_MASK) == MQHEADER_ASCII) || ((previousfmtL & MQHEADER_MASK) == MQHEADER_EBCDIC))   // Check MQH at start of format..
          {
            if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Found a header."); }

            // The format of the header is:
            //   StrucId, headerLength, next encoding, next char set, next format

            // Skip past the first 8 bytes (StrucId and Version)
            SkipReadingBytes(8);

            // Read the length of the header (next 4 bytes) using the encoding of the previous header
            headerLength = ReadInt(encodingFromLastHeaderBeforeBody);
            // The length, next encoding and next CCSID are read with the previous header's
            // encoding, which for the first header is the descriptor's encoding.
            nextEncoding = ReadInt(encodingFromLastHeaderBeforeBody);
            nextEncodingCcsid = ReadInt(encodingFromLastHeaderBeforeBody);
            // Copies the next-format field. After this the cursor is 28 bytes into the header (8 +
            // 4 + 4 + 4 + 8), which is why other headers are skipped by headerLength - 28.
            System.Buffer.BlockCopy(rfhBytes, readCursor, format, 0, 8);
            readCursor += 8;

            // previousfmtL is the format that describes this header, so this checks whether the
            // current header itself is an RFH2.
            if (((previousfmtL == MQRFH2_ASCII) || (previousfmtL == MQRFH2_EBCDIC)))
            {
              if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Found MQRFH2. Processing it now."); }

              hasRFH2 = true;
              // Skips four bytes and then reads the name-value CCSID, leaving the cursor 36 bytes
              // into the header to match the 36 added to curHeaderOffset below.
              SkipReadingBytes(4);
              nameValueCcsid = ReadInt(encodingFromLastHeaderBeforeBody);

              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ConstructProviderMessageFromRFH2(), Using the following values for message formatting : ");
                Tr.Debug(tc, "#### HeaderLength", headerLength);
                Tr.Debug(tc, "#### Encoding", defaultCcsid);
                Tr.Debug(tc, "#### CharecterSet", defaultCcsid1);
                Tr.Debug(tc, "#### Format", GetFormatAsString(WmqCcsid.GetDotnetEncoding(defaultCcsid1), previousFormat));
                Tr.Debug(tc, "#### NameValueCCSID", nameValueCcsid);
              }
              // Read folders from the RFH2.
              if (nameValueCcsid == 1208)
              {
                // All the folders will be in UTF8
                isUtf8 = true;
              }
              else
              {
                isUtf8 = false;
                // Folders that are not UTF-8 are decoded with this encoding in the else branch
                // below.
                expectedEncoding = WmqCcsid.GetDotnetEncoding(nameValueCcsid);
              }
              if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2() : Is MQRFH2 in UTF8 = " + isUtf8.ToString()); }

              // Moves past the 36-byte fixed part of the RFH2 so that curHeaderOffset points at
              // the first folder-length field.
              curHeaderOffset += 36;
              // Each folder is a 4-byte length followed by that many bytes. The loop stops once
              // the offset reaches the end of this RFH2.
              while (curHeaderOffset < (headerLength + totalHeaderLength))
              {
                int folderLength = ReadInt(encodingFromLastHeaderBeforeBody);
                curHeaderOffset += INT_SIZEOF;
                // Rejects a negative length or one longer than what remains of the buffer.
                // Example: a 200-byte buffer at offset 120 accepts at most 80. The
                // EndOfStreamException is wrapped into an XMSException by the outer catch.
                if (folderLength < 0 || folderLength > rfhBytes.Length - curHeaderOffset)
                {
                  if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Invalid folder length = " + folderLength.ToString()); }
                  throw new EndOfStreamException();
                }

                // In UTF-8, folders are matched on their opening-tag bytes, and only recognised
                // folders are decoded. If a folder kind appears twice, the later one overwrites
                // the earlier.
                if (isUtf8)
                {
                  int rfhFolderOffset = curHeaderOffset;

                  // Identify the folder by its opening tag
                  if (rfhBytes[rfhFolderOffset] == '<' && rfhBytes[rfhFolderOffset + 1] == 'm' && rfhBytes[rfhFolderOffset + 2] == 'c'
                    && rfhBytes[rfhFolderOffset + 3] == 'd' && rfhBytes[rfhFolderOffset + 4] == '>')
                  {
                    mcdFolderOffset = curHeaderOffset;
                    mcdFolderLength = folderLength;
                    mcdFolderValue = Encoding.UTF8.GetString(rfhBytes, mcdFolderOffset, mcdFolderLength);
                  }
                  else if (rfhBytes[rfhFolderOffset] == '<' && rfhBytes[rfhFolderOffset + 1] == 'j' && rfhBytes[rfhFolderOffset + 2] == 'm'
                    && rfhBytes[rfhFolderOffset + 3] == 's' && rfhBytes[rfhFolderOffset + 4] == '>')
                  {
                    jmsFolderOffset = curHeaderOffset;
                    jmsFolderLength = folderLength;
                    jmsFolderValue = Encoding.UTF8.GetString(rfhBytes, jmsFolderOffset, jmsFolderLength);
                  }
                  else if (rfhBytes[rfhFolderOffset] == '<' && rfhBytes[rfhFolderOffset + 1] == 'u' && rfhBytes[rfhFolderOffset + 2] == 's'
                    && rfhBytes[rfhFolderOffset + 3] == 'r' && rfhBytes[rfhFolderOffset + 4] == '>')
                  {
                    usrFolderOffset = curHeaderOffset;
                    usrFolderLength = folderLength;
                    usrFolderValue = Encoding.UTF8.GetString(rfhBytes, usrFolderOffset, usrFolderLength);
                  }
                  else if (rfhBytes[rfhFolderOffset] == '<' && rfhBytes[rfhFolderOffset + 1] == 'm' && rfhBytes[rfhFolderOffset + 2] == 'q'
                    && rfhBytes[rfhFolderOffset + 3] == 'e' && rfhBytes[rfhFolderOffset + 4] == 'x' && rfhBytes[rfhFolderOffset + 5] == 't'
                    && rfhBytes[rfhFolderOffset + 6] == '>')
                  {
                    mqextFolderOffset = curHeaderOffset;
                    mqextFolderLength = folderLength;
                    mqextFolderValue = Encoding.UTF8.GetString(rfhBytes, mqextFolderOffset, mqextFolderLength);
                  }
                  else if (rfhBytes[rfhFolderOffset] == '<' && rfhBytes[rfhFolderOffset + 1] == 'm' && rfhBytes[rfhFolderOffset + 2] == 'q'
                    && rfhBytes[rfhFolderOffset + 3] == 'p' && rfhBytes[rfhFolderOffset + 4] == 's' && rfhBytes[rfhFolderOffset + 5] == '>')
                  {
                    psMQFolderOffset = curHeaderOffset;
                    psMQFolderLength = folderLength;
                    psFolderValue = Encoding.UTF8.GetString(rfhBytes, psMQFolderOffset, psMQFolderLength);
                  }
                }
                else
                {
                  // In other encodings, every folder is decoded first and then matched by prefix.
                  // This branch has no mqps case, so psFolderValue stays null on this path.
                  nameValueData = expectedEncoding.GetString(rfhBytes, curHeaderOffset, folderLength);
                  if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : (Non-UTF8) Found folder = " + nameValueData); }

                  // MCD folder
                  if (nameValueData.StartsWith("<mcd>"))
                  {
                    mcdFolderValue = nameValueData;
                  }
                  // USR folder
                  else if (nameValueData.StartsWith("<usr>"))
                  {
                    usrFolderValue = nameValueData;
                  }
                  // JMS folder
                  else if (nameValueData.StartsWith("<jms>"))
                  {
                    jmsFolderValue = nameValueData;
                  }
                  // MQEXT folder
                  else if (nameValueData.StartsWith("<mqext>"))
                  {
                    mqextFolderValue = nameValueData;
                  }
                }

                // move the offset on past the data in the current name value element
                curHeaderOffset = curHeaderOffset + folderLength;

                // Skip past the name value element so the reader is ready to read the first byte of the next header/data
                SkipReadingBytes(folderLength);

              } // end of while - ie folders have been obtained
            }
            else
            {
              // Any header other than an RFH2 is skipped whole, using its own length.
              if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Found a non-MQRFH2 header, skipping it.");
              // The length must cover the 28 bytes already read, and the rest must fit in the
              // buffer. Example: a length of 20, or a remainder past the buffer end, throws.
              if (headerLength < 28 || headerLength - 28 > rfhBytes.Length - readCursor)
              {
                if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Invalid header length = " + headerLength.ToString()); }
                throw new EndOfStreamException();
              }
              SkipReadingBytes(headerLength - 28);
              // Keeps curHeaderOffset at the start of the next header, in step with the cursor.
              curHeaderOffset += headerLength;
            }
            // This header's next encoding and CCSID become the values used to read the following
            // header and, once the walk ends, to describe the body.
            defaultCcsid = nextEncoding;
            defaultCcsid1 = nextEncodingCcsid;
            totalHeaderLength += headerLength;
            // The next-format field read from this header becomes the format tested when the loop
            // is entered again.
            System.Buffer.BlockCopy(format, 0, previousFormat, 0, previousFormat.Length);
            previousfmtL = GetFormatAsLong(null, previousFormat);   // Hold value ready to be assessed at loop entry
            ccsidFromLastHeaderBeforeBody = defaultCcsid1;
            encodingFromLastHeaderBeforeBody = defaultCcsid;
            if (IsFormatFromMQMDValid(previousFormat, ref mqmdFormat))
            {
              formatFromLastHeaderBeforeBody = mqmdFormat;
            }
            else
            {
              formatFromLastHeaderBeforeBody = GetFormatAsString(WmqCcsid.GetDotnetEncoding(defaultCcsid1), previousFormat);
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : formatFromLastHeaderBeforeBody is set to:" + formatFromLastHeaderBeforeBody);
          }
        }

        string classType = null;
        string messageClass = null;

        // A message class is set only for a UTF-8 RFH2 with a non-empty mcd folder: text when the
        // body format is the string format, bytes otherwise. In the non-UTF-8 path mcdFolderLength
        // stays 0, so messageClass stays null.
        if (isUtf8 && mcdFolderLength > 0)
        {
          if (((previousfmtL == MQSTR_ASCII) || (previousfmtL == MQSTR_EBCDIC)))
          {
            if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : mcd folder exists as UTF8. messageClass set to be 'text'."); }
            messageClass = WmqMessage.CLASS_TEXT;
          }
          else
          {
            if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : mcd folder exists as UTF8. messageClass set to be 'bytes'."); }
            messageClass = WmqMessage.CLASS_BYTES;
          }
        }

        // an MQ style message body is always treated as bytes
        if (messageBodyStyle == CommonConstants.WMQ_MESSAGE_BODY_MQ)
        {
          // An MQ-style body is passed to ParseMcdFolder as bytes, and selects a bytes message
          // when there is no mcd folder.
          classType = WmqMessage.CLASS_BYTES;
        }

        if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Processing mcd folder in MQRFH2 UTF8"); }

        if (mcdFolderValue != null)
        {
          // An mcd folder takes precedence, and ParseMcdFolder receives the class hints worked out
          // above.
          providerMessage = WmqMessageBase.ParseMcdFolder(mcdFolderValue, messageClass, classType);
        }
        // No mcd folder has arrived, so obtain from the format
        else if (classType == null)
        {
          // Empty message with no folders at all
          if (readCursor >= GetSafeBufferEnd())
          {
            // If no bytes remain after the headers, the result is a null message.
            providerMessage = new WmqNullMessage();
            providerMessage.isNullMessage = true;
          }
          else if ((previousfmtL == MQSTR_ASCII) || (previousfmtL == MQSTR_EBCDIC))
          {
            // A body whose format is the string format becomes a text message; any other remaining
            // body becomes a bytes message.
            providerMessage = new WmqTextMessage();
            providerMessage.isNullMessage = false;
          }
          else
          {
            providerMessage = new WmqBytesMessage();
          }
        }
        else if (classType.Equals(WmqMessage.CLASS_BYTES))
        {
          providerMessage = new WmqBytesMessage();
        }

        // The jms, usr, mqext and mqps folders are applied only after providerMessage exists, in
        // this order.
        if (jmsFolderValue != null)
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Processing jms folder in MQRFH2 UTF8"); }
          providerMessage.ParseJmsFolder(jmsFolderValue, persistenceFromMD);
          jmsProcessingRequired = true;
        }

        if (usrFolderValue != null)
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Processing usr folder in MQRFH2 UTF8"); }
          providerMessage.ParseUsrFolder(usrFolderValue);
        }

        if (mqextFolderValue != null)
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "ConstructProviderMessageFromRFH2(int) : Processing mqext folder in MQRFH2 UTF8"); }
          providerMessage.ParseMQExtFolder(mqextFolderValue);
        }

        if (psFolderValue != null)
        {
          providerMessage.ParseMQPsFolder(psFolderValue);
        }

        // With no jms folder, the delivery mode is set to none instead of being taken from any
        // folder.
        if (jmsProcessingRequired == false)
        {
          providerMessage.JMSDeliveryMode = DeliveryMode.DELIVERY_MODE_NONE;
        }
      }
      catch (NmqiException nmqiExp)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, nmqiExp);
        }
        // The NMQI failure is wrapped with a linked MQException that carries its completion code
        // and reason.
        XMSException xmse1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSCMQ1000", null, nmqiExp, null);
        IBM.WMQ.MQException mqse = new IBM.WMQ.MQException(nmqiExp.CompCode, nmqiExp.Reason, nmqiExp);
        xmse1.LinkedException = mqse;
        throw xmse1;
      }
      catch (XMSException xmsExp)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, xmsExp);
        }
        // An XMSException is rethrown unchanged so it is not wrapped a second time.
        throw;
      }
      catch (Exception e2)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e2);
        }
        // Any other failure, including the EndOfStreamException and IOException raised while
        // reading headers, becomes XMSCMQ1000.
        throw (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSCMQ1000", null, e2, null);
      }
      finally
      {
        if (tc.EntryEnabled) { Tr.Exit(tc, "ConstructProviderMessageFromRFH2(int)"); }
      }
      // The cursor now sits at the first byte after the last header, and AddBodyToProviderMessage
      // uses it as the body offset.
      return readCursor;
    }

    /// <summary>
    /// The order of steps is required. Header parsing creates providerMessage and sets the
    /// last-header fields, hasRFH2 and the cursor. The descriptor update needs providerMessage and
    /// hasRFH2, and the body import needs the returned offset.
    /// </summary>
    private WmqMessage CreateProviderMessage()
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "CreateProviderMessage()"); }

      try
      {
        // create provider message
        int messageBodyStyle = destination.messageBody_;
        int currentOffset = ConstructProviderMessageFromRFH2(messageBodyStyle);

        //
        // update provider message using MQMD
        //
        UpdateProviderMessageFromMQMD();

        //
        // update provider message using body bytes
        //
        AddBodyToProviderMessage(currentOffset, messageBodyStyle);
      }

      finally
      { if (tc.EntryEnabled) { Tr.Exit(tc, "CreateProviderMessage()"); } }

      return providerMessage;
    }

    /// <summary>
    /// Picks the CCSID, encoding, format and start offset of the body for the destination's body
    /// style, imports the bytes into providerMessage, and records the character set, encoding and
    /// format as properties.
    /// </summary>
    private void AddBodyToProviderMessage(int currentOffset, int messageBodyStyle)
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "AddBodyToProviderMessage(int,int)", currentOffset, messageBodyStyle); }

      // Import body
      int offsetForBody = -1;
      int ccsidForBody = 0;
      int encodingForBody = 0;
      string formatBody = null;
      string stringCharacterSet = null;

      try
      {
        switch (messageBodyStyle)
        {
          // UNSPECIFIED or JMS
          case CommonConstants.WMQ_MESSAGE_BODY_UNSPECIFIED:
          case CommonConstants.WMQ_MESSAGE_BODY_JMS:
            if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int), Message body is of style WMQ_MESSAGE_BODY_UNSPECIFIED or WMQ_MESSAGE_BODY_JMS "); }
            // Unspecified and JMS bodies are described by the last header in the chain. Example:
            // if the descriptor names an RFH2 whose next CCSID is 1208, the body is read with
            // CCSID 1208.
            ccsidForBody = ccsidFromLastHeaderBeforeBody;
            encodingForBody = encodingFromLastHeaderBeforeBody;
            formatBody = formatFromLastHeaderBeforeBody;

            stringCharacterSet = WmqXmsUtils.GetCharacterSetString(ccsidForBody, encodingForBody);
            offsetForBody = currentOffset;
            break;

          // MQ
          case CommonConstants.WMQ_MESSAGE_BODY_MQ:
            if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int), Message body is of style WMQ_MESSAGE_BODY_MQ"); }
            // the whole buffer is the body, described by the MQMD
            ccsidForBody = mqmd.CodedCharacterSetId;
            encodingForBody = mqmd.Encoding;
            formatBody = WmqMarshal.GetString(mqmd.Format);

            stringCharacterSet = WmqXmsUtils.GetCharacterSetString(ccsidForBody,encodingForBody);
            offsetForBody = bufferStart;
            break;

          default:
            if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int), Invalid message body style. Throwing exception..."); }
            // Any other body style is rejected before anything is imported.
            throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[] {
              "messageBody", messageBodyStyle}, null, null);
        }

        // The offset must lie between 0 and the buffer end; an offset equal to the end gives an
        // empty body.
        if ((offsetForBody < 0) || (offsetForBody > GetSafeBufferEnd()))
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int), Invalid offsetForBody. Throwing exception..."); }
          throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[] {
            "messageBody", messageBodyStyle}, null, null);
        }

        // Initialise the message and add the body to it
        providerMessage.ImportBody(rfhBytes, offsetForBody, bufferEnd, encodingForBody, Convert.ToInt32(stringCharacterSet));

        // The character-set property is set only for a positive CCSID; zero or negative values are
        // only traced.
        if (ccsidForBody > 0)
        {
          providerMessage.Properties["JMS_IBM_Character_Set"] = ccsidForBody;
          if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int), Property JMS_IBM_CHARACTER_SET = ", ccsidForBody); }
        }
        else
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int)", "Unexpected value for ccsidForBody", ccsidForBody); }
        }

        // The encoding property is set even when its value is not positive, which is only traced.
        providerMessage.Properties["JMS_IBM_Encoding"] = encodingForBody;
        if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int), Property JMS_IBM_ENCODING = ", encodingForBody); }

        if (encodingForBody <= 0)
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int)", "Unexpected value for encodingForBody", encodingForBody); }
        }

        if (formatBody != null)
        {
          providerMessage.Properties["JMS_IBM_Format"] = formatBody;
          if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int), Property JMS_IBM_FORMAT = ", formatBody); }
        }
        else
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "AddBodyToProviderMessage(int,int)", "Formatbody is null", formatBody); }
        }
      }
      finally
      { if (tc.EntryEnabled) { Tr.Exit(tc, "AddBodyToProviderMessage(int,int)"); } }
    }


    /// <summary>
    /// Returns null when imported is false. Otherwise it builds the message from the stored
    /// descriptor and buffer and returns providerMessage.
    /// </summary>
    public WmqMessage ExportProviderMessage()
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "ExportProviderMessage()"); }
      try
      {
        if (!imported)
        {
          if (tc.DebugEnabled) { Tr.Debug(tc, "ExportProviderMessage(), returning null"); }
          return null;
        }
        // Process message
        CreateProviderMessage();
      }
      finally
      { if (tc.EntryEnabled) { Tr.Exit(tc, "ExportProviderMessage()"); } }
      return providerMessage;
    }

    /// <summary>
    /// Returns bufferEnd unless it is -1, the "no end given" marker, in which case it returns the
    /// full buffer length.
    /// </summary>
    private int GetSafeBufferEnd()
    {
      if (bufferEnd != -1)
      {
        return bufferEnd;
      }
      return rfhBytes.Length;
    }

    /// <summary>
    /// Checks the session, descriptor, destination and buffer for null and the data range for
    /// order, then resets state and stores the new message. The buffer is kept by reference and
    /// parsed later at export, so its contents must stay unchanged until then.
    /// </summary>
    public void ImportMQMDMesageBuffer(MQMessageDescriptor mqmd, Byte[] buffer, int dataStart, int dataEnd)
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "ImportMQMDMesageBuffer(MQMessageDescriptor,byte[],int, int)"); }

      if (session == null)
      {
        if (tc.EntryEnabled) { Tr.Exit(tc, "ImportMQMDMesageBuffer(MQMessageDescriptor,byte[],int, int)", 0); }
        throw XMSErrUtils.NewException(typeof(XMSException), "SESSION_NULL_OBJECT_CWSMQ0285",
          new object[] {"WmqSession = <NULL>", "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)"}, null, null, tc);
      }
      if (mqmd == null)
      {
        if (tc.EntryEnabled) { Tr.Exit(tc, "ImportMQMDMesageBuffer(MQMessageDescriptor,byte[],int, int)", 1); }
        throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new object[] {
          "MQMD = <> NULL", "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)"}, null, null, tc);
      }
      if (destination == null)
      {
        if (tc.EntryEnabled) { Tr.Exit(tc, "ImportMQMDMesageBuffer(MQMessageDescriptor,byte[],int, int)", 2); }
        throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] {
          "WmqDestination = <> NULL", "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)"}, null, null, tc);
      }
      if (buffer == null)
      {
        if (tc.EntryEnabled) { Tr.Exit(tc, "ImportMQMDMesageBuffer(MQMessageDescriptor,byte[],int, int)", 3); }
        throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new object[]
          {
            "BUFFER = <> NULL",
            "ImportMQMDMesageBuffer(WmqSession, WmqDestination, MQMD,byte[],int,int)"}, null, null, tc);
      }
      // A dataEnd of -1 is allowed and means "to the end of the buffer". Otherwise the end must
      // not precede the start; for example, start 10 with end 5 throws ArgumentException.
      if (dataEnd != -1 && (dataEnd < dataStart))
      {
        if (tc.EntryEnabled) { Tr.Exit(tc, "ImportMQMDMesageBuffer(MQMessageDescriptor,byte[],int, int)", 4); }
        Exception e = XMSErrUtils.NewException(typeof(ArgumentException), "INVALID_VALUE_CWSMQ0007", new object[] { dataStart, dataEnd }, null, this, tc);
        if (tc.DebugEnabled) { Tr.Exception(tc, e); }
        throw e;
      }
      // Clear any old state
      ResetReceiveState();

      // Set state for current message
      imported = true;
      this.mqmd = mqmd;
      rfhBytes = buffer;
      bufferStart = dataStart;
      bufferEnd = dataEnd;
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ImportMQMDMesageBuffer(MQMessageDescriptor,byte[],int, int), byte buffer = ");
        Tr.bytes(tc, rfhBytes, bufferStart, bufferEnd);
      }
      if (tc.EntryEnabled) { Tr.Exit(tc, "ImportMQMDMesageBuffer(MQMessageDescriptor,byte[],int, int)"); }
    }

    /// <summary>
    /// Clears the base state and every per-message field, so nothing from the previous message
    /// (cursor, offsets, RFH2 flag, last-header values) leaks into the next parse.
    /// </summary>
    private void ResetReceiveState()
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "ResetReceiveState()"); }

      ResetState();
      rfhBytes = null;
      bufferStart = 0;
      bufferEnd = -1;
      readCursor = 0;
      hasRFH2 = false;
      encodingFromLastHeaderBeforeBody = 0;
      ccsidFromLastHeaderBeforeBody = 0;
      formatFromLastHeaderBeforeBody = null;

      if (tc.EntryEnabled) { Tr.Exit(tc, "ResetReceiveState()"); }
    }

    /// <summary>
    /// Sets the report property to the descriptor's report bits that fall under mask. When none do,
    /// the property is not set at all, rather than being set to zero.
    /// </summary>
    private void UpdateFromMQMDReport(String reportProperty, int fullReport, int mask)
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "UpdateFromMQMDReport(String , int , int )", reportProperty, fullReport, mask); }

      int report = fullReport & mask;
      if (report != 0)
      {
        providerMessage.SetIntProperty(reportProperty, report);
      }

      if (tc.EntryEnabled) { Tr.Exit(tc, "UpdateFromMQMDReport(String , int , int )"); }
    }

    /// <summary>
    /// Applies the base class's descriptor mapping first, then fills correlation ID, timestamp and
    /// expiration only where the folders and base left them unset. It always sets delivery count,
    /// reply-to when present, message type, feedback, report options and the last-in-group flag.
    /// </summary>
    protected override void UpdateProviderMessageFromMQMD()
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "UpdateProviderMessageFromMQMD()"); }
      try
      {
        //
        // Update values set in MQMD
        //
        base.UpdateProviderMessageFromMQMD();

        //
        // ...then update message with only MQMD values set
        //
        // JMSCorrelationIDAsBytes
        if (providerMessage.JMSCorrelationID == null)
        {
          // The raw correlation ID is used only when no string correlation ID was set earlier.
          Byte[] correlId = mqmd.CorrelId;
          if (correlId != null)
          {
            providerMessage.JMSCorrelationIDAsBytes = correlId;
            if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), JmsCorrelationIdAsBytes", correlId); }
          }
          else if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "byte[] value for MQMD.CorrelId is null", correlId);
          }
        }

        // JMSTimeStamp
        if (providerMessage.JMSTimestamp == 0)
        {
          // The MQMD put time is only precise to hundredths of a second.
          String putTime = GetString(mqmd.PutTime);
          // Date and time are joined into sixteen digits matching yyyyMMddHHmmssff. Text that does
          // not match makes ParseExact throw, and that exception is not caught here.
          String putDate = GetString(mqmd.PutDate);
          if (putTime != null && !putTime.Trim().Equals("") && putDate != null && !putDate.Trim().Equals(""))
          {
            // The offset subtracted below is the tick count of the epoch named in the comment, and
            // dividing by 10000 turns ticks into milliseconds.
            long datetimeTicks = DateTime.ParseExact(putDate + putTime, "yyyyMMddHHmmssff", dateTimeCulture).Ticks;

            // milliseconds since 1970-01-01
            providerMessage.JMSTimestamp = (datetimeTicks - 621355968000000000L) / 10000L;
            if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), JMSTimestamp", providerMessage.JMSTimestamp); }
          }
          else if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.PutTime is null or empty", putTime);
          }
        }

        // JMSExpiration
        if (providerMessage.JMSExpiration == 0)
        {
          // Expiry is counted from the time of receipt, not from put time. Example: an expiry of
          // 50 tenths gives now plus 5000 ms.
          int expiry = mqmd.Expiry;
          if (expiry > 0)
          {
            // expiry is in tenths of a second
            providerMessage.JMSExpiration = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (expiry * 100L);
            if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), JMSExpiration", providerMessage.JMSExpiration); }
          }
          else if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "Unexpected value for MQMD.Expiry", expiry);
          }
        }

        // JMSRedelivered
        int backoutCount = mqmd.BackoutCount;
        // Any backout count above zero marks the message as redelivered.
        if (backoutCount > 0)
        {
          providerMessage.JMSRedelivered = true;
          if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), JMSRedelivered=true, BackoutCount = ", backoutCount); }
        }

        // JMS spec says count starts at 1 for first delivery attempt
        //
        // XMSC_DELIVERY_COUNT
        providerMessage.Properties["JMSXDeliveryCount"] = (backoutCount + 1);
        if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMSX_DELIVERY_COUNT ", (backoutCount + 1)); }

        // JMSReplyToAsString
        // be careful not to overwrite the options of the replyTo the MQRFH2 sent
        string replyToSD = providerMessage.JMSReplyToAsString;
        if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "ReplyTo not set from RFH2"); }

        // The reply-to address is built only when the descriptor names a non-blank reply queue.
        String replyTo = GetString(mqmd.ReplyToQueue);
        replyTo = (replyTo == null ? null : replyTo.Trim());
        if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.ReplyTo", replyTo); }

        if (replyTo != null && !replyTo.Equals(""))
        {
          String replyToQueueMgr = GetString(mqmd.ReplyToQueueMgr);
          replyToQueueMgr = (replyToQueueMgr == null ? "" : replyToQueueMgr.Trim());
          if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), MQMD.ReplyToQMgr", replyToQueueMgr); }

          StringBuilder replyToSdBuilder = new StringBuilder("queue://");
          replyToSdBuilder.Append(replyToQueueMgr).Append("/").Append(replyTo);

          String propertiesOptions = null;
          // Keep the options of the replyTo received in the RFH2
          if (replyToSD != null)
          {
            // Keeps everything from the '?' onward from the RFH2 reply-to; a '?' at index 0 or no
            // '?' keeps no options.
            int i = replyToSD.IndexOf('?');
            if (i > 0)
            {
              propertiesOptions = replyToSD.Substring(i);
            }
          }

          // No replyTo from the RFH2, add targetClient option?
          else
          {
            // Defaults to true when there is no connection.
            Boolean targetClient = true;
            if (session.GetConnection() != null)
            {
              targetClient = session.GetConnection().GetBooleanProperty("XMSC_WMQ_TARGET_CLIENT_MATCHING");
            }

            // targetClient=1 is appended only when no RFH2 was received and the connection's
            // target-client-matching property is true.
            if (!hasRFH2 && targetClient)
            {
              //RFH2 was NOT received
              if (tc.DebugEnabled) { Tr.Debug(tc, "updateProviderMessageFromMQMD()", "Messages sent to ReplyTo will not contain RFH2 header", null); }
              propertiesOptions = "?targetClient=1";
            }
          }

          if ((propertiesOptions != null))
          {
            replyToSdBuilder.Append(propertiesOptions);
          }

          // Replaces any reply-to string set from the folders, keeping only the options taken from
          // it above.
          providerMessage.JMSReplyToAsString = replyToSdBuilder.ToString();
          if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), JMSReplyToAsString = ", providerMessage.JMSReplyToAsString); }
        }

        // MsgType

        // MsgType not set in MQMD means 0 is set by the API

        providerMessage.Properties["JMS_IBM_MsgType"] = mqmd.MsgType;
        if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMS_IBM_MSGTYPE = ", mqmd.MsgType); }

        // Feedback
        int feedback = mqmd.Feedback;
        // Feedback is recorded only when non-zero; zero leaves the property unset.
        if (feedback != 0)
        {
          providerMessage.Properties["JMS_IBM_Feedback"] = feedback;
          if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMS_IBM_FEEDBACK = ", feedback); }
        }
        else if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "updateProviderMessageFromMQMD()", "Numeric value for MQMD.Feedback is MQFB_NONE", feedback);
        }

        // JMS_IBM_Report_Exception
        int report = mqmd.Report;
        // When report is zero, no report property is set at all.
        if (report != 0)
        {
          UpdateFromMQMDReport("JMS_IBM_Report_Exception", report, MQC.MQRO_EXCEPTION_WITH_FULL_DATA);

          // JMS_IBM_Report_Expiration
          UpdateFromMQMDReport("JMS_IBM_Report_Expiration", report, MQC.MQRO_EXPIRATION_WITH_FULL_DATA);

          // JMS_IBM_Report_COA
          UpdateFromMQMDReport("JMS_IBM_Report_COA", report, MQC.MQRO_COA_WITH_FULL_DATA);

          // JMS_IBM_Report_COD
          UpdateFromMQMDReport("JMS_IBM_Report_COD", report, MQC.MQRO_COD_WITH_FULL_DATA);

          // JMS_IBM_Report_PAN
          UpdateFromMQMDReport("JMS_IBM_Report_PAN", report, MQC.MQRO_PAN);

          // JMS_IBM_Report_NAN
          UpdateFromMQMDReport("JMS_IBM_Report_NAN", report, MQC.MQRO_NAN);

          //JMS_IBM_Report_Pass_Msg_ID
          UpdateFromMQMDReport("JMS_IBM_Report_Pass_Msg_ID", report, MQC.MQRO_PASS_MSG_ID);

          //JMS_IBM_Report_Pass_Correl_ID
          UpdateFromMQMDReport("JMS_IBM_Report_Pass_Correl_ID", report, MQC.MQRO_PASS_CORREL_ID);

          //JMS_IBM_Report_Discard_Msg
          UpdateFromMQMDReport("JMS_IBM_Report_Discard_Msg", report, MQC.MQRO_DISCARD_MSG);
        }

        // JMS_IBM_Last_Msg_In_Group
        int msgFlags = mqmd.MsgFlags;
        // Only the last-in-group bit is mapped; other message flags are ignored.
        if (msgFlags != 0)
        {
          // MQMF_LAST_MSG_IN_GROUP
          if ((msgFlags & 0x00000010) != 0)
          {
            providerMessage.Properties["JMS_IBM_Last_Msg_In_Group"] = true;
            if (tc.DebugEnabled) { Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMS_IBM_LAST_MSG_IN_GROUP = true"); }
          }
        }
        else if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Numeric value for MQMD.MsgFlags is MQMF_NONE", msgFlags);
        }
      }
      finally
      { if (tc.EntryEnabled) { Tr.Exit(tc, "UpdateProviderMessageFromMQMD()"); } }
    }

    //
    // Returns the 8 byte format as a big-endian long.
    //

    private ulong GetFormatAsLong(Encoding encoding, byte[] format)
    {
      // Packs the first eight bytes big-endian, byte 0 being most significant. Example: bytes 01
      // 02 03 04 05 06 07 08 give 0x0102030405060708. Fewer than eight bytes throws
      // IndexOutOfRangeException.
      ulong longformat = 0;
      for (int i = 0; i < MQC_FMT_SIZEOF; i++)
      {
        longformat <<= 8;
        ulong valueAtPos = format[i];
        longformat += valueAtPos;
      }
      if (tc.DebugEnabled) Tr.Debug(tc, "GetFormatAsLong(Encoding),Format = " + longformat.ToString());
      return longformat;
    }

    /// <summary>
    /// Reads a 4-byte integer at the cursor and advances the cursor by four. The low four bits of
    /// encoding choose the byte order; 0 and 2 use BitConverter's machine order. Example: bytes 00
    /// 00 00 24 with encoding 1 are reversed and read as 36.
    /// </summary>
    public int ReadInt(int encoding)
    {
      // Fewer than four bytes left raises EndOfStreamException before the cursor moves.
      if (rfhBytes.Length - readCursor < INT_SIZEOF)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadInt via Exception");
        throw new EndOfStreamException();
      }

      int value = 0;
      try
      {
        // integer part of the encoding
        switch (encoding & 0x0F)
        {
          // undefined or reversed (little-endian)
          case 0:
          case 2:
            value = System.BitConverter.ToInt32(rfhBytes, readCursor);
            break;

          // normal (big-endian)
          case 1:
            byte[] readBytes = { rfhBytes[readCursor], rfhBytes[readCursor + 1],
                             rfhBytes[readCursor + 2], rfhBytes[readCursor + 3] };
            Array.Reverse(readBytes);
            value = System.BitConverter.ToInt32(readBytes, 0);
            break;

          default:
            if (tc.DebugEnabled) { Tr.Debug(tc, "Invalid encoding: {0}", (encoding & 0x0F)); }
            throw new IOException();
        }
        // The cursor advances only after a successful read, so a failed read leaves it unchanged.
        readCursor = readCursor + INT_SIZEOF;
      }
      catch (Exception)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReadInt via Exception");
        // Any failure inside, including an unsupported encoding, is surfaced as a plain
        // IOException.
        throw new IOException();
      }
      return value;
    }

    /// <summary>
    /// Moves the cursor forward without bounds checking. An overrun shows up at the next ReadInt or
    /// format copy.
    /// </summary>
    public void SkipReadingBytes(int bytesToSkip)
    {
      readCursor += bytesToSkip;
    }
    // to get the format as a string
    private String GetFormatAsString(Encoding enc, byte[] b)
    {
      // Null and arrays shorter than eight bytes give null; otherwise the first eight bytes are
      // decoded and trailing NULs trimmed.
      if (b != null)
      {
        if (b.Length >= 8) // a format needs 8 bytes
        {
          String s;
          s = enc.GetString(b, 0, MQC_FMT_SIZEOF);
          return s.TrimEnd('\0');
        }
        else
        {
          return null;
        }
      }
      else
      {
        return null;
      }
    }
    /// <summary>
    /// Decodes the whole array as ASCII and reports whether it exactly matches, trailing spaces
    /// included, one of the listed format names. mqmdFormat is set even when the result is false,
    /// but callers use it only when true. Any decoding exception yields false.
    /// </summary>
    private static Boolean IsFormatFromMQMDValid(byte[] format, ref string mqmdFormat)
    {
      try
      {
        if (tc.DebugEnabled) { Tr.Debug(tc, "IsFormatFromMQMDValid"); }
        mqmdFormat = Encoding.ASCII.GetString(format);
        if (tc.DebugEnabled) { Tr.Debug(tc, "Checking for format :" + mqmdFormat); }

        switch (mqmdFormat)
        {
          case "        ":
          case "MQIMS   ":
          case "MQPCF   ":
          case "MQHRF   ":
          case "MQSTR   ":
          case "MQADMIN ":
          case "MQCHCOM ":
          case "MQCICS  ":
          case "MQHDIST ":
          case "MQCMD1  ":
          case "MQCMD2  ":
          case "MQHRF2  ":
          case "MQDEAD  ":
          case "MQHEPCF ":
          case "MQEVENT ":
          case "MQIMSVS ":
          case "MQHMDE  ":
          case "MQHREF  ":
          case "MQTRIG  ":
          case "MQHWIH  ":
          case "MQXMIT  ":
            //one of the above formats is found, so MQMD format is Non-null value, and can be set as message property For ex:JMS_IBM_APPLTYPE
            if (tc.DebugEnabled) { Tr.Debug(tc, "Format found so returing true,format is:" + mqmdFormat); }
            return true;
          default:
            //no formats found
            if (tc.DebugEnabled) { Tr.Debug(tc, "Format not found so returing false"); }
            return false;
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) { Tr.Debug(tc, "Exception thrown while checking for format:" + e); }
        return false;
      }
    } // end of function IsFormatFromMQMDValid
  }
  #endregion
}
