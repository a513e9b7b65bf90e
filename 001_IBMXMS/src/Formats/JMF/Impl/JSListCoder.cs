/*
 * Coder for repeated fields. Encoding and length queries are passed to the list object itself,
 * while decoding and validation choose the concrete list class. An indirection above zero, or
 * elements with no fixed size, give a varying list with an offset table; fixed-size elements give
 * a fixed list. A negative indirect argument means the coder's own depth. SanityCheck also guards
 * length words read by other coders, such as JSDynamic.
 */
using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    sealed class JSListCoder : AbstractJSCoder
    {
        /// <summary>
        /// Nesting depth: 0 for a plain list, higher for lists of lists.
        /// </summary>
        internal int indirect;
        private JSField element;
        /// <summary>
        /// True when elements have no fixed size: a primitive with Length -1, or any element that
        /// is neither a primitive nor an enum.
        /// </summary>
        private bool varying;

        internal JSListCoder(int indirect, JSField element) 
        {
            this.indirect = indirect;
            this.element = element;
            // At present enumerations are laid out actually like an Int,
            // but are logically different.
            if (element is JSEnum) {
                varying = false;
            } else if (element is JSPrimitive) {
                varying = ((JSPrimitive)element).Length==-1;
            } else {
                varying = true;
            }
        }

        public override int GetEncodedLength(object val, int indirect,
            JMFMessage message)
        {
            return ((JSListImpl)val).EncodedLength;
        }
    
        public override int GetDMFEncodedLength(object val, int indirect, JMFMessage message)
        {
            return ((JSListImpl)val).DMFEncodedLength;
        }

        public override int Encode(byte[] frame, int offset, object val, int indirect, 
            JMFMessage message) 
        {
            return ((JSListImpl)val).Encode(frame, offset);
        }

        public override Object Decode(byte[] frame, int offset, int indirect, 
            JMFMessage message)
        {
            // For example, a coder built with depth 1 and called with -1 decodes a varying list of
            // depth 1.
            if (indirect<0) indirect = this.indirect;
            if (indirect>0) return 
                new JSVaryingListImpl(frame, offset, 
                    element, indirect, false, (JSMessageData)message);
            if (varying) return 
                new JSVaryingListImpl(frame, offset, 
                    element, 0, false, (JSMessageData)message);
            return new JSFixedListImpl(frame, offset, element, false);
        }

        public override int EncodeDMF(byte[] frame, int offset, object val, int indirect,
            JMFMessage message)
        {
            return ((JSListImpl)val).EncodeDMF(frame, offset);
        }

        public override Object DecodeDMF(byte[] frame, int offset, int indirect, 
            JMFMessage message)
        {
            // Same class choice as Decode, with the DMF flag passed through to the list.
            if (indirect<0) indirect = this.indirect;
            if (indirect > 0)
                return new JSVaryingListImpl(frame, offset,
                    element, indirect, true, (JSMessageData)message);
            if (varying) return
                new JSVaryingListImpl(frame, offset,
                    element, 0, true, (JSMessageData)message);


            return new JSFixedListImpl(frame, offset, element, true);
        }

        public override Object Validate(object value, int indirect) 
        {
            // A null value is rejected rather than being taken as an empty list.
            if (value==null) throw new JMFSchemaViolationException("List==null");
            if (indirect<0) indirect = this.indirect;
            JSListImpl list = value as JSListImpl;
            if (list!=null) { 
                // An existing list object is checked against the element type and depth and
                // returned as is, not wrapped again.
                list.CheckType(element, indirect); 
                return value; 
            }
            // Collections and arrays are wrapped using the same class choice as Decode.
            if (value is ICollection || value.GetType().IsArray) {
                if (indirect>0) { return new JSVaryingListImpl(element, indirect, value); }
                if (varying) { return new JSVaryingListImpl(element, 0, value); }
                return new JSFixedListImpl(element, value);
            }
            // Any other value fails, with its type name as the message.
            throw new JMFSchemaViolationException(value.GetType().FullName);
        }

        public override Object Copy(object val, int indirect) 
        {
            return ((JSListImpl)val).GetCopy();
        }

        public static void SanityCheck(int length, byte[] frame, int offset) 
        {
            // The length counts the bytes after the 4-byte length word, so the value must end by
            // offset+4+length. For example, a 20-byte frame with offset 8 and length 10 fails,
            // because 22 > 20.
            if (length<0 || (offset+length+4)>frame.Length) throw 
                new JMFMessageCorruptionException("Bad length: " 
                    + Hex.ToString(new int[] { length }) + " at offset " + offset.ToString());
        }
    }
}
