/*
 * Gives the WMQ client code one class, derived from XMSC, for reading property keys, MQ connect
 * and persistence options and a few fixed strings. Each XMSC_ string and each MQC integer is
 * redeclared as a const equal to an inherited XMSC or IBM.XMS.MQC member, so both names give the
 * same value. The other members are literals: true and false as a bool and as a lowercase string,
 * a resource bundle name and a trace group name. Every member is const, so callers compile the
 * values in rather than reading them at run time.
 */
#nullable disable
//-----------------------------------------------
// CommonConstants 
//
// Component: XmsCommon
//-----------------------------------------------


using IBM.XMS;

namespace IBM.XMS.Client.WMQ.Common
{
  /// <summary>
  /// The XMSC names, plus the forms the WMQ client code reads them under: property keys by their
  /// own value (XMSC_...), MQ constants, and the fixed trace group and resource bundle.
  /// </summary>
  public class CommonConstants : XMSC
  {
    /// <summary>
    /// The new name says BALANCE where the base key says BALANCING, but the key string is the base
    /// one.
    /// </summary>
    public const string XMSC_BALANCE_APPLICATION_TYPE = WMQ_BALANCING_APPLICATION_TYPE;
    public const string XMSC_BALANCING_TIMEOUT = WMQ_BALANCING_TIMEOUT;
    /// <summary>
    /// These three take their values from base members with no WMQ_ prefix, unlike the rest of this
    /// block.
    /// </summary>
    public const string XMSC_INITIAL_KEY = INITIAL_KEY;
    public const string XMSC_PASSWORD = PASSWORD;
    public const string XMSC_USERID = USERID;
    /// <summary>
    /// APPNAME is a shortened form of the base APPLICATIONNAME, and the key value is the same.
    /// </summary>
    public const string XMSC_WMQ_APPNAME = WMQ_APPLICATIONNAME;
    public const string XMSC_WMQ_BALANCING_OPTIONS = WMQ_BALANCING_OPTIONS;
    public const string XMSC_WMQ_CCDTURL = WMQ_CCDTURL;
    public const string XMSC_WMQ_CHANNEL = WMQ_CHANNEL;
    public const string XMSC_WMQ_CLIENT_RECONNECT_OPTIONS = WMQ_CLIENT_RECONNECT_OPTIONS;
    public const string XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT = WMQ_CLIENT_RECONNECT_TIMEOUT;
    public const string XMSC_WMQ_CONNECTION_MODE = WMQ_CONNECTION_MODE;
    public const string XMSC_WMQ_CONNECTION_NAME_LIST = WMQ_CONNECTION_NAME_LIST;
    public const string XMSC_WMQ_CONNECTION_TAG = WMQ_CONNECTION_TAG;
    public const string XMSC_WMQ_CONNECT_OPTIONS = WMQ_CONNECT_OPTIONS;
    public const string XMSC_WMQ_ENCRYPTION_KEY = WMQ_ENCRYPTION_KEY;
    public const string XMSC_WMQ_HEADER_COMP = WMQ_HEADER_COMP;
    public const string XMSC_WMQ_HOST_NAME = WMQ_HOST_NAME;
    public const string XMSC_WMQ_LOCAL_ADDRESS = WMQ_LOCAL_ADDRESS;
    public const string XMSC_WMQ_MSG_COMP = WMQ_MSG_COMP;
    public const string XMSC_WMQ_OUTBOUND_SNI = WMQ_OUTBOUND_SNI;
    public const string XMSC_WMQ_PORT = WMQ_PORT;
    public const string XMSC_WMQ_PROVIDER_VERSION = WMQ_PROVIDER_VERSION;
    public const string XMSC_WMQ_QMGR_CCSID = WMQ_QMGR_CCSID;
    public const string XMSC_WMQ_QUEUE_MANAGER = WMQ_QUEUE_MANAGER;
    public const string XMSC_WMQ_RECEIVE_EXIT = WMQ_RECEIVE_EXIT;
    public const string XMSC_WMQ_RECEIVE_EXIT_INIT = WMQ_RECEIVE_EXIT_INIT;
    public const string XMSC_WMQ_REQUIRED_QUEUE_MANAGER_ID = WMQ_REQUIRED_QUEUE_MANAGER_ID;
    public const string XMSC_WMQ_RESOLVED_CONNECTION_TAG = WMQ_RESOLVED_CONNECTION_TAG;
    public const string XMSC_WMQ_RESOLVED_QUEUE_MANAGER = WMQ_RESOLVED_QUEUE_MANAGER;
    public const string XMSC_WMQ_RESOLVED_QUEUE_MANAGER_ID = WMQ_RESOLVED_QUEUE_MANAGER_ID;
    public const string XMSC_WMQ_SECURITY_EXIT = WMQ_SECURITY_EXIT;
    public const string XMSC_WMQ_SECURITY_EXIT_INIT = WMQ_SECURITY_EXIT_INIT;
    public const string XMSC_WMQ_SEND_EXIT = WMQ_SEND_EXIT;
    public const string XMSC_WMQ_SEND_EXIT_INIT = WMQ_SEND_EXIT_INIT;
    public const string XMSC_WMQ_SHARE_CONV_ALLOWED = WMQ_SHARE_CONV_ALLOWED;
    public const string XMSC_WMQ_SSL_CERT_REVOCATION_CHECK = WMQ_SSL_CERT_REVOCATION_CHECK;
    public const string XMSC_WMQ_SSL_CIPHER_SPEC = WMQ_SSL_CIPHER_SPEC;
    public const string XMSC_WMQ_SSL_CIPHER_SUITE = WMQ_SSL_CIPHER_SUITE;
    public const string XMSC_WMQ_SSL_CLIENT_CERT_LABEL = WMQ_SSL_CLIENT_CERT_LABEL;
    public const string XMSC_WMQ_SSL_CRYPTO_HW = WMQ_SSL_CRYPTO_HW;
    public const string XMSC_WMQ_SSL_FIPS_REQUIRED = WMQ_SSL_FIPS_REQUIRED;
    public const string XMSC_WMQ_SSL_KEY_REPOSITORY = WMQ_SSL_KEY_REPOSITORY;
    public const string XMSC_WMQ_SSL_KEY_REPOSITORY_PASSWORD = WMQ_SSL_KEY_REPOSITORY_PASSWORD;
    public const string XMSC_WMQ_SSL_KEY_RESETCOUNT = WMQ_SSL_KEY_RESETCOUNT;
    public const string XMSC_WMQ_TEMPORARY_MODEL = WMQ_TEMPORARY_MODEL;
    public const string XMSC_WMQ_TEMP_Q_PREFIX = WMQ_TEMP_Q_PREFIX;
    public const string XMSC_WMQ_TEMP_TOPIC_PREFIX = WMQ_TEMP_TOPIC_PREFIX;

