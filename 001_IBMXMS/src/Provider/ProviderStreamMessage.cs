using System;
using System.Collections;

namespace IBM.XMS.Provider
{
    public interface ProviderStreamMessage : ProviderMessage
    {

        #region Methods and Properties

        #region Methods

        /// <summary>
        /// Reads the next data element from the message stream.
        /// </summary>
        /// <returns></returns>
        Object ReadObject();

        void WriteBoolean(bool value);
        void WriteByte(byte value);
        void WriteShort(Int16 value);
        void WriteChar(char value);
        void WriteInt(Int32 value);
        void WriteLong(Int64 value);
        void WriteFloat(float value);
        void WriteDouble(double value);
        void WriteString(String value);
        void WriteBytes(byte[] value);
        void WriteBytes(byte[] value, int offset, int length);
        void WriteObject(Object value);
        //
        // Return the position in the data stream back to the
        // start of the data stream, this is needed to make the data stream
        // reusable, for example after we have expanded the fields
        // of the underlying wire format at one point we need to be able
        // to expand the fields again at a later stage.
        //

        void Reset();

        //
        // Back the input stream up one field.
        //
        void StepBack();

        #endregion

        #region Properties

        /// <summary>
        /// The field list behind the stream; Reset and StepBack move the read position within it.
        /// </summary>
        System.Collections.ArrayList StreamData
        {
            get;
        }
        #endregion

        #endregion
    }
}
