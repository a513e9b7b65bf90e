/*
 * Reads and writes field values by integer accessor. There is one typed getter and setter for each
 * primitive, plus untyped object forms. Sub-parts are exposed either as native JMF parts or as
 * encapsulations chosen by model ID.
 */
namespace IBM.XMS.Formats.JMF
{
    // Access to the field values of a message by accessor
    public interface JMFMessageData
    {
        object GetValue(int accessor);
        bool GetBoolean(int accessor);
        byte GetByte(int accessor);
        short GetShort(int accessor);
        char GetChar(int accessor);
        int GetInt(int accessor);
        long GetLong(int accessor);
        float GetFloat(int accessor);
        double GetDouble(int accessor);

        /// <summary>
        /// Reports whether the field at this accessor holds a value, separately from what a getter
        /// would return.
        /// </summary>
        bool IsPresent(int accessor);

        void SetValue(int accessor, object val);
        void SetBoolean(int accessor, bool val);
        void SetByte(int accessor, byte val);
        void SetShort(int accessor, short val);
        void SetChar(int accessor, char val);
        void SetInt(int accessor, int val);
        void SetLong(int accessor, long val);
        void SetFloat(int accessor, float val);
        void SetDouble(int accessor, double val);

        JMFNativePart GetNativePart(int accessor, JMFSchema schema);

        /// <summary>
        /// The modelID picks the part model; JMFPart_Fields defines 0 for JMF and 1 for generic
        /// SDO.
        /// </summary>
        JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema);

        int GetModelID(int accessor);

        void Unassemble();
    }
}
