/*
 * Holds a message as one or two JMF parts, a header and an optional payload, and converts them to
 * and from the wire layout. That layout is a 20-byte id block (the header's JMF version and
 * encoding schema id, then the payload's, zero-filled when absent), a 4-byte header encoding
 * length, the header encoding, then the payload encoding. The constructors split a raw buffer or
 * buffer list and pass the pieces to Initialize, which reads the id block and decodes each part
 * through InitializePart; they can also create empty parts from schemas. Encode and EncodedLength
 * lock on the object and call back into the owning MessageImpl, set through Message, so its
 * pending data is written into the parts first. Copy clones both parts, and the typed field
 * accessors all act on the header part only.
 */
using IBM.XMS;
using System;
using System.Collections;
using System.Text;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Util;
using IBM.XMS.Formats;

namespace IBM.XMS.Formats.MFP.SIB
{
    internal class JsMsgObject
    {
        /// <summary>
        /// Trace registration shared by all instances; the trace calls below sit behind the
        /// matching enabled flag, so their strings are only built when tracing is on.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(JsMsgObject), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        /// <summary>
        /// Owning message, set through the Message setter; Encode, EncodedLength and Copy call its
        /// UpdateDataFields, so it has to be set before any of them runs.
        /// </summary>
        protected MessageImpl theMessage_;

        /// <summary>
        /// Sum of the header and payload byte counts handed to Initialize when decoding, counting
        /// the header buffer's id block and length field; stays 0 for objects built from schemas or
        /// by Copy.
        /// </summary>
        protected int originalLength_;

        /// <summary>
        /// Header JMF part; the Get/Set field accessors and GetPart/SetPart all go through it.
        /// </summary>
        private JsMsgPart headerPart_;

        /// <summary>
        /// Optional payload JMF part; null for a header-only message, and the encode, length and
        /// copy paths check for that before using it.
        /// </summary>
        private JsMsgPart payloadPart_;

        /// <summary>
        /// Size of the id block that opens the header buffer: a 2-byte JMF version and an 8-byte
        /// encoding schema id for the header, then the same 10 bytes for the payload.
        /// </summary>
        private static readonly int IDS_LENGTH = 20;

        /// <summary>
        /// Builds an empty header part from the schema and no payload; a null schema leaves both
        /// parts null.
        /// </summary>
        internal JsMsgObject(JMFSchema schema)
        {
            Initialize(schema, null, 0, 0, null, null, 0, 0, null);
        }

        /// <summary>
        /// Builds empty header and payload parts from the two schemas; a null payload schema gives
        /// a header-only message.
        /// </summary>
        internal JsMsgObject(JMFSchema headerSchema, JMFSchema payloadSchema)
        {
            Initialize(headerSchema, null, 0, 0, payloadSchema, null, 0, 0, null);
        }

        /// <summary>
        /// Decodes a header-only message from length bytes at offset; with a null schema and null
        /// buffer, as Copy passes, nothing is decoded and both parts stay null for the caller to
        /// fill.
        /// </summary>
        internal JsMsgObject(JMFSchema schema, byte[] rawMessage, int offset, int length)
        {
            Initialize(schema, rawMessage, offset, length, null, null, 0, 0, null);
        }

        internal JsMsgObject(JMFSchema headerSchema, JMFSchema payloadSchema,
                             byte[] rawMessage, int offset, int length)
            : this(headerSchema, payloadSchema, rawMessage, offset, length, null)
        {
        }

