/*
 * Defines the MQ constants as const fields of one struct, grouped by family: completion and reason
 * codes, object types, option flags for open, close, get, match, put, subscribe, connect and
 * callbacks, message descriptor values, PCF lengths, attribute selectors, connection property keys
 * and empty id arrays. Callers build options with bitwise OR and test them with AND, which works
 * for the single-bit flags; members valued 0 name the default that applies when no bit is set.
 * Several names share one value, so they cannot stand as separate case labels in one switch. CMQC
 * re-exports part of this set, and CommonServices.ConvertString returns MQRC_NOT_CONVERTED from
 * here.
 */
namespace IBM.WMQ
{
    /// <summary>
    /// MQ constants. Self-contained (the queue manager stand-in links this file). Values are the ones the
    /// callers' code fixes (literals, switch cases, comments, 017's enums, 001's report-option table,
    /// WmqEnvironment's property keys, the wire contract); the rest are chosen to fit their use: option
    /// flags are distinct bits within a family, int selectors (MQIA_*) lie below 2001 and character
    /// selectors (MQCA_*) from 2001 up, which is how MQINQ/MQSET sort a selector list.
    /// </summary>
    public partial struct MQC
    {
        // Completion codes (wire contract: 0 ok, 1 warning, 2 failed).
        public const int MQCC_OK = 0;
        public const int MQCC_WARNING = 1;
        public const int MQCC_FAILED = 2;
        /// <summary>
        /// -1 lies outside the 0..2 range of real results, so a check of cc == MQCC_OK treats it as
        /// not done, and a switch over the three real codes falls through to its default.
        /// </summary>
        public const int MQCC_UNKNOWN = -1;

        // Reason codes. Fixed by the code: 2009/2058/2059/2016 (wire contract), 2026 and 2033 (001
        // WmqQueueEnumImpl comments), 2107 (the spiNotify reason 001 and 017 post to end a wait, which
        // 017 ignores as MQRC_XWAIT_CANCELED), 2018/2195/2273 (017's connection-lost list beside 2009),
        // 2161/2162/2202/2223 (001 WmqReason's connection-lost list, as 016 switches on them),
        // 2429 (001: subscription in use).
        public const int MQRC_NONE = 0;
        public const int MQRC_BACKED_OUT = 2003;
        public const int MQRC_CONNECTION_BROKEN = 2009;
        public const int MQRC_GET_INHIBITED = 2016;
        public const int MQRC_HCONN_ERROR = 2018;
        public const int MQRC_HOBJ_ERROR = 2019;
        public const int MQRC_MD_ERROR = 2026;
        /// <summary>
        /// CMQC re-exports this value as CMQC.MQRC_NO_MSG_AVAILABLE. A get that finds no message
        /// yields it, and a browse loop stops when it sees it.
        /// </summary>
        public const int MQRC_NO_MSG_AVAILABLE = 2033;
        public const int MQRC_NO_MSG_UNDER_CURSOR = 2034;
        public const int MQRC_NOT_AUTHORIZED = 2035;
        public const int MQRC_NOT_OPEN_FOR_BROWSE = 2036;
        public const int MQRC_NOT_OPEN_FOR_INPUT = 2037;
        public const int MQRC_NOT_OPEN_FOR_INQUIRE = 2038;
        public const int MQRC_NOT_OPEN_FOR_OUTPUT = 2039;
        public const int MQRC_NOT_OPEN_FOR_SET = 2040;
        public const int MQRC_OBJECT_CHANGED = 2041;
        public const int MQRC_OBJECT_IN_USE = 2042;
        public const int MQRC_OBJECT_TYPE_ERROR = 2043;
        public const int MQRC_OD_ERROR = 2044;
        public const int MQRC_OPTION_NOT_VALID_FOR_TYPE = 2045;
        public const int MQRC_OPTIONS_ERROR = 2046;
        public const int MQRC_PUT_INHIBITED = 2051;
        public const int MQRC_Q_DELETED = 2052;
        public const int MQRC_Q_FULL = 2053;
        public const int MQRC_Q_MGR_NAME_ERROR = 2058;
        /// <summary>
        /// MQRC_Q_MGR_NOT_AVAILABLE_FOR_BINDINGS is defined below as this same 2059. A returned
        /// 2059 therefore cannot show which of the two names was meant.
        /// </summary>
        public const int MQRC_Q_MGR_NOT_AVAILABLE = 2059;
        public const int MQRC_SELECTOR_ERROR = 2067;
        public const int MQRC_SYNCPOINT_NOT_AVAILABLE = 2072;
        public const int MQRC_TRUNCATED_MSG_ACCEPTED = 2079;
        public const int MQRC_TRUNCATED_MSG_FAILED = 2080;
        public const int MQRC_UNKNOWN_ALIAS_BASE_Q = 2082;
        public const int MQRC_UNKNOWN_OBJECT_NAME = 2085;
        /// <summary>A queue manager name that is not the one reached: the same code as MQRC_Q_MGR_NAME_ERROR,
        /// which the stand-in returns and which 018 switches on under this name.</summary>
        public const int MQRC_UNKNOWN_Q_MGR = MQRC_Q_MGR_NAME_ERROR;
        public const int MQRC_XWAIT_CANCELED = 2107;
        public const int MQRC_FORMAT_ERROR = 2110;
        /// <summary>
        /// CommonServices.ConvertString returns this value, cast to uint, when decoding or encoding
        /// throws, and it sets conversionStatus to 1. On success it returns 0, which equals
        /// MQRC_NONE.
        /// </summary>
        public const int MQRC_NOT_CONVERTED = 2119;
        public const int MQRC_CONVERTED_MSG_TOO_BIG = 2120;
        /// <summary>
        /// Its place in the list out of numeric order has no effect. Only the value is compared.
        /// </summary>
        public const int MQRC_BACKOUT_THRESHOLD_REACHED = 2362;
        public const int MQRC_HEADER_ERROR = 2142;
        public const int MQRC_DBCS_ERROR = 2150;
        public const int MQRC_Q_MGR_QUIESCING = 2161;
        public const int MQRC_Q_MGR_STOPPING = 2162;
        public const int MQRC_CONTEXT_HANDLE_ERROR = 2097;
        public const int MQRC_CONTEXT_NOT_AVAILABLE = 2098;
        public const int MQRC_CONVERTED_STRING_TOO_BIG = 2190;
        public const int MQRC_UNEXPECTED_ERROR = 2195;
        public const int MQRC_CONNECTION_QUIESCING = 2202;
        public const int MQRC_ENVIRONMENT_ERROR = 2012;
        public const int MQRC_Q_MGR_NOT_ACTIVE = 2223;
        public const int MQRC_SECURITY_ERROR = 2063;
        public const int MQRC_WRONG_MD_VERSION = 2257;
        public const int MQRC_CONNECTION_ERROR = 2273;
        public const int MQRC_SSL_ALREADY_INITIALIZED = 2391;
        public const int MQRC_SELECTOR_SYNTAX_ERROR = 2459;
        public const int MQRC_NO_SUBSCRIPTION = 2428;
        public const int MQRC_SUBSCRIPTION_IN_USE = 2429;
        public const int MQRC_SUB_ALREADY_EXISTS = 2432;
        public const int MQRC_SELECTOR_NOT_FOR_TYPE = 2519;
        public const int MQRC_CALLBACK_ROUTINE_ERROR = 2486;
        public const int MQRC_CALLBACK_TYPE_ERROR = 2487;
        public const int MQRC_CBD_ERROR = 2444;
        public const int MQRC_CTLO_ERROR = 2445;
        public const int MQRC_OPERATION_ERROR = 2488;
        public const int MQRC_FUNCTION_NOT_SUPPORTED = 2298;
        public const int MQRC_HCONN_ASYNC_ACTIVE = 2500;
        public const int MQRC_CALL_IN_PROGRESS = 2219;
        public const int MQRC_PROPERTY_NOT_AVAILABLE = 2471;
        /// <summary>
        /// This is an alias of 2059. A switch may carry only one of MQRC_Q_MGR_NOT_AVAILABLE and
        /// this name as a case label, because duplicate case values do not compile.
        /// </summary>
        public const int MQRC_Q_MGR_NOT_AVAILABLE_FOR_BINDINGS = MQRC_Q_MGR_NOT_AVAILABLE;
        // Added for the queue manager stand-in: 2510/2524 are the two reasons 001 answers by deleting a
        // durable subscription and subscribing again (WmqConsumerShadow); the rest are distinct free values.
        public const int MQRC_MSG_TOO_BIG_FOR_Q = 2030;
        public const int MQRC_Q_NOT_EMPTY = 2055;
        public const int MQRC_UNKNOWN_REMOTE_Q_MGR = 2087;
        public const int MQRC_OBJECT_ALREADY_EXISTS = 2100;
        public const int MQRC_DURABLE_SUB_TOPIC_CHANGED = 2510;
        public const int MQRC_DURABLE_SUB_SELECTOR_CHANGED = 2524;
        /// <summary>
        /// -1 is also MQCC_UNKNOWN, MQWI_UNLIMITED, MQEI_UNLIMITED and other markers here. What it
        /// means comes from the field it is read from, not from the value.
        /// </summary>
        public const int MQIAV_NOT_APPLICABLE = -1;

