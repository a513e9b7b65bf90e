namespace IBM.XMS
{
    /// <summary>
    /// This class is supplied for C# programmers who want to configure XMS
    /// objects using the setProperty and setIntProperty methods.
    ///
    /// Properties applying specifically to the WebSphere MQ provider are prefixed by
    /// WMQ_ prefix name.
    /// </summary>

    public class XMSC
    {
        /** XMSC Connection Context property. */
        public const string CONNECTION_TYPE = "XMSC_CONNECTION_TYPE";

        /** WMQ Connection Mode property. */
        public const string WMQ_CONNECTION_MODE = "XMSC_WMQ_CONNECTION_MODE";

        /** RTT Connection Protocol mode. */
        public const string RTT_CONNECTION_PROTOCOL = "XMSC_RTT_CONNECTION_PROTOCOL";

        /** WPM Connection Protocol mode. */
        public const string WPM_CONNECTION_PROTOCOL = "XMSC_WPM_CONNECTION_PROTOCOL";

        /** Default User identity property name. */
        public const string USERID = "XMSC_USERID";
        /** Definitive User identity property name. */
        public const string PASSWORD = "XMSC_PASSWORD";
        /** Initial Key property name. */
        public const string INITIAL_KEY = "XMSC_INITIAL_KEY";
        /** Client identifier property name. */
        public const string CLIENT_ID = "XMSC_CLIENT_ID";
        /** WPM Provider Endpoints property. */
        public const string WPM_PROVIDER_ENDPOINTS = "XMSC_WPM_PROVIDER_ENDPOINTS";

        /** WebSphere MQ Host Name property. */
        public const string WMQ_HOST_NAME = "XMSC_WMQ_HOST_NAME";

        /** WPM Host Name property. */
        public const string WPM_HOST_NAME = "XMSC_WPM_HOST_NAME";

        /** RTT Host Name property. */
        public const string RTT_HOST_NAME = "XMSC_RTT_HOST_NAME";

        /** WebSphere MQ Port property. */
        public const string WMQ_PORT = "XMSC_WMQ_PORT";

        /** WPM Port property. */
        public const string WPM_PORT = "XMSC_WPM_PORT";

        /** RTT Port property. */
        public const string RTT_PORT = "XMSC_RTT_PORT";

        /** RTT Multicast property. */
        public const string RTT_MULTICAST = "multicast";

        /** RTT Broker Ping Interval property. */
        public const string RTT_BROKER_PING_INTERVAL = "XMSC_RTT_BROKER_PING_INTERVAL";

        /** WebSphere MQ Local Address property. */
        public const string WMQ_LOCAL_ADDRESS = "XMSC_WMQ_LOCAL_ADDRESS";

        /** WPM Local Address property. */
        public const string WPM_LOCAL_ADDRESS = "XMSC_WPM_LOCAL_ADDRESS";

        /** RTT Local Address property. */
        public const string RTT_LOCAL_ADDRESS = "XMSC_RTT_LOCAL_ADDRESS";

        /** WebSphere MQ native channel property. */
        public const string WMQ_CHANNEL = "XMSC_WMQ_CHANNEL";

        /** WebSphere MQ native queue manager property. */
        public const string WMQ_QUEUE_MANAGER = "XMSC_WMQ_QUEUE_MANAGER";

        /** WebSphere MQ application name property. */
        public const string WMQ_APPLICATIONNAME = "XMSC_WMQ_APPNAME";

        /** WebSphere MQ connection tag property. */
        public const string WMQ_CONNECTION_TAG = "XMSC_WMQ_CONNECTION_TAG";

        /** WebSphere MQ connection factory description property. */
        public const string WMQ_CF_DESCRIPTION = "XMSC_WMQ_CF_DESCRIPTION";

        /** WebSphere MQ polling interval property. */
        public const string WMQ_POLLING_INTERVAL = "XMSC_WMQ_POLLING_INTERVAL";

        /** WebSphere MQ temporary queue prefix property. */
        public const string WMQ_TEMP_Q_PREFIX = "XMSC_WMQ_TEMP_Q_PREFIX";

        /** WebSphere MQ temporary model queue property. */
        public const string WMQ_TEMPORARY_MODEL = "XMSC_WMQ_TEMPORARY_MODEL";

        /** WPM Bus Name property. */
        public const string WPM_BUS_NAME = "busName";

        /** WPM Durable Subscription Home property. */
        public const string WPM_DUR_SUB_HOME = "durableSubscriptionHome";

        /** WPM temporary queue prefix property. */
        public const string WPM_TEMP_Q_PREFIX = "XMSC_WPM_TEMP_Q_PREFIX";
        /** WPM temporary topic prefix property. */
        public const string WPM_TEMP_TOPIC_PREFIX = "XMSC_WPM_TEMP_TOPIC_PREFIX";
        /** WPM non persistent mapping property. */
        public const string WPM_NON_PERSISTENT_MAP = "XMSC_WPM_NON_PERSISTENT_MAP";
        /** WPM persistent mapping property. */
        public const string WPM_PERSISTENT_MAP = "XMSC_WPM_PERSISTENT_MAP";
        /** WPM SSL cipher suite property. */
        public const string WPM_SSL_CIPHER_SUITE = "XMSC_WPM_SSL_CIPHER_SUITE";
        /** WPM SSL key repository property. */
        public const string WPM_SSL_KEY_REPOSITORY = "XMSC_WPM_SSL_KEY_REPOSITORY";
        /** WPM SSL keyring password property. */
        public const string WPM_SSL_KEYRING_PW = "XMSC_WPM_SSL_KEYRING_PW";
        /** WPM SSL keyring stash file property. */
        public const string WPM_SSL_KEYRING_STASH_FILE = "XMSC_WPM_SSL_KEYRING_STASH_FILE";
        /** WPM SSL keyring label property. */
        public const string WPM_SSL_KEYRING_LABEL = "XMSC_WPM_SSL_KEYRING_LABEL";
        /** WPM SSL FIPS required property. */
        public const string WPM_SSL_FIPS_REQUIRED = "XMSC_WPM_SSL_FIPS_REQUIRED";
        /** WPM target group property. */
        public const string WPM_TARGET_GROUP = "XMSC_WPM_TARGET_GROUP";
        /** WPM target type property. */
        public const string WPM_TARGET_TYPE = "XMSC_WPM_TARGET_TYPE";
        /** WPM target significance property. */
        public const string WPM_TARGET_SIGNIFICANCE = "XMSC_WPM_TARGET_SIGNIFICANCE";
        /** WPM target transport chain property. */
        public const string WPM_TARGET_TRANSPORT_CHAIN = "XMSC_WPM_TARGET_TRANSPORT_CHAIN";
        /** WPM connection proximity property. */
        public const string WPM_CONNECTION_PROXIMITY = "XMSC_WPM_CONNECTION_PROXIMITY";
        /** WPM messaging engine name property. */
        public const string WPM_ME_NAME = "XMSC_WPM_ME_NAME";
        /** WPM topic space property. */
        public const string WPM_TOPIC_SPACE = "topicSpace";
        /** WPM inhibit destination property. */
        public const string WPM_INHIBIT_DESTINATION = "XMSC_WPM_INHIBIT_DESTINATION";

        /** Indicates the CCSID to be used by WMQ when converting character fields. */
        public const string WMQ_QMGR_CCSID = "XMSC_WMQ_QMGR_CCSID";

        /** Indicates that temporary queues should be used when making Synchronous gets. */
        public const string WMQ_SYNCPOINT_ALL_GETS = "XMSC_WMQ_SYNCPOINT_ALL_GETS";

        /** WMQ_FAIL_IF_QUIESCE property. */
        public const string WMQ_FAIL_IF_QUIESCE = "failIfQuiesce";

        /** WebSphere MQ Broker Control Queue property. */
        public const string WMQ_BROKER_CONTROLQ = "XMSC_WMQ_BROKER_CONTROLQ";

        /** WebSphere MQ Broker Durable Subscription Queue property. */
        public const string WMQ_BROKER_DUR_SUBQ = "XMSC_WMQ_BROKER_DUR_SUBQ";

        /** WebSphere MQ Broker Publication Queue property. */
        public const string WMQ_BROKER_PUBQ = "XMSC_WMQ_BROKER_PUBQ";

        /** WebSphere MQ Broker Queue Manager property. */
        public const string WMQ_BROKER_QMGR = "XMSC_WMQ_BROKER_QMGR";

        /** WebSphere MQ Broker Subscriber Queue property. */
        public const string WMQ_BROKER_SUBQ = "XMSC_WMQ_BROKER_SUBQ";

        /** WebSphere MQ Batch Size property. */
        public const string WMQ_MSG_BATCH_SIZE = "XMSC_WMQ_MSG_BATCH_SIZE";

        /** WebSphere MQ Cleanup Timing Interval property. */
        public const string WMQ_CLEANUP_INTERVAL = "XMSC_WMQ_CLEANUP_INTERVAL";

        /** WebSphere MQ Rescan Timing Interval property. */
        public const string WMQ_RESCAN_INTERVAL = "XMSC_WMQ_RESCAN_INTERVAL";

        /** WMQ_CLEANUP_NONE cleanup level value. */
        public const int WMQ_CLEANUP_NONE = 0;

        /** WebSphere MQ Cleanup Level property. */
        public const string WMQ_CLEANUP_LEVEL = "XMSC_WMQ_CLEANUP_LEVEL";

        /** WMQ_SPARSE_SUBSCRIPTIONS property. */
        public const string WMQ_SPARSE_SUBSCRIPTIONS = "XMSC_WMQ_SPARSE_SUBSCRIPTIONS";

        /** WebSphere MQ Status Refresh Interval property. */
        public const string WMQ_STATUS_REFRESH_INTERVAL = "XMSC_WMQ_STATUS_REFRESH_INTERVAL";

        /** WMQ_SUBSCRIPTION_STORE property. */
        public const string WMQ_SUBSCRIPTION_STORE = "XMSC_WMQ_SUBSCRIPTION_STORE";

        /** WMQ_USE_CONNECTION_POOLING property. */
        public const string WMQ_USE_CONNECTION_POOLING = "XMSC_WMQ_USE_CONNECTION_POOLING";

        /** WMQ_CLEANUP_AGGRESSIVE cleanup level value. */
        public const int WMQ_CLEANUP_FORCE = 3;

        /** WMQ_CLEANUP_NONDURABLE cleanup level value. */
        public const int WMQ_CLEANUP_NONDUR = 4;

        /** WMQ_CLEANUP_SAFE cleanup level value. */
        public const int WMQ_CLEANUP_SAFE = 1;

        /** WMQ_CLEANUP_STRONG cleanup level value. */
        public const int WMQ_CLEANUP_STRONG = 2;

        /** WebSphere MQ CONNECT_OPTIONS property. */
        public const string WMQ_CONNECT_OPTIONS = "XMSC_WMQ_CONNECT_OPTIONS";

        /** Set XMSC.WMQ_WILDCARD_TOPIC_ONLY to set wildcard escaping on TOPIC schemes only.
          This is the default value.
         */
        public const int WMQ_WILDCARD_TOPIC_ONLY = 0;

        /** Set XMSC.WMQ_WILDCARD_CHAR_ONLY to set wildcard escaping on . and % chars. (WMQ 6 behavior) */
        public const int WMQ_WILDCARD_CHAR_ONLY = 1;

        /** Set XMSC.WMQ_WILDCARD_DEFAULT is for internal use only.*/
        public const int WMQ_WILDCARD_DEFAULT = 0;

        /** WMQ_MAX_BUFFER_SIZE property. */
        public const string WMQ_MAX_BUFFER_SIZE = "XMSC_WMQ_MAX_BUFFER_SIZE";

        /** WMQ_MAP_NAME_STYLE property. */
        public const string WMQ_MAP_NAME_STYLE = "XMSC_WMQ_MAP_NAME_STYLE";

        /** WebSphere MQ MQ_PS_STYLE_COMPATIBLE MQ_PS_STYLE property value. */
        public const bool WMQ_MAP_NAME_STYLE_COMPATIBLE = false;

        /** WebSphere MQ WMQ_MAP_NAME_STYLE_STANDARD MQ_PS_STYLE property value. */
        public const bool WMQ_MAP_NAME_STYLE_STANDARD = true;

        /** WMQ_MESSAGE_RETENTION property. */
        public const string WMQ_MESSAGE_RETENTION = "XMSC_WMQ_MESSAGE_RETENTION";
        /** Discard undelivered messages. */
        public const int WMQ_MRET_NO = 0;
        /** Retain undelivered messages. */
        public const int WMQ_MRET_YES = 1;

        /** JMS major version property. */
        public const string JMS_MAJOR_VERSION = "XMSC_JMS_MAJOR_VERSION";
        /** JMS minor version property. */
        public const string JMS_MINOR_VERSION = "XMSC_JMS_MINOR_VERSION";
        /** JMS version property. */
        public const string JMS_VERSION = "XMSC_JMS_VERSION";
        /** Provider name property. */
        public const string PROVIDER_NAME = "XMSC_PROVIDER_NAME";
        /** Major version property. */
        public const string MAJOR_VERSION = "XMSC_MAJOR_VERSION";
        /** Minor version property. */
        public const string MINOR_VERSION = "XMSC_MINOR_VERSION";
        /** Version property. */
        public const string VERSION = "XMSC_VERSION";
        /** Time to live property. */
        public const string TIME_TO_LIVE = "timeToLive";
        /** Delivery mode property. */
        public const string DELIVERY_MODE = "deliveryMode";
        /** Priority property. */
        public const string PRIORITY = "priority";
        /** Acknowledge mode property. */
        public const string ACKNOWLEDGE_MODE = "XMSC_ACKNOWLEDGE_MODE";
        /** Transacted property. */
        public const string TRANSACTED = "XMSC_TRANSACTED";

        /** WMQ_CCSID property. */
        public const string WMQ_CCSID = "CCSID";
        /** WMQ_CCDTURL property. */
        public const string WMQ_CCDTURL = "XMSC_WMQ_CCDTURL";
        /** WMQ_TARGET_CLIENT property. */
        public const string WMQ_TARGET_CLIENT = "targetClient";
        /** WMQ_DUR_SUBQ property. */
        public const string WMQ_DUR_SUBQ = "brokerDurSubQueue";
        /** WMQ_QUEUE_NAME property. */
        public const string WMQ_QUEUE_NAME = "XMSC_WMQ_QUEUE_NAME";
        /** WMQ_TOPIC_NAME property. */
        public const string WMQ_TOPIC_NAME = "XMSC_WMQ_TOPIC_NAME";
        /** WMQ_ENCODING property. */
        public const string WMQ_ENCODING = "encoding";

        /** WMQ_MSG_SELECTION property. */
        public const string WMQ_MESSAGE_SELECTION = "XMSC_WMQ_MESSAGE_SELECTION";

        /** WMQ_PUB_ACK property. */
        public const string WMQ_PUB_ACK_INTERVAL = "XMSC_WMQ_PUB_ACK_INTERVAL";

        /** WMQ_SEND_EXIT property. */
        public const string WMQ_SEND_EXIT = "XMSC_WMQ_SEND_EXIT";
        /** WMQ_SEND_EXIT_INIT property. */
        public const string WMQ_SEND_EXIT_INIT = "XMSC_WMQ_SEND_EXIT_INIT";
        /** WMQ_RECEIVE_EXIT property. */
        public const string WMQ_RECEIVE_EXIT = "XMSC_WMQ_RECEIVE_EXIT";
        /** WMQ_RECEIVE_EXIT_INIT property. */
        public const string WMQ_RECEIVE_EXIT_INIT = "XMSC_WMQ_RECEIVE_EXIT_INIT";
        /** WMQ_SECURITY_EXIT property. */
        public const string WMQ_SECURITY_EXIT = "XMSC_WMQ_SECURITY_EXIT";
        /** WMQ_SECURITY_EXIT_INIT property. */
        public const string WMQ_SECURITY_EXIT_INIT = "XMSC_WMQ_SECURITY_EXIT_INIT";
        /** WMQ_SSL_CIPHER_SPEC property. */
        public const string WMQ_SSL_CIPHER_SPEC = "XMSC_WMQ_SSL_CIPHER_SPEC";
        /** WMQ_SSL_KEY_REPOSITORY property. */
        public const string WMQ_SSL_KEY_REPOSITORY = "XMSC_WMQ_SSL_KEY_REPOSITORY";
        /** WMQ_SSL_KEY_REPOSITORY_PASSWORD property. */
        public const string WMQ_SSL_KEY_REPOSITORY_PASSWORD = "XMSC_WMQ_SSL_KEY_REPOSITORY_PASSWORD";
        /** WMQ_SSL_CERT_STORES property. */
        public const string WMQ_SSL_CERT_STORES = "XMSC_WMQ_SSL_CERT_STORES";

        /** WMQ_ENCRYPTIONKEY property. */
        public const string WMQ_ENCRYPTION_KEY = "XMSC_WMQ_ENCRYPTION_KEY";

        /** WMQ_SSL_CIPHER_SUITE property. */
        public const string WMQ_SSL_CIPHER_SUITE = "XMSC_WMQ_SSL_CIPHER_SUITE";

        /** WMQ_SSL_CRYPTO_HARDWARE property. */
        public const string WMQ_SSL_CRYPTO_HW = "XMSC_WMQ_SSL_CRYPTO_HW";

        /** WMQ_SSL_FIPS_REQUIRED property. */
        public const string WMQ_SSL_FIPS_REQUIRED = "XMSC_WMQ_SSL_FIPS_REQUIRED";

        /** WMQ_SSL_KEY_RESETCOUNT property. */
        public const string WMQ_SSL_KEY_RESETCOUNT = "XMSC_WMQ_SSL_KEY_RESETCOUNT";
        /** WMQ_SSL_PEER_NAME property. */
        public const string WMQ_SSL_PEER_NAME = "XMSC_WMQ_SSL_PEER_NAME";
        /** WMQ_SSL_OUTBOUND_SNI property. */
        public const string WMQ_OUTBOUND_SNI = "XMSC_WMQ_OUTBOUND_SNI";
        /** WMQ_SSL_OUTBOUND_SNI Replaceable field HOSTNAME value. */
        public const string WMQ_OUTBOUND_SNI_HOSTNAME = "HOSTNAME";
        /** WMQ_SSL_OUTBOUND_SNI: Replaceable field CHANNEL value. */
        public const string WMQ_OUTBOUND_SNI_CHANNEL = "CHANNEL";
        /** WMQ_SSL_OUTBOUND_SNI: Replaceable field * value. */
        public const string WMQ_OUTBOUND_SNI_ASTERISK = "*";

        /** WebSphere MQ SSL Client Cert Label property. */
        public const string WMQ_SSL_CLIENT_CERT_LABEL = "XMSC_WMQ_SSL_CLIENT_CERT_LABEL";

        /** WMQ_SSL_CERT_REVOCATION_CHECK property. */
        public const string WMQ_SSL_CERT_REVOCATION_CHECK = "XMSC_WMQ_SSL_CERT_REVOCATION_CHECK";

        /** WMQ_CLIENT_RECONNECT_AS_DEF reconnect client option value. */
        public const int WMQ_CLIENT_RECONNECT_AS_DEF = 0;
        /** WMQ_CLIENT_RECONNECT reconnect client option value. */
        public const int WMQ_CLIENT_RECONNECT = 1 << 24;
        /** WMQ_CONN_RECONNECT_DISABLED reconnect client option value. */
        public const int WMQ_CLIENT_RECONNECT_DISABLED = 2;

        /** WMQ_CONNECTION_NAME_LIST property. */
        public const string WMQ_CONNECTION_NAME_LIST = "XMSC_WMQ_CONNECTION_NAME_LIST";

        /** WMQ_CONNECTION_NAME_LIST default value. */
        public const string WMQ_CONNECTION_NAME_LIST_DEFAULT = "localhost(1414)";

        /** WMQ_SSL_CLIENT_RECONNECT_OPTIONS property. */
        public const string WMQ_CLIENT_RECONNECT_OPTIONS = "XMSC_WMQ_CLIENT_RECONNECT_OPTIONS";

        /** WMQ_CLIENT_RECONNECT_Q_MGR reconnect client option value. */
        public const int WMQ_CLIENT_RECONNECT_Q_MGR = 1 << 26;

        /** WMQ_CLIENT_RECONNECT_TIMEOUT property. */
        public const string WMQ_CLIENT_RECONNECT_TIMEOUT = "XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT";
        /** WMQ_CLIENT_RECONNECT_TIMEOUT timeout value default. */
        public const int WMQ_CLIENT_RECONNECT_TIMEOUT_DEFAULT = 1800;


        /** WMQ_CONNECTION_ID property. */
        public const string WMQ_RESOLVED_QUEUE_MANAGER_ID = "XMSC_WMQ_RESOLVED_QUEUE_MANAGER_ID";

        /** WMQ_RESOLVED_QUEUE_MANAGER property. */
        public const string WMQ_RESOLVED_QUEUE_MANAGER = "XMSC_WMQ_RESOLVED_QUEUE_MANAGER";

        /** WMQ_REQUIRED_QUEUE_MANAGER_ID property. */
        public const string WMQ_REQUIRED_QUEUE_MANAGER_ID = "XMSC_WMQ_REQUIRED_QUEUE_MANAGER_ID";

        /** WMQ_RESOLVED_CONNECTION_TAG property. */
        public const string WMQ_RESOLVED_CONNECTION_TAG = "XMSC_WMQ_RESOLVED_CONNECTION_TAG";

        /** WMQ_BALANCE_APP_TYPE property. */
        public const string WMQ_BALANCING_APPLICATION_TYPE = "XMSC_BALANCE_APPLICATION_TYPE";
        /** WMQ_BALANCE_APP_TYPE_SIMPLE balancing option value. */
        public const int WMQ_BALANCING_APPLICATION_TYPE_SIMPLE = 0;
        /** WMQ_BALANCE_APP_TYPE_REQUEST_REPLY balancing option value. */
        public const int WMQ_BALANCING_APPLICATION_TYPE_REQUEST_REPLY = 1;

        /** WMQ_BALANCE_TIMEOUT property. */
        public const string WMQ_BALANCING_TIMEOUT = "XMSC_BALANCING_TIMEOUT";
        /** WMQ_BALANCE_TIMEOUT_IMMEDIATE property. */
        public const int WMQ_BALANCING_TIMEOUT_IMMEDIATE = 0;
        /** WMQ_BALANCE_TIMEOUT_AS_DEFAULT property. */
        public const int WMQ_BALANCING_TIMEOUT_AS_DEFAULT = -1;
        /** WMQ_BALANCE_TIMEOUT_NEVER property. */
        public const int WMQ_BALANCING_TIMEOUT_NEVER = -2;

        /** WMQ_BALANCING_OPTIONS property. */
        public const string WMQ_BALANCING_OPTIONS = "XMSC_WMQ_BALANCING_OPTIONS";
        /** WMQ_BALANCING_OPTIONS_IGNORE_TRANSACTIONS property. */
        public const int WMQ_BALANCING_OPTIONS_IGNORE_TRANSACTIONS = 1;
        /** WMQ_BALANCING_OPTIONS_NONE property. */
        public const int WMQ_BALANCING_OPTIONS_NONE = 0;

        /** WMQ_BROKER_VERSION property. */
        public const string WMQ_BROKER_VERSION = "brokerVersion";
        /** WMQ_BROKER_VERSION_1 property. */
        public const int WMQ_BROKER_V1 = 0;
        /** WMQ_BROKER_VERSION_2 property. */
        public const int WMQ_BROKER_V2 = 1;
        /** WMQ_BROKER_UNSPECIFIED property. */
        public const int WMQ_BROKER_UNSPECIFIED = -1;

        /** WMQ_PROVIDER_VERSION property. */
        public const string WMQ_PROVIDER_VERSION = "XMSC_WMQ_PROVIDER_VERSION";
        /** WMQ_VERSION_UNSPECIFIED property. */
        public const string WMQ_PROVIDER_VERSION_DEFAULT = "unspecified";
        /** WMQ_VERSION property. */
        public const string WMQ_VERSION = "version";

        /** WMQ_WILDCARD_FORMAT property. */
        public const string WMQ_WILDCARD_FORMAT = "wildcardFormat";

        /** WMQ_BROKER_PUBQ_QMGR property. */
        public const string WMQ_BROKER_PUBQ_QMGR = "XMSC_WMQ_BROKER_PUBQ_QMGR";


        /** Used by setLongProperty to set the deliveryMode. Unreliable, delivered at most once */
        public const int DELIVERY_NOT_PERSISTENT = 1;
        /** Used by setLongProperty to set the deliveryMode. Reliable, delivered once and exactly once */
        public const int DELIVERY_PERSISTENT = 2;

        /** Time to live value: unlimited. */
        public const int TIME_TO_LIVE_UNLIMITED = 0;
        /** Time to live value: as application. */
        public const int TIME_TO_LIVE_AS_APP = -2;

        /** Used by setIntProperty to set the acknowledgement mode. */
        public const int AUTO_ACKNOWLEDGE = 1;
        /** Used by setIntProperty to set the acknowledgement mode. */
        public const int CLIENT_ACKNOWLEDGE = 2;
        /** Used by setIntProperty to set the acknowledgement mode. */
        public const int DUPS_OK_ACKNOWLEDGE = 3;
        /** Used by setIntProperty to set the acknowledgement mode. */
        /// <summary>xmsAcknowledgeMode "XMSC_SESSION_TRANSACTED" valid values.<br/></summary>
        public const int SESSION_TRANSACTED = 4;

        /** WPM read ahead property. */
        public const string WPM_READ_AHEAD = "XMSC_WPM_READ_AHEAD";

        /** Default for WPM_READ_AHEAD */
        public const int WPM_READ_AHEAD_DEFAULT = -2;

        /** Read ahead is on for this destination */
        public const int WPM_READ_AHEAD_ON = 1;

        /** Read ahead is off for this destination */
        public const int WPM_READ_AHEAD_OFF = 0;

        /** Use the connection default */
        public const int WPM_READ_AHEAD_AS_CONNECTION = -1;

        /** Support for the No Persistence Preferred mapping */
        public const int WPM_MAPPING_NONE = 0;
        /** Support for the Best Effort Non Persistent Mapping */
        public const int WPM_MAPPING_BEST_EFFORT_NON_PERSISTENT = 5;
        /** Support for the Express Non Persistent Mapping */
        public const int WPM_MAPPING_EXPRESS_NON_PERSISTENT = 15;
        /** Support for the Reliable Non Persistent Mapping */
        public const int WPM_MAPPING_RELIABLE_NON_PERSISTENT = 25;
        /** Support for the Reliable Persistent Mapping */
        public const int WPM_MAPPING_RELIABLE_PERSISTENT = 35;
        /** Support for the Assured Persistent Mapping */
        public const int WPM_MAPPING_ASSURED_PERSISTENT = 45;

        /** Support for the As Destination mapping */
        public const int WPM_MAPPING_AS_DESTINATION = 0;

        /** WPM_MULTICAST property. */
        public const string WPM_MULTICAST = "multicast";
        /** WPM_UNICAST_ONLY property. */
        public const int WPM_UNICAST_ONLY = 0;
        /** WPM_MULTICAST_ONLY property. */
        public const int WPM_MULTICAST_ONLY = 1;
        /** WPM_UNICAST_AND_MULTICAST property. */
        public const int WPM_UNICAST_AND_MULTICAST = 2;

        /** WPM_MULTICAST_INTERFACE property. */
        public const string WPM_MULTICAST_INTERFACE = "XMSC_WPM_MULTICAST_INTERFACE";

        /** WPM_BOOT_CHAIN_TCP property. */
        public const string WPM_BOOTSTRAP_TCP = "BootstrapBasicMessaging";
        /** WPM_BOOT_CHAIN_SSL property. */
        public const string WPM_BOOTSTRAP_SSL = "BootstrapSecureMessaging";
        /** WPM_BOOT_CHAIN_HTTP property. */
        public const string WPM_BOOTSTRAP_HTTP = "BootstrapTunneledMessaging";
        /** WPM_BOOT_CHAIN_HTTPS property. */
        public const string WPM_BOOTSTRAP_HTTPS = "BootstrapTunneledSecureMessaging";

        /** WPM_TARGET_TRANSPORT_CHAIN_BASIC property. */
        public const string WPM_TARGET_TRANSPORT_CHAIN_BASIC = "InboundBasicMessaging";
        /** WPM_TARGET_TRANSPORT_CHAIN_SECURE property. */
        public const string WPM_TARGET_TRANSPORT_CHAIN_SECURE = "InboundSecureMessaging";

        /** WPM_TARGET_CONNECTION_PROXIMITY_SERVER property. */
        public const string WPM_CONNECTION_PROXIMITY_SERVER = "Server";
        /** WPM_TARGET_CONNECTION_PROXIMITY_HOST property. */
        public const string WPM_CONNECTION_PROXIMITY_HOST = "Host";
        /** WPM_TARGET_CONNECTION_PROXIMITY_BUS property. */
        public const string WPM_CONNECTION_PROXIMITY_BUS = "Bus";
        /** WPM_TARGET_CONNECTION_PROXIMITY_CLUSTER property. */
        public const string WPM_CONNECTION_PROXIMITY_CLUSTER = "Cluster";

        /** WPM_TARGET_TYPE_BUSMEMBER property. */
        public const string WPM_TARGET_TYPE_BUSMEMBER = "BusMember";
        /** WPM_TARGET_TYPE_CUSTOM property. */
        public const string WPM_TARGET_TYPE_CUSTOM = "Custom";
        /** WPM_TARGET_TYPE_ME property. */
        public const string WPM_TARGET_TYPE_ME = "ME";

        /** WPM_TARGET_SIGNIFICANCE_REQUIRED property. */
        public const string WPM_TARGET_SIGNIFICANCE_REQUIRED = "Required";
        /** WPM_TARGET_SIGNIFICANCE_PREFERRED property. */
        public const string WPM_TARGET_SIGNIFICANCE_PREFERRED = "Preferred";

        /** WPM_DIRECTAUTH_BASIC property. */
        public const int DIRECTAUTH_BASIC = 0;
        /** WPM_DIRECT_CERTIFICATE property. */
        public const int DIRECTAUTH_CERTIFICATE = 1;

        /** RTT Multicast options. */
        public const int RTT_MULTICAST_ASCF = -1;

        /** RTT_MULTICAST_DISABLED multicast value. */
        public const int RTT_MULTICAST_DISABLED = 0;
        /** RTT_MULTICAST_NOT_RELIABLE multicast value. */
        public const int RTT_MULTICAST_NOT_RELIABLE = 3;
        /** RTT_MULTICAST_RELIABLE multicast value. */
        public const int RTT_MULTICAST_RELIABLE = 5;
        /** RTT_MULTICAST_ENABLED multicast value. */
        public const int RTT_MULTICAST_ENABLED = 7;

        /** WMQ_FIQ flag. */
        public const int WMQ_FIQ_YES = 1;
        /** WMQ_FIQ flag. */
        public const int WMQ_FIQ_NO = 0;

        /** WMQ_TARGET_DEST flag. */
        public const int WMQ_TARGET_DEST_JMS = 0;
        /** WMQ_TARGET_DEST flag. */
        public const int WMQ_TARGET_DEST_MQ = 1;


        /** WMQ_MSEL flag. */
        public const int WMQ_MSEL_CLIENT = 0;
        /** WMQ_MSEL flag. */
        public const int WMQ_MSEL_BROKER = 1;


        /** XMSC_WMQ_SSL_CERT_STORES advisory value. */
        public const string WMQ_SSL_CERT_STORES_COL = "XMSC_WMQ_SSL_CERT_STORES_COL";
        /** XMSC_WMQ_SSL_CERT_STORES advisory value. */
        public const string WMQ_SSL_CERT_STORES_STR = "XMSC_WMQ_SSL_CERT_STORES_STR";


        /** WMQ_SSL_SOCKET_FACTORY propertyname. */
        public const string WMQ_SSL_SOCKET_FACTORY = "XMSC_WMQ_SSL_SOCKET_FACTORY";

        /** WMQ_TARGET_CLIENT_MATCHING property. */
        public const string WMQ_TARGET_CLIENT_MATCHING = "XMSC_WMQ_TARGET_CLIENT_MATCHING";

        /** WMQ_TEMP_TOPIC_PREFIX property. */
        public const string WMQ_TEMP_TOPIC_PREFIX = "XMSC_WMQ_TEMP_TOPIC_PREFIX";

        /** WMQ_USER_PROPERTIES property. */
        public const string WMQ_USER_PROPERTIES = "userProperties";

        /** RTT Direct Authorization property. */
        public const string RTT_DIRECT_AUTH = "XMSC_RTT_DIRECT_AUTH";
        /** RTT Proxy Host Name property. */
        public const string RTT_PROXY_HOSTNAME = "XMSC_RTT_PROXY_HOSTNAME";
        /** RTT Proxy Port property. */
        public const string RTT_PROXY_PORT = "XMSC_RTT_PROXY_PORT";

        /** RTT_DIRECT_AUTH_BASIC property. */
        public const int RTT_DIRECT_AUTH_BASIC = 0;

        /** RTT_DIRECT_AUTH_CERTIFICATE property. */
        public const int RTT_DIRECT_AUTH_CERTIFICATE = 1;

        /** RTT_DIRECT_AUTH_DEFAULT property. */
        public const int RTT_DIRECT_AUTH_DEFAULT = 0;
        /** WMQ_BROKER_DEFAULT property. */
        public const int WMQ_BROKER_DEFAULT = 0;

        /** WMQ_CLEANUP_AS_PROPERTY cleanup level value. */
        public const int WMQ_CLEANUP_AS_PROPERTY = -1;
        /** WMQ_CLEANUP_DEFAULT cleanup level value. */
        public const int WMQ_CLEANUP_DEFAULT = 1;

        /** WMQ_CLONE_SUPPORT property. */
        public const string WMQ_CLONE_SUPPORT = "XMSC_WMQ_CLONE_SUPPORT";
        /** WMQ_CLONE_DISABLED property. */
        public const int WMQ_CLONE_DISABLED = 0;
        /** WMQ_CLONE_ENABLED property. */
        public const int WMQ_CLONE_ENABLED = 1;
        /** WMQ_CLONE_DEFAULT property. */
        public const int WMQ_CLONE_DEFAULT = WMQ_CLONE_DISABLED;

        /** WMQ_DEST_DESCRIPTION property. */
        public const string WMQ_DEST_DESCRIPTION = "destDescription";

        /** WMQ_EOQ_TIMEOUT property. */
        public const string WMQ_EOQ_TIMEOUT = "XMSC_WMQ_EOQ_TIMEOUT";

        /** WMQ_EXPIRY property. */
        public const string WMQ_EXPIRY = "expiry";
        /// <summary>
        /// -2 is a sentinel, not a duration. Like TIME_TO_LIVE_AS_APP, it leaves the expiry to the
        /// application's own setting.
        /// </summary>
        public const int WMQ_EXP_APP = -2;
        /// <summary>
        /// Zero means no expiry, matching TIME_TO_LIVE_UNLIMITED. Any positive value is therefore a
        /// real interval, and zero must not be treated as "expire immediately".
        /// </summary>
        public const int WMQ_EXP_UNLIMITED = 0;

        /** WMQ_HDR_COMPHDR property. */
        public const string WMQ_HEADER_COMP = "XMSC_WMQ_HEADER_COMP";
        /** WMQ_HDR_COMPHDR property. */
        public static readonly int WMQ_COMPHDR_NONE;
        /** WMQ_HDR_COMPHDR property. */
        public static readonly int WMQ_COMPHDR_SYSTEM;
        /** WMQ_HDR_COMPHDR property. */
        public static readonly int WMQ_COMPHDR_DEFAULT;

        /** WMQ_MSG_COMP property. */
        public const string WMQ_MSG_COMP = "XMSC_WMQ_MSG_COMP";

        /** WMQ_FIQ property. */
        public const int WMQ_FIQ_DEFAULT = WMQ_FIQ_YES;

        /** WMQ_MESSAGE_BODY property used for outbound messages. */
        public const string WMQ_MESSAGE_BODY = "messageBody";
        /** WMQ_MESSAGE_BODY_JMS property. */
        public const int WMQ_MESSAGE_BODY_JMS = 0;
        /** WMQ_MESSAGE_BODY_MQ property. */
        public const int WMQ_MESSAGE_BODY_MQ = 1;
        /** WMQ_MESSAGE_BODY_UNSPECIFIED property. */
        public const int WMQ_MESSAGE_BODY_UNSPECIFIED = 2;

        /** WMQ_MAP_NAME_STYLE property. */
        public const bool WMQ_MAP_NAME_STYLE_DEFAULT = WMQ_MAP_NAME_STYLE_STANDARD;
        /** WMQ_MRET property. */
        public const int WMQ_MRET_DEFAULT = WMQ_MRET_YES;

        /** WMQ_MDCTX_SET_ALL property. */
        public const int WMQ_MDCTX_DEFAULT = 0;
        /** WMQ_MDCTX_SET_IDENTITY property. */
        public const int WMQ_MDCTX_SET_IDENTITY_CONTEXT = 1;
        /** WMQ_MDCTX_PASS_ALL property. */
        public const int WMQ_MDCTX_SET_ALL_CONTEXT = 2;
        /** WMQ_MDCTX_PASS_IDENTITY property. */
        public const int WMQ_MDCTX_PASS_IDENTITY_CONTEXT = 3;
        /** WMQ_MDCTX_PASS_ALL property. */
        public const int WMQ_MDCTX_PASS_ALL_CONTEXT = 4;


        /** WMQ_COMPMSG property. */
        public static readonly int WMQ_COMPMSG_NONE;
        /** Supported for producers only. Restrictions - This value is unsupported for JMS messaging targets. */
        public static readonly int WMQ_COMPMSG_RLE;

        public static readonly int WMQ_COMPMSG_ZLIBFAST;

        public static readonly int WMQ_COMPMSG_ZLIBHIGH;
        public static readonly int WMQ_COMPMSG_LZ4FAST;
        public static readonly int WMQ_COMPMSG_LZ4HIGH;
        /** WMQ_COMPMSG property. */
        public static readonly int WMQ_COMPMSG_DEFAULT = WMQ_COMPMSG_NONE;

        /** WMQ_PRIORITY property. */
        public const int WMQ_PRI_APP = -2;
        /** WMQ_PRIORITY property. */
        public const int WMQ_PRI_QDEF = -1;

        /** WMQ_PERSISTENCE property. */
        public const int WMQ_PER_APP = -2;
        /** WMQ_PERSISTENCE property. */
        public const int WMQ_PER_QDEF = -1;
        /** WMQ_PER_NON property. */
        public const int WMQ_PER_NON = 1;
        /** WMQ_PER_PER property. */
        public const int WMQ_PER_PER = 2;
        /** WMQ_PER_NPHIGH property. */
        public const int WMQ_PER_NPHIGH = 3;

        /// These Control Queues are mainly used when using WMQv7 with the MQ-Pub-Sub broker.
        public const string WMQ_PS_CONTROL_QUEUE = "SYSTEM.BROKER.CONTROL.QUEUE";
        /// <summary>
        /// These are fixed queue names on the queue manager. Changing a value makes the client
        /// address a different queue object, so it must match what is defined there.
        /// </summary>
        public const string WMQ_PS_DEFAULT_STREAM_QUEUE = "SYSTEM.BROKER.DEFAULT.STREAM";
        public const string WMQ_PS_MODEL_QUEUE = "SYSTEM.JMS.MODEL.QUEUE";
        public const string WMQ_PS_DEF_ND_SHARED_QUEUE = "SYSTEM.JMS.ND.SUBSCRIBER.QUEUE";
        public const string WMQ_PS_DEF_D_SHARED_QUEUE = "SYSTEM.JMS.D.SUBSCRIBER.QUEUE";

        public const string WMQ_PS_ND_PREFIX_STAR = "SYSTEM.JMS.ND.*";
        public const string WMQ_PS_D_PREFIX_STAR = "SYSTEM.JMS.D.*";
        /// <summary>
        /// These prefixes end in a dot, so a subscriber-specific suffix can be appended directly.
        /// The matching _STAR constants above are these same prefixes followed by "///".
        /// </summary>
        public const string WMQ_PS_ND_PREFIX = "SYSTEM.JMS.ND.";
        public const string WMQ_PS_D_PREFIX = "SYSTEM.JMS.D.";

        /// WMQ_PROCESSING_UNKNOWN property value.
        public const int WMQ_PROCESSING_UNKNOWN = 0;
        /// WMQ_PROCESSING_SHORT property value.
        public const int WMQ_PROCESSING_SHORT = 1;
        /** WMQ_PROCESSING property. */
        public const int WMQ_PROCESSING_DEFAULT = WMQ_PROCESSING_UNKNOWN;



        /** Value advising that a Reply To Q is not specified for publications */
        public const string WMQ_REPORT_QUEUE = "SYSTEM.JMS.REPORT.QUEUE";


        /** WMQ_PROCESS_DURATION property. */
        public const string WMQ_PROCESS_DURATION = "XMSC_WMQ_PROCESS_DURATION";

        /** WMQ_PROVIDER_VERSION property. */
        public const string PROVIDER_VRMF = "";

        /** WMQ_PUT_ASYNC_ALLOWED property. */
        public const int WMQ_PUT_ASYNC_ALLOWED_AS_DEST = -1;
        /** WMQ_PUT_ASYNC_ALLOWED property. */
        public const int WMQ_PUT_ASYNC_ALLOWED_AS_Q_DEF = -1;				/* Inherited  */
        /** WMQ_PUT_ASYNC_ALLOWED property. */
        public const int WMQ_PUT_ASYNC_ALLOWED_AS_TOPIC_DEF = -1;			/* As destination */
        /** WMQ_PUT_ASYNC_ALLOWED property. */
        public const int WMQ_PUT_ASYNC_ALLOWED_DEFAULT = -1;
        /** WMQ_PUT_ASYNC_ALLOWED property. */
        public const int WMQ_PUT_ASYNC_ALLOWED_DISABLED = 0;
        /** WMQ_PUT_ASYNC_ALLOWED property. */
        public const int WMQ_PUT_ASYNC_ALLOWED_ENABLED = 1;


        /** WMQ_RECEIVE_ISOLATION property. */
        public const string WMQ_RECEIVE_ISOLATION = "XMSC_WMQ_RECEIVE_ISOLATION";
        /** WMQ_RCVISOL_COMMITTED property. */
        public const int WMQ_RCVISOL_COMMITTED = 0;
        /** WMQ_RCVISOL_UNCOMMITTED property. */
        public const int WMQ_RCVISOL_UNCOMMITTED = 1;
        /** WMQ_RCVISOL_DEFAULT property. */
        public const int WMQ_RCVISOL_DEFAULT = WMQ_RCVISOL_COMMITTED;

        /** WMQ_READ_AHEAD_CLOSE_POLICY property. */
        public const string WMQ_READ_AHEAD_CLOSE_POLICY = "readAheadClosePolicy";

        /** WMQ_READ_AHEAD_ALLOWED property. */
        public const string WMQ_READ_AHEAD_ALLOWED = "readAheadAllowed";
        /** WMQ_READ_AHEAD_ALLOWED property. */
        public const int WMQ_READ_AHEAD_ALLOWED_AS_DEST = -1;
        /** WMQ_READ_AHEAD_ALLOWED property. */
        public const int WMQ_READ_AHEAD_ALLOWED_AS_Q_DEF = -1;				/* Inherited  */
        /** WMQ_READ_AHEAD_ALLOWED property. */
        public const int WMQ_READ_AHEAD_ALLOWED_AS_TOPIC_DEF = -1;			/* As destination */
        /** WMQ_READ_AHEAD_ALLOWED property. */
        public const int WMQ_READ_AHEAD_ALLOWED_DEFAULT = -1;
        /** WMQ_READ_AHEAD_ALLOWED property. */
        public const int WMQ_READ_AHEAD_ALLOWED_DISABLED = 0;
        /** WMQ_READ_AHEAD_ALLOWED property. */
        public const int WMQ_READ_AHEAD_ALLOWED_ENABLED = 1;
        /** WMQ_READ_AHEAD_DELIVERALL property. */
        public const int WMQ_READ_AHEAD_DELIVERALL = 2;
        /** WMQ_READ_AHEAD_DELIVERCURRENT property. */
        public const int WMQ_READ_AHEAD_DELIVERCURRENT = 1;
        /** WMQ_READ_AHEAD_DEFAULT property. */
        public const int WMQ_READ_AHEAD_DEFAULT = WMQ_READ_AHEAD_DELIVERALL;

        /** WMQ_SEND_CHECK_COUNT property. */
        public const string WMQ_SEND_CHECK_COUNT = "XMSC_WMQ_SEND_CHECK_COUNT";
        /** WMQ_SEND_CHECK_COUNT_DEFAULT property. */
        public const int WMQ_SEND_CHECK_COUNT_DEFAULT = 0;

        /** WMQ_SHARE_CONV_ALLOWED property. */
        public const string WMQ_SHARE_CONV_ALLOWED = "XMSC_WMQ_SHARE_CONV_ALLOWED";
        /** WMQ_SHARE_CONV_ALLOWED_NO property. */
        public const int WMQ_SHARE_CONV_ALLOWED_NO = 0;
        /** WMQ_SHARE_CONV_ALLOWED_YES property. */
        public const int WMQ_SHARE_CONV_ALLOWED_YES = 1;
        /** WMQ_SHARE_CONV_ALLOWED_DEFAULT property. */
        public const int WMQ_SHARE_CONV_ALLOWED_DEFAULT = WMQ_SHARE_CONV_ALLOWED_YES;

        /** WMQ_SUBSTORE_QUEUE. (Using MQQueue as the storage for Durable subscriptions) */
        public const int WMQ_SUBSTORE_QUEUE = 0;
        /** WMQ_SUBSTORE_BROKER. (Using MQ Pub-Sub broker as the storage for Durable subscriptions) */
        public const int WMQ_SUBSTORE_BROKER = 1;
        /** WMQ_SUBSTORE_MIGRATE. */
        public const int WMQ_SUBSTORE_MIGRATE = 2;
        /// <summary>
        /// The subscription-store default is WMQ_SUBSTORE_MIGRATE (2), not QUEUE (0) or BROKER (1).
        /// </summary>
        public const int WMQ_SUBSTORE_DEFAULT = WMQ_SUBSTORE_MIGRATE;

        /** SYNCP_ALL_GETS property. */
        public const bool WMQ_SYNCP_ALL_GETS_NO = false;
        /** SYNCP_ALL_GETS property. */
        public const bool WMQ_SYNCP_ALL_GETS_YES = true;
        /** SYNCP_ALL_GETS property. */
        public const bool WMQ_SYNCP_ALL_GETS_DEFAULT = WMQ_SYNCP_ALL_GETS_NO;

        /** WMQ_TARGET_DEST property. */
        public const int WMQ_TARGET_DEST_DEFAULT = WMQ_TARGET_DEST_JMS;

        /** WMQ_CLIENT property. */
        public const int WMQ_CLIENT_JMS_COMPLIANT = 0;
        /** WMQ_CLIENT property. */
        public const int WMQ_CLIENT_NONJMS_MQ = 1;

        /** WMQ_ENCODING property. */
        public static readonly int WMQ_ENCODING_INTEGER_NORMAL = 1;
        /** WMQ_ENCODING property. */
        public static readonly int WMQ_ENCODING_INTEGER_REVERSED = 2;
        /** WMQ_ENCODING property. */
        public static readonly int WMQ_ENCODING_DECIMAL_NORMAL = 16;
        /** WMQ_ENCODING property. */
        public static readonly int WMQ_ENCODING_DECIMAL_REVERSED = 32;
        /** WMQ_ENCODING property. */
        public static readonly int WMQ_ENCODING_FLOAT_IEEE_NORMAL = 256;
        /** WMQ_ENCODING property. */
        public static readonly int WMQ_ENCODING_FLOAT_IEEE_REVERSED = 512;
        /** WMQ_ENCODING property. */
        public static readonly int WMQ_ENCODING_FLOAT_S390 = 768;
        /** WMQ_ENCODING property. */
        public static readonly int WMQ_ENCODING_NATIVE = 546;

        /** RTT Multicast options. */
        public const int RTT_MULTICAST_DEFAULT = RTT_MULTICAST_DISABLED;

        public const string QUEUE_PREFIX = "queue://";
        public const string TOPIC_PREFIX = "topic://";

        #region Constants for connection types and modes
        /// <summary>
        /// Values for CONNECTION_TYPE start at 1. CT_UNKNOWN_PROVIDER (-1) lies outside this range,
        /// so zero is not a valid connection type.
        /// </summary>
        public const int CT_WMQ = 1;
        public const int CT_RTT = 2;
        public const int CT_WPM = 3;
        public const int CT_MQTT = 4;
        /// <summary>
        /// Protocol codes for WPM_CONNECTION_PROTOCOL run from 1 to 4, with the secure variant
        /// following each plain one (TCP then SSL, HTTP then HTTPS).
        /// </summary>
        public const int WPM_CP_TCP = 1;
        public const int WPM_CP_SSL = 2;
        public const int WPM_CP_HTTP = 3;
        public const int WPM_CP_HTTPS = 4;

        /// <summary>
        /// The RTT protocol codes are 1 and 4 only. Values 2 and 3 have no RTT meaning here.
        /// </summary>
        public const int RTT_CP_TCP = 1;
        public const int RTT_CP_HTTP = 4;

        /// <summary>
        /// Connection mode codes for WMQ_CONNECTION_MODE are not contiguous (0, 1, 2, 4, 5, 8).
        /// Validate them by name, not as a numeric range, and do not renumber them, because stored
        /// configurations carry these integers.
        /// </summary>
        public const int WMQ_CM_BINDINGS = 0;
        public const int WMQ_CM_CLIENT = 1;
        /// <summary>
        /// 5 is a separate mode code, not WMQ_CM_CLIENT (1) combined with WMQ_CM_DIRECT_HTTP (4) as
        /// flags, even though 1 | 4 also equals 5.
        /// </summary>
        public const int WMQ_CM_CLIENT_UNMANAGED = 5;

        public const int WMQ_CM_DIRECT_HTTP = 4;

        public const int WMQ_CM_DIRECT_TCPIP = 2;

        /// <summary>
        /// 8 is its own mode code, listed apart from the single-transport modes above.
        /// </summary>
        public const int WMQ_CM_BINDINGS_THEN_CLIENT = 8;


        /// <summary>
        /// The plain and secure WPM ports differ by 10 (7276 and 7286).
        /// </summary>
        public const int WPM_DEFAULT_TCP_PORT = 7276;
        public const int WPM_DEFAULT_SSL_PORT = 7286;
        public const int RTT_DEFAULT_PORT = 1506;
        /// <summary>
        /// Keep this value in step with the port in WMQ_CONNECTION_NAME_LIST_DEFAULT,
        /// "localhost(1414)", which spells the same number inside the host string.
        /// </summary>
        public const int WMQ_DEFAULT_CLIENT_PORT = 1414;

        #endregion
        #region Constants for use with character set conversion

        /// <summary>
        /// These CCSIDs are integer values for the WMQ_CCSID and WMQ_QMGR_CCSID properties.
        /// </summary>
        public const int CCSID_UTF8 = 1208;
        public const int CCSID_UTF16 = 1202;
        public const int CCSID_UTF32 = 1234;

        #endregion
        #region Constants for special 'JMS' functions

        //JMSDeliveryMode
        public const int DELIVERY_MODE_BAD = -1;
        /// <summary>
        /// DELIVERY_MODE_NONE and DELIVERY_AS_APP are both -2, and DELIVERY_MODE_BAD and
        /// DELIVERY_AS_DEST are both -1. These names cannot appear together as case labels in one
        /// switch, because C# rejects duplicate case values. Only the positive codes
        /// DELIVERY_NOT_PERSISTENT (1) and DELIVERY_PERSISTENT (2) are actual delivery modes.
        /// </summary>
        public const int DELIVERY_MODE_NONE = -2;
        public const int DELIVERY_MODE_UNKNOWN = -3;
        /// <summary>
        /// -2 follows the "as application" convention also used by TIME_TO_LIVE_AS_APP,
        /// WMQ_EXP_APP, WMQ_PRI_APP, WMQ_PER_APP and PRIORITY_AS_APP. Keep these sentinels in step
        /// if any of them changes.
        /// </summary>
        public const int DELIVERY_AS_APP = -2;
        /// <summary>
        /// -1 follows the "take it from the destination" convention shared with PRIORITY_AS_DEST,
        /// WMQ_PUT_ASYNC_ALLOWED_AS_DEST and WMQ_READ_AHEAD_ALLOWED_AS_DEST.
        /// </summary>
        public const int DELIVERY_AS_DEST = -1;

        /// <summary>
        /// Standard JMS header and JMSX property names used as message property keys. The string
        /// must match exactly, so a misspelling creates a separate user property instead of reading
        /// the header.
        /// </summary>
        public const string JMS_DESTINATION = "JMSDestination";
        public const string JMS_DELIVERY_MODE = "JMSDeliveryMode";
        public const string JMS_EXPIRATION = "JMSExpiration";
        public const string JMS_PRIORITY = "JMSPriority";
        public const string JMS_MESSAGEID = "JMSMessageID";
        public const string JMS_TIMESTAMP = "JMSTimestamp";
        public const string JMS_CORRELATIONID = "JMSCorrelationID";
        public const string JMS_REPLYTO = "JMSReplyTo";
        public const string JMS_TYPE = "JMSType";
        public const string JMS_REDELIVERED = "JMSRedelivered";
        public const string JMSX_USERID = "JMSXUserID";
        public const string JMSX_APPID = "JMSXAppID";
        public const string JMSX_DELIVERY_COUNT = "JMSXDeliveryCount";
        public const string JMSX_GROUPID = "JMSXGroupID";
        public const string JMSX_GROUPSEQ = "JMSXGroupSeq";
        /// <summary>
        /// JMS_IBM_Report_* names each hold one report option of a message, such as
        /// confirm-on-arrival or confirm-on-delivery.
        /// </summary>
        public const string JMS_IBM_REPORT_EXCEPTION = "JMS_IBM_Report_Exception";
        public const string JMS_IBM_REPORT_EXPIRATION = "JMS_IBM_Report_Expiration";
        public const string JMS_IBM_REPORT_COA = "JMS_IBM_Report_COA";
        public const string JMS_IBM_REPORT_COD = "JMS_IBM_Report_COD";
        public const string JMS_IBM_REPORT_NAN = "JMS_IBM_Report_NAN";
        public const string JMS_IBM_REPORT_PAN = "JMS_IBM_Report_PAN";
        public const string JMS_IBM_REPORT_PASS_MSG_ID = "JMS_IBM_Report_Pass_Msg_ID";
        public const string JMS_IBM_REPORT_PASS_CORREL_ID = "JMS_IBM_Report_Pass_Correl_ID";
        public const string JMS_IBM_REPORT_DISCARD_MSG = "JMS_IBM_Report_Discard_Msg";
        public const string JMS_IBM_MSGTYPE = "JMS_IBM_MsgType";
        public const string JMS_IBM_FEEDBACK = "JMS_IBM_Feedback";
        public const string JMS_IBM_FORMAT = "JMS_IBM_Format";
        public const string JMS_IBM_PUTAPPLTYPE = "JMS_IBM_PutApplType";
        public const string JMS_IBM_ENCODING = "JMS_IBM_Encoding";
        public const string JMS_IBM_CHARACTER_SET = "JMS_IBM_Character_Set";
        public const string JMS_IBM_PUTDATE = "JMS_IBM_PutDate";
        public const string JMS_IBM_PUTTIME = "JMS_IBM_PutTime";
        public const string JMS_IBM_LAST_MSG_IN_GROUP = "JMS_IBM_Last_Msg_In_Group";
        public const string JMS_IBM_EXCEPTIONREASON = "JMS_IBM_ExceptionReason";
        public const string JMS_IBM_EXCEPTIONTIMESTAMP = "JMS_IBM_ExceptionTimestamp";
        public const string JMS_IBM_EXCEPTIONMESSAGE = "JMS_IBM_ExceptionMessage";
        /// <summary>
        /// This string is repeated in ARM_CORRELATOR_PROPERTY. Changing one without the other makes
        /// the two names refer to different properties.
        /// </summary>
        public const string JMS_IBM_ARM_CORRELATOR = "JMS_IBM_ArmCorrelator";
        public const string JMS_TOG_ARM_CORRELATOR = "JMS_TOG_ARM_Correlator";
        /// <summary>
        /// This string is repeated in WAS_RM_CORRELATOR_PROPERTY, and the two must stay identical.
        /// </summary>
        public const string JMS_IBM_WAS_RM_CORRELATOR = "JMS_IBM_RMCorrelator";
        public const string JMSX_STATE = "JMSXState";
        public const string JMSX_PRODUCER_TXID = "JMSXProducerTXID";
        public const string JMSX_CONSUMER_TXID = "JMSXConsumerTXID";
        public const string JMSX_RCV_TIMESTAMP = "JMSXRcvTimestamp";
        public const string JMS_IBM_SYSTEM_MESSAGEID = "JMS_IBM_System_MessageID";
        public const string JMS_IBM_EXCEPTIONPROBLEMDESTINATION = "JMS_IBM_ExceptionProblemDestination";
        public const string JMS_IBM_CONNECTIONID = "JMS_IBM_ConnectionID";
        public const string JMS_IBM_RETAIN = "JMS_IBM_Retain";

        //MQMD properties
        public const string JMS_IBM_MQMD_REPORT = "JMS_IBM_MQMD_Report";
        /// <summary>
        /// Each name is "JMS_IBM_MQMD_" followed by the message descriptor field it exposes, for
        /// example JMS_IBM_MQMD_MsgId for MsgId.
        /// </summary>
        public const string JMS_IBM_MQMD_MSGTYPE = "JMS_IBM_MQMD_MsgType";
        public const string JMS_IBM_MQMD_EXPIRY = "JMS_IBM_MQMD_Expiry";
        public const string JMS_IBM_MQMD_FEEDBACK = "JMS_IBM_MQMD_Feedback";
        public const string JMS_IBM_MQMD_ENCODING = "JMS_IBM_MQMD_Encoding";
        public const string JMS_IBM_MQMD_CODEDCHARSETID = "JMS_IBM_MQMD_CodedCharSetId";
        public const string JMS_IBM_MQMD_FORMAT = "JMS_IBM_MQMD_Format";
        public const string JMS_IBM_MQMD_PRIORITY = "JMS_IBM_MQMD_Priority";
        public const string JMS_IBM_MQMD_PERSISTENCE = "JMS_IBM_MQMD_Persistence";
        public const string JMS_IBM_MQMD_MSGID = "JMS_IBM_MQMD_MsgId";
        public const string JMS_IBM_MQMD_CORRELID = "JMS_IBM_MQMD_CorrelId";
        public const string JMS_IBM_MQMD_BACKOUTCOUNT = "JMS_IBM_MQMD_BackoutCount";
        public const string JMS_IBM_MQMD_REPLYTOQ = "JMS_IBM_MQMD_ReplyToQ";
        public const string JMS_IBM_MQMD_REPLYTOQMGR = "JMS_IBM_MQMD_ReplyToQMgr";
        public const string JMS_IBM_MQMD_USERIDENTIFIER = "JMS_IBM_MQMD_UserIdentifier";
        public const string JMS_IBM_MQMD_ACCOUNTINGTOKEN = "JMS_IBM_MQMD_AccountingToken";
        public const string JMS_IBM_MQMD_APPLIDENTITYDATA = "JMS_IBM_MQMD_ApplIdentityData";
        public const string JMS_IBM_MQMD_PUTAPPLTYPE = "JMS_IBM_MQMD_PutApplType";
        public const string JMS_IBM_MQMD_PUTAPPLNAME = "JMS_IBM_MQMD_PutApplName";
        public const string JMS_IBM_MQMD_PUTDATE = "JMS_IBM_MQMD_PutDate";
        public const string JMS_IBM_MQMD_PUTTIME = "JMS_IBM_MQMD_PutTime";
        public const string JMS_IBM_MQMD_APPLORIGINDATA = "JMS_IBM_MQMD_ApplOriginData";
        public const string JMS_IBM_MQMD_GROUPID = "JMS_IBM_MQMD_GroupId";
        public const string JMS_IBM_MQMD_MSGSEQNUMBER = "JMS_IBM_MQMD_MsgSeqNumber";
        public const string JMS_IBM_MQMD_OFFSET = "JMS_IBM_MQMD_Offset";
        public const string JMS_IBM_MQMD_MSGFLAGS = "JMS_IBM_MQMD_MsgFlags";
        public const string JMS_IBM_MQMD_ORIGINALLENGTH = "JMS_IBM_MQMD_OriginalLength";

        //WMQDestinationHelper constants
        public const string WMQ_PRIORITY = "priority";
        /// <summary>
        /// Destination property key whose values are the WMQ_PER_* codes: -2 as application, -1 as
        /// queue definition, and 1, 2 or 3 for the explicit persistence levels.
        /// </summary>
        public const string WMQ_PERSISTENCE = "persistence";
        /// <summary>
        /// Values are the WMQ_PUT_ASYNC_ALLOWED_* codes. Every "as destination / queue / topic /
        /// default" variant is -1, so those settings cannot be told apart once stored.
        /// </summary>
        public const string WMQ_PUT_ASYNC_ALLOWED = "putAsyncAllowed";
        public const string WMQ_MQMD_READ_ENABLED = "mdReadEnabled";
        public const string WMQ_MQMD_WRITE_ENABLED = "mdWriteEnabled";
        /// <summary>
        /// Values are the WMQ_MDCTX_* codes 0 to 4, with 0 as the default.
        /// </summary>
        public const string WMQ_MQMD_MESSAGE_CONTEXT = "mdMessageContext";
        /// <summary>
        /// Some keys here carry the XMSC_ prefix and others use short camel-case names. Each must
        /// be used exactly as spelled; adding or removing the prefix gives a different key.
        /// </summary>
        public const string WMQ_BROKER_CC_SUBQ = "XMSC_WMQ_BROKER_CC_SUBQ";
        public const string WMQ_BROKER_CC_DUR_SUBQ = "brokerCCDurSubQueue";
        public const string WMQ_OUTCOME_NOTIFICATION = "XMSC_WMQ_OUTCOME_NOTIFICATION";

        #endregion
        public const string ASSEMBLY_PUBLIC_KEY_TOKEN = "d2666ab12fca862b";
        public const string ASSEMBLY_VERSION = "@#_VRMFDOT_#@";
        public const string ASSEMBLY_CULTURE = "Neutral";
        /// <summary>
        /// Same string as JMS_IBM_ARM_CORRELATOR.
        /// </summary>
        public const string ARM_CORRELATOR_PROPERTY = "JMS_IBM_ArmCorrelator";
        /// <summary>
        /// Same string as JMS_IBM_WAS_RM_CORRELATOR.
        /// </summary>
        public const string WAS_RM_CORRELATOR_PROPERTY = "JMS_IBM_RMCorrelator";
        public const int RETAIN_PUBLICATION = 1;
        public const string WMQ_OPT_PUB = "XMSC_WMQ_OPT_PUB";
        /// <summary>
        /// The receiveConversion key takes WMQ_RECEIVE_CONVERSION_CLIENT_MSG (1) or
        /// WMQ_RECEIVE_CONVERSION_QMGR (2).
        /// </summary>
        public const string WMQ_RECEIVE_CONVERSION = "receiveConversion";
        /// <summary>
        /// The receiveCCSID key takes a CCSID. WMQ_RECEIVE_CCSID_DNET_DEFAULT (0) is the only named
        /// value for it here.
        /// </summary>
        public const string WMQ_RECEIVE_CCSID = "receiveCCSID";

        /// <summary>
        /// Zero is a named value for receiveCCSID rather than a character set number like
        /// CCSID_UTF8 (1208).
        /// </summary>
        public const int WMQ_RECEIVE_CCSID_DNET_DEFAULT = 0;
        public const int WMQ_RECEIVE_CONVERSION_CLIENT_MSG = 1;
        public const int WMQ_RECEIVE_CONVERSION_QMGR = 2;

        /// <summary>
        /// Keys for initial-context settings. The XMSC_IC_ prefix keeps them apart from the
        /// connection and destination keys.
        /// </summary>
        public const string IC_URL = "XMSC_IC_URL";
        public const string IC_PROVIDER_URL = "XMSC_IC_PROVIDER_URL";
        public const string IC_SECURITY_PROTOCOL = "XMSC_IC_SECURITY_PROTOCOL";
        public const string IC_SECURITY_AUTHENTICATION = "XMSC_IC_SECURITY_AUTHENTICATION";
        public const string IC_SECURITY_PRINCIPAL = "XMSC_IC_SECURITY_PRINCIPAL";
        public const string IC_SECURITY_CREDENTIALS = "XMSC_IC_SECURITY_CREDENTIALS";
        /// <summary>
        /// Keys for turning off message ID and timestamp generation on sent messages.
        /// </summary>
        public const string DISABLE_MSG_ID = "XMSC_DISABLE_MSG_ID";
        public const string DISABLE_MSG_TS = "XMSC_DISABLE_MSG_TS";
        public const string IS_SUBSCRIPTION_MULTICAST = "XMSC_IS_SUBSCRIPTION_MULTICAST";
        public const string IS_SUBSCRIPTION_RELIABLE_MULTICAST = "XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST";
        public const string NOLOCAL = "XMSC_NOLOCAL";
        /// <summary>
        /// These are the ".CC" variants of the durable and non-durable shared subscriber queue
        /// names WMQ_PS_DEF_D_SHARED_QUEUE and WMQ_PS_DEF_ND_SHARED_QUEUE.
        /// </summary>
        public const string WMQ_CC_DEF_D_SHARED_QUEUE = "SYSTEM.JMS.D.CC.SUBSCRIBER.QUEUE";
        public const string WMQ_CC_DEF_ND_SHARED_QUEUE = "SYSTEM.JMS.ND.CC.SUBSCRIBER.QUEUE";
        public const string WMQ_PS_ADMIN_QUEUE = "SYSTEM.JMS.ADMIN.QUEUE";
        public const string WMQ_PS_STATUS_QUEUE = "SYSTEM.JMS.PS.STATUS.QUEUE";
        /// <summary>
        /// Same queue name as WMQ_REPORT_QUEUE. Both constants must change together.
        /// </summary>
        public const string WMQ_PS_REPORT_QUEUE = "SYSTEM.JMS.REPORT.QUEUE";

        /// <summary>
        /// Same sentinels as WMQ_PRI_QDEF (-1) and WMQ_PRI_APP (-2). Real priorities are
        /// non-negative, so a negative value here always means "take it from elsewhere".
        /// </summary>
        public const int PRIORITY_AS_DEST = -1;
        public const int PRIORITY_AS_APP = -2;


        /// <summary>
        /// XMSC_INSERT_* names are keys for values inserted into exception and trace text. They are
        /// lookup strings, not message text.
        /// </summary>
        public const string INSERT_REASON = "XMSC_INSERT_REASON";
        public const string INSERT_COMP_CODE = "XMSC_INSERT_COMP_CODE";
        public const string INSERT_QUEUE_MANAGER = "XMSC_INSERT_QUEUE_MANAGER";
        public const string INSERT_COMMAND_LEVEL = "XMSC_INSERT_COMMAND_LEVEL";
        public const string INSERT_CHARACTER = "XMSC_INSERT_CHARACTER";
        public const string INSERT_HEX_STRING = "XMSC_INSERT_HEX_STRING";
        public const string INSERT_STRING = "XMSC_INSERT_STRING";

        public const string ADMIN_OBJECT_TYPE = "XMSC_ADMIN_OBJECT_TYPE";
        /// <summary>
        /// The administered-object type flags are distinct powers of two (16, 32, 64, 128, 256), so
        /// several can be OR-ed into one value. They sit above the domain bits 1, 2 and 4, so a
        /// type and a domain never overlap.
        /// </summary>
        public const short ADMIN_CONNECTION_FACTORY = 16;
        public const short ADMIN_DESTINATION = 32;
        public const short ADMIN_XA = 64;
        public const short ADMIN_TEMPORARY = 128;
        public const short ADMIN_RRS = 256;


        /// <summary>
        /// The domain flags use the low bits 1, 2 and 4. For example, ADMIN_DESTINATION |
        /// ADMIN_QUEUE_DOMAIN is 32 | 1 = 33, and masking with 0x7 recovers the domain. In C#,
        /// OR-ing two shorts yields an int, so the result needs a cast back to short.
        /// </summary>
        public const short ADMIN_QUEUE_DOMAIN = 1;
        /// <summary>
        /// Written in hex, but it is simply 2, the next bit after ADMIN_QUEUE_DOMAIN.
        /// </summary>
        public const short ADMIN_TOPIC_DOMAIN = 0x2;
        /// <summary>
        /// The value 4 sets a bit of its own, distinct from the queue and topic domain bits.
        /// </summary>
        public const short ADMIN_CROSS_DOMAIN = 0x4;

        public const string ASYNC_EXCEPTIONS = "XMSC_ASYNC_EXCEPTIONS";
        /// <summary>
        /// The literal 0xFFFFFFFF is a uint that exceeds int.MaxValue, so the constant cast needs
        /// unchecked or it fails to compile. The resulting int is -1 with all 32 bits set, so this
        /// mask includes ASYNC_EXCEPTIONS_CONNECTIONBROKEN (bit 0) and any other bit.
        /// </summary>
        public const int ASYNC_EXCEPTIONS_ALL = unchecked((int)0xFFFFFFFF);
        /// <summary>
        /// Single low bit, so it can be tested with (value &amp; 0x1) != 0 against a mask such as
        /// ASYNC_EXCEPTIONS_ALL.
        /// </summary>
        public const int ASYNC_EXCEPTIONS_CONNECTIONBROKEN = 0x00000001;
        /// <summary>
        /// The default has the same all-bits value as ASYNC_EXCEPTIONS_ALL. Code that tests for
        /// "everything enabled" by comparing against -1 sees both the same way.
        /// </summary>
        public const int ASYNC_EXCEPTIONS_DEFAULT = unchecked((int)0xFFFFFFFF);

        /// <summary>
        /// Capability names are string keys, read alongside the provider and version keys, that
        /// report what the connection type supports.
        /// </summary>
        public const string CAPABILITY_TRANSACTIONS_XA = "XMSC_CAPABILITY_TRANSACTIONS_XA";
        public const string CAPABILITY_TRANSACTIONS_LOCAL = "XMSC_CAPABILITY_TRANSACTIONS_LOCAL";
        public const string CAPABILITY_ASF = "XMSC_CAPABILITY_ASF";
        public const string CAPABILITY_POINT_TO_POINT = "XMSC_CAPABILITY_POINT_TO_POINT";
        public const string CAPABILITY_PUBLISH_SUBSCRIBE = "XMSC_CAPABILITY_PUBLISH_SUBSCRIBE";
        public const string CAPABILITY_USERNAME_PASSWORD = "XMSC_CAPABILITY_USERNAME_PASSWORD";
        public const string CONNECTION_TYPE_NAME = "XMSC_CONNECTION_TYPE_NAME";
        public const string DESTINATION_NAME = "XMSC_DESTINATION_NAME";

        /// <summary>
        /// These extend the insert keys above and follow the same XMSC_INSERT_ naming, so each name
        /// must stay unique among them.
        /// </summary>
        public const string INSERT_EXCEPTION = "XMSC_INSERT_EXCEPTION";
        public const string INSERT_METHOD = "XMSC_INSERT_METHOD";
        public const string INSERT_OBJECT = "XMSC_INSERT_OBJECT";
        public const string INSERT_BATCH_SIZE = "XMSC_INSERT_BATCH_SIZE";
        public const string INSERT_SESSION = "XMSC_INSERT_SESSION";
        public const string INSERT_NAME = "XMSC_INSERT_NAME";
        public const string INSERT_VALUE = "XMSC_INSERT_VALUE";
        public const string INSERT_PROPERTY = "XMSC_INSERT_PROPERTY";
        public const string INSERT_TYPE = "XMSC_INSERT_TYPE";
        public const string INSERT_OTHER_TYPE = "XMSC_INSERT_OTHER_TYPE";
        public const string INSERT_FIELD = "XMSC_INSERT_FIELD";
        public const string INSERT_DESTINATION_NAME = "XMSC_INSERT_DESTINATION_NAME";
        public const string INSERT_TIMEOUT = "XMSC_INSERT_TIMEOUT";

        /// <summary>
        /// -1 is outside the 1 to 4 range of CT_WMQ through CT_MQTT, so it can never be mistaken
        /// for a real provider.
        /// </summary>
        public const int CT_UNKNOWN_PROVIDER = -1;

    }



}
