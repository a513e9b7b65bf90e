using System;
using System.Net;

namespace com_ibm_rmm_receiver
{
    //global delegates
    delegate bool rmmAcceptStreamCB(byte[] tag_buffer, Int32 tag_length, Int64 stream_id, IPAddress source_address, Int32 source_port);
}
