/*
 * Republishes a chosen set of MQ completion codes, option flags, format names, structure versions
 * and reason codes under a second class name, so code written against either MQConstants or MQC
 * compiles to the same values. Every member is a C# const copied from the MQC member of the same
 * name, and none adds a value of its own.
 */
namespace IBM.WMQ
{
    /// <summary>The MQ constants under the name MQConstants (the same values as MQC).</summary>
    public class MQConstants
    {
        /// <summary>
        /// Each member is const, so its value is copied into calling assemblies at compile time. A
        /// change to the MQC value reaches those callers only when they are rebuilt.
        /// </summary>
        public const int MQCC_FAILED = MQC.MQCC_FAILED;
        public const int MQCC_OK = MQC.MQCC_OK;
        public const int MQCMDL_LEVEL_700 = MQC.MQCMDL_LEVEL_700;
        public const int MQCO_DELETE_PURGE = MQC.MQCO_DELETE_PURGE;
        public const int MQENC_NATIVE = MQC.MQENC_NATIVE;
        /// <summary>
        /// The two format names are strings, not ints. MQMessage compares its untrimmed Format
        /// against the MQC copy of the second one when it takes properties out of a received
        /// header, so both names hold exactly the same padded text.
        /// </summary>
        public const string MQFMT_RF_HEADER = MQC.MQFMT_RF_HEADER;
        public const string MQFMT_RF_HEADER_2 = MQC.MQFMT_RF_HEADER_2;
        /// <summary>
        /// Get, open, put and subscription options are bit flags that are combined with | into one
        /// Options value. MQQueue tests them with &amp;: the properties-in-handle option on get,
        /// and the pass-context options on put.
        /// </summary>
        public const int MQGMO_ACCEPT_TRUNCATED_MSG = MQC.MQGMO_ACCEPT_TRUNCATED_MSG;
        public const int MQGMO_BROWSE_NEXT = MQC.MQGMO_BROWSE_NEXT;
        public const int MQHO_NONE = MQC.MQHO_NONE;
        public const int MQMD_VERSION_1 = MQC.MQMD_VERSION_1;
        public const int MQMD_VERSION_2 = MQC.MQMD_VERSION_2;
        public const int MQMT_DATAGRAM = MQC.MQMT_DATAGRAM;
        public const int MQOD_VERSION_4 = MQC.MQOD_VERSION_4;
        public const int MQOO_FAIL_IF_QUIESCING = MQC.MQOO_FAIL_IF_QUIESCING;
        public const int MQOO_OUTPUT = MQC.MQOO_OUTPUT;
        public const int MQOO_PASS_ALL_CONTEXT = MQC.MQOO_PASS_ALL_CONTEXT;
        public const int MQOO_PASS_IDENTITY_CONTEXT = MQC.MQOO_PASS_IDENTITY_CONTEXT;
        public const int MQOO_SET_ALL_CONTEXT = MQC.MQOO_SET_ALL_CONTEXT;
        public const int MQOO_SET_IDENTITY_CONTEXT = MQC.MQOO_SET_IDENTITY_CONTEXT;
        public const int MQPMO_FAIL_IF_QUIESCING = MQC.MQPMO_FAIL_IF_QUIESCING;
        public const int MQPMO_NO_SYNCPOINT = MQC.MQPMO_NO_SYNCPOINT;
        public const int MQPMO_SYNCPOINT = MQC.MQPMO_SYNCPOINT;
        public const int MQPMO_SYNC_RESPONSE = MQC.MQPMO_SYNC_RESPONSE;
        public const int MQPMO_VERSION_1 = MQC.MQPMO_VERSION_1;
        /// <summary>
        /// Reason codes are the values that MQException.ReasonCode and every managed object's
        /// ReasonCode report after a call.
        /// </summary>
        public const int MQRC_CONVERTED_MSG_TOO_BIG = MQC.MQRC_CONVERTED_MSG_TOO_BIG;
        public const int MQRC_CONVERTED_STRING_TOO_BIG = MQC.MQRC_CONVERTED_STRING_TOO_BIG;
        public const int MQRC_DBCS_ERROR = MQC.MQRC_DBCS_ERROR;
        public const int MQRC_FORMAT_ERROR = MQC.MQRC_FORMAT_ERROR;
        public const int MQRC_HEADER_ERROR = MQC.MQRC_HEADER_ERROR;
        public const int MQRC_HOBJ_ERROR = MQC.MQRC_HOBJ_ERROR;
        public const int MQRC_MD_ERROR = MQC.MQRC_MD_ERROR;
        public const int MQRC_NONE = MQC.MQRC_NONE;
        public const int MQRC_NOT_CONVERTED = MQC.MQRC_NOT_CONVERTED;
        public const int MQRC_OBJECT_CHANGED = MQC.MQRC_OBJECT_CHANGED;
        public const int MQRC_OPTION_NOT_VALID_FOR_TYPE = MQC.MQRC_OPTION_NOT_VALID_FOR_TYPE;
        public const int MQRC_PUT_INHIBITED = MQC.MQRC_PUT_INHIBITED;
        public const int MQRC_Q_DELETED = MQC.MQRC_Q_DELETED;
        public const int MQRC_Q_FULL = MQC.MQRC_Q_FULL;
        public const int MQRC_TRUNCATED_MSG_FAILED = MQC.MQRC_TRUNCATED_MSG_FAILED;
        public const int MQRC_UNKNOWN_OBJECT_NAME = MQC.MQRC_UNKNOWN_OBJECT_NAME;
        /// <summary>
        /// Report options go into the message descriptor's Report field through MQMessage.Report.
        /// </summary>
        public const int MQRO_NAN = MQC.MQRO_NAN;
        public const int MQRO_NONE = MQC.MQRO_NONE;
        public const int MQRO_PAN = MQC.MQRO_PAN;
        public const int MQSO_ALTER = MQC.MQSO_ALTER;
        public const int MQSO_ANY_USERID = MQC.MQSO_ANY_USERID;
        public const int MQSO_CREATE = MQC.MQSO_CREATE;
        public const int MQSO_DURABLE = MQC.MQSO_DURABLE;
        public const int MQSO_FAIL_IF_QUIESCING = MQC.MQSO_FAIL_IF_QUIESCING;
        public const int MQSO_MANAGED = MQC.MQSO_MANAGED;
        public const int MQSO_NO_READ_AHEAD = MQC.MQSO_NO_READ_AHEAD;
        public const int MQSO_READ_AHEAD = MQC.MQSO_READ_AHEAD;
        public const int MQSO_RESUME = MQC.MQSO_RESUME;
        public const int MQSO_WILDCARD_CHAR = MQC.MQSO_WILDCARD_CHAR;
        public const int MQSO_WILDCARD_TOPIC = MQC.MQSO_WILDCARD_TOPIC;
    }
}
