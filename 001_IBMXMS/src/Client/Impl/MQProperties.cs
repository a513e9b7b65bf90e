/*
 * Constants only: short string keys under which MQ connection factory and destination properties
 * are stored, lowercase URI parameter names, and integer codes for transport type, delivery mode,
 * conversation sharing and cloning. Nothing here runs; other code looks properties up by these
 * keys and compares stored values against these codes. Every member is const, so C# copies its
 * value into each assembly that reads it. Changing one therefore needs those callers rebuilt, and
 * changing a key string changes the name a property is stored and found under.
 */
using System;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// This class contains the keys for various MQ properties
    /// </summary>
    internal class MQProperties
    {

        // Properties defined in the XMSC_ numberspace
        public const String VERSION = "VER";
        public const String DESCRIPTION = "DESC";
        public const String TRANSPORT_TYPE = "TRAN";
        public const String CLIENT_ID = "CID";
        public const String QUEUE_MANAGER = "QMGR";
        public const String HOST_NAME = "HOST";
        public const String PORT = "PORT";
        public const String CHANNEL = "CHAN";
        public const String CCSID = "CCS";
        public const String RECEIVE_EXIT = "RCX";
        public const String RECEIVE_EXIT_INIT = "RCXI";
        public const String SECURITY_EXIT = "SCX";
        public const String SECURITY_EXIT_INIT = "SCXI";
        public const String SEND_EXIT = "SDX";
        public const String SEND_EXIT_INIT = "SDXI";
        public const String SYNCPOINT_ALL_GETS = "SPAG";
        public const String USE_CONN_POOLING = "UCP";
        public const String POLLING_INTERVAL = "PINT";
        public const String MSG_BATCH_SIZE = "MBS";
        public const String SSL_CIPHER_SUITE = "SCPHS";
        public const String SSL_PEER_NAME = "SPEER";
        public const String SSL_CERT_STORES = "SCRL";
        public const String SSL_RESET_COUNT = "SRC";
        public const String SSL_FIPS_REQUIRED = "SFIPS";
        public const String FAIL_IF_QUIESCE = "FIQ";
        public const String RESCAN_INTERVAL = "RINT";
        public const String LOCAL_ADDRESS = "LA";
        public const String TARG_CLIENT_MATCH = "TCM";
        public const String HEADER_COMP = "HC";
        public const String MSG_COMP = "MC";
        public const String CONNTAG = "CT";
        public const String CONN_OPTS = "CTO";
        public const String RCV_ISOL = "RCVISOL";
        public const String OUT_NOTIFY = "NOTIFY";
        public const String PROC_DUR = "PROCDUR";
        public const String OPT_PUB = "OPTPUB";
        public const String CCDTURL = "CCDTURL";

        // Shared between ConnectionFactory & Destinations
        public const String MAPMSG_NAME_STYLE = "MNST";

        // Properties defined in the XMSMQC_ numberspace
        public const String BROKER_CONTROL_QUEUE = "BCON";
        public const String BROKER_PUB_QUEUE = "BPUB";
        public const String BROKER_SUB_QUEUE = "BSUB";
        public const String BROKER_CCSUB_QUEUE = "CCSUB";
        public const String BROKER_QUEUE_MANAGER = "BQM";
        public const String BROKER_VERSION = "BVER";
        public const String MESSAGE_SELECTION = "MSEL";
        public const String PUB_ACK_INTERVAL = "PAI";
        public const String STATUS_REFRESH_INTERVAL = "SRI";
        public const String SUBSCRIPTION_STORE = "SUBST";
        public const String CLEANUP_LEVEL = "CL";
        public const String CLEANUP_INTERVAL = "CLINT";
        public const String CLONE_SUPPORT = "CLS";
        public const String SPARSE_SUBS = "SSUBS";
        public const String MULTICAST = "MCAST";
        public const String PROXY_HOSTNAME = "PHOST";
        public const String PROXY_PORT = "PPORT";
        public const String DIRECTAUTH = "DAUTH";
        public const String MAXBUFFERSIZE = "MBSZ";
        public const String TEMPORARY_MODEL = "TM";
        public const String MESSAGE_RETENTION = "MRET";
        public const String TEMPQ_PREFIX = "TQPFX";
        public const String APPLICATION_NAME = "APPNAME";
        public const String BROKER_VERSION_UNSPECIFIED_KEY = "BVERU";
        public const String BROKER_VERSION_DEFAULT_KEY = "BVERD";
        public const String HEADER_COMP_STR_KEY = "HCS";
        public const String PROVIDER_VERSION_KEY = "PVER";
        public const String SEND_CHECK_COUNT_KEY = "SCC";
        public const String SHARE_CONV_ALLOWED_KEY = "SCALD";
        public const String SSL_CERT_STORES_COL_KEY = "SCRLC";
        public const String SSL_SCT_FAC_KEY = "SFAC";
        public const String TEMP_TOPIC_PREFIX_KEY = "TTP";
        public const String WILDCARD_FORMAT_KEY = "WCFMT";
        public const String ASYNC_EXCEPTIONS_KEY = "AEX";
        public const String REPLY_TO_STYLE = "RTOST";
        public const String CLIENT_RECONNECT_STATUS = "CRS";
        public const String CLIENT_RECONNECT_OPTIONS = "CROPT";
        public const String CLIENT_RECONNECT_TIMEOUT = "CRT";
        public const String CLIENT_RECONNECT_HOSTS = "CRSHOSTS";

        // DESTINATION PROPERTY KEYS
        public const String DEST_NAME = "QU";
        /// <summary>
        /// XmsAdminInternalProperties also declares DEST_NAME and DEST_DISCRIM, but with different
        /// strings, so the constants of the two classes cannot be swapped for one another as keys.
        /// </summary>
        public const String DEST_DISCRIM = "TOP";
        public const String TIME_TO_LIVE = "EXP";
        public const String DELIVERY_MODE = "PER";
        public const String PRIORITY = "PRI";
        public const String ENCODING = "ENC";
        public const String TARGET_CLIENT = "TC";
        public const String BROKER_DUR_SUBQ = "BDSUB";
        public const String BROKER_CCDUR_SUBQ = "CCDSUB";
        public const String BROKER_PUB_QUEUE_MANAGER = "BPQM";
        public const String READAHEAD_ALLOWED = "RAALD";
        public const String READAHEAD_CLOSE_POLICY = "RACP";
        public const String PUT_ASYNC_ALLOWED = "PAALD";
        public const String MSG_BODY_STYLE = "MBODY";
        public const String MQMD_READ_ENABLED = "MDR";
        public const String MQMD_WRITE_ENABLED = "MDW";
        public const String MQMD_CONTEXT = "MDCTX";
        /// <summary>
        /// This is the same string as REPLY_TO_STYLE above, so reading or writing through either
        /// constant reaches one entry in any map keyed by these strings; giving one of them a
        /// different value would split it into two properties.
        /// </summary>
        public const String MQMD_REPLYTO_STYLE = "RTOST";

        // JNDI URI PROPERTY KEYS
        public const String URI_TIME_TO_LIVE = "expiry";
        /// <summary>
        /// Unlike the abbreviated keys above, these keys are whole lowercase words, so a lookup by
        /// one form never finds a value stored under the other; for example, "expiry" does not
        /// equal "EXP".
        /// </summary>
        public const String URI_DELIVERY_MODE = "persistence";
        public const String URI_PRIORITY = "priority";
        public const String URI_MULTICAST = "multicast";

        /// <summary>
        /// The transport type codes run from 0 to 3 with no gaps, and a value outside that range
        /// matches none of these constants.
        /// </summary>
        public const int TRANSPORT_BINDINGS_MQ = 0;
        public const int TRANSPORT_CLIENT_MQ_TCPIP = 1;
        public const int TRANSPORT_DIRECT_TCPIP = 2;
        public const int TRANSPORT_MQJD = 3;

        /// <summary>
        /// The two negative codes sit apart from the positive ones, so a plain check such as value
        /// &gt; 0 separates DELIVERY_NOT_PERSISTENT (1) and DELIVERY_PERSISTENT (2) from
        /// DELIVERY_AS_APP (-2) and DELIVERY_AS_DEST (-1); 0 matches none of the four.
        /// </summary>
        public const int DELIVERY_AS_APP = -2;
        public const int DELIVERY_AS_DEST = -1;
        public const int DELIVERY_NOT_PERSISTENT = 1;
        public const int DELIVERY_PERSISTENT = 2;

        /// <summary>
        /// YES is 1 and NO is 0, so these compare directly with an int flag, and any other number
        /// matches neither.
        /// </summary>
        public const int SHARE_CONV_ALLOWED_YES = 1;
        public const int SHARE_CONV_ALLOWED_NO = 0;

        /// <summary>
        /// These use the same 1/0 pattern as the sharing codes but under their own names, so code
        /// can tell the two settings apart even though their numbers coincide.
        /// </summary>
        public const int CLONE_ENABLED = 1;
        public const int CLONE_DISABLED = 0;

    }
}
