namespace com_ibm_rmm_receiver
{
    // these are the fields for different types of ip header
    // these are the offset at which the field starts from the start of IP header
    public struct ipHeader
    {
        /// <summary>
        /// Offsets assume a 20-byte IPv4 header with no options; if the header length in ver_len is
        /// larger, the payload starts later than sizeOf.
        /// </summary>
        public const int ver_len = 0; // 1 byte
        public const int tos = 1; // 1 byte
        public const int total_len = 2; // 2 bytes
        public const int ident = 4; // 2 bytes
        public const int frags = 6; // 2 bytes
        public const int ttl = 8; // 1 byte
        /// <summary>
        /// Compared with IPPROTO_PGM to pick out PGM packets.
        /// </summary>
        public const int proto = 9; // 1 byte
        public const int checksum = 10; // 2 bytes
        public const int sourceIP = 12; //4 bytes
        public const int destIP = 16; // 4 bytes
        public const int sizeOf = 20;
    }
}
