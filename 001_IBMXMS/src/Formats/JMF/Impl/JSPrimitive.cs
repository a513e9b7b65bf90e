using System;
using System.Text;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// Primitive field description that forwards every value operation to the coder of the base
    /// type picked by its TypeCode.
    /// </summary>
    sealed class JSPrimitive : JSField, JMFPrimitiveType, JMFFieldDef
    {
        public JSPrimitive()
        {

        }

        /// <summary>
        /// Kept in step with typeCode by the TypeCode setter and the frame constructor, so every
        /// coder call below uses the current type.
        /// </summary>
        private JSBaseTypes baseType;   // base object used in encode/decode

        // TypeCode denotes the data type of this primitive
        private TypeCodeType typeCode;

        // The XSD name of this type.
        private string xsdTypeName;

        // these (poorly named) strings are used in the format method to pretty print the type
        // The order of these names must be the same as the TypeCodeType enum.
        private String[] typeNames = { null,
									   "boolean", "byte", "short", "unsignedShort",
									   "int", "long", "float", "double", "string",
									   "decimal", "dateTime", "hexBinary", "anySimpleType",
									   "integer", "IDREF", "NMTOKENS",
									   "byte8", "byte12", "QName", "Object" };
        // The order of these names must correspond to that of the TypeCodeType enum.
        private String[] dmfTypeNames = { null,
										  "boolean", "byte", "short", "char",
										  "int", "long", "float", "double", "String",
                                          "decimal", "dateTime", "ByteArray", "anySimpleType",
                                          "integer", "IDREF", "NMTOKENS",
                                          "byte8", "byte12", "QName", "Object" };

        // Locate the type code corresponding to the given XSD name.
        public String XSDTypeName
        {
            // Returns the last name assigned, which may differ from the one a direct TypeCode
            // assignment implies.
            get
            {
                return xsdTypeName;
            }
            // The name is stored before the lookup, so an unknown name still replaces it even
            // though the setter then throws.
            set
            {
                this.xsdTypeName = value;

                // Look the XSD name up ...
                object c = JSBaseTypes.xsdTypeNames[value];
                if (c == null)
                    throw new ArgumentException("XSDTypeName=" + value);

                // Change the TypeCode
                TypeCode = (TypeCodeType)c;
            }
        }
        public System.Type JavaClass
        {
            get
            {
                return baseType.type;
            }
        }
        public int JavaClassSize
        {
            get
            {
                return baseType.typeSize;
            }
        }
        // TypeCode denotes the data type of this primitive
        public TypeCodeType TypeCode
        {
            get
            {
                return typeCode;
            }
            set
            {
                // Rejects undefined codes before they are used as an index into baseTypes and the
                // name tables.
                if (!Enum.IsDefined(typeof(TypeCodeType), value))
                    throw new ArgumentOutOfRangeException("value", "Not a valid TypeCode");
                typeCode = value;
                baseType = JSBaseTypes.baseTypes[(int)value];
            }
        }
        public int Length
        {
            get
            {
                return baseType.length;
            }
        }

        public override int GetEncodedLength(object val, int indirect, JMFMessage message)
        {
            return baseType.coder.GetEncodedLength(val, 0, message);
        }

        public override int GetDMFEncodedLength(object val, int indirect, JMFMessage message)
        {
            return baseType.coder.GetDMFEncodedLength(val, 0, message);
        }

        public override object Validate(object val, int indirect)
        {
            return baseType.coder.Validate(val, 0);
        }

        public override int Encode(byte[] frame, int offset, object val, int indirect, JMFMessage message)
        {
            // Indirect is always passed as 0, because a primitive holds a single value with no
            // repetition levels of its own.
            return baseType.coder.Encode(frame, offset, val, 0, message);
        }

        public override int EncodeDMF(byte[] frame, int offset, object val, int indirect, JMFMessage message)
        {
            return baseType.coder.EncodeDMF(frame, offset, val, 0, message);
        }

        public override object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return baseType.coder.Decode(frame, offset, 0, message);
        }

        public override object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return baseType.coder.DecodeDMF(frame, offset, 0, message);
        }

        public override object Copy(object val, int indirect)
        {
            return baseType.coder.Copy(val, 0);
        }

        public override void Format(StringBuilder fmt, Hashtable done, Hashtable todo, int indent)
        {
            FormatName(fmt, indent);
            // Both tables are indexed by the TypeCode value, with slot 0 left null, so a new
            // TypeCode needs an entry at the same position in both.
            String typeName = IsDMF ? dmfTypeNames[(int)typeCode] : typeNames[(int)typeCode];
            // add the primitive name
            fmt.Append(typeName);
            FormatPriority(fmt);
        }

        // create JSPrimitives given a binary frame (produced by JMFType.Encode)
        // The limits parameter is an array where first element is the offset to the remaining data in the buffer
        // and the second element is the offset to the end of data in the buffer
        internal JSPrimitive(byte[] frame, int[] limits)
        {
            // The code read from the frame is not checked with Enum.IsDefined, so an unknown byte
            // reaches the baseTypes index directly.
            this.typeCode = (TypeCodeType)GetByte(frame, limits);
            this.baseType = JSBaseTypes.baseTypes[(int)typeCode];
        }

		public override int EncodedTypeLength()
		{
			// type tag is one byte followed by a one byte typecode (total of 2 bytes)
			return 2 + PriorityLength;
		}

		public override void EncodeType(byte[] frame, int[] limits)
		{
			// The priority prefix must come first because the decoder reads it before the type
			// tag.
			EncodePriority(frame, limits);
			// 2 is the PRIMITIVE tag that CreateJSType switches on.
			SetByte(frame, limits, 2);
			SetByte(frame, limits, (byte)typeCode);
		}

		public override int EncodedDMFTypeLength()
		{
			// type in DFM context is only one byte in length, add priority length
			return 1 + DMFPriorityLength;
		}

		public override void EncodeDMFType(byte[] frame, int[] limits)
		{
			EncodeDMFPriority(frame, limits);
			// In DMF there is no separate tag; the single byte is the type code mapped to its DMF
			// equivalent.
			SetByte(frame, limits, (byte)DMFUtils.DMFTypeCode(typeCode));
		}

	}
}
