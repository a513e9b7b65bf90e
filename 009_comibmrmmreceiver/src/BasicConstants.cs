/*
 * Collects the receiver's limits, status codes, NAK state values, config file names and
 * reliability levels as const fields. C# inlines these at each use, so an assembly built against
 * an old value keeps that value until it is rebuilt.
 */
using System;

namespace com_ibm_rmm_receiver
{
    public struct BasicConstants
    {
        public const Int32 MAX_INSTANCES = 100;
        public const Int32 MAX_TOPICS = 100;
        public const Int32 MAX_STREAMS = 100;
        public const Int32 MAX_THREADS = 100;
        public const Int32 MAX_SQN_PER_NAK = 63;
        public const Int32 MAX_MC_GROUPS = 1024;
        public const Int32 LINE_SIZE = 256;
        public const Int32 LOG_MSG_SIZE = 256;
        public const Int32 GROUP_SIZE = 32;
        public const Int32 MAX_TOPIC_SIZE = 250;
        public const Int32 MAX_NAK_LENGTH = 8192;
        /// <summary>
        /// The value 10^9 fits in Int32, but multiplying it by more than 2 seconds overflows unless
        /// it is widened to Int64 first.
        /// </summary>
        public const Int32 NANO_PER_SEC = 1000000000;
        public const Int32 RMM_SUCCESS = 0;
        public const Int32 RMM_FAILURE = -1;
        /// <summary>
        /// The four NAK states are -1, 0, 1 and 2, and they must stay distinct.
        /// </summary>
        public const Int32 NAK_DEAD_STATE = -1;
        public const Int32 NAK_BACK_OFF_STATE = 0;
        public const Int32 NAK_WAIT_NCF_STATE = 1;
        public const Int32 NAK_WAIT_DATA_STATE = 2;
        public const string J_CONFIG_FILE = "receiver.config";
        public const string R_CONFIG_FILE = "rmmRbasic.cfg";
        public const string A_CONFIG_FILE = "rmmRadvanced.cfg";
        public const Int32 RMM_UNRELIABLE = 0;
        public const Int32 RMM_RELIABLE_NOT_ORDERED = 1;
        public const Int32 RMM_RELIABLE_ORDERED = 2;
    }
}
