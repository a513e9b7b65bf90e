/*
 * Describes a primitive field through a TypeCodeType code, an XSD type name, and a runtime type
 * with its size, on top of JMFFieldDef.
 */
using System;

namespace IBM.XMS.Formats.JMF
{
    // A field of a primitive type
    public interface JMFPrimitiveType : JMFFieldDef, JMFType
    {
        TypeCodeType TypeCode
        {
            get;
            set;
        }

        string XSDTypeName
        {
            get;
            set;
        }

        System.Type JavaClass
        {
            get;
        }

        int JavaClassSize
        {
            get;
        }
    }
}
