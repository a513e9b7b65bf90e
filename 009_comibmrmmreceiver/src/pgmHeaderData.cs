namespace com_ibm_rmm_receiver
{
    // PGM message headers
    public struct pgmHeaderData
    {
        /// <summary>
        /// Data header: the common 16 bytes, then the data and trailing sequence numbers.
        /// </summary>
        public const int src_port = 0; // 2 bytes
        public const int dest_port = 2; // 2 bytes
        public const int type = 4; // 1 byte
        public const int options = 5; // 1 byte
        public const int checksum = 6; // 2 bytes
        public const int gsid_high = 8; // 4 bytes;
        public const int gsid_low = 12; // 2 bytes
        public const int tsdu_length = 14; // 2 bytes
        public const int data_sqn = 16; // 4 bytes
        /// <summary>
        /// The trailing sequence number is the oldest one the source can still repair.
        /// </summary>
        public const int trailing_sqn = 20; // 4 bytes
        public const int sizeOf = 24;
    }
}
