/*
 * Declares a closable producer that sends a message to a destination passed in with each call.
 */
namespace IBM.XMS.Provider
{
    public interface ProviderMessageProducer: XmsPropertyContext
    {
        // Close the producer.
        void Close();

        void Send(ProviderDestination destination, ProviderMessage message);
    }
}
