/*
 * Provider session with property access that exposes its WMQ connection together with its Hconn,
 * NmqiEnvironment and NmqiMQ objects.
 */
using IBM.WMQ.Nmqi;
using IBM.XMS.Provider;


namespace IBM.XMS.Client.WMQ.Common
{
  internal interface WmqCommonSession: ProviderSession, XmsPropertyContext,
    XmsReadablePropertyContext
  {
    WmqConnection GetConnection();

    Hconn Hconn
    {
      get;
    }
    NmqiEnvironment NmqiEnvironment
    {
      get;
    }


    NmqiMQ NmqiMQ
    {
      get;
    }
  }
}
