/*
 * Declares the typed reads and writes of a bytes message body, together with Reset and BodyLength.
 * The signed byte is read and written as a short and the unsigned short is read as an int, so each
 * value fits in a wider signed type: -128..127 fits in a short and 0..65535 fits in an int. The
 * interface fixes only the signatures; the position and encoding rules belong to the class that
 * implements it.
 */
using System;

namespace IBM.XMS
{
    /// <summary>
    /// The body is a stream of uninterpreted bytes, read and written with typed accessors.
    /// </summary>
    public interface IBytesMessage : IMessage, IPropertyContext
    {
        long BodyLength { get; }

        bool ReadBoolean();
        byte ReadByte();
        /// <summary>
        /// Returns an int count, so the caller learns how much of value was filled and does not
        /// rely on the array length.
        /// </summary>
        int ReadBytes(byte[] value, int length);
        int ReadBytes(byte[] value);
        short ReadSignedByte();
        char ReadChar();
        double ReadDouble();
        float ReadFloat();
        int ReadInt();
        long ReadLong();
        short ReadShort();
        int ReadUnsignedShort();
        string ReadUTF();
        void Reset();

        void WriteBoolean(bool value);
        void WriteByte(byte value);
        void WriteBytes(byte[] value, int offset, int length);
        void WriteBytes(byte[] value);
        void WriteSignedByte(short value);
        void WriteChar(char value);
        void WriteDouble(double value);
        void WriteFloat(float value);
        void WriteInt(int value);
        void WriteLong(long value);
        void WriteObject(Object value);
        void WriteShort(short value);
        void WriteUTF(string value);
    }
}