        // Object types.
        public const int MQOT_Q = 1;
        public const int MQOT_NAMELIST = 2;
        public const int MQOT_PROCESS = 3;
        public const int MQOT_STORAGE_CLASS = 4;
        public const int MQOT_Q_MGR = 5;
        public const int MQOT_CHANNEL = 6;
        public const int MQOT_AUTH_INFO = 7;
        public const int MQOT_TOPIC = 8;

        // Open options (flags).
        public const int MQOO_BIND_AS_Q_DEF = 0x0;
        public const int MQOO_READ_AHEAD_AS_Q_DEF = 0x0;
        /// <summary>
        /// Each open option from here on is its own bit. For example, INPUT_SHARED | INQUIRE |
        /// FAIL_IF_QUIESCING = 0x2 | 0x20 | 0x2000 = 0x2022, and each part can be tested back out
        /// with AND.
        /// </summary>
        public const int MQOO_INPUT_AS_Q_DEF = 0x1;
        public const int MQOO_INPUT_SHARED = 0x2;
        public const int MQOO_INPUT_EXCLUSIVE = 0x4;
        public const int MQOO_BROWSE = 0x8;
        public const int MQOO_OUTPUT = 0x10;
        public const int MQOO_INQUIRE = 0x20;
        public const int MQOO_SET = 0x40;
        public const int MQOO_SAVE_ALL_CONTEXT = 0x80;
        public const int MQOO_PASS_IDENTITY_CONTEXT = 0x100;
        public const int MQOO_PASS_ALL_CONTEXT = 0x200;
        public const int MQOO_SET_IDENTITY_CONTEXT = 0x400;
        public const int MQOO_SET_ALL_CONTEXT = 0x800;
        public const int MQOO_ALTERNATE_USER_AUTHORITY = 0x1000;
        /// <summary>
        /// 0x2000 is also the fail-if-quiescing bit for get, put, subscribe, callback and control
        /// options. The same bit position therefore carries the same meaning across those families.
        /// </summary>
        public const int MQOO_FAIL_IF_QUIESCING = 0x2000;
        public const int MQOO_BIND_ON_OPEN = 0x4000;
        public const int MQOO_BIND_NOT_FIXED = 0x8000;
        public const int MQOO_RESOLVE_NAMES = 0x10000;
        public const int MQOO_CO_OP = 0x20000;
        public const int MQOO_RESOLVE_LOCAL_Q = 0x40000;
        public const int MQOO_NO_READ_AHEAD = 0x80000;
        public const int MQOO_READ_AHEAD = 0x100000;

