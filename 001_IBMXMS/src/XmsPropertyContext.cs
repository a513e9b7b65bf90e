using System;
using System.Collections;

namespace IBM.XMS
{
    // Permits setting as well as getting; the provider side of a property context
    public interface XmsPropertyContext : XmsReadablePropertyContext
    {
        void SetBooleanProperty(String property_name, bool value);

        void SetByteProperty(String property_name, byte value);

        void SetSignedByteProperty(String property_name, short value);

        void SetBytesProperty(String property_name, byte[] value);

        void SetCharProperty(String property_name, char value);

        void SetDoubleProperty(String property_name, double value);

        void SetFloatProperty(String property_name, float value);

        void SetIntProperty(String property_name, int value);

        void SetLongProperty(String property_name, long value);

        void SetObjectProperty(String property_name, object value);

        void SetShortProperty(String property_name, short value);

        void SetStringProperty(String property_name, String value);

        /// <summary>
        /// Checks a name and value before they are set; false when the value is not valid for the name.
        /// </summary>
        bool ValidateProperty(String property_name, object value);

        /// <summary>
        /// Sets a table of properties in one go.
        /// </summary>
        Hashtable BatchProperties { set; }
    }
}
