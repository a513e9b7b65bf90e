using System;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// MQ Message format field.
    /// Values are given by properties with the prefix 'MQFMT_'.
    /// These value are character strings, and some of them support NLSes
    /// (see the MQ WMQ manual for more information).
    /// </summary>
    public enum WmqMessageFormat {

        /// <summary>
        /// No special message format (MQFMT_NONE). 
        /// </summary>
        [PropertyValue("        ")]
        MQFMT_NONE,

        /// <summary>
        /// Administration command message (MQFMT_ADMIN). 
        /// </summary>
        [PropertyValue("MQADMIN ")]
        MQFMT_ADMIN ,

        /// <summary>
        /// Channel completed message (MQFMT_CHANNEL_COMPLETED).
        /// </summary>
        [PropertyValue("MQCHCOM ")]
        MQFMT_CHANNEL_COMPLETED ,

        /// <summary>
        /// CICS information header (MQFMT_CICS).
        /// </summary>
        [PropertyValue("MQCICS ")]
        MQFMT_CICS ,

        /// <summary>
        /// Type 1 programmable command format (MQFMT_COMMAND_1).
        /// </summary>
        [PropertyValue("MQCMD1 ")]
        MQFMT_COMMAND_1 ,

        /// <summary>
        /// Type 2 programmable command format (MQFMT_COMMAND_2).
        /// </summary>
        [PropertyValue("MQCMD2 ")]
        MQFMT_COMMAND_2 ,

        /// <summary>
        /// Dead letter header (MQFMT_DEAD_LETTER_HEADER).
        /// </summary>
        [PropertyValue("MQDEAD ")]
        MQFMT_DEAD_LETTER_HEADER ,

        /// <summary>
        /// Distributed queuing message header (MQFMT_DIST_HEADER).
        /// </summary>
        [PropertyValue("MQHDIST ")]
        MQFMT_DIST_HEADER ,

        /// <summary>
        ///  Programmable command format (MQFMT_EMBEDDED_PCF). 
        /// </summary>
        [PropertyValue("MQHEPCF ")]
        MQFMT_EMBEDDED_PCF ,

        /// <summary>
        /// Event message (MQFMT_EVENT).
        /// </summary>
        [PropertyValue("MQEVENT ")]
        MQFMT_EVENT ,

        /// <summary>
        /// IMS information (MQFMT_IMS).
        /// </summary>
        [PropertyValue("MQIMS ")]
        MQFMT_IMS ,

        /// <summary>
        /// Single segment message (MQFMT_IMS_VAR_STRING).
        /// </summary>
        [PropertyValue("MQIMSVS ")]
        MQFMT_IMS_VAR_STRING ,

        /// <summary>
        /// Message descriptor extension (MQFMT_MD_EXTENSION).
        /// </summary>
        [PropertyValue("MQHMDE ")]
        MQFMT_MD_EXTENSION ,

        /// <summary>
        /// Message in programmable command format (MQFMT_PCF).
        /// </summary>
        [PropertyValue("MQPCF ")]
        MQFMT_PCF ,

        /// <summary>
        /// Reference message header (MQFMT_REF_MSG_HEADER).
        /// </summary>
        [PropertyValue("MQHREF ")]
        MQFMT_REF_MSG_HEADER ,

        /// <summary>
        /// Message descriptor extension (MQFMT_RF_HEADER_1).
        /// </summary>
        [PropertyValue("MQHRF ")]
        MQFMT_RF_HEADER_1 ,

        /// <summary>
        /// Message descriptor extension (MQFMT_RF_HEADER_2).
        /// </summary>
        [PropertyValue("MQHRF2 ")]
        MQFMT_RF_HEADER_2 ,

        /// <summary>
        /// Message consists entirely of characters (MQFMT_STRING).
        /// </summary>
        [PropertyValue("MQSTR ")]
        MQFMT_STRING ,


        /// <summary>
        /// Trigger message (MQFMT_TRIGGER).
        /// </summary>
        [PropertyValue("MQTRIG ")]
        MQFMT_TRIGGER ,

        /// <summary>
        /// Work information header (MQFMT_WORK_INFO_HEADER).
        /// </summary>
        [PropertyValue("MQHWIH ")]
        MQFMT_WORK_INFO_HEADER ,

        /// <summary>
        /// Transmission queue message (MQFMT_XMIT_Q_HEADER).
        /// </summary>
        [PropertyValue("MQXMIT ")]
        MQFMT_XMIT_Q_HEADER ,

    }
}
