using System;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents an object for creating topic connections
	/// </summary>
	internal interface ITopicConnectionFactory : IConnectionFactory
	{
		/// <summary>
		/// Creates a topic connection
		/// </summary>
		/// <returns>TopicConnection</returns>
		ITopicConnection CreateTopicConnection();

		/// <summary>
		/// Creates a topic connection with userName and password
		/// </summary>
		/// <param name="userName">userName string</param>
		/// <param name="password">password string</param>
		/// <returns>TopicConnection</returns>
		ITopicConnection CreateTopicConnection(String userName, string password);
	}
}
