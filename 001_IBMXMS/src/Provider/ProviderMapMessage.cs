/*
 * Declares a message whose body is a set of named entries. Typed setters store a value under a
 * name, GetObject reads an entry back as Object, ItemExists tests whether a name is present, and
 * MapNames walks the names.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace IBM.XMS.Provider
{
    public interface ProviderMapMessage : ProviderMessage
    {

        #region Methods

        /// <summary>
        /// This property returns a non-generic IEnumerator rather than an IEnumerable, so each name
        /// comes back typed as object and callers must cast it.
        /// </summary>
        IEnumerator MapNames
        {
            get;
        }
        
        Object GetObject(String name);

        void SetBoolean(String name, bool value);

        void SetByte(String name, byte value);

        void SetShort(String name, Int16 value);

        void SetChar(String name, char value);

        void SetInt(String name, Int32 value);

        void SetLong(String name, Int64 value);

        void SetFloat(String name, float value);

        void SetDouble(String name, double value);

        void SetString(String name, String value);

        void SetBytes(String name, byte[] value);

        void SetBytes(String name, byte[] value, int offSet, int length);

        void SetObject(String name, Object value);
         
        bool ItemExists(String name);

        #endregion
    }
}