        // Close options.
        public const int MQCO_NONE = 0x0;
        /// <summary>
        /// DELETE (1) and DELETE_PURGE (2) are separate bits, and MQCO_NONE (0) sets neither. A
        /// close that must purge has to pass DELETE_PURGE itself.
        /// </summary>
        public const int MQCO_DELETE = 0x1;
        public const int MQCO_DELETE_PURGE = 0x2;
        public const int MQCO_KEEP_SUB = 0x4;
        /// <summary>8: the option 001 closes a durable subscription handle with to remove it.</summary>
        public const int MQCO_REMOVE_SUB = 0x8;
        /// <summary>
        /// 0x10 is skipped, so QUIESCE cannot overlap REMOVE_SUB (0x8) or the bits below it.
        /// </summary>
        public const int MQCO_QUIESCE = 0x20;

        // Get message options (flags).
        public const int MQGMO_NONE = 0x0;
        /// <summary>
        /// NO_WAIT equals MQGMO_NONE (0). A get waits only when the WAIT bit (1) is set, and the
        /// wait interval then bounds it; MQWI_UNLIMITED (-1) means no bound.
        /// </summary>
        public const int MQGMO_NO_WAIT = 0x0;
        public const int MQGMO_WAIT = 0x1;
        /// <summary>
        /// SYNCPOINT (0x2) and NO_SYNCPOINT (0x4) are separate bits, as is SYNCPOINT_IF_PERSISTENT
        /// (0x1000). Setting none or more than one is therefore expressible, and the option value
        /// alone does not rule it out.
        /// </summary>
        public const int MQGMO_SYNCPOINT = 0x2;
        public const int MQGMO_NO_SYNCPOINT = 0x4;
        public const int MQGMO_SET_SIGNAL = 0x8;
        public const int MQGMO_BROWSE_FIRST = 0x10;
        public const int MQGMO_BROWSE_NEXT = 0x20;
        public const int MQGMO_ACCEPT_TRUNCATED_MSG = 0x40;
        public const int MQGMO_MARK_SKIP_BACKOUT = 0x80;
        /// <summary>
        /// MSG_UNDER_CURSOR (0x100), LOCK (0x200) and BROWSE_NEXT (0x20) are distinct bits. A
        /// browse-then-remove sequence can combine them freely; CMQC re-exports all three.
        /// </summary>
        public const int MQGMO_MSG_UNDER_CURSOR = 0x100;
        public const int MQGMO_LOCK = 0x200;
        public const int MQGMO_UNLOCK = 0x400;
        public const int MQGMO_BROWSE_MSG_UNDER_CURSOR = 0x800;
        public const int MQGMO_SYNCPOINT_IF_PERSISTENT = 0x1000;
        public const int MQGMO_FAIL_IF_QUIESCING = 0x2000;
        public const int MQGMO_CONVERT = 0x4000;
        public const int MQGMO_LOGICAL_ORDER = 0x8000;
        public const int MQGMO_COMPLETE_MSG = 0x10000;
        public const int MQGMO_ALL_MSGS_AVAILABLE = 0x20000;
        public const int MQGMO_ALL_SEGMENTS_AVAILABLE = 0x40000;
        public const int MQGMO_MARK_BROWSE_HANDLE = 0x100000;
        public const int MQGMO_MARK_BROWSE_CO_OP = 0x200000;
        public const int MQGMO_UNMARK_BROWSE_CO_OP = 0x400000;
        public const int MQGMO_UNMARK_BROWSE_HANDLE = 0x800000;
        public const int MQGMO_UNMARKED_BROWSE_MSG = 0x1000000;
        public const int MQGMO_PROPERTIES_IN_HANDLE = 0x2000000;
        public const int MQGMO_NO_PROPERTIES = 0x4000000;
        /// <summary>
        /// Although COMPATIBILITY (0x10000000) is listed before FORCE_MQRFH2 (0x8000000), the two
        /// are still different bits. PROPERTIES_AS_Q_DEF (0) applies when none of the four property
        /// bits is set.
        /// </summary>
        public const int MQGMO_PROPERTIES_COMPATIBILITY = 0x10000000;
        public const int MQGMO_PROPERTIES_FORCE_MQRFH2 = 0x8000000;
        public const int MQGMO_PROPERTIES_AS_Q_DEF = 0x0;
        /// <summary>
        /// The version numbers are plain counts, not flags, so they are compared with == or &lt;,
        /// never masked. MQGMO_CURRENT_VERSION equals the highest listed version, 4.
        /// </summary>
        public const int MQGMO_VERSION_1 = 1;
        public const int MQGMO_VERSION_2 = 2;
        public const int MQGMO_VERSION_3 = 3;
        public const int MQGMO_VERSION_4 = 4;
        public const int MQGMO_CURRENT_VERSION = 4;

        // Match options (flags).
        public const int MQMO_NONE = 0x0;
        /// <summary>
        /// MSG_ID (1) through MSG_TOKEN (0x20) are each one bit, so several match fields can be
        /// required at once. MQMO_NONE (0) matches on none of them.
        /// </summary>
        public const int MQMO_MATCH_MSG_ID = 0x1;
        public const int MQMO_MATCH_CORREL_ID = 0x2;
        public const int MQMO_MATCH_GROUP_ID = 0x4;
        public const int MQMO_MATCH_MSG_SEQ_NUMBER = 0x8;
        public const int MQMO_MATCH_OFFSET = 0x10;
        public const int MQMO_MATCH_MSG_TOKEN = 0x20;

        // Wait interval.
        public const int MQWI_UNLIMITED = -1;

