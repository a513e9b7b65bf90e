using System;

namespace IBM.XMS.Client.WMQ.Common
{

    /// <summary>
    /// Message catalogue keys for this component; each key must match an entry in the message
    /// catalogue.
    /// </summary>
    public class XMSCMQ_Messages
    {
        public const String NAMESPACE = "XMSCMQ";

        /// <summary>
        /// Message Catalogue Entries
        /// </summary>
        public const String ENQUEUE_ERROR = "XMSWMQ0013";  // Placeholder for Admin team        
        /// <summary>
        /// The comment after each key gives the catalogue text, with %s marking inserted arguments.
        /// </summary>
        public const String DELETE_NON_TEMP_DESTINATION = "XMSCMQ0006";  // A delete of a non-temporary destination has been attempted
        public const String END_OF_STREAM = "XMSCMQ0017";  // End of stream
        public const String INVALID_DEST_NAME = "XMSCMQ0005";  // Cannot create the destination because we don't support the specified syntax for the provided name
        public const String NMQICALL_FAILED = "XMSCMQ0002";  // Nmqical failed
        public const String MQXMS_E_BAD_CCSID = "XMSCMQ1046";  // Error in CCSID
        public const String MQXMS_E_BAD_ELEMENT_NAME = "XMSCMQ1066";  // Error in element name
        public const String MQXMS_E_BAD_RFH2 = "XMSCMQ1050";  // Unable to parset RFH2
        public const String MQXMS_E_BAD_TYPE = "XMSCMQ1055";  // Bad data type
        public const String MQXMS_E_INVALID_ESCAPE = "XMSCMQ1054";  // Invalid escape encountered
        public const String MQXMS_E_INVALID_HEX_STRING = "XMSCMQ1044";  // Invalid Hex String
        public const String MQXMS_E_INVALID_MAP_MESSAGE = "XMSCMQ1047";  // Invalid MapMessage
        public const String MQXMS_E_INVALID_STREAM_MESSAGE = "XMSCMQ1048";  // Invalid Stream Message
        public const String MQXMS_E_INVALID_SURROGATE = "XMSCMQ1053";  // Invalid surrogate pair found in string
        public const String MQXMS_E_UNSUPPORTED_TYPE = "XMSCMQ1056";  // Specified data type is not supported
        public const String MQXMS_EXCEPTION_BAD_VALUE = "XMSCMQ1006";  // Bad Value for property %s - %s
        public const String MQXMS_EXCEPTION_INVALID_DESTINATION = "XMSCMQ0003";  // %s
        public const String MQXMS_EXCEPTION_MESSAGE_EOF = "XMSCMQ0009";  // Message contains no further data
        public const String MQXMS_EXCEPTION_MESSAGE_FORMAT = "XMSCMQ0008";  // Message data is not in correct format for data item
        public const String MQXMS_EXCEPTION_MSG_CREATE_ERROR = "XMSCMQ1000";  // Unable to create %s message
        public const String PROPERTY_VALIDATION = "XMSCMQ0004";  // The specified property %s has an invalid value of %s
        public const String UNKNOWN_DEST_PROPERTY_SET = "XMSCMQ0007";  // Cannot complete the operation because the queue or topic is unknown WM only
        public const String WMQ_NMQICALL_FAILED = "XMSCMQ0001";  // CMQI call failed convert to this
    }
}
