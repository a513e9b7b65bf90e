/*
 * Byte offsets of the NAK header fields, counted from the header start. Bytes 0 to 15 repeat the
 * common header layout.
 */
namespace com_ibm_rmm_receiver
{
    public struct pgmHeaderNAK
    {
        public const int src_port = 0; // 2 bytes
        public const int dest_port = 2; // 2 bytes
        public const int type = 4; // 1 byte
        public const int options = 5; // 1 byte
        public const int checksum = 6; // 2 bytes
        public const int gsid_high = 8; // 4 bytes;
        public const int gsid_low = 12; // 2 bytes
        public const int tsdu_length = 14; // 2 bytes
        /// <summary>
        /// The NAK sequence number starts right after the 16-byte common part.
        /// </summary>
        public const int nak_sqn = 16; // 4 bytes
        public const int src_nla_afi = 20; // 2 bytes
        public const int reserved_1 = 22; // 2 bytes
        public const int src_nla = 24; // 4 bytes
        public const int mcast_nla_afi = 28; // 2 bytes
        public const int reserved_2 = 30; // 2 bytes
        public const int mcast_nla = 32; // 4 bytes
        /// <summary>
        /// 36 is mcast_nla at offset 32 plus its 4 bytes, which ends the last field.
        /// </summary>
        public const int sizeOf = 36;
    }
}
