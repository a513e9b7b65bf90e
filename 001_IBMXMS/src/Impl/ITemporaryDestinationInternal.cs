namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents common methods for temporary destinations
	/// </summary>
	internal interface ITemporaryDestinationInternal
	{
		/// <summary>
		/// Even though it is part of the ITemporaryDestination (ITemporaryQueue and ITemporaryTopic) interface
		/// the Delete method should always be invoked only against the ITemporaryDestination interface.
		/// </summary>
		void Delete();
	}
}
