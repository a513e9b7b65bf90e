namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents a temporary topic
	/// </summary>
	internal interface ITemporaryTopic : ITopic
	{
		/// <summary>
		/// Deletes the temporary topic.
		/// </summary>
		void Delete();
	}
}