        // Put message options (flags).
        public const int MQPMO_NONE = 0x0;
        /// <summary>
        /// Both response options are 0, like MQPMO_NONE, so a put uses the definition's setting
        /// unless ASYNC_RESPONSE (0x10000) or SYNC_RESPONSE (0x20000) is set.
        /// </summary>
        public const int MQPMO_RESPONSE_AS_Q_DEF = 0x0;
        public const int MQPMO_RESPONSE_AS_TOPIC_DEF = 0x0;
        public const int MQPMO_SYNCPOINT = 0x2;
        public const int MQPMO_NO_SYNCPOINT = 0x4;
        public const int MQPMO_DEFAULT_CONTEXT = 0x20;
        public const int MQPMO_NEW_MSG_ID = 0x40;
        /// <summary>
        /// NEW_CORREL_ID (0x80) sits beside NEW_MSG_ID (0x40). A put can ask for either new id or
        /// both; CMQC re-exports only the correlation one.
        /// </summary>
        public const int MQPMO_NEW_CORREL_ID = 0x80;
        public const int MQPMO_PASS_IDENTITY_CONTEXT = 0x100;
        public const int MQPMO_PASS_ALL_CONTEXT = 0x200;
        public const int MQPMO_SET_IDENTITY_CONTEXT = 0x400;
        public const int MQPMO_SET_ALL_CONTEXT = 0x800;
        public const int MQPMO_ALTERNATE_USER_AUTHORITY = 0x1000;
        public const int MQPMO_FAIL_IF_QUIESCING = 0x2000;
        public const int MQPMO_NO_CONTEXT = 0x4000;
        public const int MQPMO_LOGICAL_ORDER = 0x8000;
        public const int MQPMO_ASYNC_RESPONSE = 0x10000;
        public const int MQPMO_SYNC_RESPONSE = 0x20000;
        public const int MQPMO_RESOLVE_LOCAL_Q = 0x40000;
        public const int MQPMO_WARN_IF_NO_SUBS_MATCHED = 0x80000;
        public const int MQPMO_RETAIN = 0x200000;
        public const int MQPMO_SUPPRESS_REPLYTO = 0x8000000;
        public const int MQPMO_VERSION_1 = 1;
        public const int MQPMO_VERSION_2 = 2;
        public const int MQPMO_VERSION_3 = 3;
        /// <summary>
        /// The current put options version is 3, matching the highest version listed.
        /// </summary>
        public const int MQPMO_CURRENT_VERSION = 3;

        // Subscription options (flags). 001 removes a durable subscription with options 556 =
        // RESUME | DURABLE | MANAGED | ANY_USERID.
        public const int MQSO_NONE = 0x0;
        /// <summary>
        /// NON_DURABLE is 0, so a subscription is durable only when the DURABLE bit (0x8) is
        /// present. Testing for NON_DURABLE with AND never succeeds.
        /// </summary>
        public const int MQSO_NON_DURABLE = 0x0;
        public const int MQSO_READ_AHEAD_AS_Q_DEF = 0x0;
        public const int MQSO_ALTER = 0x1;
        public const int MQSO_CREATE = 0x2;
        public const int MQSO_RESUME = 0x4;
        public const int MQSO_DURABLE = 0x8;
        public const int MQSO_GROUP_SUB = 0x10;
        public const int MQSO_MANAGED = 0x20;
        public const int MQSO_SET_IDENTITY_CONTEXT = 0x40;
        public const int MQSO_FIXED_USERID = 0x100;
        public const int MQSO_ANY_USERID = 0x200;
        public const int MQSO_PUBLICATIONS_ON_REQUEST = 0x800;
        public const int MQSO_NEW_PUBLICATIONS_ONLY = 0x1000;
        public const int MQSO_FAIL_IF_QUIESCING = 0x2000;
        public const int MQSO_ALTERNATE_USER_AUTHORITY = 0x40000;
        public const int MQSO_WILDCARD_CHAR = 0x100000;
        public const int MQSO_WILDCARD_TOPIC = 0x200000;
        public const int MQSO_SET_CORREL_ID = 0x400000;
        public const int MQSO_SCOPE_QMGR = 0x4000000;
        public const int MQSO_NO_READ_AHEAD = 0x8000000;
        public const int MQSO_READ_AHEAD = 0x10000000;

        // Connect options.
        public const int MQCNO_NONE = 0x0;
        /// <summary>
        /// STANDARD_BINDING is 0 like MQCNO_NONE. The other binding choices are single bits, so
        /// connect options can be tested bit by bit.
        /// </summary>
        public const int MQCNO_STANDARD_BINDING = 0x0;
        public const int MQCNO_FASTPATH_BINDING = 0x1;
        public const int MQCNO_SERIALIZE_CONN_TAG_QMGR = 0x2;
        public const int MQCNO_SERIALIZE_CONN_TAG_QSG = 0x4;
        public const int MQCNO_RESTRICT_CONN_TAG_QMGR = 0x8;
        public const int MQCNO_RESTRICT_CONN_TAG_QSG = 0x10;
        public const int MQCNO_HANDLE_SHARE_NONE = 0x20;
        public const int MQCNO_HANDLE_SHARE_BLOCK = 0x40;
        public const int MQCNO_HANDLE_SHARE_NO_BLOCK = 0x80;
        public const int MQCNO_SHARED_BINDING = 0x100;
        public const int MQCNO_ISOLATED_BINDING = 0x200;
        public const int MQCNO_LOCAL_BINDING = 0x400;
        public const int MQCNO_CLIENT_BINDING = 0x800;
        public const int MQCNO_ACCOUNTING_MQI_ENABLED = 0x1000;
        public const int MQCNO_NO_CONV_SHARING = 0x10000;
        public const int MQCNO_ALL_CONVS_SHARE = 0x40000;
        public const int MQCNO_CD_FOR_OUTPUT_ONLY = 0x80000;
        public const int MQCNO_USE_CD_SELECTION = 0x100000;
        /// <summary>
        /// RECONNECT, RECONNECT_DISABLED and RECONNECT_Q_MGR are three separate bits, so none of
        /// them excludes the others by value.
        /// </summary>
        public const int MQCNO_RECONNECT = 0x1000000;
        public const int MQCNO_RECONNECT_DISABLED = 0x2000000;
        public const int MQCNO_RECONNECT_Q_MGR = 0x4000000;
        public const int MQCNO_VERSION_1 = 1;
        public const int MQCNO_VERSION_2 = 2;
        public const int MQCNO_VERSION_3 = 3;
        public const int MQCNO_VERSION_4 = 4;
        public const int MQCNO_VERSION_5 = 5;
        public const int MQCNO_VERSION_6 = 6;
        public const int MQCNO_VERSION_7 = 7;
        /// <summary>
        /// The connect options version is 7, the highest number listed.
        /// </summary>
        public const int MQCNO_CURRENT_VERSION = 7;

