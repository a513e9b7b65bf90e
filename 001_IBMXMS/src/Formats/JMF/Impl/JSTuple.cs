using System;
using System.Text;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// Ordered record of field types. When boxed, it is also carried as a nested message value.
    /// </summary>
    sealed class JSTuple : JSField, JMFTupleType
    {
        public JSTuple()
        {
        }

        JSType[] fields;

        JSVariant[] dominated;


        public int FieldCount
        {
            get
            {
                if (fields != null)
                    return fields.Length;
                return 0;
            }
        }

        public JMFType GetField(int position)
        {
            // Only the upper end is checked here; a negative position throws from the array access
            // instead.
            if (position >= FieldCount)
                throw new ArgumentException("Invalid tuple field.");
            return fields[position];
        }

        public void AddField(JMFType field)
        {
            if (field == null)
                throw new ArgumentNullException("Tuple field cannot be null.");

            JSType jsField = (JSType)field;

            if (fields == null)
            {
                // empty tuple
                fields = new JSType[1];
            }
            else
            {
                // replace the array by a new array where there is enough fields
                JSType[] tmpFields = fields;
                // The array grows by one on each add, so building n fields copies O(n²) elements.
                fields = new JSType[tmpFields.Length + 1];
                Array.Copy(tmpFields, 0, fields, 0, tmpFields.Length);
            }
            jsField.parent = this;
            // The position is the field's index in fields, which UpdateAssociations and the
            // decoder rely on.
            jsField.siblingPosition = fields.Length - 1;
            fields[jsField.siblingPosition] = jsField;
        }

        protected override BigInteger SetMultiChoiceCountInternal()
        {
            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    // The result is the product of the fields' counts times the current value.
                    // Example: fields with counts 2 and 3, starting from 1, give 6.
                    multiChoiceCount = multiChoiceCount * fields[i].SetMultiChoiceCount();
                }
            }
            return multiChoiceCount;
        }

        public JSVariant[] DominatedVariants
        {
            get
            {
                // Computed on first access and cached, so fields added afterwards are not
                // reflected.
                if (dominated == null)
                {
                    ArrayList tmpDominated = new ArrayList();
                    GetDominatedVariants(tmpDominated);
                    dominated = (JSVariant[])tmpDominated.ToArray(typeof(JSVariant));
                }
                return dominated;
            }
        }
        // Gather a tuple's dominated variants
        // NB this code ignores list elements in the tuple, as required by the Java spec.
        private void GetDominatedVariants(System.Collections.IList dom)
        {
            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    JSType field = fields[i];
                    // Variants are collected directly, and nested tuples are flattened into the
                    // same list. Repeated fields are not searched.
                    if (field is JSVariant)
                    {
                        dom.Add(field);
                    }
                    else if (field is JSTuple)
                    {
                        ((JSTuple)field).GetDominatedVariants(dom);
                    }
                }
            }
        }

        public override void SetPriority(int NewPriority)
        {
            // A tuple has a priority of its own and also passes it to every field.
            base.SetPriority(NewPriority);
            if (fields != null)
                for (int i = 0; i < fields.Length; i++)
                    fields[i].SetPriority(NewPriority);
        }
        // pretty print this data type into the given string buffer
        public override void Format(StringBuilder fmt, Hashtable done, Hashtable toDo, int indention)
        {
            FormatName(fmt, indention);
            fmt.Append("[");

            if (fields != null)
            {
                fmt.Append("\n");
                for (int i = 0; i < fields.Length; i++)
                {
                    // DMF output separates fields by newline only, with no comma.
                    if (i > 0 && !IsDMF)
                        fmt.Append(",\n");
                    fields[i].Format(fmt, done, toDo, indention + 2);
                }
                fmt.Append("\n");
                Indent(fmt, indention);
            }
            fmt.Append("]");
        }

        // Create a JSTuple from a block of encoded data descriptions.
        // The limits parameter is used for sanity checking. It is an array where
        // first element is the offset to the remaning data in the buffer and the second
        // element is the offset to the end of data in the buffer.
        internal JSTuple(byte[] frame, int[] limits, bool isDMF)
        {
            int count = GetCount(frame, limits, isDMF); // 2-byte integer. NB is variable length in dmf

            // every field description takes at least one byte of the remaining data
            if (count < 0 || count > limits[1] - limits[0])
                throw new InvalidOperationException();

            // create field descriptions base on
            // count.
            fields = new JSType[count];

            for (int i = 0; i < count; i++)
            {
                // Each field reads from the shared limits cursor, so fields must be decoded in
                // frame order.
                fields[i] = CreateJSType(frame, limits, isDMF);
                fields[i].parent = this;
                fields[i].siblingPosition = i;
            }
        }

        // get the number of bytes required to encode this data type
        public override int EncodedTypeLength()
        {
            // Example: a tuple with two primitives without priority takes 3 + 2 + 2 = 7 bytes.
            int len = 3;   // TYPE_TUPLE_BYTE + TYPE_FIELD_COUNT_SHORT (total of 3 bytes)

            for (int i = 0; fields != null && i < fields.Length; i++)
            {
                len += fields[i].EncodedTypeLength();
            }

            return len;
        }

        // encode this data type into the given buffer, used in JMF message encode process
        public override void EncodeType(byte[] frame, int[] limits)
        {
            SetByte(frame, limits, 3);
            // The non-DMF count is a fixed 2 bytes, big-endian, read back by GetCount.
            SetCount(frame, limits, FieldCount);

            for (int i = 0; fields != null && i < fields.Length; i++)
            {
                fields[i].EncodeType(frame, limits);
            }
        }

        public override int EncodedDMFTypeLength()
        {
            int result = 1; // one byte for tuple tag
            if (boxed != null)
                result++;  // one byte for boxed variant type tag
            for (int i = 0; fields != null && i < fields.Length; i++)
                result += fields[i].EncodedDMFTypeLength();
            return result;
        }
        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            if (boxed != null)
                SetByte(frame, limits, 255); // tag for boxed variant type
            // no extra byte for tuple type
            SetDMFCount(frame, limits, FieldCount);
            for (int i = 0; fields != null && i < fields.Length; i++)
                fields[i].EncodeDMFType(frame, limits);
        }

        public override void UpdateAssociations(JMFType type)
        {
            base.UpdateAssociations(type);
            // Fields are matched by position, so both tuples must have the same number of fields.
            if (FieldCount != ((JSTuple)type).FieldCount)
                throw new InvalidOperationException();
            if (fields != null)
                for (int i = 0; i < fields.Length; ++i)
                    fields[i].UpdateAssociations(((JSTuple)type).GetField(i));
        }

        // reference the 01 schema message for a dominated tuple
        JSchema boxed;

        public JMFSchema Boxed
        {
            get
            {
                return boxed;
            }
        }

        internal JSchema Box(IDictionary context)
        {
            if (boxed == null)
            {
                // The context caches boxed schemas, so a tuple reached more than once shares one
                // schema.
                JSchema x = (JSchema)context[this];
                boxed = x;
                if (boxed == null)
                {
                    boxed = new JSchema(this, context, true);
                    if (context.Contains(this))
                    {
                        context[this] = boxed;
                    }
                    else
                    {
                        context.Add(this, boxed);
                    }
                }
            }
            return boxed;
        }

        // get the number of bytes required to hold the encoded attribute value
        public override int GetEncodedLength(object val, int indirect, JMFMessage message)
        {
            // message size (int) + encoded message
            return 4 + ((JSMessageImpl)val).EncodedLength;
        }

        public override int GetDMFEncodedLength(object val, int indirect, JMFMessage message)
        {
            return 4 + ((JSMessageImpl)val).DMFEncodedLength;
        }

        // ensure that the given value is valid for this type, cast the value if needed
        public override object Validate(object val, int indirect)
        {
            if (val is JSMessageImpl)
            {
                JSMessageImpl message = (JSMessageImpl)val;
                // Boxed values must be messages of exactly the boxed schema's id.
                if (boxed.ID != message.JMFSchema.ID)
                    throw new JMFSchemaViolationException("Incorrect schema for boxed variant.");
                return val;
            }
            throw new JMFSchemaViolationException(val == null ? "null" : val.GetType().FullName);
        }

        // Encode a data value of this type into a binary frame
        public override int Encode(byte[] frame, int offset, object val, int indirect, JMFMessage message)
        {
            // Values are not encoded through this type; only Decode and DecodeDMF are implemented.
            throw new NotSupportedException();
        }

        public override int EncodeDMF(byte[] frame, int offset, object val, int indirect, JMFMessage message)
        {
            throw new NotSupportedException();
        }

        // Decode a binary frame into an attribute value of this type
        public override object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            // The 4-byte length prefix is checked against the frame before the list view is built
            // over it.
            JSListCoder.SanityCheck(ArrayUtil.ReadInt(frame, offset), frame, offset);
            return new JSVaryingListImpl(frame, offset, this, indirect, true, (JSMessageData)message);
        }

        public override object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            JSListCoder.SanityCheck(ArrayUtil.ReadInt(frame, offset), frame, offset);
            return new JSVaryingListImpl(frame, offset, this, indirect, true, (JSMessageData)message);
        }

        // Copy the given value
        public override object Copy(object val, int indirect)
        {
            return ((JSMessageImpl)val).GetCopy();
        }
    }

    /// <summary>
    /// Base of all field descriptions. It holds tree links, names and associations, and the helpers
    /// for reading and writing descriptions through a limits cursor.
    /// </summary>
    public abstract class JSType : JMFType
    {
        /// <summary>
        /// These values are the type tags written into encoded descriptions; changing them breaks
        /// existing frames.
        /// </summary>
        internal const int DYNAMIC = 1;
        internal const int PRIMITIVE = 2;
        internal const int TUPLE = 3;
        internal const int VARIANT = 4;
        internal const int ARRAY = 5;
        internal const int ENUM = 6;

        internal const int PRIORITY = -1;

        /// <summary>
        /// -1 until the type is attached to a parent.
        /// </summary>
        internal int siblingPosition = -1;

        internal BigInteger multiChoiceCount = BigInteger.One;
        private string featureName;
        internal JSType parent;
        private object association;
        private bool referenceable;
        private bool isDMF;


        protected JSType()
        {

        }

        public abstract void SetPriority(int NewPriority);

        public abstract void Format(StringBuilder fmt, Hashtable done, Hashtable toDo, int indent);

        public abstract void EncodeType(byte[] frame, int[] limits);

        public abstract int EncodedTypeLength();

        public abstract void EncodeDMFType(byte[] frame, int[] limits);

        public abstract int EncodedDMFTypeLength();

        public virtual String FeatureName
        {
            set
            {
                featureName = value;
            }
            get
            {
                return featureName;
            }
        }

        public virtual JMFType Parent
        {
            get
            {
                return parent;
            }
        }
        public virtual int SiblingPosition
        {
            get
            {
                return siblingPosition;
            }
        }

        public virtual Object Association
        {
            set
            {
                association = value;
            }
            get
            {
                return association;
            }
        }

        public virtual Boolean Referenceable
        {
            set
            {
                referenceable = value;
            }
            get
            {
                return referenceable;
            }
        }

        public bool IsDMF
        {
            get
            {
                return isDMF;
            }
            set
            {
                isDMF = value;
            }
        }
        public virtual void UpdateAssociations(JMFType type)
        {
            // Associations are copied only between types of the same runtime class.
            if (type.GetType() != GetType())
                throw new InvalidOperationException();
            association = type.Association;
            featureName = type.FeatureName;
            referenceable = type.Referenceable;
        }
        public virtual BigInteger MultiChoiceCount
        {
            get
            {
                return multiChoiceCount;
            }
        }

        internal BigInteger SetMultiChoiceCount()
        {
            return SetMultiChoiceCountInternal();
        }

        protected virtual BigInteger SetMultiChoiceCountInternal()
        {
            return multiChoiceCount;
        }

        public override string ToString()
        {
            StringBuilder fmt = new StringBuilder();
            Hashtable todo = new Hashtable();
            Hashtable done = new Hashtable();
            done.Add(this, null);
            Format(fmt, done, todo, 0);
            while (todo.Count != 0)
            {
                Hashtable todo2 = new Hashtable();
                IDictionaryEnumerator i = todo.GetEnumerator();
                while (i.MoveNext())
                {
                    JSType x = (JSType)i.Key;
                    if (x != null)
                    {
                        if (!isDMF)
                            fmt.Append(",");
                        fmt.Append("\n");
                        done.Add(x, null);
                        x.Format(fmt, done, todo2, 0);
                    }
                }
                todo = todo2;
            }
            return fmt.ToString();
        }

        // formatting code
        // create amounts of whitespace to preserve indentation level
        protected virtual void FormatName(StringBuilder fmt, int indentLevel)
        {
            Indent(fmt, indentLevel);

            // then put feature name if it needs to be printed
            string name = FeatureName;
            if (name != null && name.Length > 0)
            {
                fmt.Append(name);
                // In DMF, a named tuple or repeated field is followed by a space instead of ": ".
                if (!isDMF || !(this is JSTuple || this is JSRepeated))
                    fmt.Append(": ");
                else
                    fmt.Append(" ");
            }
        }

        // create amounts of whitespace to preserve indentation level
        protected virtual void Indent(StringBuilder fmt, int indentLevel)
        {
            int i;
            for (i = 0; i < indentLevel; i++)
                fmt.Append(" ");
        }


        // utility for creating JSType objects from a buffer based on the datatype token
        internal static JSType CreateJSType(byte[] frame, int[] limits, bool isDMF)
        {
            // The tag read here is the first byte of every description. An unknown tag returns
            // null.
            int type = (sbyte)GetByte(frame, limits);
            JSType result = null;
            switch (type)
            {
                case JSType.PRIMITIVE:
                    result = new JSPrimitive(frame, limits);
                    break;
                case JSType.DYNAMIC:
                    result = new JSDynamic();
                    break;
                case JSType.ARRAY:
                    result = new JSRepeated(frame, limits, isDMF);
                    break;
                case JSType.TUPLE:
                    result = new JSTuple(frame, limits, isDMF);
                    break;
                case JSType.VARIANT:
                    result = new JSVariant(frame, limits, isDMF);
                    break;
                case JSType.ENUM:
                    result = new JSEnum();
                    break;
                case JSType.PRIORITY:
                    {
                        // The priority byte comes before the tag of the type it applies to.
                        int p = GetByte(frame, limits);
                        result = JSType.CreateJSType(frame, limits, isDMF);
                        result.SetPriority(p);
                    }
                    break;
                default:
                    return null;
            }
            // The DMF flag is set on every type built here, including nested ones, since each is
            // created through this method.
            if (result != null)
                result.IsDMF = isDMF;
            return result;
        }

        // utility for retrieving a byte array element
        // checks for bounds are made and index is automatically incremented each time
        // appropriate when the buffer contains alternating fields and values where the fields must be
        // indexed continuously
        internal static Byte GetByte(byte[] frame, int[] limits)
        {
            // limits[0] is the read position and limits[1] the end. Reading past the end throws
            // instead of reading outside the data.
            if (limits[0] < limits[1])
            {
                return frame[limits[0]++];
            }
            throw new InvalidOperationException();
        }

        // fetch a count of items from the frame at the given limits
        public static int GetCount(byte[] frame, int[] limits, bool isDMF)
        {
            if (false == isDMF)
            {
                // The count is 2 bytes, big-endian, and the high byte is signed. Example: 0x01
                // 0x2C gives 300, and a high byte of 0x80 or more gives a negative count.
                return (((sbyte)GetByte(frame, limits)) << 8 | GetByte(frame, limits) & 0xff);
            }
            else
            {
                // The sign-extended first byte keeps its low bits, so the prefix masks below still
                // work. Values 0 to 127 are the count itself, and 0xFF gives -1.
                int ucount = (sbyte)(GetByte(frame, limits) & 0xff);
                if (ucount < -1)
                {
                    if ((ucount & 0xc0) == 0x80)
                    {
                        // A 10 prefix means two bytes with 14 bits. Example: 0x81 0x2C gives
                        // 0x012C = 300.
                        ucount = (ucount & 0x3f) << 8
                                 | GetByte(frame, limits) & 0xff;
                    }
                    else if ((ucount & 0xe0) == 0xC0)
                    {
                        ucount = (ucount & 0x1f) << 16
                                 | (GetByte(frame, limits) & 0xff) << 8
                                 | GetByte(frame, limits) & 0xff;
                    }
                    else if ((ucount & 0xf0) == 0xE0)
                    {
                        ucount = (ucount & 0xf) << 24
                                 | (GetByte(frame, limits) & 0xff) << 16
                                 | (GetByte(frame, limits) & 0xff) << 8
                                 | GetByte(frame, limits) & 0xff;
                    }
                    else
                    {
                        // A first byte of 0xF0 to 0xFE does not match any defined length prefix.
                        throw new ArgumentException("frame");
                    }
                }
                return ucount;
            }
        }

        // utility for assigning a byte array element
        // checks for bounds are made and index is automatically incremented each time
        // appropriate when the buffer contains alternating fields and values where the fields must be
        // indexed continuously
        internal static void SetByte(byte[] frame, int[] limits, byte val)
        {
            if (limits[0] < limits[1])
            {
                frame[limits[0]++] = val;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        // utility for storing a count of items into the frame at the given limits
        public static void SetCount(byte[] frame, int[] limits, int count)
        {
            // The high byte is written first, matching the non-DMF GetCount.
            SetByte(frame, limits, (byte)SupportClass.URShift(count, 8));
            SetByte(frame, limits, (byte)count);
        }

        /// utility for storing a count of items into the marshalled frame as defined by the
        /// DMF spec, this uses one to four bytes with the leading bits of the first byte
        /// marking the length
        public static void SetDMFCount(byte[] frame, int[] limits, int count)
        {
            // A negative count becomes a large unsigned value above 0x0fffffff and is rejected.
            uint ucount = unchecked((uint)count);
            if ((ucount < 0) || (ucount > 0x0fffffff))
            {
                throw new ArgumentException("ucount = " + ucount);
            }
            else if (ucount < 0x80)
            {
                SetByte(frame, limits, (byte)ucount);
            }
            else if (ucount < 0x4000)
            {
                // Example: 300 becomes 0x812C and is written as 0x81 0x2C.
                ucount = ucount | 0x00008000;
                SetByte(frame, limits, unchecked((byte)SupportClass.URShift(ucount, 8)));
                SetByte(frame, limits, unchecked((byte)ucount));
            }
            else if (ucount < 0x200000)
            {
                // 3-byte form: prefix 110 and 21 bits, for counts below 0x200000.
                ucount = ucount | 0x00c00000;
                SetByte(frame, limits, unchecked((byte)SupportClass.URShift(ucount, 16)));
                SetByte(frame, limits, unchecked((byte)SupportClass.URShift(ucount, 8)));
                SetByte(frame, limits, unchecked((byte)ucount));
            }
            else if (ucount <= 0x0fffffff)
            {
                // 4-byte form: prefix 1110 and 28 bits, the largest count accepted.
                ucount = ucount | unchecked((uint)0xe0000000);
                SetByte(frame, limits, unchecked((byte)SupportClass.URShift(ucount, 24)));
                SetByte(frame, limits, unchecked((byte)SupportClass.URShift(ucount, 16)));
                SetByte(frame, limits, unchecked((byte)SupportClass.URShift(ucount, 8)));
                SetByte(frame, limits, unchecked((byte)ucount));
            }
        }
    }
}
