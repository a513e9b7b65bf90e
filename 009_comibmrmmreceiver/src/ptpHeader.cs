namespace com_ibm_rmm_receiver
{
    public struct ptpHeader
    {
        /// <summary>
        /// PTP header; ipAddress is 4 bytes, so the NACK port starts at 8.
        /// </summary>
        public const int version = 0; // 1
        public const int type = 1; // 1
        public const int shortID = 2; // 2
        public const int ipAddress = 4; // IP address of the NACK packets source
        public const int nackPort = 8; // port for NACK packets
        public const int sizeOf = 10; // for the packet header
    }
}