        /// <summary>
        /// Splits one contiguous buffer: the int after the id block is the header encoding length,
        /// so the header takes 24 plus that many bytes and anything after it is the payload. For
        /// example, length 100 with 40 stored at offset+20 gives a 64-byte header and a 36-byte
        /// payload starting at offset+64.
        /// </summary>
        internal JsMsgObject(JMFSchema headerSchema, JMFSchema payloadSchema,
                             byte[] rawMessage, int offset, int length, ICommsConnection conn)
        {
            // The buffer must hold length bytes past offset, and length must cover at least the id
            // block plus the 4-byte header length field.
            if (rawMessage.Length - offset < length || length < IDS_LENGTH + 4)
            {
                throw new MessageDecodeFailedException(
                "Invalid message buffer (buffer size too small)");
            }

            int headerLength = IDS_LENGTH + 4 + ArrayUtil.ReadInt(rawMessage,
                                                                    offset + IDS_LENGTH);

            // Bytes left after the header are decoded as the payload, using the payload schema and
            // the connection.
            if (headerLength < length)
            {
                Initialize(headerSchema, rawMessage, offset, headerLength,
                           payloadSchema, rawMessage, offset + headerLength,
                           length - headerLength, conn);
            }
            else
            {
                // Doesn't seem to have any payload
                if (payloadSchema == null)
                {
                    Initialize(headerSchema, rawMessage, offset, headerLength,
                               null, null, 0, 0, conn);
                }
                else
                {
                    // A payload schema was given but the buffer ends at or before the end of the
                    // header, so the failure is recorded with the buffer and decoding stops.
                    MessageDecodeFailedException e = new MessageDecodeFailedException();
                    FFDCFilter.ProcessException(e,
                                                "IBM.XMS.Formats.MFP.Impl.JsMsgObject.JsMsgObject",
                                                 "XMS_MFP_55", this, rawMessage,
                                                 offset, length);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Rebuilds a message from the list Encode returns: element 0 is the header buffer with its
        /// id block and length field, and element 1, when present, is the bare payload encoding.
        /// </summary>
        internal JsMsgObject(JMFSchema headerSchema, JMFSchema payloadSchema,
                             IList buffers)
        {

            if (tc.EntryEnabled)
                Tr.Debug(tc, "ctor() : <init> for restore/deserialize enter.");

            var headerBytes = (byte[])buffers[0];

            if (buffers.Count > 1)
            {
                // We have both header and payload
                var payloadBytes = (byte[])buffers[1];

                Initialize(headerSchema, headerBytes, 0, headerBytes.Length,
                           payloadSchema, payloadBytes, 0, payloadBytes.Length, null);
            }
            else
            {
                Initialize(headerSchema, headerBytes, 0, headerBytes.Length,
                           null, null, 0, 0, null);
            }

            if (tc.EntryEnabled)
                Tr.Debug(tc, "ctor() : <init> for restore/deserialize exit.");

        }

        /// <summary>
        /// Either decodes the header buffer and optional payload buffer, or, when rawHeader is null
        /// and headerSchema is set, creates new empty parts; with both null it leaves both parts
        /// null. The payload's JMF version and encoding schema id come from the header buffer's id
        /// block, not from the payload buffer itself.
        /// </summary>
        private void Initialize(JMFSchema headerSchema, byte[] rawHeader, int hdrOffset, int hdrLength,
                                JMFSchema payloadSchema, byte[] rawPayload, int payOffset, int payLength,
                                ICommsConnection conn)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Initialize() ");

            if (tc.DebugEnabled)
            {
                String s = String.Format("Params: schema = {0}, rawHeader = {1}," +
                                          " hdrOffset = {2}, hdrLength = {3}",
                                          headerSchema, rawHeader, hdrOffset, hdrLength);
                Tr.Debug(tc, "Initialize() : " + s);
                Tr.Debug(tc, "Decoding message from byte buffer(s)");
                Tr.Bytes(tc, rawHeader, hdrOffset, hdrLength);

                if (rawPayload != null)
                {
                    Tr.Bytes(tc, rawPayload, payOffset, payLength);
                }
            }

            if (rawHeader != null)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Initialize() : Decoding message from byte buffer");
                }

                originalLength_ = hdrLength + payLength;

                /* Check if buffer is of sufficient length */
                if (rawHeader.Length - hdrOffset < hdrLength || hdrLength < IDS_LENGTH + 4)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Initialize() : Message buffer size too small: " +
                                                                  rawHeader.Length);
                    }
                    throw new MessageDecodeFailedException(
                    "Invalid message buffer (buffer size too small)");
                }

                /* Read ids */
                short headerJmfVer = ArrayUtil.ReadShort(rawHeader, hdrOffset);
                // Each read advances hdrOffset by the field width, 2 for a version and 8 for a
                // schema id, so the header length field is read at start+20 and the header
                // encoding starts at start+24.
                hdrOffset += 2;
                long headerEncId = ArrayUtil.ReadLong(rawHeader, hdrOffset);
                hdrOffset += 8;

                short payloadJmfVer = ArrayUtil.ReadShort(rawHeader, hdrOffset);
                hdrOffset += 2;
                long payloadEncId = ArrayUtil.ReadLong(rawHeader, hdrOffset);
                hdrOffset += 8;

