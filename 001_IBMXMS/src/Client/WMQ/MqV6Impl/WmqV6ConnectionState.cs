/*
 * Connection states in which Stopped, not Started, comes first, so zero means Stopped.
 */
namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  public enum WmqV6ConnectionState
  {
    Stopped,
    Started,
    Closed
  }
}
