/*
 * Byte offsets of a 14-byte header. srcAddr spans 8 bytes, from offset 4 up to srcPort at 12,
 * which takes the last 2.
 */
namespace com_ibm_rmm_receiver
{
        // rmm message header
    public struct rmmHeader
    {
        public const int PackOff  = 0;
        public const int PackLen  = 2;
        public const int srcAddr  = 4;
        public const int srcPort  = 12;
        public const int sizeOf   = 14;
    }
}