        // Channel definition / security parameters.
        public const int MQCD_VERSION_7 = 7;
        public const int MQCD_CURRENT_VERSION = 7;
        /// <summary>
        /// Authentication types are plain values: 0 for none, 1 for user id and password.
        /// </summary>
        public const int MQCSP_AUTH_NONE = 0;
        public const int MQCSP_AUTH_USER_ID_AND_PWD = 1;
        public const int MQCSP_VERSION_1 = 1;
        public const int MQCSP_VERSION_3 = 3;

        // Callbacks (MQCB/MQCTL).
        public const int MQOP_START = 0x1;
        public const int MQOP_START_WAIT = 0x2;
        public const int MQOP_STOP = 0x4;
        public const int MQOP_REGISTER = 0x100;
        public const int MQOP_DEREGISTER = 0x200;
        public const int MQOP_SUSPEND = 0x10000;
        public const int MQOP_RESUME = 0x20000;
        /// <summary>
        /// The callback types are plain values 1 and 2. MESSAGE_CONSUMER is re-exported by CMQC.
        /// </summary>
        public const int MQCBT_MESSAGE_CONSUMER = 1;
        public const int MQCBT_EVENT_HANDLER = 2;
        /// <summary>
        /// Call types 1 to 7 number the reason a callback runs; they are compared with ==, not
        /// masked. CMQC re-exports EVENT_CALL, MSG_REMOVED and MSG_NOT_REMOVED.
        /// </summary>
        public const int MQCBCT_START_CALL = 1;
        public const int MQCBCT_STOP_CALL = 2;
        public const int MQCBCT_REGISTER_CALL = 3;
        public const int MQCBCT_DEREGISTER_CALL = 4;
        public const int MQCBCT_EVENT_CALL = 5;
        public const int MQCBCT_MSG_REMOVED = 6;
        public const int MQCBCT_MSG_NOT_REMOVED = 7;
        public const int MQCBDO_NONE = 0x0;
        public const int MQCBDO_START_CALL = 0x1;
        public const int MQCBDO_STOP_CALL = 0x4;
        public const int MQCBDO_REGISTER_CALL = 0x100;
        public const int MQCBDO_DEREGISTER_CALL = 0x200;
        public const int MQCBDO_FAIL_IF_QUIESCING = 0x2000;
        public const int MQCBDO_EVENT_CALL = 0x4000;
        public const int MQCBDO_MC_EVENT_CALL = 0x8000;
        public const int MQCTLO_NONE = 0x0;
        public const int MQCTLO_THREAD_AFFINITY = 0x1;
        public const int MQCTLO_FAIL_IF_QUIESCING = 0x2000;
        /// <summary>
        /// Consumer states are plain values from 0 to 4, so each state is exactly one value.
        /// </summary>
        public const int MQCS_NONE = 0;
        public const int MQCS_SUSPENDED_TEMPORARY = 1;
        public const int MQCS_SUSPENDED_USER_ACTION = 2;
        public const int MQCS_SUSPENDED = 3;
        public const int MQCS_STOPPED = 4;

        // Status type (MQSTAT).
        public const int MQSTAT_TYPE_ASYNC_ERROR = 0;
        public const int MQSTAT_TYPE_RECONNECTION = 1;
        public const int MQSTAT_TYPE_RECONNECTION_ERROR = 2;

        // Handles.
        public const int MQHO_UNUSABLE_HOBJ = -1;
        public const int MQHO_NONE = 0;
        public const int MQHC_UNUSABLE_HCONN = -1;
        public const int MQHC_DEF_HCONN = 0;

        // Message types (017 WmqMessageType).
        public const int MQMT_SYSTEM_FIRST = 1;
        public const int MQMT_REQUEST = 1;
        public const int MQMT_REPLY = 2;
        public const int MQMT_REPORT = 4;
        public const int MQMT_DATAGRAM = 8;
        public const int MQMT_APPL_FIRST = 0x10000;

        // Persistence (017 WmqPersistence).
        public const int MQPER_PERSISTENCE_AS_PARENT = -1;
        public const int MQPER_NOT_PERSISTENT = 0;
        public const int MQPER_PERSISTENT = 1;
        public const int MQPER_PERSISTENCE_AS_Q_DEF = 2;
        public const int MQPER_PERSISTENCE_AS_TOPIC_DEF = 2;

        // Priority, expiry, feedback, put application types (017 WmqFeedback / WmqPutApplicationType).
        public const int MQPRI_PRIORITY_AS_Q_DEF = -1;
        public const int MQPRI_PRIORITY_AS_PARENT = -2;
        public const int MQPRI_PRIORITY_AS_TOPIC_DEF = -3;
        public const int MQEI_UNLIMITED = -1;
        /// <summary>
        /// Feedback values are plain codes, not bits. For example, COA 259 and COD 260 differ by
        /// one.
        /// </summary>
        public const int MQFB_NONE = 0;
        public const int MQFB_EXPIRATION = 258;
        public const int MQFB_COA = 259;
        public const int MQFB_COD = 260;
        public const int MQFB_PAN = 275;
        public const int MQFB_NAN = 276;
        public const int MQFB_APPL_FIRST = 65536;
        public const int MQAT_UNKNOWN = -1;
        public const int MQAT_NO_CONTEXT = 0;
        public const int MQAT_QMGR = 7;
        public const int MQAT_WINDOWS = 9;
        public const int MQAT_WINDOWS_NT = 11;
        public const int MQAT_JAVA = 28;
        /// <summary>
        /// MQAT_DEFAULT is an alias of MQAT_WINDOWS_NT (11), not a separate type.
        /// </summary>
        public const int MQAT_DEFAULT = MQAT_WINDOWS_NT;

