/*
 * Provider connection with property access that creates and deletes temporary WMQ destinations.
 */
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ.Common
{
  public interface WmqCommonConnection: ProviderConnection, XmsPropertyContext,
    XmsReadablePropertyContext
  {
    WmqDestination CreateTemporaryDestination(int destType, XmsPropertyContext propContext);
    
    void DeleteTemporaryDestination(WmqDestination dest);
  }
}
