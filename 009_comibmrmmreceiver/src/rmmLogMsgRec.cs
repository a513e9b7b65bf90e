namespace com_ibm_rmm_receiver
{
    /// <summary>
    /// Message table for logging, with one array entry per message key.
    /// </summary>
    struct rmmLogMsgRec
    {
        internal int[] type;
        internal int[] severity; // for error messages, not used for debug messages
        internal int[] nargs;
        internal string[] msg;
        /// <summary>
        /// Number of entries used in svMsgs.
        /// </summary>
        internal int nsvM;      // number of instance specific messages
        internal string[] svMsgs; // Instance specific message for each instance
    };
}
