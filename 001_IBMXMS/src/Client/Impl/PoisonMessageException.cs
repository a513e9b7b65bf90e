using System;

namespace IBM.XMS.Client.Impl
{
	///<summary>
	/// Exception thrown when a message cannot be processed
	/// after the maximum number of retries.
	///</summary>
	public class PoisonMessageException : XMSException
	{
		/// <summary>
		/// Constructs a new instance of PoisonMessageException with the 
		/// specified reason and error cause.
		/// </summary>
		/// <param name="reason">Exception reason</param>
		/// <param name="errorCode">Error code associated with the exception</param>
		public PoisonMessageException(String reason,
			String errorCode ) : base(reason, errorCode)
		{
		}

		/// <summary>
		/// Constructs a new instance of PoisonMessageException with the 
		/// specified reason.
		/// </summary>
		/// <param name="reason">Exception reason</param>
		public PoisonMessageException(String reason) : base(reason)
		{
		}
	}
}
