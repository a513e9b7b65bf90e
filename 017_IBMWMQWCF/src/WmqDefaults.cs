namespace IBM.WMQ.WCF
{
    internal static class WmqDefaults
    {
        /// <summary>
        /// An empty string means no client connection mode was configured.
        /// </summary>
        internal const string ClientConnectionMode = "";

        //The number of calls that the listener will accept
        internal const int MaxConcurrentCalls = 16;

        //Max raw data size
        internal const long MaxBufferPoolSize = 65536L;
        //Max XML size
        internal const int MaxReceivedMessageSize = 5242880;
 
        //Default serialization format of Message
        internal const string SerializationFormt =  "MemoryStream";

        /// <summary>
        /// Default message version setting, kept as text.
        /// </summary>
        internal const string msgVersion = "None";

    }
}
