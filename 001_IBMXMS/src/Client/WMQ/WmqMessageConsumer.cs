using System;
using System.Collections;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Provider;
using IBM.XMS.Util;
namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// Class of implementation of ProviderMessageConsumer.
	/// </summary>
	public class WmqMessageConsumer:WmqPropertyContext,ProviderMessageConsumer
	{
		/// <summary>
		/// Trace component shared by all consumers. Entry and exit tracing below is written only
		/// when it is enabled, so the disabled case costs one flag test.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof
				(Client.WMQ.WmqMessageConsumer),
				"WMQClient","amqmxmsstd.NLS.CWSMQMessages");
		private WmqAsyncConsumerShadow asyncShadow=null;
		/// <summary>
		/// Current shaodw being used by Consumer.
		/// </summary>
		private WmqConsumerShadow currentShadow=null;
		/// <summary>
		/// The input destination.
		/// </summary>
		private WmqDestination destination;
		/// <summary>
		/// The input NoLocal.
		/// </summary>
		private bool nolocal=false;

		/// <summary>
		/// The input selector.
		/// </summary>
		private string selector=null;
		/// <summary>
		/// The session of consumer.
		/// </summary>
		private WmqSession session;
		/// <summary>
		/// The input Subscription Name.
		/// </summary>
		private string subscriptionName=null;
		
		/// <summary>
		/// Sync Shadow.
		/// </summary>
		private WmqSyncConsumerShadow syncShadow=null;
		
		
		/// <summary>
		/// Created lazily by InitialisePoison on the first poison check or requeue decision. It is
		/// built from the shadow current at that moment and kept for the consumer's lifetime.
		/// </summary>
		private WmqPoison poison;
		/// <summary>
		/// Constructor:Nondurable consumer for topic and queue.
		/// </summary>
		/// <param name="destination">Input destination.</param>
		/// <param name="session">Input session</param>
		/// <param name="selector">Input selector</param>
		/// <param name="nolocal">Input NoLocal</param>
		/// <param name="xmsProps">Input XMSPropertyContext</param>
		public WmqMessageConsumer(WmqDestination destination,
									 WmqSession session,
									 string selector,
									 bool nolocal,
									 XmsPropertyContext xmsProps):base(xmsProps)
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"WmqMessageConsumer()");
			this.destination=destination;
			this.session=session;
			this.selector=selector;
			this.nolocal=nolocal;
			// Only the non-durable constructor runs this check, so a queue whose delivery mode
			// needs a high NPM class is rejected before any shadow is created or opened.
			this.CheckDestinationValidForNPHigh();
			syncShadow=new WmqSyncConsumerShadow(this,session,destination,
				selector,nolocal,subscriptionName);
			
			/* Set currentShadow to point to the sync shadow.
			 * A sync shadow is ready to go as soon as it is initialized.
			 */
			currentShadow=syncShadow;
			// The consumer starts in synchronous mode. Receive works straight after construction,
			// and a listener set later switches to the async shadow.
			currentShadow.Initialize();
			if(tc.EntryEnabled)Tr.Exit(tc,"WmqMessageConsumer()");
		}

		/// <summary>
		/// Constructor:Durable consumer for topic.
		/// </summary>
		/// <param name="topic">Input durable topic.</param>
		/// <param name="session">Input session</param>
		/// <param name="subscriptionName">Input Subscription name</param>
		/// <param name="selector">Input selector</param>
		/// <param name="nolocal">Input NoLocal</param>
		/// <param name="xmsProps">Input XMSPropertyContext</param>
		public WmqMessageConsumer(WmqDestination topic,
									 WmqSession session,
									 string subscriptionName,
									 string selector,
									 bool nolocal,
									 XmsPropertyContext xmsProps):base(xmsProps)
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"WmqMessageConsumer()");
			this.destination=topic;
			this.session=session;
			this.selector=selector;
			this.nolocal=nolocal;
			this.subscriptionName=subscriptionName;
			// Passes the field, not the parameter, but both refer to the topic assigned just
			// above. The subscription name goes to the shadow so it can open the durable
			// subscription.
			syncShadow=new WmqSyncConsumerShadow(this,session,destination,
				selector,nolocal,subscriptionName);
			/* Set currentShadow to point to the sync shadow.
			 * A sync shadow is ready to go as soon as it is initialized.
			 */
			currentShadow=syncShadow;
			currentShadow.Initialize();
			if(tc.EntryEnabled)Tr.Exit(tc,"WmqMessageConsumer()");
		}

		private  void CheckDestinationValidForNPHigh()
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"CheckDestinationValidForNPHigh()");
			try
			{
				
				// The rule applies only to queues with deliveryMode 3, and only when the session
				// reports that the NPM class is not high. Topics and other delivery modes always
				// pass.
				if(destination.IsQueue 
					&& destination.GetIntProperty("deliveryMode")==3
					&& !WmqXmsUtils.IsNPMClassHigh(session,destination))
				{
					//XMSWMQ2010=The requested NPM class is not enabled on the destination {0}.
					throw XMSErrUtils.NewException(typeof
						(InvalidDestinationException),
						"XMSWMQ2010",new Object[]{destination.Name});
				}
			}
			finally
			{
				if(tc.EntryEnabled)Tr.Exit(tc,"CheckDestinationValidForNPHigh()");
			}	
		}
		
		/// <summary>
		/// This method closes the Consumer by closing its current shadow.
		/// </summary>
		public void Close()
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"Close()");

			// Only the active shadow is closed. A shadow left over from an earlier listener switch
			// is not closed here.
			currentShadow.Close();
			if(tc.EntryEnabled)Tr.Exit(tc,"Close()");
		}

		/// <summary>
		/// Method of handle poison message.
		/// </summary>
		/// <param name="message">The poison message.</param>
		public void HandlePoisonMessage(ProviderMessage message)
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"HandlePoisonMessage(ProviderMessage)");
			
			// Poison handling needs the shadow's object handle, so the handler is created on first
			// use rather than in the constructor.
			InitialisePoison();
			poison.HandlePoisonMessage(message);
			if(tc.EntryEnabled)Tr.Exit(tc,"HandlePoisonMessage(ProviderMessage)");
		}

		/// <summary>
		/// Method for working out if a message should be requeued based
		/// on its number of previous delivery attempts and information from
		/// an application about how many redelivery attempts it wants to be able to make.
		/// </summary>
		/// <param name="attempts">Number of delivery attempts for this message.</param>
		/// <param name="message">The received message.</param>
		/// <returns>Should this messages be redelivered.</returns>
		public bool ShouldMessageBeRequeued(int attempts,ProviderMessage message)
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"ShouldMessageBeRequeued(int, ProviderMessage)");
			InitialisePoison();
			// The requeue decision is based on attempts before the delivery count is set. The
			// message then reports attempts + 1; for example, 2 prior attempts give
			// JMSXDeliveryCount 3.
			bool shouldBeRequeued = poison.ShouldMessageBeRequeued(attempts);
			
			// add the JMSXDeliveryCount to the message
			message.SetIntProperty("JMSXDeliveryCount", attempts + 1);
			if(tc.EntryEnabled)Tr.Exit(tc,"ShouldMessageBeRequeued(int, ProviderMessage)");
			
			return shouldBeRequeued;
		}

		/// <summary>
		/// Receive a message within a given interval.
		/// </summary>
		/// <param name="timeOut">The interval of time in milliseconds to wait 
		/// for a message to be received.Cause the Receieve method
		/// to block for at most this amount of time. This parameter 
		/// has a value greater than zero.</param>
		/// <returns>The next message that arrives within the specificed interval.</returns>
		public ProviderMessage Receive(long timeOut)
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"Receive(long)");
			if(tc.DebugEnabled)Tr.Debug(tc,"TimeIntervel = "+timeOut);
			ProviderMessage result=null;
			// Delegates to whichever shadow is current, so blocking behaviour depends on whether a
			// listener is registered.
			result=currentShadow.Receive(timeOut);	
			
			if(tc.EntryEnabled)Tr.Exit(tc,"Receive(long)");
			return result;

		}
		
		/// <summary>
		/// Register a provider message listener object with the consumer.
		/// </summary>
		/// <value>Listener object to registerr.</value>
		public ProviderMessageListener MessageListener
		{
			set
			{
				if(tc.EntryEnabled)Tr.Entry(tc,"MessageListener.set()");
				// switch to Async ONLY if currently Sync otherwise stay where we are!
				if(value!=null)
				{
					// making it async
					if(asyncShadow==null)
					{
						// create an async shadow
						asyncShadow=new WmqAsyncConsumerShadow(this,session,
							destination,selector,nolocal,subscriptionName);
					}
					// The async shadow is initialised from the current shadow so it can take over
					// that shadow's state. The same async instance is reused if a listener is set
					// again.
					if(currentShadow!=asyncShadow)
					{
						asyncShadow.Initialize(currentShadow);
					}

					// set the current shadow
					currentShadow=asyncShadow;
					// register the listener (this also sets it running)
					currentShadow.MessageListener=value;
				}
				else
				{
					// Generally, the caller intends to remove this consumer from the readyQ now.
					// This is an attempt to address a bug where its possible (due to timing)
					// that a consumer may carry on being delivered to even though its had its
					// message listener removed.
					currentShadow.MessageListener=value; // pass on the null - so that event handler is removed

					// making it sync
					if(syncShadow==null)
					{
						// create a sync shadow
						syncShadow=new WmqSyncConsumerShadow(this,session,
							destination,selector,nolocal,subscriptionName);
						
					}
					// The sync shadow takes over from the async one only after the null has been
					// passed on and the event handler removed. This stops deliveries to a listener
					// that is being detached.
					syncShadow.Initialize(currentShadow);
					// set the current shadow
					currentShadow=syncShadow;
					
				}
				if(tc.EntryEnabled)Tr.Exit(tc,"MessageListener.set()");
			}
		}

		
		/// <summary>
		/// This method starts (or restarts) a Consumer's delivery of incoming messages.
		/// It is used to begin serial delivery of messages. 
		/// A session's Consumers will already have been started. 
		/// </summary>
		/// <param name="deliverImmediately">Indicate delivery of 
		/// the stopped messages if exist.</param>
		public void Start(bool deliverImmediately)
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"Start(Boolean)",new object[]{deliverImmediately});
			// deliverImmediately is not used; starting only sets the current shadow running.
			currentShadow.SetRunning(true);
			if(tc.EntryEnabled)Tr.Exit(tc,"Start(Boolean)",new object[]{deliverImmediately});
		}

		/// <summary>
		/// This method stops message delivery in the Consumer, generally while the
		/// session is suspended. Unlike Close, the Consumer may be restarted using 
		/// the Start method. 
		/// </summary>
		public void Stop()
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"Stop()");
			currentShadow.SetRunning(false);
			if(tc.EntryEnabled)Tr.Exit(tc,"Stop()");
		}


		/// <summary>
		/// Get the object handle of the current shadow.
		/// </summary>
		internal Hobj Hobj
		{
			get
			{
				// Returns the handle of whichever shadow is current, so it changes when a listener
				// is set or cleared.
				return currentShadow.hobj;
			}
		}
		
		/// <summary>
		/// Initialise poison.
		/// </summary>
		private void InitialisePoison() 
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"InitialisePoison()");

			if (poison == null) 
			{
                        

				// The subscription queue and handle are captured once. Later shadow switches do
				// not update the poison handler.
				string subscriptionQueue = currentShadow.GetSubscriptionQueue();
				

				poison = new WmqPoison(session, destination, (Hobj)currentShadow.hobj, subscriptionQueue);
			}
			if(tc.EntryEnabled)Tr.Exit(tc,"InitialisePoison()");
		}
		

		
		/// <summary>
		/// Convert the Consumer Object to a string and return it.
		/// </summary>
		/// <returns>Return the value of object field</returns>
		public override string ToString()
		{
			

			System.Text.StringBuilder buff=new System.Text.StringBuilder();
			buff.Append("Instance = "+base.ToString());
			if(session == null)
				buff.Append("Parent Session = <null>");
			else
				buff.Append("Parent Session = WmqSession@" 
							+ session.GetHashCode().ToString());
			buff.Append("destination     = "+this.destination.ToURI());
			buff.Append("Nolocal         = "+nolocal.ToString());
			buff.Append("Selector        = "+selector);
			buff.Append("SubcriptionName = "+subscriptionName);
			buff.Append("AsyncShadow     = "+asyncShadow);
			buff.Append("SyncShadow      = "+syncShadow);
			buff.Append("CurrentShadow   = "+currentShadow);
			return buff.ToString();
			
		}
		
		
				
		/// <summary>
		/// Static delete durable subscription
		/// </summary>
		/// <param name="owner">The owner of durable consumers.Input</param>
		/// <param name="subscriptionName">The subscription name.Input</param>
		public static void DeleteDurableSubscription(WmqConsumerOwner owner,string subscriptionName)
		{
            if(tc.EntryEnabled)Tr.Entry(tc,"DeleteDurableSubscription(WmqConsumerOwner, String)");
			// The owner's MQ instance is cast to the SPI interface because spiSubscribe is not
			// part of the plain MQ calls.
			NmqiMQ mq=owner.NmqiMQ;
			NmqiSP mqspi = (NmqiSP) mq;
			Hconn hconn=owner.Hconn;
			NmqiEnvironment env=owner.NmqiEnvironment;
			
			//create MQSD instance and set Subscription name data into it.

			MQSubscriptionDescriptor mqsd = env.NewMQSD();
		    mqsd.SubName.VSString = subscriptionName;

			//create SpiSD and open Parameters setting
			LpiSD spisd = env.NewSpiSD();
            spisd.DestOpenOptions = 2;
            // The subscribe options depend on the connection's clone-support setting.
            if (owner.GetConnection().GetIntProperty("XMSC_WMQ_CLONE_SUPPORT") == 1)
            {
                spisd.Options = 16;
            }
				
			int cc,rc;
			
			//create handle for the subscription queue.
			Phobj dynSubHobj= env.NewPhobj();
			
			Phobj phobj_2= env.NewPhobj();
			//Always set 0 for Hobj
			phobj_2.HOBJ = new HobjAdapter(0);

			mqsd.Options = 556;

			
			
			// Subscribing with these options resumes the named durable subscription so it can then
			// be removed. A failure throws before either handle is closed.
			mqspi.spiSubscribe(hconn,spisd,mqsd,phobj_2,dynSubHobj,out cc,out rc);
			CheckNmqiCallSuccess("XMSWMQ0025",subscriptionName,"XMSC_DESTINATION_NAME",cc,rc,env,"XN00400D",owner.GetConnection(),hconn);
				 
			
			//close Sub-Q
			mq.MQCLOSE(hconn,dynSubHobj,8,out cc,out rc);
			CheckNmqiCallSuccess("XMSWMQ0025",subscriptionName,"XMSC_DESTINATION_NAME",cc,rc,env,"XN00400E",owner.GetConnection(),hconn);
			
			
			//close Obja-Dest-Q
			mq.MQCLOSE(hconn,phobj_2,0,out cc,out rc);
			CheckNmqiCallSuccess("XMSWMQ2000",subscriptionName,"XMSC_DESTINATION_NAME",cc,rc,env,"XN00400F",owner.GetConnection(),hconn);

            // The owner's record is dropped only after both closes succeed. Any earlier failure
            // throws and leaves the record in place.
            owner.RemoveSubscription(subscriptionName);
			if(tc.EntryEnabled)Tr.Exit(tc,"DeleteDurableSubscription(WmqConsumerOwner, String)");
		}

        /// <summary>
        /// Throws an exception if an MQ call did not complete successfully.
        /// </summary>
        /// <param name="messageid">XMS message id.</param>
        /// <param name="insert">Insert for the message.</param>
        /// <param name="insertKey">Key of the insert in the diagnostic data.</param>
        /// <param name="completionCode">Completion code.</param>
        /// <param name="reason">Reason code.</param>
        /// <param name="environment">MQ environment.</param>
        /// <param name="probeid">Probe id of message.</param>
        /// <param name="commonConnection">Connection that receives broken connection notices.</param>
        /// <param name="hconn">Connection handle.</param>
		internal static void CheckNmqiCallSuccess(string messageid,string insert,string insertKey,int completionCode,int reason,NmqiEnvironment environment,string probeid,WmqCommonConnection commonConnection,Hconn hconn)
		{
			// A warning completion or any non-zero reason counts as failure, not just a failed
			// completion code.
			if(reason!=MQC.MQRC_NONE || completionCode!=MQC.MQCC_OK)
			{
				Hashtable data=new Hashtable();
				data.Add("Messageid",messageid);
				data.Add(insertKey,insert);
				data.Add("Reason",reason);
				data.Add("Compcode",completionCode);
				data.Add("Hconn",hconn);
                // An FFST record is written only for reasons classed as impossible. Ordinary
                // failures go only through the thrown exception.
                if (WmqReason.IsImpossibleReason(completionCode, reason))
                {
                    FFDCFilter.WriteFFST("WmqMessageConsumer_CheckNmqiCallSuccess", probeid, null, new Object[] { data });
                }
				MQException mqex=null;
                // The environment's last exception is linked when present, so the low-level cause
                // stays attached.
                if (environment.LastException != null)
                {
                    mqex = new MQException(completionCode, reason, environment.LastException);
                }
                else
                {
                    mqex = new MQException(completionCode, reason);
                }
				// A broken connection is reported to the connection's exception listener first.
				// The call-specific exception is still thrown afterwards.
				if(WmqReason.IsConnectionBroken(reason))
				{
					XMSException ll=(XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),"XMSWMQ1107",null);
                    ll.LinkedException = mqex;
                    ((WmqConnection)commonConnection).DriveExceptionListener(ll, true);
				}
                XMSException xx = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), messageid, new Object[] { insert });
                xx.LinkedException = mqex;
                throw xx;
			}
		}
	}
}
