using System;

namespace IBM.XMS.Provider
{
    public interface ProviderMessageConsumer: XmsPropertyContext
    {
        // A set method is only needed .Net Wrapper layer to pass the ConsumerWrapper
        // pointer to the ProviderMessageConsumer layer when a asynchronous consumer is 
        // created..
        /// <summary>
        /// Message Listener Set method.
        /// </summary>
        ProviderMessageListener MessageListener { set; }

        // Receive a message, waiting for timeout
        // milliseconds or available message.
        // Returns null if consumer has been closed or
        // if timeout milliseconds pass with no message
        /// <summary>
        /// Receive the next message that arrives within the specified timeout interval.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        ProviderMessage Receive(long timeout);

        /// <summary>
        /// Close the message consumer.
        /// </summary>
        void Close();

        /// <summary>
        /// Start the message consumer.
        /// </summary>
        /// <param name="deliverImmediately"></param>
        void Start(bool  deliverImmediately);

        /// <summary>
        /// Stop the message consumer.
        /// </summary>
        void Stop();

        /// <summary>
        /// Called once ShouldMessageBeRequeued rules against requeuing, so the message is not
        /// redelivered endlessly.
        /// </summary>
        void HandlePoisonMessage(ProviderMessage message);
        /// <summary>
        /// attempts is the delivery count so far and decides whether the message is retried.
        /// </summary>
        bool ShouldMessageBeRequeued(Int32 attempts,
            ProviderMessage message);

    }
}
