namespace IBM.WMQ.WCF {
    using System.Runtime.Serialization;
    


[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="WmqMessageFlags", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
public enum WmqMessageFlags : int {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMF_SEGMENTATION_INHIBITED = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMF_SEGMENTATION_ALLOWED = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMF_MSG_IN_GROUP = 8,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMF_LAST_MSG_IN_GROUP = 16,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMF_SEGMENT = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMF_LAST_SEGMENT = 4,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMF_NONE = 0,
}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WmqPutApplicationType", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
    public enum WmqPutApplicationType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_UNKNOWN = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_NO_CONTEXT = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_CICS = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_MVS = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_OS390 = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_ZOS = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_IMS = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_OS2 = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_DOS = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_AIX = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_UNIX = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_QMGR = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_OS400 = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_WINDOWS = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_CICS_VSE = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_WINDOWS_NT = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_VMS = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_GUARDIAN = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_NSK = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_VOS = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_OPEN_TP1 = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_VM = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_IMS_BRIDGE = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_XCF = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_CICS_BRIDGE = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_NOTES_AGENT = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_TPF = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_USER = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_BROKER = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_QMGR_PUBLISH = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_JAVA = 28,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_DQM = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_CHANNEL_INITIATOR = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_WLM = 31,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_BATCH = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_RRS_BATCH = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_SIB = 34,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_SYSTEM_EXTENSION = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_DEFAULT = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_USER_FIRST = 65536,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQAT_USER_LAST = 999999999,
    }

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="WmqMessageFormat", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
public enum WmqMessageFormat : int {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_NONE = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_ADMIN = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_CHANNEL_COMPLETED = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_CICS = 3,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_COMMAND_1 = 4,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_COMMAND_2 = 5,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_DEAD_LETTER_HEADER = 6,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_DIST_HEADER = 7,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_EMBEDDED_PCF = 8,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_EVENT = 9,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_IMS = 10,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_IMS_VAR_STRING = 11,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_MD_EXTENSION = 12,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_PCF = 13,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_REF_MSG_HEADER = 14,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_RF_HEADER_1 = 15,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_RF_HEADER_2 = 16,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_STRING = 17,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_TRIGGER = 18,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_WORK_INFO_HEADER = 19,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFMT_XMIT_Q_HEADER = 20,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="WmqMessageType", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
public enum WmqMessageType : int {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_NONE = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_REQUEST = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_REPLY = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_DATAGRAM = 8,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_REPORT = 4,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_MQE_FIELDS_FROM_MQE = 112,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_MQE_FIELDS = 113,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_SYSTEM_LAST = 65535,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_APPL_FIRST = 65536,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQMT_APPL_LAST = 999999999,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="WmqFeedback", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
public enum WmqFeedback : int {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_NONE = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_SYSTEM_FIRST = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_QUIT = 256,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_EXPIRATION = 258,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_COA = 259,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_COD = 260,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CHANNEL_COMPLETED = 262,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CHANNEL_FAIL_RETRY = 263,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CHANNEL_FAIL = 264,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_APPL_CANNOT_BE_STARTED = 265,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_TM_ERROR = 266,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_APPL_TYPE_ERROR = 267,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_STOPPED_BY_MSG_EXIT = 268,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_ACTIVITY = 269,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_XMIT_Q_MSG_ERROR = 271,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_PAN = 275,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_NAN = 276,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_STOPPED_BY_CHAD_EXIT = 277,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_STOPPED_BY_PUBSUB_EXIT = 279,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_NOT_A_REPOSITORY_MSG = 280,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_BIND_OPEN_CLUSRCVR_DEL = 281,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_MAX_ACTIVITIES = 282,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_NOT_FORWARDED = 283,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_NOT_DELIVERED = 284,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_UNSUPPORTED_FORWARDING = 285,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_UNSUPPORTED_DELIVERY = 286,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_DATA_LENGTH_ZERO = 291,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_DATA_LENGTH_NEGATIVE = 292,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_DATA_LENGTH_TOO_BIG = 293,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_BUFFER_OVERFLOW = 294,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_LENGTH_OFF_BY_ONE = 295,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_IIH_ERROR = 296,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_NOT_AUTHORIZED_FOR_IMS = 298,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_IMS_ERROR = 300,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_IMS_FIRST = 301,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_IMS_LAST = 399,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_INTERNAL_ERROR = 401,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_NOT_AUTHORIZED = 402,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_BRIDGE_FAILURE = 403,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_CORREL_ID_ERROR = 404,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_CCSID_ERROR = 405,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_ENCODING_ERROR = 406,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_CIH_ERROR = 407,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_UOW_ERROR = 408,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_COMMAREA_ERROR = 409,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_APPL_NOT_STARTED = 410,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_APPL_ABENDED = 411,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_DLQ_ERROR = 412,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_CICS_UOW_BACKED_OUT = 413,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_PUBLICATIONS_ON_REQUEST = 501,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_SUBSCRIBER_IS_PUBLISHER = 502,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_MSG_SCOPE_MISMATCH = 503,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_SELECTOR_MISMATCH = 504,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_SYSTEM_LAST = 65535,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_APPL_FIRST = 65536,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQFB_APPL_LAST = 999999999,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="WmqPersistence", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
public enum WmqPersistence : int {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQPER_NOT_PERSISTENT = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQPER_PERSISTENT = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    MQPER_PERSISTENCE_AS_Q_DEF = 2,
}
}
