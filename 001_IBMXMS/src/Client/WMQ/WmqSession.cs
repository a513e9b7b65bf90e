/*
 * Opens a session-level queue manager connection that shares the parent WmqConnection's handle,
 * then carries out syncpoint, status and disconnect calls on it. Consumer, cache and async-service
 * work is passed straight to a WmqConsumerOwnerShadow helper. Put operations are counted by a
 * nested AsyncPutCounter, and an MQSTAT check runs when its limit is reached or when a
 * non-transacted session closes with uncounted puts. inSyncpoint and didRecovAsyncPut are set by
 * OperationPerformed and read and cleared by Syncpoint, so the order of puts and commits decides
 * when MQCMIT/MQBACK and the follow-up MQSTAT happen. Failures become an IllegalStateException
 * linked to an MQException, and broken-connection reasons also drive the connection's exception
 * listener.
 */
namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// Provider class for WMQ Session. This class holds the session's own queue manager
	/// connection and performs the MQCONN, MQDISC, MQBACK, MQCMIT and MQSTAT calls for it.
	/// Asynchronous consumers and the queue cache are managed by WmqConsumerOwnerShadow.
	/// </summary>

	using System;
	using System.Text;
	using System.Threading;
	using System.Collections;
	using System.Transactions;
	using System.Runtime.InteropServices;

	using IBM.WMQ;
	using IBM.WMQ.Nmqi;

	using IBM.XMS;
	using MQC = IBM.XMS.MQC;
	using IBM.XMS.Client;
	using IBM.XMS.Client.WMQ;
	using IBM.XMS.Client.WMQ.Common;
	using IBM.XMS.Client.WMQ.Factories;
	using IBM.XMS.Provider;
	using IBM.XMS.Util;


	/// <summary>
	/// Implements several provider interfaces over one session handle; most interface members
	/// forward to helper, while syncpoint, status and disconnect work is done here against hconn.
	/// </summary>
	public class WmqSession : WmqPropertyContext, ProviderSession, WmqConsumerOwner, WmqCommonSession
	{
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqSession),
            "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

		/// <summary>
		/// Fixed at construction; SessionTransacted makes every Commit or Rollback issue MQCMIT or
		/// MQBACK even when no operation set inSyncpoint.
		/// </summary>
		private AcknowledgeMode ackMode;
		/// <summary>
		/// Built from this session's own properties, so its limit comes from the session's
		/// XMSC_WMQ_SEND_CHECK_COUNT.
		/// </summary>
		private AsyncPutCounter asyncPutCounter;
		private WmqConnection connection;
		/// <summary>
		/// Set when an asynchronous put is done under syncpoint; a transacted Syncpoint then runs
		/// MQSTAT and clears this only when MQCMIT or MQBACK reported no reason.
		/// </summary>
		private bool didRecovAsyncPut;
		private NmqiEnvironment environment;
        /// <summary>
        /// Assigned only after the connect succeeds, so a thrown constructor never leaves a usable
        /// handle.
        /// </summary>
        private Hconn hconn;
		private byte[] connectionIdBytes;
		private StringBuilder connectionIdAsString;
		private WmqConsumerOwnerShadow helper;
		/// <summary>
		/// Set by OperationPerformed for any operation done under syncpoint and cleared at the
		/// start of every Syncpoint that enters its commit/backout branch.
		/// </summary>
		private bool inSyncpoint;
		private NmqiMQ mq;
		private string queueManagerName;

		public WmqSession(WmqConnection connection, AcknowledgeMode ackMode, XmsPropertyContext properties)
			: base(properties)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqSession(WmqConnection, int, XmsPropertyContext)");

			this.connection = connection;
			this.ackMode = ackMode;
			this.queueManagerName = connection.GetQueueManagerName();
			this.environment = connection.GetNmqiEnvironment;
			this.mq = connection.GetNmqiMq;
			this.asyncPutCounter = new AsyncPutCounter(this);
            // The connect call is only reachable through the NmqiSP view of the same mq object.
            NmqiSP nmqiMq = (NmqiSP)mq;
			NmqiConnectOptions nmqiConOp = connection.GetNmqiConnectOptions();
			MQConnectOptions conOptions = connection.GetConnectOptions(true);
			Phconn phHconn = environment.NewPhconn();
			int compcode, reason;

            Hconn connectionHconn = connection.GetHconn();
            // Passes the parent connection's handle in, so the new handle in phHconn is tied to
            // it; compcode and reason are checked only after the connection id and SSL memory are
            // dealt with.
            nmqiMq.NmqiConnect(this.queueManagerName, nmqiConOp, conOptions, connectionHconn, phHconn, out compcode, out reason);

			this.connectionIdBytes = conOptions.ConnectionId;
			// The SSL configuration block is unmanaged memory held in the options, so it is
			// released here whatever the connect result.
			if (conOptions.SSLConfigPtr != System.IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(conOptions.SSLConfigPtr);
			}
			this.connectionIdAsString = new StringBuilder();
			// Keeps a hex text form of the connection id next to the raw bytes.
			BinToHex.Convert(connectionIdBytes, 0, connectionIdBytes.Length, this.connectionIdAsString);

			// This warning/reason pair is accepted as a plain success, so it neither disconnects
			// nor throws.
			if (compcode == MQC.MQCC_WARNING && reason == 2267)
			{
				compcode = MQC.MQCC_OK;
				reason = MQC.MQRC_NONE;
			}

			// Any other warning still produced a handle, so it is disconnected here; compcode is
			// left as a warning, so the block below then throws.
			if (compcode == MQC.MQCC_WARNING)
			{			
				int disConn;
				int disConOptions;

				mq.MQDISC(phHconn, out disConn, out disConOptions);
			}

			if (compcode != MQC.MQCC_OK)
			{
				// Inserts are collected for the diagnostic record; GetSafeProperty gives null
				// instead of failing when a property is not set.
				Hashtable inserts = new Hashtable();
				inserts.Add("Reason", reason);
				inserts.Add("Compcode", compcode);
				inserts.Add("Queuemanager", queueManagerName);
				inserts.Add("NmqiConnOpts", nmqiConOp);
				inserts.Add("ConnOpts", conOptions);
				inserts.Add("XMSC_INSERT_QUEUE_MANAGER", queueManagerName);
				inserts.Add("XMSC_WMQ_CONNECTION_MODE", GetSafeProperty("XMSC_WMQ_CONNECTION_MODE"));
				inserts.Add("XMSC_WMQ_HOST_NAME", GetSafeProperty("XMSC_WMQ_HOST_NAME"));
				
				if (WmqReason.IsImpossibleReason(compcode, reason))
				{
					FFDCFilter.WriteFFST("WmqSession_ctor(WMQConnection,int,XmsPropertyContext)",
						"XN008001",  null, new object[] {inserts});
				}
				
				MQException mqe = null;
				// Links the environment's last underlying exception when one exists, so the caller
				// sees the lower-level cause.
				if (environment.LastException != null)
					mqe = new MQException(compcode, reason, environment.LastException);
				else
					mqe = new MQException(compcode, reason);

				// A broken connection is reported to the connection's exception listener before
				// the constructor throws, so listeners hear of it even if the caller swallows the
				// exception.
				if (WmqReason.IsConnectionBroken(reason))
				{
					XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107", null, null, null );
					xmse.LinkedException = mqe;
					
					connection.DriveExceptionListener(xmse, true);
				}

				XMSException ise = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),"XMSWMQ0018", new object[]{queueManagerName,
															  GetSafeProperty("XMSC_WMQ_CONNECTION_MODE"),
															  GetSafeProperty("XMSC_WMQ_HOST_NAME")}, null, null);
				ise.LinkedException = mqe;
				
				throw ise;
			}

			this.hconn = phHconn.HConn;
			// The helper is only created once a handle exists.
			this.helper = new WmqConsumerOwnerShadow(this, queueManagerName);
			try
		    {
				// Clears the client connection reference from the options after use; a
				// NullReferenceException from that is ignored.
				conOptions.ClientConn = null;
			}
			catch (System.NullReferenceException) {}
			if (tc.EntryEnabled) Tr.Exit(tc, "WmqSession(WmqConnection, int, XmsPropertyContext)");
		}

		public void AddAsyncConsumer()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "AddAsyncConsumer()");

			helper.AddAsyncConsumer();

			if (tc.EntryEnabled) Tr.Exit(tc, "AddAsyncConsumer()");
		}

		public void AddQueueToCache(Phobj phobj, string qmgrName, string queueName, string selector,
			int options)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "AddQueueToCache(Phobj, String, String, String, int)",
				new object[]{phobj, queueName, selector, options});

			helper.AddQueueToCache(phobj, qmgrName, queueName, selector, options);

			if (tc.EntryEnabled) Tr.Exit(tc, "AddQueueToCache(Phobj, String, String, String, int)",
				new object[]{phobj, queueName, selector, options});
		}

		/// <summary>
		/// Runs MQSTAT on hconn and throws if the call fails or the returned status shows a reason
		/// or any failed or warned puts. The reason and compcode arguments only seed the values
		/// MQSTAT overwrites; the caller's variables stay as they were.
		/// </summary>
		private void CallMQSTAT(int reason, int compcode)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CallMQSTAT(int, int)", "rc=" + reason + ", cc" + compcode);

			MQAsyncStatus status = environment.NewMQSTS();

			// The async service is suspended around MQSTAT so the handle is not used by
			// asynchronous consumers during the call, and resumed right after.
			SuspendAsyncService();
			mq.MQSTAT(hconn, 0, status, ref compcode, ref reason);
			ResumeAsyncService();

			try
			{
				// First checks the MQSTAT call itself; a failure here is reported under the
				// XMSCMQ0002 message with "MQSTAT" as insert.
				if (reason != MQC.MQRC_NONE)
				{
					Hashtable inserts = new Hashtable();
					inserts.Add("Reason", reason);
					inserts.Add("Compcode", compcode);
					inserts.Add("Queuemanager", queueManagerName);
					inserts.Add("Hconn", hconn);

					if (WmqReason.IsImpossibleReason(compcode, reason))
					{
						FFDCFilter.WriteFFST("CallMQSTAT()", "XN008006",  null, new object[] {inserts});
					}
					
					MQException mqe = null;
					if (environment.LastException != null)
						mqe = new MQException(compcode, reason, environment.LastException);
					else
						mqe = new MQException(compcode, reason);
					
					if (WmqReason.IsConnectionBroken(reason))
					{
						XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107", null,
							null, null);
						xmse.LinkedException = mqe;
					
						connection.DriveExceptionListener(xmse, true);
					}

					XMSException ise = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[] 
						{
							"MQSTAT"
						}, null, null);
					ise.LinkedException = mqe;
				
					throw ise;
				}

				// Then checks the status it returned: a non-none reason, a failure count above
				// zero or a warning count above zero all raise XMSWMQ0002 text and throw
				// XMSWMQ0028. A status with 5 successes and 0 failures and warnings passes
				// silently.
				if ((status.Reason != MQC.MQRC_NONE) ||
					(status.PutFailureCount != 0) ||
					(status.PutWarningCount != 0))
				{
					// The formatted text is built but only the MQException from the status's own
					// compcode and reason is linked to the thrown exception.
					StringBuilder messageBuffer = new StringBuilder();
					messageBuffer.Append("XMSWMQ0002");
					messageBuffer.Append(":");
					messageBuffer.Append(tc.NLSHelper.FormatResString("XMSWMQ0002", new object[]
						{
							status.CompCode,
							status.Reason,
							status.ObjectName,
							status.ResolvedObjectName,
							status.ObjectType,
							status.ObjectQMgrName,
							status.ResolvedObjectQMgrName,
							status.PutFailureCount,
							status.PutSuccessCount,
							status.PutWarningCount
						}));

					MQException mqe = null;
					if (environment.LastException != null)
						mqe = new MQException(status.CompCode, status.Reason, environment.LastException);
					else
						mqe = new MQException(status.CompCode, status.Reason);
					
					XMSException ise = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSWMQ0028", null, null, null);
					ise.LinkedException = mqe;
				
					throw ise;
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CallMQSTAT(int, int)");
			}	
		}

		/// <summary>
		/// Builds the durable subscription name as XMS:qm:clientid:subscription, each part escaped.
		/// With QM1, c1, s1 and the default stream, and escaping that leaves them unchanged, the
		/// result is XMS:QM1:c1:s1.
		/// </summary>
		internal static string CreateFullSubscriptionName(string clientid, string subscriptionName, string resolvedQMName, string streamName)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateFullSubscriptionName(String,String,String,String)");
			if (tc.EntryEnabled) Tr.Debug(tc, "  clientId = " + clientid + ", SubscriptionName = " + subscriptionName +
				", ResolvedQMName = " + resolvedQMName + ", StreamName = " + streamName);
 
			StringBuilder computedName = new StringBuilder();
			computedName.Append("XMS:");
			computedName.Append(StringOperations.EscapeString(resolvedQMName));
			computedName.Append(":");
			computedName.Append(StringOperations.EscapeString(clientid));
			computedName.Append(":");
			computedName.Append(StringOperations.EscapeString(subscriptionName));

			// Any stream other than SYSTEM.BROKER.DEFAULT.STREAM is appended straight after the
			// subscription name with no separator, so stream S2 gives XMS:QM1:c1:s1S2.
			if (!streamName.Equals("SYSTEM.BROKER.DEFAULT.STREAM"))
			{
				computedName.Append(StringOperations.EscapeString(streamName));
			}

			string result = computedName.ToString();

			if (tc.EntryEnabled) Tr.Exit(tc, "CreateFullSubscriptionName(String,String,String,String)");
			return result;
		}

		/// <summary>
		/// Runs CallMQSTAT and never lets its exception out. When invokeExceptionListener is true
		/// the exception goes to the connection's listener, flagged as a broken connection only
		/// from the reason passed in, which callers here always pass as none.
		/// </summary>
		private void CallMQSTATQuietly(int reason, int compcode, Operation operation, bool invokeExceptionListener)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CallMQSTATQuietly(reason, compcode, Operation, Boolean)", new object[]
				{
					reason, compcode, operation, invokeExceptionListener
				});

			try
			{
				CallMQSTAT(reason, compcode);
			}
			catch (XMSException xe)
			{
				if (tc.EntryEnabled) Tr.Exception(tc, xe);

				if (invokeExceptionListener)
				{
					try
					{
						// If the listener itself throws, both exceptions and the operation are
						// written to a diagnostic record and then dropped.
						connection.DriveExceptionListener(xe, WmqReason.IsConnectionBroken(reason));
					}
					catch (XMSException xe2)
					{
						if (tc.EntryEnabled) Tr.Exception(tc, xe2);
				
						Hashtable inserts = new Hashtable();
						inserts.Add("Operation : ", operation.ToString());
						inserts.Add("XMSException1", xe);
						inserts.Add("XMSException2", xe2);

						FFDCFilter.WriteFFST(ToString(), "XN008007",  null, new object[] {inserts});
					}
				}
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "CallMQSTATQuietly(int, int, Operation, Boolean)");
		}

		/// <summary>
		/// Checks outstanding puts if needed, then disconnects hconn; a failed disconnect throws
		/// IllegalStateException XMSWMQ0019 after any broken-connection notification.
		/// </summary>
		public void Close()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

			try
			{
				int compcode = MQC.MQCC_OK;
				int reason = MQC.MQRC_NONE;

				// Only non-transacted sessions with puts counted since the last check run MQSTAT
				// here. If XMSC_WMQ_SEND_CHECK_COUNT is 0 the counter never moves, so no check is
				// made at close.
				if (ackMode != AcknowledgeMode.SessionTransacted && asyncPutCounter.GetCounter() > 0)
				{
					// Calling MQSTAT to detect failed asynchronous MQPUTs before close
					CallMQSTATQuietly(reason, compcode, Operation.NONE, true);
				}

				// MQDISC takes a Phconn, so the stored handle is wrapped in a new one.
				Phconn phHconn = new Phconn(environment);
				phHconn.HConn = hconn;
				mq.MQDISC(phHconn, out compcode, out reason);

				if (reason != MQC.MQRC_NONE)
				{
					Hashtable inserts = new Hashtable();
					inserts.Add("Reason", reason);
					inserts.Add("Compcode", compcode);
					inserts.Add("Queuemanager", queueManagerName);
					inserts.Add("Hconn", hconn);
					inserts.Add("XMSC_INSERT_QUEUE_MANAGER", queueManagerName);
					inserts.Add("XMSC_WMQ_CONNECTION_MODE", GetSafeProperty("XMSC_WMQ_CONNECTION_MODE"));
					inserts.Add("XMSC_WMQ_HOST_NAME", GetSafeProperty("XMSC_WMQ_HOST_NAME"));
					
					if (WmqReason.IsImpossibleReason(compcode, reason))
					{
						FFDCFilter.WriteFFST(ToString() + "::Close()" , 
							null, "XN008003", new object[] {inserts});
					}
					
					MQException mqe = null;
					if (environment.LastException != null)
						mqe = new MQException(compcode, reason, environment.LastException);
					else
						mqe = new MQException(compcode, reason);
					
					if (WmqReason.IsConnectionBroken(reason))
					{
						XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107", null, null, null );
						xmse.LinkedException = mqe;
						if (tc.DebugEnabled)
							Tr.Exception(tc, xmse);
						connection.DriveExceptionListener(xmse, true);
					}

					XMSException ise = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),"XMSWMQ0019", new object[]{queueManagerName,
																GetSafeProperty("XMSC_WMQ_CONNECTION_MODE"),
																GetSafeProperty("XMSC_WMQ_HOST_NAME")}, null, null);
					ise.LinkedException = mqe;
					if (tc.DebugEnabled)
						Tr.Exception(tc, ise);
					throw ise;
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Close(Boolean)");
			}
		}

		/// <summary>
		/// Commit and Rollback both go through Syncpoint, which does nothing for a non-transacted
		/// session unless an operation was done under syncpoint.
		/// </summary>
		public void Commit(bool fromOnMessage)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Commit()");

			Syncpoint(true, fromOnMessage, "Commit");

			if (tc.EntryEnabled) Tr.Exit(tc, "Commit()");
		}

		public ProviderQueueBrowser CreateBrowser(ProviderDestination destination, string selector, XmsPropertyContext propertyContext)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateBrowser(ProviderDestination , Selector, XmsPropertyContext)", selector);

			WmqQueueBrowser browser = new WmqQueueBrowser(this, destination, selector,
				propertyContext);

			if (tc.EntryEnabled) Tr.Exit(tc, "CreateBrowser(ProviderDestination , String, XmsPropertyContext)");
			return browser;
		}

		public ProviderMessageConsumer CreateConsumer(ProviderDestination destination, string selector, bool nolocal,
			XmsPropertyContext propertyContext)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateConsumer(ProviderDestination, Selector , noLocal, XmsPropertyContext)",
				new object[]{selector, nolocal});

			// The destination must be a WmqDestination; any other provider destination fails the
			// cast.
			WmqMessageConsumer consumer = new WmqMessageConsumer((WmqDestination)destination, this, selector, nolocal,
				propertyContext);

			if (tc.EntryEnabled) Tr.Exit(tc, "CreateConsumer(ProviderDestination, String , Boolean, XmsPropertyContext)");
			return consumer;
		}

		public ProviderMessageConsumer CreateDurableSubscriber(ProviderDestination destination, string subscriptionName, 
			string selector, bool nolocal, XmsPropertyContext propertyContext)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateDurableSubscriber(ProviderDestination,SubscriptionName,Selector,Nolocal,XmsPropertyContext)",
				new object[]{subscriptionName, selector, nolocal});

			try
			{
				// Null and empty names are both rejected with InvalidDestinationException before
				// any name is built.
				if (subscriptionName == null || subscriptionName.Length == 0)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CreateDurableSubscriber(), Invalid subscription name. Throwing exception...");
					}
					
					throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "SUBSCRIPTION_NAME_INVALID_CWSMQ0072",
						null, null, null, tc, null);
				}

				// The full name is built from the session's client id, resolved queue manager and
				// publish queue properties and is passed to the consumer in place of the raw
				// subscription name.
				string queueName = CreateFullSubscriptionName(subscriptionName);
				return new WmqMessageConsumer((WmqDestination)destination, this, queueName, selector, nolocal, propertyContext);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateDurableSubscriber(ProviderDestination,String,String,Boolean,XmsPropertyContext)");
			}
		}

		/// <summary>
		/// Reads client id, resolved queue manager name and broker publish queue from the session
		/// properties and passes them to the static overload.
		/// </summary>
		private string CreateFullSubscriptionName(string subscriptionName)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateFullSubscriptionName(SubscriptionName)", new object[]{subscriptionName});


			string clientid = GetStringProperty("XMSC_CLIENT_ID");
			string resolvedQMName = GetStringProperty("XMSC_WMQ_RESOLVED_QUEUE_MANAGER");
			string streamName = GetStringProperty("XMSC_WMQ_BROKER_PUBQ");

			string result = CreateFullSubscriptionName(clientid, subscriptionName, resolvedQMName, streamName);

			if (tc.EntryEnabled) Tr.Exit(tc, "CreateFullSubscriptionName(String)");
			return result;
		}

		public ProviderMessageProducer CreateProducer(ProviderDestination destination, XmsPropertyContext propertyContext)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateProducer(ProviderDestination,XmsPropertyContext)", new object[]
				{
					destination,
					propertyContext
				});

			ProviderMessageProducer producer = new WmqMessageProducer(this, (WmqDestination)destination,
				propertyContext);

			if (tc.EntryEnabled) Tr.Exit(tc, "CreateProducer(ProviderDestination,XmsPropertyContext)", new object[]
				{
					destination,
					propertyContext
				});

			return producer;
		}

		public ProviderDestination CreateTemporaryDestination(int destType,
			XmsPropertyContext propertyContext)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporaryDestination(destType,XmsPropertyContext)",
					new object[]{destType});

			// Temporary destinations are created by the parent connection, not on this session's
			// handle.
			WmqDestination destination = connection.CreateTemporaryDestination(destType, propertyContext);

			if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryDestination(int,XmsPropertyContext)");
			return destination;
		}

		public void DeleteDurableSubscriber(string subscriptionName)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "DeleteDurableSubscriber(subscriptionName)",
				new object[] {subscriptionName});

			// Uses the same full-name rule as CreateDurableSubscriber so the name deleted is the
			// one the subscriber was created under.
			string fullName = CreateFullSubscriptionName(subscriptionName);
			WmqMessageConsumer.DeleteDurableSubscription(this, fullName);
			
			if (tc.EntryEnabled) Tr.Exit(tc, "DeleteDurableSubscriber(subscriptionName)");
		}

		public WmqConnection GetConnection()
		{
			return connection;
		}

		public string GetDestinationURI(byte[] flatMR)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetDestinationURI(byte[])", flatMR);

			// flatMR is only traced; the empty string is returned for every input.
			string destinationURI = "";
 
			if (tc.EntryEnabled) Tr.Exit(tc, "GetDestinationURI(byte[])", flatMR);
			return destinationURI;
		}

		public Phobj GetQueueFromCache(string qmgrName, string queueName, string selector,
			int options)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetQueueFromCache(qmgrName, queueName " +
				", selector " + ", options " + ")", new object[]{qmgrName, queueName, selector, options});

			Phobj result = helper.GetQueueFromCache(qmgrName, queueName, selector, options);

			if (tc.EntryEnabled) Tr.Exit(tc, "GetQueueFromCache(qmgrName, queueName " +
				", selector " + ", options " + ")");
			return result;
		}

		/// <summary>
		/// Returns null for a missing property so error reporting can read optional connection mode
		/// and host name without throwing.
		/// </summary>
		private String GetSafeProperty(String name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetSafeProperty(String)", new object[]{name});

			String value = null;
			try
			{
				if (PropertyExists(name))
				{
					value = GetStringProperty(name);
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "GetSafeProperty(String)");
			}
			return value;
		}
		
		public bool IsAsyncRunning()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "IsAsyncRunning()");

			bool result = helper.IsAsyncRunning();

			if (tc.EntryEnabled) Tr.Exit(tc, "IsAsyncRunning(), returning", new object[]{result});
			return result;
		}

		public bool IsSubscriptionInUse(string subscriptionName)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "IsSubscriptionInUse(subscriptionName)",
				new object[] {subscriptionName});

			bool isInUse = helper.IsSubscriptionInUse(subscriptionName);
			
			if (tc.EntryEnabled) Tr.Exit(tc, "IsSubscriptionInUse(subscriptionName), returning", new object[]{isInUse});
			return isInUse;
		}

		/// <summary>
		/// Records each operation so Syncpoint and the put check know what has happened since the
		/// last commit or check.
		/// </summary>
		public void OperationPerformed(Operation operation, bool syncpoint)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "OperationPerformed(Operation, syncpoint)",
				new object[] {operation, syncpoint});

			// Under syncpoint only the flags are set; counting and MQSTAT are left to the next
			// Commit or Rollback.
			if (syncpoint)
			{
				inSyncpoint = true;
				if (operation == Operation.ASYNCPUT)
				{
					didRecovAsyncPut = true;
				}
			}
			else if (operation.Equals(Operation.SYNCPUT) || operation.Equals(Operation.ASYNCPUT))
			{
				// Outside syncpoint each synchronous or asynchronous put is counted, and when the
				// counter reaches its limit MQSTAT runs with the listener told of any failure;
				// other operations are ignored here.
				if (asyncPutCounter.IncrementAndCheckLimit())
				{
					int compcode = MQC.MQCC_OK;
					int reason = MQC.MQRC_NONE;
					
					CallMQSTATQuietly(reason, compcode, operation, true);
				}
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "OperationPerformed(Operation, syncpoint)");
		}

		public void RemoveAsyncConsumer()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "RemoveAsyncConsumer()");

			helper.RemoveAsyncConsumer();

			if (tc.EntryEnabled) Tr.Exit(tc, "RemoveAsyncConsumer()");
		}

		public bool RemoveQueueFromCache(Phobj phobj)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "RemoveQueueFromCache(Phobj)", new object[]{phobj});

			bool removed = helper.RemoveQueueFromCache(phobj);

			if (tc.EntryEnabled) Tr.Exit(tc, "RemoveQueueFromCache(Phobj), returning removed = ",
				new object[]{removed});
			return removed;
		}

		public void RemoveSubscription(string subscriptionName)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "RemoveSubscription(subscriptionName)",
				new object[] {subscriptionName});

			helper.RemoveSubscription(subscriptionName);
			
			if (tc.EntryEnabled) Tr.Exit(tc, "RemoveSubscription(subscriptionName)");
		}

		public void ResumeAsyncService()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ResumeAsyncService()");

			helper.ResumeAsyncService();

			if (tc.EntryEnabled) Tr.Exit(tc, "ResumeAsyncService()");
		}

		public void Rollback(bool fromOnMessage)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Rollback()");

			Syncpoint(false, fromOnMessage, "Rollback");

			if (tc.EntryEnabled) Tr.Exit(tc, "Rollback()");
		}

		public void Start()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Start()");

			helper.Start();

			if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
		}

		public void Stop()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");

			helper.Stop();

			if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
		}

		public void SuspendAsyncService()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SuspendAsyncService()");

			helper.SuspendAsyncService();

			if (tc.EntryEnabled) Tr.Exit(tc, "SuspendAsyncService()");
		}

		/// <summary>
		/// Issues MQCMIT (commit true) or MQBACK when the session is transacted or inSyncpoint is
		/// set; otherwise only the transacted asynchronous-put check below can run, and for a
		/// non-transacted session nothing happens. An error is held in xmsException so the put
		/// check can still run before it is thrown.
		/// </summary>
		private void Syncpoint(bool commit, bool fromOnMessage, String methodName)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Syncpoint(commit,fromOnMessage,method)",commit, 
				fromOnMessage, methodName);

			int compcode = MQC.MQCC_OK;
			int reason = MQC.MQRC_NONE;
			XMSException xmsException = null;
			try
			{
				if (inSyncpoint || (AcknowledgeMode.SessionTransacted == ackMode))
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "Syncpoint(Boolean), inside "
						+ "if (inSyncpoint || (AcknowledgeMode.SessionTransacted == ackMode))");

					// Cleared before the call, so a failed commit or backout does not leave the
					// session marked as in syncpoint.
					inSyncpoint = false;
					
					// Async service is suspended around the call except when the caller says it
					// comes from a message listener callback.
					if (!fromOnMessage)
					{
						SuspendAsyncService();
					}

					if (commit)
					{
						if (tc.DebugEnabled) Tr.Debug(tc, "Syncpoint(Boolean), invoking MQCMIT()");

						mq.MQCMIT(hconn, ref compcode, ref reason);
						// This warning/reason pair from MQCMIT is treated as a plain success.
						if (compcode == MQC.MQCC_WARNING && reason == 2408)
						{
							if (tc.DebugEnabled) Tr.Debug(tc,"Syncpoint(Boolean), MQCMIT() returned rc = " + reason + ", cc = " + compcode);							
							compcode = MQC.MQCC_OK;
							reason = MQC.MQRC_NONE;
						}
					}
					else
					{
						mq.MQBACK(hconn, ref compcode, ref reason);
					}

					if (!fromOnMessage)
					{
						ResumeAsyncService();
					}

					// Environment error while a System.Transactions transaction is active and
					// connection mode is 5 is reported as an invalid operation for an
					// XA-transacted session, naming Commit or Rollback, instead of as a plain MQ
					// failure.
					if (reason == MQC.MQRC_ENVIRONMENT_ERROR && System.Transactions.Transaction.Current != null
						&& GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 5)
					{
						XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
							"INVALID_OP_FOR_XATRANS_SESSION_CWSMQ0075", new object[]{methodName}, null, this, tc, null);					
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "Failed due to non XA transcted operation tried on a session used for XA transaction ");
							Tr.Exception(tc, xmse);
						}
						throw xmse;
					}

					// Other non-none reasons build the error with MQCMIT or MQBACK as its method
					// insert; a broken connection also drives the exception listener.
					if (reason != MQC.MQRC_NONE)
					{
						String transactionType = commit ? "MQCMIT" : "MQBACK";

						Hashtable inserts = new Hashtable();
						inserts.Add("Reason", reason);
						inserts.Add("Compcode", compcode);
						inserts.Add("Queuemanager", queueManagerName);
						inserts.Add("Method", transactionType);
						inserts.Add("Hconn", hconn);
						
						if (WmqReason.IsImpossibleReason(compcode, reason))
						{
							FFDCFilter.WriteFFST("Syncpoint(Boolean)", "XN008005",  null, new object[] {inserts});
						}
						
						MQException mqe = null;
						if (environment.LastException != null)
							mqe = new MQException(compcode, reason, environment.LastException);
						else
							mqe = new MQException(compcode, reason);
						
						if (WmqReason.IsConnectionBroken(reason))
						{
							XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107", null, null, null );
							xmse.LinkedException = mqe;
					
							connection.DriveExceptionListener(xmse, true);
						}

						// Reason 2549 is not thrown to the caller.
						if (reason == 2549)
						{
							if (tc.DebugEnabled) Tr.Debug(tc, "Not throwing 2549 error to the outside");

							xmsException = null;
						}
						else
						{
							xmsException = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
								"XMSCMQ0002", new object[] {transactionType}, null, null);
							xmsException.LinkedException = mqe;

							if (tc.DebugEnabled) Tr.Exception(tc, xmsException);
						}
					}
				}

				// For transacted sessions that did asynchronous puts under syncpoint, MQSTAT
				// checks their outcome. With no earlier error it runs quietly without the
				// listener; with an earlier error CallMQSTAT runs and any exception it throws is
				// caught here.
				if ((AcknowledgeMode.SessionTransacted == ackMode) && didRecovAsyncPut)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "Syncpoint(Boolean), inside - " +
						"if ((AcknowledgeMode.SessionTransacted == ackMode) && didRecovAsyncPut)");

					try
					{
						if (xmsException == null)
						{
							CallMQSTATQuietly(reason, compcode, Operation.NONE, false);
						}
						else
						{
							CallMQSTAT(reason, compcode);
						}
					}
					catch (XMSException xe)
					{
						if (tc.DebugEnabled) Tr.Exception(tc, xe);

						// On a failed commit the MQSTAT exception replaces the MQ exception linked
						// to the error about to be thrown; on backout it is only traced.
						if (xmsException != null & commit)
							xmsException.LinkedException = xe;
					}
					finally
					{
						// Make didRecovAsyncPut false only if the syncpoint call was successful.
						if (reason == MQC.MQRC_NONE)
							didRecovAsyncPut = false;
					}
				}

				// The commit or backout error is thrown last, after the put check and flag
				// handling.
				if (xmsException != null)
					throw xmsException;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Syncpoint(Boolean)");
			}
		}
		
		public void DecrementCloseCounter()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "DecrementCloseCounter()");
			
			helper.DecrementCloseCounter();
			
			if (tc.EntryEnabled) Tr.Exit(tc, "DecrementCloseCounter()");
		}

		public void IncrementCloseCounter()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "IncrementCloseCounter()");

			helper.IncrementCloseCounter();

			if (tc.EntryEnabled) Tr.Exit(tc, "IncrementCloseCounter()");
		}

		/// <summary>
		/// Builds a one-line dump of the session's fields with no separators between entries;
		/// asyncPutCounter and helper are read null-safely.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append("Instance : " + base.ToString());

			if (connection == null)
				buffer.Append("Parent Connection : <null>");
			else
				buffer.Append("Parent Connection :  Wmqconnection@" + connection.GetHashCode().ToString());

			buffer.Append("AcknowledgeMode : " + ackMode.ToString());
			buffer.Append("AsyncPutCounter : " + asyncPutCounter?.ToString());
			buffer.Append("didRecovAsyncPut : " + didRecovAsyncPut.ToString());
			buffer.Append("helper : " + helper?.ToString());
			buffer.Append("inSyncpoint : " + inSyncpoint.ToString());			
			buffer.Append("QueueManagerName : " + queueManagerName);

			return buffer.ToString();
		}	

		/// <summary>
		/// Any message that is not an MQMessage counts as alien; the cast to object lets the type
		/// test run against the ProviderMessage value.
		/// </summary>
		public bool IsMessageAlien(ProviderMessage message)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "IsMessageAlien(ProviderMessage)");

			if ((object)message is MQMessage)
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "IsMessageAlien(ProviderMessage), returning false");
				return false;
			}
			else
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "IsMessageAlien(ProviderMessage), returning true");
				return true;
			}
		}

		public bool IsSessionInSyncPoint
		{
			get 
			{
				return inSyncpoint;
			}
		}
		
		public AcknowledgeMode AcknowledgeMode
		{	
			get
			{
				return ackMode;
			}
		}

		public byte[] ConnectionIdBytes
		{
			get
			{
				return connectionIdBytes;
			}
		}

		public Hconn Hconn
		{	
			get
			{
				return hconn;
			}
		}

		public NmqiEnvironment NmqiEnvironment
		{	
			get
			{
				return environment;
			}
		}

        public NmqiMQ NmqiMQ
        {
            get
            {
                return mq;
            }
        }

		/// <summary>
		/// True only for SessionTransacted; this is the same test Syncpoint and Close use.
		/// </summary>
		public bool Transacted
		{	
			get
			{
				return (AcknowledgeMode.SessionTransacted == ackMode);
			}
		}

		/// <summary>
		/// Both CloseCounter and HconnLock come from helper, so they are only available once the
		/// constructor has succeeded.
		/// </summary>
		public int CloseCounter
		{
			get
			{
				return helper.CloseCounter;
			}
		}

		public object HconnLock
		{
			get
			{
				return helper.HconnLock;

			}
		}

		/// <summary>
		/// Counts puts done outside syncpoint and signals every limit-th one so the session can run
		/// MQSTAT. With a limit of 3, the first two increments return false and the third resets
		/// the counter to 0 and returns true.
		/// </summary>
		private class AsyncPutCounter
		{
			private int counter;
			private int limit;
			/// <summary>
			/// True when the configured limit is 0, which turns counting and the periodic check
			/// off.
			/// </summary>
			private bool off;

            private static readonly TraceComponent tc = Tr.Register(typeof(WmqConnectionFactory),
                "XmsFactories", "amqmxmsstd.NLS.CWSIAXMSMessages");

			internal AsyncPutCounter(XmsPropertyContext propertyContext)
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "AsyncPutCounter(XmsPropertyContext)_ctor()");

				// Read once at construction; later changes to the property do not affect the
				// limit.
				limit = propertyContext.GetIntProperty("XMSC_WMQ_SEND_CHECK_COUNT");
				off = (limit == 0);
				
				if (tc.EntryEnabled) Tr.Exit(tc, "AsyncPutCounter(XmsPropertyContext)_ctor()");
			}

			/// <summary>
			/// Gives the number of puts since the last reset; Close runs MQSTAT only when this is
			/// above zero.
			/// </summary>
			public int GetCounter()
			{
				lock (this)
				{
					return counter;
				}
			}

			internal bool IncrementAndCheckLimit()
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "IncrementAndCheckLimit()");

				if (off)
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "IncrementAndCheckLimit(), returning false");
					return false;
				}

				Interlocked.Increment(ref counter);
				// Reaching the limit resets to 0, and a 0 after the reset is what makes the result
				// true.
				if (counter == limit)
					counter = 0;

				bool result = (counter == 0);
				if (tc.EntryEnabled) Tr.Exit(tc, "IncrementAndCheckLimit(), returning ", new object[]{result});
				return result;
			}

		}
	}
}
