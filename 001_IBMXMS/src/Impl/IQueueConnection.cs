namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a connection to a queue
	/// </summary>
	internal interface IQueueConnection : IConnection
	{
		/// <summary>
		/// Creates a QueueSession
		/// </summary>
		/// <param name="transacted">transaction setting</param>
		/// <param name="acknowledgeMode">acknowledgement mode</param>
		/// <returns>QueueSession object</returns>
		IQueueSession CreateQueueSession(bool transacted, AcknowledgeMode acknowledgeMode);
	}
}
