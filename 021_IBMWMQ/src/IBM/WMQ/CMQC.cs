/*
 * Gives a subset of the MQ constants a second name, CMQC. Each one is a const int set straight
 * from the MQC member of the same name, so the two names always carry equal values. C# copies a
 * const value into every assembly that reads it at compile time, so a change to an MQC value
 * reaches code that uses CMQC only after that code is rebuilt.
 */
namespace IBM.WMQ
{
    /// <summary>The MQ constants under the name CMQC (the same values as MQC).</summary>
    public class CMQC
    {
        public const int MQCA_BACKOUT_REQ_Q_NAME = MQC.MQCA_BACKOUT_REQ_Q_NAME;
        public const int MQCA_BASE_Q_NAME = MQC.MQCA_BASE_Q_NAME;
        public const int MQCA_DEAD_LETTER_Q_NAME = MQC.MQCA_DEAD_LETTER_Q_NAME;
        public const int MQCBCT_EVENT_CALL = MQC.MQCBCT_EVENT_CALL;
        public const int MQCBCT_MSG_NOT_REMOVED = MQC.MQCBCT_MSG_NOT_REMOVED;
        public const int MQCBCT_MSG_REMOVED = MQC.MQCBCT_MSG_REMOVED;
        public const int MQCBT_MESSAGE_CONSUMER = MQC.MQCBT_MESSAGE_CONSUMER;
        /// <summary>
        /// MQCCSI_Q_MGR and MQCCSI_UNDEFINED both come from MQC as 0, so a comparison against one
        /// also matches the other.
        /// </summary>
        public const int MQCCSI_Q_MGR = MQC.MQCCSI_Q_MGR;
        public const int MQCCSI_UNDEFINED = MQC.MQCCSI_UNDEFINED;
        public const int MQCC_FAILED = MQC.MQCC_FAILED;
        public const int MQCC_OK = MQC.MQCC_OK;
        public const int MQCC_WARNING = MQC.MQCC_WARNING;
        public const int MQCO_DELETE_PURGE = MQC.MQCO_DELETE_PURGE;
        public const int MQCO_NONE = MQC.MQCO_NONE;
        public const int MQCO_QUIESCE = MQC.MQCO_QUIESCE;
        public const int MQGMO_ACCEPT_TRUNCATED_MSG = MQC.MQGMO_ACCEPT_TRUNCATED_MSG;
        public const int MQGMO_BROWSE_NEXT = MQC.MQGMO_BROWSE_NEXT;
        public const int MQGMO_FAIL_IF_QUIESCING = MQC.MQGMO_FAIL_IF_QUIESCING;
        public const int MQGMO_LOCK = MQC.MQGMO_LOCK;
        public const int MQGMO_MSG_UNDER_CURSOR = MQC.MQGMO_MSG_UNDER_CURSOR;
        /// <summary>
        /// MQGMO_NO_WAIT is 0 in MQC, so OR-ing it into the options adds nothing; a get waits only
        /// when the MQGMO_WAIT bit is set.
        /// </summary>
        public const int MQGMO_NO_SYNCPOINT = MQC.MQGMO_NO_SYNCPOINT;
        public const int MQGMO_NO_WAIT = MQC.MQGMO_NO_WAIT;
        public const int MQGMO_SYNCPOINT_IF_PERSISTENT = MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
        public const int MQGMO_WAIT = MQC.MQGMO_WAIT;
        public const int MQHO_NONE = MQC.MQHO_NONE;
        public const int MQIA_BACKOUT_THRESHOLD = MQC.MQIA_BACKOUT_THRESHOLD;
        public const int MQIA_Q_TYPE = MQC.MQIA_Q_TYPE;
        public const int MQMO_MATCH_MSG_TOKEN = MQC.MQMO_MATCH_MSG_TOKEN;
        public const int MQMT_DATAGRAM = MQC.MQMT_DATAGRAM;
        public const int MQMT_REQUEST = MQC.MQMT_REQUEST;
        public const int MQOO_BROWSE = MQC.MQOO_BROWSE;
        public const int MQOO_FAIL_IF_QUIESCING = MQC.MQOO_FAIL_IF_QUIESCING;
        /// <summary>
        /// MQOO_INPUT_AS_Q_DEF (1) and MQOO_INPUT_SHARED (2) are separate bits in MQC, so a test
        /// for one never matches the other.
        /// </summary>
        public const int MQOO_INPUT_AS_Q_DEF = MQC.MQOO_INPUT_AS_Q_DEF;
        public const int MQOO_INPUT_SHARED = MQC.MQOO_INPUT_SHARED;
        public const int MQOO_INQUIRE = MQC.MQOO_INQUIRE;
        public const int MQOO_OUTPUT = MQC.MQOO_OUTPUT;
        public const int MQOO_SAVE_ALL_CONTEXT = MQC.MQOO_SAVE_ALL_CONTEXT;
        public const int MQOP_DEREGISTER = MQC.MQOP_DEREGISTER;
        public const int MQOP_REGISTER = MQC.MQOP_REGISTER;
        public const int MQOT_Q_MGR = MQC.MQOT_Q_MGR;
        public const int MQPER_NOT_PERSISTENT = MQC.MQPER_NOT_PERSISTENT;
        public const int MQPMO_FAIL_IF_QUIESCING = MQC.MQPMO_FAIL_IF_QUIESCING;
        public const int MQPMO_NEW_CORREL_ID = MQC.MQPMO_NEW_CORREL_ID;
        public const int MQQT_ALIAS = MQC.MQQT_ALIAS;
        public const int MQRC_HOBJ_ERROR = MQC.MQRC_HOBJ_ERROR;
        public const int MQRC_NONE = MQC.MQRC_NONE;
        public const int MQRC_NOT_AUTHORIZED = MQC.MQRC_NOT_AUTHORIZED;
        public const int MQRC_NO_MSG_AVAILABLE = MQC.MQRC_NO_MSG_AVAILABLE;
        public const int MQRC_SELECTOR_NOT_FOR_TYPE = MQC.MQRC_SELECTOR_NOT_FOR_TYPE;
        public const int MQRC_TRUNCATED_MSG_ACCEPTED = MQC.MQRC_TRUNCATED_MSG_ACCEPTED;
        /// <summary>
        /// MQRO_NONE is 0, like several other report options in MQC, so it marks the absence of
        /// report bits rather than a flag that can be tested with AND.
        /// </summary>
        public const int MQRO_NONE = MQC.MQRO_NONE;
    }
}
