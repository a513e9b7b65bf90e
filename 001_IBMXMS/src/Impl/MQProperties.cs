/*
 * Holds compile-time constants and nothing else: short string keys for connection, broker,
 * producer and delivery-option properties, and integer codes for transport type, delivery mode and
 * conversation sharing. With no fields, methods or state, it needs no call order. Because these
 * are const, C# copies each value into the code that uses it when that code is compiled, so
 * changing a value only takes effect in code that is rebuilt.
 */
using IBM.XMS;

namespace IBM.XMS.Impl
{
  internal class MQProperties
  {
    /// <summary>
    /// Every string key in this class differs from every other, so no two names stand for the same
    /// property. A new key must keep that. Compared ordinally, "MBS" and "MBSZ" are distinct keys,
    /// as are "SCX" and "SCXI".
    /// </summary>
    public const string VERSION = "VER";
    public const string DESCRIPTION = "DESC";
    public const string TRANSPORT_TYPE = "TRAN";
    public const string CLIENT_ID = "CID";
    public const string QUEUE_MANAGER = "QMGR";
    public const string HOST_NAME = "HOST";
    public const string PORT = "PORT";
    public const string CHANNEL = "CHAN";
    public const string CCSID = "CCS";
    public const string RECEIVE_EXIT = "RCX";
    public const string RECEIVE_EXIT_INIT = "RCXI";
    public const string SECURITY_EXIT = "SCX";
    public const string SECURITY_EXIT_INIT = "SCXI";
    public const string SEND_EXIT = "SDX";
    public const string SEND_EXIT_INIT = "SDXI";
    public const string SYNCPOINT_ALL_GETS = "SPAG";
    public const string USE_CONN_POOLING = "UCP";
    public const string POLLING_INTERVAL = "PINT";
    public const string MSG_BATCH_SIZE = "MBS";
    public const string SSL_CIPHER_SUITE = "SCPHS";
    public const string SSL_PEER_NAME = "SPEER";
    public const string SSL_CERT_STORES = "SCRL";
    public const string SSL_RESET_COUNT = "SRC";
    public const string SSL_FIPS_REQUIRED = "SFIPS";
    public const string FAIL_IF_QUIESCE = "FIQ";
    public const string RESCAN_INTERVAL = "RINT";
    public const string LOCAL_ADDRESS = "LA";
    public const string TARG_CLIENT_MATCH = "TCM";
    public const string HEADER_COMP = "HC";
    public const string MSG_COMP = "MC";
    public const string CONNTAG = "CT";
    public const string CONN_OPTS = "CTO";
    public const string RCV_ISOL = "RCVISOL";
    /// <summary>
    /// These three keys are longer upper-case words, yet still unique.
    /// </summary>
    public const string OUT_NOTIFY = "NOTIFY";
    public const string PROC_DUR = "PROCDUR";
    public const string OPT_PUB = "OPTPUB";
    public const string CCDTURL = "CCDTURL";
    public const string MAPMSG_NAME_STYLE = "MNST";
    public const string BROKER_CONTROL_QUEUE = "BCON";
    public const string BROKER_PUB_QUEUE = "BPUB";
    public const string BROKER_SUB_QUEUE = "BSUB";
    public const string BROKER_CCSUB_QUEUE = "CCSUB";
    public const string BROKER_QUEUE_MANAGER = "BQM";
    public const string BROKER_VERSION = "BVER";
    public const string MESSAGE_SELECTION = "MSEL";
    public const string PUB_ACK_INTERVAL = "PAI";
    public const string STATUS_REFRESH_INTERVAL = "SRI";
    public const string SUBSCRIPTION_STORE = "SUBST";
    public const string CLEANUP_LEVEL = "CL";
    public const string CLEANUP_INTERVAL = "CLINT";
    public const string CLONE_SUPPORT = "CLS";
    public const string SPARSE_SUBS = "SSUBS";
    public const string MULTICAST = "MCAST";
    public const string PROXY_HOSTNAME = "PHOST";
    public const string PROXY_PORT = "PPORT";
    public const string DIRECTAUTH = "DAUTH";
    public const string MAXBUFFERSIZE = "MBSZ";
    public const string TEMPORARY_MODEL = "TM";
    public const string MESSAGE_RETENTION = "MRET";
    public const string TEMPQ_PREFIX = "TQPFX";

    // 7.0 Properties
    public const string SHARE_CONV_ALLOWED = "SCALD";
    public const string CLIENT_RECONNECT_TIMEOUT = "CRT";
    public const string APPLICATION_NAME = "APPNAME";

    // MsgProducer properties
    public const string DEST_NAME = "QU";
    /// <summary>
    /// The producer keys also differ from the connection keys above, for example "TC" from "TCM"
    /// and "BDSUB" from "BSUB".
    /// </summary>
    public const string DEST_DISCRIM = "TOP";
    public const string TIME_TO_LIVE = "EXP";
    public const string DELIVERY_MODE = "PER";
    public const string PRIORITY = "PRI";
    public const string ENCODING = "ENC";
    public const string TARGET_CLIENT = "TC";
    public const string BROKER_DUR_SUBQ = "BDSUB";
    public const string BROKER_CCDUR_SUBQ = "CCDSUB";
    public const string BROKER_PUB_QUEUE_MANAGER = "BPQM";

    // Delivery Options
    public const string URI_TIME_TO_LIVE = "expiry";
    public const string URI_DELIVERY_MODE = "persistence";
    public const string URI_PRIORITY = "priority";
    public const string URI_MULTICAST = "multicast";

    // Transport types
    public const int TRANSPORT_BINDINGS_MQ = 0;
    public const int TRANSPORT_CLIENT_MQ_TCPIP = 1;
    public const int TRANSPORT_DIRECT_TCPIP = 2;
    public const int TRANSPORT_MQJD = 3;

    /// <summary>
    /// The two AS_ values are negative and the two persistence values are positive, so the sign
    /// alone separates the groups, and none of the four is 0.
    /// </summary>
    public const int DELIVERY_AS_APP = -2;
    public const int DELIVERY_AS_DEST = -1;
    public const int DELIVERY_NOT_PERSISTENT = 1;
    public const int DELIVERY_PERSISTENT = 2;

    /// <summary>
    /// Yes is 1 and no is 0.
    /// </summary>
    public const int SHARE_CONV_ALLOWED_YES = 1;
    public const int SHARE_CONV_ALLOWED_NO = 0;
  }
}
