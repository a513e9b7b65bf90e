using System;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// The TopicRequestor helper class simplifies making service requests.
	///
	/// <p>The TopicRequestor constructor is given a _session and a
	/// destination. It creates a
	/// temporary destination, and it's own TopicPublisher and TopicSubscriber. It has
	/// a request method which publishes the request message, setting its JMSReplyTo
	/// to the temporary destination, and then waits for a reply message.
	/// </summary>
    internal class TopicRequestor : IDisposable
	{
		/// <summary>
		/// Owns the session and temporary topic, which are both released in Dispose.
		/// </summary>
		internal ITopicSession			session_;
		internal ITopic					topic_;
		internal ITemporaryTopic		tempTopic_;
		internal ITopicPublisher		publisher_;
		internal ITopicSubscriber		subscriber_;
		private bool					disposed_ = false;
	

		/// <summary>
		/// Constructor to create a topic requestor for given topic and topic _session.
		/// </summary>
		/// <param name="session">Topic Session in use.</param>
		/// <param name="topic">Topic against which the requestor operates.</param>
		public TopicRequestor(ITopicSession session, ITopic topic)
		{
			session_ = session;
			topic_ = topic;
			// The subscriber is attached to the temporary topic, so replies published there reach
			// this requestor. A failure after this line leaves the temporary topic in place.
			tempTopic_ = (ITemporaryTopic)session.CreateTemporaryTopic();
			publisher_ = session.CreatePublisher(topic_);
			subscriber_ = session.CreateSubscriber(tempTopic_);

		}
		// Helper function to check whether Dispose has been called and to throw an
		// error if the object has been disposed
		private void ThrowIfDisposed()
		{
			if (disposed_)
			{
				throw new IllegalStateException(this.GetType().FullName);
			}
		}

		/// <summary>
		/// Publishes the request message and waits for a reply message.
		/// </summary>
		/// <param name="message">Message to send for which a reply is expected.</param>
		/// <returns>The response message.</returns>
		public virtual IMessage Request(IMessage message)
		{
	        ThrowIfDisposed();
			// This replaces the caller's JMSReplyTo with this requestor's temporary topic.
			message.JMSReplyTo  = tempTopic_;
			publisher_.Publish(message);
			// This blocks with no timeout. The first message received on the temporary topic is
			// returned, whether or not it matches the request.
			return subscriber_.Receive();
		}

		/// <summary>Closes the requestor _session and temporary topic.
		/// Must be written explicitly by users because .NET has no
		/// implicit call to Dispose, which in JMS closes the _session.
		/// </summary>
		public virtual void Close()
		{
			Dispose();
		}

		/// <summary>Closes the requestor _session and temporary topic.</summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>Closes the requestor _session and temporary topic.
		/// Implements the protected Dispose pattern</summary>
		/// <param name="disposing">If the method was called directly or by the garbage collector</param>
		protected virtual void Dispose(bool disposing)
		{
			// The guard makes Close and Dispose safe to repeat, and disposed_ is set even when
			// disposing is false.
			if (!disposed_)
			{
				if (disposing)
				{
					//Managed objects
					session_.Close();
					tempTopic_.Delete();
				}
			}
			disposed_ = true;
			return;
		}
	}
}
