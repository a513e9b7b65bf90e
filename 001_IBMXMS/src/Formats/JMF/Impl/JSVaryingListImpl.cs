/*
 * Implements a JMF list whose elements can each have a different encoded length, so each element
 * is found through an offset table instead of a fixed stride. A list can be built from values,
 * from an encoded frame (DMF frames are decoded at once), as a shape of empty boxed messages for
 * tuple or variant elements, or as a copy. Plain encoding writes one int offset per element and
 * then the values. DMF encoding writes each item behind a length slot, then an end header, and
 * then fills in the lengths working backwards. Elements live in the inherited cache, where
 * nullIndicator marks an explicit null and a null slot means the element is unset.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
    using System;
    using System.Collections;
    using IBM.XMS.Util;
    using InvalidOperationException = System.InvalidOperationException;

    sealed class JSVaryingListImpl : JSListImpl, JSVaryingList
    {
        public JSVaryingListImpl(JSField element, int indirect, object values)
            :
            base(element, indirect, values)
        {
        }

        public JSVaryingListImpl(byte[] contents, int offset, JSField element,
            int indirect, bool isDMF, JSMessageData parent)
            : base(contents, offset, element, indirect, isDMF)
        {
            // Only DMF content is unpacked eagerly; plain content stays in the frame and is read
            // through the offset table.
            if (isDMF)
            {
                DecodeDMF(contents, offset, element, indirect, parent);
            }
        }

        public JSVaryingListImpl(JSVariant variant, object shape,
            int indirect, JSMessageData parent)
            : base(variant, indirect, null)
        {
            Parent = parent;
            cacheSize = GetSize(shape);
            cache = new object[cacheSize];

            // At indirection 0 the shape gives the element count, and every slot gets a fresh
            // message of the boxed schema. At higher indirection, each entry of the shape that is
            // not MISSING becomes a nested list one level down.
            if (indirect == 0)
            {
                JSchema jsb = (JSchema)variant.Boxed;
                for (int i = 0; i < cacheSize; i++)
                {
                    // A variant box is not a tuple box: JSVariant decodes it with the plain map,
                    // so it is built with the plain map too.
                    JSMessageImpl m = new JSMessageImpl(jsb);
                    SetValue(i, m);
                }
            }
            else
            {
                IEnumerator i = GetEnumerator(shape);
                int j = 0;
                while (i.MoveNext())
                {
                    object o = i.Current;
                    if (o != JMFList_Fields.MISSING)
                    {
                        SetValue(j, new JSVaryingListImpl(variant, o, indirect - 1, this));
                    }
                    // j advances for MISSING entries too, so slot positions match the shape's
                    // positions, and MISSING entries leave their slot unset.
                    j++;
                }
            }
        }

        public JSVaryingListImpl(JSTuple tuple, object shape,
            int indirect, JSMessageData parent)
            : base(tuple, indirect, null)
        {
            Parent = parent;
            cacheSize = GetSize(shape);
            cache = new object[cacheSize];

            if (indirect == 0)
            {
                JSchema jsb = (JSchema)tuple.Boxed;
                for (int i = 0; i < cacheSize; i++)
                {
                    JSMessageImpl m = new JSMessageImpl(jsb);
                    // Tuple boxes are flagged with IsBox; variant boxes are not, as the comment in
                    // the constructor above explains.
                    m.IsBox = true;
                    SetValue(i, m);
                }
            }
            else
            {
                IEnumerator i = GetEnumerator(shape);
                int j = 0;
                while (i.MoveNext())
                {
                    object o = i.Current;
                    if (o != JMFList_Fields.MISSING)
                    {
                        SetValue(j,
                            new JSVaryingListImpl(tuple, o, indirect - 1, this));
                    }
                    j++;
                }
            }
        }

        internal JSVaryingListImpl(JSVaryingListImpl original) :
            base(original)
        {
        }

        // Override JSListImpl methods

        protected override int GetAbsoluteOffsetInternal(int index)
        {
            // Table entries are offsets measured from the list start; for example, the entry for
            // index 2 is read at offset+8, and if it holds 12 the element starts at offset+12.
            return offset + ArrayUtil.ReadInt(contents, offset + (index * 4));
        }

        protected override bool IsFieldVaryingInternal(int index)
        {
            return true;
        }

        protected override int EncodeOffsetTableInternal(byte[] frame, int next)
        {
            // Offsets are measured from the table start, so the first value follows the table at 4
            // × count; for example, three values of lengths 5, 8 and 2 get offsets 12, 17 and 25.
            int off = 4 * cacheSize;
            for (int i = 0; i < cacheSize; i++)
            {
                object val = cache[i];
                if (val == null)
                {
                    // Every slot must be set before encoding; nullIndicator is turned back into
                    // null so the element reports its encoded length for a null value.
                    throw new JMFUninitializedAccessException("Value at accessor " + i.ToString() + " is missing.");
                }
                ArrayUtil.WriteInt(frame, next, off);
                if (val == JSMessageData.nullIndicator) val = null;
                off += element.GetEncodedValueLength(val, indirect, master);
                next += 4;
            }
            return next;
        }

        protected override int ComputeLengthFromCacheInternal()
        {
            int len = 0;

            // The offset table
            len = 4 * cacheSize;

            // And the sum of the value lengths
            for (int i = 0; i < cacheSize; i++)
            {
                object val = cache[i];
                if (val == null)
                {
                    throw new JMFUninitializedAccessException("Value at accessor " + i.ToString() + " is missing");
                }
                if (val == JSMessageData.nullIndicator) val = null;
                len += element.GetEncodedValueLength(val, indirect, master);
            }
            return len;
        }

        protected override int ComputeDMFLengthFromCacheInternal()
        {
            int len = 0;

            // And the sum of the value lengths
            for (int i = 0; i < cacheSize; i++)
            {
                object val = cache[i];
                if (val == null)
                {
                    throw new JMFUninitializedAccessException("Value at accessor " + i.ToString() + " is missing");
                }
                if (val == JSMessageData.nullIndicator) val = null;
                len += element.GetDMFEncodedValueLength(val, indirect, master);
            }

            // Unlike the plain length, there is no offset table here; the total instead adds 2 ×
            // sizeof(int), the value that EncodeDMF writes as the header length.
            return len + (2 * sizeof(int));
        }

        // DMF assembly format:
        //   foreach element in container
        //       { length of item, item }
        //   length of header (= 2 ints), long(0)

        public override int DMFEncodedLength
        {
            get
            {
                // EncodeDMF below writes only the 4-byte size before the items.
                if (contents == null) length = ComputeDMFLengthFromCache();
                // Uses the stored length when the list came from a frame and recomputes it from
                // the cache otherwise, then adds the 4-byte size that EncodeDMF writes first.
                return length + sizeof(int);
            }
        }

        public override int EncodeDMF(byte[] frame, int offset)
        {
            // first write out the size of the list
            ArrayUtil.WriteInt(frame, offset, length);
            // A list still backed by its source frame is copied byte for byte after the size.
            if (contents != null)
            {
                Array.Copy(contents, this.offset, frame, offset + sizeof(int), length);
                return offset + sizeof(int) + length;
            }
            else
            {
                int next;

                if (indirect == 0)
                {
                    // indirection = 0 implies the element of the list is a tuple or variant
                    // so it is assumed to be of type JSMessageImpl
                    next = offset;

                    int[] valLen = new int[cacheSize];
                    int[] valOff = new int[cacheSize];
                    int dlen, i;

                    // Items are written from the last cache index down to the first, each behind a
                    // 4-byte slot reserved for its length; DecodeDMF reverses this order when
                    // reading.
                    for (i = cacheSize - 1; i >= 0; i--)
                    {
                        // Remember the location where each length item is to be written
                        valOff[cacheSize - i - 1] = next;

                        // Advance the end pointer past the slot where the length will go
                        next += sizeof(int);

                        // Write out each message - nullIndicator cannot occur here
                        JSMessageImpl val = (JSMessageImpl)GetValue(i);

                        // Each message is written straight after its length slot, and its
                        // OriginalFrame value is then taken as its size in bytes.
                        val.ToDMFByteArray(frame, next, length);

                        // Advance the end pointer past the message
                        next += val.OriginalFrame;

                        // Remember the length of each item
                        valLen[cacheSize - i - 1] = val.OriginalFrame;
                    }
                    // Write out the list header
                    ArrayUtil.WriteInt(frame, next, 2 * sizeof(int));
                    // The end header is an int holding 8 (two ints) followed by a long zero;
                    // DecodeDMF stops when it reads a length of 8.
                    ArrayUtil.WriteLong(frame, next + sizeof(int), 0);
                    next = next + sizeof(int) + sizeof(long);

                    // Now write out the lengths
                    dlen = 2 * sizeof(int);     // start with the length of the list header
                    for (i = cacheSize - 1; i >= 0; i--)
                    {
                        // Lengths are accumulated starting from the last written item. For
                        // example, with items of 10 and then 6 bytes, the second slot gets
                        // 8+6+4=18 and the first gets 18+10+4=32.
                        dlen += valLen[i] + sizeof(int);

                        ArrayUtil.WriteInt(frame, valOff[i], dlen);
                    }
                }
                else
                {
                    // At higher indirection, the nested lists are written one after another behind
                    // the size, each through the element's own DMF encoder.
                    next = offset + sizeof(int);

                    for (int i = 0; i < cacheSize; i++)
                    {
                        object elem = cache[i];
                        if (elem == null)
                        {
                            throw new JMFUninitializedAccessException("List element " + i + " is missing.");
                        }
                        if (elem == JSMessageData.nullIndicator) elem = null;
                        next = element.EncodeDMFValue(frame, next, elem, indirect, master);
                    }
                }
                return next;
            }
        }

        void DecodeDMF(byte[] contents, int offset, JSField element,
            int indirect, JSMessageData parent)
        {
            this.offset = offset;

            // DMF decoding here treats the element as a tuple, so items are read as boxed tuple
            // messages.
            JSTuple tuple = (JSTuple)element;
            length = 0;

            ArrayList bitems = new ArrayList();

            // Items are read until a length of 8 marks the end header. Each item is unassembled in
            // place, flagged as a box and given the caller's parent.
            while (offset < contents.Length)
            {
                length = ArrayUtil.ReadInt(contents, offset);
                if (length == 2 * sizeof(int))
                {
                    // Reached the end of the list
                    break;
                }
                offset = offset + sizeof(int);
                JSMessageImpl item = new JSMessageImpl((JSchema)tuple.Boxed, contents, offset,
                    length, false, true);
                item.IsBox = true;
                bitems.Add(item);
                item.Unassemble();
                item.Parent = parent;
                // The next item starts after this message's own DMF length; running past the
                // frame's last int is treated as corruption.
                offset += item.DMFEncodedLength;
                if (offset > contents.Length - sizeof(int))
                {
                    throw new JMFMessageCorruptionException("List size: " + cacheSize);
                }
            }
            cacheSize = bitems.Count;
            cache = new object[cacheSize];
            for (int i = 0; i < bitems.Count; i++)
            {
                // Items were written last-first, so they are stored in reverse to restore cache
                // order; for example, read order A, B, C fills the cache as C, B, A.
                cache[bitems.Count - i - 1] = bitems[i];
            }
        }

        // End of JSListImpl methods


        protected override JSMessageData GetCopyInternal()
        {
            JSVaryingListImpl copy = new JSVaryingListImpl(this);
            // Now, lazy copy the remainder of the list.
            copy.LazyCopy(this);
            return copy;
        }

        // Override JSVaryingList methods

        public int Indirection
        { get { return indirect; } }

        public JSField ElementType
        { get { return element; } }
    }
}
