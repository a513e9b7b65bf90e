/*
 * Holds the numeric WMQ report option, feedback, message type, encoding, persistence, expiry and
 * priority values, and the string keys for WMQ properties. The report options are bit flags that
 * are combined with bitwise OR. Several of them are zero, so they are chosen by leaving other bits
 * clear rather than by setting a bit. Every member is const, so each value is copied into its
 * callers at compile time and the struct holds no state.
 */
using System;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  internal struct WMQConstants
  {
    /// <summary>
    /// Each report option's WITH_DATA and WITH_FULL_DATA forms contain its plain bit: 0x07000000
    /// &amp; 0x01000000 is nonzero. Testing the plain flag therefore matches all three exception
    /// variants, and telling them apart needs the whole masked value.
    /// </summary>
    public const int MQRO_EXCEPTION = 0x01000000;

    public const int MQRO_EXCEPTION_WITH_DATA = 0x03000000;

    public const int MQRO_EXCEPTION_WITH_FULL_DATA = 0x07000000;

    /// <summary>
    /// Expiration nests the same way: 0x00200000, 0x00600000 and 0x00E00000 each add one higher bit
    /// to the value before.
    /// </summary>
    public const int MQRO_EXPIRATION = 0x00200000;

    public const int MQRO_EXPIRATION_WITH_DATA = 0x00600000;

    public const int MQRO_EXPIRATION_WITH_FULL_DATA = 0x00E00000;

    /// <summary>
    /// COA uses 0x100, 0x300 and 0x700, and COD uses 0x800, 0x1800 and 0x3800. The two families sit
    /// on separate bits, so both can be set at once.
    /// </summary>
    public const int MQRO_COA = 0x00000100;

    public const int MQRO_COA_WITH_DATA = 0x00000300;

    public const int MQRO_COA_WITH_FULL_DATA = 0x00000700;

    public const int MQRO_COD = 0x00000800;

    public const int MQRO_COD_WITH_DATA = 0x00001800;

    public const int MQRO_COD_WITH_FULL_DATA = 0x00003800;

    /// <summary>
    /// Zero-valued options such as this one, MQRO_NEW_MSG_ID, MQRO_DEAD_LETTER_Q and MQRO_NONE
    /// cannot be detected with a bitwise AND. They can only be recognised by other bits being
    /// clear, for example MQRO_PASS_CORREL_ID 0x40.
    /// </summary>
    public const int MQRO_COPY_MSG_ID_TO_CORREL_ID =  0x00000000;

    public const int MQRO_PASS_CORREL_ID  = 0x00000040;

    public const int MQRO_NEW_MSG_ID = 0x00000000;

    public const int MQRO_PASS_MSG_ID = 0x00000080;

    public const int MQRO_DEAD_LETTER_Q = 0x00000000;

    public const int MQRO_DISCARD_MSG = 0x08000000;

    public const int MQRO_NONE = 0x00000000;

    /// <summary>
    /// NAN and PAN are the two lowest bits, 0x2 and 0x1, so they combine with every other option
    /// above without overlap.
    /// </summary>
    public const int MQRO_NAN = 0x00000002;

    public const int MQRO_PAN = 0x00000001;

    /// <summary>
    /// Feedback values are distinct integers, not flags: 259 | 260 gives 263, which equals no
    /// listed code, so compare them by equality.
    /// </summary>
    public const int MQFB_NONE = 0;

    public const int MQFB_EXPIRATION = 258;

    public const int MQFB_COA = 259;

    public const int MQFB_COD = 260;

    public const int MQFB_PAN = 275;

    public const int MQFB_NAN = 276;


    public const int MQMT_REPORT = 4;

    // Range of MsgType that applications are expected to use
    public const int MQMT_APPL_FIRST = 65536;

    /// <summary>
    /// Together with MQMT_APPL_FIRST this bounds the inclusive range 65536 to 999999999 for
    /// application message types; MQMT_REPORT, 4, lies below it.
    /// </summary>
    public const int MQMT_APPL_LAST = 999999999;


    // WMQ Property Names
    public const String WMQ_BROKER_CONTROLQ            = "XMSC_WMQ_BROKER_CONTROLQ";
    /// <summary>
    /// Keys are matched as exact strings and use two styles: most carry the XMSC_WMQ_ prefix, but
    /// brokerVersion, CCSID, failIfQuiesce, persistence and priority do not. Check each key rather
    /// than assuming either style.
    /// </summary>
    public const String WMQ_BROKER_PUBQ                = "XMSC_WMQ_BROKER_PUBQ";
    public const String WMQ_BROKER_QMGR                = "XMSC_WMQ_BROKER_QMGR";
    public const String WMQ_BROKER_SUBQ                = "XMSC_WMQ_BROKER_SUBQ";
    public const String WMQ_BROKER_VERSION             = "brokerVersion";
    public const String WMQ_CCSID                      = "CCSID";
    public const String WMQ_CHANNEL                    = "XMSC_WMQ_CHANNEL";
    public const String WMQ_CLEANUP_INTERVAL           = "XMSC_WMQ_CLEANUP_INTERVAL";
    public const String WMQ_CONNECT_OPTIONS            = "XMSC_WMQ_CONNECT_OPTIONS";
    public const String WMQ_CONNECTION_MODE            = "XMSC_WMQ_CONNECTION_MODE";
    public const String WMQ_CONNECTION_TAG             = "XMSC_WMQ_CONNECTION_TAG";
    public const String WMQ_FAIL_IF_QUIESCE            = "failIfQuiesce";
    public const String WMQ_HEADER_COMP                = "XMSC_WMQ_HEADER_COMP";
    public const String WMQ_HOST_NAME                  = "XMSC_WMQ_HOST_NAME";
    public const String WMQ_LOCAL_ADDRESS              = "XMSC_WMQ_LOCAL_ADDRESS";
    public const String WMQ_MESSAGE_SELECTION          = "XMSC_WMQ_MESSAGE_SELECTION";
    public const String WMQ_MSG_BATCH_SIZE             = "XMSC_WMQ_MSG_BATCH_SIZE";
    public const String WMQ_PERSISTENCE                = "persistence";
    public const String WMQ_POLLING_INTERVAL           = "XMSC_WMQ_POLLING_INTERVAL";
    public const String WMQ_PORT                       = "XMSC_WMQ_PORT";
    public const String WMQ_PRIORITY                   = "priority";
    public const String WMQ_PUB_ACK_INTERVAL           = "XMSC_WMQ_PUB_ACK_INTERVAL";
    public const String WMQ_QMGR_CCSID                 = "XMSC_WMQ_QMGR_CCSID";
    public const String WMQ_QUEUE_MANAGER              = "XMSC_WMQ_QUEUE_MANAGER";
    public const String WMQ_RECEIVE_EXIT               = "XMSC_WMQ_RECEIVE_EXIT";
    public const String WMQ_RECEIVE_EXIT_INIT          = "XMSC_WMQ_RECEIVE_EXIT_INIT";
    public const String WMQ_SECURITY_EXIT              = "XMSC_WMQ_SECURITY_EXIT";
    public const String WMQ_SECURITY_EXIT_INIT         = "XMSC_WMQ_SECURITY_EXIT_INIT";
    public const String WMQ_SEND_EXIT                  = "XMSC_WMQ_SEND_EXIT";
    public const String WMQ_SEND_EXIT_INIT             = "XMSC_WMQ_SEND_EXIT_INIT";
    public const String WMQ_SSL_CERT_STORES            = "XMSC_WMQ_SSL_CERT_STORES";
    public const String WMQ_SSL_CERT_STORES_COL        = "XMSC_WMQ_SSL_CERT_STORES_COL";
    public const String WMQ_SSL_CERT_STORES_STR        = "XMSC_WMQ_SSL_CERT_STORES_STR";
    public const String WMQ_SSL_CIPHER_SPEC            = "XMSC_WMQ_SSL_CIPHER_SPEC";
    public const String WMQ_SSL_CIPHER_SUITE           = "XMSC_WMQ_SSL_CIPHER_SUITE";
    public const String WMQ_SSL_FIPS_REQUIRED          = "XMSC_WMQ_SSL_FIPS_REQUIRED";
    public const String WMQ_SSL_KEY_REPOSITORY         = "XMSC_WMQ_SSL_KEY_REPOSITORY";
    public const String WMQ_SSL_KEY_RESETCOUNT         = "XMSC_WMQ_SSL_KEY_RESETCOUNT";
    public const String WMQ_SSL_PEER_NAME              = "XMSC_WMQ_SSL_PEER_NAME";
    public const String WMQ_TEMP_Q_PREFIX              = "XMSC_WMQ_TEMP_Q_PREFIX";
    public const String WMQ_TEMP_TOPIC_PREFIX          = "XMSC_WMQ_TEMP_TOPIC_PREFIX";
    public const String WMQ_TEMPORARY_MODEL            = "XMSC_WMQ_TEMPORARY_MODEL";
    public const String WMQ_RESCAN_INTERVAL            = "XMSC_WMQ_RESCAN_INTERVAL";
    

    // WMQ Number Encoding constants
    public const int WMQ_ENCODING_INTEGER_NORMAL = 0x01;
    /// <summary>
    /// Integer encoding sits in the low nibble, decimal in the next nibble and float in the third.
    /// This is why ENC_INTEGER_MASK 0x0f and ENC_FLOAT_MASK 0xf00 can split a combined value.
    /// </summary>
    public const int WMQ_ENCODING_INTEGER_REVERSED = 0x02;
    public const int WMQ_ENCODING_DECIMAL_NORMAL = 0x10;
    public const int WMQ_ENCODING_DECIMAL_REVERSED = 0x20;
    public const int WMQ_ENCODING_FLOAT_IEEE_NORMAL = 0x100;
    public const int WMQ_ENCODING_FLOAT_IEEE_REVERSED = 0x200;
    /// <summary>
    /// S390 is 0x300, equal to IEEE_NORMAL | IEEE_REVERSED, so testing the 0x100 bit alone would
    /// also match S390. Compare the masked float field as a whole.
    /// </summary>
    public const int WMQ_ENCODING_FLOAT_S390 = 0x300;
    /// <summary>
    /// Native is 0x222: reversed integer 0x02 plus reversed decimal 0x20 plus reversed IEEE float
    /// 0x200. Masking with 0x0f gives 0x2, and masking with 0xf00 gives 0x200.
    /// </summary>
    public const int WMQ_ENCODING_NATIVE = 0x222;


    // for persistence
    public const int WMQ_PER_APP = -2;
    /// <summary>
    /// WMQ_PER_NON 1 and WMQ_PER_PER 2 match PersistenceType numerically, but WmqPersistenceType
    /// uses 0 and 1, so converting to that enum needs an explicit mapping rather than a cast.
    /// WMQ_PER_NPHIGH 3 does equal WmqPersistenceType.HIGH.
    /// </summary>
    public const int WMQ_PER_QDEF = -1;
    public const int WMQ_PER_NON = 1;
    public const int WMQ_PER_PER = 2;

    // WPM specific
    public const int WMQ_PER_NPHIGH = 3;

    // expiry
    public const int WMQ_EXP_APP = -2;


    /// <summary>
    /// Zero, not a negative number, means unlimited, so an expiry of 0 must not be read as already
    /// expired; the -2 APP value is a separate marker.
    /// </summary>
    public const int WMQ_EXP_UNLIMITED = 0;

    // for priority

    public const int WMQ_PRI_APP = -2;

    /// <summary>
    /// The priority markers -2 and -1 mirror the numbers of WMQ_PER_APP and WMQ_PER_QDEF.
    /// </summary>
    public const int WMQ_PRI_QDEF = -1;

  }
}
