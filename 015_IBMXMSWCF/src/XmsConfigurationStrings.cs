/*
 * Holds the integer option values and the configuration attribute names used for the transport's
 * binding settings.
 */
namespace IBM.XMS.WCF
{
    public static class XmsWCFBindingProperty
    {
        public const int CLIENT_UNMANAGED = 1;
        public const int AS_URI = 0;

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsWCFBindingProperty));
    }

    internal static class XmsConfigurationStrings
    {
        public const string MaxBufferPoolSize = "maxBufferPoolSize";
        /// <summary>
        /// The attribute name is "maxMessageSize", although the setting it names is the maximum
        /// received message size.
        /// </summary>
        public const string MaxReceivedMessageSize = "maxMessageSize";
        public const string ClientConnectionMode = "clientConnectionMode";
        public const string MaxConcurrentCalls = "maxConcurrentCalls";

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsConfigurationStrings));
    }
}
