#region << Using	>>
using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Provider;
using IBM.XMS.Util;
#endregion
using MD = IBM.WMQ.MQConstants;
using IBM.WMQ;


namespace IBM.XMS.Client.WMQ.MqV6Impl
{
	/// <summary>
	/// <p>This class implements a message producer for sending XMS
	/// message from a MQ client to other MQ clients or
	/// non-JMS applications using v6 features.</p>
	/// </summary>
	internal sealed class WmqV6MessageProducer :
		WmqPropertyContext,
		ProviderMessageProducer,
		IDisposable
    {
        #region Private Members

        private const int DEFAULT_PRIORITY			        = 4;
        private const DeliveryMode DEFAULT_DELIVERYMODE     = DeliveryMode.Persistent;
        private const long DEFAULT_TIMETOLIVE               = 0;
        private const bool DEFAULT_DISABLE_MSG_ID           = false;
        private const bool DEFAULT_DISABLE_MSG_TS           = false;
		private const string PUBLISH_CMD_PREFIX		        = "MQPSCommand Publish MQPSTopic ";

        private long timeToLive_                            = DEFAULT_TIMETOLIVE;
        private int  priority_                              = DEFAULT_PRIORITY;
        private bool disableMsgID_                          = DEFAULT_DISABLE_MSG_ID;
        private bool disableMsgTimeStamp_                   = DEFAULT_DISABLE_MSG_TS;
        private bool firstMessage_                          = true;

        private bool closed_ = false;

        private readonly WmqV6Session session_;

        private bool setForPTP_                 = false;
        private bool setForPubSub_              = false;
        private bool unidentifiedProducer_      = false;
        private int openOptions_                = 0;

        private MQPutMessageOptions pmo_        = null;
        private WmqMessage xmsMessage_          = null;
        private WmqMsg mqMessageWrapper_        = null;
        private MQMessage mqMessageToPut_       = null;
        private MQQueue mqQueue_                = null;
        private MQQueue mqPubQ_                 = null;
        private BrokerConnectionInfo publisherInfo_;
        private WmqDestination topicSpec_       = null;
        #endregion

        #region Member Functions

		/// <summary>
		/// ctor
		/// </summary>
		internal WmqV6MessageProducer(ProviderDestination d,
									WmqV6Session s,
                                    XmsPropertyContext propContext)
            : base(propContext)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor()");

			session_ = s;

			CheckProducerValidity();

			if (d != null)
			{
				if (d.IsQueue)
				{
					SetPTP(d);
				}
				else
					if (d.IsTopic)
					{
						SetPubSub(d);
					}
			}
			else
			{
				unidentifiedProducer_ = true;
				if (tc.DebugEnabled)
					Tr.Debug(tc, "ctor(): unidentifiedProducer_ = true. No destination associated with this producer at creation time.");
			}

            // Set the default delivery mode
            this.SetIntProperty("deliveryMode", (int)DeliveryMode.Persistent);
            this.SetIntProperty("priority", priority_);

            this.SetBooleanProperty("XMSC_DISABLE_MSG_TS", disableMsgTimeStamp_);
            this.SetBooleanProperty("XMSC_DISABLE_MSG_ID", disableMsgID_);
            this.SetLongProperty("timeToLive", timeToLive_);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");
        }

		/// <summary>
		/// This method states whether the producer has closed or not
		/// </summary>
        internal bool IsClosed => closed_;

        /// <summary>
		/// This method marshals a provider message into a
		/// provider message of the correct type
		/// </summary>
		private WmqMessage ConvertMessageToSend(ProviderMessage msg)
		{
			if(tc.EntryEnabled) Tr.Entry(tc,"ConvertMessageToSend()");

			WmqMessage m;

            // Check whether we don't need to convert msg.
            // If msg is a WmqMessage no further conversion is needed, so we just cast and return msg.
            if (!(msg is WmqMessage))
            {
                if (tc.DebugEnabled && msg != null) Tr.Debug(tc, "ConvertMessageToSend() : Supplied message to producer not of expected type : " + msg.GetType());

                if (msg is ProviderTextMessage)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConvertMessageToSend() : Converting ITextMessage to WmqTextMessage");

                    m = new WmqTextMessage();
                    string answer = ((ProviderTextMessage)msg).Text;

                    ((ProviderTextMessage)m).Text = answer;
                }
                else if (msg is ProviderBytesMessage)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConvertMessageToSend() : Converting IBytesMessage to WmqBytesMessage");

                    m = new WmqBytesMessage();
                    byte[] answer = ((ProviderBytesMessage)msg).Bytes;

                    ((ProviderBytesMessage)m).Bytes = answer;
                }
                else if (msg is IStreamMessage)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConvertMessageToSend() : Converting IStreamMessage to WmqStreamMessage");

                    m = new WmqStreamMessage();

                    ((IStreamMessage)msg).Reset();

                    try
                    {
                        // The copy has no explicit end test: it stops when ReadObject throws past
                        // the last item, and the empty catch below turns that into the normal
                        // exit. An empty stream gives an empty target stream.
                        while (true)
                        {
                            ((IStreamMessage)m).WriteObject(((IStreamMessage)msg).ReadObject());
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (msg is IMapMessage)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConvertMessageToSend() : Converting IMapMessage to WmqMapMessage");

                    m = new WmqMapMessage();
                    IEnumerator e = ((IMapMessage)msg).MapNames;
                    while (e.MoveNext())
                    {
                        string name = (string)e.Current;
                        ((IMapMessage)m).SetObject(name, ((IMapMessage)msg).GetObject(name));
                    }
                }
                else if (msg is IObjectMessage)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConvertMessageToSend() : Converting IObjectMessage to WmqObjectMessage");

                    m = new WmqObjectMessage();
                    ((IObjectMessage)m).Object = ((IObjectMessage)msg).Object;
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConvertMessageToSend() : Creating new WmqNullMessage");

                    m = new WmqNullMessage();
                }

