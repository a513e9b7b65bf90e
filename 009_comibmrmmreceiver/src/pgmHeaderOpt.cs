namespace com_ibm_rmm_receiver
{
    // PGM message headers
    public struct pgmHeaderOpt
    {
        /// <summary>
        /// Offsets inside a single option header; option_len is one byte, so one option is at most
        /// 255 bytes.
        /// </summary>
        public const int option_type = 0; // 1 byte
        public const int option_len = 1; // 1 byte
        public const int option_other = 2; // 2 bytes
        public const int sizeOf = 4;
    }
}
