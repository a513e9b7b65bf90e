using System;

namespace IBM.WMQ.WCF
{
    /// <summary>  
    /// Specifies the different value types available.
    /// </summary>
    public enum ValueType
    {
        /// <summary>  
        /// Indicates the associated value is a String.
        /// </summary>
        String,
        /// <summary>  
        /// Indicates the associated value is an Int.
        /// </summary>
        Int,
        /// <summary>  
        /// Indicates the associated value is a Float.
        /// </summary>
        Float,
        /// <summary>  
        /// Indicates the associated value is a Double.
        /// </summary>
        Double,
        /// <summary>  
        /// Indicates the associated value is a Boolean.
        /// </summary>
        Boolean,
        /// <summary>  
        /// Indicates the associated value is an Object, which is a wrapper for a non-primitive type, can be used to pass any Object .NET type as a field.
        /// </summary>
        Object,
        /// <summary>  
        /// Indicates the associated value is a byte array.
        /// </summary>
        Bytes,
        /// <summary>  
        /// Indicates the associated value is a Byte.
        /// </summary>
        Byte,
        /// <summary>  
        /// Indicates the associated value is a Short.
        /// </summary>
        Short,
        /// <summary>  
        /// Indicates the associated value is a Long.
        /// </summary>
        Long,
    }
}
