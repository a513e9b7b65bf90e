namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents temporary queues
	/// </summary>
	internal interface ITemporaryQueue : IQueue
	{
		/// <summary>
		/// Deletes the temporary queue.
		/// </summary>
		void Delete();
	}
}
