/*
 * Byte codes pairing input and output for unicast, pub/sub, anycast and durable protocols; Unknown
 * is zero.
 */
namespace IBM.XMS.Formats.MFP
{
    public enum ProtocolType: byte {
        Unknown = 0,
        UniCastInput = 0x01,
        UniCastOutput = 0x02,
        PubSubInput = 0x03,
        PubSubOutput = 0x04,
        AnyCastInput = 0x05,
        AnyCastOutput = 0x06,
        DurableInput = 0x07,
        DurableOutput = 0x08
    }
}
