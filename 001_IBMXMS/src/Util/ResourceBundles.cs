/*
 * Names of the message bundles that trace components load their text from; TraceComponent builds
 * an NLSHelper from the bundle name it is given, and builds none when that name is null.
 */
namespace IBM.XMS.Util
{
    /// <summary>
    /// Names of the message resource bundles.
    /// </summary>
    public class ResourceBundles
    {
        public const string RES_COMMS = "amqmxmsstd.NLS.CWSICMessages";
        public const string RES_UTIL = "amqmxmsstd.NLS.CWSIUMessages";
        public const string RES_CORE = "amqmxmsstd.NLS.CWSIRMessages";
        public const string RES_MFP = "amqmxmsstd.NLS.CWSIFMessages";
        /// <summary>
        /// RES_XMS_INT and RES_XMS_EXT hold the same bundle name, so both lead to one set of
        /// messages.
        /// </summary>
        public const string RES_XMS_INT = "amqmxmsstd.NLS.CWSIAXMSMessages";
        public const string RES_XMS_EXT = "amqmxmsstd.NLS.CWSIAXMSMessages";
        /// <summary>
        /// A component registered with this null value gets no NLSHelper from its constructor.
        /// </summary>
        public const string RES_MULTICAST = null;
        public const string RES_SSL = "amqmxmsstd.NLS.XMSCSMessages";
        public const string RES_SIB_TRM = "amqmxmsstd.NLS.CWSITMessages";
        public const string RES_SIB_JFAP = "amqmxmsstd.NLS.CWSIJMessages";
        public const string RES_SIB = "amqmxmsstd.NLS.CWSIBMessages";
        /// <summary>
        /// Same bundle name as RES_COMMS.
        /// </summary>
        public const string RES_SIB_COMMS = "amqmxmsstd.NLS.CWSICMessages";
        public const string RES_WMQI = "amqmxmsstd.NLS.CWSWIMessages";
        public const string RES_MATCH = "amqmxmsstd.NLS.CWSIHMessages";
        public const string RES_ADMIN = "amqmxmsstd.NLS.XMSAOMessages";
        public const string RES_MQ_CLIENT = "amqmxmsstd.NLS.CWSMQMessages";
        public const string RES_API = "amqmxmsstd.NLS.XMSAPMessages";
        public const string RES_WMQ_COMMON = "IBM.XMS.WMQ.Common.XMSFMQ.MessageResourceBundle";
    }
}
