/*
 * Implements a bytes message. In write mode the body is built through a DataWriter over a
 * MemoryStream; in read mode it is read back from a byte array through a second MemoryStream.
 * While writing, the start offset and size of each short, char, int and long are recorded, along
 * with the value and offset of each float and double. ExportBody uses these records to rewrite
 * those positions when the body is handed to the underlying IJsJmsBytesMessage in a requested
 * integer and float encoding. The MsgReference getter and Reset trigger that export, and Reset
 * then switches to read mode over the exported bytes. Readers decode multi-byte values by
 * intEncoding_ and floatEncoding_, which a received message takes from its JMS_IBM_Encoding
 * property, while ClearBody returns everything to an empty writable state.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// Two sets of state share this object: the write side (writeBytes_, writer_ and the offset
  /// lists) and the read side (dataBuffer_, dataStart_, readStream_ and markMgr_). ClearBody
  /// rebuilds the write side, and Reset or the received-message constructor set up the read side.
  /// </summary>
  internal sealed
  class BytesMessage : Message, IBytesMessage
  {
    /// <summary>
    /// Underlying message that receives the exported body bytes; it is set by InstantiateMessage or
    /// by the received-message constructor.
    /// </summary>
    private IBM.XMS.Formats.MFP.IJsJmsBytesMessage jsBytesMsg_ = null;

    /// <summary>
    /// Write-mode buffer; ClearBody creates it, and Reset closes the writer and sets it to null
    /// when leaving write mode.
    /// </summary>
    private MemoryStream writeBytes_ = null;

    /// <summary>
    /// Every Write* method appends through this writer and then reads BaseStream.Position to find
    /// where the value it just wrote begins.
    /// </summary>
    private DataWriter writer_ = null;

    /// <summary>
    /// Initial capacity of the offset and value lists.
    /// </summary>
    private const int ARRAY_SIZE = 20;

    /// <summary>
    /// An encoding set packs the integer encoding into the low four bits (mask 15) and the float
    /// encoding into bits 8 to 11 (mask 3840, hex F00); readers and ExportBody treat every integer
    /// encoding other than INT_ENCODING_NORMAL as reversed byte order.
    /// </summary>
    private const int INT_ENCODING_NORMAL = 1;
    private const int INT_ENCODING_MASK = 15;
    /// <summary>
    /// Only NORMAL and REVERSED float encodings can be read or exported; S390 raises
    /// UNSUPPORTED_ENCODING and any other value raises BAD_ENCODING whenever a float or double is
    /// actually involved.
    /// </summary>
    private const int FLOAT_ENCODING_NORMAL = 256;
    private const int FLOAT_ENCODING_REVERSED = 512;
    private const int FLOAT_ENCODING_S390 = 768;
    private const int FLOAT_ENCODING_MASK = 3840;

    /// <summary>
    /// Parallel lists: entry i holds the stream offset and byte size (2, 4 or 8) of the i-th
    /// integer-like value written, so ExportBody can reverse exactly those bytes. Example:
    /// WriteShort then WriteInt records (offset 0, size 2) and (offset 2, size 4).
    /// </summary>
    ArrayList intOffsets_ = new ArrayList(ARRAY_SIZE);
    ArrayList intSizes_ = new ArrayList(ARRAY_SIZE);

    /// <summary>
    /// Boxed float or double values paired with their offsets; both lists are created only when the
    /// first float or double is written, and ExportBody rebuilds those bytes from the stored values
    /// rather than reversing them.
    /// </summary>
    ArrayList floatValues_ = null;

    ArrayList floatOffsets_ = null;

    /// <summary>
    /// True for a body built locally after ClearBody and false for a body received from the
    /// connection; it selects which of the two ExportBody paths runs.
    /// </summary>
    private bool populatedByClient_ = true;
    /// <summary>
    /// Encodings used to decode reads; ExportBody overwrites them with the encoding it exported in,
    /// so reads after Reset match the bytes they see.
    /// </summary>
    private int intEncoding_ = INT_ENCODING_NORMAL;
    private int floatEncoding_ = FLOAT_ENCODING_NORMAL;

    /// <summary>
    /// Scratch buffer shared by ReadInt, ReadFloat and ReadDouble; 8 bytes covers the widest value.
    /// </summary>
    private byte[] tempBuf_ = new byte[8];

    /// <summary>
    /// Read-mode bytes, with the body starting at dataStart_. In write mode ExportBody and ToString
    /// fill it from writeBytes_, and ToString sets it back to null afterwards.
    /// </summary>
    private byte[] dataBuffer_ = null;
    private int dataStart_ = 0;
    /// <summary>
    /// Read cursor over dataBuffer_; the received-message constructor and Reset replace it, and
    /// ClearBody sets it to null.
    /// </summary>
    private MemoryStream readStream_ = null;

    /// <summary>
    /// Hex dump cached by ToString; every write method and ClearBody set it to null so the next
    /// ToString rebuilds it.
    /// </summary>
    private string cachedBytesToString_ = null;

    /// <summary>
    /// Mark manager bound to readStream_ and created alongside each new readStream_; multi-byte
    /// reads take a mark from it and call Reset on that mark before throwing at end of body.
    /// </summary>
    private StreamMarkMgr markMgr_ = null;

    /// <summary>
    /// Trace component used for the entry, exit and debug tracing throughout this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(BytesMessage),
                                                            "XmsExternal",
                                                            "amqmxmsstd.NLS.CWSIAXMSMessages");

    /// <summary>
    /// Creates an empty writable message: ClearBody sets up the write stream, the offset lists and
    /// the default encodings before the message class is named.
    /// </summary>
    internal
    BytesMessage(ConnectionType connType)
      : base(connType)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ctor()");
      }

      try
      {
        ClearBody();

        messageClass_ = "XMS_MESSAGE_TYPE_BYTES";
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ctor()");
        }
      }
    }

    /// <summary>
    /// Appends one entry to each parallel integer list; callers pass the start offset, computed as
    /// the stream position after the write minus the size.
    /// </summary>
    void
    RecordInteger(int size,
                  long offset)
    {
      intSizes_.Add(size);
      intOffsets_.Add(offset);
    }

    /// <summary>
    /// Creates the float lists on the first call, then stores the boxed value with its start
    /// offset; the boxed type (float or double) tells ExportBody whether to rewrite 4 or 8 bytes.
    /// </summary>
    void
    RecordFloat(Object value,
                long offset)
    {
      if (floatValues_ == null)
      {
        floatValues_ = new ArrayList(ARRAY_SIZE);
        floatOffsets_ = new ArrayList(ARRAY_SIZE);
      }

      floatValues_.Add(value);
      floatOffsets_.Add(offset);
    }

    /// <summary>
    /// Wraps a message received from the connection: the body starts read-only with the stream at
    /// the first byte, and the encodings come from its JMS_IBM_Encoding property.
    /// </summary>
    internal
    BytesMessage(IJsJmsBytesMessage msg,
                 Session session)
      : base((IJsJmsMessage) msg, session)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ctor(msg, session)");
      }

      try
      {
        jsBytesMsg_ = msg;

        dataBuffer_ = jsBytesMsg_.Bytes;

        // A message with no body bytes is treated as an empty body, so the read stream and
        // BodyLength still work.
        if (dataBuffer_ == null)
        {
          dataBuffer_ = new byte[0];
        }

        // The stream is not writable and exposes its buffer; reading past the end yields -1 or a
        // short count, which the Read* methods turn into MessageEOFException.
        readStream_ = new MemoryStream(dataBuffer_, 0, dataBuffer_.Length, false, true);
        markMgr_ = new StreamMarkMgr(readStream_);
        dataStart_ = 0;

        BodyReadOnly = true;

        messageClass_ = "XMS_MESSAGE_TYPE_BYTES";
        // Marks the body as received, so ExportBody copies dataBuffer_ instead of rebuilding from
        // writeBytes_, which this constructor never creates.
        populatedByClient_ = false;

        // Get the client's encoding set.
        try
        {
          // Any XMSException raised while reading the property is swallowed, leaving
          // INT_ENCODING_NORMAL and FLOAT_ENCODING_NORMAL in effect.
          if (PropertyExists("JMS_IBM_Encoding"))
          {
            // Example: 546 gives 546 & 15 = 2 for integers, which is not NORMAL, so integer reads
            // reverse byte order; it gives 546 & 3840 = 512, FLOAT_ENCODING_REVERSED, for floats.
            // The value 273 gives 1 and 256, both NORMAL.
            int encodingSet = GetIntProperty("JMS_IBM_Encoding");

            // Split into number encoding & float encoding.
            //
            intEncoding_ = encodingSet & INT_ENCODING_MASK;
            floatEncoding_ = encodingSet & FLOAT_ENCODING_MASK;
          }
        }
        catch (XMSException)
        {
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ctor(msg, session)");
        }
      }
    }

    /// <summary>
    /// Copies another bytes message's body. After this body is cleared, the source is drained in
    /// chunks into this writer. The bytes are written raw, so no integer or float offsets are
    /// recorded for them.
    /// </summary>
    internal
    BytesMessage(IBytesMessage msg)
      : base((IMessage) msg)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ctor(msg)");
      }

      try
      {
        ClearBody();

        // Reset is called on the source before reading; for a BytesMessage source this exports any
        // pending writes and positions its read stream at the start of the body.
        msg.Reset();

        int BUFFER_SIZE;

        long size = msg.BodyLength;

        // The chunk size is the body length capped at 32768. Example: a 70000-byte body is copied
        // as 32768, 32768 and 4464 bytes.
        if (size > 32768)
        {
          BUFFER_SIZE = 32768;
        }
        else
        {
          BUFFER_SIZE = (int) size;
        }

        byte[] buf = new byte[BUFFER_SIZE];

        int count;

        // The loop stops when ReadBytes returns 0 or -1; for an empty source the buffer has length
        // 0, and the first read returns 0.
        while ((count = msg.ReadBytes(buf)) > 0)
        {
          WriteBytes(buf, 0, count);
        }

        messageClass_ = "XMS_MESSAGE_TYPE_BYTES";
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ctor(msg)");
        }
      }
    }

    /// <summary>
    /// Creates the underlying bytes message from the factory for the connection type and keeps it
    /// in jsBytesMsg_ as well as returning it, so the export paths have a target. A creation
    /// failure is traced and rethrown unchanged.
    /// </summary>
    protected override
    IJsJmsMessage
    InstantiateMessage(ConnectionType connType)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "InstantiateMessage()");
      }

      try
      {
        IJsJmsBytesMessage bytesMsg;

        try
        {
          bytesMsg = GetJmsMessageFactory(connType).CreateJmsBytesMessage();
        }
        catch (MessageCreateFailedException e)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "InstantiateMessage(): Caught exception creating message: " + e);
          }

          throw;
        }

        jsBytesMsg_ = bytesMsg;

        return bytesMsg;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "InstantiateMessage()");
        }
      }
    }

    /// <summary>
    /// Produces the body bytes for the underlying message. For a locally built body it copies
    /// writeBytes_ into dataBuffer_, reverses each recorded integer when the requested integer
    /// encoding is not NORMAL, and rewrites each recorded float or double when the requested float
    /// encoding is not NORMAL. It then stores the requested encodings. For a received body it
    /// returns a new copy of dataBuffer_ from dataStart_ onward.
    /// </summary>
    private
    byte[]
    ExportBody(int reqIntEncoding,
               int reqFloatEncoding,
               string characterSet)
    {
      try
      {
        if (populatedByClient_)
        {
          // ToArray yields a new array on each call, so the in-place reversals below never touch
          // writeBytes_. Repeated exports, such as MsgReference followed by Reset, each start from
          // the written order instead of swapping twice.
          dataBuffer_ = writeBytes_.ToArray();
          dataStart_ = 0;

          long offset;
          int size;

          // Get the array in the required order.
          if (reqIntEncoding != INT_ENCODING_NORMAL)
          {
            // Example: with a short at offset 0 and an int at offset 2, bytes 0-1 are swapped and
            // bytes 2-5 are reversed; bytes from WriteBytes, WriteByte and WriteUTF are left as
            // they are.
            for (int i = 0, limit = intOffsets_.Count; i < limit; i++)
            {
              offset = (long) intOffsets_[i];
              size = (int) intSizes_[i];
              ArrayUtil.Reverse(dataBuffer_, offset, size);
            }

          }

          // Storing the exported integer encoding makes later reads decode dataBuffer_ in the
          // order just produced.
          intEncoding_ = reqIntEncoding;

          // Float positions are revisited only when floats or doubles were written; without any,
          // the requested float encoding is stored below without being checked.
          if (reqFloatEncoding != FLOAT_ENCODING_NORMAL && floatValues_ != null)
          {
            for (int i = 0, limit = floatOffsets_.Count; i < limit; i++)
            {
              object value = floatValues_[i];

              offset = (long) floatOffsets_[i];

              // The boxed type chooses the width: a float overwrites 4 bytes at its offset and a
              // double overwrites 8.
              if (value is float)
              {
                byte[] bytes;

                float floatValue = (float) value;

                switch (reqFloatEncoding)
                {
                  case FLOAT_ENCODING_NORMAL:
                  case FLOAT_ENCODING_REVERSED:
                    // BitConverter.GetBytes yields the bytes in the machine's own byte order,
                    // which is the order ReadFloat uses unchanged for FLOAT_ENCODING_REVERSED.
                    bytes = BitConverter.GetBytes(floatValue);

                    break;

                  // When this throws, floatEncoding_ keeps its old value, while intEncoding_ and
                  // the integer bytes in dataBuffer_ already reflect the requested integer
                  // encoding.
                  case FLOAT_ENCODING_S390:
                    throw XMSErrUtils.NewException(typeof(XMSException),
                                                   "UNSUPPORTED_ENCODING_CWSIA0360",
                                                   new Object[] { reqFloatEncoding },
                                                   null,
                                                   this,
                                                   tc,
                                                   null);

                  default:
                    throw XMSErrUtils.NewException(typeof(XMSException),
                                                   "BAD_ENCODING_CWSIA0181",
                                                   new Object[] { reqFloatEncoding },
                                                   null,
                                                   this,
                                                   tc,
                                                   null);
                }

                // if required encoding format isn't native, reverse it
                if (reqFloatEncoding == FLOAT_ENCODING_NORMAL)
                {
                  ArrayUtil.Reverse(bytes, 0, bytes.Length);
                }

                // Overwrites the 4 bytes the writer produced for this float at the offset
                // RecordFloat captured.
                Array.Copy(bytes, 0, dataBuffer_, offset, 4);
              }
              else if (value is Double)
              {
                byte[] bytes;

                double doubleValue = (double) value;

                switch (reqFloatEncoding)
                {
                  case FLOAT_ENCODING_NORMAL:
                  case FLOAT_ENCODING_REVERSED:
                    bytes = BitConverter.GetBytes(doubleValue);

                    break;

                  case FLOAT_ENCODING_S390:
                    throw XMSErrUtils.NewException(typeof(XMSException),
                                                   "UNSUPPORTED_ENCODING_CWSIA0360",
                                                   new Object[] { reqFloatEncoding },
                                                   null,
                                                   this,
                                                   tc,
                                                   null);
                  default:
                    throw XMSErrUtils.NewException(typeof(XMSException),
                                                   "BAD_ENCODING_CWSIA0181",
                                                   new Object[] { reqFloatEncoding },
                                                   null,
                                                   this,
                                                   tc,
                                                   null);
                }

                // if required encoding format isn't native, reverse it
                if (reqFloatEncoding == FLOAT_ENCODING_NORMAL)
                {
                  ArrayUtil.Reverse(bytes, 0, bytes.Length);
                }

                Array.Copy(bytes, 0, dataBuffer_, offset, 8);
              }
            }

          }

          floatEncoding_ = reqFloatEncoding;
        }
        else
        {
          // A received body is returned as a separate array starting at dataStart_, so the
          // caller's bytes and the read buffer do not share storage.
          int length = dataBuffer_.Length - dataStart_;
          byte[] newData = new byte[length];

          Array.Copy(dataBuffer_, dataStart_, newData, 0, length);

          return newData;
        }

        // For a locally built body the dataBuffer_ array itself is returned, so the array given to
        // the underlying message is the same one Reset then wraps for reading.
        return dataBuffer_;
      }
      catch (IOException e)
      {
        // Stream failures during export surface as XMSException DATA_STREAM_PROBLEM, with the
        // IOException attached.
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "DATA_STREAM_PROBLEM_CWSIA0182",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_38");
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
    /// Appends a hex dump of the body to the base description: at most 10 lines of 40 bytes
    /// starting at dataStart_, followed by a '...' line if bytes remain. The text is cached until
    /// the next write or ClearBody.
    /// </summary>
    public
    override
    String
    ToString()
    {
      if (cachedBytesToString_ == null)
      {
        StringBuilder sb = new StringBuilder();

        bool async = false;

        // In write mode the dump is taken from a snapshot of writeBytes_, and the async flag makes
        // sure that snapshot is dropped from dataBuffer_ afterwards.
        if (!BodyReadOnly)
        {
          dataBuffer_ = writeBytes_.ToArray();
          async = true;
        }

        if (dataBuffer_ != null)
        {
          int index = dataStart_;

          // Example: 100 bytes print as lines of 40, 40 and a final 20; exactly 400 bytes fill ten
          // lines with no '...'; 450 bytes print 400 bytes and then '...'.
          for (int i = 0; i < 10; i++)
          {
            if (dataBuffer_.Length <= index + 40)
            {
              // The last partial line takes whatever is left, and index moves to the end, so the
              // '...' check below fails.
              BinToHex.Convert(dataBuffer_, index, dataBuffer_.Length - index, sb);

              index = dataBuffer_.Length;

              sb.Append("\n");

              break;
            }
            else
            {
              BinToHex.Convert(dataBuffer_, index, 40, sb);

              sb.Append("\n");

              index += 40;
            }
          }

          if (index != dataBuffer_.Length)
          {
            sb.Append("...\n");
          }
        }

        cachedBytesToString_ = sb.ToString();

        if (async)
        {
          dataBuffer_ = null;
        }
      }

      return base.ToString() + "\n" + cachedBytesToString_;
    }


    /// <summary>
    /// Empties the body and resets the write side: a new stream and writer, populatedByClient_
    /// true, both encodings NORMAL, cleared offset lists and cache, and the encoding and
    /// character-set properties nulled on the underlying message.
    /// </summary>
    public
    override
    void
    ClearBody()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ClearBody()");
      }

      base.ClearBody();

      // Any read-mode buffer and stream from a received or reset message are discarded, and
      // dataStart_ returns to 0.
      dataBuffer_ = null;
      dataStart_ = 0;

      readStream_ = null;

      // Recreate the stream.
      writeBytes_ = new MemoryStream();
      writer_ = new DataWriter(writeBytes_);

      populatedByClient_ = true;

      // MsgReference here is the getter below, so if the body is writable at this point, it runs
      // an export before these properties are nulled.
      IJsJmsMessage bytesMessage = MsgReference;

      if (bytesMessage != null)
      {
        bytesMessage.SetObjectProperty("JMS_IBM_Encoding", null);
        bytesMessage.SetObjectProperty("JMS_IBM_Character_Set", null);
      }

      // Back to NORMAL for both: Reset exports with these fields, and MsgReference uses them
      // unless a JMS_IBM_Encoding property is present.
      intEncoding_ = INT_ENCODING_NORMAL;
      floatEncoding_ = FLOAT_ENCODING_NORMAL;

      intOffsets_.Clear();
      intSizes_.Clear();

      // The float lists exist only after a float or double has been written, which is why they are
      // null-checked.
      if (floatValues_ != null)
      {
        floatValues_.Clear();
        floatOffsets_.Clear();
      }

      cachedBytesToString_ = null;

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ClearBody()");
      }
    }

    /// <summary>
    /// The getter exports the current body into the underlying message on every read while the body
    /// is writable. It uses JMS_IBM_Encoding if that property exists and otherwise the current
    /// encoding fields. The body stays writable afterwards. In read mode the underlying message is
    /// returned untouched.
    /// </summary>
    protected internal
    override
    IJsJmsMessage
    MsgReference
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "MsgReference.get_()");
        }

        try
        {
          if (!BodyReadOnly)
          {
            try
            {
              int encoding = intEncoding_;
              int floatEncoding = floatEncoding_;

              if (PropertyExists("JMS_IBM_Encoding"))
              {
                // The same split as in the received-message constructor; for example, 546 exports
                // integers reversed and floats as REVERSED.
                int value = GetIntProperty("JMS_IBM_Encoding");

                // Split into number encoding & float encoding.
                encoding = value & INT_ENCODING_MASK;
                floatEncoding = value & FLOAT_ENCODING_MASK;
              }

              // ExportBody also stores these encodings in intEncoding_ and floatEncoding_, so a
              // later Reset exports in the same order.
              byte[] bodyBytes = ExportBody(encoding, floatEncoding, null);

              // Private method - no need for API check
              jsBytesMsg_.Bytes = bodyBytes;
            }
            catch (XMSException)
            {
              throw;
            }
          }

          return jsBytesMsg_;
        }
        finally
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "MsgReference.get()_");
          }
        }
      }

      set
      {
        base.MsgReference = value;
      }
    }

    // -------------------------------------------------------------------------
    // Extension
    // -------------------------------------------------------------------------

    public
    int
    IntegerEncoding
    {
      // Reports the integer encoding now in force: NORMAL after ClearBody, the property value for
      // a received message, or the encoding of the last export.
      get
      {
        return intEncoding_;
      }
    }

    public
    int
    FloatEncoding
    {
      // Reports the float encoding now in force, set the same way as IntegerEncoding.
      get
      {
        return floatEncoding_;
      }
    }

    // -------------------------------------------------------------------------
    // IBytesMessage
    // -------------------------------------------------------------------------

    // long IBytesMessage.BodyLength
    public
    long
    BodyLength
    {
      // In read mode this is the byte count from dataStart_ to the end of dataBuffer_, independent
      // of the read position; for example, a received 10-byte body reports 10 before and after
      // reads. In write mode it is writeBytes_.Length.
      get
      {
        try
        {
          if (tc.EntryEnabled)
          {
            Tr.Entry(tc, "BodyLength.get_()");
          }

          CheckBodyReadable("BodyLength.get_");

          long count;

          if (BodyReadOnly)
          {
            if (dataBuffer_ == null)
            {
              count = 0;
            }
            else
            {
              count = dataBuffer_.Length - dataStart_;
            }

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "BodyLength.get(): Read mode, len = " + count);
            }
          }
          else
          {
            // Write mode
            if (writeBytes_ == null)
            {
              count = 0;
            }
            else
            {
              // The stream length could be > int.MaxValue
              count = writeBytes_.Length;
            }

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "BodyLength.get(): Write mode, len = " + count);
            }
          }

          return count;
        }
        finally
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "BodyLength.get_()");
          }
        }
      }
    }

    // long IBytesMessage.ReadLong()
    public
    long
    ReadLong()
    {
      // Reads two 4-byte ints through ReadInt, each already decoded in intEncoding_, and joins
      // them; the masks stop a negative int from sign-extending into the other half.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadLong()");
      }

      try
      {
        CheckBodyReadable("ReadLong");

        using (markMgr_.StreamMark)
        {
          long lower32 = ReadInt() & 0xffffffffL;
          long upper32 = ReadInt() & 0xffffffffL;

          // With NORMAL, the first int read forms the high 32 bits, so bytes 00 00 00 01 00 00 00
          // 02 give 4294967298. Otherwise the second int is the high half, so bytes 02 00 00 00 01
          // 00 00 00 give the same value.
          if (intEncoding_ == INT_ENCODING_NORMAL)
          {
            return (lower32 << 32) + upper32;
          }
          else
          {
            return (upper32 << 32) + lower32;
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadLong()");
        }
      }
    }

    // public int IBytesMessage.ReadBytes(byte[] value, int length)
    public
    int
    ReadBytes(byte[] value,
              int length)
    {
      // Copies up to length bytes from the current position into value starting at index 0. It
      // returns the count copied, which can be less than length near the end; -1 when nothing is
      // left and length is positive; and 0 when length is 0. A null array skips length bytes and
      // returns 0, or throws if fewer remain.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadBytes(Byte[], Int32)");
      }

      try
      {
        CheckBodyReadable("ReadBytes(Byte[], Int32)");

        // A negative length is rejected before anything is read or skipped.
        if (length < 0)
        {
          throw new IndexOutOfRangeException("ReadBytes(Byte[], Int32) : length");
        }

        if (value == null)
        {
          if (tc.EntryEnabled)
          {
            Tr.Debug(tc, "ReadBytes(Byte[], Int32): array is null.");
          }

          if (readStream_.Position + length <= readStream_.Length)
          {
            readStream_.Seek(length, SeekOrigin.Current);

            return 0;
          }
          else
          {
            throw new IndexOutOfRangeException("ReadBytes(Byte[], Int32) : length");
          }
        }

        if (length > value.Length)
        {
          throw new IndexOutOfRangeException("ReadBytes(Byte[], Int32) : length");
        }

        // Example: with 3 bytes left and length 5 the call returns 3, and the next call returns
        // -1.
        int count = readStream_.Read(value, 0, length);

        if (count == 0)
        {
          // Can't get message body data
          return count < length ? -1 : 0;
        }
        else
        {
          return count;
        }
      }
      catch (Exception e)
      {
        // Every failure, including the IndexOutOfRangeException cases above, is traced when debug
        // is on and rethrown unchanged.
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        throw;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadBytes(Byte[], Int32)");
        }
      }
    }

    // public int IBytesMessage.ReadBytes(byte[] value)
    public
    int
    ReadBytes(byte[] value)
    {
      // Reads up to the whole array, with the same return values as the two-argument overload when
      // length is value.Length.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadBytes()");
      }

      try
      {
        return ReadBytes(value, value.Length);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadBytes()");
        }
      }
    }

    // char IBytesMessage.ReadChar()
    public
    char
    ReadChar()
    {
      // Reads two bytes as a UTF-16 code unit, high byte first under INT_ENCODING_NORMAL and low
      // byte first otherwise; for example, 00 41 gives 'A' in NORMAL.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadChar()");
      }

      try
      {
        CheckBodyReadable("ReadChar");

        using (StreamMark sm = markMgr_.StreamMark)
        {
          int first = readStream_.ReadByte();
          int second = readStream_.ReadByte();

          // Checking only the second byte is enough: if the first ReadByte hit the end, the second
          // also returns -1. In either case the mark is reset before MessageEOFException is
          // raised.
          if (second < 0)
          {
            sm.Reset();

            throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                           "END_BYTESMESSAGE_CWSIA0183",
                                           null,
                                           null,
                                           this,
                                           tc,
                                           null);
          }

          if (intEncoding_ == INT_ENCODING_NORMAL)
          {
            return (char) ((first << 8) + second);
          }
          else
          {
            return (char) ((second << 8) + first);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadChar()");
        }
      }
    }

    // void IBytesMessage.Reset()
    public
    void
    Reset()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Reset()");
      }

      try
      {
        // From write mode this exports with the current encoding fields, without consulting
        // JMS_IBM_Encoding as the MsgReference getter does. The export also fills dataBuffer_. The
        // writer is then closed and the write stream dropped. In read mode, only the read stream
        // is rebuilt, so a repeated Reset rereads the body from its start.
        if (!BodyReadOnly)
        {
          // To update Encoding aspects of the message before flipping to read mode
          jsBytesMsg_.Bytes = ExportBody(intEncoding_, floatEncoding_, null);
          writer_.Close();
          writeBytes_ = null;

          BodyReadOnly = true;
        }

        // An empty message gets an empty array, so the first read raises MessageEOFException.
        if (dataBuffer_ == null)
        {
          // Empty message
          dataBuffer_ = new byte[0];
        }

        readStream_ = new MemoryStream(dataBuffer_);
        // The stream starts at dataStart_, and markMgr_ is rebuilt right after because it is bound
        // to the stream instance it receives.
        readStream_.Seek(dataStart_, SeekOrigin.Begin);

        markMgr_ = new StreamMarkMgr(readStream_);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Reset()");
        }
      }
    }

    // short IBytesMessage.ReadSignedByte()
    public
    short
    ReadSignedByte()
    {
      // Reinterprets the byte as signed and widens it: 0xFF gives -1 and 0x7F gives 127.
      return (sbyte) ReadByte();
    }

    // byte IBytesMessage.ReadByte()
    public
    byte
    ReadByte()
    {
      // A single-byte read either succeeds or consumes nothing, so no mark is taken; at the end of
      // the body it raises MessageEOFException.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadByte()");
      }

      try
      {
        CheckBodyReadable("ReadByte");

        int value = readStream_.ReadByte();

        if (value == -1)
        {
          throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                         "END_BYTESMESSAGE_CWSIA0183",
                                         null,
                                         null,
                                         this,
                                         tc,
                                         null);
        }

        return (byte) value;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadByte()");
        }
      }
    }

    // short IBytesMessage.ReadShort()
    public
    short
    ReadShort()
    {
      // Example: bytes 01 2C read as 300 in NORMAL and 11265 (0x2C01) otherwise; the cast to short
      // makes FF FF read as -1.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadShort()");
      }

      try
      {
        CheckBodyReadable("ReadShort");

        using (StreamMark sm = markMgr_.StreamMark)
        {
          int upper = readStream_.ReadByte();
          int lower = readStream_.ReadByte();

          if (lower == -1)
          {
            sm.Reset();

            throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                           "END_BYTESMESSAGE_CWSIA0183",
                                           null,
                                           null,
                                           this,
                                           tc,
                                           null);
          }

          if (intEncoding_ == INT_ENCODING_NORMAL)
          {
            return (short) ((upper << 8) + lower);
          }
          else
          {
            return (short) ((lower << 8) + upper);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadShort()");
        }
      }
    }

    // int IBytesMessage.ReadUnsignedShort()
    public
    int
    ReadUnsignedShort()
    {
      // Reinterprets the bits from ReadShort as unsigned, so FF FF gives 65535; it shares
      // ReadShort's encoding and end-of-body handling.
      return (ushort) ReadShort();
    }

    // int IBytesMessage.ReadInt()
    public
    int
    ReadInt()
    {
      // Decodes 4 bytes from tempBuf_, most significant first for NORMAL and least significant
      // first otherwise. Example: 00 00 01 02 is 258 in NORMAL and 33619968 (0x02010000) reversed.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadInt()");
      }

      try
      {
        CheckBodyReadable("ReadInt");

        using (StreamMark sm = markMgr_.StreamMark)
        {
          // The stream wraps an in-memory array, so Read returns fewer than 4 bytes only when
          // fewer remain.
          int length = readStream_.Read(tempBuf_, 0, 4);

          // A short read, such as 3 bytes left, resets the mark and raises MessageEOFException
          // instead of decoding a partial value.
          if (length == 0 || length < 4)
          {
            sm.Reset();

            throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                           "END_BYTESMESSAGE_CWSIA0183",
                                           null,
                                           null,
                                           this,
                                           tc,
                                           null);
          }

          if (intEncoding_ == INT_ENCODING_NORMAL)
          {
            // A B C D (normal order)
            // (A << 24) + (B << 16) + (C << 8) + D
            return (tempBuf_[0] << 24) + (tempBuf_[1] << 16) + (tempBuf_[2] << 8) + tempBuf_[3];
          }
          else
          {
            // D C B A (reverse order)
            // (A << 24) + (B << 16) + (C << 8) + D
            return (tempBuf_[3] << 24) + (tempBuf_[2] << 16) + (tempBuf_[1] << 8) + tempBuf_[0];
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadInt()");
        }
      }
    }

    /// <summary>
    /// Reinterprets the bits from ReadInt as unsigned, so -1 becomes 4294967295 under the default
    /// unchecked arithmetic.
    /// </summary>
    public
    uint
    ReadUInt()
    {
      return (uint) ReadInt();
    }

    // float IBytesMessage.ReadFloat()
    public
    float
    ReadFloat()
    {
      // Reads 4 bytes and decodes them as an IEEE single with BitConverter, which uses the
      // machine's byte order. NORMAL bytes are reversed first, and REVERSED bytes are used as they
      // are, which matches what ExportBody writes for REVERSED.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadFloat()");
      }

      try
      {
        CheckBodyReadable("ReadFloat");

        using (StreamMark sm = markMgr_.StreamMark)
        {
          int length = readStream_.Read(tempBuf_, 0, 4);

          if (length == 0 || length < 4)
          {
            sm.Reset();

            throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                           "END_BYTESMESSAGE_CWSIA0183",
                                           null,
                                           null,
                                           this,
                                           tc,
                                           null);
          }

          // S390 is recognised but unsupported, and any other value is a bad encoding; both are
          // reported only after the 4 bytes have been read.
          switch (floatEncoding_)
          {
            case FLOAT_ENCODING_NORMAL:
              Array.Reverse(tempBuf_, 0, 4);

              return BitConverter.ToSingle(tempBuf_, 0);

            case FLOAT_ENCODING_REVERSED:
              return BitConverter.ToSingle(tempBuf_, 0);

            case FLOAT_ENCODING_S390:
              throw XMSErrUtils.NewException(typeof(XMSException),
                                             "UNSUPPORTED_ENCODING_CWSIA0360",
                                             new Object[] { floatEncoding_ },
                                             null,
                                             this,
                                             tc,
                                             null);

            default:
              throw XMSErrUtils.NewException(typeof(XMSException),
                                             "BAD_ENCODING_CWSIA0181",
                                             new Object[] { floatEncoding_ },
                                             null,
                                             this,
                                             tc,
                                             null);
          }
        }
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "EXCEPTION_RECEIVED_CWSIA0190",
                                       new Object[] { e, "ReadFloat" },
                                       e,
                                       this,
                                       tc,
                                       null);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadFloat()");
        }
      }
    }

    // double IBytesMessage.ReadDouble()
    public
    double
    ReadDouble()
    {
      // Same scheme as ReadFloat over 8 bytes; tempBuf_ is exactly 8 bytes long, so reversing the
      // whole buffer reverses just the value read.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadDouble()");
      }

      try
      {
        CheckBodyReadable("ReadDouble");

        using (StreamMark sm = markMgr_.StreamMark)
        {
          int length = readStream_.Read(tempBuf_, 0, 8);

          if (length == 0 || length < 8)
          {
            sm.Reset();

            throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                           "END_BYTESMESSAGE_CWSIA0183",
                                           null,
                                           null,
                                           this,
                                           tc,
                                           null);
          }

          switch (floatEncoding_)
          {
            case FLOAT_ENCODING_NORMAL:
              Array.Reverse(tempBuf_);

              return BitConverter.ToDouble(tempBuf_, 0);

            case FLOAT_ENCODING_REVERSED:
              return BitConverter.ToDouble(tempBuf_, 0);

            case FLOAT_ENCODING_S390:
              throw XMSErrUtils.NewException(typeof(XMSException),
                                             "UNSUPPORTED_ENCODING_CWSIA0360",
                                             new Object[] { floatEncoding_ },
                                             null,
                                             this,
                                             tc,
                                             null);

            default:
              throw XMSErrUtils.NewException(typeof(XMSException),
                                             "BAD_ENCODING_CWSIA0181",
                                             new Object[] { floatEncoding_ },
                                             null,
                                             this,
                                             tc,
                                             null);
          }
        }
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "EXCEPTION_RECEIVED_CWSIA0190",
                                       new Object[] { e, "ReadDouble" },
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_39");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadDouble()");
        }
      }
    }

    // bool IBytesMessage.ReadBoolean()
    public
    bool
    ReadBoolean()
    {
      // Any non-zero byte reads as true, so a byte of 2 written by WriteByte reads back true,
      // while WriteBoolean writes only 0 or 1.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadBoolean()");
      }

      try
      {
        CheckBodyReadable("ReadBoolean");

        int b = readStream_.ReadByte();

        if (b == -1)
        {
          throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                         "END_BYTESMESSAGE_CWSIA0183",
                                         null,
                                         null,
                                         this,
                                         tc,
                                         null);
        }

        return (b != 0);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadBoolean()");
        }
      }
    }

    // String IBytesMessage.ReadUTF()
    private UTF8Encoding utfEncoding_ = null;

    /// <summary>
    /// Reads a 2-byte unsigned length, always in NORMAL order, then that many UTF-8 bytes. Example:
    /// 00 03 61 62 63 gives 'abc', and 00 00 gives an empty string. intEncoding_ is forced to
    /// NORMAL for the length and restored in finally, even when an exception escapes.
    /// </summary>
    public
    string
    ReadUTF()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReadUTF()");
      }

      int saveIntEncoding = intEncoding_;

      try
      {
        CheckBodyReadable("ReadUTF");

        // Force the encoding to NORMAL. We (The JMS Java client) doesn't account for the wierd little-endian UTF strings here.
        // ReadUnsignedShort should already read the short in normal (network) order.
        intEncoding_ = INT_ENCODING_NORMAL;

        using (StreamMark sm = markMgr_.StreamMark)
        {
          int length = ReadUnsignedShort();
          // The buffer is sized exactly, so a ReadBytes result other than length (fewer bytes
          // left, or -1 at the end) means the string is truncated.
          byte[] tempBuf = new byte[length];

          if (ReadBytes(tempBuf) != length)
          {
            sm.Reset();

            throw XMSErrUtils.NewException(typeof(MessageEOFException),
                                           "END_BYTESMESSAGE_CWSIA0183",
                                           null,
                                           null,
                                           this,
                                           tc,
                                           null);
          }

          if (utfEncoding_ == null)
          {
            // Created once and reused. The second argument makes invalid UTF-8 throw a
            // DecoderFallbackException, which is an ArgumentException, and the catch below turns
            // it into MessageFormatException.
            utfEncoding_ = new UTF8Encoding(false, true);
          }

          return utfEncoding_.GetString(tempBuf, 0, tempBuf.Length);
        }
      }
      catch (ArgumentException e)
      {
        throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                       "UTF8_CONV_CWSIA0184",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       null);
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "EXCEPTION_RECEIVED_CWSIA0022",
                                       new Object[] { e, "ReadUTF" },
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_40");
      }
      finally
      {
        // Restoring here covers the normal return, EOF and conversion failures alike, so later
        // numeric reads use the message's own encoding again.
        intEncoding_ = saveIntEncoding;

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReadUTF()");
        }
      }
    }

    // -------------------------------------------------------------------------
    // IBytesMessage (write methods)
    // -------------------------------------------------------------------------

    // void IBytesMessage.WriteObject(object value)
    public
    void
    WriteObject(Object value)
    {
      // Dispatches on the boxed runtime type to the matching typed writer, and a string goes
      // through WriteUTF. A null value throws ArgumentNullException before the writability check.
      // A type not listed, such as uint, sbyte or decimal, throws MessageFormatException naming
      // the type.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteObject()");
      }

      bool async = false;

      try
      {
        if (value == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "WriteObject(): value == null.");
          }

          throw new ArgumentNullException("value");
        }

        CheckBodyWriteable("WriteObject");

        if (value is Byte[])
        {
          WriteBytes((byte[]) value);

          async = true;

          return;
        }
        else if (value is Int32)
        {
          WriteInt((int) value);

          async = true;

          return;
        }
        else if (value is Byte)
        {
          WriteByte((byte) value);

          async = true;

          return;
        }
        else if (value is Int64)
        {
          WriteLong((long) value);

          async = true;

          return;
        }
        else if (value is Int16)
        {
          WriteShort((short) value);

          async = true;

          return;
        }
        else if (value is Single)
        {
          WriteFloat((float) value);

          async = true;

          return;
        }
        else if (value is Double)
        {
          WriteDouble((double) value);

          async = true;

          return;
        }
        else if (value is Char)
        {
          WriteChar((char) value);

          async = true;

          return;
        }
        else if (value is Boolean)
        {
          WriteBoolean((bool) value);

          async = true;

          return;
        }
        else if (value is String)
        {
          WriteUTF((string) value);

          async = true;

          return;
        }
        else
        {
          throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                         "BAD_OBJECT_CWSIA0185",
                                         new Object[] { value.GetType().FullName },
                                         null,
                                         this);
        }
      }
      finally
      {
        if (async)
        {
          // The cache is cleared after a successful dispatch; the typed writers also clear it, and
          // the unsupported-type path writes nothing.
          cachedBytesToString_ = null;
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteObject()");
        }
      }
    }

    // void IBytesMessage.WriteInt(int value)
    public
    void
    WriteInt(int value)
    {
      // The start offset is the stream position after the write minus 4; for example, an int
      // written after a 2-byte short is recorded at 6 - 4 = 2.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteInt()");
      }

      try
      {
        CheckBodyWriteable("WriteInt");

        writer_.Write(value);
        RecordInteger(4, writer_.BaseStream.Position - 4);

        cachedBytesToString_ = null;
      }
      catch (IOException e)
      {
        // Stream I/O failures surface as ResourceAllocationException, and a NotSupportedException
        // from the stream surfaces as XMSException; the other Write* methods map failures the same
        // way.
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_41");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_42");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteInt()");
        }
      }
    }

    // void IBytesMessage.WriteShort(short value)
    public
    void
    WriteShort(short value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteShort()");
      }

      try
      {
        // A short is recorded as a 2-byte integer, so a non-NORMAL export swaps its bytes,
        // matching ReadShort.
        CheckBodyWriteable("WriteShort");

        writer_.Write(value);
        RecordInteger(2, writer_.BaseStream.Position - 2);

        cachedBytesToString_ = null;
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_43");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_44");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteShort()");
        }
      }
    }

    // void IBytesMessage.WriteBoolean(bool value)
    public
    void
    WriteBoolean(bool value)
    {
      // Writes one byte, 1 or 0, through WriteByte, so nothing is recorded for export.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteBoolean()");
      }

      try
      {
        CheckBodyWriteable("WriteBoolean");

        WriteByte((byte) (value ? 1 : 0));
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteBoolean()");
        }
      }
    }


    // void IBytesMessage.WriteFloat(float value)
    public
    void
    WriteFloat(float value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteFloat()");
      }

      try
      {
        CheckBodyWriteable("WriteFloat");

        // The value itself is recorded, boxed as float, with its start offset; a non-NORMAL float
        // encoding at export rebuilds these 4 bytes from the value.
        writer_.Write(value);
        RecordFloat(value, writer_.BaseStream.Position - 4);

        cachedBytesToString_ = null;
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_45");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_46");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteFloat()");
        }
      }
    }

    // void IBytesMessage.WriteByte(byte value)
    public
    void
    WriteByte(byte value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteByte()");
      }

      try
      {
        CheckBodyWriteable("WriteByte");

        // Single bytes are not recorded, because they read the same in any integer encoding.
        writer_.Write(value);

        cachedBytesToString_ = null;
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_49");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_50");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteByte()");
        }
      }
    }

    // void IBytesMessage.WriteSignedByte(short value)
    public
    void
    WriteSignedByte(short value)
    {
      // Keeps only the low 8 bits: -1 writes 0xFF, and 300 writes 0x2C (300 - 256).
      WriteByte((byte) value);
    }

    // void IBytesMessage.WriteBytes(byte[] value, int offset, int length)
    public
    void
    WriteBytes(byte[] value,
               int offset,
               int length)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteBytes(byte[], int, int)");
      }

      try
      {
        CheckBodyWriteable("WriteBytes(byte[], int, int)");

        // Raw bytes are passed to the writer as given and are not recorded, so ExportBody never
        // reorders them.
        writer_.Write(value, offset, length);

        cachedBytesToString_ = null;
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_51");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_52");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteBytes(byte[], int, int)");
        }
      }
    }

    // void IBytesMessage.WriteBytes(byte[] value)
    public
    void
    WriteBytes(byte[] value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteBytes(byte[])");
      }

      try
      {
        // A null array is rejected here before the length is needed for the three-argument
        // overload.
        if (value == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "WriteBytes(byte[]): value == null.");
          }

          throw new ArgumentNullException("value");
        }

        WriteBytes(value, 0, value.Length);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteBytes(byte[])");
        }
      }
    }

    // void IBytesMessage.WriteDouble(double value)
    public
    void
    WriteDouble(double value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteDouble()");
      }

      try
      {
        CheckBodyWriteable("WriteDouble");

        // Recorded as a boxed double, so a non-NORMAL float export rebuilds 8 bytes at this
        // offset.
        writer_.Write(value);
        RecordFloat(value, writer_.BaseStream.Position - 8);

        cachedBytesToString_ = null;
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_47");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_48");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteDouble()");
        }
      }
    }

    // void IBytesMessage.WriteLong(long value)
    public
    void
    WriteLong(long value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteLong()");
      }

      try
      {
        CheckBodyWriteable("WriteLong");

        // Recorded as one 8-byte integer, so a non-NORMAL export reverses all 8 bytes, which
        // ReadLong undoes by taking the second int read as the high half.
        writer_.Write(value);
        RecordInteger(8, writer_.BaseStream.Position - 8);

        cachedBytesToString_ = null;
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_53");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_54");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteLong()");
        }
      }
    }

    // void IBytesMessage.WriteChar(char value)
    public
    void
    WriteChar(char value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteChar()");
      }

      try
      {
        CheckBodyWriteable("WriteChar");

        // A char is recorded as a 2-byte integer, matching ReadChar, which swaps its two bytes for
        // non-NORMAL encodings.
        writer_.Write(value);
        RecordInteger(2, writer_.BaseStream.Position - 2);

        cachedBytesToString_ = null;
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_55");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_56");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteChar()");
        }
      }
    }

    // void IBytesMessage.WriteUTF(string value)
    public
    void
    WriteUTF(string value)
    {
      // No offset is recorded for the string, so an export never reorders its bytes, in line with
      // ReadUTF, which always decodes with intEncoding_ forced to NORMAL. An ArgumentException
      // from the writer is reported as MessageFormatException.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "WriteUTF()");
      }

      try
      {
        CheckBodyWriteable("WriteUTF");

        writer_.Write(value);

        cachedBytesToString_ = null;
      }
      catch (ArgumentException e)
      {
        throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                       "UTF8_CONV_CWSIA0184",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       null);
      }
      catch (IOException e)
      {
        throw XMSErrUtils.NewException(typeof(ResourceAllocationException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_57");
      }
      catch (NotSupportedException e)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "WRITE_PROBLEM_CWSIA0186",
                                       null,
                                       e,
                                       this,
                                       tc,
                                       "XMS_IMPL_58");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "WriteUTF()");
        }
      }
    }
  }
}
