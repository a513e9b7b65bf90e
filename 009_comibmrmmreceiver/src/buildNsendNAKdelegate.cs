/*
 * Delegate type that takes a stream, an Int32, a uint array and a BufferAccess, and returns bool.
 */
using System;

namespace com_ibm_rmm_receiver
{
    delegate bool buildNsendNAKdelegate(rmmRStream pst, Int32 n, uint[] sqn_list,BufferAccess ba);
}
