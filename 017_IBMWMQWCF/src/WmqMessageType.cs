namespace IBM.WMQ.WCF
{
    /// <summary>
    /// WMQ message descriptor message type field. 
    /// Values are given by propeties with the prefix 'MQMT_'.
    /// </summary>
    public enum WmqMessageType
    {
        /// <summary>
        /// No message type specified (MQMT_NONE).
        /// </summary>
        MQMT_NONE = 0,

        /// <summary>
        /// Request (MQMT_REQUEST).
        /// </summary>
        MQMT_REQUEST = 1,

        /// <summary>
        /// Reply (MQMT_REPLY).
        /// </summary>
        MQMT_REPLY = 2,

        /// <summary>
        /// Message that does not require a reply (MQMT_DATAGRAM).
        /// </summary>
        MQMT_DATAGRAM = 0x8,

        /// <summary>
        /// Report message (MQMT_REPORT).
        /// </summary>
        MQMT_REPORT = 0x4,

        /// <summary>
        /// These two values lie below MQMT_SYSTEM_LAST, so they count as system message types.
        /// </summary>
        MQMT_MQE_FIELDS_FROM_MQE = 0x70,

        /// <summary>
        /// Differs from the value above only in the low bit.
        /// </summary>
        MQMT_MQE_FIELDS = 0x71,

        /// <summary>
        /// Highest value for system-generated message types
        /// (MQMT_SYSTEM_LAST)
        /// </summary>
        MQMT_SYSTEM_LAST = 0xFFFF,

        /// <summary>
        /// Lowest value for application-generated message types
        /// (MQMT_APPL_FIRST)
        /// </summary>
        MQMT_APPL_FIRST = 0x10000,

        /// <summary>
        /// Highest value for application-generated message types
        ///(MQMT_APPL_LAST)
        /// </summary>
        MQMT_APPL_LAST =  999999999,

    }
}
