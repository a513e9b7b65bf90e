using System.Collections;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a sender to place messages onto a queue
	/// </summary>
	internal interface IQueueSender : IMessageProducer
	{
		/// <summary>
		/// Gets the queue this sender is defined for
		/// </summary>
		IQueue Queue {get;}

		/// <summary>
		/// Sends a message to the specified queue using
		/// the default delivery mode, priority and time to live
		/// </summary>
		/// <param name="queue">Queue object</param>
		/// <param name="message">Message object</param>
		void Send(IQueue queue, IMessage message);

		/// <summary>
		/// Sends a message to the specified queue using
		/// the specified delivery mode, priority and time to live
		/// </summary>
		/// <param name="queue">Queue object</param>
		/// <param name="message">Message object</param>
		/// <param name="deliveryMode">delivery mode</param>
		/// <param name="priority">priority</param>
		/// <param name="timeToLive">time to live</param>
		void Send(IQueue queue, IMessage message,
			DeliveryMode deliveryMode, int priority, long timeToLive);


	}
}
