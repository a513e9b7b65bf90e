/*
 * Holds the message and return codes and the display options used by the XA monitor, plus a helper
 * that shows one message through CommonServices with the default display option.
 */
using IBM.WMQ;
using static IBM.WMQ.CommonServices;

namespace IBM.WMQ.Nmqi
{
    internal class MQDotnetXAMonitorTools
    {
        // Message ids are defined with the original assembler message ID.
        public const uint xadmRC_USAGE = 0x00008384;
        public const uint xadmMsg_MONITOR_STARTED = 0x00008386;
        public const uint xadmMsg_MONITOR_ENDED = 0x00008387;

        public const uint xadmRC_MONITOR_ALREADY_RUNNING = 0x10008388;
        public const uint xadmRC_MISSING_CMD_LINE_OPT = 0x40008372;
        public const uint xadmRC_UNEXPECTED_CMD_LINE_OPT = 0x40008371;
        public const uint xadmRC_INVALID_CMD_LINE_OPT = 0x40008373;

        // Display options passed to the message display service
        public const uint xadmDisplay_DEFAULT = 0x00000020;
        public const uint xadmDisplay_BLANK = 0xF0000002;


        /// <summary>
        /// The message code and the default display option are passed on, but no insert value is.
        /// </summary>
        public static void DisplayMessage(uint type, string insert1)
        {
            CommonServices.DisplayMessage(null, type, xadmDisplay_DEFAULT);
        }
    }
}
