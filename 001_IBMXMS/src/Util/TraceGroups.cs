/*
 * Trace group names. A TraceComponent tries its group name as a key in the table that
 * ProcessTraceSpecification builds and as a TraceSwitch name, so a spec such as 'XmsUtil=debug'
 * reaches every component in that group.
 */
namespace IBM.XMS.Util
{
    /// <summary>
    /// Names of the trace groups used when registering trace components.
    /// </summary>
    public class TraceGroups
    {
        public const string TRGRP_COMMS = "XmsComms";
        public const string TRGRP_UTIL = "XmsUtil";
        public const string TRGRP_CORE = "XmsCore";
        public const string TRGRP_MFP = "XmsFormats";
        public const string TRGRP_XMS_INT = "XmsInternal";
        public const string TRGRP_XMS_EXT = "XmsExternal";
        public const string TRGRP_MULTICAST = "XmsMulticast";
        public const string TRGRP_SSL = "XmsSSL";
        public const string TRGRP_SIB_TRM = "XmsSibTRM";
        public const string TRGRP_SIB_JFAP = "XmsSibJFAP";
        public const string TRGRP_SIB_COMMS = "XmsSibComms";
        public const string TRGRP_WMQI = "XmsWmqi";
        /// <summary>
        /// Same string that XMSErrUtils passes as its group when it registers.
        /// </summary>
        public const string TRGRP_WMQ_CLIENT = "WMQClient";
        public const string TRGRP_MATCH = "XmsMatchspace";
        public const string TRGRP_ADMIN = "XmsAdmin";
        public const string TRGRP_XMS_CLIENTIMPL = "XmsClientImpl";
        public const string TRGRP_XMS_FACTORIES = "XmsFactories";
        public const string TRGRP_WMQ_COMMON = "XmsCommon";
        public const string TRGRP_WCF = "WcfClient";
    }
}
