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
  /// Implementation of ProviderMessageProducer.
  /// </summary>
	public class WmqMessageProducer:WmqPropertyContext,ProviderMessageProducer
	{
		/// <summary>
		/// Trace component shared by all producers.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof
				(Client.WMQ.WmqMessageProducer),
				"WMQClient","amqmxmsstd.NLS.CWSMQMessages");
		// completion code
        private int cc;

		
		
		// mq env ref
		private NmqiEnvironment env;

		// Hconn
		private Hconn hconn;

		// indicates if producer has been closed
		private bool isClosed=false;

		// MQ libary instance
		internal NmqiMQ mq;

		// MQ libary instance (SPI only)
		private NmqiSP mqSPI;

		// reason code
		private int rc;

		/** Addition attributes **/
		/// <summary>
		/// the session that created the producer.
		/// </summary>
		private WmqSession session;	

		/// <summary>
		/// shadow instance that will accesss the send routine.
		/// </summary>
		private ProducerShadow shadow;	
		


	    #region Constructor / Destructor

        /// <summary>
        /// Constructor for the producer - session can't be null
        /// </summary>
        /// <param name="session">Session that Producer is created from</param>
        /// <param name="destination">Destination of Producer</param>
        /// <param name="propertyContext">XmsPropertyContext</param>
		public WmqMessageProducer(WmqSession session
                                 ,WmqDestination destination
			                     ,XmsPropertyContext propertyContext) : base(propertyContext)
		{
			if(tc.EntryEnabled)Tr.Entry(tc, "WmqMessageProducer_ctor()");


			// we should be ok here as Session will only created Producers when it has a connection to a queue manager
			this.session = session;
			// check that session exists
			EnsureNonNull("ctor","Producer's session",this.session);

			// get the NmqiEnvironment and check its created
			this.env = session.NmqiEnvironment;
			// check that environment exists
			EnsureNonNull("ctor","Session's NmqiEnvironment", this.env);

			// get the Hconn and check its created
			this.hconn = session.Hconn;
			// check that connection handle exists
			EnsureNonNull("ctor","Session's Hconn", this.hconn);


			// The MQ instance is cast to the SPI interface because the shadows need SPI send
			// calls.
			this.mq = session.NmqiMQ;
			this.mqSPI = (NmqiSP) mq;
			// check that mq library exists
			EnsureNonNull("ctor","Session's JmqiMQ",this.mq);

			
			// The shadow is chosen once from the destination given at creation, and Initialise
			// runs before the constructor returns.
			shadow = GetShadowInstance(destination);
			shadow.Initialise();

			if(tc.EntryEnabled)Tr.Exit(tc, "WmqMessageProducer_ctor()");
			
		} // end of function ctor

		#endregion	
		



		/// <summary>
		/// This method uses the cc and rc member variables.
		/// </summary>
		/// <param name="messageid">XMS message id.</param>
		/// <param name="destination">Destination name.</param>
		/// <param name="probeid">Probe id of message.</param>
		internal void CheckNmqiCallSuccess(string messageid,WmqDestination destination,string probeid)
		{
			// Checks the stored codes from the most recent call made through this producer.
			CheckNmqiCallSuccess(messageid,destination,probeid,this.cc,this.rc);
		}

		/// <summary>
		/// This method based on the fed in completion code and return code 
		/// internal to check completion fed in
		/// </summary>
		/// <param name="messageid">XMS message id.</param>
		/// <param name="destination">Destination name.</param>
		/// <param name="probeid">Probe id of message.</param>
		/// <param name="cc">completion code.</param>
		/// <param name="rc">return code.</param>
		internal void CheckNmqiCallSuccess(string messageid,WmqDestination destination
									,string probeid,int cc,int rc)
		{
			// Any non-zero reason counts as failure, including warnings with an OK completion
			// code.
			if(rc!=MQC.MQRC_NONE || cc!=MQC.MQCC_OK)
			{
				Hashtable data=new Hashtable();
				data.Add("Message",messageid);
				data.Add("Destination name",destination.Name);
				data.Add("Reason",rc);
				data.Add("Compcode",cc);
				data.Add("Hconn",hconn);
                // An FFST record is written only for reasons classed as impossible.
                if (WmqReason.IsImpossibleReason(cc, rc))
                {
                    FFDCFilter.WriteFFST("WmqMessageProducer.CheckNmqiCallSuccess()", probeid, tc, new Object[] { data });
                }
				
                MQException mqex = null;
                // The environment's last exception, when set, is linked as the cause.
                if (env.LastException != null)
                {
                    mqex = new MQException(cc, rc, env.LastException);
                }
                else
                {
                    mqex = new MQException(cc, rc);
                }

				// A broken connection is passed to the session connection's exception listener.
				if(WmqReason.IsConnectionBroken(rc))
				{
					XMSException ll=(XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),"XMSWMQ1107",null);
                    ll.LinkedException = mqex;
                    ((WmqConnection)session.GetConnection()).DriveExceptionListener(ll, true);
				}
                XMSException xx = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), messageid, new Object[] { destination.Name });
                xx.LinkedException = mqex;
                throw xx;
					
			}
		}

		/// <summary>
		/// This method stops message delivery through the Producer. 
		/// Subsequent use of send will throw an IllegalStateException. Closing the session 
		/// causes all producers that it has used to also be closed. 
		/// </summary>
		public void Close()
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"Close()");
			
			// Close can be called more than once. After the first call it only traces and returns.
			if(isClosed)
			{
				if(tc.DebugEnabled)Tr.Debug(tc,"close().Producer already closed. Early return.");
				if(tc.EntryEnabled)Tr.Exit(tc,"Close()");
				return;
			}
			// isClosed is set only after the shadow closes. If shadow.Close throws, a later Close
			// will try again.
			shadow.Close();
			isClosed=true;
			if(tc.EntryEnabled)Tr.Exit(tc,"Close()");
			
		}


		/// <summary>
		/// Method to ensure that objects are non-null.
		/// </summary>
		/// <param name="methodName">Name of the calling method.</param>
		/// <param name="name">Description of the object.</param>
		/// <param name="obj">Object to ensure non-null.</param>
		internal static void EnsureNonNull(string methodName,string name,Object obj)
		{
			// Throws an XMSException keyed NULL_ARGUMENT_CWSMQ0282. The message inserts are fixed
			// text and methodName; name is not used.
			if(obj==null)
			throw XMSErrUtils.NewException(
									typeof(XMSException),
									"NULL_ARGUMENT_CWSMQ0282", // message key
									new Object[] {"MQMD = <> NULL", // insert
												  methodName}, // insert
												  null, // linked exception
												  null,	// connection
												  tc, // trace object
												  null);// log id
		}


		/// <summary>
		/// Gets the Session.
		/// </summary>
		/// <returns>The producer's owning Session object.</returns>
		protected WmqSession GetSession()
		{
			if(tc.DebugEnabled)
			Tr.Debug(tc,"GetSession()",new Object[]{session});
			return session;
		}
		
		
		
		/// <summary>
		/// Retrieve the shadow instance for the producer
		/// </summary>
		/// <param name="destination">Producer's destination</param>
		/// <returns>the shadow instance of the producer.</returns>
		private ProducerShadow GetShadowInstance(WmqDestination destination)
		{
			ProducerShadow result=null;
			// A producer with no destination gets the unidentified shadow, which takes its
			// destination from each send. Otherwise the identified shadow is bound to the
			// destination given here.
			if(destination==null)
			{
				result = new SpiUnidentifiedProducerShadow(destination
															,env
															,session
															,mq
															,hconn);
			}
			else
			{
				result = new SpiIdentifiedProducerShadow(destination
														 ,env
														 ,session
														 ,mq
														 ,hconn);
			}
			return result;
		}
		

		#region ProviderMessageProducer Members
		
		/// <summary>
		/// Sends a message to the WebSphere MQ queue.
		/// </summary>
		/// <param name="destAtSendCall">Where to send the message. Input</param>
		/// <param name="message">The message to be sent. Input</param>
		public void Send(ProviderDestination destAtSendCall,ProviderMessage message)
		{
			if(tc.EntryEnabled)Tr.Entry(tc,"Send(ProviderDestination,ProviderMessage)");
			// The casts require WMQ implementations of the destination and message; other types
			// raise InvalidCastException.
			shadow.Send((WmqDestination)destAtSendCall,(WmqMessage)message);
			if(tc.EntryEnabled)Tr.Exit(tc,"Send(ProviderDestination,ProviderMessage)");
		}

		#endregion
		/// <summary>
		/// Convert Producer object to a String and return it.
		/// </summary>
		/// <returns>Return value of Producer object</returns>
		public override string ToString()
		{
			System.Text.StringBuilder buff=new System.Text.StringBuilder();
			buff.Append("Instance"+base.ToString());
			if(session == null)
				buff.Append("Parent Session "+ "<null>");
			else
				buff.Append("Parent Session = WmqSession@" 
					+ session.GetHashCode().ToString());
			
			buff.Append("shadow = "+shadow);
			buff.Append("isClosed"+isClosed);

			return buff.ToString();
		}
	
	}
}
