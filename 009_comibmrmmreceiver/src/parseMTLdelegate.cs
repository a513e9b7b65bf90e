/*
 * Delegate type that takes a topic, a stream, packet bytes and a BufferAccess, and returns
 * nothing.
 */
namespace com_ibm_rmm_receiver
{
    delegate void parseMTLdelegate(rmmRTopic ptp, rmmRStream pst, byte[] packet, BufferAccess ba);
}
