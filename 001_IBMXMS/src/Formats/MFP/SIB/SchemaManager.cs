/*
 * Registers JMF message schemas with JMFRegistryFactory and records, for each connection, which
 * schema ids the peer already holds, so SendSchemas sends only the definitions that peer lacks.
 * The static constructor registers the built-in schemas when the class loads. Each link starts
 * with a handshake: OpenLink sends the local id list and records the reply, and ReceiveHandshake
 * does the same from the other side. SendSchemas and ReceiveSchemas then look up that link's set
 * by UniqueLinkObject and throw if no handshake has stored it. Coder frames every buffer as a
 * version, length and count header, followed by either 8-byte ids or length-prefixed schema
 * definitions.
 */
using System;
using System.Collections;

using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// SIBus Schema "Singleton"
    /// </summary>
    internal sealed class SchemaManager : AbstractSchemaManager
    {
        private static readonly TraceComponent tc =
              Tr.Register(typeof(SchemaManager),
                          "XmsFormats",
                          "amqmxmsstd.NLS.CWSIFMessages");

        /// <summary>
        /// The only instance, returned by Instance; the constructor is private.
        /// </summary>
        static SchemaManager instance_ = new SchemaManager();
        /// <summary>
        /// Maps each connection's UniqueLinkObject to the SchemaSet of long schema ids the peer is
        /// known to hold. Hashtable.Synchronized guards each single read, write or remove, but a
        /// lookup followed by a write is not one atomic step.
        /// </summary>
        static IDictionary destinations_ = Hashtable.Synchronized(new Hashtable());


        SchemaManager()
        {
        }

        /// <summary>
        /// Access to the singleton SchemaManager
        /// </summary>
        public static SchemaManager Instance
        {
            get { return instance_; }
        }

        /// <summary>
        /// Runs Init once before the class is first used, so the built-in schemas are registered
        /// before any handshake lists them.
        /// </summary>
        static SchemaManager()
        {
            Init();
        }

        // This class is special since it extends the JMF Package.
        internal static void Init()
        {
            // All registrations share one try block: if one schema throws JMFSchemaIdException, it
            // is passed to FFDC and the schemas after it in this list are not registered. No
            // exception leaves Init.
            try
            {
                JMFRegistryFactory.Instance.Register(JsHdrAccess.schema);
                JMFRegistryFactory.Instance.Register(JsHdr2Access.schema);
                JMFRegistryFactory.Instance.Register(JsApiAccess.schema);
                JMFRegistryFactory.Instance.Register(JsPayloadAccess.schema);
                JMFRegistryFactory.Instance.Register(JmsBytesBodyAccess.schema);
                JMFRegistryFactory.Instance.Register(JmsMapBodyAccess.schema);
                JMFRegistryFactory.Instance.Register(JmsObjectBodyAccess.schema);
                JMFRegistryFactory.Instance.Register(JmsStreamBodyAccess.schema);
                JMFRegistryFactory.Instance.Register(JmsTextBodyAccess.schema);
                JMFRegistryFactory.Instance.Register(TrmAccess.schema);
                JMFRegistryFactory.Instance.Register(TrmFirstContactAccess.schema);
                JMFRegistryFactory.Instance.Register(WmqiEnvelopAccess.schema);
            }
            catch (JMFSchemaIdException schemaEx)
            {
                FFDCFilter.ProcessException(schemaEx, "IBM.XMS.Formats.MFP.SchemaManager.Init", "XMS_MFP_36");
            }
        }


        /// <summary>
        /// Exchange schema ids with the peer and record the ones it holds
        /// </summary>
        internal override void OpenLink(ICommsConnection connection)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "OpenLink()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "OpenLink(): unique link = " + connection.UniqueLinkObject);

            // Every registered schema is offered, including any that ReceiveSchemas has registered
            // from other links.
            JMFSchema[] schemas = JMFRegistryFactory.Instance.RetrieveAll();

            // The framed id list is passed to MfpHandshakeExchange, and the bytes it returns are
            // decoded as the peer's framed id list.
            Coder coder = new Coder(connection.MfpHandshakeExchange(MakeSchemaIdList(schemas)));

            // Opening the same link again replaces its earlier set instead of merging with it.
            destinations_[connection.UniqueLinkObject] = MakeSchemaIdSet(coder);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "OpenLink()");
        }

        internal override void CloseLink(ICommsConnection connection)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CloseLink()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "CloseLink(): unique link object = " + connection.UniqueLinkObject);

            // After this, SendSchemas and ReceiveSchemas for the link throw
            // InvalidOperationException until a new handshake stores a set.
            destinations_.Remove(connection.UniqueLinkObject);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CloseLink()");
        }

        internal override byte[] ReceiveHandshake(ICommsConnection connection,
                                                  byte[] data)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReceiveHandshake()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReceiveHandshake(): Unique link object = " + connection.UniqueLinkObject);

            Coder coder = new Coder(data);

            // On the answering side the peer's ids are recorded first, then the local id list is
            // returned as the reply.
            destinations_[connection.UniqueLinkObject] = MakeSchemaIdSet(coder);

            byte[] retval = MakeSchemaIdList(JMFRegistryFactory.Instance.RetrieveAll());

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReceiveHandshake()");

            return retval;
        }

        internal override void ReceiveSchemas(ICommsConnection connection, byte[] data)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReceiveSchemas()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReceiveSchemas(): Unique link object = " + connection.UniqueLinkObject);

            // The set exists only if OpenLink or ReceiveHandshake ran for this link and CloseLink
            // has not removed it.
            SchemaSet destRegistry = (SchemaSet)destinations_[connection.UniqueLinkObject];

            if (destRegistry == null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ReceiveSchemas(): Invalid UniqueLinkObject from ICommsConnection");

                throw new InvalidOperationException("UniqueLinkObject not seen on handshake.");
            }

            Coder coder = new Coder(data);

            AddSchemaDefinitions(destRegistry, coder);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReceiveSchemas()");
        }

        internal override void SendSchemas(ICommsConnection connection,
                                           JMFSchema[] schemas)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SendSchemas()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "SendSchemas(): UniqueLinkObject  = " + connection);

            // Same handshake requirement as ReceiveSchemas.
            SchemaSet destRegistry = (SchemaSet)destinations_[connection.UniqueLinkObject];

            if (destRegistry == null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SendSchemas(): Invalid UniqueLinkObject from ICommsConnection");

                throw new InvalidOperationException("UniqueLinkObject no seen on handshake.");
            }

            // have to test for what schemas are new.
            JMFSchema[] newSchemas = new JMFSchema[schemas.Length];
            int newSchemaCount = 0;

            for (int i = 0; i < schemas.Length; ++i)
            {
                // Schemas are matched by LongID. For example, if 5 are passed and the peer already
                // holds 3, the other 2 fill the first slots of newSchemas and newSchemaCount ends
                // at 2.
                if (!destRegistry.Contains(schemas[i].LongID))
                    newSchemas[newSchemaCount++] = schemas[i];
            }

            if (newSchemaCount > 0)
            {
                // Ids are recorded only after SendMFPSchema returns, so if the send throws, the
                // same schemas are treated as new on the next call.
                connection.SendMFPSchema(MakeSchemaDefinitionList(newSchemas, newSchemaCount));

                // we sent them--we should record having sent them.
                for (int i = 0; i < newSchemaCount; ++i)
                    destRegistry.Add(newSchemas[i].LongID);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SendSchemas()");
        }

        internal override byte[] GetEncodedSchemataByEncodedIDs(byte[] encodedSchemaIDs)
        {
            // Input is a bare run of 8-byte ids with no Coder header; fewer than 8 bytes returns
            // an empty array, not a framed empty list.
            if (encodedSchemaIDs == null || encodedSchemaIDs.Length < 8)
            {
                return new byte[0];
            }

            // Bytes past the last whole 8 are ignored: 20 bytes give 2 ids, read at offsets 0 and
            // 8.
            int count = encodedSchemaIDs.Length / 8;
            long[] schemaIDs = new long[count];
            int offset = 0;
            for (int i = 0; i < count; ++i)
            {
                schemaIDs[i] = ArrayUtil.ReadLong(encodedSchemaIDs, offset);
                offset += 8;
            }
            return GetEncodedSchemataBySchemaIDs(schemaIDs);
        }

        byte[] GetEncodedSchemataBySchemaIDs(long[] schemaIDs)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetEncodedSchemataBySchemaIDs", schemaIDs);

            JMFSchema[] schemas = new JMFSchema[schemaIDs.Length];

            int nonNullSchemaIndex = 0;

            for (int i = 0; i < schemaIDs.Length; ++i)
            {
                JMFSchema schema = JMFRegistryFactory.Instance.Retrieve(schemaIDs[i]);

                // An id with no registered schema is reported through FFDC and skipped rather than
                // thrown, so the reply can hold fewer definitions than were asked for.
                if (schema == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Unable to retrieve message schema " + schemaIDs[i]);

                    FFDCFilter.ProcessException(new MessageDecodeFailedException("No schema registered for schema id " + schemaIDs[i]), "IBM.XMS.Formats.MFP.SchemaManager.GetEncodedSchemasBySchemaIDs", "XMS_MFP=54");
                }
                else
                {
                    schemas[nonNullSchemaIndex++] = schema;
                }
            }

            // Trimmed so the array holds exactly the schemas that were found, matching the count
            // passed on.
            JMFSchema[] schemasNoNulls = new JMFSchema[nonNullSchemaIndex];
            Array.Copy(schemas, 0, schemasNoNulls, 0, nonNullSchemaIndex);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetEncodedSchemataBySchemaIDs");

            return MakeSchemaDefinitionList(schemasNoNulls, nonNullSchemaIndex);
        }


        internal static byte[] MakeSchemaIdList(JMFSchema[] schemas)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MakeSchemaIdList()");

            // The body is 8 bytes per id; for 3 schemas the Coder has a 24-byte body and the ids
            // are written at offsets 12, 20 and 28, just after the header.
            Coder coder = new Coder(8 * schemas.Length, schemas.Length);

            for (int i = 0; i < coder.Count; ++i)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "MakeSchemaIdList(): Encoding schema: " + schemas[i].Name + " : " + schemas[i].ID);

                ArrayUtil.WriteLong(coder.Buffer, coder.Offset, schemas[i].ID);
                coder.Offset += 8;
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "MakeSchemaIdList(): Encoding " + coder.Count +
                                             " schema ids for handshake.");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MakeSchemaIdList()");

            return coder.Buffer;
        }

        internal static SchemaSet MakeSchemaIdSet(Coder coder)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MakeSchemaIdSet()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "MakeSchemaIdSet(): Decoding " + coder.Count + "schema ids from handshake.");
                Tr.Bytes(tc, coder.Buffer, Coder.HDR_LENGTH);
            }

            SchemaSet retval = new SchemaSet();

            for (int i = 0; i < coder.Count; ++i)
            {
                // Checks that 8 bytes remain before each read, so a header count larger than the
                // data raises MessageDecodeFailedException rather than an index error.
                if (coder.Offset > coder.Buffer.Length - 8)
                    throw new MessageDecodeFailedException("Schema id list holds fewer than " + coder.Count + " ids.");

                long id = ArrayUtil.ReadLong(coder.Buffer, coder.Offset);
                coder.Offset += 8;
                retval.Add(id);
            }


            if (tc.EntryEnabled)
                Tr.Exit(tc, "MakeSchemaIdSet()");

            return retval;
        }

        static byte[] MakeSchemaDefinitionList(JMFSchema[] schemas, int count)
        {
            int length = 0;

            // Each entry is a 4-byte length followed by the schema bytes; two schemas of 100 and
            // 50 bytes give 4 + 100 + 4 + 50 = 158 body bytes.
            for (int i = 0; i < count; ++i)
                length += 4 + schemas[i].ToByteArray().Length;

            Coder coder = new Coder(length, count);

            for (int i = 0; i < coder.Count; ++i)
            {
                // ToByteArray is called again here, so it must return the same length as in the
                // sizing loop or the copies will not fit the buffer.
                byte[] def_bytes = schemas[i].ToByteArray();
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "   Encoded Schema " + DebugSchema(schemas[i]) + " for transmission");

                ArrayUtil.WriteInt(coder.Buffer, coder.Offset, def_bytes.Length);
                coder.Offset += 4;
                System.Array.Copy(def_bytes, 0, coder.Buffer, coder.Offset, def_bytes.Length);
                coder.Offset += def_bytes.Length;
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "MakeSchemaDefinitionList(): Encoding " + coder.Count +
                                             " new schema definitions.");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MakeSchemaDefinitionList()");

            return coder.Buffer;
        }

        static void AddSchemaDefinitions(SchemaSet ids, Coder coder)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AddSchemaDefinitions()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "AddSchemaDefinitions(): Decoding " + coder.Count + " new schema definitions.");

            for (int i = 0; i < coder.Count; ++i)
            {
                // Checks that the 4-byte length prefix is present before reading it.
                if (coder.Offset > coder.Buffer.Length - 4)
                    throw new MessageDecodeFailedException("Schema definition list holds fewer than " + coder.Count + " definitions.");

                int len = ArrayUtil.ReadInt(coder.Buffer, coder.Offset);
                coder.Offset += 4;

                // A negative length, or one that runs past the end of the buffer, is rejected
                // before CreateJMFSchema reads the slice.
                if (len < 0 || len > coder.Buffer.Length - coder.Offset)
                    throw new MessageDecodeFailedException("Schema definition length " + len + " does not fit the received data.");

                JMFSchema schema = JMFRegistryFactory.Instance.CreateJMFSchema(coder.Buffer,
                                                                               coder.Offset,
                                                                               len);

                // The schema is registered for the whole process, not just this link, and its id
                // joins this link's set so SendSchemas will not send it back.
                JMFRegistryFactory.Instance.Register(schema);
                ids.Add(schema.LongID);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "   Added Schema " + DebugSchema(schema));

                // Moves past the definition to the next length prefix.
                coder.Offset += len;
            }
        }

        /// <summary>
        /// Formats a schema as its name with its ID in hex, for trace output; null gives
        /// "&lt;null&gt;".
        /// </summary>
        static String DebugSchema(JMFSchema schema)
        {
            return
                (schema != null) ? schema.Name + "(" + Convert.ToString(schema.ID, 16) + ")"
                      : "<null>";
        }

        /// <summary>
        /// Reads or builds a buffer framed by three 4-byte ints (version, body length, entry count)
        /// followed by the body. Offset is a cursor that callers move forward by hand as they read
        /// or write each entry.
        /// </summary>
        internal sealed class Coder
        {
            /// <summary>
            /// Takes length and count from the header without checking them against the buffer and
            /// leaves Offset at 12, the first body byte; the decoding loops bound their own reads.
            /// </summary>
            internal Coder(byte[] data)
            {
                buffer_ = data;
                offset_ = 0;

                offset_ += 4;   // skip the version

                length_ = ArrayUtil.ReadInt(buffer_, offset_);
                offset_ += 4;

                count_ = ArrayUtil.ReadInt(buffer_, offset_);
                offset_ += 4;
            }

            /// <summary>
            /// Allocates length + HDR_LENGTH bytes and writes the three header ints into the first
            /// 12, leaving Offset at 12 ready for the body.
            /// </summary>
            internal Coder(int length, int count)
            {
                length_ = length;
                count_ = count;

                // allocate the buffer including the header
                buffer_ = new byte[length_ + HDR_LENGTH];

                offset_ = 0;

                // write in the JMF encoding version
                ArrayUtil.WriteInt(buffer_, offset_, JMFRegistryFactory.JMFEncodingVersion);
                offset_ += 4;
                ArrayUtil.WriteInt(buffer_, offset_, length);
                offset_ += 4;
                ArrayUtil.WriteInt(buffer_, offset_, count);
                offset_ += 4;
            }

            internal int Offset
            {
                get { return offset_; }
                set { offset_ = value; }
            }

            internal byte[] Buffer
            {
                get { return buffer_; }
            }

            internal int Count
            {
                get { return count_; }
            }

            internal int Length
            {
                get { return length_; }
            }

            /// <summary>
            /// Number of bytes added to the body length when a buffer is allocated.
            /// </summary>
            internal const int HDR_LENGTH = 13;

            private int length_;
            private int count_;
            private byte[] buffer_;
            private int offset_;
        }
    }
}
