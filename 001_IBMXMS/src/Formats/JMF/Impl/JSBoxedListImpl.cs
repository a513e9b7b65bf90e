/*
 * Presents one field of every element of a list of message parts as a list of its own: position i
 * reads or writes field subAccessor of the part at position i in subList. Create picks
 * JSIndirectBoxedListImpl when the underlying list has indirection above zero, and this class
 * otherwise. The three-argument constructor spreads a whole value across the parts after checking
 * that the sizes match. The view's length is read from subList each time, and add, remove and
 * clear throw, so its size changes only through subList.
 */
using System;
using System.Collections;

using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
    internal class JSBoxedListImpl : AbstractList, JMFList, JMFMessageData
    {
        /// <summary>
        /// Its elements are cast to JMFNativePart on every access, so the list must hold message
        /// parts.
        /// </summary>
        internal JMFList subList;
        /// <summary>
        /// Accessor of the field inside each element part that this view exposes.
        /// </summary>
        internal int subAccessor;

        internal JSBoxedListImpl(JMFList subList,
                                 int subAccessor)
        {
            this.subList = subList;
            this.subAccessor = subAccessor;
        }

        /// <summary>
        /// Writes item i of value into field subAccessor of element i. For example, a three-item
        /// value whose middle item is MISSING, over a three-element subList, sets parts 0 and 2 and
        /// does not touch part 1. A value of a different length throws JMFSchemaViolationException
        /// before any part is written.
        /// </summary>
        internal JSBoxedListImpl(JMFList subList,
                                 int subAccessor,
                                 object value)
            : this(subList, subAccessor)
        {
            int valueCount = JSListImpl.GetSize(value);
            if (valueCount != subList.Count)
            {
                throw new JMFSchemaViolationException("List value does not match expected box size.");
            }

            // The enumerator is advanced exactly valueCount times, the same count that GetSize
            // gave and that was checked against subList.Count.
            IEnumerator valueEnum = JSListImpl.GetEnumerator(value);
            for (int i = 0; i < valueCount; i++)
            {
                valueEnum.MoveNext();
                object subVal = valueEnum.Current;
                if (subVal != JMFList_Fields.MISSING)
                {
                    JMFNativePart part = (JMFNativePart)subList.GetValue(i);
                    part.SetValue(subAccessor, subVal);
                }
            }
        }

        /// <summary>
        /// The same test as the two-argument overload. Here both branches copy val into the parts
        /// through the value-taking constructor.
        /// </summary>
        internal static JSBoxedListImpl Create(JSVaryingList subList,
                                               int subAccessor,
                                               Object val)
        {
            if (subList.Indirection > 0)
            {
                return new JSIndirectBoxedListImpl(subList, subAccessor, val);
            }
            else
            {
                return new JSBoxedListImpl((JMFList)subList, subAccessor, val);
            }
        }

        internal static JSBoxedListImpl Create(JSVaryingList subList, int subAccessor)
        {
            if (subList.Indirection > 0)
            {
                return new JSIndirectBoxedListImpl((JMFList)subList, subAccessor);
            }
            else
            {
                return new JSBoxedListImpl((JMFList)subList, subAccessor);
            }
        }

        /// <summary>
        /// A JMFException from the element part is passed to FFDCFilter, and null is returned in
        /// place of a value.
        /// </summary>
        protected override object GetListValue(int index)
        {
            try
            {
                JMFNativePart part = (JMFNativePart)subList.GetValue(index);
                return part.GetValue(subAccessor);
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSBoxedListImpl.GetListValue", "XMS_JMF_1", this, new object[] { index });
                return null;
            }
        }

        /// <summary>
        /// A JMFException from the element part is passed to FFDCFilter, and the call then returns
        /// normally.
        /// </summary>
        protected override void SetListValue(int index, Object value)
        {
            try
            {
                JMFNativePart part = (JMFNativePart)subList.GetValue(index);
                part.SetValue(subAccessor, value);
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSBoxedListImpl.SetListValue", "XMS_JMF_2", this, new object[] { index, value });
            }
        }

        /// <summary>
        /// Add, both removes and clear throw InvalidOperationException, because the length is fixed
        /// by subList.
        /// </summary>
        protected override int AddValueToList(Object value)
        {
            throw new InvalidOperationException();
        }

        protected override void RemoveValueFromList(int index)
        {
            throw new InvalidOperationException();
        }

        protected override void RemoveValueFromList(object value)
        {
            throw new InvalidOperationException();
        }

        protected override void ClearList()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Read from subList each time, so it follows any change in that list's size.
        /// </summary>
        public override int Count
        {
            get
            {
                return subList.Count;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public override bool IsFixedSize
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// In this and the typed getters and setters below, the argument is a position in subList,
        /// not a field accessor. Each fetches that element part and forwards to the part's own
        /// field subAccessor. For example, GetInt(2) returns the int in field subAccessor of
        /// element 2.
        /// </summary>
        public virtual Object GetValue(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetValue(subAccessor);
        }

        public virtual bool GetBoolean(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetBoolean(subAccessor);
        }

        public virtual byte GetByte(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetByte(subAccessor);
        }

        public virtual short GetShort(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetShort(subAccessor);
        }

        public virtual char GetChar(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetChar(subAccessor);
        }

        public virtual int GetInt(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetInt(subAccessor);
        }

        public virtual long GetLong(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetLong(subAccessor);
        }

        public virtual float GetFloat(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetFloat(subAccessor);
        }

        public virtual double GetDouble(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetDouble(subAccessor);
        }


        /// <summary>
        /// Reports whether field subAccessor is set in the element at that position, not whether
        /// the element exists.
        /// </summary>
        public virtual bool IsPresent(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.IsPresent(subAccessor);
        }



        /// <summary>
        /// Unlike SetListValue, this and the typed setters catch nothing, so any exception from the
        /// part reaches the caller.
        /// </summary>
        public virtual void SetValue(int accessor, Object val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetValue(subAccessor, val);
        }

        public virtual void SetBoolean(int accessor, bool val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetBoolean(subAccessor, val);
        }

        public virtual void SetByte(int accessor, byte val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetByte(subAccessor, val);
        }

        public virtual void SetShort(int accessor, short val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetShort(subAccessor, val);
        }

        public virtual void SetChar(int accessor, char val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetChar(subAccessor, val);
        }

        public virtual void SetInt(int accessor, int val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetInt(subAccessor, val);
        }

        public virtual void SetLong(int accessor, long val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetLong(subAccessor, val);
        }

        public virtual void SetFloat(int accessor, float val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetFloat(subAccessor, val);
        }

        public virtual void SetDouble(int accessor, double val)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            part.SetDouble(subAccessor, val);
        }

        /// <summary>
        /// The schema argument is passed unchanged to the element part, which resolves the nested
        /// part at subAccessor.
        /// </summary>
        public virtual JMFNativePart GetNativePart(int accessor, JMFSchema schema)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetNativePart(subAccessor, schema);
        }

        public virtual JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetEncapsulation(subAccessor, modelID, schema);
        }

        public virtual int GetModelID(int accessor)
        {
            JMFNativePart part = (JMFNativePart)subList.GetValue(accessor);
            return part.GetModelID(subAccessor);
        }

        /// <summary>
        /// This view cannot be unassembled, and the call always throws NotSupportedException.
        /// </summary>
        public virtual void Unassemble()
        {
            throw new NotSupportedException();
        }
    }
}
