/*
 * Read-only side of property access: the same typed getters and PropertyExists as IPropertyContext
 * but no setters, plus a PropertyNames enumeration. WmqCommonConnection and WmqCommonSession
 * inherit it alongside XmsPropertyContext.
 */
using System;
using System.Collections;

namespace IBM.XMS
{
    // Permits getting of a StringProperty
    public interface XmsReadablePropertyContext
    {
        #region Methods
        bool GetBooleanProperty(String property_name);

        byte GetByteProperty(String property_name);

        /// <summary>
        /// Signed bytes come back as a short, which holds every value from -128 to 127.
        /// </summary>
        short GetSignedByteProperty(String property_name);

        byte[] GetBytesProperty(String property_name);

        char GetCharProperty(String property_name);

        double GetDoubleProperty(String property_name);

        float GetFloatProperty(String property_name);

        int GetIntProperty(String property_name);

        long GetLongProperty(String property_name);

        /// <summary>
        /// GetObjectProperty returns an untyped object, so the caller casts it.
        /// </summary>
        object GetObjectProperty(String property_name);

        short GetShortProperty(String property_name);

        String GetStringProperty(String property_name);


        bool PropertyExists(String propertyName);
        #endregion Methods

        /// <summary>
        /// PropertyNames is an IEnumerator, not an IEnumerable, so it cannot go straight into
        /// foreach; read it with MoveNext and Current.
        /// </summary>
        IEnumerator PropertyNames
        {
            get;
        }

    }
}
