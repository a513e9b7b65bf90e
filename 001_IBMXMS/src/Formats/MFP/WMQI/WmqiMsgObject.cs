/*
 * Wraps a JMF-encoded header part in a fixed binary frame: a 2-byte id, a 4-byte length, a 1-byte
 * quality-of-protection value, a 2-byte JMF encoding version and an 8-byte schema id, followed by
 * the encoded header. The constructors either decode that frame from raw bytes or a buffer list,
 * or create an empty header from a schema. In both cases Initialize parses the frame and
 * InitializePart hands the remaining bytes to the JMF registry. Encode rebuilds the frame through
 * EncodeHeader. Encode, EncodedLength and Copy all call UpdateDataFields on the owning
 * MessageImpl, so Message must be set before any of them runs. The typed accessors and the map,
 * list and table helpers read and write fields of the one header part, and WmqiMsgTable holds
 * table rows as fixed-width arrays.
 */
using System;
using System.Text;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Formats;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Title:        WmqiMsgObject
  /// Description:  Represents a WMQI message object used for Wmqi formatting.
  ///               Handles decoding and encoding of WMQI headers
  /// </summary>
  internal class WmqiMsgObject
  {
    //--------------------------------------------------------------------------
    // Constructor(s)
    //--------------------------------------------------------------------------

        internal WmqiMsgObject(JMFSchema schema)
    {
      // With a non-null schema this builds a new empty header from the registry. With a null
      // schema no header part is created, which Copy relies on.
      this.Initialize(schema, null, 0, 0, null, null, 0, 0);
    }

    /// <summary>
    /// No raw bytes are given, so Initialize uses only headerSchema to build the empty header;
    /// payloadSchema shapes nothing here.
    /// </summary>
    internal WmqiMsgObject(JMFSchema headerSchema, JMFSchema payloadSchema)
    {
      this.Initialize(headerSchema, null, 0, 0,
                      payloadSchema, null, 0, 0);
    }

        /// <summary>
        /// Decodes the whole range as one frame, with no split into a payload part.
        /// </summary>
        internal WmqiMsgObject(JMFSchema schema, byte[] rawMessage,
             int offset, int length)
    {
      this.Initialize(schema, rawMessage, offset, length, null, null, 0, 0);
    }

        internal WmqiMsgObject(JMFSchema headerSchema, JMFSchema payloadSchema,
                         byte[] rawMessage, int offset, int length)
    {
      // Fails early unless the range fits in the buffer and holds at least 13 bytes (HEADER_LENGTH
      // 9 plus 4).
      if (rawMessage.Length - offset < length || length < HEADER_LENGTH + 4)
      {
        throw new MessageDecodeFailedException(
          "Invalid message buffer (buffer size too small)");
      }

      // The int read at offset + 2, plus the 6 bytes of ID and length field, gives the byte count
      // of the leading part. Any bytes in the buffer after that count are treated as the payload
      // part.
      int msgLen = 6
        + ArrayUtil.ReadInt(rawMessage, offset + 2);

      // Example: length 100 and a length field of 80 give msgLen 86, so the frame is bytes
      // offset..offset+85 and the remaining 14 bytes, starting at offset+86, are passed as the
      // payload.
      if (msgLen < length)
      {
        this.Initialize(headerSchema, rawMessage,
                        offset, msgLen, payloadSchema, rawMessage,
                        offset+msgLen, length - msgLen);
       }
       else if (payloadSchema == null)
       {
         // The frame fills or exceeds the range and no payload schema was given, so the frame
         // alone is decoded. Initialize then rejects msgLen if it runs past the buffer.
         this.Initialize(headerSchema, rawMessage,
                         offset, msgLen, null, null, 0, 0);
       }
       else
       {
         // A payload schema was given but no bytes are left for it. This is reported through FFDC
         // and thrown, and no part is initialised here.
         MessageDecodeFailedException mfe =
           new MessageDecodeFailedException();
         // The raw buffer, offset and length are attached to the FFDC record before the exception
         // is thrown.
         FFDCFilter.ProcessException(mfe, "WmqiMsgObject",
           "WmqiMsgObject#1", this,
           new Object[] { rawMessage, offset, length});
         throw mfe;
       }
    }

    /// <summary>
    /// Accepts the buffer list shape that Encode returns: buffers[0] is always the framed header,
    /// and an optional buffers[1] is the payload. Each buffer is used whole, from index 0.
    /// </summary>
    internal WmqiMsgObject(JMFSchema headerSchema, JMFSchema payloadSchema,
                         IList buffers)
    {
      if (tc.EntryEnabled)
          Tr.Debug(tc, "ctor() : <init> for restore/deserialize enter.");
      byte[] headerBuffer = (byte[])buffers[0];
      if (buffers.Count > 1)
      {
        byte[] payloadBuffer = (byte[])buffers[1];

        this.Initialize(headerSchema, headerBuffer, 0, headerBuffer.Length,
                        payloadSchema, payloadBuffer, 0, payloadBuffer.Length);
      }
      else
      {
        this.Initialize(headerSchema, headerBuffer, 0, headerBuffer.Length,
                        null, null, 0, 0);
      }
      if (tc.EntryEnabled)
          Tr.Debug(tc, "ctor() : <init> for restore/deserialize exit.");
    }



    //------------------------------------------------------------------------
    // Initializer
    //------------------------------------------------------------------------
    private void Initialize(JMFSchema headerSchema,
                            byte[] rawHeader, int hdrOffset, int hdrLength,
                            JMFSchema payloadSchema,
                            byte[] rawPayload, int payOffset, int payLength)
    {
      // Trace output is guarded by the tc flags, so these calls cost nothing when tracing is off.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Initialize() ");
      }

      if (tc.DebugEnabled)
      {
        string initParameters =
              String.Format("Params: schema = {0}, rawHeader = {1}, " +
                  "hdrOffset = {2}, hdrLength = {3}",
                  headerSchema, rawHeader, hdrOffset, hdrLength);
        Tr.Debug(tc, "Initialize() : " + initParameters);
        Tr.Debug(tc, "Decoding message from byte buffer(s)");
        // Dumps the exact header range, and the payload range if there is one, before any
        // validation runs.
        Tr.Bytes(tc, rawHeader, hdrOffset, hdrLength);
        if (rawPayload != null)
        {
            Tr.Bytes(tc, rawPayload, payOffset, payLength);
        }
      }

      // init from data
      if (rawHeader != null)
      {
        if (tc.DebugEnabled)
        {
            Tr.Debug(tc, "Initialize() : Decoding message from byte buffer");
        }
        // Only the header bytes are decoded. The payload range contributes only to originalLength_
        // and to trace output.
        originalLength_ = hdrLength + payLength;

        // Same 13-byte minimum and buffer-fit check as the four-argument constructor, repeated
        // because the other constructors reach this point without it.
        if (rawHeader.Length - hdrOffset < hdrLength
        || hdrLength < HEADER_LENGTH + 4)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Initialize() : Message buffer size too small: "
                     + rawHeader.Length);
          }
          throw new MessageDecodeFailedException(
                     "Invalid message buffer (buffer size too small)");
        }

        /* id = */ ArrayUtil.ReadShort(rawHeader, hdrOffset);
        // The 2-byte id is read and discarded, so its value is not checked on decode.
        hdrOffset += 2;

        int msgLen = ArrayUtil.ReadInt(rawHeader, hdrOffset);
        hdrOffset += 4;
        // the length field counts the bytes following it: qop (1),
        // encoding version (2), schema id (8) and the encoded header
        if (msgLen < 11 || msgLen > hdrLength - 6)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Initialize() : Invalid message length: " + msgLen);
          }
          throw new MessageDecodeFailedException(
                     "Invalid message buffer (message length out of range)");
        }
        // Turns the relative length into the absolute end of the frame. Example: hdrOffset 0,
        // hdrLength 50 and a field of 44 give hdrOffset 6 here and an end of 50. The qop is then
        // at 6, the version at 7–8 and the schema id at 9–16, so the header is decoded from 17
        // with length 33.
        msgLen += hdrOffset;
        // The byte read here replaces the default qop_ of 1 and is written back unchanged by
        // EncodeHeader.
        this.qop_ = rawHeader[hdrOffset++];

        short jmfVer = ArrayUtil.ReadShort(rawHeader, hdrOffset);
        hdrOffset += 2;

        // This id names the schema the bytes were encoded with. InitializePart uses it to find a
        // schema when none was supplied.
        long encId = ArrayUtil.ReadLong(rawHeader, hdrOffset);
        hdrOffset += 8;

        // read header
        this.headerPart_ = new JsMsgPart(
            InitializePart(headerSchema, jmfVer, encId,
                           rawHeader, hdrOffset, msgLen - hdrOffset));
      }
      // init new empty message
      else if (headerSchema != null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Creating new empty header message: Schema="
                           + DebugSchema(headerSchema));
        }
        // The registry creates a blank message for the schema. Its fields are filled later through
        // the accessors below.
        this.headerPart_ = new JsMsgPart((JMFNativePart)
                   JMFRegistryFactory.Instance.NewMessage(headerSchema));
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "Initialize() ");
      }
    }

        /// <summary>
        /// Decodes one part. The supplied schema is the access schema; when it is null, the
        /// encoding schema id is looked up in the registry and used instead. JMF failures are
        /// recorded through FFDC with the buffer range and rethrown as
        /// MessageDecodeFailedException.
        /// </summary>
        private JMFNativePart InitializePart(JMFSchema schema, short jmfVer,
                                         long encId, byte[] rawMessage,
                                         int offset, int length)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "InitializePart() ");
      }

      JMFNativePart part = null;

      try
      {
        if (schema == null)
        {
          schema = JMFRegistryFactory.Instance.Retrieve(encId);
          // An unregistered schema id cannot be decoded, so the decode stops here with the id in
          // the message.
          if (schema == null)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "Unable to retrieve message schema " + DebugId(encId));
            }
            throw new MessageDecodeFailedException("No schema registered " +
                             "for schema id " + encId);
          }
        }
        if (tc.DebugEnabled)
        {
              Tr.Debug(tc,
                       "Decoding: JMF version=" + jmfVer +
                       " encoding schema=" + encId +
                       " access schema=" + DebugId(schema.ID));
        }
        // The registry receives both the access schema and the encoding id and version read from
        // the frame.
        part = JMFRegistryFactory.Instance.Decode(schema,
                                     jmfVer, encId,
                                     rawMessage, offset, length);
      }
      catch (JMFException jfe)
      {
        FFDCFilter.ProcessException(jfe,
                                   "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.InitializePart",
                                   "XMS_MFP_50", this,
                                   new Object[] { MfpConstants.DM_BUFFER,
                                                  rawMessage, offset, length,
                                                  "decode failed"});
        throw new MessageDecodeFailedException(jfe);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "InitializePart() ");
      }
      return part;
    }

    //------------------------------------------------------------------------
    // XMS-specific package-scoped accessors
    //------------------------------------------------------------------------
    internal MessageImpl Message
    {
                // Must be set before Encode, EncodedLength or Copy, because each of them calls
                // UpdateDataFields on this message.
                set { this.theMessage_ = value; }
    }

    /// <summary>
    /// Produces a single-element list holding the whole frame. The four-argument-list constructor
    /// can decode that list again.
    /// </summary>
    internal IList Encode(Object connection)
    {
      if (tc.EntryEnabled)
      {
         Tr.Entry(tc, "Encode");
      }

      // Encode and EncodedLength both lock this object, so the message fields cannot be flushed by
      // one of them while the other is running.
      lock (this)
      {
        // A null connection is allowed. Any non-null object that is not an ICommsConnection is
        // rejected.
        if (connection != null && !(connection is ICommsConnection))
            throw new MessageDecodeFailedException("Incorrect connection object: " + connection.GetType());

        IList buffer = null;
        int msgLen = 0;
        try
        {
          // Flushes the MessageImpl's values into the header part first, so the encoded bytes
          // reflect its current state.
          theMessage_.UpdateDataFields();

          // various pointers, all relative to the buffer
          int headerLen = ((JMFMessage)this.headerPart_.jmfPart_).DMFEncodedLength;

          // The buffer is sized as 17 frame bytes plus the DMF length of the header. EncodeHeader
          // fills the first 17 bytes, and ToDMFByteArray writes the header from the returned
          // position.
          byte[] header = new byte[this.WMQIHeaderSize + headerLen];
          int headerPos = this.EncodeHeader(header, 0, header.Length);
          ((JMFMessage)this.headerPart_.jmfPart_).ToDMFByteArray (header, headerPos, headerLen);

          buffer = new ArrayList(1);
          buffer.Add (header);

        }
        catch (MessageEncodeFailedException mee)
        {
          FFDCFilter.ProcessException(mee, "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.Encode",
                                                 "XMS_MFP_46", this,
                                                 new Object[] { this.theMessage_ });
          // An encode failure keeps its original exception after being recorded. Any other
          // exception is wrapped in MessageEncodeFailedException below.
          throw;
        }
        catch (Exception e)
        {
          FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.Encode",
                                                "XMS_MFP_47", this,
                                                new Object[] { this.theMessage_ });

          throw new MessageEncodeFailedException(e);
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Encode() : Encoded a message of length "
              + msgLen);
          byte[] headerbytes = (byte[])buffer[0];
          Tr.Bytes(tc, headerbytes, 0, headerbytes.Length);
          if (buffer.Count > 1)
          {
            byte[] payloadbytes = (byte[])buffer[1];
            Tr.Bytes(tc, payloadbytes, 0, payloadbytes.Length);
          }
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Encode");
        }

        return buffer;
      }
    }


    /// <summary>
    /// Returns 17 frame bytes plus the header part's EncodedLength, after flushing the message
    /// fields as Encode does.
    /// </summary>
    internal int EncodedLength
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "EncodedLength.get_()");
        }

        int lenEncoded = 0;
        lock (this)
        {
          lenEncoded = this.WMQIHeaderSize;
          try
          {
            theMessage_.UpdateDataFields();
            // various pointers, all relative to the buffer
            lenEncoded += ((JMFMessage)this.headerPart_.jmfPart_).EncodedLength;
          }
          catch (JMFException jfe)
          {
            FFDCFilter.ProcessException(jfe,
                             "IBM.XMS.Formats.MFP.WmqiMsgObject.EncodedLength_get",
                              "XMS_MFP_48", this);
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "EncodedLength.get_(): Failed: " + jfe);
            }
            throw new MessageEncodeFailedException(jfe);
          }
       }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "EncodedLength.get_(): Returning : " + lenEncoded);
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "EncodedLength.get_()");
        }
        return lenEncoded;

    }

    }

    /// <summary>
    /// Writes the 17 fixed frame bytes at offset and returns how many were written. msgLen is the
    /// total frame length, including the header bytes that follow.
    /// </summary>
    private int EncodeHeader(byte[] buffer, int offset, int msgLen)
    {
      if (tc.EntryEnabled)
      {
         Tr.Entry(tc, "EncodeHeader");
      }
      int passedOffset = offset;

      // The length field does not count the 2-byte id or itself, hence 6.
      int sizeMinusMsgLen = 6;

      // ID
      ArrayUtil.WriteShort(buffer, offset, WmqiMsgObject.DEFAULT_WMQI_MAGIC);
      offset += 2;
      // Message size
      ArrayUtil.WriteInt(buffer, offset, msgLen - sizeMinusMsgLen);
      offset += 4;
      // Quality of Protection
      buffer[offset++] = this.qop_;

      // Header schema encoding version
      ArrayUtil.WriteShort(buffer, offset,
                           ((JMFMessage)this.HeaderPart.jmfPart_).JMFEncodingVersion);
      offset += 2;
      // Header schema ID
      ArrayUtil.WriteLong(buffer, offset,
                          this.HeaderPart.jmfPart_.JMFSchema.ID);
      offset += 8;

      if (tc.EntryEnabled)
      {
         Tr.Exit(tc, "EncodeHeader", (offset - passedOffset));
      }
      return offset - passedOffset;
    }

    /// <summary>
    /// Returns a new array holding the header message's schemata, so a caller that changes the
    /// array leaves the part's own array unchanged.
    /// </summary>
    private JMFSchema[] EncodingSchemas
    {
      get
      {
          if (tc.EntryEnabled)
          {
             Tr.Entry(tc, "EncodingSchemas.get_()");
          }
          try
          {
            JMFSchema[] src = ((JMFMessage)this.headerPart_.jmfPart_).Schemata;
            JMFSchema[] schemas = new JMFSchema[src.Length];
            Array.Copy(src, 0, schemas, 0, src.Length);
            return schemas;
          }
          catch (JMFException jfe)
          {
            FFDCFilter.ProcessException(jfe, "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.EncodingSchemas_get",
                                   "XMS_MFP_49", this);
            throw new MessageEncodeFailedException(jfe);
          }
          finally
          {
            if (tc.EntryEnabled)
            {
              Tr.Exit(tc, "EncodingSchemas.get_()");
            }
          }
      }
    }

    /// <summary>
    /// The copy carries only a copy of the header part. Its qop_ starts at the default 1,
    /// originalLength_ at 0, and its Message must be set before it is encoded.
    /// </summary>
    internal WmqiMsgObject Copy()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Copy() ");
      }

      WmqiMsgObject mo = null;
      try
      {
        // The fields are flushed and the part caches cleared first, so the copied JMF message
        // holds the current values.
        theMessage_.UpdateDataFields();
        theMessage_.ClearPartCaches();
        // The null schema and null bytes make Initialize create no header part, which is then set
        // to the copied JMF message.
        mo = new WmqiMsgObject((JMFSchema)null, null, 0, 0);
        mo.headerPart_ =
          new JsMsgPart((JMFNativePart)((JMFMessage)this.headerPart_.jmfPart_).Copy());
      }
      catch (MessageDecodeFailedException mde)
      {
        FFDCFilter.ProcessException(mde, "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.Copy",
                                   "XMS_MFP_45", this);
        throw new MessageCopyFailedException(mde);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "Copy() ");
      }
      return mo;

    }


    /// <summary>
    /// Set only when decoding from bytes, to the header length plus the payload length. It stays 0
    /// for messages built from a schema or by Copy.
    /// </summary>
    internal int OriginalLength
    {
      get { return this.originalLength_; }
    }


    internal JsMsgPart HeaderPart
    {
      get { return this.headerPart_; }
    }

    //------------------------------------------------------------------------
    // Package-scoped accessors that bridge the revised Primitive-Arch
    // accessors with the prev. Primitive accessor style expected by the
    // WMQI transport code
    //------------------------------------------------------------------------
    internal void SetField(int accessor, Object value)
    {
      // Each typed accessor below delegates straight to the header part; accessor is a JMF field
      // index.
      headerPart_.SetField(accessor, value);
    }

    internal Object GetField(int accessor)
    {
      return headerPart_.GetField(accessor);
    }

    internal void SetIntField(int accessor, int value)
    {
      headerPart_.SetIntField(accessor, value);
    }

    internal int GetIntField(int accessor)
    {
      return headerPart_.GetIntField(accessor);
    }

    internal void SetLongField(int accessor, long value)
    {
      headerPart_.SetLongField(accessor, value);
    }

    internal long GetLongField(int accessor)
    {
      return headerPart_.GetLongField(accessor);
    }

    internal void SetBooleanField(int accessor, bool value)
    {
      headerPart_.SetBooleanField(accessor, value);
    }

    internal bool GetBooleanField(int accessor)
    {
      return headerPart_.GetBooleanField(accessor);
    }

    internal void SetChoiceField(int accessor, int variant)
    {
      headerPart_.SetChoiceField(accessor, variant);
    }

    internal int GetChoiceField(int accessor)
    {
      return headerPart_.GetChoiceField(accessor);
    }

    internal void SetPart(int accessor, JMFSchema schema)
    {
      headerPart_.SetPart(accessor, schema);
    }

    internal JsMsgPart GetPart(int accessor, JMFSchema schema)
    {
      // A missing part is recorded through FFDC, but null is still returned to the caller.
      JsMsgPart part = headerPart_.GetPart(accessor, schema);
      if (part == null)
      {
        FFDCFilter.ProcessException(new MessageDecodeFailedException(),
                                   "IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject.GetPart",
                                   "XMS_MFP_52", this,
                                   new Object[] {MfpConstants.DM_MESSAGE, null, theMessage_});
      }
      return part;
    }

    //------------------------------------------------------------------
    // Revision-specific helper methods
    //------------------------------------------------------------------

    internal JsMsgMap CreateMsgMapFromTable(IList map,
                                AnySimpleType simpleTypeAccessor,
                                int nameAccessor, int valueAccessor)
    {
      // Each row is a JMFMessage holding the name under nameAccessor and a type choice under
      // valueAccessor. ChoiceToAccessor turns that choice into the accessor that holds the actual
      // value. A null list yields an empty map.
      IList keys = new ArrayList();
      IList values = new ArrayList();
      int count = (map == null) ? 0 : map.Count;
      for (int i = 0; i < count; i++)
      {
        JMFMessage entry = (JMFMessage)map[i];
        Object keyObj = entry.GetValue(nameAccessor);
        int typeChoice = (int)entry.GetValue(valueAccessor);
        Object valObj = entry.GetValue(
            simpleTypeAccessor.ChoiceToAccessor(typeChoice));
        keys.Add(keyObj);
        values.Add(valObj);
      }
      return new JsMsgMap(keys, values);
    }

    internal JsMsgMap CreateMsgMapFromTable(IList map,
                                            int nameAccessor,
                                            int valueAccessor)
    {
      // Same as the overload above, except the value is read directly from valueAccessor with no
      // type choice.
      IList keys = new ArrayList();
      IList values = new ArrayList();
      int count = (map == null) ? 0 : map.Count;
      for (int i = 0; i < count; i++)
      {
        JMFMessage entry = (JMFMessage)map[i];
        Object keyObj = entry.GetValue(nameAccessor);
        Object valObj = entry.GetValue(valueAccessor);
        keys.Add(keyObj);
        values.Add(valObj);
      }
      return new JsMsgMap(keys, values);
    }

        internal void SetSimpleTypeMapField(JsMsgMap map,
                                      AnySimpleType simpleTypeAccessor,
                                      int accessor, int nameAccessor)
    {
          // Setting a list of MISSING placeholders sizes the field to one row per entry. The code
          // then reads the field back and expects each slot to be a JMFMessage row it can fill.
          ArrayList tmp = new ArrayList();
      for (int i=0; i<map.Count; i++)
      {
        tmp.Add(Formats.JMF.JMFList_Fields.MISSING);
      }
      this.SetField(accessor,tmp);

      IList thisMap = (IList)this.GetField(accessor);
      int index = 0;
      // Keys are written in the order the map enumerates them, one row each, matched to rows by
      // position.
      foreach (string key in map.Keys)
      {
        JMFMessage keyVal = (JMFMessage)thisMap[index++];
        Object val = map[key];

        keyVal.SetValue(nameAccessor, key);
        // A WmqiNullObject stores null under the accessor for its ClassType, so the entry keeps
        // its type even though it has no value.
        if (val is WmqiNullObject)
          keyVal.SetValue(simpleTypeAccessor.GetAccessor(((WmqiNullObject)val).ClassType), null);
        else
          keyVal.SetValue(simpleTypeAccessor.GetAccessor(val), val);
      }
    }

    internal void SetMapField(JsMsgMap map,
                              int accessor, int nameAccessor, int valueAccessor)
    {
      // A null map is treated as empty, which sets the field to an empty list.
      int length = (map != null) ? map.Count : 0;

      ArrayList tmp = new ArrayList();
      for (int i=0; i<length; i++)
      {
        tmp.Add(JMFList_Fields.MISSING);
      }
      this.SetField(accessor, tmp);

      IList thisMap = (IList)this.GetField(accessor);
      if (length > 0)
      {
        int index = 0;
        foreach (string key in map.Keys)
        {
          Object val = map[key];
          JMFMessage keyVal = (JMFMessage)thisMap[index++];
          keyVal.SetValue(nameAccessor, key);
          keyVal.SetValue(valueAccessor, val);
        }
      }
    }

    internal JsMsgList CreateMsgListFromTable(IList list,
                                AnySimpleType simpleTypeAccessor,
                                int valueAccessor)
    {
      // Each row's type choice selects the accessor for its value, as in the typed map reader. A
      // null list yields an empty list.
      IList values = new ArrayList();
      int count = (list == null) ? 0 : list.Count;
      for (int i = 0; i < count; i++)
      {
        JMFMessage entry = (JMFMessage)list[i];
        int typeChoice = (int)entry.GetValue(valueAccessor);
        Object valObj = entry.GetValue(
            simpleTypeAccessor.ChoiceToAccessor(typeChoice));
        values.Add(valObj);
      }
      return new JsMsgList(values);
    }

    internal void SetSimpleTypeListField(JsMsgList msgList,
                                     AnySimpleType simpleTypeAccessor,
                                     int accessor)
    {
      // Uses the same placeholder-then-read-back pattern as the map writers. Each value is stored
      // under the accessor that GetAccessor picks for its runtime type.
      ArrayList tmp = new ArrayList();
      for (int i=0; i < msgList.Count; i++)
      {
        tmp.Add(Formats.JMF.JMFList_Fields.MISSING);
      }
      this.SetField(accessor, tmp);
      IList thisMsgList = (IList)this.GetField(accessor);
      for (int i=0; i< msgList.Count; i++)
      {
        JMFMessage listEntry = (JMFMessage)thisMsgList[i];
        Object listVal = msgList[i];
        listEntry.SetValue(simpleTypeAccessor.GetAccessor(listVal),
                           listVal);
      }
    }

    /// <summary>
    /// Each row becomes an Object[] with one cell per subaccessor, in the given order, so the
    /// table's column count equals subaccessors.Length.
    /// </summary>
    internal WmqiMsgTable GetTableField(int accessor, params int[] subaccessors)
    {
      IList rows = (IList)this.GetField(accessor);
      ArrayList table = new ArrayList();
      int numCols = subaccessors.Length;
      for (int i = 0; i < rows.Count; i++)
      {
        JMFMessage rowEntry = (JMFMessage)rows[i];
        Object[] rowItems = new Object[numCols];
        for (int j = 0; j < numCols; j++)
        {
          rowItems[j] = rowEntry.GetValue(subaccessors[j]);
        }
        table.Add(rowItems);
      }
      return new WmqiMsgTable(table, numCols);
    }

    internal void SetTableField(IWmqiTable msgTable, int accessor,
                                params int[] subaccessors)
    {
      // A null table clears the field by setting it to null, rather than storing an empty list.
      if (msgTable == null)
      {
        this.SetField(accessor, null);
      }
      else
      {
        ArrayList rows = new ArrayList();
        for (int i=0; i<msgTable.Count; i++)
        {
          rows.Add(JMFList_Fields.MISSING);
        }
        this.SetField(accessor, rows);

        // Cell [i, j] is written to subaccessors[j] of row i. Columns beyond subaccessors.Length
        // are not read.
        IList rowsFromMessage = (IList)this.GetField(accessor);
        for (int i = 0; i < msgTable.Count; i++)
        {
          JMFMessage currentRow = (JMFMessage)rowsFromMessage[i];
          for (int j = 0; j < subaccessors.Length; j++)
          {
            Object currentItem = msgTable[i,j];
            currentRow.SetValue(subaccessors[j], currentItem);
          }
        }
      }
    }

    //------------------------------------------------------------------------
    // QOP access
    //------------------------------------------------------------------------
    public byte Qop
    {
      // Defaults to 1. The value is written as the single qop byte of the frame.
      get { return this.qop_; }
      set { this.qop_ = value; }
    }

    //------------------------------------------------------------------------
    // Debug
    //------------------------------------------------------------------------

    private string DebugMsg()
    {
      // Renders the header message with JSFormatter for trace output.
      return (new StringBuilder(JSFormatter.Format((JMFMessage)this.headerPart_.jmfPart_))).ToString();
    }

    private string DebugMsgPart(JsMsgPart msgPart)
    {
      return JSFormatter.Format((JMFMessage)msgPart.jmfPart_);
    }

    private string DebugSchema(JMFSchema schema)
    {
      if (schema != null)
      {
        // Shows the schema name followed by its id in hex, or "<null>" when no schema is given.
        return schema.Name + "(" + DebugId(schema.ID) + ")";
      }
      else
      {
        return "<null>";
      }
    }

    private string DebugId(long id)
    {
      // Writes the id into 8 bytes and renders them with HexString.BinToHex.
      byte[] idBytes = new byte[8];
      ArrayUtil.WriteLong(idBytes, 0, id);
      StringBuilder idStr = new StringBuilder();
      HexString.BinToHex(idBytes, 0, idBytes.Length, idStr);
      return idStr.ToString();
    }

    /// <summary>
    /// Every trace call in the class is guarded by this component's EntryEnabled or DebugEnabled
    /// flag.
    /// </summary>
    private static readonly TraceComponent tc
        = Tr.Register(typeof(WmqiMsgObject), "XmsFormats",
                           "amqmxmsstd.NLS.CWSIFMessages");

    //------------------------------------------------------------------------
    // Constants
    //------------------------------------------------------------------------
    public const short DEFAULT_WMQI_MAGIC = -13647;

    /// <summary>
    /// isZos is a local set to 0, so the 8 bytes are always added and the size is 17. That matches
    /// the 2 + 4 + 1 + 2 + 8 bytes EncodeHeader writes.
    /// </summary>
    private int WMQIHeaderSize
    {
      get
      {
        int size = WmqiMsgObject.HEADER_LENGTH;
        int isZos = 0;
        if (isZos < 1)
            size += 8;
        return size;
      }
    }

    /// <summary>
    /// Used as the 9-byte base of WMQIHeaderSize and, plus 4, as the 13-byte minimum buffer length.
    /// </summary>
    private static readonly int HEADER_LENGTH = 9;

    //------------------------------------------------------------------------
    // Instance variables
    //------------------------------------------------------------------------
    protected MessageImpl theMessage_;

    /// <summary>
    /// Holds 0 unless Initialize decoded raw bytes.
    /// </summary>
    protected int originalLength_;
    /// <summary>
    /// Stays null until Initialize builds it from bytes or a schema, or Copy assigns it. Every
    /// field accessor dereferences it.
    /// </summary>
    private JsMsgPart headerPart_;

    private byte qop_ = 1;
  }

  // internal table methods for rows x columns
  internal class WmqiMsgTable : JsMsgList, IWmqiTable
  {
    /// <summary>
    /// Every row stored in the list must be an array of exactly this many elements.
    /// </summary>
    private int numColumns;

    internal WmqiMsgTable(IList originalList, int numColumns) : base(originalList)
    {
      this.numColumns = numColumns;
    }

    protected Object GetListValue(int index, int subIndex)
    {
      // Reads cell subIndex of row index, which is stored as an Array.
      return ((Array)this[index]).GetValue(subIndex);
    }

    protected void SetListValue(int index, int subIndex, Object value)
    {
      // Changes the row array in place and then stores the row again through the two-argument
      // SetListValue, so the list itself records a write.
      Array subTable = (Array)this[index];
      subTable.SetValue(value, subIndex);
      this.SetListValue(index, subTable);
    }

    public Object this[int i, int j]
    {
      get { return this.GetListValue(i, j); }
      set { this.SetListValue(i, j, value); }
    }

    protected override int AddValueToList(Object value)
    {
      // Rejects anything that is not an Array of numColumns elements with ArgumentException, so a
      // table never holds a ragged row.
      if (value is Array && ((Array)value).Length == numColumns)
        return base.AddValueToList(value);
      else
        throw new ArgumentException();
    }

    public override void Insert(int index, Object value)
    {
      // Applies the same row-shape rule to positional inserts.
      if (value is Array && ((Array)value).Length == numColumns)
        base.Insert(index, value);
      else
        throw new ArgumentException();
    }

    public void InsertRow(int index, params Object[] values)
    {
      // The params array itself becomes the stored row. Example: with 3 columns, InsertRow(0, a,
      // b, c) inserts the row [a, b, c], and two values throw.
      Array vals = (Array)values;
      if (vals.Length == numColumns)
        base.Insert(index, vals);
      else
        throw new ArgumentException();
    }

    public int AddRow(params Object[] values)
    {
       Array vals = (Array)values;
       // Returns whatever base AddValueToList returns for the new row.
       if (vals.Length == numColumns)
         return base.AddValueToList(vals);
        else
          throw new ArgumentException();
    }
  }
}
