namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Wire data encoding values.
    /// Also used to specify the encoding of particular fields in the WMQ message descriptor.
    /// </summary>
    public enum WmqEncoding
    {
        /// <summary>
        /// 0x222 combines INTEGER_REVERSED (0x02), DECIMAL_REVERSED (0x20) and FLOAT_IEEE_REVERSED
        /// (0x200).
        /// </summary>
        MQENC_NATIVE = 0x222,

        /// <summary>
        /// The masks pick out one field each; for example 0x222 and 0x0f gives 0x02, the integer
        /// encoding.
        /// </summary>
        MQENC_INTEGER_MASK = 0x0f,
        MQENC_DECIMAL_MASK = 0xf0,
        MQENC_FLOAT_MASK = 0xf00,

        /// <summary>
        /// The three UNDEFINED members share 0, so a zero field cannot tell which part is meant.
        /// </summary>
        MQENC_INTEGER_UNDEFINED = 0x00,
        MQENC_INTEGER_NORMAL = 0x01,
        MQENC_INTEGER_REVERSED = 0x02,

        MQENC_DECIMAL_UNDEFINED = 0x00,
        MQENC_DECIMAL_NORMAL = 0x10,
        MQENC_DECIMAL_REVERSED = 0x20,

        MQENC_FLOAT_UNDEFINED = 0x00,
        MQENC_FLOAT_IEEE_NORMAL = 0x100,
        MQENC_FLOAT_IEEE_REVERSED = 0x200,
        MQENC_FLOAT_S390 = 0x300,
        MQENC_FLOAT_TNS = 0x400,
    }
}
