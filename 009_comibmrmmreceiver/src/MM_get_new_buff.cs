/*
 * Callback type that takes an Int32 size and returns an untyped buffer object.
 */
using System;

namespace com_ibm_rmm_receiver
{
    delegate object MM_get_new_buff(Int32 size);
}
