namespace IBM.XMS.Impl
{
	/// <summary>
  /// Defines some commonly used defautls for messages
	/// </summary>
	internal enum MessageDefaults
	{
		/// <summary>
		/// The value 1 corresponds to the default delivery mode. A default time to live of 0 is
		/// kept as zero.
		/// </summary>
		DefaultDeliveryMode = 1,
		DefaultPriority = 4,
		DefaultTimeToLive = 0
	}
}
