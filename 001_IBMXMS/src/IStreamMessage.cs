/*
 * Declares the typed reads and writes of a stream message body, plus Reset, along with untyped
 * ReadObject and WriteObject that carry a value of any supported type. A signed byte travels as a
 * short so that -128..127 fits in a signed type. The interface fixes only the signatures; the
 * conversion and position rules belong to the class that implements it.
 */
using System;

namespace IBM.XMS
{
    /// <summary>
    /// The body is a sequence of typed values, read back in the order they were written.
    /// </summary>
    public interface IStreamMessage : IMessage, IPropertyContext
    {
        bool ReadBoolean();
        byte ReadByte();
        short ReadSignedByte();
        /// <summary>
        /// Returns an int count instead of a filled array, so the caller supplies the buffer.
        /// </summary>
        int ReadBytes(byte[] value);
        short ReadShort();
        char ReadChar();
        int ReadInt();
        long ReadLong();
        float ReadFloat();
        double ReadDouble();
        String ReadString();
        Object ReadObject();
        void Reset();

        void WriteBoolean(bool value);
        void WriteByte(byte value);
        void WriteShort(short value);
        void WriteChar(char value);
        void WriteInt(int value);
        void WriteLong(long value);
        void WriteFloat(float value);
        void WriteDouble(double value);
        void WriteString(String value);
        void WriteBytes(byte[] value);
        void WriteBytes(byte[] value, int offset, int length);
        void WriteSignedByte(short value);
        void WriteObject(Object value);
    }
}
