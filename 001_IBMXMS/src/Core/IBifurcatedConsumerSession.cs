/*
 * Adds reading message sets by handle, or reading and deleting them under a transaction.
 */
namespace IBM.XMS.Core
{
  public interface IBifurcatedConsumerSession : IAbstractConsumerSession
  {
    ISIBusMessage[] ReadSet(SIMessageHandle[] msgHandles);

    ISIBusMessage[] ReadAndDeleteSet(SIMessageHandle[] msgHandles, ISITransaction tran);
  }
}
