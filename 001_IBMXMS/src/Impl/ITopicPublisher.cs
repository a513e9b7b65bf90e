namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a publisher for sending messages to a topic
	/// </summary>
	internal interface ITopicPublisher : IMessageProducer
	{
		/// <summary>
		/// Gets the Topic for which this Publisher is defined
		/// </summary>
		ITopic Topic {get;}

		/// <summary>
		/// Publishes the specified message using the default delivery mode, 
		/// priority and time to live settings which are defined against 
		/// this publisher.
		/// </summary>
		/// <param name="message">Message object</param>
		void Publish(IMessage message);

		/// <summary>
		/// Publishes the specified message using the specified delivery mode, priority
		/// and time to live.
		/// </summary>
		/// <param name="message">Message object</param>
		/// <param name="deliveryMode">delivery mode</param>
		/// <param name="priority">priority</param>
		/// <param name="timeToLive">time to live</param>
		void Publish(IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive);

		/// <summary>
		/// Publishes a message to default topic using the default
		/// delivery mode, priority, and time to live.
		/// </summary>
		/// <param name="topic">Topic object</param>
		/// <param name="message">Message object</param>
		void Publish(ITopic topic, IMessage message);

		/// <summary>
		/// Publishes a message to default topic using default delivery mode, priority and time 
		/// to live
		/// </summary>
		/// <param name="topic">Topic object</param>
		/// <param name="message">Message object</param>
		/// <param name="deliveryMode">delivery mode</param>
		/// <param name="priority">priority</param>
		/// <param name="timeToLive">time to live</param>
		void Publish(ITopic topic, IMessage message, DeliveryMode deliveryMode, 
			int priority, long timeToLive);
	}
}
