using System;

namespace com_ibm_rmm_receiver
{
// interface provided by objects that wish to receive interesting events
// occuring in rmm
    public interface LogEventListener
    {
        /// <summary>
        /// Receives a log event: a message key, its arguments and an exception that may be absent.
        /// </summary>
        void onLogEvent(Int32 msg_key,
                                object[] msg_params,
                                Exception ex,
                                string module);
        /// <summary>
        /// Receives a debug event; the caller object stands in place of an exception.
        /// </summary>
        void onDebugEvent(Int32 msg_key,
                                  object[] msg_params,
                                  object caller,
                                  string module);                                  
    }
}
