using System.Collections;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a receiver for getting messages from a queue
	/// </summary>
	internal interface IQueueReceiver : IMessageConsumer
	{
		/// <summary>
		/// Gets the Queue for which this receiver is defined
		/// </summary>
		IQueue Queue {get;}

	}
}
