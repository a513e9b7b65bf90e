/*
 * Adds one operation to a destination session: sending a message within a transaction.
 */
namespace IBM.XMS.Core
{
    public interface IProducerSession : IDestinationSession
    {
        void Send(ISIBusMessage message, ISITransaction transaction);
    }
}
