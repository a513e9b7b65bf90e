namespace IBM.WMQ.WCF
{
    /// <summary>
    /// WMQ message persistence field. 
    /// Values are given by properties with the prefix 'MQPER_'.
    /// </summary>
    public enum WmqPersistence
    {
        /// <summary>
        /// Message is not persistent (MQPER_NOT_PERSISTENT).
        /// </summary>
        MQPER_NOT_PERSISTENT = 0,

        /// <summary>
        /// Message is persistent (MQPER_PERSISTENT).
        /// </summary>
        MQPER_PERSISTENT = 1,

        // Use Message Persistence setting: specifies that
        // the message should take persistence of the queue
        MQPER_PERSISTENCE_AS_Q_DEF = 2,
    }
}
