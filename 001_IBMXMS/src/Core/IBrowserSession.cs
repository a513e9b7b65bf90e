/*
 * Browsing session that steps through messages with Next and starts over with Reset.
 */
namespace IBM.XMS.Core
{
	public interface IBrowserSession : IDestinationSession
  {
    ISIBusMessage Next();
    
    void Reset();
  }
}