        // Report options (001 ReportMessageConverter's table).
        public const int MQRO_NONE = 0;
        /// <summary>
        /// NEW_MSG_ID, COPY_MSG_ID_TO_CORREL_ID and DEAD_LETTER_Q are 0, like MQRO_NONE. They are
        /// the defaults when their opposites, such as PASS_MSG_ID (128) or PASS_CORREL_ID (64), are
        /// absent.
        /// </summary>
        public const int MQRO_NEW_MSG_ID = 0;
        public const int MQRO_COPY_MSG_ID_TO_CORREL_ID = 0;
        public const int MQRO_DEAD_LETTER_Q = 0;
        public const int MQRO_PAN = 1;
        public const int MQRO_NAN = 2;
        public const int MQRO_PASS_CORREL_ID = 64;
        public const int MQRO_PASS_MSG_ID = 128;
        public const int MQRO_COA = 256;
        /// <summary>
        /// WITH_DATA values include the base bit: COA_WITH_DATA 768 = 0x300 = COA 0x100 | 0x200,
        /// and FULL_DATA 1792 = 0x700. The test (options &amp; MQRO_COA) != 0 is true for all
        /// three, so telling them apart needs (options &amp; X) == X, widest first.
        /// </summary>
        public const int MQRO_COA_WITH_DATA = 768;
        public const int MQRO_COA_WITH_FULL_DATA = 1792;
        public const int MQRO_COD = 2048;
        /// <summary>
        /// COD follows the COA pattern three bits higher: 2048 = 0x800, WITH_DATA 6144 = 0x1800,
        /// FULL_DATA 14336 = 0x3800.
        /// </summary>
        public const int MQRO_COD_WITH_DATA = 6144;
        public const int MQRO_COD_WITH_FULL_DATA = 14336;
        public const int MQRO_EXPIRATION = 2097152;
        /// <summary>
        /// EXPIRATION is 0x200000; WITH_DATA 6291456 = 0x600000, and FULL_DATA 14680064 = 0xE00000.
        /// </summary>
        public const int MQRO_EXPIRATION_WITH_DATA = 6291456;
        public const int MQRO_EXPIRATION_WITH_FULL_DATA = 14680064;
        public const int MQRO_EXCEPTION = 16777216;
        /// <summary>
        /// EXCEPTION is 0x1000000; WITH_DATA 50331648 = 0x3000000, and FULL_DATA 117440512 =
        /// 0x7000000.
        /// </summary>
        public const int MQRO_EXCEPTION_WITH_DATA = 50331648;
        public const int MQRO_EXCEPTION_WITH_FULL_DATA = 117440512;
        /// <summary>
        /// DISCARD_MSG (0x8000000) is one bit above the EXCEPTION group, so it combines with any of
        /// the report options above.
        /// </summary>
        public const int MQRO_DISCARD_MSG = 134217728;

        // Message flags (017 WmqMessageFlags).
        public const int MQMF_NONE = 0x0;
        /// <summary>
        /// SEGMENTATION_INHIBITED is 0, the same as MQMF_NONE, so it holds whenever
        /// SEGMENTATION_ALLOWED (1) is clear.
        /// </summary>
        public const int MQMF_SEGMENTATION_INHIBITED = 0x0;
        public const int MQMF_SEGMENTATION_ALLOWED = 0x1;
        public const int MQMF_SEGMENT = 0x2;
        public const int MQMF_LAST_SEGMENT = 0x4;
        public const int MQMF_MSG_IN_GROUP = 0x8;
        public const int MQMF_LAST_MSG_IN_GROUP = 0x10;

        // Encoding (017 WmqEncoding) and character sets.
        public const int MQENC_NATIVE = 0x222;
        public const int MQENC_INTEGER_MASK = 0x0f;
        public const int MQENC_DECIMAL_MASK = 0xf0;
        public const int MQENC_FLOAT_MASK = 0xf00;
        public const int MQENC_INTEGER_UNDEFINED = 0x0;
        public const int MQENC_INTEGER_NORMAL = 0x1;
        public const int MQENC_INTEGER_REVERSED = 0x2;
        public const int MQENC_DECIMAL_NORMAL = 0x10;
        public const int MQENC_DECIMAL_REVERSED = 0x20;
        public const int MQENC_FLOAT_IEEE_NORMAL = 0x100;
        public const int MQENC_FLOAT_IEEE_REVERSED = 0x200;
        /// <summary>
        /// UNDEFINED, DEFAULT and Q_MGR are all 0, so code that finds a CCSID of 0 cannot tell
        /// which one was meant.
        /// </summary>
        public const int MQCCSI_UNDEFINED = 0;
        public const int MQCCSI_DEFAULT = 0;
        public const int MQCCSI_Q_MGR = 0;
        /// <summary>
        /// These negative ids are not code pages. CommonServices.EncodingOf passes them to
        /// Encoding.GetEncoding, which rejects a negative number, so ConvertString returns
        /// MQRC_NOT_CONVERTED for them.
        /// </summary>
        public const int MQCCSI_EMBEDDED = -1;
        public const int MQCCSI_INHERIT = -2;

        // Formats (8 characters, blank padded).
        public const string MQFMT_NONE = "        ";
        public const string MQFMT_ADMIN = "MQADMIN ";
        public const string MQFMT_STRING = "MQSTR   ";
        public const string MQFMT_DEAD_LETTER_HEADER = "MQDEAD  ";
        public const string MQFMT_RF_HEADER = "MQHRF   ";
        /// <summary>
        /// RF_HEADER and RF_HEADER_1 are the same string, so a check on either name accepts both.
        /// </summary>
        public const string MQFMT_RF_HEADER_1 = "MQHRF   ";
        public const string MQFMT_RF_HEADER_2 = "MQHRF2  ";
        public const string MQFMT_PCF = "MQPCF   ";

