using System;

using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl {
    /// <summary>
    /// A connection listener. This is a implementation class for ISICoreConnectionListner interface and will be
    /// called from Core Connection.
    /// </summary>
    internal class ConnectionListener : ISICoreConnectionListener {
        // Standard set-up for a TraceComponent.
        private static readonly TraceComponent tc = Tr.Register(typeof(ConnectionListener),
                                                       "XmsExternal",
                                                       "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Every broker event is turned into an XMSException and handed to this connection's
        /// ReportException, so it must be set before any event arrives.
        /// </summary>
        private Connection connection_;

        // Create a new instance of the listener which will call members of the connection supplied, when events are received.
        public ConnectionListener(Connection connection) {
            this.connection_ = connection;
        }

        // Called when a message engine has entered quiesce mode.
        public void MeQuiescing(ISICoreConnection connection) {
            if (tc.EntryEnabled) {
                Tr.Entry(tc, "MeQuiescing()");
            }

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "MeQuiescing(): Params: " + (connection == null ? (string)null : connection.ToString()));
            }

            XMSException xe = (XMSException)XMSErrUtils.NewException(
                typeof(XMSException), "ME_QUIESCE_CWSIA0342",
                null,
                null,
                this,
                null,
                null);
            // The quiesce error carries no inserts, cause or probe id, and is reported without the
            // trace component, unlike the other three events.
            connection_.ReportException(xe);

            if (tc.EntryEnabled) {
                Tr.Exit(tc, "MeQuiescing()");
            }
        }

        // Called when enough time has elapsed after the message engine has quiesced.
        public void MeTerminated(ISICoreConnection connection) {
            if (tc.EntryEnabled) {
                Tr.Entry(tc, "MeTerminated()");
            }

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "MeTerminated(): Params:");
                Tr.Debug(tc, "MeTerminated(): connection = " + (connection == null ? (string)null : connection.ToString()));
            }

            // Termination follows quiescing, so a connection normally sees the ME_QUIESCE error
            // first and then this one.
            XMSException xe = (XMSException)XMSErrUtils.NewException(
                typeof(XMSException), "ME_TERMINATED_CWSIA0344",
                null,
                null,
                this,
                tc,
                null);
            connection_.ReportException(xe);

            if (tc.EntryEnabled) {
                Tr.Exit(tc, "MeTerminated()");
            }
        }

        // Called when a communications failure has occurred.
        // @param connection The connection reporting the comms failure.
        // @param exception The exception reported.
        public void CommsFailure(ISICoreConnection connection, SIConnectionLostException exception) {
            if (tc.EntryEnabled) {
                Tr.Entry(tc, "CommsFailure()");
            }

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "CommsFailure(): Params:");
                Tr.Debug(tc, "CommsFailure(): connection = " + (connection == null ? (string)null : connection.ToString()));
                Tr.Debug(tc, "CommsFailure(): exception = " + (exception == null ? (string)null : exception.ToString()));
            }

            // The lost-connection exception is passed both as the message insert and as the linked
            // cause, so it appears in the text and stays reachable from the XMSException.
            XMSException xe = (XMSException)XMSErrUtils.NewException(
                typeof(XMSException), "COMMS_FAILURE_CWSIA0343",
                new object[] { exception },
                (Exception)exception,
                this,
                tc,
                "XMS_IMPL_63");
            // The XMSException is reported, not thrown, so the core thread that raised the event
            // carries on.
            connection_.ReportException(xe);

            if (tc.EntryEnabled) {
                Tr.Exit(tc, "CommsFailure()");
            }
        }

        // Called when a comms failure occurs whilst trying to asynchronously deliver messages to a consumer.
        public void AsynchronousException(IConsumerSession consumer, Exception exception) {
            if (tc.EntryEnabled) {
                Tr.Entry(tc, "AsynchronousException()");
            }

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "AsynchronousException(): Params: consumer = " + (consumer == null ? (string)null : consumer.ToString()) + " exception = " +(exception == null ? (string)null : exception.ToString()));
            }

            // The consumer session is used only for tracing; the reported error names the
            // exception but not which consumer failed.
            XMSException xe = (XMSException)XMSErrUtils.NewException(
                typeof(XMSException), "ASYNC_EXCEPTION_CWSIA0341",
                new object []{exception},
                (Exception)exception,
                this,
                tc,
                "XMS_IMPL_64");
            // A delivery failure on any consumer is reported on the whole connection.
            connection_.ReportException(xe);

            if (tc.EntryEnabled) {
                Tr.Exit(tc, "AsynchronousException()");
            }
        }
    }  // End of class
}  // End of namespace
