/*
 * Internal contract that lets a temporary destination be removed with one Delete call.
 */
namespace IBM.XMS.Client.Impl
{
  interface TemporaryDestinationInternal
  {
    void Delete();
  }
}
