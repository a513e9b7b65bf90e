using IBM.XMS.Core;
using System.Collections.Generic;
using IBM.XMS.Client;

namespace IBM.XMS.Core
{
    /// <summary>
    /// The  portion of a SICoreConnection that corresponds to a particular destination
    /// and that supports consumption of messages form that destination.A consumer session
    /// is created for a particular destination by calling SICoreConnection.CreateConsumerSession
    /// </summary>
    public interface IConsumerSession : IAbstractConsumerSession, IDestinationSession
    {
        //method to receive a message with no blocking.
        ISIBusMessage ReceiveNoWait(ISITransaction transaction);

        //method to receive a message with blocking up to the passed time.
        ISIBusMessage ReceiveWithWait(ISITransaction transaction, int timeout);

        // Start the flow of messages to the consumer session

        void Start(bool deliverImmediately);

        // Stop the flow of messages to the consumer session

        void Stop();

        /// <summary>
        /// Register an AsynchConsumerCallback to be called when messages arrive.
        /// </summary>
        /// <param name="callback"> Consumer callback.  May be null.</param>
        /// <param name="maxActiveMessages"> Limit of messages to lock at once.</param>
        /// <param name="messageLockExpiry"> Milliseconds allowed for message processing.</param>
        /// <param name="maxBatchSize"> Limit of messages to deliver to callback in one batch.</param>
        /// <param name="extendedMessageOrderingContext"> IOrderingContext instance.</param>
        void RegisterAsynchConsumerCallback(
                                            AsynchConsumeMessagesCallback callback,
                                            int maxActiveMessages,
                                            long messageLockExpiry,
                                            int maxBatchSize,
                                            IOrderingContext extendedMessageOrderingContext);

        /// <summary>
        /// Remove any AsynchConsumerCallback that has been registered.
        /// </summary>
        void DeregisterAsynchConsumerCallback();

        /// <summary>
        /// Unlock all messages.
        /// Only used for Queue receive-exclusive when the ConsumerSession is closed.
        /// </summary>
        void UnlockAll();

        /// <summary>
        /// Takes the same delivery flag as Start, applied to a registered asynchronous consumer.
        /// </summary>
        void ActivateAsynchConsumer(bool deliverImmediately);

        /// <summary>
        /// Identifier of this consumer session; CreateBifurcatedConsumerSession on the connection
        /// takes a long id of the same type.
        /// </summary>
        long Id
        {
            get;
        }

        /// <summary>
        /// Whether messages reach this session by multicast rather than unicast; read only, so it
        /// is fixed once the session exists.
        /// </summary>
        bool MulticastEnabled
        {
            get;
        }

        /// <summary>
        /// Only meaningful when MulticastEnabled is true; the address counterpart is
        /// ReliableMulticast.
        /// </summary>
        bool MulticastReliable
        {
            get;
        }
    }
}
