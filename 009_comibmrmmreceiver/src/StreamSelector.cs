/*
 * Interface whose acceptStream answers true or false for a stream, given its tag bytes and length,
 * its 64-bit id and its source address and port.
 */
using System;
using System.Net;

namespace com_ibm_rmm_receiver
{
    public interface StreamSelector
    {
        bool acceptStream(byte[] tag_buffer,
                                 Int32 tag_length,
                                 Int64 stream_id,
                                 IPAddress source_address,
                                 Int32 source_port);
    }
}
