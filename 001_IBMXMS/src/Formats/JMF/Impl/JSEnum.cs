/*
 * Describes an enumeration field whose values are stored, checked and copied exactly as ints, by
 * passing every value operation to the shared INT coder. The type itself records only how many
 * enumerators exist and, when known, their names. Only the count is written into the type
 * encoding, so a type read back from a frame has no names and Format prints just "Enum".
 */
using System;
using System.Text;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    sealed class JSEnum : JSField, JMFEnumType
    {
        /// <summary>
        /// Names and count are kept in step: setting names sets the count from them, and setting a
        /// count clears the names.
        /// </summary>
        private String[] enumerators = null;
        private int      enumeratorCount = 0;
        
        public String[] Enumerators {
            get { return enumerators; }
            set { 
                this.enumerators = value;
                // A null array gives a count of 0.
                enumeratorCount = (enumerators!=null) ? enumerators.Length : 0; 
            }
        }

        public int EnumeratorCount {
            get { return enumeratorCount; }
            set { 
                // Negative counts are rejected. The names are dropped because they may no longer
                // match the new count.
                if (value<0) throw new ArgumentException("Enumerator count cannot be negative.");
                enumeratorCount = value;
                enumerators = null;
            }
        }

        public JSEnum()
        {
        }

        public override int GetEncodedLength(object val, int indirect,
            JMFMessage message)
        {
            // The indirect argument is ignored: an enum value is always a single int, never a
            // list.
            return JSCoder_Fields.INT.GetEncodedLength(val, 0, message);
        }
    
        public override int GetDMFEncodedLength(object val, int indirect, JMFMessage message)
        {
            return JSCoder_Fields.INT.GetDMFEncodedLength(val, 0, message);
        }

        public override Object Validate(Object val, int indirect) 
        {
            return JSCoder_Fields.INT.Validate(val, 0);
        }
      
        public override int Encode(byte[] frame, int offset, object val, int indirect, 
            JMFMessage message) 
        {
            return JSCoder_Fields.INT.Encode(frame, offset, val, 0, message);
        }
     
        public override int EncodeDMF(byte[] frame, int offset, object val, int indirect,
            JMFMessage message)
        {
            return JSCoder_Fields.INT.EncodeDMF(frame, offset, val, 0, message);
        }

        public override Object Decode(byte[] frame, int offset, int indirect, 
            JMFMessage message) 
        {
            return JSCoder_Fields.INT.Decode(frame, offset, 0, message);
        }

        public override Object DecodeDMF(byte[] frame, int offset, int indirect, 
            JMFMessage message) 
        {
            return JSCoder_Fields.INT.DecodeDMF(frame, offset, 0, message);
        }

        public override Object Copy(object val, int indirect) 
        {
            return JSCoder_Fields.INT.Copy(val, 0);
        }

        internal JSEnum(byte[] frame, int[] limits, bool isDMF) 
        {
            // Reads the count written by EncodeType or EncodeDMFType. Names are not on the wire,
            // so enumerators stays null.
            enumeratorCount = GetCount(frame, limits, isDMF);
        }

        public override int EncodedTypeLength() 
        {
            // Three bytes for the type code and count, plus the optional priority prefix.
            return 3 + PriorityLength;
        }

        public override void EncodeType(byte[] frame, int[] limits) 
        {
            EncodePriority(frame, limits);
            // Type code 6, followed by the enumerator count.
            JSType.SetByte(frame, limits, 6);
            JSType.SetCount(frame, limits, enumeratorCount);
        }

        public override int EncodedDMFTypeLength() 
        {
            // The DMF layout needs two bytes for the type code and count, plus the optional
            // one-byte DMF priority.
            return 2 + DMFPriorityLength;
        }

        public override void EncodeDMFType(byte[] frame, int[] limits) 
        {
            EncodeDMFPriority(frame, limits);
            JSType.SetByte(frame, limits, 6);
            JSType.SetDMFCount(frame, limits, enumeratorCount);
        }

        public override void Format(StringBuilder fmt, Hashtable done, Hashtable toDo, int indent) 
        {
            FormatName(fmt, indent);
            fmt.Append("Enum");
            // Names are listed only when they are known; a count-only enum prints just "Enum".
            if (enumerators!=null) {
                fmt.Append("{{");
                String comma = "";
                for (int i=0; i<enumerators.Length; i++) {
                    fmt.Append(comma).Append(enumerators[i]);
                    comma = ",";
                }
                fmt.Append("}}");
            }
            FormatPriority(fmt);
        }
    }
}