                /* Read the length of the header encoding */
                int headerPartLength = ArrayUtil.ReadInt(rawHeader, hdrOffset);
                // The header is decoded for the length stored in the buffer, not for hdrLength;
                // the size check above only ensures hdrLength covers the id block and length
                // field.
                hdrOffset += 4;

                /* Construct JSMsgParts */
                headerPart_ = new JsMsgPart(InitializePart(headerSchema,
                                                           headerJmfVer,
                                                           headerEncId,
                                                           rawHeader, hdrOffset,
                                                           headerPartLength,
                                                           conn));

                try
                {
                    // The payload is decoded only when payload bytes were supplied; a zero
                    // payLength leaves payloadPart_ null even though the id block was read.
                    if (payLength > 0)
                    {
                        payloadPart_ = new JsMsgPart(InitializePart(payloadSchema,
                                                                    payloadJmfVer,
                                                                    payloadEncId,
                                                                    rawPayload, payOffset,
                                                                    payLength,
                                                                    conn));
                    }
                }
                catch (MessageDecodeFailedException)
                {
                    // don't FFDC any more as we have FFDC'd already
                    throw;
                }
            }
            else if (headerSchema != null)
            {
                // Created from scratch, just set up the schemas
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc,
                                  "Creating new empty header message: Schema=" +
                                  DebugSchema(headerSchema));
                }

                // The registry creates an empty message for the schema, and the cast requires it
                // to be a JMFNativePart.
                headerPart_ = new JsMsgPart((JMFNativePart)JMFRegistryFactory.Instance.NewMessage(headerSchema));

                if (payloadSchema != null)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc,
                                      "Creating new empty payload: Schema=" +
                                      DebugSchema(payloadSchema));
                    }

                    payloadPart_ = new JsMsgPart((JMFNativePart)JMFRegistryFactory.Instance.NewMessage(payloadSchema));
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Initialize() ");
        }

        /// <summary>
        /// Decodes one part. The access schema is the one passed in or, if that is null, the
        /// registered schema for encId. With a connection, schemas the local registry lacks are
        /// fetched synchronously from the peer before decoding, and a JMFException from decoding is
        /// recorded and rethrown as MessageDecodeFailedException.
        /// </summary>
        private JMFNativePart InitializePart(JMFSchema schema,
                                          short jmfVer,
                                          long encId,
                                          byte[] rawMessage, int offset, int length,
                                          ICommsConnection conn)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "InitializePart() ");
            JMFNativePart jmfPart = null;
            try
            {
                if (schema == null)
                    schema = JMFRegistryFactory.Instance.Retrieve(encId);

                // Without a connection no schemas are requested and no null-schema check is made
                // before Decode.
                if (conn != null)
                {
                    // Check whether there any schemata the connection hasn't seen
                    long[] missing = JMFRegistryFactory.Instance.CheckSchemata(jmfVer, rawMessage, offset);

                    // See if we have to fetch anything
                    byte[] reply = null;
                    int pos = 0;
                    if (schema == null)
                    {
                        // Asking for encoding schema
                        reply = new byte[(missing.Length + 1) * 8];
                        // Request layout is 8 bytes per id, encId first when the part schema is
                        // unknown, then each missing embedded id; an unknown part schema with two
                        // missing embedded schemas gives a 24-byte request.
                        ArrayUtil.WriteLong(reply, pos, encId);
                        pos += 8;
                    }
                    else if (missing.Length != 0)
                    {
                        // Asking for embedded schemata
                        reply = new byte[missing.Length * 8];
                    }

                    // Add any embedded missing schemas
                    for (int i = 0; i < missing.Length; i++)
                    {
                        // pos starts at 8 when encId was written and at 0 otherwise, so the
                        // missing ids follow it.
                        ArrayUtil.WriteLong(reply, pos, missing[i]);
                        pos += 8;
                    }

                    // reply is null only when the part schema is known and no embedded schema is
                    // missing, and then no request is made.
                    if (reply != null)
                    {
                        // Have to do this synchronously now
                        // Can't guarantee there'll be a free thread waiting to receive async
                        byte[] schemaDataBuf = null;
                        try
                        {
                            schemaDataBuf = conn.RequestMFPSchemata(reply);
                        }
                        catch (SIException e)
                        {
                            // A failed request is recorded with the buffer and surfaces as a
                            // decode failure, not as the SIException.
                            FFDCFilter.ProcessException(e,
                                                        "IBM.XMS.Formats.MFP.SIB.JsMsgObject.InitializePart",
                                                         "XMS_MFP_57",
                                                         MfpConstants.DM_BUFFER,
                                                         rawMessage, offset, length);
                            throw new MessageDecodeFailedException(e);
                        }

                        // Register any schemata we received
                        if (schemaDataBuf != null)
                        {
                            // The received schemas are registered for this connection, so the
                            // lookup below can find the part schema.
                            SchemaManager.Instance.ReceiveSchemas(conn, schemaDataBuf);
                        }

                        // Only when the part schema itself was requested is it looked up again
                        // after registration.
                        if (schema == null)
                            schema = JMFRegistryFactory.Instance.Retrieve(encId);
                    }

                    // Still unknown after the fetch, so the part cannot be decoded.
                    if (schema == null)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Unable to retrieve message schema " + DebugId(encId));
                        }

                        throw new MessageDecodeFailedException("No schema registered for schema id " + encId);
                    }
                }

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Decoding: JMF version=" + jmfVer +
                                  " encoding schema=" + encId +
                                  " access schema=" + DebugId(schema.ID));
                }

                // schema is the access schema and encId the encoding schema; length bytes are read
                // starting at offset.
                jmfPart = JMFRegistryFactory.Instance.Decode(schema, jmfVer, encId,
                                                                   rawMessage, offset, length);
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.SIB.JsMsgObject.InitializePart",
                                             "XMS_MFP_23", this,
                                             MfpConstants.DM_BUFFER,
                                             rawMessage, offset, length, "decode failed");
                throw new MessageDecodeFailedException(e);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "InitializePart() ");

            return jmfPart;
        }

        /// <summary>
        /// Assigned by MessageImpl's Jmo setter, so each object points back to the message that
        /// owns it.
        /// </summary>
        internal MessageImpl Message
        {
            set
            {
                theMessage_ = value;
            }
        }

        /// <summary>
        /// Produces the wire form as a list of byte arrays, the same shape the IList constructor
        /// reads back. Element 0 holds the id block, header length and header encoding; element 1,
        /// present only with a payload, is the bare payload encoding. A non-null connection that is
        /// not an ICommsConnection is rejected, and with an ICommsConnection the parts' schemata
        /// are sent to it first.
        /// </summary>
        internal IList Encode(Object connection)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Encode");

            // Encode and EncodedLength both lock this object, so the two cannot run at once on the
            // same message.
            lock (this)
            {

                ICommsConnection conn = null;

                // We are not prepared to cope with foreign connections
                if (connection != null)
                {
                    conn = connection as ICommsConnection;

                    if (conn == null)
                    {
                        throw new MessageDecodeFailedException(
                        "Incorrect connection object: " + connection.GetType());
                    }
                }

                IList buffers = null;
                int msgLength = 0;

                try
                {
                    // Writes the owning message's pending data into the JMF parts first, so the
                    // lengths and bytes below reflect it.
                    theMessage_.UpdateDataFields();

                    // SIB0157: Check whether any schemata need to be sent
                    if (conn != null)
                    {
                        // The connection knows which schemata it hasn't already sent
                        AbstractSchemaManager sm = AbstractSchemaManager.GetSchemaManager(ConnectionType.WPM);
                        // Schemata go to the peer before any message bytes are built; the
                        // payload's are sent only when a payload exists.
                        sm.SendSchemas(conn, ((JMFMessage)headerPart_.jmfPart_).Schemata);

                        if (payloadPart_ != null)
                            sm.SendSchemas(conn, ((JMFMessage)payloadPart_.jmfPart_).Schemata);
                    }

                    // Sized exactly as 20 id bytes, 4 for the header length and the header
                    // encoding; a 40-byte header encoding gives 64 bytes.
                    var jsMsg = new byte[IDS_LENGTH + 4 + ((JMFMessage)headerPart_.jmfPart_).EncodedLength];

                    // EncodeIds always writes 20 bytes, so hdrLength is the offset of the header
                    // length field.
                    int hdrLength = EncodeIds(jsMsg, 0);

                    // The header length prefix and encoding fill the rest of jsMsg, so the
                    // returned count is not needed here.
                    EncodePart(headerPart_, true, jsMsg, hdrLength);

                    if (payloadPart_ != null)
                    {
                        // The payload is encoded into its own exactly sized array, separate from
                        // the header buffer.
                        byte[] payload = EncodePart(payloadPart_);

                        buffers = new ArrayList(2);
                        buffers.Add(jsMsg);
                        buffers.Add(payload);
                    }
                    else
                    {
                        buffers = new ArrayList(1);
                        buffers.Add(jsMsg);
                    }
                }
                catch (MessageEncodeFailedException e)
                {
                    // Failures already of the encode type are recorded and rethrown unchanged; any
                    // other exception is wrapped below.
                    FFDCFilter.ProcessException(e,
                                                "IBM.XMS.Formats.MFP.SIB.JsMsgObject.Encode",
                                                 "XMS_MFP_15",
                                                 this,
                                                 theMessage_);
                    throw;
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(e,
                                                "IBM.XMS.Formats.MFP.SIB.JsMsgObject.Encode",
                                                 "XMS_MFP_16",
                                                 this,
                                                 headerPart_.jmfPart_,
                                                 theMessage_);

                    throw new MessageEncodeFailedException(e);
                }

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Encode() : Encoded a message of length " + msgLength);

                    var buffer = (byte[])buffers[0];
                    Tr.Bytes(tc, buffer, 0, buffer.Length);
                    if (buffers.Count > 1)
                    {
                        var buffer2 = (byte[])buffers[1];
                        Tr.Bytes(tc, buffer2, 0, buffer2.Length);
                    }
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Encode");

                return buffers;
            }
        }

        /// <summary>
        /// Total bytes Encode produces across both buffers: 24 for the id block and header length
        /// field plus the header and payload encodings, so a 40-byte header and a 100-byte payload
        /// give 164. It calls UpdateDataFields first, so pending message data is counted.
        /// </summary>
        internal int EncodedLength
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "EncodedLength.get_()");

                int length = 0;

                lock (this)
                {
                    // 4 bytes for jmf versions, 16 bytes for encoding schema ids
                    length = IDS_LENGTH;

                    // 4 for total payload length
                    length += 4;

                    try
                    {
                        // Without this flush the lengths would not include data the owning message
                        // has not yet written into the parts.
                        theMessage_.UpdateDataFields();

                        length += ((JMFMessage)headerPart_.jmfPart_).EncodedLength;
                        if (payloadPart_ != null)
                            length += ((JMFMessage)payloadPart_.jmfPart_).EncodedLength;
                    }
                    catch (JMFException e)
                    {
                        FFDCFilter.ProcessException(e,
                                                    "IBM.XMS.Formats.MFP.SIB.JsMsgObject.EncodedLength_get",
                                                     "XMS_MFP_17",
                                                     this,
                                                     new Object[]{MfpConstants.DM_MESSAGE,
                                                                                headerPart_.jmfPart_,
                                                                                theMessage_},
                                                     new Object[]{MfpConstants.DM_MESSAGE,
                                                                                payloadPart_.jmfPart_,
                                                                                theMessage_});

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "EncodedLength.get_(): Failed: " + e);
                        }

                        throw new MessageEncodeFailedException(e);
                    }
                }

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "EncodedLength.get_(): Returning : " + length);
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "EncodedLength.get_()");

                return length;
            }
        }

        /// <summary>
        /// Writes the 20-byte id block at offset and returns its size, which is 20 in both
        /// branches.
        /// </summary>
        private int EncodeIds(byte[] buffer, int offset)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "EncodeIds");

            int pos = offset;

            // Put jmfEncodingVersion
            ArrayUtil.WriteShort(buffer, pos, ((JMFMessage)headerPart_.jmfPart_).JMFEncodingVersion);
            pos += 2;
            // Put encoding schema id
            ArrayUtil.WriteLong(buffer, pos, headerPart_.jmfPart_.EncodingSchema.ID);
            pos += 8;

            // Put ids of payload
            if (payloadPart_ != null)
            {
                ArrayUtil.WriteShort(buffer, pos, ((JMFMessage)payloadPart_.jmfPart_).JMFEncodingVersion);
                pos += 2;
                // Put encoding schema id
                ArrayUtil.WriteLong(buffer, pos, payloadPart_.jmfPart_.EncodingSchema.ID);
                pos += 8;
            }
            else
            {
                // A missing payload is written as a zero version and a zero schema id; Initialize
                // reads these but uses the payload ids only when payload bytes are present.
                ArrayUtil.WriteShort(buffer, pos, 0);
                pos += 2;
                ArrayUtil.WriteLong(buffer, pos, 0);
                pos += 8;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "EncodeIds", pos - offset);

            return pos - offset;
        }

        /// <summary>
        /// Writes the part's encoding into buffer at offset; for the header it first writes the
        /// 4-byte encoding length and places the encoding after it. For a 40-byte header at offset
        /// 20 it writes the length at 20, the encoding at 24 to 63 and returns 44; with header
        /// false it would return 40.
        /// </summary>
        private int EncodePart(JsMsgPart jsPart, bool header, byte[] buffer, int offset)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "EncodePart");

            JMFMessage jmfMessage = (JMFMessage)jsPart.jmfPart_;
            int length = 0;

            int pos = offset;

            try
            {
                length = jmfMessage.EncodedLength;
                if (header)
                {
                    // Put the total length of the encoding for the header
                    ArrayUtil.WriteInt(buffer, offset, length);
                    pos += 4;
                }

                jmfMessage.ToByteArray(buffer, pos, length);
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e,
                                             "IBM.XMS.Formats.MFP.SIB.JsMsgObject.EncodePart",
                                              "XMS_MFP_18",
                                              this,
                                              new Object[]{MfpConstants.DM_MESSAGE,
                                                                             jmfMessage, theMessage_},
                                              new Object[]{MfpConstants.DM_BUFFER,
                                                                             buffer, offset, (length + 4)});

                throw new MessageEncodeFailedException(e);
            }

            // pos - offset is 4 when the length prefix was written and 0 otherwise.
            length = length + pos - offset;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "EncodePart", length);

            return length;
        }

        /// <summary>
        /// Encodes the part into a new array of exactly its encoded length, with no length prefix;
        /// Encode uses it for the payload.
        /// </summary>
        private byte[] EncodePart(JsMsgPart jsPart)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "EncodePart");

            JMFMessage jmfMessage = (JMFMessage)jsPart.jmfPart_;
            byte[] msgBytes = null;
            int length = 0;

            try
            {
                length = jmfMessage.EncodedLength;
                msgBytes = jmfMessage.ToByteArray(length);
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e,
                                             "IBM.XMS.Formats.MFP.SIB.JsMsgObject.EncodePart",
                                              "XMS_MFP_19",
                                              this,
                                              new Object[]{MfpConstants.DM_MESSAGE,
                                                                             jmfMessage, theMessage_},
                                              new Object[]{MfpConstants.DM_BUFFER,
                                                                             msgBytes, 0, length});

                throw new MessageEncodeFailedException(e);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "EncodePart", length);

            return msgBytes;
        }

        /// <summary>
        /// Concatenates the header part's schemata, then the payload part's when there is one, into
        /// a single array sized for both; a JMFException is recorded and rethrown as an encode
        /// failure.
        /// </summary>
        private JMFSchema[] EncodingSchemas
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "EncodingSchemas.get_()");

                JMFSchema[] schemas;

                try
                {
                    JMFSchema[] hdrSchemas = ((JMFMessage)headerPart_.jmfPart_).Schemata;

                    JMFSchema[] paySchemas = null;

                    int size = hdrSchemas.Length;
                    if (payloadPart_ != null)
                    {
                        paySchemas = ((JMFMessage)payloadPart_.jmfPart_).Schemata;
                        size += paySchemas.Length;
                    }

                    schemas = new JMFSchema[size];

                    // Both should be non null
                    Array.Copy(hdrSchemas, 0, schemas, 0, hdrSchemas.Length);
                    if (payloadPart_ != null)
                        Array.Copy(paySchemas, 0, schemas, hdrSchemas.Length, paySchemas.Length);
                }
                catch (JMFException e)
                {
                    FFDCFilter.ProcessException(e,
                                                 "IBM.XMS.Formats.MFP.SIB.JsMsgObject.EncodingSchemas_get",
                                                  "XMS_MFP_20",
                                                  this,
                                                  new Object[]{MfpConstants.DM_MESSAGE,
                                                                                 headerPart_.jmfPart_, theMessage_},
                                                  new Object[]{MfpConstants.DM_MESSAGE,
                                                                                 payloadPart_.jmfPart_, theMessage_});

                    throw new MessageEncodeFailedException(e);
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "EncodingSchemas.get_()");
                }

                return schemas;
            }
        }

        /// <summary>
        /// Deep-copies the message into a new object whose parts are JMF copies of this object's
        /// header and, if present, payload. The owning message first flushes pending data and
        /// clears its part caches, so the copy starts from current values. The copy has no owning
        /// message and an OriginalLength of 0, so a message has to be attached through Message
        /// before Encode, EncodedLength or Copy runs on it.
        /// </summary>
        internal JsMsgObject Copy()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Copy() ");

            JsMsgObject jmo = null;

            try
            {
                theMessage_.UpdateDataFields();
                theMessage_.ClearPartCaches();

                // A null schema and null buffer leave both parts null, so they can be filled from
                // the copies below.
                jmo = new JsMsgObject(null, null, 0, 0);

                jmo.headerPart_ = new JsMsgPart((JMFNativePart)((JMFMessage)headerPart_.jmfPart_).Copy());

                if (payloadPart_ != null)
                    jmo.payloadPart_ = new JsMsgPart((JMFNativePart)((JMFMessage)payloadPart_.jmfPart_).Copy());
            }
            catch (MessageDecodeFailedException e)
            {
                FFDCFilter.ProcessException(e,
                                             "IBM.XMS.Formats.MFP.SIB.JsMsgObject.Copy",
                                              "XMS_MFP_14",
                                              this,
                                              new Object[]{MfpConstants.DM_MESSAGE,
                                                                             headerPart_.jmfPart_, theMessage_},
                                              new Object[]{MfpConstants.DM_MESSAGE,
                                                                             payloadPart_.jmfPart_, theMessage_});

                throw new MessageCopyFailedException(e);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Copy() ");

            return jmo;
        }

        internal int OriginalLength
        {
            get { return originalLength_; }
        }

        internal JsMsgPart HeaderPart
        {
            get { return headerPart_; }
        }

        internal JsMsgPart PayloadPart
        {
            get { return payloadPart_; }
        }

        /// <summary>
        /// This and the accessors below reach the header part only; payload fields are not
        /// reachable through them.
        /// </summary>
        internal void SetField(int accessor, Object value)
        {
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

        /// <summary>
        /// A null result is recorded for diagnosis but still returned, so callers get null rather
        /// than an exception.
        /// </summary>
        internal JsMsgPart GetPart(int accessor, JMFSchema schema)
        {
            JsMsgPart part = headerPart_.GetPart(accessor, schema);

            if (part == null)
            {
                FFDCFilter.ProcessException(new MessageDecodeFailedException(),
                                             "IBM.XMS.Formats.MFP.SIB.JsMsgObject.GetPart",
                                              "XMS_MFP_38",
                                              this,
                                              MfpConstants.DM_MESSAGE,
                                              part, theMessage_);
            }

            return part;
        }

        /// <summary>
        /// Formatted dump of the header part, followed by the payload part when there is one.
        /// </summary>
        private String DebugMsg()
        {
            var sbMsgDump = new StringBuilder(JSFormatter.Format((JMFMessage)headerPart_.jmfPart_));
            if (payloadPart_ != null)
                sbMsgDump.Append(JSFormatter.Format((JMFMessage)payloadPart_.jmfPart_));

            return sbMsgDump.ToString();
        }

        private String DebugMsgPart(JsMsgPart msgPart)
        {
            return JSFormatter.Format((JMFMessage)msgPart.jmfPart_);
        }

        /// <summary>
        /// Schema name plus hex id for trace output; a null schema prints as &lt;null&gt;.
        /// </summary>
        private String DebugSchema(JMFSchema schema)
        {
            if (schema != null)
                return schema.Name + "(" + DebugId(schema.ID) + ")";
            else
                return "<null>";
        }

        /// <summary>
        /// Writes the id's 8 bytes with the same WriteLong used for the wire id block and renders
        /// them as a hex string.
        /// </summary>
        private String DebugId(long id)
        {
            var bytes = new byte[8];
            ArrayUtil.WriteLong(bytes, 0, id);
            var sb = new StringBuilder();
            HexString.BinToHex(bytes, 0, bytes.Length, sb);
            return sb.ToString();
        }
    }
}