        // Structure versions and ids.
        public const int MQMD_VERSION_1 = 1;
        public const int MQMD_VERSION_2 = 2;
        /// <summary>
        /// The current descriptor version is 2; version 1 is the only older one listed.
        /// </summary>
        public const int MQMD_CURRENT_VERSION = 2;
        public const int MQOD_VERSION_1 = 1;
        public const int MQOD_VERSION_2 = 2;
        public const int MQOD_VERSION_3 = 3;
        public const int MQOD_VERSION_4 = 4;
        public const int MQOD_CURRENT_VERSION = 4;
        public const int MQSD_VERSION_1 = 1;
        public const int MQDLH_VERSION_1 = 1;
        public const int MQDLH_CURRENT_VERSION = 1;
        /// <summary>
        /// 172 is the byte length of a version 1 dead-letter header. Its structure id "DLH " is
        /// padded to MQ_STRUC_ID_LENGTH (4).
        /// </summary>
        public const int MQDLH_LENGTH_1 = 172;
        public const string MQDLH_STRUC_ID = "DLH ";
        public const int MQRFH_VERSION_1 = 1;
        public const int MQRFH_VERSION_2 = 2;
        /// <summary>
        /// The current command level equals the 700 level.
        /// </summary>
        public const int MQCMDL_LEVEL_700 = 700;
        public const int MQCMD_INQUIRE_Q_NAMES = 18;
        public const int MQCMDL_CURRENT_LEVEL = 700;

        // PCF structures (MQCFH header, then parameters: integer, string, string list).
        public const int MQCFT_COMMAND = 1;
        public const int MQCFT_RESPONSE = 2;
        public const int MQCFT_INTEGER = 3;
        public const int MQCFT_STRING = 4;
        public const int MQCFT_STRING_LIST = 6;
        /// <summary>
        /// The header is 36 bytes and an integer parameter is 16. The FIXED lengths for string and
        /// string list parameters (20 and 24) cover only the part before the string data.
        /// </summary>
        public const int MQCFH_STRUC_LENGTH = 36;
        public const int MQCFH_VERSION_1 = 1;
        public const int MQCFC_LAST = 1;
        public const int MQCFIN_STRUC_LENGTH = 16;
        public const int MQCFST_STRUC_LENGTH_FIXED = 20;
        public const int MQCFSL_STRUC_LENGTH_FIXED = 24;
        /// <summary>
        /// 3011 is the PCF parameter that carries queue names in an inquire-queue-names (command
        /// 18) exchange.
        /// </summary>
        public const int MQCACF_Q_NAMES = 3011;

        // Lengths (the wire carries 24-byte message, correlation, group and connection ids, a 32-byte
        // accounting token, "yyyyMMdd" dates and "HHmmssff" times).
        public const int MQ_MSG_ID_LENGTH = 24;
        public const int MQ_CORREL_ID_LENGTH = 24;
        public const int MQ_GROUP_ID_LENGTH = 24;
        public const int MQ_CONNECTION_ID_LENGTH = 24;
        public const int MQ_ACCOUNTING_TOKEN_LENGTH = 32;
        public const int MQ_PUT_DATE_LENGTH = 8;
        public const int MQ_PUT_TIME_LENGTH = 8;
        public const int MQ_FORMAT_LENGTH = 8;
        public const int MQ_FACILITY_LENGTH = 8;
        public const int MQ_MSG_TOKEN_LENGTH = 16;
        /// <summary>
        /// Queue and queue manager names both take 48 characters.
        /// </summary>
        public const int MQ_Q_NAME_LENGTH = 48;
        public const int MQ_Q_MGR_NAME_LENGTH = 48;
        public const int MQ_PUT_APPL_NAME_LENGTH = 28;
        public const int MQ_USER_ID_LENGTH = 12;
        public const int MQ_APPL_IDENTITY_DATA_LENGTH = 32;
        public const int MQ_APPL_ORIGIN_DATA_LENGTH = 4;
        public const int MQ_QSG_NAME_LENGTH = 4;
        public const int MQ_SECURITY_ID_LENGTH = 40;
        public const int MQ_STRUC_ID_LENGTH = 4;
        public const int MQ_CHANNEL_NAME_LENGTH = 20;
        public const int MQ_CONN_NAME_LENGTH = 264;
        public const int MQ_CONN_TAG_LENGTH = 128;
        public const int MQ_Q_DESC_LENGTH = 64;
        /// <summary>
        /// A topic string may run to 10240 characters, far longer than an object name.
        /// </summary>
        public const int MQ_TOPIC_STR_LENGTH = 10240;

        // Queue / attribute values.
        public const int MQQT_LOCAL = 1;
        /// <summary>
        /// Queue types are plain values 1, 2, 3, 6 and 7, read through MQIA_Q_TYPE (20). CMQC
        /// re-exports ALIAS.
        /// </summary>
        public const int MQQT_MODEL = 2;
        public const int MQQT_ALIAS = 3;
        public const int MQQT_REMOTE = 6;
        public const int MQQT_CLUSTER = 7;
        public const int MQQDT_PREDEFINED = 1;
        public const int MQQDT_PERMANENT_DYNAMIC = 2;
        public const int MQQDT_TEMPORARY_DYNAMIC = 3;
        /// <summary>
        /// These are values of the inhibit attributes, so 0 allows the operation and 1 inhibits it.
        /// </summary>
        public const int MQQA_GET_ALLOWED = 0;
        public const int MQQA_GET_INHIBITED = 1;
        public const int MQQA_PUT_ALLOWED = 0;
        public const int MQQA_PUT_INHIBITED = 1;
        /// <summary>
        /// Non-persistent message class: 0 normal, 10 high.
        /// </summary>
        public const int MQNPM_CLASS_NORMAL = 0;
        public const int MQNPM_CLASS_HIGH = 10;
        /// <summary>
        /// The property modes run from 0 to 3; the publish/subscribe modes below run from 0 to 2.
        /// </summary>
        public const int MQPSPROP_NONE = 0;
        public const int MQPSPROP_COMPAT = 1;
        public const int MQPSPROP_RFH2 = 2;
        public const int MQPSPROP_MSGPROP = 3;
        public const int MQPSM_DISABLED = 0;
        public const int MQPSM_COMPAT = 1;
        public const int MQPSM_ENABLED = 2;

