/*
 * Defines named integer codes in four groups: transport protocol choices, event types, internal
 * log message codes and debug print codes. Every member is a compile-time constant, so C# copies
 * its literal value into each place that uses it. Changing a value therefore means rebuilding
 * every assembly that reads it. Each group is numbered on its own, and some values repeat across
 * groups.
 */
using System;

namespace com_ibm_rmm_receiver
{
    /// <summary>
    /// A struct holding only const members carries no instance data; callers read the values
    /// through the type name, as in ApiConstants.RMM_NEW_SOURCE.
    /// </summary>
    public struct ApiConstants {

        //////////////////////////////////////////////////////////////////////
        //  Protocol type:
        //////////////////////////////////////////////////////////////////////
        public const int RMM_PGM_IP  = 0x0000;  // PGM over IP
        public const int RMM_PGM_UDP = 0x0001;  // PGM over UDP
        public const int RMM_PTP_UDP = 0x0002;  // Raw RMMP over UDP 

        //////////////////////////////////////////////////////////////////////
        //  Event Type constants
        //////////////////////////////////////////////////////////////////////

        public const int RMM_PACKET_LOSS          =  1;
        public const int RMM_HEARTBEAT_TIMEOUT    =  2;
        public const int RMM_VERSION_CONFLICT     =  3;
        public const int RMM_RELIABILITY          =  4;
        public const int RMM_CLOSED_TRANS         =  5;
        public const int RMM_CLOSED_REC           =  6;
        public const int RMM_ADDRESS_CHANGED      =  7;
        public const int RMM_DATA_PORT_CHANGED    =  8;
        /// <summary>
        /// Event numbering skips 9, so no event constant has that value; 10 follows 8 directly.
        /// </summary>
        public const int RMM_NEW_SOURCE           = 10;
        public const int RMM_SUSPEND_REC          = 11;
        public const int RMM_SUSPEND_NACK         = 12;
        public const int RMM_RESUME_REC           = 13;
        public const int RMM_RESUME_DATA          = 14;
        public const int RMM_CONTROL_OPTION       = 15;
        public const int RMM_REPORT_RECEIVED      = 16;

        //////////////////////////////////////////////////////////////////////
        //  RMM internal Log messages codes:
        //////////////////////////////////////////////////////////////////////

        public const int RMM_L_I_START_SERVICE           =  0;
        /// <summary>
        /// Log codes run from 0 to 17 without gaps and reuse values from the event group: 1 is both
        /// RMM_L_I_STOP_SERVICE and RMM_PACKET_LOSS. A bare number only has meaning together with
        /// the group it belongs to.
        /// </summary>
        public const int RMM_L_I_STOP_SERVICE            =  1;
        public const int RMM_L_E_FILE_NOT_FOUND          =  2;
        public const int RMM_L_E_CONFIG_ENTRY            =  3;
        public const int RMM_L_E_BAD_PARAMETER           =  4;
        public const int RMM_L_E_GENERAL_ERROR           =  5;
        public const int RMM_L_W_GENERAL_WARNING         =  6;
        public const int RMM_L_I_GENERAL_INFO            =  7;
        public const int RMM_L_I_NACK                    =  8;
        public const int RMM_L_I_BUFFER_CLEAN            =  9;
        public const int RMM_L_E_SOCKET_CREATE           = 10;
        public const int RMM_L_E_MCAST_INTERF            = 11;
        public const int RMM_L_E_INTERRUPT               = 12;
        public const int RMM_L_E_TTL                     = 13;
        public const int RMM_L_I_CONTROL_DATA_RECEIVED   = 14;
        public const int RMM_L_E_BAD_CONTROL_DATA        = 15;
        public const int RMM_L_E_BAD_CONTROL_DATA_CREATION = 16;
        public const int RMM_L_E_MEMORY_ALLOCATION_ERROR = 17;

        //////////////////////////////////////////////////////////////////////
        //  RMM internal Debug print messages codes:
        //////////////////////////////////////////////////////////////////////

        public const int RMM_D_GENERAL                 = 97;
        /// <summary>
        /// Debug codes 97 to 99 lie above the 0 to 17 log range and the 1 to 16 event range, so
        /// none equals any log or event code.
        /// </summary>
        public const int RMM_D_METHOD_ENTRY            = 98;
        public const int RMM_D_METHOD_EXIT             = 99;
    }
}
