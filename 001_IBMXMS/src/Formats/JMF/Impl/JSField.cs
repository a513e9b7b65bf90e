/*
 * Base for field definitions that also serve as their own value coder. Each field keeps a
 * priority, a coder and a chain of accessors, one entry per schema that places the field. The
 * *Value methods route a value by indirection: at level 0 the field's own Encode, Decode, Validate
 * or Copy runs, and at deeper levels the call goes to the coder (such as a list coder) with the
 * level lowered by one. A priority other than the default 2 adds a prefix to the type encoding and
 * to Format output.
 */
using System;
using System.Text;

namespace IBM.XMS.Formats.JMF.Impl
{
    abstract class JSField : JSType, JMFFieldDef, JSCoder
    {
        /// <summary>
        /// Linked-list node that maps a schema to this field's accessor index in that schema; new
        /// nodes are pushed at the head.
        /// </summary>
        internal class FieldAccessor
        {
            internal int         accessor;
            internal JMFSchema   schema;
            internal FieldAccessor next;

            internal FieldAccessor(int accessor, JMFSchema schema,
                FieldAccessor next)
            {
                this.accessor = accessor;
                this.schema = schema;
                this.next = next;
            }
        }

        private FieldAccessor accessor = null;
        /// <summary>
        /// Starts as the field itself (see the constructor); SetCoder can replace it, for example
        /// with a list coder for repeated fields.
        /// </summary>
        private JSCoder coder = null;
        /// <summary>
        /// 2 is the default; only other values are encoded or printed.
        /// </summary>
        private int priority = 2;
        public abstract int GetEncodedLength(object val, int indirect, JMFMessage message);

        public abstract object Decode(byte[] frame, int offset, int indirect, 
            JMFMessage message);
      
        public abstract int Encode(byte[] frame, int offset, object val, int indirect, 
            JMFMessage message);
      
        public abstract object Validate(Object val, int indirect);

        public abstract Object Copy(object val, int indirect);

        public abstract int GetDMFEncodedLength(object val, int indirect, JMFMessage message);

        public abstract int EncodeDMF(byte[] frame, int offset, object val, int indirect,
            JMFMessage message);

        public abstract object DecodeDMF(byte[] frame, int offset, int indirect, 
            JMFMessage message);

        public virtual int Accessor 
        {
            // Returns the accessor of the most recently added schema entry, or -1 when no entry
            // has been set.
            get { return accessor!=null ? accessor.accessor : -1; }
        }

        public virtual int Priority 
        {
            get { return priority; }
        }

        internal virtual JSCoder Coder 
        {
            get { return coder; }
        }

        public virtual int Indirection 
        {
            get { 
                JSListCoder lc = coder as JSListCoder;
                // Indirection comes from a list coder's depth. It is -1 when the coder is not a
                // list coder, including when the coder is the field itself.
                return lc!=null ? lc.indirect : -1; 
            }
        }

        /// <summary>
        /// Walks the chain and compares schemas by reference. Because nodes are pushed at the head,
        /// a later entry for the same schema shadows an earlier one. Returns -1 if the field has no
        /// accessor in that schema.
        /// </summary>
        public virtual int GetAccessor(JMFSchema schema) 
        {
            FieldAccessor fa = accessor;
            while (fa!=null) {
                if (schema==fa.schema) return fa.accessor;
                fa = fa.next;
            }
            return -1;
        }

        internal void SetAccessor(int newAccessor, JMFSchema schema) 
        {
            SetAccessorInternal(newAccessor, schema);
        }

        protected virtual void SetAccessorInternal(int accessor, JMFSchema schema) 
        {
            // Pushing at the head keeps earlier entries reachable for their own schemas.
            this.accessor = new FieldAccessor(accessor, schema, this.accessor);
        }

        protected internal JSField() : base() 
        {
            coder = this;
        }

        public override void SetPriority(int newPriority)
        {
            priority = newPriority;
        }

        internal void FormatPriority(StringBuilder format) 
        {
            if (priority!=2) {
                Object value;
                // DMF types print a DMF priority code instead of the raw number.
                if (!IsDMF)
                    value = priority;
                else
                    value = DMFUtils.DMFPriorityCode((int)priority);
                format.Append('(').Append(value).Append(')');
            }
        }

        internal int PriorityLength 
        {
            // A non-default priority costs a 0xff marker byte and the priority byte itself.
            get { return (priority!=2) ? 2 : 0; }
        }

        internal void EncodePriority(byte[] frame, int[] limits) 
        {
            if (priority==2) return;
            // 0xff marks the priority prefix ahead of the type byte.
            JSType.SetByte(frame, limits, 0xff);
            JSType.SetByte(frame, limits, (byte)priority);
        }

        internal int DMFPriorityLength 
        {
            get { return (priority!=2) ? 1 : 0; }
        }

        internal void EncodeDMFPriority(byte[] frame, int[] limits) 
        {
            if (priority==2) return;
            // DMF writes one byte mapped by DMFPriority, with no marker.
            JSType.SetByte(frame, limits, (byte)DMFUtils.DMFPriority(priority));
        }

        public virtual int GetEncodedValueLength(object val, int indirect, JMFMessage message) 
        {
            // For example, indirect 2 calls the coder with 1, and the coder decides any further
            // nesting.
            return (indirect==0) ? GetEncodedLength(val, 0, message) : 
                coder.GetEncodedLength(val, indirect-1, message);
        }

        public virtual int GetDMFEncodedValueLength(object val, int indirect, JMFMessage message)
        {
            return (indirect==0) ? GetDMFEncodedLength(val, 0, message) : 
                coder.GetDMFEncodedLength(val, (indirect>0)?indirect-1:indirect, message);
        }

        public virtual object ValidateValue(object val, int indirect) 
        {
            return (indirect==0) ? Validate(val, 0) : 
                coder.Validate(val, indirect-1);
        }

        public virtual int EncodeValue(byte[] frame, int offset, object val, int indirect, 
            JMFMessage message) 
        {
            return (indirect==0) ? Encode(frame, offset, val, 0, message) : 
                coder.Encode(frame, offset, val, indirect-1, message);
        }
     
        public virtual int EncodeDMFValue(byte[] frame, int offset, object val, int indirect,
            JMFMessage message)
        {
            return (indirect==0) ? EncodeDMF(frame, offset, val, 0, message) :
                coder.EncodeDMF(frame, offset, val, indirect-1, message);
        }

        public virtual Object DecodeValue(byte[] frame, int offset, int indirect, 
            JMFMessage message) 
        {
            // The field's own IsDMF flag chooses the layout, not the message passed in.
            if (!IsDMF)
              return (indirect==0) ? Decode(frame, offset, 0, message) : 
                  coder.Decode(frame, offset, indirect-1, message);
            return (indirect==0) ? DecodeDMF(frame, offset, 0, message) : 
                coder.DecodeDMF(frame, offset, indirect-1, message);
        }

        public virtual Object CopyValue(Object val, int indirect) 
        {
            return (indirect==0) ? Copy(val, 0) : coder.Copy(val, indirect-1);
        }

        internal void SetCoder(JSCoder newCoder)
        {
            SetCoderInternal(newCoder);
        }

        /// <summary>
        /// Virtual, so subclasses can change how a coder is attached; SetCoder always goes through
        /// this method.
        /// </summary>
        internal virtual void SetCoderInternal(JSCoder newCoder)
        {
            coder = newCoder;
        }
    }
}
