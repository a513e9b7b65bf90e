using System;

namespace IBM.XMS.Provider
{
    public interface ProviderSession : XmsPropertyContext
    {
        // It is the ProviderSessionCreator object's responsibility to ensure
        // that temporary destinations are cleaned up
        
        // Rollback - reverses any affects of publishing and receiving
        // messages. This stops processing of any consumer asynchronous
        // message handling. Then, consumers will start with the first
        // unacknowledged and untransacted message in their history,
        // making them receive any messages already received that
        // have not yet been acknowledged or transacted.
        // If any asynchronous processing of messages is occurring, then
        // this thread will wait until that has stopped before proceeding
        //
        // DO NOT RUN THIS FROM WITHIN ONMESSAGE.
        void Rollback(bool fromOnMessage);

        /// <summary>
        /// A null selector argument in the create calls below is passed on to the provider as
        /// given.
        /// </summary>
        ProviderMessageProducer CreateProducer(ProviderDestination destination,
                                XmsPropertyContext propertyContext);

        ProviderMessageConsumer CreateConsumer(ProviderDestination destination,
                                               String selector,
                                               Boolean nolocal,
                                               XmsPropertyContext propertyContext);

        ProviderMessageConsumer CreateDurableSubscriber(ProviderDestination  destination,
                                                        String subscriptionName,
                                                        String selector,
                                                        Boolean nolocal,
                                                        XmsPropertyContext propertyContext);
        ProviderQueueBrowser CreateBrowser(ProviderDestination destination,
                                           String selector,
                                           XmsPropertyContext propertyContext);
        /// <summary>
        /// destType selects queue or topic; the session creator, not the caller, deletes it.
        /// </summary>
        ProviderDestination CreateTemporaryDestination ( int destType,
                                                XmsPropertyContext propertyContext);

        // Commit - Commits any asynchronous and synchronous publishing
        // and receiving operations.
        // Note: Commit while any consumers have listeners is a dangerous,
        // in MQ we only allow commits (and rollback) not called from within
        // onMessage.
        void Commit(bool fromOnMessage);
        void Close();
        void DeleteDurableSubscriber(String subscriptionName);

        /// <summary>
        /// Starts the <code>ProviderSession</code>.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the <code>ProviderSession</code>.
        /// </summary>
        void Stop();

        /// <summary>
        /// Reads a destination URI back from the flattened message reference bytes.
        /// </summary>
        string GetDestinationURI(byte[] flatMR);


    }
}
