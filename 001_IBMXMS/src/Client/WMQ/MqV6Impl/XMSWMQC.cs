using System;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  /// <summary>
  /// The message-class, flag and mask constants repeat XMSInternalConstants, so keep both copies
  /// equal.
  /// </summary>
  internal struct XMSWMQC
  {
    // WMQ formal name
    public const String XMS_WMQ_FORMAL_NAME = "Message Service Client .NET ";
  
    // message class for type XMS_MESSAGE_TYPE_BASE
    public const String MESSAGE_CLASS_NONE = "XMS_MESSAGE_TYPE_BASE";

    // message class for type XMS_MESSAGE_TYPE_TEXT
    public const String MESSAGE_CLASS_TEXT = "XMS_MESSAGE_TYPE_TEXT";

    // message class for type XMS_MESSAGE_TYPE_OBJECT
    public const String MESSAGE_CLASS_OBJECT = "XMS_MESSAGE_TYPE_OBJECT";

    // message class for type XMS_MESSAGE_TYPE_MAP
    public const String MESSAGE_CLASS_MAP = "XMS_MESSAGE_TYPE_MAP";

    // message class for type XMS_MESSAGE_TYPE_STREAM
    public const String MESSAGE_CLASS_STREAM = "XMS_MESSAGE_TYPE_STREAM";

    // message class for type XMS_MESSAGE_TYPE_BYTES
    public const String MESSAGE_CLASS_BYTES = "XMS_MESSAGE_TYPE_BYTES";

    // reply data missing flag
    public const int PSB_REPLY_DATA_MISSING = 1;

    // blocked destination code
    public const string BLOCKED_DESTINATION = "blockedDestinationCode";

    // Mask that will allow the extraction of the pure Integer encoding
    // information from the complete NumberEncoding field
    public const int ENC_INTEGER_MASK = 0x0f;

    // Mask that will allow the extraction of the pure Float encoding
    // information from the complete NumberEncoding field
    public const int ENC_FLOAT_MASK = 0xf00;

    // Property Names
    public const String VERSION = "VER";

    /// <summary>
    /// Short keys, different strings from the XMSC_ names in WMQConstants, so the two sets are not
    /// interchangeable.
    /// </summary>
    public const String DESCRIPTION = "DESC";

    public const String TRANSPORT_TYPE = "TRAN";

    public const String QUEUE_MANAGER = "QMGR";

    public const String HOST_NAME = "HOST";

    public const String PORT = "PORT";

    public const String CHANNEL = "CHAN";

    /// <summary>
    /// CCS here versus CCSID in WMQConstants.
    /// </summary>
    public const String CCSID = "CCS";

    public const String RECEIVE_EXIT = "RCX";

    /// <summary>
    /// Each exit's init key is its exit key plus I: RCX becomes RCXI, SCX becomes SCXI, SDX becomes
    /// SDXI.
    /// </summary>
    public const String RECEIVE_EXIT_INIT = "RCXI";

    public const String SECURITY_EXIT = "SCX";

    public const String SECURITY_EXIT_INIT = "SCXI";

    public const String SEND_EXIT = "SDX";

    public const String SEND_EXIT_INIT = "SDXI";

    public const String SYNCPOINT_ALL_GETS = "SPAG";

    public const String USE_CONN_POOLING = "UCP";

    public const String POLLING_INTERVAL = "PINT";

    public const String MSG_BATCH_SIZE = "MBS";

    /// <summary>
    /// The SSL keys SCPHS, SPEER and SCRL do not share the SCX prefix of the security exit.
    /// </summary>
    public const String SSL_CIPHER_SUITE = "SCPHS";

    public const String SSL_PEER_NAME = "SPEER";

    public const String SSL_CERT_STORES = "SCRL";

    public const String FAIL_IF_QUIESCE = "FIQ";

    public const String RESCAN_INTERVAL = "RINT";

    public const String LOCAL_ADDRESS = "LA";

    public const String BROKER_CONTROL_QUEUE = "BCON";

    public const String BROKER_PUB_QUEUE = "BPUB";

    public const String BROKER_SUB_QUEUE = "BSUB";

    /// <summary>
    /// CCSUB is the only broker key without a leading B.
    /// </summary>
    public const String BROKER_CCSUB_QUEUE = "CCSUB";

    public const String BROKER_QUEUE_MANAGER = "BQM";

    public const String BROKER_VERSION = "BVER";

    public const String MESSAGE_SELECTION = "MSEL";

    public const String PUB_ACK_INTERVAL = "PAI";

    public const String STATUS_REFRESH_INTERVAL = "SRI";

    public const String SUBSCRIPTION_STORE = "SUBST";

    /// <summary>
    /// CL, CLINT and CLS are distinct keys despite the shared prefix, so compare whole strings.
    /// </summary>
    public const String CLEANUP_LEVEL = "CL";

    public const String CLEANUP_INTERVAL = "CLINT";

    public const String CLONE_SUPPORT = "CLS";

    public const String SPARSE_SUBS = "SSUBS";

    public const String TEMPORARY_MODEL = "TM";

    public const String MESSAGE_RETENTION = "MRET";

    /// <summary>
    /// TQPFX has no matching topic-prefix key in this set.
    /// </summary>
    public const String TEMPQ_PREFIX = "TQPFX";

    // Message property that will be set by the WMQ provider to indicate
    // that a message was being worked on by Armed code.
    internal const String ARM_CORRELATOR_PROPERTY =
      "JMS_IBM_ArmCorrelator";

    // Message property that will be set by the WMQ provider to indicate
    // that a message was being worked on in a RM Tx.
    internal const String WAS_RM_CORRELATOR_PROPERTY =
      "JMS_IBM_RMCorrelator";
  }
}
