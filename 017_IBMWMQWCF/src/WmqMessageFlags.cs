namespace IBM.WMQ.WCF
{
    /// <summary>
    /// MQ message descriptor flags.
    /// Values are given by properties with the prefix 'MQMF_'
    /// </summary>
    public enum WmqMessageFlags
    {
        /// <summary>
        /// MQMF_SEGMENTATION_INHIBITED.
        /// </summary>
        MQMF_SEGMENTATION_INHIBITED = 0x00,

        /// <summary>
        /// MQMF_SEGMENTATION_ALLOWED
        /// </summary>
        MQMF_SEGMENTATION_ALLOWED = 0x01,

        /// <summary>
        /// MQMF_MSG_IN_GROUP
        /// </summary>
        MQMF_MSG_IN_GROUP = 0x0000008,

        /// <summary>
        /// MQMF_LAST_MSG_IN_GROUP
        /// </summary>
        MQMF_LAST_MSG_IN_GROUP = 0x00000010,

        /// <summary>
        /// MQMF_SEGMENT
        /// </summary>
        MQMF_SEGMENT = 0x00000002,

        /// <summary>
        /// MQMF_LAST_SEGMENT
        /// </summary>
        MQMF_LAST_SEGMENT = 0x00000004,

        /// <summary>
        /// MQMF_NONE
        /// </summary>
        MQMF_NONE = 0
    }
}
