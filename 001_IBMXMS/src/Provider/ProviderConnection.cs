using System;

namespace IBM.XMS.Provider
{
    /// <summary>
    /// A connection, interface wrapper for all connections across various runtimes supported.
    /// </summary>
    public interface ProviderConnection : XmsPropertyContext
    {

        /// <summary>
        /// Sets the exception listener.
        /// </summary>
        ProviderExceptionListener ExceptionListener { set; }

        /// <summary>
        /// Creates a session.
        /// </summary>
        /// <returns>session</returns>
        ProviderSession CreateSession(XmsPropertyContext properties, AcknowledgeMode ackMode);

        /// <summary>
        /// Starts the connection.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the connection.
        /// </summary>
        void Stop();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void Close();
        
        /// <summary>
        /// Gets the connection name.
        /// </summary>
        String ConnectionName { get; }

        /// <summary>
        /// Gets the connection id.
        /// </summary>
        string ConnectionUId { get; }
    }
}
