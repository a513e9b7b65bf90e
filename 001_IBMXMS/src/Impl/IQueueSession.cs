namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a session in which to work with queues
	/// </summary>
	internal interface IQueueSession : ISession
	{
		/// <summary>
		/// Creates a queue receiver on the specified queue without specifying 
		/// a message selector.
		/// </summary>
		/// <param name="queue">specifies the queue to attach to</param>
		/// <returns>queue receiver object</returns>
		IQueueReceiver CreateReceiver(IQueue queue);

		/// <summary>
		/// Creates a queue receiver on the specified queue and associates it
		/// with the specified message selector. 
		/// </summary>
		/// <param name="queue">specifies the queue to attach to</param>
		/// <param name="messageSelector">specifies the message selector</param>
		/// <returns>queue receiver object</returns>
		IQueueReceiver CreateReceiver(IQueue queue, string messageSelector);

		/// <summary>
		/// Creates a queue sender on the specified queue
		/// </summary>
		/// <param name="queue">specifies the queue to attach to</param>
		/// <returns>queue sender</returns>
		IQueueSender CreateSender(IQueue queue);

	}
}
