using System;
using System.Collections;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Implementation class for IQueueConnection.
    /// </summary>
    class QueueConnection : Connection, IQueueConnection
    {

        /// <summary>
        /// Private trace class
        /// </summary>
        private static readonly Util.TraceComponent tc = Util.Tr.Register(typeof(QueueConnection),
                                                                          "XmsExternal",
                                                                          "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        ///    Create a QueueConnection object
        /// </summary>
        internal QueueConnection(IBM.XMS.Core.ISICoreConnection coreConnection,
                                 IDictionary passThruProps)
          : base(coreConnection, passThruProps)
        {
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "ctor(IDictionary)");
            }
            if (tc.EntryEnabled)
            {
                Util.Tr.Exit(tc, "ctor(IDictionary)");
            }
        } // End QueueConnection()

        /// <summary>
        /// Create a QueueSession
        /// </summary>
        /// <param name="transacted">
        /// <b>true</b> if the session is transacted; <b>false</b> otherwise
        /// </param>
        /// <param name="acknowledgeMode">
        /// Value indicating how the message is to be acknowledged
        /// </param>
        /// <returns>IQueueSession</returns>
        /// <exception cref="XMSException"/>
        public IQueueSession CreateQueueSession(bool transacted,
                                                AcknowledgeMode acknowledgeMode)
        {
            try
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "CreateQueueSession()");
                }
                if (tc.DebugEnabled)
                {
                    string values = "Params: transacted = " +
                                    transacted +
                                    ", acknowledgeMode = " +
                                    acknowledgeMode;
                    Util.Tr.Debug(tc, "CreateQueueSession(): " + values);
                }

                // The cast assumes that CreateSession builds its object through InstantiateSession
                // below, which always returns a QueueSession.
                IQueueSession rc = (QueueSession)CreateSession(transacted,
                                                                       acknowledgeMode);

                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc,
                                  "CreateQueueSession: returns IQueueSession : " +
                                  rc);
                }

                return rc;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    // The exit trace names CreateTopicSession, so its entry and exit trace lines
                    // do not match.
                    Util.Tr.Exit(tc, "CreateTopicSession()");
                }
            }
        } // End CreateQueueSession

        /// <summary>
        /// Create a QueueSession using the specified core connection.
        /// </summary>
        /// <param name="coreConnection">
        /// ISICoreConnection interface which provides
        /// all the core connection functionalit
        /// </param>
        /// <param name="transacted">
        /// true if the session is transacted; false otherwise
        /// </param>
        /// <param name="ackMode">
        /// Value indicating how the message is to be acknowledged
        /// </param>
        /// <returns>QueueSession</returns>
        protected override Session InstantiateSession(bool transacted,
                                                      AcknowledgeMode ackMode,
                                                      IBM.XMS.Core.ISICoreConnection coreConnection)
        {
            try
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "InstantiateSession()");
                }

                if (tc.DebugEnabled)
                {
                    String sParms =
                      "Params: transacted = " + transacted +
                      "\nackMode = " + ackMode.ToString() +
                      "\ncoreConnection = " + coreConnection;
                    Util.Tr.Debug(tc, "InstantiateSession(): " + sParms);
                }
                // Passing this links the new session to this connection.
                QueueSession rc =
                  new QueueSession(transacted, ackMode, coreConnection, this);

                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc,
                                  "InstantiateSession(): return Session : " +
                                  rc);
                }
                return rc;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "InstantiateSession()");
                }
            }
        } // InstantiateSession
    } // End QueueConnection
}
