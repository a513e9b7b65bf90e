/*
 * Logger callback type that takes a message key, an argument count, strings, a caller and a
 * StreamWriter.
 */
using System;
using System.IO;

namespace com_ibm_rmm_receiver
{
    delegate void rmmLoggerCB(Int32 msg_key, Int32 nargs, string[] msgs, string caller, StreamWriter sw);
}
