/*
 * Holds the configuration attribute names as constants. A property name and its text can differ.
 */
namespace IBM.WMQ.WCF
{
    static class WmqConfigurationStrings
    {
        public const string MaxBufferPoolSize = "maxBufferPoolSize";
        /// <summary>
        /// MaxReceivedMessageSize maps to the text maxMessageSize.
        /// </summary>
        public const string MaxReceivedMessageSize = "maxMessageSize";
        public const string ClientConnectionMode = "clientConnectionMode";
        public const string MaxConcurrentCalls = "maxConcurrentCalls";
        public const string SerializationFormt = "serializationFormat";
    }
}
