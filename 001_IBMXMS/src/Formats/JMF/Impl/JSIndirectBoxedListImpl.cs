/*
 * Boxed view over a list of lists: for each entry of the outer varying list it holds a boxed list
 * that exposes the subAccessor field of that inner list. Boxes are built lazily on read and cached
 * by index; building from a value creates any absent inner list and stores it in the outer list.
 * Each entry is itself a list, so every scalar getter and setter throws a schema violation, and
 * callers use GetValue instead. JMF errors from list-style access are logged through FFDC: reads
 * then give null, and writes rethrow them as InvalidOperationException.
 */
using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    sealed class JSIndirectBoxedListImpl : JSBoxedListImpl
    {
        /// <summary>
        /// One slot per outer entry, null until built by the constructor, GetValue or SetValue. Its
        /// size is fixed from the outer list's count when the view is created.
        /// </summary>
        private JSBoxedListImpl[] boxedCache;

        internal JSIndirectBoxedListImpl(JMFList subList, int subAccessor)
            : base(subList, subAccessor)
        {
            boxedCache = new JSBoxedListImpl[subList.Count];
        }

        internal JSIndirectBoxedListImpl(JSVaryingList subList, int subAccessor, object val) 
            : this((JMFList)subList, subAccessor)
        {
            // The value must match the outer count exactly; for example, a 3-entry value against a
            // 4-entry outer list is rejected.
            int len = JSListImpl.GetSize(val);
            if (len!=subList.Count) throw new JMFSchemaViolationException(
                "List value does not match expected box size.");
            IEnumerator iter = JSListImpl.GetEnumerator(val);
            for (int i=0; i<len; i++) {
                iter.MoveNext();
                Object obj = iter.Current;
                // A MISSING entry gets no box and leaves the outer entry untouched.
                if (obj!=(object)JMFList_Fields.MISSING) {
                    JSVaryingList list;
                    if (subList.IsPresent(i)) {
                        list = (JSVaryingList)subList.GetValue(i);
                    } else {
                        JSMessageData message = subList as JSMessageData;
                        // An absent inner list is created one indirection level shallower than the
                        // outer list and stored back, so the box and the outer list share it.
                        list = new JSVaryingListImpl((JSVariant)subList.ElementType, 
                            obj, subList.Indirection-1, message);
                        subList.SetValue(i, list);
                    }
                    boxedCache[i] = Create(list, subAccessor, obj);
                }
            }
        }

        public override Object GetValue(int accessor) 
        {
            // The index is checked against the cache length, which is also what Count reports.
            if (accessor<0 || accessor>=boxedCache.Length) throw 
                new IndexOutOfRangeException();
            JSBoxedListImpl cached = boxedCache[accessor];
            if (cached!=null) return cached;
            // Builds the box on first read and caches it; later reads return the same object.
            boxedCache[accessor] = cached = 
                Create((JSVaryingList)subList.GetValue(accessor), subAccessor);
            return cached;
        }

        public override bool IsPresent(int accessor) 
        {
            // Presence comes from the outer list, not from the cache, so a present entry with no
            // box built yet still reports true.
            return subList.IsPresent(accessor);
        }

        public override void SetValue(int accessor, object val) 
        {
            // Replaces the cached box, reusing the inner list the outer list already holds; unlike
            // the constructor, this path creates no inner list.
            boxedCache[accessor] = Create(
                (JSVaryingListImpl)subList.GetValue(accessor), subAccessor, val);
        }

        protected override object GetListValue(int index) 
        {
            try {
                // A JMF exception here is logged and yields null instead of propagating.
                return GetValue(index);
            } catch (JMFException e) {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSIndirectBoxedListImpl.GetListValue",
                    "XMS_JMF_6", this, new object[] { index });
                return null;
            }
        }

        protected override void SetListValue(int index, object value)
        {
            try {
                SetValue(index, value);
            } catch (JMFException e) {
                // Schema errors are logged and reported as an unchecked exception, since list
                // access cannot throw JMF exceptions.
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.JMF.Impl.JSIndirectBoxedListImpl.SetListValue",
                    "XMS_JMF_11", this, new object[] { index, value });
                throw new InvalidOperationException(e.Message, e);
            }
        }

        public override int Count 
        {
            // Fixed when the view is created; it does not follow later changes to the outer list's
            // size.
            get { return boxedCache.Length; }
        }

        public override bool GetBoolean(int accessor) 
        {
            // Each entry is a list, so scalar access of any type is rejected the same way
            // throughout.
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override byte GetByte(int accessor) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
          
        }

        public override short GetShort(int accessor) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
          
        }

        public override char GetChar(int accessor) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override int GetInt(int accessor) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override long GetLong(int accessor) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override float GetFloat(int accessor) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override double GetDouble(int accessor) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void SetBoolean(int accessor, bool val) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void SetByte(int accessor, byte val) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void SetShort(int accessor, short val) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void SetChar(int accessor, char val) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void SetInt(int accessor, int val) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void SetLong(int accessor, long val) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void SetFloat(int accessor, float val) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void SetDouble(int accessor, double val) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public JMFNativePart GetNativePart(int accessor, 
            JSchema schema) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public JMFEncapsulation GetEncapsulation(int accessor, int modelID,
            JSchema schema) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override int GetModelID(int accessor) 
        {
            throw new JMFSchemaViolationException(
                "Operation not supported for boxed variants.");
        }

        public override void Unassemble()
        {
            // Unassembling is not supported on this view.
            throw new NotSupportedException();
        }
    }
}
