using System;

namespace IBM.XMS.Util {
        /// <summary>
        /// Chooses the byte layout of the multi-byte reads and writes below; changing Order
        /// mid-buffer alters how later values are read.
        /// </summary>
        public enum ByteOrder {
                BigEndian,
                LittleEndian
        }

        public interface IByteBuffer {

                #region Properties

                /// <summary>
                /// The backing array is exposed; a view made with an offset does not begin at index
                /// zero.
                /// </summary>
                byte[] ByteArray {
                        get;
                }

                ByteOrder Order {
                        get;
                        set;
                }

                int Capacity {
                        get;
                }

                int Position {
                        get;
                        set;
                }

                int Limit {
                        get;
                        set;
                }

                /// <summary>
                /// Set by SetMark; Reset moves Position back to it.
                /// </summary>
                int Mark {
                        get;
                }

                /// <summary>
                /// Limit minus Position; Remaining is true while that count is above zero.
                /// </summary>
                int NumberRemaining {
                        get;
                }

                bool Remaining {
                        get;
                }

                Boolean ReadOnly
                {
                     get;
                }

                #endregion

                void Release();

                /// <summary>
                /// The methods that return IByteBuffer return it so calls can be chained.
                /// </summary>
                IByteBuffer SetMark();

                IByteBuffer Rewind();
                IByteBuffer Reset();

                /// <summary>
                /// Resets Position and Limit without erasing bytes; it is also needed after the
                /// backing array changes outside the buffer.
                /// </summary>
                IByteBuffer Clear();

                IByteBuffer Empty();
                IByteBuffer Clone();

                /// <summary>
                /// Sets Limit to the current Position and Position to zero, turning a filled buffer
                /// into one ready to read.
                /// </summary>
                IByteBuffer Flip();

                //
                // By default, get and set will set the position pointer so
                // subsequent calls will set/get the next value.
                //

                byte this[int index] {
                        get;
                        set;
                }

                /// <summary>
                /// The overloads without an index advance Position by the size read; those taking
                /// an index leave Position as it is.
                /// </summary>
                byte Read();

                IByteBuffer Read(IByteBuffer dest);
                IByteBuffer Read(byte[] val);
                IByteBuffer Read(byte[] val, int offset, int length);

                //
                // Write the contents of the byteBuffer into this buffer from the current position
                //
                IByteBuffer Write(IByteBuffer byteBuffer);

                IByteBuffer Write(byte val);
                IByteBuffer Write(byte[] val);
                IByteBuffer Write(byte[] val, int offset, int length);

                Char ReadChar();

                Char ReadChar(int index);

                IByteBuffer WriteChar(Char val);

                IByteBuffer WriteChar(Char[] val);

                IByteBuffer WriteChar(Char[] val, int offset, int length);

                IByteBuffer WriteChar(int index, Char val);

                /// <summary>
                /// Int and Long read four and eight bytes in the current Order; for example 1
                /// big-endian is 00 00 00 01.
                /// </summary>
                int ReadInt();

                int ReadInt(int index);

                IByteBuffer WriteInt(int val);

                IByteBuffer WriteInt(int index, int val);

                long ReadLong();

                long ReadLong(int index);

                IByteBuffer WriteLong(long val);

                IByteBuffer WriteLong(int index, long val);

                short ReadShort();

                short ReadShort(int index);

                IByteBuffer WriteShort(short val);

                IByteBuffer WriteShort(int index, short val);

                /// <summary>
                /// Unsigned shorts cover 0 to 65535, where ReadShort would give negatives above
                /// 32767.
                /// </summary>
                ushort ReadUShort();

                ushort ReadUShort(int index);

                IByteBuffer WriteUShort(ushort val);

                IByteBuffer WriteUShort(int index, ushort val);
        }

        /// <summary>
        /// Marked not CLS compliant, as some languages cannot use every member.
        /// </summary>
        [CLSCompliant(false)]
        public interface IByteBufferFactory
        {
                /// <summary>
                /// Get whether this byteBufferFactory() mandates that resources acquired from it must be released.
                /// </summary>
                bool MustReleaseBuffers {
                        get;
                }
                /// <summary>
                /// Create a IByteBuffer with a buffer byte[] of capacity length.
                /// </summary>
                IByteBuffer Make(int capacity);

                /// <summary>
                /// Create an IByteBuffer based on the supplied byte[] buffer. The IByteBuffer created will
                /// have Position set to 0, Capacity and Limit set to the length of the buffer byte[]
                /// and if the buffer byte[] contents are changed, an
                /// explicit call to Clear() is needed to reset the Position, Capacity and Limit values
                /// so as to be accurate.
                /// </summary>
                IByteBuffer Make(byte[] buffer);

                /// <summary>
                /// Create an IByteBuffer based on the supplied byte[] buffer with the supplied offset and length. The IByteBuffer created will
                /// have Position set to offset, Capacity set to length+offset and Limit set to length and if the buffer byte[] contents are changed, an
                /// explicit call to Clear() is needed to reset the Position, Capacity and Limit values
                /// so as to be accurate.
                /// </summary>
                IByteBuffer Make(byte[] buffer, int offset, int length);

                //
                // Releases a byteBuffer which is no longer needed; the factory
                // itself is not released and stays in use until the program ends.
                //
                void Release(IByteBuffer byteBuffer);
        }
}
