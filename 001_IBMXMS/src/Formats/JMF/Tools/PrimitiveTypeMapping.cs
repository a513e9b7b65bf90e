/*
 * Holds two static, case-sensitive lookup tables from type names to TypeCodeType values, filled
 * once by the static constructor from the paired-row arrays below. GetCode serves the schema names
 * and GetDMFCode serves the DMF names. Both return NOCODE (UNDEFINED) for an unknown name, and
 * JSParser relies on that value to tell a primitive type from a field name.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace IBM.XMS.Formats.JMF.Tools
{
    using IBM.XMS.Util;

    /// <summary>
    /// Class providing a table of mappings between xml strings and JMF
    /// TypeCodeTypes.
    /// </summary>
    class PrimitiveTypeMapping
    {
        // Attributes
        // ----------
        internal const TypeCodeType NOCODE = TypeCodeType.UNDEFINED;

        static private readonly TraceComponent tc = Tr.Register(typeof(PrimitiveTypeMapping), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
        /// <summary>
        /// Maps schema type names to type codes; built from MAPPINGSARRAY.
        /// </summary>
        static private Hashtable mappings = new Hashtable();
        /// <summary>
        /// Maps the DMF spellings to type codes. These differ in case and wording, for example
        /// "String" and "ByteArray" here against "string" and "hexBinary" in the schema table.
        /// </summary>
        static private Hashtable dmfMappings = new Hashtable();

        static private readonly object[,] MAPPINGSARRAY =
        {
            {"boolean", TypeCodeType.BOOLEAN},
            {"byte", TypeCodeType.BYTE},
            {"byte8", TypeCodeType.BYTE8},
            {"byte12", TypeCodeType.BYTE12},
            {"decimal", TypeCodeType.DECIMAL},
            {"short", TypeCodeType.SHORT},
            {"char", TypeCodeType.CHAR},
            {"int", TypeCodeType.INT},
            {"long", TypeCodeType.LONG},
            {"float", TypeCodeType.FLOAT},
            {"double", TypeCodeType.DOUBLE},
            {"string", TypeCodeType.STRING},
            {"dateTime", TypeCodeType.DATETIME},
            {"hexBinary", TypeCodeType.BINARY},
            {"anySimpleType", TypeCodeType.ANYSIMPLETYPE},
            {"QName", TypeCodeType.QNAME}
        };

        static private readonly object[,] DMFMAPPINGSARRAY =
        {
            {"boolean", TypeCodeType.BOOLEAN},
            {"byte", TypeCodeType.BYTE},
            {"short", TypeCodeType.SHORT},
            {"char", TypeCodeType.CHAR},
            {"int", TypeCodeType.INT},
            {"long", TypeCodeType.LONG},
            {"float", TypeCodeType.FLOAT},
            {"double", TypeCodeType.DOUBLE},
            {"String", TypeCodeType.STRING},
            {"ByteArray", TypeCodeType.BINARY},
            {"Object", TypeCodeType.OBJECT}
        };

        static PrimitiveTypeMapping()
        {
            // Length counts every cell of the two-column array, so halving it gives the row count:
            // 16 rows hold 32 cells, giving 16. The keys within each array are distinct, which
            // Hashtable.Add requires.
            int arraySize = MAPPINGSARRAY.Length / 2;
            for (int i = 0; i < arraySize; i++)
            {
                mappings.Add(MAPPINGSARRAY[i, 0],
                  MAPPINGSARRAY[i, 1]);
            }

            arraySize = DMFMAPPINGSARRAY.Length / 2;
            for (int i = 0; i < arraySize; i++)
            {
                dmfMappings.Add(DMFMAPPINGSARRAY[i, 0],
                  DMFMAPPINGSARRAY[i, 1]);
            }
        }

        internal static TypeCodeType GetCode(String name)
        {
            // Lookup is exact, so "String" finds nothing here and returns NOCODE; a null name
            // makes the Hashtable indexer throw.
            Object obj = mappings[name];
            if (obj != null)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "The type code for " + name + " is " + obj);
                return (TypeCodeType)obj;
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "No type code was found for " + name + "; returning NOCODE" + obj);
                return NOCODE;
            }
        }

        internal static TypeCodeType GetDMFCode(String name)
        {
            // Same lookup against the DMF table; for example, "Object" maps to OBJECT, which the
            // schema table lacks.
            object obj = dmfMappings[name];
            if (obj != null)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "The type code for " + name + " is " + obj);
                return (TypeCodeType)obj;
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "No type code was found for " + name + "; returning NOCODE" + obj);
                return NOCODE;
            }
        }
    }
}
