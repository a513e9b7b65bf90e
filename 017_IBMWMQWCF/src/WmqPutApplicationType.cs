namespace IBM.WMQ.WCF
{
    /// <summary>
    /// WMQ Put application type.
    /// This is specified in the MQ message descriptor.
    /// Values are given by the properties with the prefix 
    /// 'MQAT_'.
    /// </summary>
    public enum WmqPutApplicationType
    {
        /// <summary>
        /// Unknown (MQAT_UNKNOWN).
        /// </summary>
        MQAT_UNKNOWN = -1 ,

        /// <summary>
        /// Application did not supply context (MQAT_NO_CONTEXT).
        /// </summary>
        MQAT_NO_CONTEXT = 0 ,

        /// <summary>
        /// MQAT_CICS
        /// </summary>
        MQAT_CICS = 1 ,

        /// <summary>
        /// MQAT_MVS
        /// </summary>
        MQAT_MVS = 2 ,

        /// <summary>
        /// MQAT_OS390
        /// </summary>
        MQAT_OS390 = 2 ,

        /// <summary>
        /// MQAT_ZOS
        /// </summary>
        MQAT_ZOS = 2 ,

        /// <summary>
        /// MQAT_IMS
        /// </summary>
        MQAT_IMS = 3 ,

        /// <summary>
        /// MQAT_OS2
        /// </summary>
        MQAT_OS2 = 4 ,

        /// <summary>
        /// MQAT_DOS
        /// </summary>
        MQAT_DOS = 5 ,

        /// <summary>
        /// MQAT_AIX
        /// </summary>
        MQAT_AIX = 6 ,

        /// <summary>
        /// MQAT_UNIX
        /// </summary>
        MQAT_UNIX = 6 ,

        /// <summary>
        /// MQAT_QMGR
        /// </summary>
        MQAT_QMGR = 7 ,

        /// <summary>
        /// MQAT_OS400
        /// </summary>
        MQAT_OS400 = 8 ,

        /// <summary>
        /// MQAT_WINDOWS
        /// </summary>
        MQAT_WINDOWS = 9 ,

        /// <summary>
        /// MQAT_CICS_VSE
        /// </summary>
        MQAT_CICS_VSE = 10 ,

        /// <summary>
        /// MQAT_WINDOWS_NT
        /// </summary>
        MQAT_WINDOWS_NT = 11 ,

        /// <summary>
        /// MQAT_VMS
        /// </summary>
        MQAT_VMS = 12 ,

        /// <summary>
        /// MQAT_GUARDIAN
        /// </summary>
        MQAT_GUARDIAN = 13 ,

        /// <summary>
        /// MQAT_NSK
        /// </summary>
        MQAT_NSK = 13 ,

        /// <summary>
        /// MQAT_VOS
        /// </summary>
        MQAT_VOS = 14 ,

        /// <summary>
        /// MQAT_OPEN_TP1
        /// </summary>
        MQAT_OPEN_TP1 = 15 ,

        /// <summary>
        /// MQAT_VM
        /// </summary>
        MQAT_VM = 18 ,

        /// <summary>
        /// MQAT_IMS_BRIDGE
        /// </summary>
        MQAT_IMS_BRIDGE = 19 ,

        /// <summary>
        /// MQAT_XCF
        /// </summary>
        MQAT_XCF = 20 ,

        /// <summary>
        /// MQAT_CICS_BRIDGE
        /// </summary>
        MQAT_CICS_BRIDGE = 21 ,

        /// <summary>
        /// MQAT_NOTES_AGENT
        /// </summary>
        MQAT_NOTES_AGENT = 22 ,

        /// <summary>
        /// MQAT_TPF
        /// </summary>
        MQAT_TPF = 23 ,

        /// <summary>
        /// MQAT_USER
        /// </summary> 
        MQAT_USER = 25,

        /// <summary>
        /// MQAT_BROKER.
        /// </summary>
        MQAT_BROKER = 26,

        /// <summary>
        /// MQAT_QMGR_PUBLISH.
        /// </summary>
        MQAT_QMGR_PUBLISH = 26,

        /// <summary>
        /// MQAT_JAVA.
        /// </summary>
        MQAT_JAVA = 28,

        /// <summary>
        /// MQAT_DQM.
        /// </summary>
        MQAT_DQM = 29 ,

        /// <summary>
        /// MQAT_CHANNEL_INITIATOR.
        /// </summary>
        MQAT_CHANNEL_INITIATOR = 30 ,

        /// <summary>
        /// MQAT_WLM.
        /// </summary>
        MQAT_WLM = 31 ,

        /// <summary>
        /// MQAT_BATCH.
        /// </summary>
        MQAT_BATCH = 32 ,

        /// <summary>
        /// MQAT_RRS_BATCH:.
        /// </summary>
        MQAT_RRS_BATCH = 33 ,

        /// <summary>
        /// MQAT_SIB:.
        /// </summary>
        MQAT_SIB = 34 ,

        /// <summary>
        /// MQAT_SYSTEM_EXTENSION.
        /// </summary>
        MQAT_SYSTEM_EXTENSION = 35 ,

        /// <summary>
        /// MQAT_DEFAULT.
        /// </summary>
        MQAT_DEFAULT = 11 ,

        /// <summary>
        /// MQAT_USER_FIRST.
        /// </summary>
        MQAT_USER_FIRST = 65536 ,

        /// <summary>
        /// MQAT_USER_LAST.
        /// </summary>
        MQAT_USER_LAST = 999999999 ,
    }
}
