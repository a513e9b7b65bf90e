/*
 * Internal contract for a unit of work started through a parameterless Run call.
 */
namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  internal interface IThreadRunnable
  {
    void Run();
  }
}
