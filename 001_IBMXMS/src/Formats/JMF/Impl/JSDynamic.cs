/*
 * Describes a field whose value is a nested part, either a JMF message that carries its own schema
 * or an encapsulation handled by another model, and converts such values to and from two wire
 * layouts. In the standard layout each value starts with a length word that counts the bytes after
 * itself, followed by a model ID word. On decode, model 0 is read as a message: an 8-byte schema
 * ID, then the message body. Any other model passes the rest to that model's registered
 * encapsulation manager. The DMF layout holds only messages: length, a 2-byte encoding version,
 * the schema ID and the body. Decoding looks up schemas and managers in the registry singleton, so
 * they must be registered before a frame is read.
 */
using System;
using System.Text;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    sealed class JSDynamic : JSField, JMFDynamicType
    {
        /// <summary>
        /// Declared type of the nested content, or null for an untyped dynamic, which formats as
        /// plain "Dynamic".
        /// </summary>
        private JSType expectedType = null;
        /// <summary>
        /// Cache filled by GetExpectedSchema; once set, it is returned as is.
        /// </summary>
        private JSchema expectedSchema = null;

        public JMFType ExpectedType {
            get { return expectedType; }
            set { expectedType = (JSType)value; }
        }

        public JMFSchema ExpectedSchema { get { return expectedSchema; } }

        /// <summary>
        /// Resolves the schema lazily, in this order: the cached schema, then a schema already in
        /// context keyed by the expected type, and only then a newly built JSchema. The result is
        /// kept on this field, so later calls ignore context and isDMF. Returns null when no
        /// expected type is set.
        /// </summary>
        public JSchema GetExpectedSchema(IDictionary context, bool isDMF)
        {
            if (expectedSchema!=null) return expectedSchema;
            if (expectedType==null) return null;
            expectedSchema = (JSchema)context[expectedType];
            if (expectedSchema!=null) return expectedSchema;
            expectedSchema = new JSchema(expectedType, context, isDMF);
            return expectedSchema;
        }

        public override void Format(StringBuilder fmt, Hashtable done, Hashtable toDo, int indent) 
        {
            FormatName(fmt, indent);
            if (expectedType==null) {
                fmt.Append("Dynamic");
            } else {
                String typeName = expectedType.FeatureName;
                fmt.Append("<").Append(typeName).Append(">");
                // Queues the nested type under its feature name unless it is already formatted, so
                // each nested type is printed only once.
                if (!done.Contains(typeName)) toDo[typeName] = expectedType;
            }
            FormatPriority(fmt);
        }

        /// <summary>
        /// Messages need 16 header bytes (4 length, 4 model ID, 8 schema ID); encapsulations need 8
        /// (length and model ID). For example, a 100-byte message takes 116 bytes.
        /// </summary>
        public override int GetEncodedLength(object val, int indirect,
            JMFMessage message)
        {
            JSMessageImpl message2 = val as JSMessageImpl;
            if (message2 != null) {
                return 16 + message2.EncodedLength;
            }
            return 8 + ((JMFEncapsulation)val).GetEncapsulatedLength(message);
        }
    
        public override int GetDMFEncodedLength(object val, int indirect, JMFMessage message)
        {
            // A DMF header is 14 bytes: 4 length, 2 encoding version, 8 schema ID. A value that is
            // not a message reports 0.
            JSMessageImpl message2 = val as JSMessageImpl;
            if (message2 != null) {
                return 14 + message2.DMFEncodedLength;
            }
            return 0;
        }

        public override Object Validate(object val, int indirect) 
        {
            if (val is JMFPart) return val;
            throw new JMFSchemaViolationException();
        }
      
        public override int Encode(byte[] frame, int offset, object val, int indirect, 
            JMFMessage message) 
        {
            JMFPart part = (JMFPart)val;
            // The total is computed first so the message body can be written into exactly
            // length-16 bytes after its header.
            int length = GetEncodedLength(val, 0, message);
            ArrayUtil.WriteInt(frame, offset+4, part.ModelID);
            JSMessageImpl impl = part as JSMessageImpl;
            if (impl!=null) { 
                ArrayUtil.WriteLong(frame, offset+8, part.JMFSchema.ID); 
                impl.ToByteArray(frame, offset+16, length-16);
            } else {
                JMFEncapsulation encap = (JMFEncapsulation)part;
                // The encapsulation returns how many bytes it actually wrote, so the length is
                // rebuilt from that rather than taken from the estimate.
                length = 8 + encap.Encapsulate(frame, offset+8, length-8, message);
            }
            // Written last because the encapsulation path knows its size only after writing. The
            // word excludes itself: a 116-byte value stores 112.
            ArrayUtil.WriteInt(frame, offset, length-4);
            return offset+length;
        }
     
        public override int EncodeDMF(byte[] frame, int offset, object val, int indirect,
            JMFMessage message)
        {
            // Only dynamics of messages can become DMF parameters, only messages.
            JMFPart part = (JMFPart)val;
            // The length comes from GetDMFEncodedLength, so a non-message value gives 0 here.
            int length = GetDMFEncodedLength(val, 0, message);
            ArrayUtil.WriteInt(frame, offset, length  - 4);
            ArrayUtil.WriteShort(frame, offset + 4, message.JMFEncodingVersion);
            JSMessageImpl impl = part as JSMessageImpl;
            ArrayUtil.WriteLong(frame, offset + 6, part.JMFSchema.ID); 
            impl.ToDMFByteArray(frame, offset + 14, length - 14);
            return offset + length;
        }

        public override Object Decode(byte[] frame, int offset, int indirect, 
            JMFMessage message) 
        {
            // Decode the length.
            int length = ArrayUtil.ReadInt(frame, offset); 
            // Rejects a negative length, or one that runs past the end of the frame, before
            // anything else is read.
            JSListCoder.SanityCheck(length, frame, offset); 
            int modelID = ArrayUtil.ReadInt(frame, offset + 4);
            if (modelID == 0) {
                // The stored length covers model ID, schema ID and body; dropping those 12 bytes
                // leaves the body length. For example, a stored 112 gives a 100-byte message
                // starting at offset+16.
                length -= 12;
                long schemaID = ArrayUtil.ReadLong(frame, offset + 8);
                JSchema schema = 
                    (JSchema)JMFRegistryFactory.Instance.Retrieve(schemaID);
                // A schema ID that is not in the registry cannot be decoded, so a schema violation
                // is raised.
                if (schema==null) throw new JMFSchemaViolationException("No schema: "
                    + schemaID.ToString());
                return new JSMessageImpl(schema, 
                    frame, offset + 16, length, false);
            } else {
                JMFEncapsulationManager mgr = 
                    JMFRegistryFactory.Instance.Retrieve(modelID);
                // A model with no registered manager fails here rather than returning raw bytes.
                if (mgr==null) throw new JMFModelNotImplementedException(
                    "No encapsulation manager for model: " + modelID.ToString());
                // The stored length, less the model ID word, is passed to the manager.
                return mgr.Deencapsulate(frame, offset + 8, length - 4, message);
            } 
        }

        public override Object DecodeDMF(byte[] frame, int offset, int indirect, 
            JMFMessage message) 
        {
            // Decode the length.
            int length = ArrayUtil.ReadInt(frame, offset); 
            // The header written by EncodeDMF holds a version short at offset 4 and the schema ID
            // at offset 6; it carries no model ID.
            JSListCoder.SanityCheck(length, frame, offset); 

            // DMF values carry no model ID, so this is fixed at 0 and the value is decoded as a
            // message.
            int modelID = 0;
            if (modelID == 0)
            {
                // The stored length covers the version short and schema ID (10 bytes) plus the
                // body, which starts at offset+14.
                length -= 10;
                long schemaID = ArrayUtil.ReadLong(frame, offset + 6);
                JSchema schema =
                    (JSchema)JMFRegistryFactory.Instance.Retrieve(schemaID);
                if (schema == null) throw new JMFSchemaViolationException("No schema: "
                                          + schemaID.ToString());
                return new JSMessageImpl(schema,
                                         frame, offset + 14, length, false);
            }
            else
            {
                JMFEncapsulationManager mgr =
                    JMFRegistryFactory.Instance.Retrieve(modelID);
                if (mgr == null) throw new JMFModelNotImplementedException(
                    "No encapsulation manager for model: " + modelID.ToString());
                return mgr.Deencapsulate(frame, offset + 8, length, message);
            }
        }

        /// <summary>
        /// Messages copy through GetCopy; any other value must be an encapsulation or the cast
        /// throws.
        /// </summary>
        public override Object Copy(object val, int indirect) 
        {
            JSMessageImpl impl = val as JSMessageImpl;
            if (impl!=null) return impl.GetCopy();
            return ((JMFEncapsulation)val).Copy();
        }

        public override int EncodedTypeLength() 
        {
            // One type byte plus the optional 2-byte priority prefix.
            return 1 + PriorityLength;
        }

        public override void EncodeType(byte[] frame, int[] limits) 
        {
            EncodePriority(frame, limits);
            // Type code 1 in the standard layout; the DMF layout writes 0xff instead.
            JSType.SetByte(frame, limits, 1);
        }

        public override int EncodedDMFTypeLength() 
        {
            return 1 + DMFPriorityLength;
        }

        public override void EncodeDMFType(byte[] frame, int[] limits) 
        {
            EncodeDMFPriority(frame, limits);
            JSType.SetByte(frame, limits, 0xff);
        }
    }
}
