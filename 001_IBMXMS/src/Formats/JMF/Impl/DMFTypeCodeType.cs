using IBM.XMS.Formats.JMF;


namespace IBM.XMS.Formats.JMF.Impl
{
    //A list of constants used during decoding and encoding a Json message.
    // This list includes codes that are want to be used in decoding while they
    // dont match their counterpart primitive typecode.
    enum DMFTypeCodeType
    {
        // This is same as OBJECT, but I am just semantically naming the typecode
        // so that we dont end up doing something undesirable while switching on
        // the incoming typecode. I.e. the incoming typecode can be OBJECT or
        // SIMPLELIST for SCHEMA.
        SCHEMA = 0,

        //This will only be used for DMF while decoding, whereas for encoing, we
        // will use STRING
        DYNAMIC = -1,

        // This will only be used for decoding dynamics as described above. For encoding,
        // we store the Java type of the object along with the object, so we can always
        // switch on the internal typecode of the value stored in the dynamic.
        STRING = -2,

        //These are not used for encoding. Only decoding the respective dynamic
        // types
        OBJECT = -3,
        /// <summary>
        /// Negative codes cannot collide with TypeCodeType, whose values are all positive.
        /// </summary>
        BYTEARRAY = -4,

        /// <summary>
        /// The primitive codes reuse TypeCodeType values, so casting between the two enums keeps
        /// these entries lined up.
        /// </summary>
        BOOLEAN = (int)TypeCodeType.BOOLEAN,
        BYTE = (int)TypeCodeType.BYTE,
        SHORT = (int)TypeCodeType.SHORT,
        CHAR = (int)TypeCodeType.CHAR,
        INT = (int)TypeCodeType.INT,
        LONG = (int)TypeCodeType.LONG,
        FLOAT = (int)TypeCodeType.FLOAT,
        DOUBLE = (int)TypeCodeType.DOUBLE,
    }
}
