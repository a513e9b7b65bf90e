/*
 * Consumer session base that deletes, under a transaction, or unlocks a batch of message handles.
 */
namespace IBM.XMS.Core
{
  public interface IAbstractConsumerSession : IDestinationSession
  {
    void DeleteSet(SIMessageHandle[] msgHandles, ISITransaction tran);

    void UnlockSet(SIMessageHandle[] msgHandles);
  }
}
