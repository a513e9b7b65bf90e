namespace com_ibm_rmm_receiver
{
    // PGM message headers
    public struct pgmHeaderCommon
    {
        /// <summary>
        /// Offsets into the 16-byte PGM header that every packet type begins with.
        /// </summary>
        public const int src_port = 0; // 2 bytes
        public const int dest_port = 2; // 2 bytes
        public const int type = 4; // 1 byte
        public const int options = 5; // 1 byte
        public const int checksum = 6; // 2 bytes
        /// <summary>
        /// The global source id is 6 bytes, split into a 4-byte high part and a 2-byte low part.
        /// </summary>
        public const int gsid_high = 8; // 4 bytes;
        public const int gsid_low = 12; // 2 bytes
        public const int tsdu_length = 14; // 2 bytes
        public const int sizeOf = 16;
    }
}
