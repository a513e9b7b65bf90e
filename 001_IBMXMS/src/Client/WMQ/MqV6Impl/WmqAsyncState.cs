/*
 * Asynchronous lifecycle states; Started is first, so an unset field reads as Started.
 */
namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  internal enum WmqAsyncState
  {
    Started,
    Stopped,
    Closed
  }
}
