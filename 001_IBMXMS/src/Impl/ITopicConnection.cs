namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a connection to a topic
	/// </summary>
	internal interface ITopicConnection : IConnection
	{
		/// <summary>
		/// Creates a TopicSession
		/// </summary>
		/// <param name="transacted">transacted flag</param>
		/// <param name="acknowledgeMode">acknowledgement mode</param>
		/// <returns>TopicSession</returns>
		ITopicSession CreateTopicSession(bool transacted, AcknowledgeMode acknowledgeMode);
	}
}
