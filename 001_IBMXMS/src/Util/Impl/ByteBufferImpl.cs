using System;
using IBM.XMS.Util;

namespace IBM.XMS.Util.Impl
{
    /// <summary>
    /// Byte buffer over a single byte[] with a position, a limit and an optional mark, kept so that
    /// 0 &lt;= position &lt;= limit &lt;= capacity and the mark, when set, is never above position
    /// or limit. Multi-byte values are composed in the byte order held in Order.
    /// </summary>
    internal sealed class ByteBufferImpl : IByteBuffer
    {
        /// <summary>
        /// Byte widths of each value type; the relative readers and writers advance the position by
        /// exactly these amounts after an indexed access.
        /// </summary>
        private const int sizeOfChar = 2;
        private const int sizeOfShort = 2;
        private const int sizeOfInt = 4;
        private const int sizeOfLong = 8;
        private const int sizeOfSingle = 4;
        private const int sizeOfDouble = 8;

        ///<summary> The underlying array of bytes containing the buffer.
        ///<para>
        ///The underlying <c>byte[]</c> is considered read-only
        ///and should not be modified directly.
        ///All write, fill and clear operations should be performed via 
        ///calls to methods of this class.
        ///</para>
        ///<para>
        ///Use the <see cref="Limit"/> property to control the number of bytes 
        ///contained in the buffer. 
        ///</para>
        ///</summary>
        private byte[] array_;

        ///<summary> Controls endianness for byte-swapping
        ///<para>
        ///Used by methods that compose or decompose higher-level data (int, int[] etc.)
        ///from bytes.
        ///</para>
        ///</summary>
        private ByteOrder order_;

        private int position_;
        private int limit_;
        /// <summary>
        /// Marker meaning no mark is set; any real mark is a non-negative index, so -1 can never
        /// clash with one.
        /// </summary>
        private const int noMark_ = -1;

        ///<summary>
        /// <c>True</c> when the ByteBuffer is unmodifiable.
        ///</summary>
        private bool readOnly_;

        ///<summary>
        /// Provide a place to keep
        /// the programread position after a mark is set.
        ///</summary>
        private int mark_ = noMark_;

