/*
 * Manages publish/subscribe subscriptions by exchanging command messages with a queued broker.
 * Commands such as RegSub and DeregSub are built as RFH1 or RFH2 broker messages and put to the
 * broker's control queue. Replies arrive on SYSTEM.JMS.REPORT.QUEUE and are matched by a
 * correlation ID equal to the command's message ID. Opening a subscription opens its subscriber
 * queue, puts a deferred DeregSub, puts a RegSub and checks the reply; closing sends DeregSub,
 * clears leftover messages and cancels the deferred message by its saved ID. The open methods
 * store their session in a shared field, which the private send and reply helpers read.
 */
using System;
using System.Diagnostics;
using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS;
using IBM.XMS.Client.WMQ.Common;
using System.Text;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
	/// <summary>
	/// Holds one session reference, set by the constructor and overwritten by
	/// OpenDurableSubscription and OpenSubscription with their session argument. Later sends and
	/// reply waits go through that session's queue manager, broker settings and reply queue.
	/// </summary>
	internal class WmqSubscriptionEngine
	{
		/// <summary>
		/// Trace component shared by all instances. The trace calls in this class are guarded by
		/// its EntryEnabled or DebugEnabled flag, so trace strings are built only when tracing is
		/// on.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqSubscriptionEngine), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
		/// <summary>
		/// When true, CloseSubscription returns at once without contacting the broker.
		/// </summary>
		private bool closed_;
		/// <summary>
		/// Null until StartCleanup runs. Close checks for null, so calling Close without
		/// StartCleanup does nothing.
		/// </summary>
		private WmqCleanupHandle cleanupHandle_;
		/// <summary>
		/// Supplies the queue manager, connection, broker info, FIQ setting, broker timeout and
		/// cached reply queue used by the private helpers.
		/// </summary>
		private WmqV6Session session_;

		/// <summary>
		/// Only stores the session; no queue or broker work happens until a method is called.
		/// </summary>
		internal WmqSubscriptionEngine(WmqV6Session s)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor()");

			session_ = s;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ctor()");
		}

		/// <summary>
		/// Closes the cleanup handle if StartCleanup created one. Open subscriptions are not
		/// deregistered here; that needs CloseSubscription or CloseDurableSubscription.
		/// </summary>
		public void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close()");

			if (cleanupHandle_ != null)
				cleanupHandle_.Close();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close()");
		}

		/// <summary>
		/// Builds the cleanup handle from the session's connection and resolved queue manager name,
		/// so both must be available on session_ when this runs.
		/// </summary>
		internal void StartCleanup()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "StartCleanup()");

			cleanupHandle_ = WmqCleanupHandle.CreateCleanUpHandle(session_.Connection, session_.ResolvedQmName);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "StartCleanup()");
		}

		/// <summary>
		/// Derives a unique session name by putting a short-lived message to
		/// SYSTEM.JMS.REPORT.QUEUE and keeping the message ID the queue manager assigned to it. The
		/// message is then got back so it does not stay on the queue.
		/// </summary>
		internal byte[] CreateSessionName(WmqV6Session mqs)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateSessionName()");

			byte[] sessionName = null;

			MQQueueManager queueManager = mqs.QueueManager;
			MQQueue sessionNameQueue = null;

			try
			{
				// Open the report queue
				sessionNameQueue = queueManager.AccessQueue("SYSTEM.JMS.REPORT.QUEUE", CMQC.MQOO_INPUT_SHARED | CMQC.MQOO_OUTPUT | CMQC.MQOO_FAIL_IF_QUIESCING);

				// Create the message that we will use for the session name
				MQMessage sessionMessage = new MQMessage();

				MQPutMessageOptions pmo = new MQPutMessageOptions();
				// The FIQ put option is taken from session_ rather than from the mqs argument.
				if (session_.Fiq == 1)
				{
					pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
				}

				// The body is a fixed marker and its content does not matter, because only the
				// message ID is kept. Non-persistent with an expiry of 1 means a copy that is not
				// got back expires soon instead of staying on the queue.
				sessionMessage.WriteString("sessGen");
				sessionMessage.Expiry = 1;
				sessionMessage.Persistence = CMQC.MQPER_NOT_PERSISTENT;
				sessionNameQueue.Put(sessionMessage, pmo);

				//Now save the message id as the session name
				sessionName = sessionMessage.MessageId;

				try
				{
					// The message object still carries the ID set by the put, so this get with
					// default options looks for that same message and removes it.
					sessionNameQueue.Get(sessionMessage);
				}
				catch (MQException mqe)
				{
					// No message available means the message already expired or was taken, and the
					// name is still usable. Other reasons are rethrown and wrapped by the outer
					// catch.
					if (mqe.ReasonCode != CMQC.MQRC_NO_MSG_AVAILABLE)
					{
						throw;
					}
				}

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "CreateSessionName() : Session name as byte[] is as follow : (see below)");
					Tr.Bytes(tc, sessionName);
				}
			}
			catch (MQException mqe)
			{
				// MQ failures become XMSException CWSMQ0006, with the MQException linked as the
				// cause.
				if (tc.DebugEnabled)
					Tr.Exception(tc, mqe);

				// Wrap the MQException in an XMSException
				throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { mqe, "WmqSubscriptionEngine.CreateSessionName" }, mqe);
			}
			finally
			{
				// Close failures are only traced, so they neither replace the result nor replace
				// an exception already being thrown.
				try
				{
					if (sessionNameQueue != null)
						sessionNameQueue.Close();
				}
				catch (MQException mqe)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, mqe);
				}

				if (tc.EntryEnabled)
					Tr.Exit(tc, "CreateSessionName()");
			}

			return sessionName;
		}

		/// <summary>
		/// Chooses the subscriber queue name from the subscription's durability, shared flag and
		/// QueueName, opens the queue and writes the resolved name back into sub.QueueName. Later
		/// broker commands send that name as MQPSQName. QueueName must not be null, because it is
		/// trimmed first.
		/// </summary>
		private MQQueue OpenSubscriberQueue(WmqV6Session mqs, WmqSubscription sub, int fiqBehaviour)
		{
			try
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "OpenSubscriberQueue()");

				// Variable declaration and initialisation
				MQQueue subscriberQueue = null;
				string prefix;
				// Base read options. FIQ is added when fiqBehaviour is 1, and browse is added when
				// a non-empty selector is set.
				int openOptions = CMQC.MQOO_INPUT_AS_Q_DEF | CMQC.MQOO_INQUIRE | CMQC.MQOO_SAVE_ALL_CONTEXT;

				// Set the open options to use FIQ if the fiqBehaviour parameter says to
				if (fiqBehaviour == 1)
				{
					openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
				}

				// Set the required open options if a message selection value has been set
				if (sub.Selector != null && sub.Selector.Length > 0)
				{
					openOptions |= CMQC.MQOO_BROWSE;
				}

				// Work out the prefix that should be used
				if (sub.Durable)
				{
					// Durable subscriptions must use queues beginning SYSTEM.JMS.D., non-durable
					// ones SYSTEM.JMS.ND. Any other name is rejected below with CWSMQ0342,
					// carrying the name and the expected prefix; for example "MY.QUEUE" on a
					// durable subscription fails.
					prefix = "SYSTEM.JMS.D.";
				}
				else
				{
					prefix = "SYSTEM.JMS.ND.";
				}

				// If no QueueName or Prefix has been set in the subscription then we need to build
				// one and set it in the subscription so that we know it for resume and close
				if (sub.QueueName.Trim().Equals("") && !sub.SharedQueue)
				{
					// A blank name without a shared queue becomes a dynamic queue pattern ending
					// in '*', which the first branch below hands to the model queue. A blank name
					// with SharedQueue set falls through to the prefix check and fails, since an
					// empty string does not start with the prefix.
					if (sub.Durable)
					{
						sub.QueueName = "SYSTEM.JMS.D.*";
					}
					else
					{
						sub.QueueName = "SYSTEM.JMS.ND.*";
					}
				}
				else if (!sub.QueueName.StartsWith(prefix))
				{
					//Throw a specific exception
					XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_SUBQ_PREFIX_CWSMQ0342", new object[] { sub.QueueName, prefix }, null, null, tc, null);
					if (tc.DebugEnabled)
						Tr.Exception(tc, xmse);
					throw xmse;
				}

				try
				{
					// See if we need a non-shared queue
					// Either for a non-shared consumer or one that is being re-opened
					if (sub.QueueName.EndsWith("*") && !sub.SharedQueue)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "OpenSubscriberQueue() : Opening new non-shared subscriber queue");

						// The pattern is passed as the dynamic queue name for
						// SYSTEM.JMS.MODEL.QUEUE, so the queue manager creates a new queue and
						// replaces the '*' with generated characters. Reading Name back gives the
						// real name; for example "SYSTEM.JMS.ND.*" becomes a complete
						// SYSTEM.JMS.ND. name.
						subscriberQueue = mqs.QueueManager.AccessQueue("SYSTEM.JMS.MODEL.QUEUE", openOptions, null, sub.QueueName, null);
						sub.QueueName = subscriberQueue.Name.Trim();

						if (tc.DebugEnabled && sub != null)
						{
							Tr.Debug(tc, "OpenSubscriberQueue() : (1) Using non-shared queue approach.");
							Tr.Debug(tc, "OpenSubscriberQueue() : Model:  SYSTEM.JMS.MODEL.QUEUE");
							Tr.Debug(tc, "OpenSubscriberQueue() : Prefix: " + prefix);
							Tr.Debug(tc, "OpenSubscriberQueue() : QName:  " + sub.QueueName);
						}
					}
					else if (sub.SharedQueue)
					{
						// A shared queue was requested
						subscriberQueue = mqs.QueueManager.AccessQueue(sub.QueueName, openOptions);
						// Shared queues are opened by their exact name. The name is read back
						// trimmed because queue names come back padded with blanks.
						sub.QueueName = subscriberQueue.Name.Trim();

						if (tc.DebugEnabled && sub != null)
						{
							Tr.Debug(tc, "OpenSubscriberQueue() : (2) Using shared queue approach.");
							Tr.Debug(tc, "OpenSubscriberQueue() : Prefix: " + prefix);
							Tr.Debug(tc, "OpenSubscriberQueue() : QName:  " + sub.QueueName);
						}
					}
					else
					{
						// We must be trying to open a durable subscription that was previously authorised to use a non-shared queue
						if (tc.DebugEnabled)
							Tr.Debug(tc, "OpenSubscriberQueue() : Must be re-opening a non-shared queue for an existing subscription");
						// Reached for a non-shared name with no '*', such as the queue the broker
						// reports for an existing durable subscription. That queue is opened by
						// its exact name.
						subscriberQueue = mqs.QueueManager.AccessQueue(sub.QueueName, openOptions);
						sub.QueueName = subscriberQueue.Name.Trim();

						if (tc.DebugEnabled && sub != null)
						{
							Tr.Debug(tc, "OpenSubscriberQueue() : (3) Using non-shared queue approach.");
							Tr.Debug(tc, "OpenSubscriberQueue() : Prefix: " + prefix);
							Tr.Debug(tc, "OpenSubscriberQueue() : QName:  " + sub.QueueName);
						}
					}
				}
				catch (MQException mqe)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, mqe);

					// Open failures become XMSException CWSMQ0006. The prefix error above is
					// thrown before this try and is not wrapped again.
					throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { mqe, "WmqSubscriptionEngine.OpenSubscriberQueue" }, mqe, null, null, "XMS_WMQ_130");
				}
				// The caller owns the returned open queue and must close it, or delete it.
				return subscriberQueue;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "OpenSubscriberQueue()");
			}
		}

		/// <summary>
		/// Opens or resumes a durable subscription. It opens the subscriber queue from qName, puts
		/// a deferred DeregSub, then puts an exclusive RegSub. For a non-shared queue it also reads
		/// that reply and puts a second RegSub naming the broker's queue. It then checks the final
		/// reply and compares the broker's stored queue manager, queue, user data and topic with
		/// the request. A mismatch in user data or topic rebuilds the subscription; a mismatch in
		/// queue manager or queue fails.
		/// </summary>
		internal WmqSubscription OpenDurableSubscription(WmqV6Session s,
													WmqDestination t,
													string selector,
													bool noLocal,
													bool sharedQueue,
													string qName,
													string subName)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "OpenDurableSubscription()");

			// Variable declaration and initialisation
			byte[] brokerReplyCorrelId = null;
			// Correlation ID the broker reports, as hex text, in its final reply. On success it
			// replaces the one above.
			byte[] registeredCorrelId = null;
			// Message ID of the deferred DeregSub, which CancelDeferredMessage needs to withdraw
			// that message.
			byte[] deferredMessageId = null;
			// Overwrites the shared session, so the send and reply helpers below use s.
			session_ = s;

			WmqSubscription newSubscription = new WmqSubscription(s, t);
			// Replaced by newSubscription, or by the recursive call's result, before returning.
			WmqSubscription returnedSubscriptionObject = new WmqSubscription(s, t);
			newSubscription.Selector = selector;
			newSubscription.NoLocal = noLocal;
			newSubscription.SharedQueue = sharedQueue;
			newSubscription.Durable = true;
			newSubscription.Topic = t.Name;

			// Generate an ASCII9 compatible string for clientId, selector and subname
			string escapedClientIdBytes = newSubscription.EscapeString(s.Connection.ClientID);
			// The escaped selector is what goes into the sel="..." user data when the broker
			// filters messages.
			string escapedSelectorBytes = newSubscription.EscapeString(selector);

			newSubscription.ClientId = escapedClientIdBytes;
			newSubscription.QmgrName = session_.QueueManager.Name;
			newSubscription.QueueName = qName;
			// Runs before the try block below, so if opening the queue fails, none of the cleanup
			// in the catch runs. With a blank qName and no shared queue, this opens a new dynamic
			// queue from the SYSTEM.JMS.D.* pattern.
			newSubscription.SubscriberQueue = OpenSubscriberQueue(session_, newSubscription, session_.Fiq);
			newSubscription.SubName = subName;

			string userSubData = "";
			string fullSubName = null;
			string registeredQueueName = null;

			// Options value for the deferred DeregSub; the register steps later replace it.
			int regOpts = 65536;

			MQPutMessageOptions pmo = new MQPutMessageOptions();
			MQMessage outboundMessage = new MQMessage();
			MQMessage brokerReply = new MQMessage();

			WmqBrokerMsg brokerMessage;
			// Cleanup flags read by the catch at the end. cancelDeferred withdraws the deferred
			// DeregSub, and cancelRegistration sends a DeregSub for the registration.
			// fatalFailure, when false, lets the catch close the subscriber queue, deleting it
			// when it is non-shared.
			bool cancelDeferred = false;
			bool cancelRegistration = false;
			bool fatalFailure = false;

			try
			{
				// get session name
				string clientId = session_.Connection.ClientID;

				// If the user hasn't provided a client identifier then we must not allow
				// them to create a durable subscription.
				if (clientId == null)
				{
					// The subscription name includes the client ID, so without one the open is
					// refused with CWSMQ0115. No broker command has been sent yet, and with all
					// three flags false the catch only closes the subscriber queue.
					throw XMSErrUtils.NewException(typeof(XMSException), "CLIENTID_NOTSET_CWSMQ0115", new object[0]);
				}

				// The format is JMS:<queue manager>:<client ID>:<subscription name>, with each
				// part passed through EscapeString. For example, QM1, app1 and sub1 give
				// JMS:QM1:app1:sub1 when escaping leaves them unchanged. Here the value is only
				// traced; the sent name comes from GetEscapedFullName in
				// SendBrokerMessageInternal.
				fullSubName = "JMS:" +
					newSubscription.EscapeString(session_.QueueManager.Name != null ? session_.QueueManager.Name.Trim() : null) +
					":" +
					newSubscription.EscapeString(clientId) +
					":" +
					newSubscription.EscapeString(subName);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "OpenDurableSubscription() : FullSubscription Name = " + fullSubName);

				// Set selection criteria
				if (newSubscription.Selector != null && newSubscription.Selector.Length > 0)
				{
					// Broker-side selection applies only when BrokerMessageSelection is 1.
					// Otherwise userSubData stays empty even with a selector, and this value is
					// what is later compared with the broker's stored user data.
					if (session_.Connection.BrokerMessageSelection == 1)
					{
						userSubData = "sel=\"" + escapedSelectorBytes + "\"";

						if (tc.DebugEnabled)
							Tr.Debug(tc, "OpenDurableSubscription() : Requested BrokerSide selection : User testSubscription Data = " + userSubData);
					}
				}
				else
				{
					userSubData = "";
					if (tc.DebugEnabled)
						Tr.Debug(tc, "OpenDurableSubscription() : User Subscription Data = " + userSubData);
				}

				//  Try to make a deferred message to deregister any previous subscription
				try
				{
					// MessageType is overwritten with DATAGRAM below before the put, so the
					// deferred command goes as a datagram and no reply is read for it.
					outboundMessage.MessageType = CMQC.MQMT_REQUEST;
					outboundMessage.Report = CMQC.MQRO_NONE;
					if (session_.Fiq == 1)
					{
						pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
					}
					// Asks the queue manager for a fresh correlation ID on the put.
					// SendBrokerMessageInternal returns the message's CorrelationId read after the
					// put, which yields that new value.
					pmo.Options += CMQC.MQPMO_NEW_CORREL_ID;

					outboundMessage.MessageType = CMQC.MQMT_DATAGRAM;

					brokerReplyCorrelId = SendBrokerMessageInternal("DeregSub", regOpts, newSubscription,
																				   outboundMessage, pmo, true);
					// Read after the put, once the queue manager has filled in the message ID.
					deferredMessageId = outboundMessage.MessageId;

					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "OpenDurableSubscription() : Got correlId = '" + System.Text.Encoding.UTF8.GetString(brokerReplyCorrelId));
						Tr.Debug(tc, "OpenDurableSubscription() : Got messageId = '" + System.Text.Encoding.UTF8.GetString(deferredMessageId));
					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "OpenDurableSubscription() : Exception caught setting deferred Msg in OpenDurableSubscriber");
						Tr.Exception(tc, e);
					}
					// Nothing has been registered or deferred yet, so the catch below only closes
					// the subscriber queue.
					cancelDeferred = false;
					cancelRegistration = false;
					throw;
				}

				//                  Attempt Exclusive register to open the durable subscription 
				if (tc.DebugEnabled)
					Tr.Debug(tc, "OpenDurableSubscription() : Attempting exclusive register subscriber");

				// Exclusive register options: 360448 plus 1 gives 360449. For a non-shared queue,
				// the OR with 32 below makes it 360481.
				regOpts = 360448;

				regOpts++;

				//  Set the correlation id to be the id of the message we just sent
				newSubscription.CorrelationId = brokerReplyCorrelId;
				// Both IDs are stored on the subscription so the catch can address the deferred
				// message and the registration.
				newSubscription.DeferredMessageId = deferredMessageId;

				// A fresh message gives the RegSub its own message ID, which GetBrokerReponse uses
				// to match the reply.
				outboundMessage = new MQMessage();
				outboundMessage.CorrelationId = brokerReplyCorrelId;
				// We are also setting options, MessageType and Report
				outboundMessage.MessageType = CMQC.MQMT_REQUEST;
				outboundMessage.Report = CMQC.MQRO_NONE;

				//  Overwrite the QueueName if this is a non-shared subscription as the broker will give us a non-shared
				//  queue
				if (!newSubscription.SharedQueue)
				{
					//This is the name of the queue that we will send to, we change it to the correct queueName when we get the response from the broker
					newSubscription.QueueName = "SYSTEM.JMS.D.SUBSCRIBER.QUEUE";
					// The placeholder queue name is sent as MQPSQName; the real queue comes back
					// in the broker reply.
					regOpts |= 32;
				}

				try
				{
					// Now send the register subscriber command
					SendBrokerMessageInternal("RegSub", regOpts, newSubscription,
																			   outboundMessage, null, false);
				}
				catch (Exception e)
				{
					// The RegSub was not put, so only the deferred DeregSub is withdrawn. Setting
					// fatalFailure keeps the subscriber queue open.
					cancelDeferred = true;
					cancelRegistration = false;
					fatalFailure = true;

					if (tc.DebugEnabled)
						Tr.Exception(tc, e);
					throw;
				}

				if (!newSubscription.SharedQueue)
				{
					try
					{
						// Only the non-shared path reads a reply here; the shared path reads its
						// single reply after this block.
						brokerMessage = GetBrokerReponse(outboundMessage, true);
					}
					catch (XMSException)
					{
						// The RegSub may have taken effect, so both the registration and the
						// deferred message are undone, and the queue stays open.
						cancelDeferred = true;
						cancelRegistration = true;
						fatalFailure = true;
						throw;
					}

					// Reasons 0, 3155 and 3156 are accepted below. A missing or non-numeric field
					// makes Parse throw, which reaches the catch with the flags as they stand.
					int mqrc = Int32.Parse(brokerMessage.Get("MQPSReason"));
					string strMqrc = brokerMessage.Get("MQPSReasonText");

					if (mqrc != 0 && mqrc != 3155 && mqrc != 3156)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "OpenDurableSubscription() : Exclusive register failed rc = " + mqrc + ", reason text = " + strMqrc);

						// The broker refused the register. The deferred message is withdrawn and
						// the subscriber queue closed, but no DeregSub is sent.
						cancelDeferred = true;
						cancelRegistration = false;
						fatalFailure = false;
						MQException mQException = new MQException(CMQC.MQCC_FAILED, mqrc);
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, mQException);
							Tr.Debug(tc, strMqrc);
						}
						XMSException subOpenEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { mQException, "WmqSubscriptionEngine.OpenDurableSubscription (#1)" }, mQException);
						if (tc.DebugEnabled)
							Tr.Exception(tc, subOpenEx);
						throw subOpenEx;
					}
					else
					{
						//We have successfully made an exclusive register on the subscription, all we need now is the name of
						//dynamic queue that the broker set up
						registeredQueueName = brokerMessage.Get("MQPSQName").Trim();

						if (tc.DebugEnabled)
							Tr.Debug(tc, "OpenDurableSubscription() : Register succeeded to queue : " + registeredQueueName);

						try
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "OpenDurableSubscription() : Attempting 2nd exclusive register subscriber");

							// The second register uses 327680, without the exclusive step's
							// additions, and carries the same correlation ID.
							regOpts = 327680;
							outboundMessage = new MQMessage();
							outboundMessage.CorrelationId = brokerReplyCorrelId;
							outboundMessage.MessageType = CMQC.MQMT_REQUEST;
							outboundMessage.Report = CMQC.MQRO_NONE;

							// In this special case we get the default queue name, this means that the broker
							// was unable to allocate a special queue, so we open a dynamic queue ourselves

							if (registeredQueueName.Equals("SYSTEM.JMS.D.SUBSCRIBER.QUEUE"))
							{
								// Back to the caller's pattern, so OpenSubscriberQueue makes the dynamic queue.
								newSubscription.QueueName = qName;
								newSubscription.SubscriberQueue = OpenSubscriberQueue(s, newSubscription, session_.Fiq);

								if (tc.DebugEnabled && newSubscription != null)
									Tr.Debug(tc, "OpenDurableSubscription() : Opened new dynamic queue : " + newSubscription.QueueName);
							}
							else
							{
								// The broker's queue must start with SYSTEM.JMS.D.; it has no '*'
								// and is not shared. OpenSubscriberQueue therefore opens it by
								// name, or throws CWSMQ0342. The earlier SubscriberQueue reference
								// is replaced.
								newSubscription.QueueName = registeredQueueName;

								newSubscription.SubscriberQueue = OpenSubscriberQueue(s, newSubscription, session_.Fiq);

								if (tc.DebugEnabled && newSubscription != null)
									Tr.Debug(tc, "OpenDurableSubscription() : Subscriber receiving on queue : " + newSubscription.QueueName);
							}

							try
							{
								// Registers again, naming the queue just opened, so the broker
								// records it for this subscription.
								SendBrokerMessageInternal("RegSub", regOpts, newSubscription,
																						   outboundMessage, null, false);
							}
							catch (Exception e)
							{
								cancelDeferred = true;
								cancelRegistration = false;
								fatalFailure = true;
								if (tc.DebugEnabled)
								{
									Tr.Exception(tc, e);
								}
								throw;
							}
						}
						catch (XMSException)
						{
							// Failures anywhere in this block, including opening the queue,
							// withdraw the deferred message and keep the queue open.
							cancelDeferred = true;
							cancelRegistration = false;
							fatalFailure = true;
							throw;
						}
					}
				}

				//        Process response from broker
				brokerMessage = GetBrokerReponse(outboundMessage, true);

				// The correlation ID arrives as hex text. If it is absent, registeredCorrelId
				// stays null, and the subscription's correlation ID is cleared at the assignment
				// after the switch.
				string strCorrelId = brokerMessage.Get("MQPSCorrelId");

				if (strCorrelId != null)
					registeredCorrelId = WmqV6XMSUtil.hexToBytes(strCorrelId);

				int mqrcReg = Int32.Parse(brokerMessage.Get("MQPSReason"));
				string strMqrcReg = brokerMessage.Get("MQPSReasonText");
				XMSException subOpenEx1;
				// The completion code decides the outcome. Only MQCC_OK, and reason 3157 under a
				// warning for a non-shared queue, continue past the switch.
				int completionCode = Int32.Parse(brokerMessage.Get("MQPSCompCode"));
				switch (completionCode)
				{
					case CMQC.MQCC_WARNING:
						if (tc.DebugEnabled)
							Tr.Debug(tc, "OpenDurableSubscription() : Response to register is warning.  mqrc : " + mqrcReg + ", reason text = " + strMqrcReg);
						// All three flags are set before the reason check. If reason 3157 lets a
						// non-shared subscription continue, they stay set, so a later failure in
						// this method sends a DeregSub and withdraws the deferred message without
						// closing the queue.
						cancelDeferred = true;
						cancelRegistration = true;
						fatalFailure = true;
						if (mqrcReg == 3157)
						{
							// Already joined: a non-shared subscription can carry on
							if (!newSubscription.SharedQueue)
								break;
							// Reason 3157 on a shared queue withdraws the deferred message but
							// sends no DeregSub, and the queue stays open.
							cancelRegistration = false;
							cancelDeferred = true;
						}
						else 
						{
							cancelRegistration = true;
							cancelDeferred = true;
						}
						fatalFailure = true;
						MQException wmqe1 = new MQException(CMQC.MQCC_WARNING, mqrcReg);
						subOpenEx1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { wmqe1, "WmqSubscriptionEngine.OpenDurableSubscription (#2)" }, wmqe1);
						if (tc.DebugEnabled)
							Tr.Exception(tc, subOpenEx1);
						
						throw subOpenEx1;
					case CMQC.MQCC_FAILED:
						//  Response was fatal
						cancelDeferred = true;
						// Failed register: only the deferred message is withdrawn. With
						// fatalFailure false, the catch closes the subscriber queue and deletes it
						// when it is non-shared.
						cancelRegistration = false;
						fatalFailure = false;
						MQException wmqe2 = new MQException(CMQC.MQCC_FAILED, mqrcReg);
						subOpenEx1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { wmqe2, "WmqSubscriptionEngine.OpenDurableSubscription (#3)" }, wmqe2);
						if (tc.DebugEnabled)
							Tr.Exception(tc, subOpenEx1);
						throw subOpenEx1;
					case CMQC.MQCC_OK:
						//  Got exclusive subscription over the queue name
						if (tc.DebugEnabled)
							Tr.Debug(tc, "OpenDurableSubscription() : Got exclusive lock on subscriber");
						break;
					default:
						//  Shouldn't get here but
						cancelDeferred = true;
						// An unexpected completion code is undone like a warning: a DeregSub is
						// sent, the deferred message is withdrawn and the queue stays open.
						cancelRegistration = true;
						fatalFailure = true;
						MQException wmqe3 = new MQException(CMQC.MQCC_FAILED, mqrcReg);
						subOpenEx1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { wmqe3, "WmqSubscriptionEngine.OpenDurableSubscription (#4)" }, wmqe3, null, null, "XMS_WMQ_135");
						if (tc.DebugEnabled)
							Tr.Exception(tc, subOpenEx1);
						throw subOpenEx1;
				}

				// The broker's ID replaces the deferred put's one for later DeregSub commands and
				// message cleanup.
				newSubscription.CorrelationId = registeredCorrelId;
				returnedSubscriptionObject = newSubscription;

				//        Inspect subscriber object to which we've just registered and (re)register if required
				string regSubName = brokerMessage.Get("MQPSSubName");

				// The subscription name is only traced. The queue manager, queue name, user data
				// and topic read below are checked after all of them are read.
				if (tc.DebugEnabled && newSubscription != null)
				{
					if (regSubName == null)
					{
						Tr.Debug(tc, "OpenDurableSubscription() : Received a null subscriber name");
					}
					else
					{
						Tr.Debug(tc, "OpenDurableSubscription() : Got subscriber name : " + regSubName);
					}
					Tr.Debug(tc, "OpenDurableSubscription() : Expected SubName : " + newSubscription.SubName);
				}

				string regQmName = brokerMessage.Get("MQPSQMgrName");

				if (tc.DebugEnabled && newSubscription != null)
				{
					Tr.Debug(tc, "OpenDurableSubscription() : Got QMgr name : " + regQmName);
					Tr.Debug(tc, "OpenDurableSubscription() : Expected QMgr Name : " + newSubscription.QmgrName);
				}

				string regQName = brokerMessage.Get("MQPSQName");

				if (tc.DebugEnabled && newSubscription != null)
				{
					Tr.Debug(tc, "OpenDurableSubscription() : Got Queue name : " + regQName);
					Tr.Debug(tc, "OpenDurableSubscription() : Expected Queue Name : " + newSubscription.QueueName);
				}

				string regSubUserData = brokerMessage.Get("MQPSSubUserData");

				// If there's no subscriber user data, set it to an empty string
				if (regSubUserData == null)
				{
					// A missing user data field counts as empty, so it equals the empty
					// userSubData of a subscription without broker-side selection.
					regSubUserData = "";
				}

				if (tc.DebugEnabled && regSubUserData != null)
				{
					Tr.Debug(tc, "OpenDurableSubscription() : Got SubData : " + regSubUserData.Trim());
					Tr.Debug(tc, "OpenDurableSubscription() : Expected SubData : " + userSubData);
				}

				string regBaseTopicName = brokerMessage.Get("MQPSTopic");

				if (tc.DebugEnabled && t != null)
				{
					Tr.Debug(tc, "OpenDurableSubscription() : Got Topic : " + regBaseTopicName);
					Tr.Debug(tc, "OpenDurableSubscription() : Expected Topic : " + t.Name);
				}

				// A stored subscription on a different queue manager or queue cannot be reused, so
				// opening fails instead of silently moving it. The comparison uses the queue this
				// subscriber opened (a non-shared one is resolved from the caller's qName pattern).
				if (!session_.QueueManager.Name.Trim().Equals(regQmName) || !newSubscription.QueueName.Equals(regQName))
				{
					// Reached when the trimmed session queue manager name differs from
					// MQPSQMgrName, or the opened queue's name differs from MQPSQName; a missing
					// field also compares unequal. All three flags are set, so the catch sends a
					// DeregSub and withdraws the deferred message but does not close the queue.
					cancelDeferred = true;
					cancelRegistration = true;
					fatalFailure = true;
					//Throw a specific exception
					subOpenEx1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "DURSUB_INVALIDQ_CWSMQ0116", new object[] { regQName, qName });
					if (tc.DebugEnabled)
						Tr.Exception(tc, subOpenEx1);
					throw subOpenEx1;
				}
				else if (!userSubData.Equals(regSubUserData) || !t.Name.Equals(regBaseTopicName))
				{
					//  Close and reopen 
					if (tc.DebugEnabled)
						Tr.Debug(tc, "OpenDurableSubscription() : Subscription exists but requires updating");

					// Same queue but different selector data or topic. For example, with broker
					// selection on, a stored sel="a>1" against a requested sel="a>2" leads here.
					// This subscription is closed, the stored one removed, and the subscription
					// opened again with the new details through a recursive call, whose result is
					// returned.
					try
					{
						// Close the subscription
						CloseDurableSubscription(newSubscription);

						// Unsubscribe from the durable subscription
						DurableUnsubscribe(s, subName);

						// Reopen the subscription
						returnedSubscriptionObject = OpenDurableSubscription(s, t, selector, noLocal, sharedQueue, qName, subName);
					}
					catch (Exception eo)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "OpenDurableSubscription()");
							Tr.Exception(tc, eo);
						}
						// A failure during the rebuild undoes the registration and the deferred
						// message and leaves the queue open.
						cancelRegistration = true;
						cancelDeferred = true;
						fatalFailure = true;
						throw;

					}
				}

				else
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "OpenDurableSubscription() : Subscription exists as requested");
					returnedSubscriptionObject = newSubscription;
				}

				//There's obviously an exclusive successful subscription in place
				//so open the queue again within the context of this connection
				if (newSubscription.SubscriberQueue == null)
					newSubscription.SubscriberQueue = OpenSubscriberQueue(s, newSubscription, s.Fiq);

				// Stored again so the value is on the subscription whichever branch ran.
				newSubscription.DeferredMessageId = deferredMessageId;

				if (tc.DebugEnabled && newSubscription != null)
				{
					if (newSubscription.SharedQueue)
					{
						Tr.Debug(tc, "OpenDurableSubscription() : Got a subscription with CorrelId " + WmqV6XMSUtil.BytesToHex(newSubscription.CorrelationId));
					}
					else
					{
						Tr.Debug(tc, "OpenDurableSubscription() : Got a dynamic queue subscription");
					}
				}
				// Returns newSubscription, or the reopened subscription when the stored one needed
				// updating. In the second case the lines just above still act on newSubscription.
				return returnedSubscriptionObject;
			}
			catch (Exception e)
			{
				// Cleanup runs in order: DeregSub first, then the deferred message, then the
				// queue. Each step's failure is only traced, so the exception rethrown is the
				// original one.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "OpenDurableSubscription() : Cleaning up after exception");
					Tr.Exception(tc, e);

					if (cancelDeferred)
						Tr.Debug(tc, "OpenDurableSubscription() : Must cancel deferred message");

					if (cancelRegistration)
						Tr.Debug(tc, "OpenDurableSubscription() : Must cancel register broker command");

					if (!fatalFailure)
						Tr.Debug(tc, "OpenDurableSubscription() : Closing the subscriber queue");
				}

				if (cancelRegistration)
				{
					try
					{
						// Undo options value 524288, sent on an emptied datagram, so no reply is
						// awaited.
						regOpts = 524288;
						brokerReply.ClearMessage();

						brokerReply.MessageType = CMQC.MQMT_DATAGRAM;

						SendBrokerMessageInternal("DeregSub", regOpts, newSubscription,
																				   brokerReply, null, false);
					}
					catch (Exception e1)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "OpenDurableSubscription() : Exception cancelling register command in OpenDurableSubscription");
							Tr.Exception(tc, e1);
						}
					}
				}

				if (cancelDeferred)
				{
					// Remove the deferred message
					try
					{
						// Uses the DeferredMessageId stored on the subscription after the deferred
						// put.
						CancelDeferredMessage(s, newSubscription);
					}
					catch (Exception e2)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "OpenDurableSubscription() : Exception cancelling Deferred Deregister");
							Tr.Exception(tc, e2);
						}
					}
				}

				// The queue is closed only when fatalFailure is false. For a non-shared queue the
				// delete-purge close option also removes the dynamic queue and its messages.
				if (newSubscription.SubscriberQueue != null && newSubscription.SubscriberQueue.IsOpen && !fatalFailure)
				{
					try
					{
						// Failed to set up so close/delete queue
						if (tc.DebugEnabled)
							Tr.Debug(tc, "OpenDurableSubscription() : Deleting Subscription queue");

						if (!newSubscription.SharedQueue)
						{
							newSubscription.SubscriberQueue.CloseOptions = CMQC.MQCO_DELETE_PURGE;
						}
						newSubscription.SubscriberQueue.Close();
					}
					catch (MQException mqe2)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "OpenDurableSubscription() : Queue delete failed");
							Tr.Exception(tc, mqe2);
						}
					}
				}

				throw;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "OpenDurableSubscription()");
			}
		}

		/// <summary>
		/// Changes the topic and selector of an existing durable subscription. Unless recovering,
		/// it first re-registers the current subscription with options 65568 (65569 for a shared
		/// queue) and requires an OK reply. It then removes the messages waiting on the subscriber
		/// queue under the subscription's correlation ID. Finally it sends a RegSub with options
		/// 327680 (327681 for a shared queue) carrying the new topic and selector. The object's
		/// topic and selector change only after that reply is accepted.
		/// </summary>
		internal WmqSubscription AlterDurableSubscription(WmqSubscription sub,
													   WmqV6Session s,
													   string topic,
													   string selector,
													   bool recover)
		{
			try
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "AlterDurableSubscription()");

				if (recover && tc.EntryEnabled)
					Tr.Entry(tc, "AlterDurableSubscription() : Recovering broken subscription");

				// Variable declaration and initialisation
				WmqBrokerMsg brokerMessage = null;


				MQMessage brokerControlMessage;

				try
				{
					byte[] sessionName = sub.Session.SessionName;

					//  Only unregister the old subscription if we're not recovering a broken subscription
					if (!recover)
					{
						//      Issue unsubscribe command for existing subscription
						if(tc.DebugEnabled)
							Tr.Debug(tc, "AlterDurableSubscription() : Setting subscription to PubOnReqOnly");

						// The header format follows the session's broker version: 0 means RFH1,
						// any other value RFH2.
						if (session_.BrokerInfo.BrokerVersion == 0)
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "AlterDurableSubscription() : Creating RFH1 Message");
							brokerMessage = new WmqRFH1BrokerMsg();
						}
						else
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "AlterDurableSubscription() : Creating RFH2 Message");
							brokerMessage = new WmqRFH2BrokerMsg();
						}

						// The stored subscription is identified by its escaped full name and its
						// current topic.
						string fullSubName = sub.GetEscapedFullName();
						brokerMessage.Set("MQPSCommand", "RegSub");
						brokerMessage.Set("MQPSSubName", fullSubName);
						brokerMessage.Set("MQPSTopic", sub.Topic);
						// 65568, plus 1 for a shared queue, gives 65569.
						int regOpts = 65568;

						if (sub.SharedQueue)
						{
							regOpts++;
						}

						brokerMessage.setOption("MQPSRegOpts", regOpts);

						//Build the filter and set it
						string filter = sub.Filter;
						// The filter is sent only with broker-side selection on and a non-null
						// Filter.
						if (session_.Connection.BrokerMessageSelection == 1 && filter != null)
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "AlterDurableSubscription() : Setting filter to " + filter);
							brokerMessage.Set("MQPSFilter", filter);
						}

						brokerControlMessage = new MQMessage();
						// Carries the subscription's correlation ID. The reply is matched on this
						// message's own ID.
						brokerControlMessage.CorrelationId = sub.CorrelationId;
						brokerControlMessage.MessageType = CMQC.MQMT_REQUEST;
						brokerControlMessage.Report = CMQC.MQRO_NONE;

						// The durable form of the send adds the session identity. No put options
						// are passed, so only the FIQ setting shapes them.
						SendBrokerMessageInternal(brokerMessage, brokerControlMessage, null, false, true);
						// The completion code is read from the broker's reply.
						WmqBrokerMsg alterResponse = GetBrokerReponse(brokerControlMessage, true);

						// Parse throws if the field is missing. A non-OK code stops the change
						// before any message is removed.
						int completionCode = Int32.Parse(alterResponse.Get("MQPSCompCode"));

						if (completionCode != CMQC.MQCC_OK)
						{
							int reason = Int32.Parse(alterResponse.Get("MQPSReason"));
							MQException wmqe6 = new MQException(completionCode, reason);
							XMSException subOpenEx2 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { wmqe6, "WmqSubscriptionEngine.AlterDurableSubscription (#1)" }, wmqe6);
							if (tc.DebugEnabled)
								Tr.Exception(tc, subOpenEx2);
							throw subOpenEx2;
						}
					}

					//      Clear out old subscription's outstanding messages
					WmqCleanup.RemoveMessages(s.QueueManager, sub.QueueName, sub.CorrelationId);

					//      Build new register
					if (brokerMessage == null)
					{
						// When recovering, no message was built above, so one is created here for
						// the broker version of s.
						if (s.BrokerInfo.BrokerVersion == 0)
						{
							brokerMessage = new WmqRFH1BrokerMsg();
						}
						else
						{
							brokerMessage = new WmqRFH2BrokerMsg();
						}
					}

					// Clears the fields of the first command so the register below starts empty.
					// MQPSRegOpts is also unset explicitly before it is set again.
					brokerMessage.Clear();

					if (selector == null)
						selector = "";

					// Remove any pre-existing REGOPTS and reset
					brokerMessage.Unset("MQPSRegOpts");
					// 327680, plus 1 for a shared queue, gives 327681.
					int regOptions = 327680;

					if (sub.SharedQueue)
					{
						regOptions++;
					}

					brokerMessage.setOption("MQPSRegOpts", regOptions);

					string fullSubName1 = sub.GetEscapedFullName();
					brokerMessage.Set("MQPSCommand", "RegSub");
					brokerMessage.Set("MQPSSubName", fullSubName1);
					brokerMessage.Set("MQPSQName", sub.QueueName);
					// A null selector was turned into an empty string above, so the user data
					// field is set even without a selector.
					brokerMessage.Set("MQPSSubUserData", selector);
					brokerMessage.Set("MQPSTopic", topic);

					// Set the filter
					string oldSelector = sub.Selector;

					// need the new selector to work out the filter for the broker
					sub.Selector = selector;

					if (session_.Connection.BrokerMessageSelection == 1)
					{
						string filter = sub.Filter;

						if (filter != null)
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "AlterDurableSubscription() : Setting filter to " + filter);
							brokerMessage.Set("MQPSFilter", filter);
						}
					}
					// Restored so the object still holds the old selector if the broker later
					// rejects the change.
					sub.Selector = oldSelector;

					brokerControlMessage = new MQMessage();
					brokerControlMessage.CorrelationId = sub.CorrelationId;
					brokerControlMessage.MessageType = CMQC.MQMT_REQUEST;
					brokerControlMessage.Report = CMQC.MQRO_NONE;

					// The reply is read in the next try block, once the send has succeeded.
					SendBrokerMessageInternal(brokerMessage, brokerControlMessage, null, false, true);
				}
				catch (XMSException xmse)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "AlterDurableSubscription() : Exception caught trying to update Durable Subscriber");
						Tr.Exception(tc, xmse);
					}
					throw;
				}

				try
				{
					//  Check that reply from broker tells us the subscription has been accepted
					//  Reason 3157 is treated as success
					WmqBrokerMsg controlResponse = GetBrokerReponse(brokerControlMessage, true);

					// Both fields are parsed before the check, so a missing reason field throws
					// even when the code is OK.
					int completionCode = Int32.Parse(controlResponse.Get("MQPSCompCode"));
					int reason = Int32.Parse(controlResponse.Get("MQPSReason"));

					if (completionCode != CMQC.MQCC_OK && reason != 3157)
					{
						MQException wmqe7 = new MQException(completionCode, reason);
						XMSException subOpenEx3 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { wmqe7, "WmqSubscriptionEngine.AlterDurableSubscription (#2)" }, wmqe7);
						if (tc.DebugEnabled)
							Tr.Exception(tc, subOpenEx3);
						throw subOpenEx3;
					}

					//      Set subscriber object to new values only when the broker has acted on the change
					sub.Topic = topic;
					sub.Selector = selector;
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "AlterDurableSubscription() : Exception caught trying to update Durable Subscriber");
						Tr.Exception(tc, e);
					}
					throw;
				}

				return sub;

			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "AlterDurableSubscription()");
			}

		}

		/*
		 * CloseDurableSubscription : Close a durable subscription
		 */
		internal void CloseDurableSubscription(WmqSubscription sub)
		{
			// Sends a DeregSub datagram with options 524288 for the subscription, withdraws the
			// deferred DeregSub, and closes the subscriber queue with default options. Unlike
			// DurableUnsubscribe, it neither reads a broker reply nor clears the queue's messages.
			// The steps run in order, and the first failure is rethrown, skipping the later ones.
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CloseDurableSubscription()");

			try
			{
				//  Variable declaration and initialisation
				int regOpts = 0;
				MQMessage brokerMessage = new MQMessage();


				//  De-register the subscription with the broker

				regOpts += 524288;
				// Sent as a datagram, so no broker reply is awaited.
				brokerMessage.MessageType = CMQC.MQMT_DATAGRAM;

				try
				{
					SendBrokerMessageInternal("DeregSub", regOpts, sub, brokerMessage, null, false);
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CloseDurableSubscription() : MQPS_DEREGISTER_SUBSCRIBER command failed.");
						Tr.Exception(tc, e);
					}
					throw;
				}

				//  Cancel the deferred deregister
				try
				{
					CancelDeferredMessage(sub.Session, sub);
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CloseDurableSubscription() : Cancel deferred deregister command failed.");
						Tr.Exception(tc, e);
					}
					throw;
				}

				// Now close the subscriber queue
				try
				{
					// Closed with default options, so a dynamic queue is not deleted here.
					if (sub.SubscriberQueue != null && sub.SubscriberQueue.IsOpen)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "CloseDurableSubscription() : Closing the subscription queue");

						sub.SubscriberQueue.Close();
					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CloseDurableSubscription() :SubscriberQueue.Close() failed.");
						Tr.Exception(tc, e);
					}
					throw;
				}

			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CloseDurableSubscription()");
			}

		}

		/// <summary>
		/// Removes a durable subscription known only by name, building the broker messages inline.
		/// First a deferred DeregSub (options 589824) is put. Then a RegSub with a placeholder
		/// topic (options 360448) asks the broker for the stored subscription's topic, filter,
		/// queue and correlation ID. Finally a DeregSub with options 65536 naming the real topic is
		/// put; CleanupUnconsumedMessages reads its reply and clears the queue, and the deferred
		/// message is withdrawn.
		/// </summary>
		internal void DurableUnsubscribe(WmqV6Session s, string subName)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "DurableUnsubscribe()");

			try
			{
				//  Variable declaration and initialisation
				int regOpts = 0;
				MQMessage brokerMessage = new MQMessage();
				byte[] deferredMessageId = null;
				string fullSubName = null;
				string returnedTopicName = null;
				string returnedFilter = null;
				WmqBrokerMsg outboundMsg = null;
				WmqBrokerMsg inboundMsg = null;

				// This dummy subscriber object has no meaningful queueName or correlId so we can use it to find out the
				// details of the cleanup queue
				WmqSubscription dummySubscription = new WmqSubscription(s, null);

				// Flags read by the final catch: cancelRegistration sends a DeregSub with options
				// value 1, and cancelDeferred withdraws the deferred message.
				bool cancelRegistration = false;
				bool cancelDeferred = false;
				bool subscriptionRemoved = false;

				// Topic name used until the broker reports the real one
				string unknownTopicName = "JMS:SYS:Unknown";

				// RFH1 for broker version 0, RFH2 otherwise. The same message object is cleared
				// and reused for all three commands.
				if (s.BrokerInfo.BrokerVersion == 0)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "DurableUnsubscribe() : Creating new RFH1 message");
					outboundMsg = new WmqRFH1BrokerMsg();
				}
				else
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "DurableUnsubscribe() : Creating new RFH2 message");
					outboundMsg = new WmqRFH2BrokerMsg();
				}

				// Generate an ASCII9 compatible string for clientId and subname
				fullSubName = "JMS:" + dummySubscription.EscapeString(s.QueueManager.Name != null ? s.QueueManager.Name.Trim() : null) + ":" +
							dummySubscription.EscapeString(s.Connection.ClientID) + ":" +
							dummySubscription.EscapeString(subName);

				outboundMsg.Set("MQPSCommand", "DeregSub");
				outboundMsg.Set("MQPSSubName", fullSubName);
				// The session identity is the hex form of the session name, the same value the
				// durable send path uses.
				outboundMsg.Set("MQPSSubIdentity", WmqV6XMSUtil.BytesToHex(s.SessionName));
				regOpts = 589824;
				outboundMsg.setOption("MQPSRegOpts", regOpts);
				outboundMsg.SetOption("MQPSRegOpts", "VariableUserId");
				outboundMsg.Set("MQPSStreamName", s.BrokerInfo.StreamQ);

				if (s.QueueManager.Name != null)
				{
					outboundMsg.Set("MQPSQMgrName", s.QueueManager.Name.Trim());
				}
				brokerMessage.MessageType = CMQC.MQMT_DATAGRAM;
				brokerMessage.Format = outboundMsg.HeaderFormat;
				// The same fixed character set, 819, that the send helper sets.
				brokerMessage.CharacterSet = 819;

				//Try to place a deferred cancel message in the broker queue
				try
				{
					// This first put uses no FIQ options, unlike the two puts that follow.
					outboundMsg.WriteToMessage(brokerMessage);
					brokerMessage.ReplyToQueueManagerName = "";
					brokerMessage.ReplyToQueueName = "SYSTEM.JMS.REPORT.QUEUE";
					int openOptions = CMQC.MQOO_OUTPUT;
					MQSPIQueueManager spiQmgr = s.QueueManager;
					MQPutMessageOptions brokerPmo = new MQPutMessageOptions();
					MQSPIQueue controlQueue = spiQmgr.AccessSPIQueue(s.BrokerInfo.ControlQ, openOptions,
							s.BrokerInfo.QMName, null, null);

					//Put as a deferred message for now
					if(tc.DebugEnabled)
						Tr.Debug(tc, "DurableUnsubscribe() : Attempting deferred put.");

					// Put through the SPI deferred call. The message ID read after it is what
					// CancelDeferredMessage later withdraws.
					controlQueue.SPIDeferredPut(brokerMessage, brokerPmo);
					// Close the control queue
					controlQueue.Close();
					// Save the correlationID and messageId for this message	
					byte[] returnedCorrelId = brokerMessage.CorrelationId;

					deferredMessageId = brokerMessage.MessageId;

					// No returned correlId means the queue manager may not support deferred messages
					if (returnedCorrelId == null)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "DurableUnsubscribe() : Queue manager does not support deferred messages");
					}

				}
				catch (Exception e)
				{
					// Nothing has been registered yet, so the failure is rethrown with nothing to
					// undo.
					cancelRegistration = false;
					cancelDeferred = false;

					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "WmqSubscriptionEngine :DurableUnsubscribe failed.");
						Tr.Exception(tc, e);
					}
					// This is a fatal exception
					throw;
				}

				//Now we can attempt to find the durable subscription									
				//Build the message...
				outboundMsg.Clear();
				outboundMsg.Set("MQPSCommand", "RegSub");
				outboundMsg.Set("MQPSSubName", fullSubName);
				outboundMsg.Set("MQPSSubIdentity", WmqV6XMSUtil.BytesToHex(s.SessionName));

				outboundMsg.Set("MQPSTopic", unknownTopicName);
				// The same value as the exclusive register in OpenDurableSubscription before its
				// increment.
				regOpts = 360448;
				outboundMsg.setOption("MQPSRegOpts", regOpts);
				outboundMsg.SetOption("MQPSRegOpts", "VariableUserId");
				outboundMsg.Set("MQPSStreamName", s.BrokerInfo.StreamQ);

				if (s.QueueManager.Name != null)
				{
					outboundMsg.Set("MQPSQMgrName", s.QueueManager.Name.Trim());
				}

				brokerMessage = new MQMessage();
				brokerMessage.MessageType = CMQC.MQMT_REQUEST;
				brokerMessage.Report = CMQC.MQRO_NONE;
				brokerMessage.Format = outboundMsg.HeaderFormat;
				brokerMessage.CharacterSet = 819;

				try
				{
					outboundMsg.WriteToMessage(brokerMessage);

					brokerMessage.ReplyToQueueManagerName = "";
					brokerMessage.ReplyToQueueName = "SYSTEM.JMS.REPORT.QUEUE";
					int openOptions = CMQC.MQOO_OUTPUT;
					MQSPIQueueManager spiQmgr = s.QueueManager;
					MQPutMessageOptions brokerPmo = new MQPutMessageOptions();

					if (s.Fiq == 1)
					{
						openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
						brokerPmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
					}

					// This register needs a reply, so it uses a normal put, with FIQ options when
					// enabled.
					MQQueue controlQueue = spiQmgr.AccessQueue(s.BrokerInfo.ControlQ, openOptions,
							s.BrokerInfo.QMName, null, null);

					//We must expect a response here, so no deferred put
					if(tc.DebugEnabled)
						Tr.Debug(tc, "DurableUnsubscribe() : Attempting put.");

					controlQueue.Put(brokerMessage, brokerPmo);
					// Close the control queue
					controlQueue.Close();

					// The reply is matched by the message ID of the put just made.
					inboundMsg = GetBrokerReponse(brokerMessage, false);

					int completionCode = Int32.Parse(inboundMsg.Get("MQPSCompCode"));
					int reason = Int32.Parse(inboundMsg.Get("MQPSReason"));
					string reasonText = inboundMsg.Get("MQPSReasonText");
					XMSException subOpenEx4 = null;
					MQException wmqe9 = null;

					// Warning, failure and unknown codes build the exception thrown after the
					// switch. Only MQCC_OK carries on, taking the stored topic and filter.
					switch (completionCode)
					{
						case CMQC.MQCC_WARNING:
							cancelRegistration = true;
							cancelDeferred = true;
							wmqe9 = new MQException(completionCode, reason);

							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, wmqe9);
								Tr.Debug(tc, reasonText);
							}

							subOpenEx4 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new object[] { reasonText, reason, "WmqSubscriptionEngine.DurableUnsubscribe (#1)" }, wmqe9);
							break;

						case CMQC.MQCC_FAILED:
							cancelDeferred = true;
							cancelRegistration = false;
							wmqe9 = new MQException(completionCode, reason);

							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, wmqe9);
								Tr.Debug(tc, reasonText);
							}

							subOpenEx4 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new object[] { reasonText, reason, "WmqSubscriptionEngine.DurableUnsubscribe (#2)" }, wmqe9);
							break;

						case CMQC.MQCC_OK:
							// Take the topic and filter from the broker response
							returnedTopicName = inboundMsg.Get("MQPSTopic");
							returnedFilter = inboundMsg.Get("MQPSFilter");
							break;

						default:
							//Again not expected, assume failed!
							wmqe9 = new MQException(completionCode, reason);

							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, wmqe9);
								Tr.Debug(tc, reasonText);
							}

							subOpenEx4 = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new object[] { reasonText, reason, "WmqSubscriptionEngine.DurableUnsubscribe (#3)" }, wmqe9, null, null, "XMS_WMQ_140");
							break;

					}

					if(subOpenEx4 != null)
					{
					    if (wmqe9 != null)
						subOpenEx4.LinkedException = wmqe9;

					    throw subOpenEx4;
            		}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "WmqSubscriptionEngine() :DurableUnsubscribe failed.");
						Tr.Exception(tc, e);
					}
					throw;
				}

				try
				{
					// If the broker returned the unknown topic the durable subscription did not exist
					if (returnedTopicName.Equals(unknownTopicName))
					{
						// The rest of this block still runs: the dummy subscription is filled in
						// and a DeregSub is put before the missing-subscription error is raised.
						subscriptionRemoved = true;
					}

					// Take the subscription details from the broker response
					dummySubscription.SharedQueue = inboundMsg.IsOptionSet("MQPSRegOpts", "CorrelAsId");
					dummySubscription.QueueName = inboundMsg.Get("MQPSQName");

					// If the field is absent, the dummy keeps its default correlation ID.
					string correlId = inboundMsg.Get("MQPSCorrelId");
					if (correlId != null)
					{
						dummySubscription.CorrelationId = WmqV6XMSUtil.hexToBytes(correlId);
					}

					// Reuses the message object for the real DeregSub, which names the topic the
					// broker reported.
					outboundMsg.Clear();

					outboundMsg.Set("MQPSCommand", "DeregSub");
					outboundMsg.Set("MQPSSubName", fullSubName);

					outboundMsg.Set("MQPSSubIdentity", WmqV6XMSUtil.BytesToHex(s.SessionName));

					outboundMsg.Set("MQPSTopic", returnedTopicName);

					// Options value 65536 for this DeregSub.
					regOpts = 65536;

					outboundMsg.setOption("MQPSRegOpts", regOpts);
					outboundMsg.SetOption("MQPSRegOpts", "VariableUserId");
					outboundMsg.Set("MQPSStreamName", s.BrokerInfo.StreamQ);

					if (s.QueueManager.Name != null)
					{
						outboundMsg.Set("MQPSQMgrName", s.QueueManager.Name.Trim());
					}

					// The stored filter is passed back when broker-side selection is on, matching
					// the registration being removed.
					if (session_.Connection.BrokerMessageSelection == 1 && returnedFilter != null)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Setting filter to " + returnedFilter);

						outboundMsg.Set("MQPSFilter", returnedFilter);
					}

					brokerMessage = new MQMessage();
					brokerMessage.MessageType = CMQC.MQMT_REQUEST;
					brokerMessage.Report = CMQC.MQRO_NONE;
					brokerMessage.Format = outboundMsg.HeaderFormat;
					brokerMessage.CharacterSet = 819;

					try
					{
						outboundMsg.WriteToMessage(brokerMessage);
						brokerMessage.ReplyToQueueManagerName = "";
						brokerMessage.ReplyToQueueName = "SYSTEM.JMS.REPORT.QUEUE";
						int openOptions = CMQC.MQOO_OUTPUT;
						MQSPIQueueManager spiQmgr = s.QueueManager;
						MQPutMessageOptions brokerPmo = new MQPutMessageOptions();

						if (s.Fiq == 1)
						{
							openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
							brokerPmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
						}

						MQQueue controlQueue = spiQmgr.AccessQueue(s.BrokerInfo.ControlQ, openOptions,
								s.BrokerInfo.QMName, null, null);

						controlQueue.Put(brokerMessage, brokerPmo);
						// Close the control queue
						controlQueue.Close();

						// The DeregSub has already been put when this check raises
						// InvalidDestinationException CWSMQ0113 naming subName.
						if (subscriptionRemoved)
						{
							//        No durable subscription to unregister
							if (tc.DebugEnabled)
								Tr.Debug(tc, "DurableUnsubscribe() : No subscription found for : " + subName);
							//Throw a specific exception
							XMSException subOpenEx6 = (XMSException)XMSErrUtils.NewException(typeof(InvalidDestinationException), "INVALID_SUBNAME_CWSMQ0113", new object[] { subName });
							if (tc.DebugEnabled)
								Tr.Exception(tc, subOpenEx6);
							throw subOpenEx6;
						}
						else
						{
							//  Cleanup the messages that are left unconsumed
							if(tc.DebugEnabled)
								Tr.Debug(tc, "DurableUnsubscribe() : About to call cleanup to remove unconsumed messages");

							// Reads the broker's reply to this DeregSub and clears the subscriber
							// queue before the deferred message is withdrawn.
							inboundMsg = CleanupUnconsumedMessages(s, dummySubscription, brokerMessage);

							// The deferred message ID from the first step, which
							// CancelDeferredMessage needs.
							dummySubscription.DeferredMessageId = deferredMessageId;
							if(tc.DebugEnabled)
								Tr.Debug(tc, "DurableUnsubscribe() : About to cancel deferred message.");

							CancelDeferredMessage(s, dummySubscription);
						}
					}
					catch (Exception e)
					{
						if (tc.DebugEnabled)
							Tr.Exception(tc, e);
						throw;
					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "DurableUnsubscribe() : Bailing out");
						Tr.Exception(tc, e);
					}

					//  Cancel the registration if we got all the way through
					if (cancelRegistration)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "DurableUnsubscribe() : Outer exception block. cancelRegistration is true.");
						// The undo uses options value 1 with the message object last sent.
						regOpts = 1;

						SendBrokerMessageInternal("DeregSub", regOpts, dummySubscription,
																				   brokerMessage, null, false);
					}

					//  Cancel the deferred broker deregister if it is still there
					if (cancelDeferred)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "DurableUnsubscribe() : Outer exception block. cancelDeferred is true.");
						// Withdraws through session_, not through s.
						CancelDeferredMessage(session_, dummySubscription);
					}

					throw;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "DurableUnsubscribe()");
			}


		}


		/*
		 * OpenSubscription : Open a non-durable subscription
		 */
		internal WmqSubscription OpenSubscription(WmqV6Session s, WmqDestination t, string selector,
													   bool noLocal, bool sharedQueue, string qName)
		{
			// Opens a non-durable subscription. It opens the subscriber queue, puts a deferred
			// DeregSub, puts a RegSub and requires an OK reply. With a shared queue the options
			// value becomes 65537, and the deferred put asks for a new correlation ID that is then
			// set on the RegSub. Only XMSException failures trigger the undo steps; other
			// exceptions are traced and rethrown.
			if (tc.EntryEnabled)
				Tr.Entry(tc, "OpenSubscription()");

			// Variable declaration and initialisation
			session_ = s;
			WmqSubscription newSubscription = new WmqSubscription(s, t);

			newSubscription.Selector = selector;
			newSubscription.NoLocal = noLocal;
			newSubscription.SharedQueue = sharedQueue;
			newSubscription.Durable = false;
			newSubscription.Topic = t.Name;

			// Generate an ASCII9 compatible string for clientId
			string escapedClientIdBytes = newSubscription.EscapeString(s.Connection.ClientID);

			newSubscription.ClientId = escapedClientIdBytes;
			newSubscription.QmgrName = session_.QueueManager.Name;
			newSubscription.QueueName = qName;
			// Opened before the try, so a failure here skips the undo steps.
			newSubscription.SubscriberQueue = OpenSubscriberQueue(session_, newSubscription, session_.Fiq);
			newSubscription.SubName = null;

			// Variable declaration and initialisation
			int regOpts = 65536;

			// Set the required regOpts
			if (newSubscription.SharedQueue)
			{
				// 65536 OR 1 gives 65537 for a shared queue.
				regOpts |= 1;
			}

			MQMessage inboundMessage = new MQMessage();
			bool cancelRegistration = false;
			bool cancelDeferred = false;

			byte[] brokerReplyCorrelId = null;
			try
			{
				//  Issue a deferred deregister command which will remove the non-durable
				//  subscription later on if the app terminates unexpectedly.
				try
				{
					if(tc.DebugEnabled)
						Tr.Debug(tc, "OpenSubscription() : Attempting: Deferred deregister command");

					inboundMessage.MessageType = CMQC.MQMT_REQUEST;
					inboundMessage.Report = CMQC.MQRO_NONE;

					MQPutMessageOptions sendToBrokerPmo = new MQPutMessageOptions();

					if (newSubscription.SharedQueue)
					{
						// Only the shared case asks for a new correlation ID. The value returned
						// by the put becomes the subscription's correlation ID.
						sendToBrokerPmo.Options += CMQC.MQPMO_NEW_CORREL_ID;
					}

					if (session_.Fiq == 1)
					{
						sendToBrokerPmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
					}

					brokerReplyCorrelId = SendBrokerMessageInternal("DeregSub", regOpts,
																				   newSubscription, inboundMessage, sendToBrokerPmo, true);

					newSubscription.CorrelationId = brokerReplyCorrelId;
					// Kept so the deferred command can be withdrawn on close or on a failed open.
					newSubscription.DeferredMessageId = inboundMessage.MessageId;
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "OpenSubscription() : Deferred deregister command failed. An exception was thrown:");
						Tr.Exception(tc, e);
					}

					// The flags are still false, so if this is an XMSException, the catch only
					// closes the subscriber queue.
					throw;
				}

				//  Now register your destination interest with the broker

				try
				{
					if(tc.DebugEnabled)
						Tr.Debug(tc, "OpenSubscription() : Attempting: Register subscriber command");

					// A fresh message, so the reply to this RegSub is matched by a new message ID.
					inboundMessage = new MQMessage();

					regOpts = 65536;


					// CorrelAsId. 
					if (newSubscription.SharedQueue)
					{
						// Set the correlation id of this message to the correlation id of the subscription.
						inboundMessage.CorrelationId = brokerReplyCorrelId;
						regOpts |= 1;
					}

					// Always Request a response
					inboundMessage.MessageType = CMQC.MQMT_REQUEST;
					inboundMessage.Report = CMQC.MQRO_NONE;

					byte[] registerReplyCorrelId = SendBrokerMessageInternal("RegSub", regOpts,
																					   newSubscription, inboundMessage, null, false);

					// No put options are passed, so the correlation ID set above is kept through
					// the put. For a shared queue this is the same value the deferred put
					// returned.
					newSubscription.CorrelationId = registerReplyCorrelId;
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "OpenSubscription() : Register subscriber command failed. An exception was thrown:");
						Tr.Exception(tc, e);
					}

					cancelRegistration = false;
					// The RegSub was not put, so only the deferred message is withdrawn before the
					// queue is closed.
					cancelDeferred = true;

					throw;
				}

				// Wait for and examine the broker's reply to the register command

				try
				{
					// Get the response from the broker to the previous message
					if (tc.DebugEnabled)
						Tr.Debug(tc, "OpenSubscription() : Acquiring broker response for previous command request.");

					// The wait is bounded by the session's broker timeout; a timeout surfaces as
					// XMSException.
					WmqBrokerMsg jmsBrokerControlResponse = GetBrokerReponse(inboundMessage, true);

					int completionCode = Int32.Parse(jmsBrokerControlResponse.Get("MQPSCompCode"));
					int reason = Int32.Parse(jmsBrokerControlResponse.Get("MQPSReason"));

					string reasonText = jmsBrokerControlResponse.Get("MQPSReasonText");
					XMSException subOpenEx = null;
					MQException mqe = null;

					switch (completionCode)
					{
						case CMQC.MQCC_WARNING:
							cancelDeferred = true;
							cancelRegistration = true;
							mqe = new MQException(completionCode, reason);

							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, mqe);
								Tr.Debug(tc, reasonText);
							}

							subOpenEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new object[] { reasonText, reason, "WmqSubscriptionEngine.OpenSubscription (#1)" }, mqe);
							break;

						case CMQC.MQCC_FAILED:
							cancelDeferred = true;
							cancelRegistration = false;
							mqe = new MQException(completionCode, reason);

							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, mqe);
								Tr.Debug(tc, reasonText);
							}

							subOpenEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new object[] { reasonText, reason, "WmqSubscriptionEngine.OpenSubscription (#2)" }, mqe);
							break;

						// Success clears both flags, so nothing is undone.
						case CMQC.MQCC_OK:
							cancelDeferred = false;
							cancelRegistration = false;

							if(tc.DebugEnabled)
								Tr.Debug(tc, "OpenSubscription() : Subscription command completed successfully.");

							// Move on, don't throw an exception
							break;

						// Unknown completion codes get CWSMQ0341 and both undo steps.
						default:
							cancelDeferred = true;
							cancelRegistration = true;
							mqe = new MQException(completionCode, reason);

							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, mqe);
								Tr.Debug(tc, reasonText);
							}

							subOpenEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "BROKER_RFH_CONTENTS_ERROR_CWSMQ0341", new object[] { reasonText, reason, "WmqSubscriptionEngine.OpenSubscription (#3)" }, mqe, null, null, "XMS_WMQ_125");
							break;

					}

					if (subOpenEx != null)
					{
						if (mqe != null)
							subOpenEx.LinkedException = mqe;

						throw subOpenEx;
					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, e);
					throw;
				}
			}
			catch (XMSException xmsE)
			{
				// Cancel the registration if, we got past the first hurdle.
				if (cancelRegistration)
				{
					// The undo DeregSub reuses the RegSub's message object after ClearMessage,
					// with options value 1.
					if (tc.DebugEnabled)
						Tr.Debug(tc, "OpenSubscription() : Cancelling register subscriber command.");
					regOpts = 1;
					inboundMessage.ClearMessage();

					SendBrokerMessageInternal("DeregSub", regOpts, newSubscription,
																			   inboundMessage, null, false);
				}

				if (cancelDeferred)
				{
					// Remove the deferred message
					if (tc.DebugEnabled)
						Tr.Debug(tc, "OpenSubscription() : Cancelling Deferred deregister command.");
					// Uses the DeferredMessageId stored after the deferred put.
					CancelDeferredMessage(session_, newSubscription);
				}

				if (newSubscription.SubscriberQueue != null && newSubscription.SubscriberQueue.IsOpen)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "OpenSubscription() : Deleting/Closing subscription queue.");
					//  Failed to set up so close - if non-shared then delete the dynamic queue
					try
					{
						if (!newSubscription.SharedQueue)
						{
							newSubscription.SubscriberQueue.CloseOptions = CMQC.MQCO_DELETE_PURGE;
						}

						newSubscription.SubscriberQueue.Close();
					}
					catch (MQException mqe)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "OpenSubscription() : Deletion/Close of subscription queue failed.");
							Tr.Exception(tc, mqe);
						}

						// A close failure replaces the linked exception of the error being
						// rethrown.
						xmsE.LinkedException = mqe;
					}
				}

				if (tc.DebugEnabled)
					Tr.Exception(tc, xmsE);

				throw;
			}
			catch (Exception e)
			{
				// Exceptions other than XMSException skip the undo steps.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "OpenSubscription() : Unexpected exception (non XMSException) recd.");
					Tr.Exception(tc, e);
				}
				throw;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "OpenSubscription()");
			}

			// Reached only when no exception was thrown.
			return newSubscription;
		}

		/*
		 * CancelDeferredMessage() : Remove a deferred message
		 */
		private void CancelDeferredMessage(WmqV6Session mqs,
													WmqSubscription sub)
		{
			// Withdraws the deferred message identified by sub.DeferredMessageId through the
			// session's queue manager. Used on close and on failed opens.
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CancelDeferredMessage()");

			mqs.QueueManager.SPICancelDeferred(sub.DeferredMessageId);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CancelDeferredMessage()");
		}

		/// <summary>
		/// Completes a DeregSub request. It browses SYSTEM.JMS.REPORT.QUEUE under a lock for the
		/// broker's reply, checks it, clears the subscriber's messages, and only then removes the
		/// reply. If a step before the removal fails, the report queue is closed with the reply
		/// still on it.
		/// </summary>
		private WmqBrokerMsg CleanupUnconsumedMessages(WmqV6Session mqs, WmqSubscription sub, MQMessage sentMessage)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CleanupUnconsumedMessages()");

			//  Variable declaration and initialisation
			WmqBrokerMsg inboundMsg = null; // Particular response from this method
			MQQueue reportQueue = null;		// Queue to which broker will send response
			MQMessage reportMessage = null;  // MQMessage object on reportQueue
			MQGetMessageOptions queueGetOptions = new MQGetMessageOptions();

			// Browse access lets the reply be inspected first and removed by a later get.
			int openOptions = CMQC.MQOO_INPUT_SHARED | CMQC.MQOO_BROWSE;
			try
			{
				if (mqs.Fiq == 1)
				{
					openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
				}

				try
				{
					reportQueue = mqs.QueueManager.AccessQueue("SYSTEM.JMS.REPORT.QUEUE", openOptions);

					//    Now await a response 
					queueGetOptions.Options = CMQC.MQGMO_WAIT | CMQC.MQGMO_BROWSE_NEXT | CMQC.MQGMO_LOCK;
					// Waits up to the session's broker timeout.
					queueGetOptions.WaitInterval = mqs.BrokerTimeout;

					if (mqs.Fiq == 1)
					{
						queueGetOptions.Options |= CMQC.MQGMO_FAIL_IF_QUIESCING;
					}

					// At command level 700 and above, option value 33554432 is added to the get,
					// as GetBrokerReponse also does.
					if (session_.QueueManager.CommandLevel >= 700)
					{
						queueGetOptions.Options |= 33554432;
					}

					reportMessage = new MQMessage();
					// The reply's correlation ID equals the message ID of the DeregSub that was
					// sent.
					reportMessage.CorrelationId = sentMessage.MessageId;

					if (tc.DebugEnabled)
						Tr.Debug(tc, "CleanupUnconsumedMessages() : Setting reponse correlationId = " + WmqV6XMSUtil.BytesToHex(sentMessage.MessageId));
					reportQueue.Get(reportMessage, queueGetOptions);
				}
				catch (MQException mqe)
				{
					XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { mqe, "WmqSubscriptionEngine.CleanupUnconsumedMessages (#1)" }, mqe);

					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CleanupUnconsumedMessages() : MQException caught");
						Tr.Exception(tc, xmse);
					}
					throw xmse;
				}

				//      Process the broker response message to check the subscription command
				inboundMsg = WmqBrokerMsg.FromMessage(reportMessage);

				// Parse throws if either field is missing.
				int completionCode = Int32.Parse(inboundMsg.Get("MQPSCompCode"));
				int reason = Int32.Parse(inboundMsg.Get("MQPSReason"));

				// A non-OK code stops here, so the queue is not cleaned and the reply stays on the
				// report queue.
				if (completionCode != CMQC.MQCC_OK)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "CleanupUnconsumedMessages() : Deregister Subscriber command failed, cc=" + completionCode + ", rc=" + reason);

					MQException wmqe = new MQException(completionCode, reason);

					XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006",
															new object[] {
																	 wmqe,
																	 "WmqSubscriptionEngine.CleanupUnconsumedMessages (#2)"
															},
															wmqe);

					if (tc.DebugEnabled)
						Tr.Exception(tc, xmse);

					throw xmse;
				}
				else
				{
					//      Remove all unconsumed subscriber messages from the queue
					try
					{
						// Shared queue: only messages carrying this subscription's correlation ID
						// are removed.
						if (sub.SharedQueue)
						{
							if (tc.DebugEnabled && mqs != null && sub != null)
							{
								Tr.Debug(tc, "CleanupUnconsumedMessages() : SharedQueue, calling Cleanup.RemoveMessages()");
							}
							WmqCleanup.RemoveMessages(mqs.QueueManager, sub.QueueName, sub.CorrelationId);
						}
						else
						{
							// Non-shared queue: the whole dynamic queue is removed.
							WmqCleanup.RemoveDynamicQueue(mqs.QueueManager, sub.QueueName);
						}
					}
					catch (Exception e)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "CleanupUnconsumedMessages() : Exception caught whilst trying to clean the subscriber queue");
							Tr.Exception(tc, e);
						}
						throw;
					}
				}

				//      Remove the browsed response message so that it is not left on SYSTEM.JMS.REPORT.QUEUE
				try
				{
					// Removes the locked message under the browse cursor. ACCEPT_TRUNCATED with a
					// 1-byte buffer means its body is not read.
					queueGetOptions.Options = CMQC.MQGMO_MSG_UNDER_CURSOR + CMQC.MQGMO_ACCEPT_TRUNCATED_MSG;

					if (mqs.Fiq == 1)
					{
						queueGetOptions.Options |= CMQC.MQGMO_FAIL_IF_QUIESCING;
					}

					reportQueue.Get(reportMessage, queueGetOptions, 1);
				}
				catch (MQException mqe)
				{
					// The truncated-message reason is expected from the 1-byte get and is ignored;
					// other reasons are wrapped.
					if (mqe.ReasonCode != CMQC.MQRC_TRUNCATED_MSG_ACCEPTED)
					{
						XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006",
																new object[] {
																		 mqe,
																		 "WmqSubscriptionEngine.CleanupUnconsumedMessages (#3)"
																},
																mqe);
						if (tc.DebugEnabled)
							Tr.Exception(tc, xmse);

						throw xmse;
					}
				}

				return inboundMsg;
			}
			finally
			{

				// Closed in the finally whatever the outcome; a close error is only traced.
				if (reportQueue != null && reportQueue.IsOpen)
				{
					try
					{
						reportQueue.Close();
					}
					catch (MQException mqe)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "CleanupUnconsumedMessages() : Exception closing report queue");
							Tr.Exception(tc, mqe);
						}
					}
				}


				if (tc.EntryEnabled)
					Tr.Exit(tc, "CleanupUnconsumedMessages()");
			}
		}

		/// <summary>
		/// Closes a non-durable subscription. It sends a DeregSub request with options 65536, or
		/// 65537 plus the correlation ID for a shared queue. CleanupUnconsumedMessages then waits
		/// for the reply and clears messages, a shared queue is closed, and the deferred DeregSub
		/// is withdrawn. A failing step is rethrown and later steps are skipped.
		/// </summary>
		internal void CloseSubscription(WmqSubscription sub)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CloseSubscription()");

			//  Variable declaration and initialisation
			int regOpts = 0;
			MQMessage brokerMessage = new MQMessage();
			MQQueue subscriberQueue = sub.SubscriberQueue;

			try
			{
				// A closed engine or session returns at once, with nothing sent.
				if (closed_ || session_.IsClosed)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CloseSubscription() : Null or closed session. Subscription should already be closed. Early return.");
					}

					return;
				}

				regOpts |= 65536;

				brokerMessage.MessageType = CMQC.MQMT_REQUEST;
				brokerMessage.Report = CMQC.MQRO_NONE;

				if (sub.SharedQueue)
				{
					regOpts++;
					brokerMessage.CorrelationId = sub.CorrelationId;
				}

				try
				{
					// Sent as a request because CleanupUnconsumedMessages waits for its reply by
					// this message's ID.
					SendBrokerMessageInternal("DeregSub", regOpts, sub, brokerMessage, null, false);
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CloseSubscription() : MQPS_DEREGISTER_SUBSCRIBER command failed.");
						Tr.Exception(tc, e);
					}
					throw;
				}
				//      Need to clean up all unconsumed messages
				try
				{
					CleanupUnconsumedMessages(session_, sub, brokerMessage);
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CloseSubscription() : Exception thrown dealing with broker response and subscriber queue cleanup");
						Tr.Exception(tc, e);
					}
					throw;
				}

				// A non-shared queue is not closed here; RemoveDynamicQueue in the cleanup step
				// handles it instead.
				if (sub.SharedQueue && subscriberQueue != null && subscriberQueue.IsOpen)
				{
					try
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "CloseSubscription() : Closing subscription queue.");

						subscriberQueue.Close();
					}
					catch (MQException mqe)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "CloseSubscription() : Subscriber queue close failed.");
							Tr.Exception(tc, mqe);
						}

						throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006",
													new object[] {
															 mqe,
															 "WmqSubscriptionEngine.CloseSubscription"
													},
													mqe);
					}
				}

				//  Cancel the deferred deregister for the non-durable registration
				try
				{
					// Done last, after the broker's reply has been checked.
					CancelDeferredMessage(session_, sub);
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CloseSubscription() : Exception caught removing deferred message");
						Tr.Exception(tc, e);
					}
					throw;
				}

			}
			catch (Exception e)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "CloseSubscription() - via exception");
					Tr.Exception(tc, e);
				}
				throw;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CloseSubscription()");
			}
		}

		/// <summary>
		/// Builds the broker command for a subscription and passes it to the lower-level send. The
		/// RFH version follows session_.BrokerInfo. The fields come from sub: stream, topic, queue
		/// manager, trimmed queue name, full name for durable subscriptions, user data for commands
		/// other than DeregSub, and a filter under broker-side selection. Returns the correlation
		/// ID of the message after the put.
		/// </summary>
		private byte[] SendBrokerMessageInternal(string command, int regOpts, WmqSubscription sub, MQMessage xmsMessage,
							MQPutMessageOptions pmo, bool deferred)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SendBrokerMessageInternal()");

			//  Variable declaration and initialisation
			string lclFilter = null;
			// With broker-side selection and a non-blank selector, user data becomes sel="escaped
			// selector". With broker-side selection but no selector, it stays null. Without
			// broker-side selection it is empty. For example, the selector price>5 gives
			// sel="price>5" if escaping leaves it unchanged.
			string outgoingUserData = null;
			byte[] regCorrelId = null; // This variable is overwritten and returned to the caller

			WmqBrokerMsg brokerMessage = null;

			try
			{
				//      Create subscriber message to send to broker
				lclFilter = sub.Selector;

				int localFilterSetting = session_.Connection.BrokerMessageSelection;

				// If we didn't set the userData to empty string, the broker could create
				// a selector option where there was none, so the remove command would fail.
				if (localFilterSetting == 1)
				{
					if (lclFilter != null && !lclFilter.Trim().Equals(""))
						outgoingUserData = "sel=\"" + sub.EscapeString(sub.Selector) + "\"";
				}
				else
				{
					outgoingUserData = "";
				}

				try
				{
					if (session_.BrokerInfo.BrokerVersion == 0)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "SendBrokerMessageInternal() : Creating RFH1 Message");
						brokerMessage = new WmqRFH1BrokerMsg();
					}
					else
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "SendBrokerMessageInternal() : Creating RFH2 Message");
						brokerMessage = new WmqRFH2BrokerMsg();
					}

					brokerMessage.Set("MQPSCommand", command);

					brokerMessage.setOption("MQPSRegOpts", regOpts);
					brokerMessage.SetOption("MQPSRegOpts", "VariableUserId");
					brokerMessage.Set("MQPSStreamName", sub.BrokerInfo.StreamQ);
					brokerMessage.Set("MQPSTopic", sub.Topic);

					// QmgrName must be set on the subscription for this field to be sent; it is
					// trimmed of padding.
					if (session_.QueueManager != null && session_.QueueManager.Name != null && sub.QmgrName != null)
					{
						//Strip to remove padding in destination queue name
						brokerMessage.Set("MQPSQMgrName", sub.QmgrName.Trim());
					}

					// QueueName must be non-null here.
					brokerMessage.Set("MQPSQName", sub.QueueName.Trim());

					if (sub.Durable)
					{
						string fullSubName = sub.GetEscapedFullName();

						brokerMessage.Set("MQPSSubName", fullSubName);

						if (command.Equals("DeregSub"))
						{
							// A DeregSub on a durable subscription sets three more option values
							// on top of regOpts.
							brokerMessage.setOption("MQPSRegOpts", 524288);
							brokerMessage.setOption("MQPSRegOpts", 1048576);
							brokerMessage.setOption("MQPSRegOpts", 65536);
						}
					}

					// DeregSub carries no user data; other commands send the value computed above.
					if (!command.Equals("DeregSub"))
					{
						brokerMessage.Set("MQPSSubUserData", outgoingUserData);
					}
					else
					{
						brokerMessage.Unset("MQPSSubUserData");
					}

					if (localFilterSetting == 1)
					{
						if (sub.Filter != null && sub.Filter.Length > 0)
						{
							if (tc.DebugEnabled && sub != null)
								Tr.Debug(tc, "SendBrokerMessageInternal() : Setting filter to " + sub.Filter);

							brokerMessage.Set("MQPSFilter", sub.Filter);
						}
					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, e);

					// Any failure while filling the fields becomes IllegalStateException
					// CWSMQ0129, linked to the cause.
					throw XMSErrUtils.NewException(typeof(IllegalStateException), "CANNOT_CREATE_BROKERMSG_CWSMQ0129", new object[] { e }, e, this, tc, null);
				}

				// setup MQMessage for sending to the control queue

				try
				{
					// Callers may pass null to get a new message. The reply-to, format and
					// character set are set again by the overload below.
					if (xmsMessage == null)
					{
						xmsMessage = new MQMessage();
					}

					xmsMessage.ReplyToQueueManagerName = "";
					xmsMessage.ReplyToQueueName = "SYSTEM.JMS.REPORT.QUEUE";
					xmsMessage.Format = brokerMessage.Format;

					xmsMessage.CharacterSet = 819;
				}
				catch (MQException mqe)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, mqe);

					throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006",
												new object[] {
														 mqe,
														 "WmqSubscriptionEngine.SendBrokerMessageInternal (#1)"
												},
												mqe);
				}

				try
				{
					// The subscription's durable flag decides whether the session identity is
					// added.
					regCorrelId = SendBrokerMessageInternal(brokerMessage, xmsMessage, pmo, deferred, sub.Durable);
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, e);

					throw;
				}

				return regCorrelId;
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);
				throw;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SendBrokerMessageInternal()");
			}
		}

		/// <summary>
		/// Writes a broker message into an MQMessage and puts it to the broker control queue,
		/// opened on the broker's queue manager, either as a deferred put or as a normal put.
		/// Returns the message's correlation ID read after the put. For RegSub on connection broker
		/// versions 0 and 1, it adds NonPers for non-durable subscriptions and DupsOK under
		/// DupsOkAcknowledge. Durable commands get the session identity and VariableUserId.
		/// </summary>
		private byte[] SendBrokerMessageInternal(WmqBrokerMsg brokerMsg, MQMessage jmsMessage,
											  MQPutMessageOptions pmo, bool deferred, bool durable)
		{
			MQSPIQueue brokerSPIQueue = null;

			byte[] brokerConnectionHandle = null;
			byte[] correlationId = null;

			if (tc.EntryEnabled)
				Tr.Entry(tc, "SendBrokerMessageInternal(WmqBrokerMsg, MQMessage, PMO, deferred, durable)");

			try
			{
				BrokerConnectionInfo brokerInfo = session_.BrokerInfo;

				try
				{
					if (brokerMsg.Get("MQPSCommand") == "RegSub")
					{
						if (session_.Connection.BrokerVersion == 0 ||
							session_.Connection.BrokerVersion == 1)
						{
							if (!durable)
							{
								brokerMsg.SetOption("MQPSRegOpts", "NonPers");
							}

							if (session_.AcknowledgeMode == AcknowledgeMode.DupsOkAcknowledge)
							{
								brokerMsg.SetOption("MQPSRegOpts", "DupsOK");
							}
						}
					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "SendBrokerMessageInternal(WmqBrokerMsg, ...) : Exception thrown attempting to set nonPersistent and DupsOk options");
						Tr.Exception(tc, e);
					}
					throw;
				}

				try
				{
					try
					{
						if (durable)
						{
							// The session name, in hex, is sent as the subscription identity.
							brokerConnectionHandle = this.session_.SessionName;
							brokerMsg.Set("MQPSSubIdentity", WmqV6XMSUtil.BytesToHex(brokerConnectionHandle));
							brokerMsg.SetOption("MQPSRegOpts", "VariableUserId");
						}

						// The header is written first; then the reply-to fields, format and
						// character set are set for the report queue replies.
						brokerMsg.WriteToMessage(jmsMessage);
						jmsMessage.ReplyToQueueManagerName = "";
						jmsMessage.ReplyToQueueName = "SYSTEM.JMS.REPORT.QUEUE";

						jmsMessage.Format = brokerMsg.HeaderFormat;
						jmsMessage.CharacterSet = 819;
					}
					catch (MQException mqe)
					{
						if (tc.DebugEnabled)
							Tr.Exception(tc, mqe);
						throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006",
													new object[] {
															 mqe,
															 "WmqSubscriptionEngine.SendBrokerMessageInternal (#2)"
													},
													mqe);
					}

					try
					{
						int openOptions = CMQC.MQOO_OUTPUT;
						MQSPIQueueManager spiQmgr = session_.QueueManager;

						// Callers passing null get default put options; FIQ is then added when
						// enabled.
						if (pmo == null)
						{
							pmo = new MQPutMessageOptions();
						}

						if (session_.Fiq == 1)
						{
							openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
							pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
						}

						// Both branches open the same queue; only the put call differs.
						if (deferred == true)
						{
							brokerSPIQueue = spiQmgr.AccessSPIQueue(brokerInfo.ControlQ, openOptions, brokerInfo.QMName, null, null);
							brokerSPIQueue.SPIDeferredPut(jmsMessage, pmo);
						}
						else
						{
							brokerSPIQueue = spiQmgr.AccessSPIQueue(brokerInfo.ControlQ, openOptions, brokerInfo.QMName, null, null);
							brokerSPIQueue.Put(jmsMessage, pmo);
						}
					}
					catch (MQException mqe)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "SendBrokerMessageInternal(WmqBrokerMsg, ...) : Failed to MQPUT broker command");
							Tr.Exception(tc, mqe);
						}

						throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006",
													new object[] {
															 mqe,
															 "WmqSubscriptionEngine.SendBrokerMessageInternal (#3)"
													},
													mqe);

					}

					//        return the correlation Id for the command we've sent
					correlationId = jmsMessage.CorrelationId;

					// The correlation ID was read just above, after the put, so one generated by
					// NEW_CORREL_ID is what is returned. A close failure is still raised as
					// XMSException although the command was already put.
					try
					{
						brokerSPIQueue.Close();
					}
					catch (MQException mqe)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "SendBrokerMessageInternal(WmqBrokerMsg, ...) : Failed to close broker queue");
							Tr.Exception(tc, mqe);
						}

						throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006",
													new object[] {
															 mqe,
															 "WmqSubscriptionEngine.SendBrokerMessageInternal (#4)"
													},
													mqe);

					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "SendBrokerMessageInternal(WmqBrokerMsg, ...) : Failed to put message to broker queue:" + e);
					}
					throw;
				}
			}

			catch (Exception e)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);
				throw;
			}

			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SendBrokerMessageInternal(WmqBrokerMsg, MQMessage, PMO, deferred, durable)");
			}

			return correlationId;
		}


		/* GetBrokerReponse
		 *
		 * Waits on the report queue for the broker response to a command message, keeping on until a
		 * message can be read as a broker message.
		 */

		private WmqBrokerMsg GetBrokerReponse(MQMessage sentMessage, bool fullResponseRequested)
		{
			//Variable declaration and initialisation
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GetBrokerReponse()");

			// Uses the session's cached reply queue on SYSTEM.JMS.REPORT.QUEUE, opening it when
			// needed. Each get is bounded by the broker timeout and takes only a message whose
			// correlation ID equals sentMessage's message ID. The parsed header is returned.
			WmqBrokerMsg brokerControlResponse = null;
			MQMessage inboundMessage = null;

			bool responseIdentifiedOK = false;

			//      The response correlId is the message id of the outgoing message
			inboundMessage = new MQMessage();
			// Set so the get takes only the reply to this command.
			inboundMessage.CorrelationId = sentMessage.MessageId;

			//  Make sure there is a queue in existence
			MQGetMessageOptions queueGetOptions;

			// Opened only when missing or closed, then kept on session_ for later calls.
			if (session_.ReplyQ == null || !session_.ReplyQ.IsOpen)
			{
				try
				{
					int openOptions = CMQC.MQOO_INPUT_AS_Q_DEF | CMQC.MQOO_INQUIRE;

					if (session_.Fiq == 1)
					{
						openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
					}

					// An open failure is reported as CWSMQ0183.
					session_.ReplyQ = session_.QueueManager.AccessQueue("SYSTEM.JMS.REPORT.QUEUE", openOptions);
				}
				catch (MQException mqe)
				{
					XMSException x = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "QUEUE_CLOSED_CWSMQ0183", new object[] { }, mqe);

					if (tc.DebugEnabled)
						Tr.Exception(tc, x);
					if (tc.EntryEnabled)
						Tr.Exit(tc, "GetBrokerReponse() via Exception");

					throw x;
				}
			}


			//    Now await a response 
			queueGetOptions = new MQGetMessageOptions();
			queueGetOptions.Options = CMQC.MQGMO_WAIT;

			// The same option value as in CleanupUnconsumedMessages for command level 700 and
			// above.
			if (session_.QueueManager.CommandLevel >= 700)
			{
				queueGetOptions.Options |= 33554432;
			}

			// Each get waits up to this timeout. If no matching message arrives, the MQException
			// is wrapped and thrown, ending the loop.
			queueGetOptions.WaitInterval = session_.BrokerTimeout;

			if (tc.DebugEnabled && session_ != null)
				Tr.Debug(tc, "GetBrokerReponse() : BrokerTimeout = " + session_.BrokerTimeout);

			if (session_.Fiq == 1)
			{
				queueGetOptions.Options |= CMQC.MQGMO_FAIL_IF_QUIESCING;
			}

			while (!responseIdentifiedOK)
			{
				try
				{
					session_.ReplyQ.Get(inboundMessage, queueGetOptions);
				}
				catch (MQException mqe)
				{
					XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { mqe, "WmqSubscriptionEngine.GetBrokerReponse" }, mqe);
				
					if (tc.DebugEnabled)
					{
						Tr.Exception(tc, e);
					}
					
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "GetBrokerReponse() via Exception");
					}
					
					throw e;
				}

				// The parser follows the broker version: RFH1 for 0, RFH2 otherwise.
				if (session_.BrokerInfo.BrokerVersion == 0)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "GetBrokerReponse() : Creating RFH1 Message");
					brokerControlResponse = new WmqRFH1BrokerMsg();
				}
				else
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "GetBrokerReponse() : Creating RFH2 Message");
					brokerControlResponse = new WmqRFH2BrokerMsg();
				}

				//  Handle the broker response
				try
				{
					//  Read and Check response message
					brokerControlResponse.InitialiseFromMessage(inboundMessage);
					responseIdentifiedOK = true;
				}
				catch (Exception)
				{
					//  The message received was not a broker response, so it is consumed
					//  and we wait for the next one.
					inboundMessage = new MQMessage();
					// A new message with the same correlation ID is needed because the failed get
					// overwrote the old object's fields.
					inboundMessage.CorrelationId = sentMessage.MessageId;
					responseIdentifiedOK = false;
				}
			} //End while loop

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetBrokerReponse()");

            return brokerControlResponse;
		}
	}
}
