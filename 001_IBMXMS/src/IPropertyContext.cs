/*
 * Typed property access by name: one getter and one setter each for bool, byte, signed byte, byte
 * array, char, double, float, int, long, object, short and string, plus PropertyExists.
 * Connections, sessions, messages, consumers, producers, destinations and browsers all inherit it.
 */
using System;

namespace IBM.XMS
{
    // Permits setting and getting
    public interface IPropertyContext
    {
        #region Methods

        bool GetBooleanProperty(String property_name);

        byte GetByteProperty(String property_name);

        /// <summary>
        /// Signed bytes are carried in a short, since C# byte is unsigned; SetSignedByteProperty
        /// takes the same short.
        /// </summary>
        short GetSignedByteProperty(String property_name);

        byte[] GetBytesProperty(String property_name);
       
        char GetCharProperty(String property_name);
        
        double GetDoubleProperty(String property_name);
       
        float GetFloatProperty(String property_name);
       
        int GetIntProperty(String property_name);
        
        long GetLongProperty(String property_name);

        /// <summary>
        /// Unlike the typed getters, this returns an untyped object that the caller must cast.
        /// </summary>
        object GetObjectProperty(String property_name);

        short GetShortProperty(String property_name);

        String GetStringProperty(String property_name);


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
        /// PropertyExists lets a caller check a name before calling a typed getter.
        /// </summary>
        bool PropertyExists(String propertyName);
        #endregion Methods

    }
}
