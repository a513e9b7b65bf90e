/*
 * Builds queue connections on top of the general connection factory. Both CreateQueueConnection
 * overloads end in the base CreateConnection, and the no-argument one passes nulls for the
 * credentials. InstantiateConnection overrides the base hook that turns a core connection into a
 * Connection, so that it always builds a QueueConnection. Every member writes entry and exit trace
 * only when the trace component has entry tracing on.
 */
using System;
using System.Collections;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// QueueConnectionFactory implementation
    /// </summary>
    class QueueConnectionFactory : ConnectionFactory, IQueueConnectionFactory
    {

        /// <summary>
        /// Private trace class
        /// </summary>
        private static readonly Util.TraceComponent tc = Util.Tr.Register(typeof(QueueConnectionFactory),
                                                                          "XmsExternal",
                                                                          "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        ///  Create a QueueConnectionFactory object
        /// </summary>
        internal QueueConnectionFactory(Core.ConnectionType connType)
          : base(connType)
        {
            // The constructor only traces; all setup for the connection type happens in
            // base(connType).
            if (tc.EntryEnabled)
            {
                Util.Tr.Entry(tc, "ctor()");
            }

            if (tc.EntryEnabled)
            {
                Util.Tr.Exit(tc, "ctor()");
            }
        }  // End QueueConnectionFactory()

        /// <summary>
        /// The IQueueConnectionFactory CreateQueueConnection method.
        /// </summary>
        /// <param name="userName">user name</param>
        /// <param name="password">password</param>
        /// <returns>IQueueConnection</returns>
        /// <exception cref="XMSException"/>
        public IQueueConnection CreateQueueConnection(string userName,
                                                             string password)
        {
            try
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "ctor(String, String)");
                }

                // The explicit cast throws InvalidCastException if the base ever returns an object
                // that does not implement IQueueConnection, so this overload relies on
                // InstantiateConnection below producing QueueConnection objects.
                IQueueConnection rc = (IQueueConnection)CreateConnection(userName,
                                                                                  password);

                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc,
                                  "ctor(String, String): return QueueConnection : " +
                                  rc);
                }

                return rc;
            }
            finally
            {
                // Being in finally, the exit trace is written even when CreateConnection or the
                // cast throws, so entry and exit records stay paired.
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "ctor(String, String)");
                }
            }
        }  // End CreateQueueConnection


        /// <summary>
        /// The IQueueConnectionFactory CreateQueueConnection method
        /// </summary>
        /// <returns>IQueueConnection</returns>
        public IQueueConnection CreateQueueConnection()
        {
            try
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "ctor()");
                }

                // Nulls for both user name and password are passed straight on, so how a
                // connection without credentials behaves is decided by the base CreateConnection,
                // not here.
                IQueueConnection rc = CreateQueueConnection(null, null);

                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc,
                                  "ctor(): return QueueConnection : " + rc);
                }

                return rc;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "ctor()");
                }
            }
        }// End CreateConnection method

        /// <summary>
        /// Create a QueueConnection using the
        /// already created core connection.
        /// </summary>
        /// <param name="coreConn">core interface</param>
        /// <param name="passThruProps">pass-through properties</param>
        /// <returns>Connection</returns>
        protected override Connection InstantiateConnection(IBM.XMS.Core.ISICoreConnection coreConn, IDictionary passThruProps)
        {
            try
            {
                if (tc.EntryEnabled)
                {
                    Util.Tr.Entry(tc, "InstantiateConnection()");
                }

                // The core connection and the pass-through properties are handed on unchanged;
                // QueueConnection passes both to its Connection base, so this override only
                // chooses the concrete type.
                Connection rc = new Impl.QueueConnection(coreConn, passThruProps);

                if (tc.DebugEnabled)
                {
                    Util.Tr.Debug(tc,
                                  "InstantiateConnection(): return QueueConnection : " +
                                  rc);
                }
                return rc;
            }
            finally
            {
                // Exit trace runs in finally, so a failing QueueConnection constructor still
                // produces a matching exit record.
                if (tc.EntryEnabled)
                {
                    Util.Tr.Exit(tc, "InstantiateConnection()");
                }
            }
        } // End InstantiateConnection
    } // End clas QueueConnectionFactory
}
