/*
 * Maps value types to binary coders and implements the variable-length and composite coders that
 * read and write message frames as byte arrays. A static table indexed by type code pairs each CLR
 * type with its coder. Two hashtables, filled once by the static constructor, map XSD type names
 * and CLR types back to those codes. Each coder's Encode writes at a given offset and returns the
 * offset just past what it wrote, and GetEncodedLength reports that same byte count. Composite
 * coders call the shared static coder instances, and SetCoder can swap the coder held in a table
 * entry at run time.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// don't define in jmf or impl. Not just internal to keep it away from C compiler 
    /// </summary>
    sealed class JSBaseTypes
    {
        public JSBaseTypes(Type type, int typeSize, int length, JSCoder coder)
        {
            this.type = type;
            this.typeSize = typeSize;
            this.length = length;
            this.coder = coder;
        }

        /// <summary>
        /// The CLR type of values handled by this entry; the static constructor keys classTypes by
        /// it, so when the same type appears in several entries the lowest index is the one that
        /// type resolves to.
        /// </summary>
        internal Type type;
        /// <summary>
        /// Payload byte count of the two fixed-size byte array entries, 8 and 12; every other entry
        /// in the table holds -1.
        /// </summary>
        internal int typeSize;
        /// <summary>
        /// Encoded byte count when it is fixed, such as 4 for int or 9 for an 8-byte array with its
        /// marker byte, and -1 for types whose encoded size depends on the value.
        /// </summary>
        internal int length;
        /// <summary>
        /// The coder used for this type code; it is not readonly because SetCoder replaces it in
        /// place, and every later lookup through baseTypes gets the new coder.
        /// </summary>
        internal JSCoder coder;

        // Encoded sizes: the int length prefix of strings and byte arrays, and a long.
        internal const int len_ByteArrayLength = 4;
        internal const int len_Long = 8;
        // The length prefix of a null value; no real length is negative, so null and empty differ.
        internal const int NULL_SIGNATURE = -1;

        /// <summary>
        /// Static field initializers run in textual order, so these instances must stay above
        /// baseTypes; moved below it, they would still be null when the table is built. They are
        /// created with a null enclosing instance, so Enclosing_Instance returns null for them.
        /// Composite coders below call these fields directly, so those direct calls keep using
        /// these instances even after SetCoder replaces the matching table entry.
        /// </summary>
        static JSCoder StringCoder = new JSStringCoder( null );
        static JSCoder ByteArrayCoder = new JSByteArrayCoder( null );
        static JSCoder DecimalCoder = new JSBigDecimalCoder( null );
        static JSCoder DateCoder = new JSDateCoder( null );
        static JSBigIntegerCoder BigIntegerCoder = new JSBigIntegerCoder( null );
        static JSIDREFCoder IDREFCoder = new JSIDREFCoder( null );
        static JSSimpleListCoder SimpleListCoder = new JSSimpleListCoder( null );
        static JSCoder AnySimpleTypeCoder = new JSAnySimpleTypeCoder( null );
        /// <summary>
        /// Fixed-width coders for byte arrays of exactly 8 and exactly 12 bytes; the size also
        /// fixes their encoded width at one marker byte plus the payload.
        /// </summary>
        static JSCoder Byte8Coder = new JSByteFixedCoder( null, 8 );
        static JSCoder Byte12Coder = new JSByteFixedCoder( null, 12 );
        static JSQNameCoder QNameCoder = new JSQNameCoder();

        // note JMfConstants note: Primitives and String are also used in
        // DMF and XSD encodings, so their codes remain as legacy Jetstream 
        // values so reading and writing streams can be managed in a common
        // way.
        internal static JSBaseTypes[] baseTypes = new JSBaseTypes[] {
                                                     null  // base type 0 is not used
                                                    ,new JSBaseTypes( typeof(bool),             -1, 1, JSCoder_Fields.BOOLEAN )
                                                    ,new JSBaseTypes( typeof(byte),             -1, 1, JSCoder_Fields.BYTE )
                                                    ,new JSBaseTypes( typeof(short),            -1, 2, JSCoder_Fields.SHORT ) 
                                                    ,new JSBaseTypes( typeof(char),             -1, 2, JSCoder_Fields.CHAR ) 
                                                    ,new JSBaseTypes( typeof(int),              -1, 4, JSCoder_Fields.INT ) 
                                                    ,new JSBaseTypes( typeof(long),             -1, 8, JSCoder_Fields.LONG ) 
                                                    ,new JSBaseTypes( typeof(float),            -1, 4, JSCoder_Fields.FLOAT ) 
                                                    ,new JSBaseTypes( typeof(double),           -1, 8, JSCoder_Fields.DOUBLE ) 
                                                    ,new JSBaseTypes( typeof(string),           -1,-1, StringCoder ) 
                                                    ,new JSBaseTypes( typeof(BigDecimalHolder), -1,-1, DecimalCoder ) 
                                                    ,new JSBaseTypes( typeof(DateTime),         -1, 8, DateCoder ) 
                                                    ,new JSBaseTypes( typeof(byte[]),           -1,-1, ByteArrayCoder )
                                                    ,new JSBaseTypes( typeof(object),           -1,-1, AnySimpleTypeCoder )
                                                    ,new JSBaseTypes( typeof(BigInteger),       -1,-1, BigIntegerCoder )
                                                    ,new JSBaseTypes( typeof(JMFAddress),       -1,-1, IDREFCoder )
                                                    ,new JSBaseTypes( typeof(IList),            -1,-1, SimpleListCoder )                  
                                                    ,new JSBaseTypes( typeof(byte[]),            8,9, Byte8Coder )
                                                    ,new JSBaseTypes( typeof(byte[]),            12,13, Byte12Coder )
                                                    ,new JSBaseTypes( typeof(System.Xml.XmlQualifiedName),-1,-1, QNameCoder)
                                                    ,new JSBaseTypes( typeof(object),-1,-1, ByteArrayCoder) 
                                                  };
        /// <summary>
        /// Map xsd type names to type code
        /// </summary>
        internal static Hashtable xsdTypeNames = new Hashtable();
        // <summary>
        /// Map base types to code
        /// </summary>
        internal static Hashtable classTypes = new Hashtable();
        /// <summary>
        /// Runs once, after the field initializers have built baseTypes, so both lookup tables are
        /// complete before either is read. Several XSD names share one code: every date and time
        /// name goes to DATETIME, name-like and token-like strings go to STRING, the plural list
        /// types go to SIMPLELIST and the arbitrary-precision integer names go to BIGINTEGER.
        /// </summary>
        static JSBaseTypes()
        {
            xsdTypeNames[ "boolean"            ] = TypeCodeType.BOOLEAN;
            xsdTypeNames[ "byte"               ] = TypeCodeType.BYTE;
            xsdTypeNames[ "short"              ] = TypeCodeType.SHORT;
            // unsignedShort covers 0 to 65535, which is the range of the unsigned 16-bit char code
            // rather than the signed short.
            xsdTypeNames[ "unsignedShort"      ] = TypeCodeType.CHAR;
            xsdTypeNames[ "int"                ] = TypeCodeType.INT;
            xsdTypeNames[ "long"               ] = TypeCodeType.LONG;
            xsdTypeNames[ "float"              ] = TypeCodeType.FLOAT;
            xsdTypeNames[ "double"             ] = TypeCodeType.DOUBLE;
            xsdTypeNames[ "string"             ] = TypeCodeType.STRING;
            xsdTypeNames[ "decimal"            ] = TypeCodeType.DECIMAL;
            xsdTypeNames[ "duration"           ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "dateTime"           ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "time"               ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "date"               ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "gYearMonth"         ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "gYear"              ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "gMonthDay"          ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "gDay"               ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "gMonth"             ] = TypeCodeType.DATETIME;
            xsdTypeNames[ "hexBinary"          ] = TypeCodeType.BINARY;
            xsdTypeNames[ "base64Binary"       ] = TypeCodeType.BINARY;
            xsdTypeNames[ "anyURI"             ] = TypeCodeType.STRING;
            xsdTypeNames[ "QName"              ] = TypeCodeType.QNAME;
            xsdTypeNames[ "object"             ] = TypeCodeType.OBJECT;
            xsdTypeNames[ "NOTATION"           ] = TypeCodeType.STRING;
            xsdTypeNames[ "normalizedString"   ] = TypeCodeType.STRING;
            xsdTypeNames[ "token"              ] = TypeCodeType.STRING;
            xsdTypeNames[ "language"           ] = TypeCodeType.STRING;
            xsdTypeNames[ "NMTOKEN"            ] = TypeCodeType.STRING;
            xsdTypeNames[ "NMTOKENS"           ] = TypeCodeType.SIMPLELIST;
            xsdTypeNames[ "Name"               ] = TypeCodeType.STRING;
            xsdTypeNames[ "NCName"             ] = TypeCodeType.STRING;
            xsdTypeNames[ "ID"                 ] = TypeCodeType.STRING;
            xsdTypeNames[ "IDREF"              ] = TypeCodeType.IDREF;
            xsdTypeNames[ "IDREFS"             ] = TypeCodeType.SIMPLELIST;
            xsdTypeNames[ "ENTITY"             ] = TypeCodeType.STRING;
            xsdTypeNames[ "ENTITIES"           ] = TypeCodeType.SIMPLELIST;
            xsdTypeNames[ "integer"            ] = TypeCodeType.BIGINTEGER;
            xsdTypeNames[ "positiveInteger"    ] = TypeCodeType.BIGINTEGER;
            xsdTypeNames[ "nonPositiveInteger" ] = TypeCodeType.BIGINTEGER;
            xsdTypeNames[ "negativeInteger"    ] = TypeCodeType.BIGINTEGER;
            xsdTypeNames[ "nonNegativeInteger" ] = TypeCodeType.BIGINTEGER;
            // An unsignedLong may exceed long.MaxValue, so it needs BIGINTEGER; every unsignedInt
            // value fits in a long, so the next name maps to LONG.
            xsdTypeNames[ "unsignedLong"       ] = TypeCodeType.BIGINTEGER;
            xsdTypeNames[ "unsignedInt"        ] = TypeCodeType.LONG;
            xsdTypeNames[ "anySimpleType"      ] = TypeCodeType.ANYSIMPLETYPE;
            xsdTypeNames[ "byte8"              ] = TypeCodeType.BYTE8;
            xsdTypeNames[ "byte12"             ] = TypeCodeType.BYTE12;
        
            // Walks down from the last index to 1, skipping the unused slot 0, so when a type
            // appears more than once the lowest index is written last and wins: byte[] resolves to
            // 12 rather than 17 or 18, and object to 13 rather than 20. The entries that follow
            // then overwrite the eight primitive types with their TypeCodeType values; Boolean,
            // Byte and the rest are the same types as bool, byte and so on in the table.
            for ( int i=baseTypes.Length - 1; i > 0; i-- )
            {
                classTypes[ baseTypes[i].type ] = i;
            }
            // NOTE: make sure these mach TypeCodes
            classTypes[ typeof( Boolean ) ] = TypeCodeType.BOOLEAN;
            classTypes[ typeof( Byte ) ] = TypeCodeType.BYTE;
            classTypes[ typeof( Int16) ] = TypeCodeType.SHORT;
            classTypes[ typeof( Char ) ] = TypeCodeType.CHAR;
            classTypes[ typeof( Int32 ) ] = TypeCodeType.INT;
            classTypes[ typeof( Int64 ) ] = TypeCodeType.LONG;
            classTypes[ typeof( Single) ] = TypeCodeType.FLOAT;
            classTypes[ typeof( Double) ] = TypeCodeType.DOUBLE;
        }

        /// <summary>
        /// Change coder for specified type.
        /// </summary>
        /// <param name="type">primitive type type</param>
        /// <param name="coder">replacement coder</param>
        /// <returns>old coder for type</returns>
        public static JSCoder SetCoder(TypeCodeType type, JSCoder coder)
        {
            // The enum value is used directly as the table index, so it must fall within the table
            // bounds. The table is static, so the change affects every later encode and decode
            // through this type code; the old coder is returned so a caller can put it back with
            // another SetCoder call.
            int index = (int)type;
            if ( index < 0 || index >= JSBaseTypes.baseTypes.Length )
            {
                throw new ArgumentOutOfRangeException("type");
            }
            if (coder == null)
            {
                throw new ArgumentNullException("coder");
            }

            JSCoder oldCoder = JSBaseTypes.baseTypes[index].coder;
            JSBaseTypes.baseTypes[index].coder = coder;
            return oldCoder;
        }
        
        /// <summary>
        /// Writes a string as a 4-byte length prefix holding the UTF-8 byte count, followed by
        /// those bytes; null is written as the prefix -1 alone. For example, "é" is one char but
        /// two UTF-8 bytes, giving prefix 2 and 6 bytes in all. The empty string gives prefix 0 and
        /// 4 bytes, so it decodes back to an empty string rather than null.
        /// </summary>
        internal sealed class JSStringCoder : AbstractJSCoder
        {
            static System.Text.UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding(
                false,  /* do not emit a leading byte order mark */
                true ); /* throw an exception on invalid characters */

            JSBaseTypes enclosingInstance;
            public JSStringCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            /// <summary>
            /// AnySimpleTypeCoder and JSSimpleListCoder use this as the encoded size, so it must
            /// match what Encode writes: 4 for null, otherwise the UTF-8 byte count plus the 4-byte
            /// prefix.
            /// </summary>
            public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    return len_ByteArrayLength;
                }
                else
                {
                    return System.Text.Encoding.UTF8.GetByteCount((string)val) + len_ByteArrayLength;
                }
            }
            /// <summary>
            /// Accepts only a string or null; any other runtime type raises a schema violation
            /// naming that type.
            /// </summary>
            public override Object Validate( Object val, int indirect )
            {
                if ( val is string || val == null)
                {
                    return val;
                }
                else
                {
                    throw new JMFSchemaViolationException( val.GetType().FullName );
                }
            }
            /// <summary>
            /// Writes the prefix first, then the bytes directly after it, and returns the offset
            /// following them. The strict encoder throws on characters it cannot encode, such as an
            /// unpaired surrogate.
            /// </summary>
            public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    ArrayUtil.WriteInt(frame, offset, NULL_SIGNATURE);
                    offset += len_ByteArrayLength;
                }
                else
                {
                    int size = 0;
                    string strVal = val as string;
                    if( strVal != null ) 
                    {
                        // The prefix counts bytes, not chars, so it is computed with the same
                        // encoder before GetBytes writes the data after the 4 prefix bytes.
                        size = utf8Encoding.GetByteCount(strVal);
                        ArrayUtil.WriteInt(frame, offset, size);
                        utf8Encoding.GetBytes(strVal, 0, strVal.Length, frame, offset + len_ByteArrayLength);
                    }
                    offset += size + len_ByteArrayLength;
                }
                return offset;
            }
            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                // A prefix of -1 returns null without reading further bytes; any other length goes
                // through JSListCoder.SanityCheck before the bytes are read.
                int length = ArrayUtil.ReadInt(frame, offset);
                if (length == NULL_SIGNATURE)
                {
                    return null;
                }
                JSListCoder.SanityCheck(length, frame, offset);
                offset += len_ByteArrayLength;
                // Decoding failures are rethrown as ArgumentException, with the original exception
                // kept as the inner exception.
                try
                {
                    return System.Text.Encoding.UTF8.GetString(frame, offset, length);
                }
                catch( Exception e)
                {
                    throw new System.ArgumentException( null, e);
                }
            }
            public override object Copy(Object val, int indirect)
            {
                // strings and ints and the rest of these types are immutable.
                return val;
            }
        }

        /// <summary>
        /// Encodes a qualified name as three strings in a row, each in the string coder's format:
        /// namespace, local name, prefix. A name containing a colon is split there into prefix and
        /// local part; otherwise the prefix is empty. For example, name "p:item" in namespace
        /// "urn:x" is written as "urn:x", "item", "p", and a null value writes three null strings,
        /// 12 bytes.
        /// </summary>
        internal sealed class JSQNameCoder : AbstractJSCoder
        {
            /// <summary>
            /// Splits the name exactly as Encode does, so the sum of the three string lengths
            /// equals the bytes Encode writes.
            /// </summary>
            public override int GetEncodedLength(Object val, int indirect, JMFMessage msg)
            {
                string ns = null;
                string name = null;
                string prefix = null;
                if (val != null)
                {
                    System.Xml.XmlQualifiedName qname = (System.Xml.XmlQualifiedName)val;
                    ns = qname.Namespace;
                    string fullName = qname.Name;
                    if (fullName.IndexOf(':') > -1)
                    {
                        string[] nameParts = fullName.Split(new char[] { ':' });
                        prefix = nameParts[0];
                        name = nameParts[1];
                    }
                    else
                    {
                        name = fullName;
                        prefix = "";
                    }
                }
                return StringCoder.GetEncodedLength(ns, indirect, msg) + StringCoder.GetEncodedLength(name, indirect, msg) + StringCoder.GetEncodedLength(prefix, indirect, msg);
            }

            public override Object Validate( Object val, int indirect )
            {
                if ( val is System.Xml.XmlQualifiedName|| val == null)
                {
                    return val;
                }
                else
                {
                    throw new JMFSchemaViolationException( val.GetType().FullName );
                }
            }

            /// <summary>
            /// Each StringCoder.Encode call returns the offset after its string, which becomes the
            /// start of the next one.
            /// </summary>
            public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage msg)
            {
                string ns = null;
                string name = null;
                string prefix = null;
                if (val != null)
                {
                    System.Xml.XmlQualifiedName qname = (System.Xml.XmlQualifiedName)val;
                    ns = qname.Namespace;
                    string fullName = qname.Name;
                    if (fullName.IndexOf(':') > -1)
                    {
                        string[] nameParts = fullName.Split(new char[] { ':' });
                        prefix = nameParts[0];
                        name = nameParts[1];
                    }
                    else
                    {
                        name = fullName;
                        prefix = "";
                    }
                }
                offset = StringCoder.Encode(frame, offset, ns, indirect, msg);
                offset = StringCoder.Encode(frame, offset, name, indirect, msg);
                offset = StringCoder.Encode(frame, offset, prefix, indirect, msg);
                return offset;
            }

            /// <summary>
            /// StringCoder.Decode returns only the value, not the next offset, so the first two
            /// length prefixes are read here to find where each string starts; a -1 prefix takes
            /// just its own 4 bytes.
            /// </summary>
            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage msg)
            {
                int initialOffset = offset;
                int length = ArrayUtil.ReadInt(frame, offset);
                offset += len_ByteArrayLength;
                if (length != NULL_SIGNATURE )
                {
                    offset += length;
                }
                int localNameOffset = offset;

                length = ArrayUtil.ReadInt(frame, offset);
                offset += len_ByteArrayLength;
                if (length != NULL_SIGNATURE)
                {
                    offset += length;
                }

                string namespaceURI = (string)StringCoder.Decode(frame, initialOffset, indirect , msg);
                string localName = (string)StringCoder.Decode( frame,
                                                                      localNameOffset,
                                                                       indirect,
                                                                       msg );
                string prefix = (string)StringCoder.Decode( frame,
                                                                  offset,
                                                                  indirect,
                                                                  msg );

                // The result holds "prefix:localName", or just localName when the stored prefix
                // is empty. A null local name means a null qualified name was encoded.
                if (localName == null)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(prefix))
                {
                    return new System.Xml.XmlQualifiedName(localName, namespaceURI);
                }
                return new System.Xml.XmlQualifiedName(prefix + ":" + localName, namespaceURI);
            }

            public override Object Copy(Object val, int indirect)
            {
                // strings and ints and the rest of these types are immutable.
                return val;
            }
        }

        /// <summary>
        /// Uses the same framing as strings: a 4-byte length, then the raw bytes, with -1 for null,
        /// so a null array and an empty array (prefix 0) stay distinct. The DMF methods read and
        /// write the same layout as the JMF ones.
        /// </summary>
        internal class JSByteArrayCoder : AbstractJSCoder
        {
            JSBaseTypes enclosingInstance;
            public JSByteArrayCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            /// <summary>
            /// Returns 4 for null, otherwise the array length plus 4; a 10-byte array takes 14.
            /// </summary>
            public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    return len_ByteArrayLength;
                }
                else
                {
                    return ((byte[]) val).Length + len_ByteArrayLength;
                }
            }

            public override Object Validate( Object val, int indirect )
            {
                if ( val is byte[] || val == null)
                {
                    return val;
                }
                else
                {
                    throw new JMFSchemaViolationException( val.GetType().FullName );
                }
            }

            public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    ArrayUtil.WriteInt(frame, offset, NULL_SIGNATURE);
                    offset += len_ByteArrayLength;
                }
                else
                {
                    byte[] val1 = (byte[])val;
                    ArrayUtil.WriteInt(frame, offset, val1.Length);
                    Array.Copy(val1, 0, frame, offset + len_ByteArrayLength, val1.Length);
                    offset += len_ByteArrayLength + val1.Length;
                }
                return offset;
            }

            /// <summary>
            /// Copies the bytes into a new array, so the returned value does not share storage with
            /// the frame.
            /// </summary>
            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int length = ArrayUtil.ReadInt(frame, offset);
                if (length == NULL_SIGNATURE)
                {
                    return null;
                }
                JSListCoder.SanityCheck(length, frame, offset);
                byte[] val = new byte[length];
                Array.Copy(frame, offset + len_ByteArrayLength, val, 0, length);
                return val;
            }
 
            /// <summary>
            /// Overrides the DMF entry point with exactly the same layout as Encode.
            /// </summary>
            public override int EncodeDMF(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    ArrayUtil.WriteInt(frame, offset, NULL_SIGNATURE);
                    offset += len_ByteArrayLength;
                }
                else
                {
                    byte[] val1 = (byte[])val;
                    ArrayUtil.WriteInt(frame, offset, val1.Length);
                    Array.Copy(val1, 0, frame, offset + len_ByteArrayLength, val1.Length);
                    offset += len_ByteArrayLength + val1.Length;
                }
                return offset;
            }

            public override Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int length = ArrayUtil.ReadInt(frame, offset);
                if (length == NULL_SIGNATURE)
                {
                    return null;
                }
                JSListCoder.SanityCheck(length, frame, offset);
                byte[] val = new byte[length];
                Array.Copy(frame, offset + len_ByteArrayLength, val, 0, length);
                return val;
            }

            /// <summary>
            /// Returns the same array reference, so a change to the returned array is also a change
            /// to the original.
            /// </summary>
            public override Object Copy(Object val, int indirect)
            {
                return val;
            }
        }

        /// <summary>
        /// Writes a fixed-size byte array as one marker byte followed by exactly size_ bytes. The
        /// marker is 0 for null and size_ otherwise; with the 8-byte coder, an 8-byte array takes 9
        /// bytes with marker 8. The encoded width is size_ + 1 whether or not the value is null.
        /// </summary>
        internal class JSByteFixedCoder : AbstractJSCoder
        {
            /// <summary>
            /// The required payload length, set once by the constructor; the shared instances use 8
            /// and 12.
            /// </summary>
            int size_;
            JSBaseTypes enclosingInstance;
            public JSByteFixedCoder(JSBaseTypes enclosingInstance, int size)
            {
                size_ = size;
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
            {
                return size_ + 1;
            }

            /// <summary>
            /// Null passes, and a byte array passes only when its length equals size_, so a 7-byte
            /// array given to the 8-byte coder is rejected with a message giving both sizes. Any
            /// other type is rejected by name.
            /// </summary>
            public override Object Validate( Object val, int indirect )
            {
                if (val == null)
                {
                    return val;
                }
                byte[] byteVal = val as byte[];
                if (byteVal != null)
                {
                    if (byteVal.Length == size_)
                    {
                        return val;
                    }
                    else
                    {
                        throw new JMFSchemaViolationException( "byte" + size_+ " size: " + byteVal.Length );
                    }
                }
                throw new JMFSchemaViolationException( val.GetType().FullName );
            }

            /// <summary>
            /// For null only the marker is written, and the returned offset still skips the size_
            /// bytes after it, so every encoding of this type has the same width.
            /// </summary>
            public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    frame[offset] = 0;
                }
                else
                {
                    frame[offset] = (byte)size_;
                    Array.Copy((byte[])val, 0, frame, offset + 1, size_);
                }
                return offset + size_ + 1;
            }

            /// <summary>
            /// A marker of 0 decodes to null; any other marker that is not size_ means the frame
            /// does not hold this type, and a corruption error is raised.
            /// </summary>
            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int length = frame[offset];
                if (length == 0)
                {
                    return null;
                }
                if (length != size_)
                {
                    throw new JMFMessageCorruptionException( "Bad length: "  + " at offset " + offset );
                }
                byte[] val = new byte[size_];
                Array.Copy(frame, offset + 1, val, 0, size_);
                return val;
            }
            public override Object Copy(Object val, int indirect)
            {
                return val;
            }
        }

        /// <summary>
        /// Writes a BigDecimalHolder as a 4-byte length taken from its Length property, followed by
        /// the holder's own encoding, and rebuilds a holder from that slice of the frame on decode.
        /// Null cannot be represented: Validate rejects it, and the other methods cast without a
        /// null check.
        /// </summary>
        internal class JSBigDecimalCoder : AbstractJSCoder
        {
            JSBaseTypes enclosingInstance;
            public JSBigDecimalCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
            {
                return len_ByteArrayLength + ((BigDecimalHolder)val).Length;
            }

            public override Object Validate( Object val, int indirect )
            {
                if ( val is BigDecimalHolder)
                {
                    return val;
                }
                if (val == null)
                {
                    throw new JMFSchemaViolationException( "BigDecimal==null" );
                }
                throw new JMFSchemaViolationException( val.GetType().FullName );
            }

            public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                BigDecimalHolder val1 = (BigDecimalHolder)val;
                ArrayUtil.WriteInt(frame, offset, val1.Length);
                // The holder writes its bytes after the prefix and returns the offset following
                // them, which is passed back unchanged.
                return val1.Encode(frame, offset + len_ByteArrayLength);
            }

            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int length = ArrayUtil.ReadInt(frame, offset);
                JSListCoder.SanityCheck(length, frame, offset);
                return new BigDecimalHolder(frame, offset + len_ByteArrayLength, length);
            }
            public override Object Copy(Object val, int indirect)
            {
                return val;
            }
        }

        /// <summary>
        /// Stores a DateTime as an 8-byte count of whole milliseconds relative to the instant whose
        /// tick count is ticksWhenDots. Null is rejected by both Validate and Encode.
        /// </summary>
        internal class JSDateCoder : AbstractJSCoder
        {
            JSBaseTypes enclosingInstance;
            public JSDateCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
            {
                return len_Long;
            }

            public override Object Validate( Object val, int indirect )
            {
                if ( val is DateTime)
                {
                    return val;
                }
                if (val == null)
                {
                    throw new JMFSchemaViolationException( "DateTime==null" );
                }
                throw new JMFSchemaViolationException( val.GetType().FullName );
            }

            /// <summary>
            /// Tick count subtracted before converting to milliseconds; Decode adds it back.
            /// </summary>
            static long ticksWhenDots = 621355968000000000L;

            public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    throw new ArgumentNullException("val");
                }
                // Integer division drops sub-millisecond ticks, truncating toward zero: a value
                // 15,000 ticks after the base encodes as 1 and decodes to 10,000 ticks after it.
                // The DateTime Kind is not written.
                ArrayUtil.WriteLong(frame, offset, (((DateTime)val).Ticks - ticksWhenDots) / TimeSpan.TicksPerMillisecond);
                return offset + len_Long;
            }
            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                // The DateTime(long) constructor gives Kind Unspecified, whatever Kind the encoded
                // value had.
                return new DateTime(ArrayUtil.ReadLong(frame, offset) * TimeSpan.TicksPerMillisecond + ticksWhenDots);
            }
            public override Object Copy(Object val, int indirect)
            {
                return val;
            }
        }

        /// <summary>
        /// Writes a BigInteger as a 4-byte byte count followed by the bytes of ToByteArray, and
        /// rebuilds it with the BigInteger(byte[]) constructor. Null is rejected by Validate and by
        /// Encode.
        /// </summary>
        internal class JSBigIntegerCoder : AbstractJSCoder
        {
            JSBaseTypes enclosingInstance;
            public JSBigIntegerCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            /// <summary>
            /// The payload is sized as BitLength / 8 + 1 with integer division: a BitLength of 7
            /// gives 1 byte, and 8 gives 2.
            /// </summary>
            public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
            {
                // a fixed length prefix of len_ByteArrayLength bytes followed
                // by the bytes that represent the actual integer value.
                return len_ByteArrayLength + ((BigInteger) val).BitLength / 8 + 1;
            }

            public override Object Validate( Object val, int indirect )
            {
                if ( val is BigInteger)
                {
                    return val;
                }
                if (val == null)
                {
                    throw new JMFSchemaViolationException( "BigInteger==null" );
                }
                throw new JMFSchemaViolationException( val.GetType().FullName );
            }

            public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                if (val == null)
                {
                    throw new ArgumentNullException();
                }

                // The length prefix is taken from the array actually produced, so Decode reads
                // back exactly the bytes written.
                byte[] bytes = ((BigInteger)val).ToByteArray();
                ArrayUtil.WriteInt(frame, offset, bytes.Length);
                ArrayUtil.WriteBytes(frame, offset + len_ByteArrayLength, bytes);
                return offset + len_ByteArrayLength + bytes.Length;
            }
            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                int length = ArrayUtil.ReadInt(frame, offset);
                JSListCoder.SanityCheck(length, frame, offset);
                byte[] buf = new byte[length];
                Array.Copy(frame, offset + len_ByteArrayLength, buf, 0, length);
                return new BigInteger(buf);
            }
            public override Object Copy(Object val, int indirect)
            {
                return val;
            }
        }

        /// <summary>
        /// Encodes a JMFAddress as its Content byte array in the byte array coder's format, and
        /// wraps decoded bytes in a new JMFAddress. A null address passes through as a null array,
        /// so it is written as the -1 prefix and decodes back to null.
        /// </summary>
        internal class JSIDREFCoder : AbstractJSCoder
        {
            JSBaseTypes enclosingInstance;
            public JSIDREFCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
        
            public override int GetEncodedLength(Object value, int indirect, JMFMessage message)
            {
                if (value != null)
                {
                    value = ((JMFAddress)value).Content;
                }
                return ByteArrayCoder.GetEncodedLength( value, indirect, message );
            }

            public override Object Validate( Object val, int indirect )
            {
                if ( val is JMFAddress|| val == null)
                {
                    return val;
                }
                else
                {
                    throw new JMFSchemaViolationException( val.GetType().FullName );
                }
            }
            
            public override int Encode(byte[] frame, int offset, Object value, int indirect, JMFMessage message)
            {
                if (value != null)
                {
                    value = ((JMFAddress)value).Content;
                }
                return ByteArrayCoder.Encode(frame, offset, value , indirect, message );
            }

            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                Object value=ByteArrayCoder.Decode(frame, offset, indirect, message);
                if (value != null)
                {
                    value = new JMFAddress((byte[])value);
                }
                return value;
            }

            /// <summary>
            /// Returns a new JMFAddress built by its copy constructor from the given one.
            /// </summary>
            public override Object Copy(Object val, int indirect)
            {
                return new JMFAddress((JMFAddress)val);
            }
        }

        /// <summary>
        /// Encodes a list as a 4-byte total length, a 4-byte element count, then each element in
        /// the any-simple-type format, so every element carries its own type code. The total length
        /// counts everything after the first 4 bytes. For a list holding just "ab", the element
        /// takes 11 bytes, the total written is 15, and the whole encoding is 19 bytes.
        /// </summary>
        internal class JSSimpleListCoder : AbstractJSCoder
        {
            JSBaseTypes enclosingInstance;
            public JSSimpleListCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            /// <summary>
            /// Starts with the 8 bytes of the two headers and adds each element's tagged size.
            /// Validate rejects a null list, and null elements are encoded as null strings.
            /// </summary>
            public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
            {
                int size = (len_ByteArrayLength*2);
                foreach (Object o in (IList)val)
                {
                    size += AnySimpleTypeCoder.GetEncodedLength(o, indirect, message);
                }
                return size;
            }

            public override Object Validate( Object val, int indirect )
            {
                if ( val is IList)
                {
                    return val;
                }
                if (val == null)
                {
                    throw new JMFSchemaViolationException( "IList== null" );
                }
                throw new JMFSchemaViolationException( val.GetType().FullName );
            }

            /// <summary>
            /// The count is written first, and the total length is back-filled at offset only after
            /// all elements are written, because only then is it known: off - offset - 4 is
            /// everything after the length field.
            /// </summary>
            public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                IList list = (IList)val;
                ArrayUtil.WriteInt(frame, offset + len_ByteArrayLength, list.Count);
                int off = offset + (len_ByteArrayLength*2);
                foreach (Object o in list)
                {
                    off = AnySimpleTypeCoder.Encode(frame, off, o, indirect, message);
                }
                ArrayUtil.WriteInt(frame, offset, off - offset - len_ByteArrayLength);
                return off;
            }

            /// <summary>
            /// The leading total length is not read; the count drives the loop. The step to the
            /// next element is each element's own 4-byte prefix value, which covers the type byte
            /// and the value, plus the 4 prefix bytes themselves. The result is an ArrayList
            /// whatever list type was encoded.
            /// </summary>
            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                IList result = new ArrayList();
                int length = ArrayUtil.ReadInt(frame, offset + len_ByteArrayLength);
                int currentOffset = offset + (len_ByteArrayLength*2);
                for (int i=0; i<length; i++)
                {
                    result.Add(AnySimpleTypeCoder.Decode(frame, currentOffset, indirect, message));
                    currentOffset += len_ByteArrayLength + ArrayUtil.ReadInt(frame, currentOffset);                
                }
                return result;
            }
            /// <summary>
            /// Makes a shallow copy into a new ArrayList; the elements themselves are shared with
            /// the original.
            /// </summary>
            public override Object Copy(Object val, int indirect)
            {
                return new ArrayList((ICollection)val);
            }
        }

        /// <summary>
        /// Encodes a value whose type is chosen at run time as a 4-byte length, one byte holding
        /// the baseTypes index, then the value in that type's coder format. The length counts the
        /// type byte plus the inner encoding. For the string "ab", the inner string encoding is 6
        /// bytes, so the length written is 7, the type byte is 9 and the total is 11 bytes.
        /// </summary>
        internal class JSAnySimpleTypeCoder : AbstractJSCoder
        {
            JSBaseTypes enclosingInstance;
            public JSAnySimpleTypeCoder(JSBaseTypes enclosingInstance)
            {
                InitBlock( enclosingInstance );
            }
            private void InitBlock(JSBaseTypes enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public JSBaseTypes Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            /// <summary>
            /// Finds the baseTypes index for a value's runtime type. Null maps to 9 and any IList
            /// except byte[] maps to 16; arrays implement IList, so without the byte[] exclusion
            /// byte arrays would be sent to the list coder. Other values need an exact classTypes
            /// entry for their runtime type, so a type derived from a listed class, or an unlisted
            /// type such as decimal, is rejected. The two literals must stay equal to the positions
            /// of the string and simple list entries in the table.
            /// </summary>
            int GetTypeInfo(Object val)
            {
                if (val == null)
                {
                    // index of the string coder, which encodes null
                    return 9;
                }
                if (val is IList && val.GetType() != typeof(byte[]))
                {
                    // index of the simple list coder
                    return 16;
                }
                Type type = val.GetType();
                Object result = classTypes[type];
                if ( result == null )
                {
                    throw new JMFSchemaViolationException( val.GetType().FullName );
                }
                else
                {
                    return (int)result;
                }
            }

            /// <summary>
            /// Returns 1 for the type byte plus 4 for the length prefix plus the inner size; the
            /// inner coder is called with indirect 0.
            /// </summary>
            public override int GetEncodedLength(Object val, int indirect, JMFMessage message)
            {
                JSBaseTypes baseType = baseTypes[GetTypeInfo( val )];
                return 1 + len_ByteArrayLength + baseType.coder.GetEncodedLength(val, 0, message);
            }

            /// <summary>
            /// Validation goes to the coder chosen by runtime type, so an unlisted type fails in
            /// GetTypeInfo before any coder sees it.
            /// </summary>
            public override Object Validate( Object val, int indirect )
            {
                return baseTypes[GetTypeInfo( val )].coder.Validate(val, 0);
            }

            public override int Encode( byte[] frame, int offset, Object val, int indirect, JMFMessage message)
            {
                int type = GetTypeInfo(val);
                JSBaseTypes baseType = baseTypes[type];

                // The length covers the type byte and the inner encoding, which lets
                // JSSimpleListCoder.Decode step over the element without working out its size.
                ArrayUtil.WriteInt(frame, offset, 1 + baseType.coder.GetEncodedLength(val, 0, message));
                frame[offset + len_ByteArrayLength] = (byte)type;
                return baseType.coder.Encode(frame, offset + 1 + len_ByteArrayLength, val, 0, message);
            }
            public override Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
            {
                // The type byte sits right after the 4-byte length. Casting to sbyte turns bytes
                // above 127 negative, so they fail the range check along with 0, codes past the
                // table end and null slots, and a corruption error is raised rather than an index
                // fault.
                int type = ((sbyte) frame[offset + 4]);
                if (type <= 0 || type >= baseTypes.Length || baseTypes[type] == null)
                {
                    throw new JMFMessageCorruptionException( "Bad type: " + type + " at offset " + offset );
                }
                return baseTypes[type].coder.Decode(frame, offset + len_ByteArrayLength + 1, 0, message);
            }

            /// <summary>
            /// Copies through the coder for the value's type, so lists become new ArrayLists and
            /// addresses become new JMFAddress objects, as those coders' Copy methods do.
            /// </summary>
            public override Object Copy(Object val, int indirect)
            {
                return baseTypes[GetTypeInfo(val)].coder.Copy(val, 0);
            }
        }
    }
}
