/*
 * List whose elements all have the same size, so each entry's position is computed from its index
 * and no offset table is written. Primitive elements use their declared length; any other element,
 * such as an enum, is taken as 4 bytes. Encoded and DMF lengths are both the element size times
 * the cached count.
 */
using System;

namespace IBM.XMS.Formats.JMF.Impl
{
    sealed class JSFixedListImpl : JSListImpl
    {
        private int elemLen;

        public JSFixedListImpl(JSField element, Object values) 
            : base(element, 0, values)
        {
            Init();
        }        

        public JSFixedListImpl(byte[] contents, 
            int offset, JSField element, bool isDMF) 
            : base(contents, offset, element, 0, isDMF)
        {
            Init();
        }

        internal JSFixedListImpl(JSFixedListImpl original) 
            : base(original) 
        {
            this.elemLen = original.elemLen;
        }

        private void Init()
        {
            JSPrimitive primitiveElement = element as JSPrimitive;
            // For example, elements of length 8 put index 3 at offset+24.
            if (primitiveElement != null) elemLen = primitiveElement.Length;
            else elemLen = 4;
        }

        protected override int GetAbsoluteOffsetInternal(int index) 
        {
          return offset + (elemLen * index);
        }

        protected override bool IsFieldVaryingInternal(int index) 
        { 
            return false; 
        }
 
        protected override int ComputeLengthFromCacheInternal() 
        {
            return elemLen * cacheSize;
        }

        protected override int ComputeDMFLengthFromCacheInternal()
        {
            return elemLen * cacheSize;
        }

        protected override int EncodeOffsetTableInternal(byte[] frame, 
            int next) 
        {
            // Nothing is written, because offsets are computed; next is returned unchanged.
            return next;
        }

    
        protected override JSMessageData GetCopyInternal() 
        {
            // Init is not run on copies, so the copy constructor carries elemLen across before
            // LazyCopy fills in the contents.
            JSFixedListImpl copy = new JSFixedListImpl(this);
            copy.LazyCopy(this);
            return copy;
        }
    }
}
