namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a session in which to work with topics
	/// </summary>
	internal interface ITopicSession : ISession
	{
		/// <summary>
		/// Creates a topic Subscriber on the specified topic with
		/// no message selector and noLocal flag set to false
		/// </summary>
		/// <param name="topic">specifies the topic to attach to</param>
		/// <returns>TopicSubscriber</returns>
		ITopicSubscriber CreateSubscriber(ITopic topic);

		/// <summary>
		/// Creates a topic Subscriber on the specified topic with
		/// the specified messageSelector and noLocal flag.
		/// Specifying the messageSelectors modifies the subscription
		/// to specifically reflect which message should be delivered
		///  to this subscriber.
		/// </summary>
		/// <param name="topic">specifies the topic to attach to</param>
		/// <param name="messageSelector">specifies the message selector</param>
		/// <param name="noLocal">specifies if noLocal should be used</param>
		/// <returns>TopicSubscriber</returns>
		ITopicSubscriber CreateSubscriber(ITopic topic, string messageSelector, bool noLocal);

		/// <summary>
		/// Create a topic publisher on the specified topic
		/// </summary>
		/// <param name="topic">specifies the topic</param>
		/// <returns>TopicPublisher</returns>
		ITopicPublisher CreatePublisher(ITopic topic);
	}
}
