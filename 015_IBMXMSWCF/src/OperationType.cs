using System.Resources;

using IBM.XMS;

namespace IBM.XMS.WCF 
{
	/// <summary>
	/// Defines the IO operation being performed at the time of the current operation.
	/// </summary>
	internal enum OperationType
	{
		/// <summary>
		/// Bookended operation is neither open, close, send, receive or opening
		/// a connection.
		/// </summary>
		NONE = 0,
		/// <summary>
		/// Bookended operation is the opening of a connection.
		/// </summary>
		OPEN = 1,
		/// <summary>
		/// Bookended operation is the closing of a connection.
		/// </summary>
		CLOSE = 2,
		/// <summary>
		/// Bookended operation is the sending of a message.
		/// </summary>
		SEND = 3,
		/// <summary>
		/// Bookended operation is the receipt of a message.
		/// </summary>
		RECEIVE = 4
	}
}
