using System;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// MQ message feedback field.
    /// Values are given by properties with the prefix 'MQFB_'
    /// </summary>
    public enum WmqFeedback
    {
        /// <summary>
        /// No feedback provided (MQFB_NONE)
        /// </summary>
        MQFB_NONE = 0,

        /// <summary>
        /// Lowest value for system-generated feedback (MQFB_SYSTEM_FIRST)
        /// </summary>
        MQFB_SYSTEM_FIRST = 1,
        /// <summary>
        /// Message ended by MQCLOSE (MQFB_QUIT)
        /// </summary>
        MQFB_QUIT = 256,
        /// <summary>
        /// Message was discarded due to expiry (MQFB_EXPIRATION)
        /// </summary>
        MQFB_EXPIRATION = 258,
        /// <summary>
        /// Confirm-on-arrival (MQFB_COA)
        /// </summary>
        MQFB_COA = 259,
        /// <summary>
        /// Confirm-on-delivery (MQFB_COD)
        /// </summary>
        MQFB_COD = 260,
        /// <summary>
        /// Channel competed successfully (MQFB_CHANNEL_COMPLETED)
        /// </summary>
        MQFB_CHANNEL_COMPLETED = 262,
        /// <summary>
        /// Channel shut down, retry count exceeded (MQFB_CHANNEL_FAIL_RETRY)
        /// </summary>
        MQFB_CHANNEL_FAIL_RETRY = 263,
        /// <summary>
        /// Channel shut down (MQFB_CHANNEL_FAIL)
        /// </summary>
        MQFB_CHANNEL_FAIL = 264,
        /// <summary>
        /// Application cannot be started (MQFB_APPL_CANNOT_BE_STARTED)
        /// </summary>
        MQFB_APPL_CANNOT_BE_STARTED = 265,
        /// <summary>
        /// Trigger message is faulty (MQFB_TM_ERROR)
        /// </summary>
        MQFB_TM_ERROR = 266,
        /// <summary>
        /// Application type in message descriptor is not valid (MQFB_APPL_TYPE_ERROR)
        /// </summary>
        MQFB_APPL_TYPE_ERROR = 267,
        /// <summary>
        /// Message stopped by message exit (MQFB_STOPPED_BY_MSG_EXIT)
        /// </summary>
        MQFB_STOPPED_BY_MSG_EXIT = 268,
        /// <summary>
        /// Activity report (MQFB_ACTIVITY)
        /// </summary>
        MQFB_ACTIVITY = 269,
        /// <summary>
        /// Transmission queue data does not match with Exit (MQFB_XMIT_Q_MSG_ERROR)
        /// </summary>
        MQFB_XMIT_Q_MSG_ERROR = 271,
        /// <summary>
        /// Previous activity report (MQFB_PAN)
        /// </summary>
        MQFB_PAN = 275,
        /// <summary>
        /// Next activity report (MQFB_NAN)
        /// </summary>
        MQFB_NAN = 276,
        /// <summary>
        /// Stopped by cluster or auto-definition exit (MQFB_STOPPED_BY_CHAD_EXIT)
        /// </summary>
        MQFB_STOPPED_BY_CHAD_EXIT = 277,
        /// <summary>
        /// Stopped by publish-subscribe 
        /// </summary>
        MQFB_STOPPED_BY_PUBSUB_EXIT = 279,

        /// <summary>
        /// Values here sit inside the system range from MQFB_SYSTEM_FIRST to MQFB_SYSTEM_LAST.
        /// </summary>
        MQFB_NOT_A_REPOSITORY_MSG = 280,

        MQFB_BIND_OPEN_CLUSRCVR_DEL = 281,

        MQFB_MAX_ACTIVITIES = 282,

        MQFB_NOT_FORWARDED = 283,

        MQFB_NOT_DELIVERED = 284,

        MQFB_UNSUPPORTED_FORWARDING = 285,

        MQFB_UNSUPPORTED_DELIVERY = 286,
        /// <summary>
        /// Datalength zero not allowed (MQFB_DATA_LENGTH_ZERO)
        /// </summary>
        MQFB_DATA_LENGTH_ZERO = 291,
        /// <summary>
        /// Datalength negative (MQFB_DATA_LENGTH_NEGATIVE)
        /// </summary>
        MQFB_DATA_LENGTH_NEGATIVE = 292,
        /// <summary>
        /// Datalength too big (MQFB_DATA_LENGTH_TOO_BIG)
        /// </summary>
        MQFB_DATA_LENGTH_TOO_BIG = 293,
        /// <summary>
        /// Buffer overflow (MQFB_BUFFER_OVERFLOW)
        /// </summary>
        MQFB_BUFFER_OVERFLOW = 294,
        /// <summary>
        /// Length off by one (MQFB_LENGTH_OFF_BY_ONE)
        /// </summary>
        MQFB_LENGTH_OFF_BY_ONE = 295,
        /// <summary>
        /// IIH error (MQFB_IIH_ERROR)
        /// </summary>
        MQFB_IIH_ERROR = 296,
        /// <summary>
        /// Not authorized for IMS (MQFB_NOT_AUTHORIZED_FOR_IMS)
        /// </summary>
        MQFB_NOT_AUTHORIZED_FOR_IMS = 298,

        /// <summary>
        /// MQFB_IMS_FIRST to MQFB_IMS_LAST form a range of 99 values reserved for IMS feedback, not
        /// single codes.
        /// </summary>
        MQFB_IMS_ERROR = 300,

        MQFB_IMS_FIRST = 301,

        MQFB_IMS_LAST = 399,

        /// <summary>
        /// Values 401 to 413 are CICS feedback codes.
        /// </summary>
        MQFB_CICS_INTERNAL_ERROR = 401,

        MQFB_CICS_NOT_AUTHORIZED = 402,

        MQFB_CICS_BRIDGE_FAILURE = 403,

        MQFB_CICS_CORREL_ID_ERROR = 404,

        MQFB_CICS_CCSID_ERROR = 405,

        MQFB_CICS_ENCODING_ERROR = 406,

        MQFB_CICS_CIH_ERROR = 407,

        MQFB_CICS_UOW_ERROR = 408,

        MQFB_CICS_COMMAREA_ERROR = 409,

        MQFB_CICS_APPL_NOT_STARTED = 410,

        MQFB_CICS_APPL_ABENDED = 411,

        MQFB_CICS_DLQ_ERROR = 412,

        MQFB_CICS_UOW_BACKED_OUT = 413,

        /// <summary>
        /// Values 501 to 504 are publish/subscribe feedback codes.
        /// </summary>
        MQFB_PUBLICATIONS_ON_REQUEST = 501,

        MQFB_SUBSCRIBER_IS_PUBLISHER = 502,

        MQFB_MSG_SCOPE_MISMATCH = 503,

        MQFB_SELECTOR_MISMATCH = 504,

        /// <summary>
        /// 65535 is the top of the system range; application codes start at the next value, 65536.
        /// </summary>
        MQFB_SYSTEM_LAST = 65535,

        MQFB_APPL_FIRST = 65536,

        /// <summary>
        /// Application feedback runs from 65536 up to 999999999 inclusive.
        /// </summary>
        MQFB_APPL_LAST = 999999999,
    }
}
