using System;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// The QueueRequestor helper class simplifies making service requests.
	///
	/// <p>The QueueRequestor constructor is given a _session and a
	/// destination. It creates a
	/// temporary destination, and it's own QueueSender and QueueReceiver. It has
	/// a request method which sends the request message, setting its JMSReplyTo
	/// to the temporary destination, and then waits for a reply message.
	/// </summary>
    internal class QueueRequestor : IDisposable
	{
		/// <summary>
		/// Owns all of these objects: the session and temporary queue are released in Dispose.
		/// </summary>
		internal IQueueSession			session_;
		internal IQueue					queue_;
		internal ITemporaryQueue		tempQueue_;
		internal IQueueSender			sender_;
		internal IQueueReceiver			receiver_;
		private bool					disposed_ = false;
	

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
		/// Constructor to create a queue requestor for given queue and queue _session.
		/// </summary>
		/// <param name="session">Queue Session in use.</param>
		/// <param name="queue">Queue against which the requestor operates.</param>
		public QueueRequestor(IQueueSession session, IQueue queue)
		{
			session_ = session;
			queue_ = queue;
			// The creation order matters because the receiver listens on the temporary queue. A
			// failure partway through leaves earlier objects unreleased, since there is no handle
			// to dispose them.
			tempQueue_ = (ITemporaryQueue)session.CreateTemporaryQueue();
			sender_ = session.CreateSender(queue_);
			receiver_ = session.CreateReceiver(tempQueue_);

		}
		/// <summary>
		/// Sends the request message and waits for a reply message.
		/// </summary>
		/// <param name="message">Message to send for which a reply is expected.</param>
		/// <returns>The response message.</returns>
		public virtual IMessage Request(IMessage message)
		{
	        ThrowIfDisposed();
			// This overwrites any JMSReplyTo the caller set, so replies always come to this
			// requestor's temporary queue.
			message.JMSReplyTo  = tempQueue_;
			sender_.Send(message);
			// Receive has no timeout, so this blocks until a reply arrives. Any message on the
			// temporary queue counts as the reply, and correlation is not checked.
			return receiver_.Receive();
		}
		/// <summary>Closes the requestor _session and temporary queue.</summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>Closes the requestor _session and temporary queue.</summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>Closes the requestor _session and temporary queue.
		/// Implements the protected Dispose pattern</summary>
		/// <param name="disposing">If the method was called directly or by the garbage collector</param>
		protected virtual void Dispose(bool disposing)
		{
			// Only the first call does any work. Later calls, and Request after disposal, find
			// disposed_ already set.
			if (!disposed_)
			{
				if (disposing)
				{
					//Managed objects
					session_.Dispose();
					// The session is disposed before the temporary queue is deleted. The Delete
					// call therefore runs against an already disposed session.
					tempQueue_.Delete();
				}
			}
			disposed_ = true;
			return;
		}
	}
}
