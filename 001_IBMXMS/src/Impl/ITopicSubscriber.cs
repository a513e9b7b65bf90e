namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a topic subscriber
	/// </summary>
	internal interface ITopicSubscriber : IMessageConsumer
	{
		/// <summary>
		/// Gets the TopicName this subscriber is subscribed to
		/// </summary>
		ITopic Topic {get;}

		/// <summary>
		/// Gets the value of the noLocal flag
		/// </summary>
		bool NoLocal {get; }
	}
}
