using System;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP
{
    // Representations of IJSJmsStreamMessge
    public interface IJsJmsStreamMessage : IJsJmsMessage
    {

        // Read an item's value.
        object ReadObject();

        // Set methods for each type.
        // @param value The new value for the item.
        void WriteBoolean(Boolean value);
        /// <summary>
        /// Values are read back in write order; call Reset before reading.
        /// </summary>
        void WriteByte(byte value);
        void WriteShort(Int16 value);
        void WriteChar(char value);
        void WriteInt(Int32 value);
        void WriteLong(Int64 value);
        void WriteFloat(float value);
        void WriteDouble(double value);
        void WriteString(String value);
        void WriteBytes(byte[] value);
        void WriteObject(object value);

        // Reset the message ready for reading.
        void Reset();

        // Step back the cunrrent read cursor.
        void StepBack();
    }
}
