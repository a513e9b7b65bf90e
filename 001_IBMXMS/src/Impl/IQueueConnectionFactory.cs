using System;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a connection factory for Queues
	/// </summary>
	internal interface IQueueConnectionFactory : IConnectionFactory
	{
		/// <summary>
		/// Creates a queue connection
		/// </summary>
		/// <returns>open connection to queue</returns>
		IQueueConnection CreateQueueConnection();

		/// <summary>
		/// Creates a queue connection with userName and password
		/// </summary>
		/// <param name="userName">string</param>
		/// <param name="password">string</param>
		/// <returns>open connection to queue</returns>
		IQueueConnection CreateQueueConnection(String userName, String password);
	}
}
