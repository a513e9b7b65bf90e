namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents the definition of a queue
	/// </summary>
	internal interface IQueue : IDestination
	{
		/// <summary>
		/// Gets the queue name.
		/// </summary>
		string QueueName {get;}

		/// <summary>
		/// Gets and sets the readAhead property
		/// </summary>
		int ReadAhead {get; set;}

		/// <summary>
		/// Redeclared so that queues expose ToString as part of the interface.
		/// </summary>
		string ToString();
	}
}
