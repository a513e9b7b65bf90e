using System.Collections;
using System;
using System.Threading;



using IBM.XMS;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ.Nmqi;
using IBM.WMQ;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Represents the native provider's shadow of a stand-alone async consumer shadow
    /// </summary>
	class WmqAsyncConsumerShadow : WmqConsumerShadow, MQConsumer
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqAsyncConsumerShadow), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

		private static readonly int closeWaitTime = 30000; // in ms

        protected ProviderMessageListener listener;
		private Mutex delayedCloseLock = new Mutex();
		private bool delayedCloseFinished = false;
		private bool isClosed;
		protected MQCBD cbd = null;

        /// <summary>
        /// Constructor
        /// </summary>
		public WmqAsyncConsumerShadow(XmsPropertyContext xmsProps, WmqConsumerOwner helper, WmqDestination destination, String selector, bool nolocal, String subscriptionName)
			: base(xmsProps, helper, destination, selector, nolocal, subscriptionName, null)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WmqAsyncConsumerShadow(XmsPropertyContext,WmqConsumerOwner,WmqDestination,String,Boolean,String)");



			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqAsyncConsumerShadow(XmsPropertyContext,WmqConsumerOwner,WmqDestination,String,Boolean,String)");
		}

        /// <summary>
		/// Closes the provider.
        /// </summary>
        public override void CloseInternal()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CloseInternal()");

			// Zero unless read-ahead is allowed, so the read-ahead close policy is ignored on
			// destinations without read-ahead.
			int closeOption = 0;
			if (destination.GetIntProperty("readAheadAllowed") == 1)
				closeOption = destination.GetIntProperty("readAheadClosePolicy");

			// Policy 2 closes with quiesce; any other value falls through to the plain close path
			// below.
			if (closeOption == 2)
			{
				int mqcloHandling = CMQC.MQCO_QUIESCE;
				mq.MQCLOSE(hconn, phobj, mqcloHandling,
						out compCode,
						out reason);
				// A warning with reason 2458 means the quiesce close could not complete at once,
				// so the close is finished later on the async service thread; this thread waits
				// for that event instead of closing the object itself.
				if(compCode == CMQC.MQCC_WARNING && reason == 2458)
				{
                    lock (delayedCloseLock)
                    {
                        // The async service is resumed before waiting so the callback that
                        // completes the delayed close can run; without it the wait would always
                        // time out.
                        helper.ResumeAsyncService();
                        if (!delayedCloseFinished)
                        {
                            try
                            {
                                // Waits at most closeWaitTime (30000 ms) for the event callback
                                // with reason 2518 to set delayedCloseFinished and pulse;
                                // Monitor.Wait releases delayedCloseLock while waiting, which lets
                                // the callback thread take it.
                                Monitor.Wait(delayedCloseLock, closeWaitTime);
                            }
                            catch (NmqiException e)
                            {
                                // User might have stopped the connection already, which will abort the nmqiCB call that already queued up.
                                // Set flag to not retry the Close operation since we've already stopped the connection from within the
                                // exception listener thread.

                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, e);

                                lock (delayedCloseLock)
                                {
                                    delayedCloseFinished = true;
                                    Monitor.PulseAll(delayedCloseLock);
                                }
                            }
                            catch (ThreadInterruptedException e)
                            {
                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, e);
                            }

                            // Reached after a timeout or an interrupted wait; without the
                            // completion signal the close is reported as failed and the method
                            // leaves without removing the consumer or stopping the service.
                            if (!delayedCloseFinished)
                            {
                                Exception ex = XMSErrUtils.NewException(typeof(IllegalStateException), "XMSWMQ2001", new object[] { destination.Name }, null, null);
                                if (tc.EntryEnabled)
                                    Tr.Exit(tc, "CloseInternal()");
                                throw ex;
                            }
                        }
                        // Stops the async service only after the delayed close has completed, and
                        // before the temporary queue is closed.
                        helper.Stop();      // Stop the async service before closing the temporary queue
                    }
				}
				else
				{
					// Any result other than the delayed-close warning is checked here; on success
					// the object is already closed, so the method returns without deregistering or
					// closing again.
					WmqMessageConsumer.CheckNmqiCallSuccess(destination.IsTopic ? "XMSWMQ2003" : "XMSWMQ2000", destination.Name, "XMSC_DESTINATION_NAME",
										compCode, reason, env, "XN00M001", helper.GetConnection(), hconn);

					// We'll need to remove this regardless since we're closing the hObj
					helper.RemoveAsyncConsumer();

					if (tc.EntryEnabled)
						Tr.Exit(tc, "CloseInternal()");
					return;
				}
			}

			// Close subscriptions
			if (destination.IsTopic)
			{
				// On a topic the subscription handle is closed before the object handle.
				mq.MQCLOSE(hconn, phsub, CMQC.MQCO_NONE, out compCode, out reason);

				WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0025", destination.Name,
					"XMSC_DESTINATION_NAME", compCode, reason, env, "XN004009", helper.GetConnection(), hconn);
			}

			// Deregister message listener before closing
			DeregisterMessageListener();

			mq.MQCLOSE(hconn, phobj,
					  CMQC.MQCO_NONE,
					  out compCode,
					  out reason);

			// Set state flag
			isClosed = true;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CloseInternal()");
		}

        /// <summary>
        /// Builds a callback descriptor that routes message and event callbacks on this consumer's
        /// handle to Consumer.
        /// </summary>
        internal MQCBD ComputeCBD()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ComputeCBD()");

			MQCBD cbd = env.NewMQCBD();
            
            cbd.mqConsumer = this;
            cbd.CallbackType = CMQC.MQCBT_MESSAGE_CONSUMER;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ComputeCBD()");
            return cbd;
        }

        /// <summary>
        /// this method is invoked when message is available for this consumer.
        /// </summary>
        public void Consumer(IBM.WMQ.Nmqi.Phconn hconn, MQMessageDescriptor mqmd, MQGetMessageOptions mqgmo, byte[] pBuffer, MQCBC mqcbc)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Consumer(Hconn, MQMessageDescriptor, MQGetMessageOptions, byte[], MQCBC)");

			try
			{
				int callType = mqcbc.CallType;
				if (callType == CMQC.MQCBCT_MSG_REMOVED)
				{
					// The marshal is created on first delivery and reused for later ones.
					if (receiveMarshal == null)
					{
						receiveMarshal = new WmqReceiveMarshal((WmqSession)helper, destination);
					}

					// MessageLength in CONSUMER call type gets us the length of the message body, not the MQMD
					int length = mqcbc.DataLength;
					if (length <= 0 && tc.DebugEnabled)
						Tr.Debug(tc, "GetMsgAsync (empty message)");

					// Construct the provider message
					receiveMarshal.ImportMQMDMesageBuffer(mqmd, pBuffer, 0, length);
					// Stays null when the buffer cannot be turned into a provider message;
					// Poisonous then treats the message as poison.
					ProviderMessage pMsg = null;

					try {
						pMsg = receiveMarshal.ExportProviderMessage();
					}
					catch (XMSException xmse)
					{
						if (tc.DebugEnabled)
							Tr.Exception(tc, xmse);

						// We should really acknowledge something about the message, even if it is a corrupt read. There's no way to get a better backout count.
						// We'll invoke the exception listener and get out of here, since the poison message methods require a pMsg.
						try {
							helper.GetConnection().DriveExceptionListener(xmse, false);
						}
						catch (XMSException xmse2)
						{
							if (tc.DebugEnabled)
								Tr.Exception(tc, xmse2);

							Hashtable ffdcInserts = new Hashtable();
							ffdcInserts.Add("Exception1", xmse);
							ffdcInserts.Add("Exception2", xmse2);
							ffdcInserts.Add("Destination", destination.Name);
							ffdcInserts.Add("Marshal", receiveMarshal);

							FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN004003", null, new object[] {ffdcInserts});
						}
					}

					// Copies exactly DataLength bytes so the poison handler gets only the message
					// body; a length of zero gives an empty array, while a negative length would
					// make the allocation throw.
					byte[] arr = new byte[length];
					Buffer.BlockCopy(pBuffer, 0, arr, 0, length);

					bool isPoisonous = Poisonous(mqmd, pMsg, arr);

					// A message is counted for acknowledgement only when it was read and is not
					// poison and the get ran under syncpoint; with syncpoint-if-persistent a
					// non-persistent message is left out, as it was not taken under syncpoint.
					if (pMsg != null && !isPoisonous && (mqgmo.Options & CMQC.MQGMO_NO_SYNCPOINT) != CMQC.MQGMO_NO_SYNCPOINT)
					{
						try
						{
							if (pMsg.JMSDeliveryMode != DeliveryMode.NonPersistent || (mqgmo.Options & CMQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != CMQC.MQGMO_SYNCPOINT_IF_PERSISTENT)
								// Accounting for the operation performed.
								helper.OperationPerformed(Operation.GET, true);
						}
						catch (XMSException e)
						{
							if (tc.DebugEnabled)
								Tr.Exception(tc, e);

							try
							{
								helper.GetConnection().DriveExceptionListener(e, false);
							}
							catch (XMSException e2)
							{
								if (tc.DebugEnabled)
									Tr.Exception(tc, e2);

								Hashtable inserts = new Hashtable();
								inserts.Add("exception1", e);
								inserts.Add("exception2", e2);
								inserts.Add("destination", destination.Name);
								inserts.Add("syncpoint", pMsg);

								FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN00M005", null, new object[] { inserts });
							}
						}
					}

					// Poison messages have already been moved aside and are never passed to the
					// listener.
					if(!isPoisonous)
					{
						HonourNoLocal(mqmd, pMsg);
					}
				}
				else if (callType == CMQC.MQCBCT_MSG_NOT_REMOVED)
				{
                    ProviderMessage poisonMsg = null;

					try
					{
						// Re-gets exactly the message offered by the callback by matching its
						// message token, with no wait.
						MQGetMessageOptions gmo = ComputeGMO(0);
						gmo.MatchOptions = CMQC.MQMO_MATCH_MSG_TOKEN;
						gmo.MsgToken = mqgmo.MsgToken; // Set the msg token
						poisonMsg = GetMsg(gmo, mqcbc.DataLength, true);
					}
					catch(XMSException e)
					{
						if(tc.DebugEnabled)
							Tr.Exception(tc, e);

						try {
							helper.GetConnection().DriveExceptionListener(e, false);
						}
						catch (XMSException e2)
						{
							if (tc.DebugEnabled)
								Tr.Exception(tc, e2);

							Hashtable ffdcInserts = new Hashtable();
							ffdcInserts.Add("Exception1", e);
							ffdcInserts.Add("Exception2", e2);
							ffdcInserts.Add("Destination", destination.Name);
							ffdcInserts.Add("Msg type", "persistent");

							FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN00M002", null, new object[] {ffdcInserts});
						}
					}
                    // Update the acknowledge count if the destination is a queue
                    // check for the topic we already accounded for the operation performed in GetMsg()
                    if (destination.IsQueue)
                        helper.OperationPerformed(Operation.GET, true);
                    // poisonMsg is null when the get failed; it is still passed on and, when
                    // nolocal is set, compared as null against the connection ID.
                    HonourNoLocal(mqmd, poisonMsg);
				}
				else if (callType == CMQC.MQCBCT_EVENT_CALL) // event
				{
					try
					{
						int reason = mqcbc.Reason;
						int compCode = mqcbc.CompCode;

						// Reason 2518 signals that the delayed close has finished; this releases
						// the thread waiting in CloseInternal.
						if (compCode == CMQC.MQCC_FAILED && reason == 2518)
						{
							// Notify the stop blocks
							lock (delayedCloseLock)
							{
								delayedCloseFinished = true;
								Monitor.PulseAll(delayedCloseLock);
							}
						}
						else if (compCode == CMQC.MQCC_FAILED && reason == 2517)
						{
							Hashtable ffdcInserts = new Hashtable();
							ffdcInserts.Add("Destination", destination.Name);
							ffdcInserts.Add("Reason", reason);

							FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN00M003", null, new object[] { ffdcInserts });
						}
						else
						{
							WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ2002", destination.Name,
											"XMSC_DESTINATION_NAME",
											compCode, reason, env, "XN004004",
											helper.GetConnection(), hconn.HConn);
						}
					}
					catch (XMSException e)
					{
						if (tc.DebugEnabled)
							Tr.Exception(tc, e);

						try
						{
							helper.GetConnection().DriveExceptionListener(e, false);
						}
						catch (XMSException e2)
						{
							if (tc.DebugEnabled)
								Tr.Exception(tc, e2);

							Hashtable ffdcInserts = new Hashtable();
							ffdcInserts.Add("Exception1", e);
							ffdcInserts.Add("Exception2", e2);
							ffdcInserts.Add("Destination", destination.Name);
							ffdcInserts.Add("Marshal", receiveMarshal);

							FFDCFilter.WriteFFST("WmqAsyncConsumer,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN004005", null, new object[] { ffdcInserts });
						}
					}
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Consumer(Hconn, MQMessageDescriptor, MQGetMessageOptions, byte[], MQCBC)");
			}
		}

		/// <summary>
		/// Passes the message to the listener unless nolocal is set and the message carries this
		/// connection's ID.
		/// </summary>
		private void HonourNoLocal(MQMessageDescriptor mqmd, ProviderMessage msg)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HonourNoLocal(MQMessageDescriptor, ProviderMessage)", new Object[] { mqmd, msg });

			if (nolocal)
			{
				String connUID = ((WmqSession)helper).GetConnection().ConnectionId;
				String jmsIBMConnId = null;
				if (msg != null)
				{
					try
					{
						jmsIBMConnId = msg.GetStringProperty("JMS_IBM_ConnectionID");
					}
					catch (XMSException xmse)
					{
                        if (tc.EntryEnabled)
                            Tr.Exception(tc, xmse);

						Hashtable ffdcInserts = new Hashtable();
						ffdcInserts.Add("Exception", xmse);
						ffdcInserts.Add("Destination", destination.Name);
						ffdcInserts.Add("msg", msg);

						FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,HonourNoLocal(MQMD,ProviderMessage)", "XN00M004", null, new object[] {ffdcInserts});
					}
				}

				// A null message or missing property gives a null ID, which never equals connUID,
				// so such a message is still delivered.
				if (!connUID.Equals(jmsIBMConnId))
				{
					listener.OnMessage(msg);
				}
				else
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, Convert.ToString(this) + "::noLocal, Message disgarded as ConnectionID matched our ConnectionID", new Object[]{connUID, jmsIBMConnId});
				}
			}
			else
			{
				listener.OnMessage(msg);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "HonourNoLocal(MQMessageDescriptor, ProviderMessage)", new Object[] { mqmd, msg });
		}

		/// <summary>
		/// Returns true when the message has been handled outside normal delivery: moved aside as
		/// poison, or the consumer rolled back and removed after an error.
		/// </summary>
		private bool Poisonous(MQMessageDescriptor mqmd1, ProviderMessage msg, byte[] pBuffer)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)");

			try
			{
				// A message that could not be read has no usable backout count, so it is moved
				// aside at once.
				if(msg == null)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "message does not contain a provider message. Moving to the backout queue");

					InitialisePoison();
					poison.HandlePoisonMessage(mqmd1, pBuffer);

					if (tc.EntryEnabled)
						Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)", new Object[] { mqmd1, msg });
					return true;
				}

				// A first delivery is never poison, so the backout queue handler is not set up at
				// all.
				if(mqmd1.BackoutCount == 0)
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)", new Object[] { mqmd1, msg });
					return false;
				}

				try
				{
					if (hobj != null && hobj.Handle != -1 || hobj.Handle != CMQC.MQHO_NONE)
					{
						InitialisePoison();

						// Check if the message whose backout count is not 0 is poisonous, handle it if so
						if (poison.ShouldMessageBeRequeued(mqmd1.BackoutCount))
						{
							poison.HandlePoisonMessage(mqmd1, pBuffer);

							if (tc.EntryEnabled)
								Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)");
							return true;
						}
					}
				}
				catch (XMSException e)
				{
					// A failure with an invalid object handle after this consumer closed only
					// means the message arrived late and is dropped; any other linked failure goes
					// to the outer handler.
					if (e.LinkedException != null)
					{
						MQException nmqie = (MQException)e.LinkedException;
						if (nmqie.Reason == CMQC.MQRC_HOBJ_ERROR && isClosed)
						{
							// The user has already closed this consumer, we don't have to worry
							// about whether a message is poisonous or not, so just drop it
							if (tc.DebugEnabled)
								Tr.Exception(tc, e);
						}
						else
						{
							// Can't do much, we will throw this exception to the outer exception handler
							throw;
						}
					}
				}
			}
			catch (XMSException e)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);

				Hashtable ffdcInserts = new Hashtable();
				ffdcInserts.Add("XMSC_INSERT_EXCEPTION", e);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "WmqAsyncConsumerShadow::Poisonous()", new Object[] { "XMSWMQ0036", ffdcInserts });
				
				try
				{
					// Only persistent messages matter
					if (msg != null && msg.JMSDeliveryMode == DeliveryMode.Persistent)
					{
						// Determine whether the connection is broken
						bool connectionIsBroken = IsConnectionBroken(e);
						helper.GetConnection().DriveExceptionListener(e, connectionIsBroken);
					}
	
					// Other kind of processing, seen as a processing failed. Rollback and close the async
					// consumer
					if (helper is WmqSession)
						((WmqSession)helper).Rollback(true);
					helper.RemoveAsyncConsumer();
				}
				catch (XMSException e2)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, e2);
					// Eat the exception because nothing can be done
					Hashtable inserts = new Hashtable();
					inserts.Add("exception1", e);
					inserts.Add("exception2", e2);
					inserts.Add("destination", destination.Name);
					inserts.Add("mqmd", mqmd1);
					FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,ByteNuffer,MQCBC)", "XN00M006", null, new object[] {inserts});	
				}

				if (tc.EntryEnabled)
					Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)");

				// Reported as poisonous so the caller neither counts nor delivers a message whose
				// handling failed.
				return true;
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)");

			return false;			
		}

		/// <summary>
		/// Determine whether the connection has broken or not using
		/// the exception
		/// </summary>
		protected bool IsConnectionBroken(Exception e)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "IsConnectionBroken(Exception)");

			bool connectionIsBroken = false;

			if (e is XMSException)
			{
				XMSException xmse = (XMSException)e;
				connectionIsBroken = IsConnectionBroken(xmse.LinkedException);
			}
			else if (e is MQException)
			{
				int reason = ((MQException)e).Reason;
				connectionIsBroken = WmqReason.IsConnectionBroken(reason);
			}
			else if (e is NmqiException)
			{
				int reason = ((NmqiException)e).Reason;
				connectionIsBroken = WmqReason.IsConnectionBroken(reason);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "IsConnectionBroken(Exception)");

			return connectionIsBroken;
		}

        /// <summary>
        /// Deregisters the message listener
        /// </summary>
		protected void DeregisterMessageListener()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "DeregisterMessageListener()");

			// Async service is suspended under the connection lock because callbacks cannot be
			// changed while it is delivering on this connection.
			lock (helper.HconnLock)
			{
				helper.SuspendAsyncService();
				try
				{
					mq.MQCB(hconn,
							CMQC.MQOP_DEREGISTER,
							cbd,
							hobj,
							env.NewMQMD(),
							env.NewMQGMO(),
							out compCode,
							out reason);

					WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0021", destination.Name, "XMSC_DESTINATION_NAME",
							compCode, reason, env, "XN004002", helper.GetConnection(), hconn);

					helper.RemoveAsyncConsumer();
				}
				finally
				{
					// Resume async service after deregister call
					helper.ResumeAsyncService();
				}
				// Clearing cbd after deregistering means a later registration builds a fresh
				// descriptor.
				cbd = null;
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "DeregisterMessageListener()");
		}

		internal override void Initialize()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Initialize()");



			base.Initialize();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Initialize()");
		}

        /// <summary>
        /// sets the message listener
        /// </summary>
        internal override ProviderMessageListener MessageListener
		{
            set {
			    if (tc.EntryEnabled)
				    Tr.Entry(tc, "MessageListener.set()");

			    // Only a change between null and non-null registers or deregisters the callback;
			    // replacing one listener with another keeps the existing registration.
			    if (listener != null && value != null)
			    {
				    listener = value;
			    }
			    else if (listener != null && value == null)
			    {
				    DeregisterMessageListener();
				    listener = value;
			    }
			    else if (listener == null && value != null)
			    {
				    // The field is set before registration so the first callback finds the
				    // listener; it is cleared again if registration fails.
				    listener = value;
				    try
				    {
					    RegisterMessageListener();
				    }
				    catch
				    {
					    listener = null;
					    throw;
				    }
			    }
			    else if (listener == null && value == null)
			    {
				    listener = value;
			    }

			    if (tc.EntryEnabled)
				    Tr.Exit(tc, "MessageListener.set()");
            }
		}
		
		/// <summary>
        /// Returns the next message.
        /// </summary>
		/// <param name="timeOut">The receive timeout in milliseconds</param>
        /// <returns>Always returns null.</returns>
		internal override ProviderMessage ReceiveInternal(long timeOut)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReceiveInternal(long)",  new Object[] { timeOut });

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ReceiveInternal(long)", new Object[] { timeOut });
			return null;
		}

		/// <summary>
		/// Create a message retrieval object out of the wait interval and also does a few
		/// standard setup/computation 
		/// </summary>
		/// <param name="waitTime">the wait interval for the CB call.</param>
		/// <returns>returns the constructed message retrieval object</returns>
		internal override MQGetMessageOptions ComputeGMO(int waitTime)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputeGMO(int)", new Object[] { "WaitIntervel", waitTime });

			// Getting the gmo from the base class, this is where the basic consumer specific settings
			// and consumer type setting take place
			MQGetMessageOptions gmo = base.ComputeGMO(waitTime);

			// This is a async get
			int getOptions = gmo.Options;

			// This is the most obvious waitOption setting for the gmo
			getOptions &= ~CMQC.MQGMO_WAIT;
			getOptions |= CMQC.MQGMO_NO_WAIT;

			gmo.Options = getOptions;

			// Return the constructed gmo
			if (tc.EntryEnabled)
				Tr.Exit(tc, "ComputeGMO(int)", new Object[] { "WaitIntervel", waitTime });
			return gmo;
		}

        /// <summary>
        /// Registers the message listener
        /// </summary>
		protected void RegisterMessageListener()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "RegisterMessageListener()");

			cbd = ComputeCBD();
			ResetMQMD();

			// The wait interval is zero because ComputeGMO always forces no-wait.
			MQGetMessageOptions newGMO = ComputeGMO(0);

			lock (helper.HconnLock)
			{
				helper.SuspendAsyncService();
				try
				{
					mq.MQCB(hconn,
							CMQC.MQOP_REGISTER,
							cbd,
							hobj,
							mqmd,
							newGMO,
							out compCode,
							out reason);

					WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0020", destination.Name, "XMSC_DESTINATION_NAME",
							compCode, reason, env, "XN004001", helper.GetConnection(), hconn);
				}
				finally
				{
					// Resume async

					helper.ResumeAsyncService();
				}

				// The consumer is counted only after the registration check succeeded; a failed
				// MQCB throws before this.
				helper.AddAsyncConsumer();
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "RegisterMessageListener()");
		}

        /// <summary>
        /// sets the message listener
        /// </summary>
        internal void SetMessageListener(ProviderMessageListener listener)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetMessageListener(ProviderMessageListener)");

			if (this.listener != null && listener != null)
			{
				this.listener = listener;
			}
			else if (this.listener != null || listener != null)
			{
				if (listener != null)
				{
					RegisterMessageListener();
				}
				else
				{
					DeregisterMessageListener();
				}
				this.listener = listener;
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "SetMessageListener(ProviderMessageListener)");
		}

	}
}
