using System;

namespace IBM.XMS.Formats.JMF
{
    // Type codes of the primitive types known to JMF
    public enum TypeCodeType
    {
        /// <summary>
        /// No type code: the name is not a primitive type.
        /// </summary>
        UNDEFINED = 0,
        /// <summary>
        /// Values are stored in encodings and mirrored by DMFTypeCodeType, so never renumber them.
        /// </summary>
        BOOLEAN = 1,
        BYTE = 2,
        SHORT = 3,
        CHAR = 4,
        INT = 5,
        LONG = 6,
        FLOAT = 7,
        DOUBLE = 8,
        STRING = 9,
        DECIMAL = 10,
        DATETIME = 11,
        BINARY = 12,
        ANYSIMPLETYPE = 13,
        BIGINTEGER = 14,
        IDREF = 15,
        SIMPLELIST = 16,
        BYTE8 = 17,
        BYTE12 = 18,
        QNAME = 19,
        OBJECT = 20,
    }
}
