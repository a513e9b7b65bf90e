using System;
using System.Collections.Generic;
using System.Collections;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// Map message whose items are looked up by name.
    /// </summary>
    public interface IJsJmsMapMessage : IJsJmsMessage
    {
        // Retrieve an item by its name.
        object GetObject(string name);

        // Set methods for each type. The Object set method allows you to set a
        // byte[].
        // @param name The name of the item to set.
        // @param value The new value for the item.
        void SetBoolean(string name, Boolean value);
        void SetByte(string name, byte value);
        void SetShort(string name, Int16 value);
        void SetChar(string name, char value);
        void SetInt(string name, Int32 value);
        void SetLong(string name, Int64 value);
        void SetFloat(string name, float value);
        void SetDouble(string name, double value);
        void SetString(string name, String value);
        /// <summary>
        /// Stores a byte[] item; SetObject also accepts a byte[].
        /// </summary>
        void SetBytes(string name, byte[] value);
        void SetObject(string name, object value);

        // Return an enumeration of all the item names in a Map message.
        IEnumerator MapNames
        {
            // A non-generic enumerator over the item names, as strings.
            get;
        }

        // Does a given item exist? Return true if so, false if not.
        // @param name The name of the item being checked.
        bool ItemExists(string name);
    }
}