                // Set the standard, non-vendor JMS headers
                m.JMSCorrelationID = msg.JMSCorrelationID;
                m.JMSDeliveryMode = msg.JMSDeliveryMode;
                m.JMSDestinationAsString = msg.JMSDestinationAsString;
                m.JMSExpiration = msg.JMSExpiration;
                m.JMSMessageID = msg.JMSMessageID;
                m.JMSPriority = msg.JMSPriority;
                m.JMSRedelivered = msg.JMSRedelivered;
                m.JMSReplyToAsString = msg.JMSReplyToAsString;
                m.JMSTimestamp = msg.JMSTimestamp;
                m.JMSType = msg.JMSType;

                // Set the standard, non-vendor JMS properties
                IEnumerator props = msg.PropertyNames;
                while (props.MoveNext())
                {
                    string name = (string)props.Current;
                    m.SetObjectProperty(name, msg.GetObjectProperty(name));
                }
            }
			else
			{
				if(tc.DebugEnabled) Tr.Debug(tc,"ConvertMessageToSend() : Simple cast suffices");
				m = (WmqMessage) msg;
			}

			if(tc.EntryEnabled) Tr.Exit(tc,"ConvertMessageToSend()");

			return (m);
		}

		/// <summary>
		/// This method sends the message to a specified
		/// destination for a Point to Point interaction
		/// </summary>
		/// <param name="dest">The destination of the message
		/// that is to be sent</param>
		/// <param name="msg">The message that is to be sent</param>
		private void SendPTP(ProviderDestination dest,
							 ProviderMessage msg)
		{
			if(tc.EntryEnabled)	Tr.Entry(tc,"SendPTP()");

			try
			{
				CheckNullMessageReference(msg, "SendPTP()");

				// Extract details of destination
				WmqDestination destSpec = (WmqDestination) dest ;

				// Ensure we have an XMS message of an appropriate type to send
                if(msg is WmqMessage) {
					xmsMessage_ = (WmqMessage) msg;
                } else {
					xmsMessage_ = ConvertMessageToSend(msg);
				}

				// Create an MQ message in which the data of the XMS message
				// can be stored
				
				if ((mqMessageWrapper_ == null) || (mqMessageWrapper_.mqMessage == null)) 
	            {
		            mqMessageWrapper_ = new WmqMsg(new MQMessage(), xmsPropertyContext);
	            }
	            else
	            {
		            mqMessageWrapper_.ClearMessageData();
	            }

                // Work out how much of the header can be generated
                // immediately
                bool fullGenerationRequired = true;
                int messageBodyStyle = dest.GetIntProperty("messageBody");

                if ((dest.GetIntProperty("targetClient") == XMSC.WMQ_TARGET_DEST_MQ) &&
                    (messageBodyStyle == XMSC.WMQ_MESSAGE_BODY_UNSPECIFIED))
                {
                    fullGenerationRequired = false;
                }

                if (messageBodyStyle == XMSC.WMQ_MESSAGE_BODY_MQ)
                {
                    fullGenerationRequired = false;
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "SendPTP() : RFH2 required = " + fullGenerationRequired);

                // Set the encoding
                int encoding = this.GetEncoding(msg, dest);   
                mqMessageWrapper_.mqMessage.Encoding = encoding;

                if (tc.DebugEnabled) Tr.Debug(tc, "SendPTP() : Encoding = " + encoding);

                if (tc.DebugEnabled && destSpec != null) Tr.Debug(tc, "SendPTP() : JMSDestination = " + destSpec.ToString());

                int mqCcsid = this.GetCharacterSet(msg, dest);

                if (tc.DebugEnabled) Tr.Debug(tc, "SendPTP() : MQ ccsid for XMS-message-body-only = " + mqCcsid);

                // The final argument is the character set for the message body only; null means no
                // directive, which only the v1 broker path supplies.
                mqMessageToPut_ = mqMessageWrapper_.CreateMQMessage(xmsMessage_, fullGenerationRequired, false, null, mqCcsid);

				try
				{
	                // We want to identify our MQ custom headers back into MQMD
	                WmqMarshalUtils.OverrideHeaderFromMQMDProps(dest, msg, mqMessageToPut_);

					// Now do the put, first create required MQPutMessageOptions structure
					pmo_ = this.CreateMQPutMessageOptions(dest);

					// An unidentified producer has no destination of its own, so each send issues
					// a one-shot put to the named queue and never keeps a queue handle.
					if (unidentifiedProducer_)
					{
						// Unidentifed producer
						if (tc.DebugEnabled) Tr.Debug(tc, "SendPTP() : Unidentified producer. Isssuing MQPUT1.");
                        session_.QueueManager.Put(destSpec.Name, destSpec.QueueManagerName, mqMessageToPut_, pmo_);
					}
					else
					{
						// Identified producer
						if (tc.DebugEnabled) Tr.Debug(tc, "SendPTP() : Identified producer. Isssuing MQPUT.");

						// The queue handle is opened on first use and cached for later sends, and
						// it is reopened if it has been closed. Open options are rebuilt from
						// scratch each time, so flags from an earlier open never leak into a new
						// one.
						if ((mqQueue_ == null) || (!(mqQueue_.IsOpen)))
						{
							openOptions_ = MD.MQOO_OUTPUT;

							// Set open option fail_if_quiescing based on FIQ
							if (session_.Connection.Fiq == XMSC.WMQ_FIQ_YES)
							{
								openOptions_ |= MD.MQOO_FAIL_IF_QUIESCING;
							}
							else
							{
								openOptions_ &= ~MD.MQOO_FAIL_IF_QUIESCING;
							}

							// Set all other MQOO options
							openOptions_ |= ComputeMessageContextOptions(dest);
							
							String aQueueName = dest.GetStringProperty("XMSC_DESTINATION_NAME");
							String aQueueManagerName = dest.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
							
                            // The name and queue manager come from destination properties rather
                            // than destSpec, so a queue manager left empty there follows MQ's
                            // usual resolution.
                            mqQueue_ =  session_.QueueManager.AccessQueue(aQueueName,
                                openOptions_,
                                aQueueManagerName,
                                null,
                                null);

						}
						mqQueue_.Put(mqMessageToPut_, pmo_);
					}
				}
				catch (MQException e)
				{
					// MQ reason codes are mapped to specific XMS exception types: a deleted queue
					// becomes a temporary-queue exception, an unknown name an invalid destination,
					// queue-state errors an illegal state, and header errors a message format
					// exception. Any other code becomes a generic send failure. Each helper always
					// throws, so control never continues past this block after an MQException.
					if (e.ReasonCode == MD.MQRC_Q_DELETED)
						ThrowTempQClosedOrDeleted(new Object[] { mqQueue_, "WmqV6MessageProducer.SendPTP"}, e);
					else
						if (e.ReasonCode == MD.MQRC_UNKNOWN_OBJECT_NAME)
							ThrowInvalidDestinationException(new Object[]{e, "WmqV6MessageProducer.SendPTP"}, e);
					else
						if (e.ReasonCode == MD.MQRC_Q_FULL ||
						e.ReasonCode == MD.MQRC_OBJECT_CHANGED ||
						e.ReasonCode == MD.MQRC_PUT_INHIBITED || 
						e.ReasonCode == MD.MQRC_HOBJ_ERROR)
					{
						ThrowIllegalStateException(new Object[] { e, "WmqV6MessageProducer.SendPTP" }, e);               
					}
					else
						if (e.ReasonCode == MD.MQRC_MD_ERROR || e.ReasonCode == MD.MQRC_HEADER_ERROR)
						ThrowMessageFormatException(new Object[] { e, "WmqV6MessageProducer.SendPTP"}, e);
					else
						ThrowGenericException(new Object[] {e, "WmqV6MessageProducer.SendPTP"}, e);
				}

                // These two run only after a successful put, so that the ID and timestamp assigned
                // by the server are written back onto the caller's message.
                WmqMarshalUtils.SetMQMDPropsFromHeader(dest, msg, mqMessageToPut_);
                mqMessageWrapper_.SetHeaderFromMQMD(msg, session_);
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "SendPTP(ProviderDestination, ProviderMessage) : Exception caught whilst sending a message:" + e);
					Tr.Exception(tc, e);
				}

				// Rethrow the Exception for upper layers to handle
				throw;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc,"SendPTP()");
			}
		}

		/// <summary>
		/// This method sends the message to a specified
		/// destination for a Pub/Sub interaction
		/// </summary>
		/// <param name="dest">The destination of the message
		/// that is to be sent</param>
		/// <param name="msg">The message that is to be sent</param>
		private void SendPubSub(ProviderDestination dest,
								ProviderMessage msg)
		{
			if(tc.EntryEnabled) Tr.Entry(tc,"SendPubSub()");

			int msgType = -1;
			bool standardVersionOneBroker = false;

			try
			{
                CheckNullMessageReference(msg, "SendPubSub()");

                // The publish queue is resolved in SetPubSub; a null or empty name stops the send
                // before any message is built.
                if (publisherInfo_.BrokerPublishQueueName == null || publisherInfo_.BrokerPublishQueueName.Length < 1)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, " SendPubSub() via Exception (BrokerPublishQueueName is invalid)");

                    ThrowNullPubq(new Object[] { "WmqV6MessageProducer.SendPubSub()" }, null);
                }

				// Ensure we have an XMS message of an appropriate type to send
                if(msg is WmqMessage) {
					xmsMessage_ = (WmqMessage) msg;
                } else {
					xmsMessage_ = ConvertMessageToSend(msg);
				}

				// Create an MQ message in which the data of the XMS message
				// can be stored

				if ((mqMessageWrapper_ == null) || (mqMessageWrapper_.mqMessage == null)) 
	            {
		            mqMessageWrapper_ = new WmqMsg(new MQMessage(), xmsPropertyContext);
	            }
	            else
	            {
		            mqMessageWrapper_.ClearMessageData();
	            }

                // Set the encoding
                int encoding = this.GetEncoding(msg, topicSpec_);  
                mqMessageWrapper_.mqMessage.Encoding = encoding;

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SendPubSub() : Encoding = " + encoding);
                    Tr.Debug(tc, "SendPubSub() : JMSDestination = " + topicSpec_);
                }

                // Encoding is taken from topicSpec_ while the character set is taken from dest.
                // Both refer to the destination passed to Send, because SetPubSub sets topicSpec_
                // just before this runs.
                int mqCcsid = this.GetCharacterSet(msg, dest);

                if (tc.DebugEnabled) Tr.Debug(tc, "SendPubSub() : MQ ccsid for XMS-message-body-only = " + mqCcsid);

                int brokerVersion;

                // A brokerVersion set on the topic takes precedence over the connection's value.
                if (topicSpec_.PropertyExists("brokerVersion")) {
                    brokerVersion = topicSpec_.GetIntProperty("brokerVersion");
                } else {
                    brokerVersion = (int) session_.Connection.BrokerVersion;
                }

				// A v2 broker reads publish details from the <psc> folder of an RFH2 header, so
				// full header generation is forced and the format is set to RF_HEADER_2.
				if(brokerVersion == (int) BrokerVersion.V2)
				{
					if (tc.DebugEnabled) Tr.Debug(tc,"SendPubSub() : Broker version v2.");

                    mqMessageWrapper_.psTopic = topicSpec_.Name;
					mqMessageWrapper_.connectionID = session_.Connection.ConnectionID;

					if(tc.DebugEnabled && mqMessageWrapper_ != null)
					{
						Tr.Debug(tc, "SendPubSub() : <psc> folder : psTopic = " + mqMessageWrapper_.psTopic);
						Tr.Debug(tc, "SendPubSub() : <psc> folder : connectionID = " + mqMessageWrapper_.connectionID);
					}

					mqMessageToPut_ = mqMessageWrapper_.CreateMQMessage(xmsMessage_, true, false, null, mqCcsid);
                    // we want to identify our MQ custom headers into the MQMD
                    WmqMarshalUtils.OverrideHeaderFromMQMDProps(dest, msg, mqMessageToPut_);

                    mqMessageToPut_.Format = MD.MQFMT_RF_HEADER_2;
				}
				else
				{
					// A v1 broker takes a textual command in an RFH (version 1) header. The
					// directive has the form "UNIQUE_CONNECTION_ID <hex of UTF-8 connection ID>
					// MQPSCommand Publish MQPSTopic <topic> MQPSPubOpts NoReg", and the MQMD is
					// set to version 1 to match.
					if(brokerVersion == (int) BrokerVersion.V1)
					{
						if (tc.DebugEnabled) Tr.Debug(tc,"SendPubSub() : Broker version v1.");

						byte[] bConnectionID = System.Text.Encoding.UTF8.GetBytes(session_.Connection.ConnectionID);
						string directive = "UNIQUE_CONNECTION_ID " +
							WmqV6XMSUtil.BytesToHex(bConnectionID) + " " +
							PUBLISH_CMD_PREFIX + topicSpec_.Name +
							" MQPSPubOpts NoReg";

						if (tc.DebugEnabled) Tr.Debug(tc,"SendPubSub() : directive = " + directive);

						mqMessageToPut_ = mqMessageWrapper_.CreateMQMessage(xmsMessage_, true, true, directive, mqCcsid);
                        // we want to identify our MQ custom headers into the MQMD
                        WmqMarshalUtils.OverrideHeaderFromMQMDProps(dest, msg, mqMessageToPut_);

                        mqMessageToPut_.Format = MD.MQFMT_RF_HEADER;
						mqMessageToPut_.Version = MD.MQMD_VERSION_1;
					}
					else
					{
						if (tc.DebugEnabled) Tr.Debug(tc,"SendPubSub() : Unexpected broker version. Value found = " + brokerVersion);

						// Only V1 and V2 are handled; any other broker version throws here, before
						// anything is put.
						ThrowInvalidValue(new Object[] {
							"BrokerVersion",
							brokerVersion }); /* Value */
					}
				}

                // Acknowledgement rule: the first publish in a non-transacted session always asks
                // the broker for a reply. Later publishes ask only when a response interval is set
                // and the session says a reply is due. A message that already carries its own
                // report options never gets a broker acknowledgement request.
                if (firstMessage_ && (!session_.Transacted))
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "SendPubSub() : First message on publisher. Request acknowledge.");
                    standardVersionOneBroker = true;
                }
                else
                {
                    if ((!firstMessage_) && (session_.ResponseInterval > 0))
                    {
                        if (session_.RequestResponse())
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "SendPubSub() : Request acknowledge.");
                            standardVersionOneBroker = true;
                        }
                    }
                }
                if (mqMessageToPut_.Report != MD.MQRO_NONE)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "SendPubSub() : Not Requesting acknowledge.");
                    standardVersionOneBroker = false;
                }

                // Now decide if the message we are going to send needs to have a report requested from the broker
				if (standardVersionOneBroker == true)
				{
					// Request a response from the broker
					if (tc.DebugEnabled) Tr.Debug(tc,"Requesting a broker response");

					// save the request type
					msgType = mqMessageToPut_.MessageType;

					// QOS will be set to use a system report queue
					mqMessageToPut_.Report = MD.MQRO_PAN | MD.MQRO_NAN;
					mqMessageToPut_.ReplyToQueueName =  "SYSTEM.JMS.REPORT.QUEUE";
					mqMessageToPut_.ReplyToQueueManagerName =  "";
                }
                else
                {
                    // A message with no report options requested is sent as a datagram, since no
                    // reply is expected.
                    if (mqMessageToPut_.Report == MD.MQRO_NONE)
                    {
                        mqMessageToPut_.MessageType = MD.MQMT_DATAGRAM;
                    }
                }

                // When the caller set no correlation ID, the session name is used as the
                // correlation ID so that broker replies can be matched to this session.
                if (session_.SessionName != null && xmsMessage_.JMSCorrelationID == null)
                {
                    if (tc.DebugEnabled) Tr.Bytes(tc, session_.SessionName, 0, session_.SessionName.Length, "SendPubSub() : Setting corredId to identify the session.");
                    mqMessageToPut_.CorrelationId = session_.SessionName;
                }

				try
				{
                    pmo_ = CreateMQPutMessageOptions(dest);

                    // The publish queue handle is opened on the broker queue manager and cached,
                    // following the same lazy-open rules as the queue send path. Any MQ failure
                    // here becomes a generic send exception.
                    if ((mqPubQ_ == null) || (!(mqPubQ_.IsOpen)))
                    {
                        openOptions_ = MD.MQOO_OUTPUT;

                        // Set open option fail_if_quiescing based on FIQ
                        if (session_.Connection.Fiq == XMSC.WMQ_FIQ_YES)
                        {
                            openOptions_ |= MD.MQOO_FAIL_IF_QUIESCING;                        
                        }
                        else
                        {
                            openOptions_ &= ~MD.MQOO_FAIL_IF_QUIESCING;
                        }

                        // Set all other MQOO options
                        openOptions_ |= ComputeMessageContextOptions(dest);
                        
                        mqPubQ_ = publisherInfo_.BrokerQMgr.AccessQueue(
                                                            publisherInfo_.BrokerPublishQueueName,
                                                            openOptions_,
                                                            publisherInfo_.BrokerPublishQueueManagerName,
                                                            null,
                                                            null);
                    }
                    mqPubQ_.Put(mqMessageToPut_, pmo_);
                    WmqMarshalUtils.SetMQMDPropsFromHeader(dest, msg, mqMessageToPut_);
                }
                catch (MQException e)
                {
                    ThrowGenericException(new Object[] {e, "WmqV6MessageProducer.SendPubSub"}, e);
                }

                // Force the messageType (in case of messageID reuse)
                if (standardVersionOneBroker == true)
                {
                    if (!firstMessage_)
                    {
                        session_.ResponseRequested(
                            Time.CurrentTimeMillis(),
                            mqMessageToPut_.MessageId);
                    }
                    mqMessageToPut_.MessageType = msgType;
                    mqMessageToPut_.Report = MD.MQRO_NONE;
                    mqMessageToPut_.ReplyToQueueName = "";
                    mqMessageToPut_.ReplyToQueueManagerName = "";
                }

				// Set the JMSMessageID and JMSTimestamp values
				mqMessageWrapper_.SetHeaderFromMQMD(msg, session_);

				// Check to see are we expecting a response back
				// from the broker, and if so check that we have
				// received it
                if ((standardVersionOneBroker && firstMessage_) || session_.CheckForResponse)
				{
					if (tc.DebugEnabled) Tr.Debug(tc,"SendPubSub() : Checking for a broker response");
					session_.GetBrokerResponse(mqMessageToPut_, firstMessage_);
					if (firstMessage_) firstMessage_ = false;	
				}
			}
			finally 
			{
				if(tc.EntryEnabled) Tr.Exit(tc,"SendPubSub()");
			}
		}

		/// <summary>
		/// This method closes the producer if it is open
		/// </summary>
		public void Close()
		{
			if(tc.EntryEnabled) Tr.Entry(tc,"Close()");

			try
			{
				// Check whether the message producer is
				// configured for Point to Point and if so close
				// the queue it points to. If the message producer
				// is configured for Pub/Sub then close the publisher
				if (setForPTP_)
				{
					if(mqQueue_ != null)
					{
						if (mqQueue_.IsOpen)
						{
							mqQueue_.Close();
						}
						mqQueue_ = null;
					}
				}
				else
				{
					if (setForPubSub_)
					{
						if (mqPubQ_ != null)
						{
							if (mqPubQ_.IsOpen)
							{
								mqPubQ_.Close();
							}
							mqPubQ_ = null;
						}
					}
				}

				// Update the producer state so it appears deleted
				closed_  = true;
			}
			catch (MQException jmqe)
			{
				ThrowGenericException(new Object[]{jmqe, "WmqMessageProducer.Close"}, jmqe);
			}

			if(tc.EntryEnabled) Tr.Exit(tc,"Close()");
		}

		/// <summary>
		/// This method sends the message to the default
		/// destination specified when the producer was
		/// created
		/// </summary>
		/// <param name="dest">The specified destination
		/// of the message</param>
		/// <param name="msg">The message to be sent</param>
		public void Send(ProviderDestination dest, ProviderMessage msg)
		{
			if(tc.EntryEnabled) Tr.Entry(tc,"Send (ProviderDestination, ProviderMessage)");

			try
			{
				CheckProducerValidity();

				// Sending from a started asynchronous session is rejected unless it comes from
				// inside a message listener callback.
				CheckAsynchronousDelivery("Send (ProviderDestination, ProviderMessage)");

				if (dest.IsQueue)
				{
					SetPTP(dest);
					SendPTP(dest, msg);
				}
				else
				{
					SetPubSub(dest);
					SendPubSub(dest, msg);
				}

			}
			catch (Exception e)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Send (ProviderDestination, ProviderMessage) : Exception caught whilst sending a message");
					Tr.Exception(tc, e);
				}
				// Rethrow the Exception for upper layers to handle
				throw;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc,"Send (ProviderDestination, ProviderMessage)");
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Method supplied for mash conformance only.
		/// </summary>
		private void Dispose(bool disposing) { }

        /// <summary>
        /// This method sets the message producer for 
        /// point to point message delivery.
        /// </summary>
        private void SetPTP(ProviderDestination dest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetPTP()");

            // Specify the producer is for P2P
            setForPTP_ = true;
            setForPubSub_ = false;

            if (tc.DebugEnabled)
            {
                if (dest != null)
                {
                    Tr.Debug(tc, "SetPTP() : IMessageProducer Queue destination : " + dest.Name);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetPTP()");
        }

        /// <summary>
        /// This method sets the message producer for 
        /// Pub/Sub message delivery.
        /// If necessary, this method sets up the 
        /// Pub/Sub scenario.
        /// </summary>
        private void SetPubSub(ProviderDestination dest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetPubSub()");

            if (!session_.PubSubSetup)
            {
                session_.SetUpPubSub(false);
            }

            // Specify the producer is for Pub/Sub
            setForPubSub_ = true;
            setForPTP_ = false;

            if (tc.DebugEnabled) 
            {
                if (dest != null)
                {
                    Tr.Debug(tc, "SetPubSub() : IMessageProducer Topic destination : " + dest.Name);
                }
            }

            // dest is dereferenced here without a null check, so this method needs a non-null
            // destination.
            if (dest.IsTopic)
            {
                topicSpec_ = (WmqDestination)dest;
            }
            
            // Set broker publication queue parms           
            publisherInfo_ = new BrokerConnectionInfo()
            {
                BrokerPublishQueueName = session_.Connection.BrokerPublishQueue,
                BrokerPublishQueueManagerName = session_.Connection.BrokerPublishQueueManager
            };

            // Override with any property settings from the Topic over the connection object
            string topicPubQ = dest.GetStringProperty("XMSC_WMQ_BROKER_PUBQ");
            string topicPubQmgr = dest.GetStringProperty("XMSC_WMQ_BROKER_PUBQ_QMGR");

            if (topicPubQ != null && topicPubQ.Length > 0)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "Using Topic defined Publish Queue : " + topicPubQ);
                publisherInfo_.BrokerPublishQueueName = topicPubQ;

                if (topicPubQmgr != null && topicPubQmgr.Length > 0)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Using Topic defined Publish QueueManager : " + topicPubQmgr);
                    publisherInfo_.BrokerPublishQueueManagerName = topicPubQmgr;
                }
            }

            // Set up broker Queue manager connection object
            string bQmgr = session_.Connection.BrokerQueueManager;

            // If no broker queue manager is configured, the broker is assumed to be the
            // connection's own queue manager. Names are compared with whitespace trimmed: a match
            // reuses the session's queue manager, while a different name opens a separate queue
            // manager connection.
            if (bQmgr == null || bQmgr.Length < 1)
            {
                // If the broker queue manager has not been set, default to the
                // connection queue manager
                bQmgr = session_.QueueManager.Name;
            }

            if (!bQmgr.Trim().Equals(session_.QueueManager.Name.Trim()))
            {
                // Passed in Broker Queue Manager represents NOT local host QM
                publisherInfo_.BrokerQMgr = session_.Connection.CreateQueueManager(bQmgr);
            }
            else
            {
                // Passed in Broker Queue Manager represents the local host QM
                publisherInfo_.BrokerQMgr = session_.QueueManager;
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetPubSub() : BrokerPublishQueueName = " + publisherInfo_.BrokerPublishQueueName);
                Tr.Debug(tc, "SetPubSub() : BrokerPublishQueueManagerName = " + publisherInfo_.BrokerPublishQueueManagerName);
                Tr.Debug(tc, "SetPubSub() : BrokerQMgr = " + publisherInfo_.BrokerQMgr);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetPubSub()");
        }

        /// <summary>
        /// Character set precedence is the message's JMS_IBM_Character_Set, then the destination's
        /// CCSID, then the connection default. A string value is parsed, so "1208" gives 1208. A
        /// result of 0, or any read or parse failure, falls back to the connection's WmqCcsid.
        /// </summary>
        int GetCharacterSet(ProviderMessage msg, ProviderDestination dest)
        {
            if(tc.EntryEnabled) Tr.Entry(tc, "GetCharacterSet()");

            object mqCcsidConfig = null;
            int mqCcsid = 0;

            try
            {
                if (msg.PropertyExists("JMS_IBM_Character_Set"))
                {
                    mqCcsidConfig = msg.GetStringProperty("JMS_IBM_Character_Set");
                }
                else if (dest.PropertyExists("CCSID"))
                {
                    mqCcsidConfig = dest.GetIntProperty("CCSID");
                }
                else
                {
                    // Get the default from the connection
                    mqCcsid = session_.Connection.WmqCcsid;
                }

                if (mqCcsidConfig is int)
                {
                    mqCcsid = (int)mqCcsidConfig;
                }
                else if (mqCcsidConfig is string)
                {
                    mqCcsid = Int32.Parse((string)mqCcsidConfig);
                }
                else if (mqCcsidConfig is System.Text.Encoding)
                {
                    mqCcsid = WmqCcsid.GetMqCcsid((System.Text.Encoding)mqCcsidConfig);
                }

                if (mqCcsid == 0)
                {
                    mqCcsid = session_.Connection.WmqCcsid;
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "GetCharacterSet() : mqCcsid = " + mqCcsid);
            }
            catch (Exception)
            {
                // maintain XMS 1.0 defaults
                if (tc.DebugEnabled) Tr.Debug(tc, "GetCharacterSet() : using default mqCcsid = " + mqCcsid);
                mqCcsid = session_.Connection.WmqCcsid;
            }
            finally
            {
                if(tc.EntryEnabled) Tr.Exit(tc, "GetCharacterSet()");
            }

            return mqCcsid;
        }


        /// <summary>
        /// Encoding precedence is the message's JMS_IBM_Encoding, then the destination's encoding,
        /// then MQENC_NATIVE. When neither property exists, encodingConfig stays null and the last
        /// branch throws; the catch below turns that into native encoding. A value of 0 also maps
        /// to native encoding.
        /// </summary>
        private int GetEncoding(ProviderMessage msg, ProviderDestination dest)
        {
            if(tc.EntryEnabled) Tr.Entry(tc, "GetEncoding()");

            object encodingConfig = null;
            int encodingValue = MD.MQENC_NATIVE;

            try 
            {
                if(msg.PropertyExists("JMS_IBM_Encoding"))
                {
                    encodingConfig = msg.GetIntProperty("JMS_IBM_Encoding");
                }
                else if(dest.PropertyExists("encoding"))
                {
                    encodingConfig = dest.GetIntProperty("encoding");
                }

                if(encodingConfig is Int32)
                {
                    encodingValue = (int)encodingConfig;
                }
                else if(encodingConfig is System.String)
                {
                    encodingValue = Int32.Parse((string)encodingConfig);
                }
                else
                {
                    encodingValue = Int32.Parse(encodingConfig.ToString());
                }

                if (encodingValue == 0)
                {
                    // We need to preserve 1.0 behaviour where 0 was a valid encoding
                    encodingValue = MD.MQENC_NATIVE;
                }
                
                if (tc.DebugEnabled) Tr.Debug(tc, "GetEncoding() : encoding = " + encodingValue);
            }
            catch (Exception) 
            {
                // maintain 1.0 defaults
                encodingValue = MD.MQENC_NATIVE;

                if (tc.DebugEnabled) Tr.Debug(tc, "GetEncoding() : using default encoding = " + encodingValue);
            }
            finally
            {
                if(tc.EntryEnabled) Tr.Exit(tc, "GetEncoding()");
            }

            return encodingValue;
        }

		/// <summary>
		/// This method creates an MQ Put message options
        /// for the message producing process.
        /// </summary>
        /// <returns>MQPutMessageOptions</returns>
        private MQPutMessageOptions CreateMQPutMessageOptions(ProviderDestination dest)
 		{
            MQPutMessageOptions pmo = new MQPutMessageOptions();
            pmo.Version = MD.MQPMO_VERSION_1;

            // Is this a Fiq aware connection handle
            if(session_.Connection.Fiq == XMSC.WMQ_FIQ_YES)
            {
                // Set FailIfQuiescing
                pmo.Options |= MD.MQPMO_FAIL_IF_QUIESCING;
                if (tc.DebugEnabled) Tr.Debug(tc, "CreateMQPutMessageOptions : FIQ behaviour : Yes");
            } 
            else
            {
                // Clear FailIfQuiescing
                pmo.Options &= ~MD.MQPMO_FAIL_IF_QUIESCING;
                if (tc.DebugEnabled) Tr.Debug(tc, "CreateMQPutMessageOptions : FIQ behaviour : No");
            }

             // Set sync point
             if(session_.Transacted)
             {
                 pmo.Options |= MD.MQPMO_SYNCPOINT;
                 pmo.Options &= ~MD.MQPMO_NO_SYNCPOINT;
                 if (tc.DebugEnabled) Tr.Debug(tc, "CreateMQPutMessageOptions : SYNCPOINT behaviour : Yes");
             }
             else
             {
                 pmo.Options |= MD.MQPMO_NO_SYNCPOINT;
                 pmo.Options &= ~MD.MQPMO_SYNCPOINT;
                 if (tc.DebugEnabled) Tr.Debug(tc, "CreateMQPutMessageOptions : SYNCPOINT behaviour : No");
             }

            // Synchronous put response is requested only from queue managers at command level 700
            // or above.
            if (session_.QueueManager.CommandLevel >= MD.MQCMDL_LEVEL_700)
            {
                // V7 and later: request a synchronous put response
                pmo.Options |= MD.MQPMO_SYNC_RESPONSE;              
            }

            pmo.Options |= ComputeMessageContextOptions(dest);

            return pmo;
		}


        /// <summary>
        /// This method checks the MQ message context options and returns it.
        /// </summary>
        /// <param name="dest"></param>
        /// <returns>The MQ message context options.</returns>
        private int ComputeMessageContextOptions(ProviderDestination dest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ComputeMessageContextOptions()");

            int mqmdMessageContext = 0;
            switch (dest.GetIntProperty("mdMessageContext")) {
                case (int)MessageContexts.SetAll :
                    mqmdMessageContext = MD.MQOO_SET_ALL_CONTEXT;
                    break;
                case (int)MessageContexts.SetIdentity :
                    mqmdMessageContext = MD.MQOO_SET_IDENTITY_CONTEXT;
                    break;
                case (int)MessageContexts.PassAll :
                    mqmdMessageContext = MD.MQOO_PASS_ALL_CONTEXT;
                    break;
                case (int)MessageContexts.PassIdentity :
                    mqmdMessageContext = MD.MQOO_PASS_IDENTITY_CONTEXT;
                    break;
                default :
                    mqmdMessageContext = 0;
                    break;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ComputeMessageContextOptions()");

            return mqmdMessageContext;
        }

        /// <summary>
        /// This method checks whether the message producer
        /// has been closed and throws an exception if it is 
        /// </summary>
        private void CheckProducerValidity()
        {
            // Used on construction and on every Send, so a closed producer fails before it touches
            // any queue.
            if (IsClosed)
            {
                Exception e = XMSErrUtils.NewException(
                    typeof(XMSException), "PRODUCER_CLOSED_CWSMQ0080",
                    new object[0], null, this, tc, null);

                if (tc.DebugEnabled) Tr.Exception(tc, e);

                throw e;
            }
        }

        /// <summary>
        /// This method checks whether the message producer
        /// is an unidentified one and throws an exception if
        /// it is
        /// </summary>
        private void CheckUnidentifiedProducer()
        {
            if (unidentifiedProducer_)
            {
                Exception e = XMSErrUtils.NewException(
                    typeof(XMSException), "NO_DEST_SPECIFIED_ON_SEND_CWSMQ0083",
                    new object[0], null, this, tc, null);

                if (tc.DebugEnabled) Tr.Exception(tc, e);

                throw e;
            }
        }

        /// <summary>
        /// This method checks whether the message producer
        /// is an identified one and throws an exception if
        /// it is
        /// </summary>
        private void CheckIdentifiedProducer()
        {
            if (!unidentifiedProducer_)
            {
                Exception e = XMSErrUtils.NewException(
                    typeof(XMSException), "DEST_SPECIFIED_ON_SEND_CWSMQ0084",
                    new object[0], null, this, tc, null);

                if (tc.DebugEnabled) Tr.Exception(tc, e);

                throw e;
            }
        }

        /// <summary>
        /// This method checks whether the message producer is sending
        /// on an asynchronous session and an exception is required.
        /// </summary>
        /// <param name="methodName"></param>
        private void CheckAsynchronousDelivery(String methodName)
        {
            // Sending from inside a listener callback is allowed even when the session is
            // asynchronous and started.
            if (!session_.CallingFromOnMessage())
            {
                if (session_.IsAsynchronous && (session_.State == WmqSessionState.Started))
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, methodName + " : Can't send because the session is Asynchronous");

                    Exception e = XMSErrUtils.NewException(
                        typeof(XMSException), "SESSION_ASYNC_CWSMQ0064",
                        new object[0], null, this, tc, null);

                    if (tc.DebugEnabled) Tr.Exception(tc, e);

                    throw e;
                }
            }
        }

        /// <summary>
        /// This method throws a destination exception
        /// if the message reference is null
        /// </summary>
        /// <param name="msg">The message reference</param>
        /// <param name="methodName">The method name</param>
        private void CheckNullMessageReference(ProviderMessage msg, string methodName)
        {
            // The trace exit is written here because the caller's own exit trace is skipped when
            // this throws.
            if(msg == null)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, methodName + " via Exception (message to be sent is null)");

                Exception e = XMSErrUtils.NewException(
                    typeof(XMSException), "MP_MSG_NULL_CWSMQ0086",
                    new object[] {"WmqV6MessageProducer." + methodName}, null, this, tc, null);

                if (tc.DebugEnabled) Tr.Exception(tc, e);

                throw e;
            }
        }


        /// <summary>
        /// This method throws an argument exception
        /// when a specified parameter is invalid
        /// </summary>
        /// <param name="messageParams">The parameters of the
        /// message that is to be returned</param>
        private void ThrowInvalidValue(object[] messageParams)
        {
            Exception e = XMSErrUtils.NewException(
                typeof(XMSException), "INVALID_VALUE_CWSMQ0007",
                messageParams, null, this, tc, null);

            if (tc.DebugEnabled) Tr.Exception(tc, e);

            throw e;
        }

        /// <summary>
        /// This method throws an argument exception
        /// when a specified parameter is invalid
        /// </summary>
        /// <param name="messageParams">The parameters of the
        /// message that is to be returned</param>
        private void ThrowInvalidValue(object[] messageParams,
                                       Exception caughtException, 
                                       string probeId)
        {
            Exception e = XMSErrUtils.NewException(
                typeof(XMSException), "INVALID_VALUE_CWSMQ0007",
                messageParams, caughtException, this, tc, probeId);

            // The original exception is attached as the linked exception, so callers can still see
            // the underlying MQ reason.
            if (caughtException != null)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, caughtException);

                if (e is XMSException)
                {
                    (e as XMSException).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) Tr.Exception(tc, e);

            throw e;
        }

        /// <summary>
        /// This method throws a generic XMSException
        /// if anything goes wrong in the send method
        /// </summary>
        /// <param name="messageParams">The parameters of the
        /// message that is to be returned</param>
        /// <param name="caughtException">The exception caught</param>
        private void ThrowGenericException(object[] messageParams, Exception caughtException)
		{
			// Create the XMS destination exception object that will
			// be thrown, giving it the correct parameters
			Exception e = XMSErrUtils.NewException(
				typeof(XMSException), "SEND_FAILED_CWSMQ0082",
				messageParams, caughtException, this, tc, null);

			// Validate the caught exception and set it as the new
			// exceptions linked exception
            if (caughtException != null)
			{
                if (tc.DebugEnabled) Tr.Exception(tc, caughtException);
	
				// If the new exception instantiated successfully, set
				// the linked exception to be the exception that caused
				// the send to fail
                if (e is XMSException)
                {
                    (e as XMSException).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) Tr.Exception(tc, e);

			// Throw the destination exception
			throw e;
		}

        /// <summary>
        /// This method throws an Exception
        /// if the specified publish queue parms are null
        /// </summary>
        /// <param name="messageParams">The parameters of the
        /// message that is to be returned</param>
        /// <param name="probeId">The probeId</param>
        private void ThrowNullPubq(object[] messageParams, string probeId)
        {
            // Create the XMS exception object that will
            // be thrown, giving it the correct parameters
            Exception e = XMSErrUtils.NewException(
                typeof(XMSException), "MP_PUBQ_NULL_CWSMQ0087",
                messageParams, null, this, tc, probeId);

            if (tc.DebugEnabled) Tr.Exception(tc, e);

            // Throw the XMS exception
            throw e;
        }

        /// <summary>
        /// This method throws an exception if the temporary
        /// queue is closed or deleted
        /// </summary>
        /// <param name="messageParams">The parameters of the
        /// message that is to be returned</param>
        /// <param name="caughtException">The exception caught</param>
        private void ThrowTempQClosedOrDeleted(object[] messageParams,
                                               Exception caughtException)
        {
            // Create the XMS invalid destination exception object
            // that will be thrown, giving it the correct parameters
            Exception e = XMSErrUtils.NewException(
                typeof(InvalidDestinationException), "TEMPQ_CLOSED_OR_DELETED_CWSMQ0089",
                messageParams, caughtException, this, tc, null);

            // Validate the caught exception and set it as the new
            // exceptions linked exception
            if (caughtException != null)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, caughtException);

                // If the new exception instantiated successfully, set
                // the linked exception to be the exception that caused
                // the send to fail
                if (e is XMSException)
                {
                    (e as XMSException).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) Tr.Exception(tc, e);

            // Throw the invalid destination exception
            throw e;
        }

        /// <summary>
		/// This method throws an exception if the destination
		/// was invalid when it was sent
		/// </summary>
		/// <param name="messageParams">The parameters of the
		/// message that is to be returned</param>
		/// <param name="caughtException">The exception caught</param>
        private void ThrowInvalidDestinationException(object[] messageParams,
													  Exception caughtException)
		{
			// Create the XMS invalid destination exception object
			// that will be thrown, giving it the correct parameters
			Exception e = XMSErrUtils.NewException(
				typeof(InvalidDestinationException), "SEND_FAILED_CWSMQ0082",
				messageParams, caughtException, this, tc, null);

			// Validate the caught exception and set it as the new
			// exceptions linked exception
            if (caughtException != null)
			{
                if (tc.DebugEnabled) Tr.Exception(tc, caughtException);
	
				// If the new exception instantiated successfully, set
				// the linked exception to be the exception that caused
				// the send to fail
                if (e is XMSException)
                {
                    (e as XMSException).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) Tr.Exception(tc, e);

			// Throw the invalid destination exception
			throw e;
		}

        /// <summary>
		/// This method throws an exception if something caused the
		/// send to fail because of the state of the destination
		/// or of the connection
		/// </summary>
		/// <param name="messageParams">The parameters of the
		/// message that is to be returned</param>
		/// <param name="caughtException">The exception caught</param>
        private void ThrowIllegalStateException(object[] messageParams,
												Exception caughtException)
		{
			// Create the XMS illegal state exception object that will
			// be thrown, giving it the correct parameters
			Exception e = XMSErrUtils.NewException(
				typeof(IllegalStateException), "SEND_FAILED_CWSMQ0082",
				messageParams, caughtException, this, tc, null);

			// Validate the caught exception and set it as the new
			// exceptions linked exception
            if (caughtException != null)
			{
                if (tc.DebugEnabled) Tr.Exception(tc, caughtException);

				// If the new exception instantiated successfully, set
				// the linked exception to be the exception that caused
				// the send to fail
                if (e is XMSException)
                {
                    (e as XMSException).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) Tr.Exception(tc, e);

			// Throw the illegal state exception
			throw e;
		}

		/// <summary>
		/// This method throws an exception if something caused the
		/// send to fail that is related to the message being in
		/// a bad format for sending on the present connection
		/// </summary>
		/// <param name="messageParams">The parameters of the
		/// message that is to be returned</param>
		/// <param name="caughtException">The exception caught</param>
        private void ThrowMessageFormatException(object[] messageParams,
												 Exception caughtException)
		{
			// Create the XMS message format exception object that will
			// be thrown, giving it the correct parameters
			Exception e = XMSErrUtils.NewException(
				typeof(MessageFormatException), "SEND_FAILED_CWSMQ0082",
				messageParams, caughtException, this, tc, null);

			// Validate the caught exception and set it as the new
			// exceptions linked exception
            if (caughtException != null)
			{
                if (tc.DebugEnabled) Tr.Exception(tc, caughtException);
	
				// If the new exception instantiated successfully, set
				// the linked exception to be the exception that caused
				// the send to fail
                if (e is XMSException)
                {
                    (e as XMSException).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled) Tr.Exception(tc, e);

			// Throw the message format exception
			throw e;
		}

        #endregion Member Functions

        #region Data

        // Trace
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqV6MessageProducer), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        #endregion

	}
}
