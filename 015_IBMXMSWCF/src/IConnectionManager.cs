using System;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Primarily the interface for a factory class that wraps a Connection and creates other objects associated with that connection.
    /// These classes were initially based on the signatures currently provided by the MQ implementation of WCHF but consequent refactoring
    /// of the code will lead to pattern convergence. The interface contains a factory-type method and also methods that 
    /// send and receive WCF messages using the underlying XMS connection factory 
    /// </summary>
    /// <remarks>
    /// XmsChannelManager is an example of a non-cacheable XmsConnectionManager that provides for the send and receive of WCF messages.
    /// <para>XmsConnectionCacheManager is an example of a cacheable connection that wraps all methods of XmsChannelmanager but also provides for cloning.</para>
    /// </remarks>
	public interface IConnectionManager
	{
		#region Properties

		/// <summary>
		/// Flags if the Connection Manager has been Opened through the use of Open(), false means closed.
		/// </summary>
		bool IsOpen { get;}

        /// <summary>
        /// Flags whether the connection has got a temporary destination.
        /// </summary>
        /// <remarks>
        /// This flag is modified by calls to <see cref="CreateTemporaryDestination"/> and <see cref="DestroyTemporaryDestination"/> so that
        /// the program may ask if a temporary queue is associated with the connection manager. MQ cannot cache a session-based temporary destination
        /// and this method is needed for the caching framework to check if temporary destinations are being used. 
        /// </remarks> 
        bool IsTemporaryDestination { get;}

		#endregion

		#region Methods

		/// <summary>
		/// Opens the ConnectionManager's XMS Connection for use. Opening an IConnectionManager that is already open has no effect.
		/// </summary>
		/// <exception cref="System.ServiceModel.CommunicationException">
		/// Thrown if XMS exception is encountered while opening the Connection.
		/// </exception>     
        void Open();

        /// <summary>
        /// Closes the ConnectionManager's XMS Connection, returning the resource to the cache. Closing an IConnectionManager that is not open has no effect.
        /// </summary>
        /// <param name="throwExceptions">Flags whether exceptions are expected from the resource being closed, and so can be ignored.</param>
        /// <exception cref="System.ServiceModel.CommunicationException">
        /// Thrown if XMS exception is encountered while closing the Connection and the <paramref name="throwExceptions"/> flag is true.
        /// </exception>
		void Close(bool throwExceptions);

		/// <summary>
		/// Creates a temporary destination to be used for the reply-to destination. The temporary destination created is associated only to the session of this ChannelManager.
		/// </summary>
		/// <returns>The temporary queue.</returns>
        /// <exception cref="ObjectDisposedException">
		/// Thrown if an attempt is made to use a closed Temporary Destination.
		/// </exception>
        IDestination CreateTemporaryDestination();

        /// <summary>
        /// Destroys a temporary destination.
        /// </summary>
        /// <param name="tempDest">The temporary destination to be destroyed.</param>
        /// <exception cref="ArgumentException">
        /// Thrown if the supplied value is not an IDestination.
        /// <para>Thrown if the supplied IDestination is not a temporary queue for this IConnectionManager.</para>
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if an attempt is made to use a closed Temporary Destination.
        /// </exception>
        void DestroyTemporaryDestination(IDestination tempDest);

		/// <summary>
		/// Performs the action of sending a WCF Message (i.e. Message conversion and sending over an XMS provider) except for any wrapping implementation specific methods needed for the server
		/// e.g. Convert to BytesMessage, TextMessage. 
		/// </summary>
		/// <param name="wcfMessage">The message.</param>
		/// <param name="overrides">Used to override properties associated with the Channel and Message contract
		/// <para>from those described in the current context or to override WCF functionality. This can be either null or extant.</para>
		/// </param>
		/// <param name="isExceptionUnRecoverable">Flags whether the exception encountered is unrecoverable. 
        /// If an unrecoverable exception is thrown then you are advised to abort all I/O activity on this object.</param>
        /// <exception cref="System.ServiceModel.CommunicationException">
        /// Thrown if an exception is encountered while sending the message.
        /// <para>Thrown if the client tries to send a message after having sent a session-closing message.</para>
        /// </exception>
		void Send(Message wcfMessage, XmsMessageDetails overrides, out bool isExceptionUnRecoverable);

		/// <summary>
		/// Performs synchronous message receipt (i.e. Message receipt and conversion) from the XMS provider except for any wrapping implementation specific methods needed for the server
		/// e.g. cast from BytesMessage, TextMessage to IXMSMessage, interpretation of internal details.
		/// </summary>
		/// <param name="timeout">The timeout to be used for this Receive call.</param>
		/// <param name="overrides">Used to override any of the properties on the channel or ContractDescription; 
		/// can be either null or extant.
		/// </param>
		/// <param name="msgDetails">Provides output from the receive in the form of a XmsMessageDetails object, e.g. updated contract info for the client if it has not yet been initialized.</param>
		/// <param name="isExceptionUnRecoverable">Flags whether the exception encountered is unrecoverable. 
		/// If an unrecoverable exception is thrown then you are advised to abort all I/O activity on this object.</param>
        /// <param name="isTransactionEnlisted">Returns whether the Connection is enlisted in a Transaction at the point of return.</param>
        /// <exception cref="System.ServiceModel.CommunicationException">
        /// Thrown if an exception is encountered while receiving the message.
        /// </exception>
		Message Receive(TimeSpan timeout, XmsReceiveProps overrides, out XmsMessageDetails msgDetails, out bool isExceptionUnRecoverable, out bool isTransactionEnlisted);
		/// <summary>
		/// Commit the current session.
		/// </summary>
        /// <exception cref="System.ServiceModel.CommunicationException">
        /// Thrown if an exception is encountered while processing the commit.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if an attempt is made to commit a non-transactional Connection.
        /// </exception>
		void Commit();

		/// <summary>
		/// Rolls back the current session.
		/// </summary>
        /// <exception cref="System.ServiceModel.CommunicationException">
        /// Thrown if an exception is encountered while processing the rollback.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if an attempt is made to rollback a non-transactional Connection.
        /// </exception>
		void Rollback();
		/// <summary>
		/// Returns a new object that is identical to the initial ConnectionManager object. The
		/// purpose of this interface method is to implement the ICloneable interface.
		/// </summary>
		/// <returns>An object of the same class as the existing ConnectionManager.</returns>
		object Clone();

		#endregion
	}
}
