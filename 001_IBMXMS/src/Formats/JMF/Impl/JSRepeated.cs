using System;
using System.Text;
using System.Collections;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// Repeated field: one item type with optional occurrence bounds. Only the item type takes part
    /// in the encoded description.
    /// </summary>
    sealed class JSRepeated : JSType, JMFRepeatedType
    {

        public JSRepeated()
        {
        }

        // bounds on the number of occurrences of this type.
        // if null, array is 0*
        int[] limits;

        JSType itemType;

        // create a JSRepeated type from a binary frame produced by JMFType.Encode
        // The limits parameter is an array where first element is the offset to the remaining
        // data in the buffer and the second element is the offset to the end of data in the buffer
        internal JSRepeated(byte[] frame, int[] limits, bool isDMF)
        {
            ItemType = JSType.CreateJSType(frame, limits, isDMF);
        }

        public int MinOccurs
        {
            get
            {
                if (limits != null)
                    return limits[0];
                return 0;
            }
        }
        public int MaxOccurs
        {
            get
            {
                if (limits != null)
                    return limits[1];
                // -1 means no upper bound.
                return -1;
            }
        }

        public JMFType ItemType
        {
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Repeated item cannot be null.");
                itemType = (JSType)value;
                // The item is always the sole child, so its sibling position is fixed at 0.
                itemType.parent = this;
                itemType.siblingPosition = 0;
            }
            get
            {
                return itemType;
            }
        }

        public void SetBounds(int minOccurs, int maxOccurs)
        {
            // maxOccurs -1 means unbounded, so only values below -1 are rejected.
            if (minOccurs < 0
            || maxOccurs < -1)
                throw new ArgumentException("Bounds cannot be negative.");

            // The order check is skipped when maxOccurs is 0 or -1. For example, SetBounds(5, 0)
            // is accepted.
            if (maxOccurs > 0
            && minOccurs > maxOccurs)
                throw new ArgumentException("Minimum bounds less than maximum bounds.");

            limits = new int[] { minOccurs, maxOccurs };
        }

        public override void SetPriority(int NewPriority)
        {
            // A repeated type has no priority of its own; the priority goes to the item.
            if (itemType != null)
                itemType.SetPriority(NewPriority);
        }

        // pretty print the content of this type
        public override void Format(StringBuilder fmt, Hashtable done, Hashtable toDo, int indention)
        {
            if (!IsDMF)
            {
                FormatName(fmt, indention);
                fmt.Append("*(\n");
                itemType.Format(fmt, done, toDo, indention + 2);
                fmt.Append("\n");
                Indent(fmt, indention);
                fmt.Append(")*");
            }
            else
            {
                itemType.Format(fmt, done, toDo, indention + 2);
                fmt.Append("\n");
                Indent(fmt, indention);
                fmt.Append("*");
            }
        }

        // get the number of bytes required to encode this data type
        public override int EncodedTypeLength()
        {
            // encoding consists of tag (1 byte) followed by encoding of item type
            return 1 + itemType.EncodedTypeLength();
        }

        // encode the "frame" data type
        public override void EncodeType(byte[] frame, int[] limits)
        {
            // 5 is the ARRAY tag read back by CreateJSType.
            SetByte(frame, limits, 5);
            itemType.EncodeType(frame, limits);
        }

        public override int EncodedDMFTypeLength()
        {
            // no type code for repeated types
            return itemType.EncodedDMFTypeLength();
        }

        public override void EncodeDMFType(byte[] frame, int[] limits)
        {
            // no type code for repeated types
            itemType.EncodeDMFType(frame, limits);
        }

        public override void UpdateAssociations(JMFType type)
        {
            base.UpdateAssociations(type);
            // The base call checks first that the type is the same class, so the cast cannot fail
            // on a different class.
            itemType.UpdateAssociations(((JSRepeated)type).ItemType);
        }
    }
}
