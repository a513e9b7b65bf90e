using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Client;
using IBM.XMS.Client.WMQ;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Provider;
using System;
using System.Collections;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{

	/// <summary>
	/// Enumerator that browses a queue from first to last message. HasMoreElements reads one
	/// message ahead and buffers it, and the next NextElement returns that buffered message.
	/// </summary>
	internal class WmqQueueEnumImpl : IEnumerator
	{
		private readonly WmqV6Session session_;
		private readonly WmqSelector selector_;

		private readonly MQGetMessageOptions gmo_;
		private WmqMsg baseMsg_;

		private MQQueue queue_;
		private bool bufferFull_;
		private object tempAuxObj_;
        private XmsPropertyContext props;

		// Creating the Trace component for this class
		private static readonly TraceComponent tc =
			Tr.Register(typeof(WmqQueueEnumImpl),
				WmqConstants.XmsTraceGroup, //"WMQClient"
				WmqConstants.ResourceBundleName); //"amqmxmsstd.NLS.CWSMQMessages"


		// Constructor
		public WmqQueueEnumImpl(
			WmqV6Session s, MQQueue q, WmqSelector sel, WmqMsg msg, XmsPropertyContext propContext)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqQueueEnumImpl constructor");

			queue_    = q;
			selector_ = sel;
			baseMsg_  = msg;
			session_  = s;
            props = propContext;
			// Setup default MQGetMessageOptions
			gmo_         = new MQGetMessageOptions();
			// NO_WAIT makes an empty queue return at once rather than block. BROWSE_FIRST applies
			// only to the first get and is cleared after it.
			gmo_.Options |= MQC.MQGMO_NO_WAIT | MQC.MQGMO_BROWSE_FIRST;

			if (session_.Fiq == 1)
			{
				gmo_.Options |= MQC.MQGMO_FAIL_IF_QUIESCING;
			}

			// A null buffer from the caller is replaced, so RetrieveMessage always has a WmqMsg to
			// read into.
			if (baseMsg_ == null)
			{
				baseMsg_ = new WmqMsg(new MQMessage(), props);
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "WmqQueueEnumImpl constructor");
		}



		public virtual bool MoveNext()
		{
			// MoveNext reads ahead through HasMoreElements and then takes the buffered message, so
			// Current holds the message that was just moved to.
			bool hasMore = this.HasMoreElements();

			// Get an element if available
			if (hasMore == true)
			{
				tempAuxObj_ = this.NextElement();
			}

			return hasMore;
		} // MoveNext


		public virtual object NextElement()
		{
			try
			{
				object obj = null;

				if (tc.EntryEnabled) Tr.Entry(tc, "NextElement");

				// A message buffered by HasMoreElements is handed out once, and the flag is
				// cleared so the next call reads from the queue.
				if (bufferFull_ == true)
				{
					obj = tempAuxObj_;
					bufferFull_ = false;
				}
				else
				{
					try
					{
						obj         = RetrieveMessage();
						tempAuxObj_ = obj;
					}
					catch (Exception e)
					{
						// Ignore exception and continue
						if (tc.DebugEnabled) Tr.Exception(tc, e);
					}
				}

				// check if any object was returned
				if (obj == null)
				{
					// Once the queue is exhausted, NextElement throws instead of returning null.
					// That exception is then re-wrapped by the outer catch.
					throw XMSErrUtils.NewException(
						typeof(XMSException),
						XMSError.BROWSER_EMPTY_CWSMQ0163,
						null, null, this, tc, null);
				}
				else
				{
					return obj;
				}
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled)
						Tr.Debug(tc, "Exception caught getting messages");
				XMSException xmse = (XMSException) XMSErrUtils.NewException(
					typeof(XMSException),
					XMSError.BROWSER_EXCEPTION_CWSMQ0161,
					null,
					e);
				// Pass this exception back to the connection so any connection.stop
				// gets unblocked and exception is linked correctly
				session_.Connection.DeliverException(xmse,
						session_.Connection.IsClosed);
				throw xmse;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "NextElement");
			}

		} // NextElement


		public virtual bool HasMoreElements()
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "HasMoreElements");

				bool retVal = false;
				WmqMessage message = null;

				if (bufferFull_ == true)
				{
					// If there is already a message in the buffer, then return true.
					if (tc.DebugEnabled)
						Tr.Debug(tc, "HasMoreElements called previously still has cached messages");

					retVal = true;
				}
				else
				{

					// Errors here are swallowed, so a browse failure simply looks like "no more
					// elements".
					try
					{
						// Get the next message and store it in the tempAuxObj_
						message = RetrieveMessage();
					}
					catch (Exception)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, " Exception caught ");
						// Ignore exception and continue
					}

					if (message == null)
					{
						// There are no more messages in the queue, so send back a false value indicating that
						// the caller shouldn't bother calling nextElement.
						retVal = false;
					}
					else
					{
						// Store the message and return a true value indicating there are more messages.
						bufferFull_ = true;
						tempAuxObj_ = message;
						retVal      = true;
					} // if msg == null

				} // if bufferFull_

				// Return the decision to the caller
				return retVal;

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "HasMoreElements");
			}
		} // HasMoreElements


		private WmqMessage RetrieveMessage()
		{
			// The message we will return
			WmqMessage msg = null;

			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "RetrieveMessage");

				// A null queue means a previous browse reached the end and closed it, so the
				// enumerator stays empty from then on.
				if (null == queue_)
				{
					return null;
				}

				// Now loop around until we have a suitable message or the queue is empty
				while(msg == null)
				{
					// The buffer is reused for every get, so leftover data, read position and IDs
					// must be cleared first. Otherwise a get would match on a stale MsgId or
					// CorrelId.
					baseMsg_.ClearMessageData();

					// Reset the message length to be the default, in case the JMS app has modified it.
					baseMsg_.ResetReadPosition();

					// Reset the MsgId/CorrelId of the baseMsg incase the JMS app has
					// modified it and the baseMsg has been previously sent.
					baseMsg_.mqMessage.MessageId = MQC.MQMI_NONE;
					baseMsg_.mqMessage.CorrelationId = MQC.MQCI_NONE;

					try
					{
                        if (baseMsg_ == null)
                        {
                            baseMsg_ = new WmqMsg(new MQMessage(), props);
                        }
						// A version 2 descriptor is tried first. On a descriptor error the same
						// get is retried with version 1.
						baseMsg_.mqMessage.Version = 2;
						queue_.Get(baseMsg_.mqMessage, gmo_);

						// If got here then we have gotten a message

						msg = baseMsg_.CreateXMSMessage(session_);
					}
					catch (MQException mqe)
					{

						bool foundMessage = false;

						// 2026 = MQRC_MD_ERROR
						if (mqe.ReasonCode == 2026)
						{
							// If we have got that then we probably have a v1 message
							// We should really only get this once, but try anyway
							try
							{
								baseMsg_.mqMessage.Version = 1;
								queue_.Get(baseMsg_.mqMessage, gmo_);
								msg = baseMsg_.CreateXMSMessage(session_);
								foundMessage = true;
							}
							catch (MQException mqe2)
							{
								if (tc.DebugEnabled)
								{
									Tr.Debug(tc, " Still a problem browsing msg with a version1 MQMD");
									Tr.Exception(tc, mqe2);
								}
							}

						}

						// If the version 1 retry also fails, the original reason code decides what
						// happens next.
						if(!foundMessage)
						{

							// 2033 = MQRC_NO_MESSAGE_AVAILABLE
							if (mqe.ReasonCode == 2033)
							{

								// The end of the queue closes the handle and nulls it. This also
								// stops Close from trying again and stops later gets.
								try
								{
									if (tc.DebugEnabled)
										Tr.Debug(tc, "No Messages available");

									// Now need to close any queue that did browse successfully		    
									queue_.Close();
								}
								catch (MQException)
								{
									// In the unlikely event that close fails we need to also make sure that we drop the handle.
									// Ignore the close exception
								}
								finally
								{
									// We need to make sure that we do not try to close the queue again.
									queue_ = null;
								}

								return null;
							}
							else
							{
								if (tc.DebugEnabled) Tr.Debug(tc, "Exception caught getting messages");
								XMSException xmse = (XMSException) XMSErrUtils.NewException(
									typeof(XMSException),
									XMSError.BROWSER_EXCEPTION_CWSMQ0161,
									null,
									mqe);

								// Pass this exception back to the connection so any connection.stop
								// gets unblocked and exception is linked correctly
								session_.Connection.DeliverException(xmse,
										session_.Connection.IsClosed);
								throw xmse;
							}//test reason code

						}

					}

					// Apply the selector after getting the message
					if ((selector_.Selector != null) &&
						(! selector_.IsSelected(msg)))
					{
						// The selector has failed so this is not a message TO RETURN
						// so we need to browse down the queue
						if (tc.DebugEnabled)
							Tr.Debug(tc, "retrieveMessage() message rejected");

						msg = null;
					}

					// Switch from BROWSE_FIRST to BROWSE_NEXT for the following gets
					gmo_.Options &= ~MQC.MQGMO_BROWSE_FIRST;
					gmo_.Options |= MQC.MQGMO_BROWSE_NEXT;
				} // while
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Exception caught getting messages");
				XMSException xmse = (XMSException) XMSErrUtils.NewException(
					typeof(XMSException),
					XMSError.BROWSER_EXCEPTION_CWSMQ0161,
					null,
					e);

				// Pass this exception back to the connection so any connection.stop
				// gets unblocked and exception is linked correctly
				session_.Connection.DeliverException(xmse,
						session_.Connection.IsClosed);

				throw xmse;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "RetrieveMessage");
			}

			return msg;
		} // RetrieveMessage

		/// <summary>
		/// Only clears Current. The browse cursor is not rewound, so the enumeration does not
		/// restart.
		/// </summary>
		public virtual void Reset()
		{
			tempAuxObj_ = null;
		} //Reset

		public virtual object Current
		{
			get
			{
				return tempAuxObj_;
			}
		}

		// Provide access to the underlying queue object.
		public virtual MQQueue Queue
		{
			get
			{
				return queue_;
			}
		} // getQueue

		public void Close()
		{
			// A queue already closed at end-of-browse is skipped. MQ errors from closing propagate
			// to the caller.
			if (queue_ != null && queue_.IsOpen == true)
			{
				try
				{
					queue_.Close();
				}
				catch (MQException)
				{
                    throw;
				}
			}
		} // Close
	} // Class
} // Namespace
