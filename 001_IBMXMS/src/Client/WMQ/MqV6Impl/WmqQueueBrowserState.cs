/*
 * Queue browser states; Disconnected sits between Started and Closed, and Started is the zero
 * default.
 */
namespace IBM.XMS.Client.WMQ.MqV6Impl
{
	internal enum WmqQueueBrowserState
	{
		Started,
		Disconnected,
		Closed
	}
}
