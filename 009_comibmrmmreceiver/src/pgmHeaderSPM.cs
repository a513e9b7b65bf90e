/*
 * Byte offsets of the SPM header fields. Bytes 0 to 15 repeat the common header, and the
 * SPM-specific fields start at 16.
 */
namespace com_ibm_rmm_receiver
{
    // PGM message headers
    public struct pgmHeaderSPM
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
        /// The three sequence fields sit at 16, 20 and 24, so each spans 4 bytes.
        /// </summary>
        public const int spm_sqn = 16;
        public const int trailing_sqn = 20;
        public const int leading_sqn = 24;
        public const int nla_afi = 28;
        public const int reserved = 30;
        public const int path_nla = 32;
        /// <summary>
        /// 36 is path_nla at offset 32 plus 4 bytes.
        /// </summary>
        public const int sizeOf = 36;
    }
}
