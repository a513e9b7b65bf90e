using  System;

namespace IBM.XMS
{
	/// <summary>
	/// The IMessageReference abstract class encapsulates a "handle" to a message.  A 
	/// message cannot be directly sent to an <code>IMessageProducer</code> but only
	/// to a <code>IMessageOutput</code>.  A <code>IMessageReference</code> object
	/// combines the "handle" that the Producer and Consumer use in interaction as well
	/// as the Feedback that the Consumer provides to the Producer.
	/// </summary>
	public abstract class IMessageReference: System.ICloneable
	{
		// Defines for returning the quantity of data we have on the message in GetDataQuantity
		public const int NO_DATA = 0;    // No data, cached data unavailable
		/// <summary>
		/// These levels are ordered, so a higher value means more of the message is cached: 0 for
		/// none, 1 for the header only, and 2 for everything.
		/// </summary>
		public const int HEADER_DATA = 1;    // Header data in cache
		public const int FULL_DATA	= 2;     // Full data in cache

		/// <summary>
		/// Populates and returns a IMessage object representing this IMessageReference object.
		/// The exact class of the IMessage object to create depends on implementation details.
		/// </summary>
		/// <returns>The message that this IMessageReference points to.</returns>
		public abstract IMessage GetMessage();

	/// <summary>
    	/// Retrieves a byte array of the data under this MessageReference.
    	/// One reason a caller might want this is so that it may then persist the byte[]
    	/// and reconstitute an identical MessageReference at a later point.
    	/// </summary>
    	/// <returns>byte[] data for this message</returns>
	   	public abstract byte[] Flatten();

	   	/// <summary>
    	/// Returns the amount of data the MessageReference currently has cached.
    	/// May be used to determine the data the producer may have available.
    	/// </summary>
    	/// <returns>Amount of data in the cache for the MessageReference</returns>
    	public abstract int GetDataQuantity();

		/// <summary>
		/// Implementations supply their own copy semantics for this handle.
		/// </summary>
		public abstract object Clone();
	}
}