        ///<summary>
        /// Ensures that a transfer operation is valid, if not, an 
        /// exception is thrown.
        ///<para>
        /// Used to validate the parameters of byte[],int[] and other array
        /// transfer operations.
        ///</para>
        ///@param val       The array to be transferred.
        ///@param offset    The index into 'val' at which the transfer begins.
        ///@param length    The number of elements to be transferred.
        ///@param typeSize  The size (in bytes) of the type being transfered.
        ///</summary>
        private void ValidateTransferParams(
          Array val, int offset, int length, int typeSize)
        {
            // Both sizes are computed before the argument checks, so a null array is still
            // reported as ArgumentNullException rather than failing later in the copy.
            int remainingBytes = limit_ - position_;
            // Bytes needed in the buffer, not elements: writing 3 ints needs 3 * 4 = 12 bytes
            // between position and limit.
            int requiredBytes = length * typeSize;

            if (val == null)
            {
                throw new ArgumentNullException("val");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset,
                  "offset < 0");
            }
            // A zero length passes, so an empty transfer is allowed and leaves the position where
            // it was.
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length", length,
                  "length <= 0");
            }
            if (length > val.Length)
            {
                throw new ArgumentOutOfRangeException("length", length, 
                  "length(" + length + ") >= val.Length(" + val.Length + ")");
            }
            if ((offset + length) > val.Length)
            {
                throw new ArgumentOutOfRangeException("offset + length",
                  offset + length,
                  "offset + length(" + (offset + length) + ") > val.Length(" 
                  + val.Length + ")");
            }
            // Checked last and reported without an argument name, because running out of room is a
            // buffer state rather than a bad argument.
            if (requiredBytes > remainingBytes)
            {
                throw new InvalidOperationException();
            }
        }

        ///<summary>
        /// Allocate a new ByteBuffer.  
        ///<para>
        ///The capacity is the number of bytes contained in 
        ///the underlying array.  The position is set to 0 and the limit is set
        ///to the capacity.
        ///</para>
        ///@param capacity The capacity of the new ByteBuffer, in bytes.
        ///</summary>
        public ByteBufferImpl(int capacity) : base()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ByteBufferImpl(int)");

            // A zero capacity is rejected here, although Empty and Limit can later shrink a buffer
            // to zero.
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException("capacity", capacity,
                  "capacity <= 0");
            }

            // The buffer owns this new array; the other constructors share the caller's array
            // instead.
            array_ = new byte[capacity];

            position_ = 0;
            // A new buffer is fully writable: position 0 and limit equal to capacity, e.g.
            // capacity 16 gives 16 writable bytes.
            limit_ = (int)capacity;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ByteBufferImpl(int)");
        }

        ///<summary>
        /// Allocate a ByteBuffer based on a pre-existing array.  
        /// The new ByteBuffer will use the specified array, which becomes the new
        /// buffer's underlying byte[]. 
        ///<para>
        /// The buffer's position will be set to offset, limit will be to 
        /// offset + length and the capicity will be set to array.length.
        ///</para>
        /// <para>
        /// Changes made to the contents of the buffer will be reflected in the underlying
        /// array.
        ///</para>
        ///@param array  The array providing the buffer's backing store.
        ///@param offset The index at which the buffer will begin.
        ///@param length The length of the buffer.
        ///@throws System.ArgumentNullException
        ///                         If attempt to assign a <CODE>null</CODE> value to <CODE>array</CODE>
        ///                         The buffer can not be associated with a <CODE>null</CODE> value.
        ///@throws ArgumentOutOfRangeException
        ///                         If the values for <CODE>offset</CODE> and <CODE>length</CODE> are out
        ///                         of the bounds of <CODE>array</CODE>.
        ///</summary>
        public ByteBufferImpl(byte[] array,
          int offset,
          int length)
          : base()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ByteBufferImpl(byte[], int, int)");

            if (array == null)
            {
                throw new System.ArgumentNullException("array");
            }
            if (offset < 0)
            {
                throw new System.ArgumentOutOfRangeException("offset", offset,
                  "offset < 0");
            }
            // Unlike the transfer checks, a zero-length window is refused here.
            if (length <= 0)
            {
                throw new System.ArgumentOutOfRangeException("length", length,
                  "length <= 0");
            }
            if (length > array.Length)
            {
                throw new System.ArgumentOutOfRangeException("length", length,
                  "length(" + length + ") >= array.Length(" + array.Length + ")");
            }
            if ((offset + length) > array.Length)
            {
                throw new System.ArgumentOutOfRangeException(
                  "offset + length", (offset + length), "offset + length(" +
                  (offset + length) + ") > array.Length(" + array.Length + ")");
            }

            // The window starts at offset rather than 0, so bytes before offset stay reachable
            // only by moving the position back.
            position_ = offset;
            // Example: offset 4 and length 10 on a 20-byte array gives position 4 and limit 14,
            // with capacity still 20.
            limit_ = offset + length;
            // The caller's array is kept by reference, so writes through either one are seen by
            // the other.
            array_ = array;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ByteBufferImpl(byte[], int, int)");
        }

        ///<summary>
        /// Allocate a ByteBuffer based on a pre-existing array.  
        /// The new ByteBuffer will use the specified array, which becomes the new
        /// buffer's underlying byte[]. 
        ///<para>
        /// The buffer's position will be set to 0, limit will be to 
        /// array.length.
        ///</para>
        /// <para>
        /// Changes made to the contents of the buffer will be reflected in the underlying
        /// array.
        ///</para>
        ///@param array  The array providing the buffer's backing store.
        ///@throws System.ArgumentNullException
        ///                         If attempt to assign a <c>null</c> value to <CODE>array</CODE>
        ///                         The buffer can not be associated with a <CODE>null</CODE> value.
        ///</summary>
        public ByteBufferImpl(byte[] array)
          : base()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ByteBufferImpl(byte[])");

            if (array == null)
            {
                throw new System.ArgumentNullException("array");
            }

            // The array is shared, not copied, so a zero-length array gives a buffer with no room
            // at all.
            this.array_ = array;
            this.limit_ = array.Length;
            this.position_ = 0;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ByteBufferImpl(byte[])");
        }

        ///<summary>
        /// Read-only property which returns a reference to this ByteBuffer's 
        /// underlying byte[]. 
        ///</summary>
        public byte[] ByteArray
        {
            // Returns the live backing array, so a caller writing to it bypasses the limit checks.
            get
            {
                return array_;
            }
        }

        ///<summary>
        /// The ByteOrder used for all byte aggregation operations.
        ///</summary>
        public ByteOrder Order
        {
            get
            {
                return order_;
            }
            set
            {
                order_ = value;
            }
        }

        ///<summary>
        /// Is this a read-only ByteBuffer - the ByteBuffer's content can't be modified.
        ///</summary>
        public bool ReadOnly
        {
            get
            {
                return readOnly_;
            }
        }

        ///<summary>
        /// The capacity of this ByteBuffer.
        ///<para>
        /// This is the maximum number of bytes will be written to this ByteBuffer, but is not
        /// necessarily the amount of data to be written.
        ///</para>
        ///</summary>
        public int Capacity
        {
            get
            {
                return array_.Length;
            }
        }

        ///<summary>
        /// The ByteBuffer's position - the index of the next buffer element to be read.
        ///<para>
        /// If this position is later reset to a previous position then any mark and all
        /// elements after the new position will be invalidated. 
        ///</para>
        ///@throws System.ArgumentOutOfRangeException
        ///                         On set; if supplied value is outside 0 and limit (inclusive).
        ///</summary>
        public int Position
        {
            get
            {
                return position_;
            }
            set
            {

                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Position_set");

                // Only the upper bound is checked here.
                if (value > limit_)
                {
                    throw new System.ArgumentOutOfRangeException("value", value,
                      "limit is " + limit_);
                }
                position_ = value;
                // A mark beyond the new position would let Reset move forward, so it is dropped.
                if (mark_ > position_)
                {
                    mark_ = noMark_;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Position_set");
            }
        }

        ///<summary>
        /// The ByteBuffer's limit - the index of the first element that shouldn't
        /// be read.
        ///<para>
        /// If this limit is resets then the position (and mark, if set) will be invalidated
        /// if the limit is lower than the currnet position (or mark).
        ///</para>
        ///@throws System.ArgumentOutOfRangeException
        ///                         On set: if suplied value is outside 0 and capacity (inclusive).
        ///</summary>
        public int Limit
        {
            get
            {
                return limit_;
            }
            set
            {

                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Limit_set");

                // Limit may be 0 to capacity inclusive; 0 leaves nothing readable.
                if ((value < 0) || (value > array_.Length))
                {
                    throw new System.ArgumentOutOfRangeException("value");
                }
                // Position and mark are pulled in before the new limit is stored so that position
                // <= limit still holds afterwards.
                if (position_ > value)
                    position_ = value;
                if (mark_ > value)
                    mark_ = noMark_;
                this.limit_ = value;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Limit_set");
            }
        }

        ///<summary>
        /// The ByteBuffer's mark - this is the position that a later invocation of 
        /// Reset() will return the buffer's position to.
        ///<para>
        /// If this mark has not been set then invocations of Reset() will result in
        /// an exception being thrown.
        ///</para>
        ///</summary>
        public int Mark
        {
            get
            {
                // Reading an unset mark throws rather than returning -1.
                if (mark_ == noMark_)
                {
                    throw new InvalidMarkException();
                }
                return mark_;
            }
        }

        ///<summary>
        /// The number elements between the buffer's current position and the limit
        /// (ie. the number of read operations possible).
        ///</summary>
        public int NumberRemaining
        {
            get
            {
                return limit_ - position_;
            }
        }

        ///<summary>
        /// Instance method on this ByteBuffer to determine if there are any
        /// buffer elements between this buffer's position and its limit.
        ///<p>
        /// <code>true</code> if the current position is less than the limit
        /// otherwise <code>false</code>.
        ///</p>
        ///</summary>
        public bool Remaining
        {
            get
            {
                return (limit_ - position_) > 0;
            }
        }

        ///<summary>
        /// A hint to the ByteBuffer that this buffer can be released.
        ///<para>
        /// When this ByteBuffer has finished with its memory store 
        /// it will attempt to reclaim the storage by doing such things as
        /// releasing pinned memory to the operating system.  This is
        /// a hint to the ByteBuffer that it can be released now.
        ///</para>
        /// </summary>
        public void Release()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Release");

            // Java need to release this storage here.
            // In dotnet just let the garbage collector run.

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Release");
        }

        ///<summary>
        /// Sets this buffer's mark:
        ///<para>
        /// Sets this buffer's mark at its position.  The value of
        /// mark is an index which can be returned by invoking this
        /// buffer's <CODE>Mark</CODE> property.  This buffer's mark
        /// is reset by calling the <CODE>Position</CODE> or
        /// <CODE>Limit</CODE> properties or invoking the
        /// <CODE>Reset</CODE> or <CODE>Clear</CODE> method.
        ///</para>
        ///
        ///</summary>
        public IByteBuffer SetMark()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetMark");

            // No range check is needed because the position is already within 0..limit.
            mark_ = position_;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetMark");

            return this;
        }

        ///<summary>
        /// Rewinds this buffer:
        ///<para>
        /// Rewinds this buffer.  The position is set to zero
        /// and the mark is discarded.
        ///
        /// This method is useful before a sequence of write operations
        /// after which the <code>Flip</code> operation may be useful.
        ///</para>
        ///@return this ByteBuffer
        ///</summary>
        public IByteBuffer Rewind()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Rewind");

            position_ = 0;
            mark_ = noMark_;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Rewind");

            return this;
        }

        ///<summary>
        /// Resets this buffer to its previously marked position:
        ///<para>
        /// Resets this buffer to its previously marked position.
        ///</para>
        ///@return this ByteBuffer
        ///</summary>
        ///@throws InvalidMarkException
        ///                        if the mark has not been set.
        public IByteBuffer Reset()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Reset");

            // The mark is kept after a reset, so Reset can be called repeatedly to go back to the
            // same place.
            if (mark_ != noMark_)
            {
                position_ = mark_;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Reset");

                return this;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Reset");

            // The exit trace is written before the throw so the entry and exit traces stay paired.
            throw new InvalidMarkException();
        }

        ///<summary>
        /// Clears this buffer.  This method should be invoked
        /// before re-using the ByteBuffer with a kernel IO service.
        ///<para>
        /// The mark is discarded, the position is set to
        /// zero and the limit is set to the capacity.
        ///
        /// This method is intended to enable an access pattern:
        /// 
        ///     byte.Clear();
        ///     buffer.Write(thing1);
        ///     buffer.Write(thing2);
        ///     service.Send(buffer);
        /// 
        ///</para>
        /// @return this ByteBuffer
        ///</summary>
        public IByteBuffer Clear()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Clear");

            // Clear keeps the bytes and only restores the window to the whole array, ready for
            // rewriting.
            mark_ = noMark_;
            limit_ = array_.Length;
            position_ = 0;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Clear");

            return this;
        }

        ///<summary>
        /// Clears the contents of this this buffer.  
        ///<para>
        /// The mark is discarded, the position is
        /// set to zero and the limit is set to zero.
        /// </para>
        /// @return this ByteBuffer
        ///</summary>
        public IByteBuffer Empty()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Empty");

            mark_ = noMark_;
            // Unlike Clear, the limit becomes 0, so nothing can be read or written until Limit is
            // raised or Clear is called.
            limit_ = 0;
            position_ = 0;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Empty");

            return this;
        }

        ///<summary>
        /// Clones this ByteBuffer.
        ///<para>
        /// A new ByteBuffer with the same initial content, capacity, limit and position
        /// will be returned.
        /// </para>
        ///@return A ByteBuffer with the same content as this one.
        ///</summary>
        public IByteBuffer Clone()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Clone");

            // The clone shares the same backing array; only position, limit and mark are separate,
            // so content changes show in both.
            ByteBufferImpl ret = new ByteBufferImpl(array_);
            ret.position_ = position_;
            ret.limit_ = limit_;
            ret.mark_ = mark_;
            ret.order_ = order_;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Clone");

            return ret;
        }

        ///<summary>
        /// Flips this buffer -  After data has been written to the buffer, flip() sets
        /// the position to zero and the limit to where it wrote data to.
        ///<para>
        /// The order here is important.  You should use flip after putting data into a
        /// buffer and before getting it.
        /// </para>
        /// @return this ByteBuffer
        ///</summary>
        public IByteBuffer Flip()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Flip");

            // Example: after writing 12 bytes from position 0, Flip gives limit 12 and position 0,
            // ready to read back those 12 bytes.
            limit_ = position_;
            position_ = 0;
            // The mark is dropped because it referred to the write phase.
            mark_ = noMark_;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Flip");

            return this;
        }

        ///<summary> 
        /// This indexer provides a way to get or set the value of any byte in the buffer
        /// ranging from [0..capacity].
        ///
        ///</summary>
        ///@param offset  position of byte
        ///
        ///<returns>
        /// byte value at given offset.
        ///</returns>
        public byte this[int index]
        {
            get
            {
                // Reads are bounded by the limit, not the capacity, so bytes past the limit cannot
                // be read this way.
                if ((index >= 0) && (index < limit_))
                    return array_[index];
                throw new ArgumentOutOfRangeException("index");
            }
            set
            {
                // Only the upper bound is checked; a negative index reaches the array access.
                if (index < limit_)
                    array_[index] = value;
                else
                    throw new ArgumentOutOfRangeException("index");
            }
        }

        ///<summary>
        /// Reads the byte at this buffer's current position, and then
        ///<para>
        /// then increments the position.
        /// </para>
        ///@return The byte at this ByteBuffer's current position.
        ///@throws InvalidOperationException
        ///                        When there is not enough buffer space left to write.
        ///</summary>
        public byte Read()
        {
            // Reads the byte at position and then advances it by one.
            if (position_ < limit_)
                return (byte)array_[position_++];

            throw new InvalidOperationException();
        }


        ///<summary>
        /// Transfers bytes from the buffer to a destination ByteBuffer.
        ///<para>
        /// Move bytes from this buffer to a destination ByteBuffer,
        /// starting at the destination ByteBuffer's position. The
        /// destination ByteBuffer's position is updated to reflect the
        /// fact that new bytes are to written to the buffer.
        /// </para>
        ///</summary>
        public IByteBuffer Read(IByteBuffer dest)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Read(IByteBuffer)");

            if (dest == null)
            {
                throw new System.ArgumentNullException("dest");
            }

            // The destination position is captured before the copy, because the copy below writes
            // straight into the destination's array.
            int destPosition = dest.Position;
            // Copies as much as both sides hold, e.g. 10 bytes left here and 4 free in dest copies
            // 4, with no error for the shortfall.
            int writeSize = System.Math.Min(dest.NumberRemaining, NumberRemaining);

            // This advances this buffer's position; the destination's position is moved by hand on
            // the next line.
            Read(dest.ByteArray, destPosition, writeSize);
            dest.Position = destPosition + writeSize;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Read(IByteBuffer)");

            return this;
        }

        ///<summary>
        /// Reads the bytes from this buffer's current position, and then
        ///<para>
        /// increments the position by the number of bytes read.
        /// </para>
        ///@param  val  A container to receive the bytes read from this ByteBuffer instance.
        ///@return this ByteBuffer
        ///@throws System.ArgumentNullException
        ///                Specified container is <code>null</code>.
        ///@throws InvalidOperationException
        ///                if there are not enough remaining bytes in the buffer
        ///                to fill the container.
        ///</summary>
        public new IByteBuffer Read(byte[] val)
        {
            if (val != null)
            {
                return Read(val, 0, val.Length);
            }
            else
            {
                throw new ArgumentNullException("val");
            }
        }


        ///<summary>
        /// Reads bytes from this ByteBuffer's current position into an array, and then
        ///<para>
        /// increments the position by the number of bytes read.
        /// </para>
        ///@param val    The array to fill from this ByteBuffer instance's current position.
        ///@param offset The index of the first byte in <code>dest</code> to write into
        ///@param length the length of the destination data.
        ///@return this ByteBuffer
        ///@throws System.ArgumentNullException
        ///              If specifed container is <code>null</code>.
        ///@throws System.ArgumentOutOfRangeException
        ///              If the values specified by <code>offset</code> and <code>length</code> are out
        ///              of the bounds of <code>dest</code>.
        ///@throws InvalidOperationException
        ///              If there are not enough remaining bytes in the buffer to fill 
        ///              from <code>offset</code> to <code>(length - offset)</code>.
        ///</summary>
        public IByteBuffer Read(byte[] val, int offset, int length)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Read(byte[], int, int)");

            // Validation runs before the copy, so a failed check changes neither array nor
            // position.
            ValidateTransferParams(val, offset, length, 1);
            System.Array.Copy(this.array_, position_, val, offset, length);
            position_ += length;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Read(byte[], int, int)");

            return this;
        }

        ///<summary>
        /// Writes the specified byte at this instance's current position, and then 
        ///<para>
        /// increments the position.
        /// </para>
        ///@param val The byte to be written into the ByteBuffer.
        ///@return this ByteBuffer
        ///@throws InvalidOperationException
        ///                        When there is not enough buffer space left to write.
        ///</summary>
        public IByteBuffer Write(byte val)
        {
            if (position_ < limit_)
            {
                array_[position_++] = val;
                return this;
            }

            throw new System.InvalidOperationException();
        }


        ///<summary>
        /// Write bytes from a source ByteBuffer into this ByteBuffer:
        /// Write bytes from a source ByteBuffer, starting at this ByteBuffer's
        /// position. The source ByteBuffer's position is updated to
        /// reflect the fact that new bytes are able to be written to the
        /// buffer.
        ///</summary>
        public IByteBuffer Write(IByteBuffer src)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Write(IByteBuffer)");

            if (src == null)
            {
                throw new System.ArgumentNullException("src");
            }
            // Writing from src is done as src reading into this buffer, so src's position moves
            // and the amount is capped by the smaller remaining space.
            src.Read((IByteBuffer)this);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Write(IByteBuffer)");

            return this;
        }


        ///<summary>
        /// Writes bytes into this ByteBuffer from a byte array, starting at this ByteBuffer's current position, and then
        ///<para>
        /// increments the position by the number of bytes written.
        /// </para>
        ///@param  val  The array of bytes to get contents to write in this ByteBuffer
        ///@return this ByteBuffer
        ///@throws System.ArgumentNullException
        ///                Specified container is <code>null</code>.
        ///@throws InvalidOperationException
        ///                if there is insufficient space in the buffer to insert
        ///                the given number of elements.
        ///</summary>
        public new IByteBuffer Write(byte[] val)
        {
            if (val != null)
            {
                return Write(val, 0, val.Length);
            }
            else
            {
                throw new ArgumentNullException("val");
            }
        }


        ///<summary>
        /// Writes bytes into this ByteBuffer from an array, starting at this ByteBuffer's current position, and then
        ///<para>
        /// increments the position by the number of bytes read.
        /// </para>
        ///@param val    The bytes to write to this ByteBuffer instance's current position
        ///@param offset The number of bytes to write into this ByteBuffer
        ///@param length The length of the content to write, the first <code>length</code> bytes of
        ///<code>val</code> are written into this ByteBuffer.
        ///@return this ByteBuffer
        ///@throws System.ArgumentNullException
        ///              If specifed container is <code>null</code>.
        ///@throws ArgumentOutOfRangeException
        ///              If the values specified by <code>offset</code> and <code>length</code> are out
        ///              of the bounds of <code>dest</code>.
        ///@throws InvalidOperationException
        ///              If there are not enough remaining bytes in the buffer to write data 
        ///              from <code>offset</code> to <code>(length - offset)</code>.
        ///</summary>
        public IByteBuffer Write(byte[] val, int offset, int length)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Write(byte[], int, int)");

            // The remaining space is checked up front, so a write that does not fit copies
            // nothing.
            ValidateTransferParams(val, offset, length, 1);
            System.Array.Copy(val, offset, array_, position_, length);
            position_ += length;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Write(byte[], int, int)");

            return this;
        }
        #region automatically generated methods
        /// Char
        public char ReadChar()
        {
            // The indexed read does the bounds check; the position only advances if that read
            // succeeded.
            char ret = ReadChar(position_);
            position_ += sizeOfChar;
            return ret;
        }

        public char ReadChar(int index)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReadChar");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            // The check is against the limit, not the capacity, so an indexed read cannot reach
            // bytes past the limit.
            if ((index + sizeOfChar) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            char ret;

            // Any order other than BIG_ENDIAN takes the little-endian path, including an order
            // that was never set.
            if (order_ == ByteOrder.BigEndian)
            {
                // Byte swap
                ret = ArrayUtil.ReadChar(array_, index);
            }
            else
            {
                // Read little endian (ie. native format)
                ret = BitConverter.ToChar(array_, index);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReadChar");

            return ret;
        }

        public IByteBuffer WriteChar(char val)
        {
            WriteChar(position_, val);
            position_ += sizeOfChar;

            return this;
        }

        public IByteBuffer WriteChar(int index,
          char val)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteChar");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if ((index + sizeOfChar) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            // The indexed write leaves the position alone; only the relative overload advances it.
            if (order_ == ByteOrder.BigEndian)
            {
                // Write big endian
                ArrayUtil.WriteChar(array_, index, val);
            }
            else
            {
                // Write little endian (ie native format)
                Array.Copy(BitConverter.GetBytes(val), 0, array_, index,
                  sizeOfChar);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteChar");

            return this;
        }


        ///<summary>
        /// Write an array of <c>char</c> into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position.
        /// </para>
        ///@param val The char value to write into this ByteBuffer. 
        ///@return this ByteBuffer.
        ///@throws System.ArgumentNullException If <c>val</c> is null.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the value into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteChar(char[] val)
        {
            if (val != null)
            {
                return WriteChar(val, 0, val.Length);
            }
            else
            {
                throw new ArgumentNullException("val");
            }
        }

        ///<summary>
        /// Write a char value into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position. 
        /// </para>
        ///@param val      The char value to write into this ByteBuffer.
        ///@param offset   The index of the first char value to write.
        ///@param length   The offset of the last char value to write.
        ///@return this ByteBuffer.
        ///@throws System.ArgumentNullException If the <c>val</c> is null.
        ///@throws ArgumentOutOfRangeException if the value of <c>length</c> is beyond
        ///                        the end of the input array argument.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the value into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteChar(char[] val, int offset, int length)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteChar");

            // The space for all elements, length * 2 bytes, is checked once before the loop, so a
            // write that is too large writes nothing.
            ValidateTransferParams(val, offset, length, sizeOfChar);

            if (order_ == ByteOrder.BigEndian)
            {
                // Each element is written at the current position, which advances by 2 per char; i
                // walks val from offset for length elements.
                int i = offset;
                int end = offset + length;
                // Write big endian
                while (i < end)
                {
                    ArrayUtil.WriteChar(array_, position_, val[i]);
                    i++;
                    position_ += sizeOfChar;
                }
            }
            else
            {

                int i = offset;
                int end = offset + length;
                // Write little endian (ie native format)
                while (i < end)
                {
                    Array.Copy(BitConverter.GetBytes(val[i]), 0, array_,
                      position_, sizeOfChar);
                    i++;
                    position_ += sizeOfChar;
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteChar");

            return this;
        }

        /// int
        public Int32 ReadInt()
        {
            // Example: at position 8, reads bytes 8..11 and leaves the position at 12.
            Int32 ret = ReadInt(position_);
            position_ += sizeOfInt;
            return ret;
        }

        public Int32 ReadInt(int index)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReadInt");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            // Example: with limit 10, index 6 passes (6 + 4 = 10) but index 7 throws.
            if ((index + sizeOfInt) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            Int32 ret;

            if (order_ == ByteOrder.BigEndian)
            {
                // Byte swap
                ret = ArrayUtil.ReadInt(array_, index);
            }
            else
            {
                // Read little endian (ie. native format)
                ret = BitConverter.ToInt32(array_, index);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReadInt");

            return ret;
        }

        public IByteBuffer WriteInt(Int32 val)
        {
            WriteInt(position_, val);
            position_ += sizeOfInt;

            return this;
        }

        public IByteBuffer WriteInt(int index,
          Int32 val)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteInt");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if ((index + sizeOfInt) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            if (order_ == ByteOrder.BigEndian)
            {
                // Write big endian
                ArrayUtil.WriteInt(array_, index, val);
            }
            else
            {
                // Write little endian (ie native format)
                Array.Copy(BitConverter.GetBytes(val), 0, array_, index,
                  sizeOfInt);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteInt");

            return this;
        }


        ///<summary>
        /// Write an array of <c>Int32</c> into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position.
        /// </para>
        ///@param val Source array of 32 bit integers to write into this ByteBuffer. 
        ///@return this ByteBuffer.
        ///@throws System.ArgumentNullException If <c>val</c> is null.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the array into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteInt(Int32[] val)
        {
            if (val != null)
            {
                return WriteInt(val, 0, val.Length);
            }
            else
            {
                throw new ArgumentNullException("val");
            }
        }

        ///<summary>
        /// Write a Int32 array into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position. 
        /// </para>
        ///@param val      The array of 32 bit integers to write into this ByteBuffer's underlying byte[].
        ///@param offset   The index of the first value to write.
        ///@param length   The offset of the last value to write.
        ///@return this ByteBuffer.
        ///@throws System.ArgumentNullException If the <c>val</c> is null.
        ///@throws ArgumentOutOfRangeException If the value of <c>length</c> is beyond
        ///                        the end of the input array argument.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the array into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteInt(Int32[] val, int offset, int length)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteInt");

            // Checks length * 4 bytes against the remaining space before anything is written.
            ValidateTransferParams(val, offset, length, sizeOfInt);

            if (order_ == ByteOrder.BigEndian)
            {
                int i = offset;
                int end = offset + length;
                // Write big endian
                while (i < end)
                {
                    ArrayUtil.WriteInt(array_, position_, val[i]);
                    i++;
                    position_ += sizeOfInt;
                }
            }
            else
            {

                int i = offset;
                int end = offset + length;
                // Write little endian (ie native format)
                while (i < end)
                {
                    Array.Copy(BitConverter.GetBytes(val[i]), 0, array_,
                      position_, sizeOfInt);
                    i++;
                    position_ += sizeOfInt;
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteInt");

            return this;
        }

        /// long
        public long ReadLong()
        {
            long ret = ReadLong(position_);
            position_ += sizeOfLong;
            return ret;
        }

        public long ReadLong(int index)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReadLong");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            // An 8-byte value needs index + 8 <= limit, so index 0 requires a limit of at least 8.
            if ((index + sizeOfLong) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            long ret;

            if (order_ == ByteOrder.BigEndian)
            {
                // Byte swap
                ret = ArrayUtil.ReadLong(array_, index);
            }
            else
            {
                // Read little endian (ie. native format)
                ret = BitConverter.ToInt64(array_, index);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReadLong");

            return ret;
        }

        public IByteBuffer WriteLong(long val)
        {
            WriteLong(position_, val);
            position_ += sizeOfLong;

            return this;
        }

        public IByteBuffer WriteLong(int index,
          long val)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteLong");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if ((index + sizeOfLong) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            if (this.order_ == ByteOrder.BigEndian)
            {
                // Write big endian
                ArrayUtil.WriteLong(array_, index, val);
            }
            else
            {
                // Write little endian (ie native format)
                Array.Copy(BitConverter.GetBytes(val), 0, array_, index,
                  sizeOfLong);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteLong");

            return this;
        }


        ///<summary>
        /// Write an array of <c>long</c> into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position.
        /// </para>
        ///@param val Source array of 64 bit integers to write into this ByteBuffer. 
        ///@return this ByteBuffer.
        ///@throws System.ArgumentNullException If <c>val</c> is null.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the array into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteLong(long[] val)
        {
            if (val != null)
            {
                return WriteLong(val, 0, val.Length);
            }
            else
            {
                throw new ArgumentNullException("val");
            }
        }

        ///<summary>
        /// Write a long[] into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position. 
        /// </para>
        ///@param val      The long[] value to write into this ByteBuffer.
        ///@param offset   The index of the first value to write.
        ///@param length   The offset of the last value to write.
        ///@return this ByteBuffer.
        ///@throws System.ArgumentNullException If the  <c>val</c> is null.
        ///@throws ArgumentOutOfRangeException If the value of <c>length</c> is beyond
        ///                        the end of the input array argument.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the value into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteLong(long[] val, int offset, int length)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteLong");

            // Checks length * 8 bytes against the remaining space before anything is written.
            ValidateTransferParams(val, offset, length, sizeOfLong);

            if (order_ == ByteOrder.BigEndian)
            {
                int i = offset;
                int end = offset + length;
                // Write big endian
                while (i < end)
                {
                    ArrayUtil.WriteLong(array_, position_, val[i]);
                    i++;
                    position_ += sizeOfLong;
                }
            }
            else
            {
                int i = offset;
                int end = offset + length;
                // Write little endian (ie native format)
                while (i < end)
                {
                    Array.Copy(BitConverter.GetBytes(val[i]), 0, array_,
                      position_, sizeOfLong);
                    i++;
                    position_ += sizeOfLong;
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteLong");

            return this;
        }

        /// short
        public short ReadShort()
        {
            short ret = ReadShort(position_);
            position_ += sizeOfShort;
            return ret;
        }

        public short ReadShort(int index)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReadShort");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if ((index + sizeOfShort) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            short ret;

            if (order_ == ByteOrder.BigEndian)
            {
                // Byte swap
                ret = ArrayUtil.ReadShort(array_, index);
            }
            else
            {
                // Read little endian (ie. native format)
                ret = BitConverter.ToInt16(array_, index);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReadShort");

            return ret;
        }

        public IByteBuffer WriteShort(short val)
        {
            WriteShort(position_, val);
            position_ += sizeOfShort;

            return this;
        }

        public IByteBuffer WriteShort(int index,
          short val)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteShort");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if ((index + sizeOfShort) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            if (this.order_ == ByteOrder.BigEndian)
            {
                // Write big endian
                ArrayUtil.WriteShort(array_, index, val);
            }
            else
            {
                // Write little endian (ie native format)
                Array.Copy(BitConverter.GetBytes(val), 0, array_, index,
                  sizeOfShort);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteShort");

            return this;
        }


        ///<summary>
        /// Write an array of <c>short</c> into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position.
        /// </para>
        ///@param val The short values to write into this ByteBuffer. 
        ///@return this ByteBuffer.
        ///@exception System.ArgumentNullException If <c>val</c> is null.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the array into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteShort(short[] val)
        {
            if (val != null)
            {
                return WriteShort(val, 0, val.Length);
            }
            else
            {
                throw new ArgumentNullException("val");
            }
        }

        ///<summary>
        /// Write a short[] into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position. 
        /// </para>
        ///@param val      The value to write into this ByteBuffer.
        ///@param offset   The index of the first value to write.
        ///@param length   The offset of the last value to write.
        ///@return this ByteBuffer.
        ///@throws System.ArgumentNullException If the value of <c>val</c> is null.
        ///@throws ArgumentOutOfRangeException If the value of <c>length</c> is beyond
        ///                        the end of the input array argument.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the values into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteShort(short[] val, int offset, int length)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteShort");

            ValidateTransferParams(val, offset, length, sizeOfShort);

            if (order_ == ByteOrder.BigEndian)
            {
                int i = offset;
                int end = offset + length;
                // Write big endian
                while (i < end)
                {
                    ArrayUtil.WriteShort(array_, position_, val[i]);
                    i++;
                    position_ += sizeOfShort;
                }
            }
            else
            {

                int i = offset;
                int end = offset + length;
                // Write little endian (ie native format)
                while (i < end)
                {
                    Array.Copy(BitConverter.GetBytes(val[i]), 0, array_,
                      position_, sizeOfShort);
                    i++;
                    position_ += sizeOfShort;
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteShort");

            return this;
        }

        /// unsigned short
        public ushort ReadUShort()
        {
            // Uses the same 2-byte width as short; only how the bytes are interpreted differs.
            ushort ret = ReadUShort(position_);
            position_ += sizeOfShort;
            return ret;
        }

        public ushort ReadUShort(int index)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReadUShort");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if ((index + sizeOfShort) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            ushort ret;

            if (order_ == ByteOrder.BigEndian)
            {
                // Byte swap
                ret = ArrayUtil.ReadUShort(array_, index);
            }
            else
            {
                // Read little endian (ie. native format)
                ret = BitConverter.ToUInt16(array_, index);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReadUShort");

            return ret;
        }

        public IByteBuffer WriteUShort(ushort val)
        {
            WriteUShort(position_, val);
            position_ += sizeOfShort;

            return this;
        }

        public IByteBuffer WriteUShort(int index, ushort val)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteUShort");

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if ((index + sizeOfShort) > limit_)
            {
                throw new InvalidOperationException
                  ("Buffer too small.");
            }

            if (this.order_ == ByteOrder.BigEndian)
            {
                // Write big endian
                ArrayUtil.WriteUShort(array_, index, val);
            }
            else
            {
                // Write little endian (ie native format)
                Array.Copy(BitConverter.GetBytes(val), 0, array_, index,
                  sizeOfShort);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteUShort");

            return this;
        }


        ///<summary>
        /// Write an array of <c>ushort</c> into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position.
        /// </para>
        ///@param val The unsigned short values to write into this ByteBuffer. 
        ///@return this ByteBuffer.
        ///@exception System.ArgumentNullException If <c>val</c> is null.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the array into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteUShort(ushort[] val)
        {
            if (val != null)
            {
                return WriteUShort(val, 0, val.Length);
            }
            else
            {
                throw new ArgumentNullException("val");
            }
        }

        ///<summary>
        /// Write a unsigned short[] into this ByteBuffer's underlying byte[] - starting at
        ///<para>
        /// this ByteBuffer's current position. 
        /// </para>
        ///@param val      The unsigned shorts to write into this ByteBuffer.
        ///@param offset   The index of the first value to write.
        ///@param length   The offset of the last value to write.
        ///@return this ByteBuffer.
        ///@throws System.ArgumentNullException If the value of <c>val</c> is null.
        ///@throws ArgumentOutOfRangeException If the value of <c>length</c> is beyond
        ///                        the end of the input array argument.
        ///@throws InvalidOperationException When there isn't enough space to write
        ///                        the values into this ByteBuffer.
        ///</summary>
        public IByteBuffer WriteUShort(ushort[] val, int offset, int length)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteUShort");

            ValidateTransferParams(val, offset, length, sizeOfShort);

            if (order_ == ByteOrder.BigEndian)
            {
                int i = offset;
                int end = offset + length;
                // Write big endian
                while (i < end)
                {
                    ArrayUtil.WriteUShort(array_, position_, val[i]);
                    i++;
                    position_ += sizeOfShort;
                }
            }
            else
            {

                int i = offset;
                int end = offset + length;
                // Write little endian (ie native format)
                while (i < end)
                {
                    Array.Copy(BitConverter.GetBytes(val[i]), 0, array_,
                      position_, sizeOfShort);
                    i++;
                    position_ += sizeOfShort;
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteUShort");

            return this;
        }

        #endregion automatically generated methods

        // For entry-exit tracing
        private static readonly TraceComponent tc =
          Tr.Register(typeof(ByteBufferImpl),
          "XmsUtil",
          "amqmxmsstd.NLS.CWSIUMessages");

    }
}