        // Integer attribute selectors (below 2001). 187: the queue manager's publish/subscribe mode, which
        // 001 (WmqConnectionFactory.CreateConnection.cs) inquires by number.
        public const int MQIA_CODED_CHAR_SET_ID = 2;
        public const int MQIA_CURRENT_Q_DEPTH = 3;
        public const int MQIA_DEF_PERSISTENCE = 5;
        public const int MQIA_DEF_PRIORITY = 6;
        public const int MQIA_DEFINITION_TYPE = 7;
        public const int MQIA_INHIBIT_GET = 9;
        public const int MQIA_INHIBIT_PUT = 10;
        public const int MQIA_MAX_MSG_LENGTH = 13;
        public const int MQIA_MAX_Q_DEPTH = 15;
        public const int MQIA_OPEN_INPUT_COUNT = 17;
        public const int MQIA_OPEN_OUTPUT_COUNT = 18;
        public const int MQIA_Q_TYPE = 20;
        /// <summary>
        /// 22 is re-exported by CMQC. Like the other selectors here, it lies below 2001, so it is
        /// sorted as an integer attribute.
        /// </summary>
        public const int MQIA_BACKOUT_THRESHOLD = 22;
        public const int MQIA_COMMAND_LEVEL = 31;
        public const int MQIA_PLATFORM = 32;
        /// <summary>
        /// MQIA_SYNCPOINT (30) is listed after COMMAND_LEVEL (31) and before PLATFORM (32). Only
        /// the value matters.
        /// </summary>
        public const int MQIA_SYNCPOINT = 30;
        public const int MQIA_NPM_CLASS = 78;
        public const int MQIA_PUBSUB_MODE = 187;

        // Character attribute selectors (2001 and up).
        public const int MQCA_FIRST = 2001;
        public const int MQCA_BASE_Q_NAME = 2002;
        public const int MQCA_DEAD_LETTER_Q_NAME = 2006;
        public const int MQCA_Q_DESC = 2013;
        public const int MQCA_Q_MGR_NAME = 2015;
        public const int MQCA_Q_NAME = 2016;
        public const int MQCA_BACKOUT_REQ_Q_NAME = 2019;
        public const int MQCA_QSG_NAME = 2040;
        public const int MQCA_LAST = 4000;

        // Hashtable keys of the connection properties (MQEnvironment.properties, MQQueueManager(name,
        // Hashtable)). The strings after "userID" are fixed by 001's WmqEnvironment, which names each
        // key beside the constant.
        public const string HOST_NAME_PROPERTY = "hostname";
        public const string PORT_PROPERTY = "port";
        public const string CHANNEL_PROPERTY = "channel";
        public const string CCSID_PROPERTY = "CCSID";
        public const string TRANSPORT_PROPERTY = "transport";
        public const string LOCAL_ADDRESS_PROPERTY = "Local Address";
        public const string CONNECT_OPTIONS_PROPERTY = "connectOptions";
        public const string USER_ID_PROPERTY = "userID";
        public const string PASSWORD_PROPERTY = "password";
        public const string BINDINGS_AUTHENTICATE = "Bindings Authentication";
        public const string XA_REQ_PROPERTY = "XAReq";
        public const string GROUP_PROPERTY = "Group";
        public const string THREAD_AFFINITY = "Thread affinity";
        public const string SPI_PROPERTY = "SPI";
        public const string USE_QM_CCSID_PROPERTY = "Use QM CCSID";
        public const string SHARING_CONVERSATIONS_PROPERTY = "sharingConversations";
        public const string SSL_CERT_STORE_PROPERTY = "SSL CertStores";
        public const string SSL_CIPHER_SPEC_PROPERTY = "SSL Cipher Spec";
        public const string SSL_CRYPTO_HARDWARE_PROPERTY = "SSL CryptoHardware";
        public const string SSL_PEER_NAME_PROPERTY = "SSL Peer Name";
        public const string MQAIR_ARRAY = "mqairArray";
        public const string KEY_RESET_COUNT = "keyResetCount";
        public const string FIPS_REQUIRED = "fipsRequired";
        // Values of TRANSPORT_PROPERTY (001 WmqEnvironment).
        public const string TRANSPORT_MQSERIES_BINDINGS = "MQSeries Bindings";
        public const string TRANSPORT_MQSERIES_CLIENT = "MQSeries Client";
        public const string TRANSPORT_MQSERIES_MANAGED = "MQSeries Managed Client";

        // Null identifiers.
        public static readonly byte[] MQMI_NONE = new byte[MQ_MSG_ID_LENGTH];
        public static readonly byte[] MQCI_NONE = new byte[MQ_CORREL_ID_LENGTH];
        public static readonly byte[] MQGI_NONE = new byte[MQ_GROUP_ID_LENGTH];
        public static readonly byte[] MQACT_NONE = new byte[MQ_ACCOUNTING_TOKEN_LENGTH];
        public static readonly byte[] MQCONNID_NONE = new byte[MQ_CONNECTION_ID_LENGTH];
        public static readonly byte[] MQMTOK_NONE = new byte[MQ_MSG_TOKEN_LENGTH];
        public static readonly byte[] MQCT_NONE = new byte[MQ_CONN_TAG_LENGTH];
    }
}