    /// <summary>
    /// These are fully qualified to IBM.XMS.MQC, so the integers come from that class and not from
    /// XMSC. Because they are consts, their numbers are copied into any code that uses them.
    /// </summary>
    public const int MQCNO_FASTPATH_BINDING = IBM.XMS.MQC.MQCNO_FASTPATH_BINDING;
    public const int MQCNO_ISOLATED_BINDING = IBM.XMS.MQC.MQCNO_ISOLATED_BINDING;
    public const int MQCNO_NONE = IBM.XMS.MQC.MQCNO_NONE;
    public const int MQCNO_RESTRICT_CONN_TAG_QMGR = IBM.XMS.MQC.MQCNO_RESTRICT_CONN_TAG_QMGR;
    public const int MQCNO_RESTRICT_CONN_TAG_QSG = IBM.XMS.MQC.MQCNO_RESTRICT_CONN_TAG_QSG;
    public const int MQCNO_SERIALIZE_CONN_TAG_QMGR = IBM.XMS.MQC.MQCNO_SERIALIZE_CONN_TAG_QMGR;
    public const int MQCNO_SERIALIZE_CONN_TAG_QSG = IBM.XMS.MQC.MQCNO_SERIALIZE_CONN_TAG_QSG;
    public const int MQCNO_SHARED_BINDING = IBM.XMS.MQC.MQCNO_SHARED_BINDING;
    /// <summary>
    /// These are the persistence values, under the same names MQC uses.
    /// </summary>
    public const int MQPER_NOT_PERSISTENT = IBM.XMS.MQC.MQPER_NOT_PERSISTENT;
    public const int MQPER_PERSISTENT = IBM.XMS.MQC.MQPER_PERSISTENT;

    /// <summary>
    /// Each truth value is given both as a bool and as a lowercase string.
    /// </summary>
    public const bool FALSE = false;
    public const string FALSE_STR = "false";
    /// <summary>
    /// This is the same bundle name that WmqCcsid and WmqMessageFactory pass to Tr.Register as a
    /// literal, so renaming it means changing those literals as well.
    /// </summary>
    public const string ResourceBundleName = "amqmxmsstd.NLS.CWSMQMessages";
    public const bool TRUE = true;
    public const string TRUE_STR = "true";
    /// <summary>
    /// The word order is swapped from the base WMQ_CM_CLIENT_UNMANAGED, and the value is the same.
    /// </summary>
    public const int WMQ_CM_UNMANAGED_CLIENT = WMQ_CM_CLIENT_UNMANAGED;
    /// <summary>
    /// These are copied unchanged from the base DIRECTAUTH_ constants, with a WMQ_ prefix added.
    /// </summary>
    public const int WMQ_DIRECTAUTH_BASIC = DIRECTAUTH_BASIC;
    public const int WMQ_DIRECTAUTH_CERTIFICATE = DIRECTAUTH_CERTIFICATE;
    /// <summary>
    /// The Tr.Register calls in WmqCcsid and WmqMessageFactory pass XmsCommon and XmsFactories as
    /// their group names instead of this value.
    /// </summary>
    public const string XmsTraceGroup = "WMQClient";
  }
}
