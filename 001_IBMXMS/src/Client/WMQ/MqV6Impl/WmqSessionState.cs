/*
 * Session lifecycle states ordered Started, Stopped, Closed, with Started as the zero default.
 */
namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  internal enum WmqSessionState
  {
    Started,
    Stopped,
    Closed
  }
}
