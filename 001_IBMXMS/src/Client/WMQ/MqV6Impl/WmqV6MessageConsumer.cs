using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;

using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    internal sealed class WmqV6MessageConsumer : WmqPropertyContext, ProviderMessageConsumer
    {
        #region Constants

        private const int SYNCPOINT = 1;
        private const int SPIP = 2;
        private const int NO_SYNCPOINT = 3;

        #endregion

        #region private Variables

        private WmqV6Session session_;

        private readonly AcknowledgeMode ackMode_;
        private bool setForPTP_;
        private bool setForPubSub_;
        private readonly bool durable_;
        private readonly bool transacted_;

        private bool closed_;

        private MQQueue mqReceiveQueue_;
        private MQMessage receivedMessage_;
        private readonly WmqDestination destination_;
        private WmqDestination wmqQueue_;
        private WmqDestination wmqTopic_;
        private string nonDurableSubQ_;
        private string durableSubQ_;
        private WmqSelector selector_;
        private bool selectorSet_;
        private bool useBrowse_;

        // The amount of time in milliseconds that the thread for the asynchronous consumer
        // will block for before having a look around
        private const int CHUNKTIME = 5000;


        #endregion

        #region private Subscription linked vars

        private WmqSubscription subscription_;
        private byte[] subscriberId_;


        #endregion

        #region private Msg Wait variables

        private MQGetMessageOptions gmo_;
        private int getOptions_;
        private int browseOptions_;
        private int deleteOptions_;
        private int acceptOptions_;
        private int openOptions_;
        private long rescanTimeMillis_;
        private long rescanTimeInterval_;

        #endregion

        #region private MQPollListenerThread variables

        private string inquireQueue;
        private int backOutThreshold_;
        private string backoutRetryQueue_;
        private Hashtable properties_ = new Hashtable(5);
        private int queueType_;
        private readonly string messageSelector_;
        private ProviderMessageListener messageListener_;
        private bool noLocal_;
        private bool specialCase_;
        private string selectorString_ = "";
        private bool needsRestart_ = true;
        private Hashtable nextGenSeenList_ = new Hashtable();
        private Hashtable prevGenSeenList_ = new Hashtable();
        private int maxAsyncAttempts_ = 5;
        private int syncPoint_ = SYNCPOINT;
        private bool running = true;
        private int cmdLevel = -1;
        private bool needMqMessageBody;

        #endregion

        private static readonly TraceComponent tc = Tr.Register(typeof(WmqV6MessageConsumer), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        #region Class constructors

        // WmqMessageConsumer Constructor
        internal WmqV6MessageConsumer(
            ProviderDestination destination,
            WmqV6Session      session,
            string            selector,
            bool              noLocal,
                                               XmsPropertyContext props
    )
  : this( destination, session, null, selector, noLocal, false, props )
        {
        }

        // WmqMessageConsumer Constructor
        internal WmqV6MessageConsumer(
            ProviderDestination destination,
            WmqV6Session      session,
            string            subName,
            string            selector,
            bool              noLocal,
                                               XmsPropertyContext props
    )
  : this( destination, session, subName, selector, noLocal, false, props )
        {
        }

        // WmqMessageConsumer Constructor
        internal WmqV6MessageConsumer(
            ProviderDestination destination,
            WmqV6Session      session,
            string            subName,
            string            selector,
            bool              noLocal,
            bool              durable,
                                               XmsPropertyContext props
    )
    : base( props )
        {
            // The constructor opens the receive queue or subscription and fixes the syncpoint
            // mode. Nothing here can change later, because transacted, durable and the acknowledge
            // mode are read once.
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

            session_ = session;
            transacted_ = session_.Transacted;
            noLocal_ = noLocal; // We'll override this later for pubsub - to false
            durable_ = durable;
            messageSelector_ = selector;
      
            // The transacted flag is published as a consumer property so it can be read. The
            // Transacted setter refuses changes.
            SetBooleanProperty("XMSC_TRANSACTED", transacted_);
            rescanTimeInterval_ = session_.Connection.GetIntProperty("XMSC_WMQ_RESCAN_INTERVAL");

            //Perform our sanity check before continuing
            CheckConsumerValidity();

      if (destination != null)
            {
                destination_ = (WmqDestination)destination;
                ackMode_ = session_.AcknowledgeMode;
                receivedMessage_ = new MQMessage();
                needMqMessageBody = destination.GetIntProperty("messageBody") == 1;

                // [432281] optimisation: set CommandLevel at the first consumer creation
                if (cmdLevel == -1)
                    cmdLevel = session_.QueueManager.CommandLevel;

                // The get options must exist before selector setup, which may set match fields in
                // gmo_. They must also exist before SetSyncpointBehaviour, which adds flags to
                // them.
                CreateMQOpenOptions();

                //If we have been supplied with a selector - handle it
                if (    (messageSelector_ != null) 
                    &&  (messageSelector_.Length > 0) 
                    &&  (selectorString_ != null)
                   )
                {
                    SetupMessageSelection(receivedMessage_, gmo_);
                }

                if (destination_.IsQueue)
                {
                    PTPInitialise();
                    // Queue consumers use syncpoint-if-persistent when the session is neither
                    // transacted nor client acknowledge. Topic consumers use it only for durable
                    // subscriptions.
                    SetSyncpointBehaviour(true);
                }
                else if (destination_.IsTopic)
                {
                    PubSubInitialise(subName);
                    SetSyncpointBehaviour(false);
                }
                else
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
                    // A destination that is neither a queue nor a topic causes a throw, so the
                    // constructor never finishes for it.
                    ThrowBadDestinationException(typeof(InvalidDestinationException), destination_.Name, "XMS_WMQ_202");
                }
            }
            else
            {
                if ( tc.DebugEnabled )
                    Tr.Debug( tc, "ctor() : Destination is null" );

                if (tc.EntryEnabled) Tr.Exit(tc, "ctor() via exception");
                ThrowBadDestinationException(typeof(XMSException), "<null>", "XMS_WMQ_203");
            }

            // Backout settings are only looked up when a single inquirable queue is known. A
            // non-durable multi-queue subscription leaves inquireQueue unset, so the lookup
            // happens later in ShouldMessageBeRequeued.
            if (inquireQueue != null)
                SetupBackoutDLQ();
            
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        #endregion

        #region property MessageListener
        //---------------------------------------------------------
        // Message Listener - will return the MessageListener assigned to this
        // instance of WmqMessageConsumer
        //---------------------------------------------------------
        public ProviderMessageListener MessageListener
        {
            // The getter is private. Only this class reads the listener, for example ReceiveAsync
            // checking for null.
            private get    // This property is Write-Only
            {
                // Sanity check
                CheckConsumerValidity();
                return messageListener_;
            }

            set //(ProviderMessageListener msgListener)
            {
                // Sanity check
                CheckConsumerValidity();
                // Setting null removes this consumer from the session's async delivery. A non-null
                // value replaces any previous listener and registers the consumer again.
                if (value == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "MessageListener.set(): " + "Request to deregister asynchronous message callback.");
                    session_.RemoveAsynchronousListener(this);
                    messageListener_ = null;
                    return;
                }
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "MessageListener.set(): " + "Application has supplied a handler to register.");

                // We're overwriting an already set MessageListener.
                messageListener_ = value;
                session_.AddAsynchronousListener(this);
            } //(ProviderMessageListener)
        } // MessageListener
        #endregion

        #region Close Method

        /// <summary>
        /// Close
        /// </summary>
        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

            // Start Time-space classification
            if (session_ != null)
            {
                // TimeSpace is set on the session for the duration of the close and cleared once
                // the subscription cleanup is done.
                session_.TimeSpace = true;
            }

            if (session_ != null)
            {
                // Async delivery is stopped before the queue is closed, so the session does not
                // get from a closed handle.
                if (session_.IsAsynchronous)
                {
                    session_.RemoveAsynchronousListener(this);
                    MessageListener = null;
                }

                // closed_ is set before the queue closes. Later calls then fail in
                // CheckConsumerValidity, and a GetAMessage that is waiting returns null on its
                // next empty get.
                closed_ = true;

                // Close the queue
                if (session_.QueueManager.IsConnected && mqReceiveQueue_ != null && mqReceiveQueue_.IsOpen)
                {
                    try
                    {
                        // Close errors are ignored. The handle is dropped in any case so it is not
                        // used again.
                        mqReceiveQueue_.Close();
                    }
                    catch (Exception)
                    {
                    }
                    mqReceiveQueue_ = null;
                }

                if (setForPubSub_)
                {
                    // We will want to auto-acknowledge on pubsub connections if we
                    // are not single threaded. Same as for Receive() because the
                    // consumer will be receiving stuff asynchronously

                    if (session_.AcknowledgeMode == AcknowledgeMode.AutoAcknowledge ||
                        session_.AcknowledgeMode == AcknowledgeMode.DupsOkAcknowledge)
                    {
                        // We need to complete the work
                        session_._AcknowledgeInternal();
                    }

                    if (!durable_)
                    {
                        // For non-durable subs we also have to "acknowledge" all messages
                        // received from the subscriber queue when the app didn't
                        // to prevent getting things out of order in MQ
                 
                        // We can't do the above for autoacknowledge processing because we could be
                        // overlapping with other threads doing Receives on the subQ which would
                        // result in getting out of sync and possibly losing messages.

                        if (session_.AcknowledgeMode == AcknowledgeMode.ClientAcknowledge)
                        {
                            session_._AcknowledgeInternal();
                        }

                        // A non-durable subscription is closed for good. The durable branch uses
                        // the durable close so the subscription can be reopened under the same
                        // name.
                        if (subscription_ != null)
                        {
                            // Deregister subscription
                            session_.SubscriptionEngine.CloseSubscription(subscription_);
                        }
                    }
                    else
                    {
                        if (subscription_ != null)
                        {
                            // Deregister subscription
                            session_.SubscriptionEngine.CloseDurableSubscription(subscription_);
                        }
                    }
                }
                // End Time-space classification
                session_.TimeSpace = false;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }
        #endregion

        #region property MaxListenerRetries
        /// <summary>
        /// -1 leaves redelivery decisions to this consumer. ReceiveAsync uses its own attempt
        /// limit.
        /// </summary>
        public int MaxListenerRetries
        {
            get
            {

                // don't interfere.

                return -1;
            }
        }
        #endregion

        #region Receive Method
        public ProviderMessage Receive(long timeout)
        {
            return this.ReceiveInternal(timeout);
        }
        #endregion

        #region Start Method
        public void Start(bool deliverImmediately)
        {
            // Start only sets the running flag. deliverImmediately has no effect here.
            this.SetRunning(true);

            return;
        }
        #endregion

        #region Stop Method
        public void Stop()
        {
            // Stop ends a receive loop after its current get, because GetAMessage loops while
            // running is true.
            this.SetRunning(false);
        }
        #endregion

        #region ShouldMessageBeRequeued Method
        public bool ShouldMessageBeRequeued(int attempts, ProviderMessage message)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ShouldMessageBeRequeued(int)", attempts);

            // The backout settings are looked up again on demand if the constructor could not set
            // a requeue queue.
            if ((backoutRetryQueue_ == null) || (backoutRetryQueue_.Length == 0))
                SetupBackoutDLQ();

            // A threshold of 0 never asks for a requeue. Otherwise the answer is yes once the
            // attempts reach the threshold. Example: threshold 3 gives false for 1 and 2 and true
            // for 3.
            if (backOutThreshold_ == 0)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ShouldMessageBeRequeued", false);
                return false;
            }
            else
            {
                bool retryFlag = backOutThreshold_ <= attempts;
                if (tc.EntryEnabled) Tr.Exit(tc, "ShouldMessageBeRequeued", retryFlag);
                return retryFlag;
            }
        }
        #endregion

        #region HandlePoisonMessage Method
        public void HandlePoisonMessage(ProviderMessage message)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandlePoisonMessage(msg)", message);

            // A fresh MQ message is built from the XMS message, using the character set chosen by
            // GetCharacterSet. It is then moved to the backout queue, or failing that reported or
            // dead-lettered.
            WmqMsg msg = new WmqMsg( new MQMessage( ), this.xmsPropertyContext );
            int charType = GetCharacterSet(message, destination_);
            MQMessage tempMsg = msg.CreateMQMessage((WmqMessage)message, false, false, null, charType);

            // first try to requeue the message
            try
            {
                // Moving to the backout queue is tried first. Only if that throws is the message
                // discarded or dead-lettered.
                BackoutRequeue(tempMsg);
                return;
            }
            catch (Exception ex)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "HandlePoisonMessage() : Message requeue failed. Treating it as a bad message");

                int reason;

                // The MQ reason code is carried into the report or dead-letter header. A fixed
                // reason code is used when the failure was not an MQ one.
                if (ex is MQException)
                    reason = ((MQException)ex).ReasonCode;
                else
                    reason = 2362;

                try
                {
                    RemoveBadMessage(tempMsg, reason);
                }
                catch (Exception ex2)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "HandlePoisonMessage(msg) : RemoveBadMessage failed with exception:");
                        Tr.Exception(tc, ex2);
                        Tr.Debug(tc, "HandlePoisonMessage(msg) : Throwing exception from backoutRequeue");
                    }
                    // If the fallback also fails, the exception from the fallback is rethrown to
                    // the caller.
                    throw;
                }
                return;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "HandlePoisonMessage(msg)");
            }
        }
        #endregion

        #region SetRunning
        private void SetRunning(bool running)
        {
            this.running = running;
        }
        #endregion

        #region IsClosed
        internal bool IsClosed
        {
            get
            {
                return closed_;
            }
        }
        #endregion

        #region PTPInitialise Method
        private void PTPInitialise()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PTPInitialise()");
            setForPTP_ = true;

            if (tc.DebugEnabled && destination_ != null)
            {
                Tr.Debug(tc, "PTPInitialise() : destination = " + destination_.Name);
            }

            wmqQueue_ = destination_;

            // noLocal has no meaning for a queue consumer, so it is forced off. The selector setup
            // has already run by this point.
            noLocal_ = false; // No way to set no local on PTP consumer
            try
            {
                // Consumers are supposed to control what they see and nothing else has control over
                // the values they use, for the most part...
                // The only things which can affect thing are the topic they subscribe to and their selectors.
                // Given this, we should not be paying attention to queue flags, only topic ones.
                // We'll let the queue manager decide if we can actually get the queue the way we want.

                if ((mqReceiveQueue_ == null) || (!mqReceiveQueue_.IsOpen))
                {
                    // The queue is opened as defined shared or exclusive for input, with browse
                    // rights for browse-mode selection, inquire rights for the backout lookup, and
                    // saved context for PutBackMsg and requeues.
                    int openOptions = (MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_BROWSE | MQC.MQOO_SAVE_ALL_CONTEXT);
                    openOptions |= (MQC.MQOO_INQUIRE | MQC.MQOO_FAIL_IF_QUIESCING);



                    String qName = wmqQueue_.GetStringProperty( "XMSC_DESTINATION_NAME" );
                    String qmgrName  = wmqQueue_.GetStringProperty( "XMSC_WMQ_QUEUE_MANAGER" );

                    mqReceiveQueue_ = session_.QueueManager.AccessQueue(qName, openOptions, qmgrName, null, null);

                    // And get a value for what we inquire on incase we have to backout later.
                    inquireQueue = wmqQueue_.Name;
                }

            }
            catch( MQException mqe )
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "PTPInitialise() : MQException caught accessing consumer queue : " + mqe.ToString( ) );
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "PTPInitialise()");
                ThrowGenericException(
                  new Object[ ]
                  { 
                      "WmqV6MessageConsumer", "PTPInitialise"
                  },
                  mqe,
                  this,
                  tc,
                  null
                );
            }
      
            if (tc.EntryEnabled) Tr.Exit(tc, "PTPInitialise()");
        } // PTPInitialise
        #endregion

        #region PubSubInitialise Method
        private void PubSubInitialise( String subName )
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PubSubInitialise()");
            setForPubSub_ = true;
            bool useCloseOpts = true;

            // Is thus really a WmqDestination?
            wmqTopic_ = destination_;

            // We need a valid brokerVersion
            if (wmqTopic_.ContainsWildcard() &&
                wmqTopic_.GetIntProperty("brokerVersion") != session_.Connection.BrokerVersion)
            {
                //----------------------------------------------------------
                // Log an exception to say invalid destination object
                //----------------------------------------------------------
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "PubSubInitialise() : Invalid wildcard, brokerVersion mismatch");

                if (tc.EntryEnabled) Tr.Exit(tc, "PubSubInitialise() via Exception");

                ThrowBadDestinationException(typeof( InvalidDestinationException ), wmqTopic_.Name, null);
            }

            // If the topic object is a temporary topic object then we
            //  need to register it in this Consumer.  This is required so that
            //  if the connection managed to this temporary topic is closed
            //  we can close this temporary topic object.
            if (wmqTopic_.IsTemporary)
            {
                WmqTemporaryTopic temporary = (WmqTemporaryTopic)wmqTopic_;

                if (temporary.IsDeleted())
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "PubSubInitialise() via Exception");
                    ThrowTempTopicDeleted();
                }

                if (!(temporary.IsScopedBy(session_.Connection)))
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "PubSubInitialise() via Exception");
                    ThrowTempTopicOutOfScope();
                }

                if (durable_)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "PubSubInitialise() via Exception");
                    ThrowTempTopicInvalid();
                }

            }

            if (!durable_)
            {
                // We need to do some sanity checking to get a valid subq from the brokerQmgr's value
                nonDurableSubQ_ = session_.BrokerInfo.NonDurableSubscriberQueueName;
                // A blank subscriber queue name becomes the default non-durable pattern. Any other
                // name must start with SYSTEM.JMS.ND., or the call throws.
                if ((nonDurableSubQ_ != null) && (nonDurableSubQ_.Trim( ) == ""))
                    nonDurableSubQ_ = "SYSTEM.JMS.ND.*";
                else if ((nonDurableSubQ_ == null) || (!nonDurableSubQ_.StartsWith("SYSTEM.JMS.ND.") ) )
                {
                    if( tc.EntryEnabled ) Tr.Exit( tc, "PubSubInitialise() via Exception" );
                    ThrowInvalidSubq(new Object[] { nonDurableSubQ_ });
                }

                // A name ending in "*" asks for a subscriber queue per subscription, so no single
                // queue is known for the backout lookup.
                if (nonDurableSubQ_.EndsWith("*"))
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "PubSubInitialise() : Using multi-queue approach.");
                    useCloseOpts = false;
                } // end multi-queue calcs
                else
                {
                    useCloseOpts = true;
                    inquireQueue = nonDurableSubQ_;
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "PubSubInitialise() : Non durable subscriber, queue name = " + nonDurableSubQ_);

                subscription_ = session_.SubscriptionEngine.OpenSubscription(
                    session_,
                    wmqTopic_,
                    selectorString_,
                    NoLocal,
                    useCloseOpts,
                    nonDurableSubQ_
                    );
            } // !durable
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "PubSubInitialise() : Durable subscription required for subName " + subName);

                // it's a durable subscription
                durableSubQ_ = wmqTopic_.GetStringProperty(XMSC.WMQ_BROKER_DUR_SUBQ);
                // A durable subscriber queue follows the same rules, with the prefix SYSTEM.JMS.D.
                // and its own default.
                if ((durableSubQ_ != null) && (durableSubQ_.Trim( ) == ""))
                    durableSubQ_ = "SYSTEM.JMS.D.*";
                else if ((durableSubQ_ == null) || (!durableSubQ_.StartsWith("SYSTEM.JMS.D.")))
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "PubSubInitialise (via Exception)");
                    ThrowInvalidSubq(new Object[] { durableSubQ_ });
                }

                // With one queue per subscription, backout settings are read from the fixed
                // durable subscriber queue name instead.
                if (durableSubQ_.EndsWith("*"))
                {
                    useCloseOpts = false;
                    inquireQueue = "SYSTEM.JMS.D.SUBSCRIBER.QUEUE";
                }
                else
                {
                    useCloseOpts = true;
                    inquireQueue = durableSubQ_;
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "PubSubInitialise() : Durable subscriber, queue name = " + durableSubQ_);

                subscription_ = session_.SubscriptionEngine.OpenDurableSubscription(
                    session_,
                    wmqTopic_,
                    selectorString_,
                    NoLocal,
                    useCloseOpts,
                    durableSubQ_,
                    subName
                    );
            } // durable

            // The subscription's correlation id is kept so GetAMessage can match on it when the
            // subscriber queue is shared.
            if (subscription_ != null)
                subscriberId_ = subscription_.CorrelationId;

            // The subscription engine owns the subscriber queue, and the consumer reads from it
            // directly.
            mqReceiveQueue_ = subscription_.SubscriberQueue;

            if (tc.DebugEnabled && destination_ != null)
            {
                Tr.Debug(tc, "PubSubInitialise() : " + destination_.Name);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "PubSubInitialise()");
        } // PubSubInitialise
        #endregion

        #region SetSyncpointBehaviour
        private void SetSyncpointBehaviour( bool forceSPIP )
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetSyncpointBehaviour()");

            // The default option is to simply disable syncpoint
            // The options we _may_ set are: 
            // MQGMO_SYNCPOINT            if transacted, or if ack mode set to client, 
            //                            use syncpoint for all messages
            // MQGMO_SYNCPOINT_IF_PERSISTENT
            //                            if durable, used spif on all messages
            // MQGMO_NO_SYNCPOINT         default if not durable or transacted
            // To force use to not ack mode we need to check that the session is not CLIENT ack mode
            // as this would set us to SYNCPOINT behaviour

            if (tc.DebugEnabled)
                Tr.Debug(tc, "SetSyncpointBehaviour() : forceSPIP = " + forceSPIP);

            // The order matters. Transacted or client acknowledge always wins and takes full
            // syncpoint. Next comes durable or forced, which takes syncpoint-if-persistent. Only
            // then is syncpoint turned off.
            if (Transacted || (ackMode_ == AcknowledgeMode.ClientAcknowledge))
            {
                syncPoint_ = SYNCPOINT;
                getOptions_ |= MQC.MQGMO_SYNCPOINT;
                acceptOptions_ |= MQC.MQGMO_SYNCPOINT;
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetSyncpointBehaviour() : Syncpoint enabled");
            }
            else if (durable_ | forceSPIP)
            {
                syncPoint_ = SPIP;
                getOptions_ |= MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
                acceptOptions_ |= MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetSyncpointBehaviour() : Using Syncpoint-if-persistent");
            }
            else
            {
                syncPoint_ = NO_SYNCPOINT;
                getOptions_ |= MQC.MQGMO_NO_SYNCPOINT;
                acceptOptions_ |= MQC.MQGMO_NO_SYNCPOINT;
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetSyncpointBehaviour() : Syncpoint disabled");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetSyncpointBehaviour()");
        } // SetSyncpointBehaviour
        #endregion

        #region IntegerOptions
        /// <summary>
        /// Exactly one of the three syncpoint get flags is built from syncPoint_, and the other two
        /// are cleared. An unknown value adds none.
        /// </summary>
        private int GetSyncPointOptions()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetSyncPointOptions()");
            int options = 0;

            int spIntegerOpts = syncPoint_;
            switch (spIntegerOpts)
            {
                case SYNCPOINT:
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetSyncPointOptions() : Setting for SYNCPOINT");
                    options |= MQC.MQGMO_SYNCPOINT;
                    options &= ~MQC.MQGMO_NO_SYNCPOINT;
                    options &= ~MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
                    break;
                case NO_SYNCPOINT:
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetSyncPointOptions() : Setting for NO_SYNCPOINT");
                    options |= MQC.MQGMO_NO_SYNCPOINT;
                    options &= ~MQC.MQGMO_SYNCPOINT;
                    options &= ~MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
                    break;
                case SPIP:
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetSyncPointOptions() : Setting for SPIP");
                    options |= MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
                    options &= ~MQC.MQGMO_NO_SYNCPOINT;
                    options &= ~MQC.MQGMO_SYNCPOINT;
                    break;
                default:
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetSyncPointOptions() : Unrecognized syncPoint setting. Ignoring value. Value = " + syncPoint_);

                    break;
            } // switch

            if (tc.EntryEnabled) Tr.Exit(tc, "GetSyncPointOptions()");
            return options;
        } // GetSyncPointOptions
        #endregion


        //---------------------------------------------------------------
        //  Receives a message from the specified destination
        //---------------------------------------------------------------
        #region ReceiveInternal
        /// <summary>
        /// ReceiveInternal attempts to pick up a message from the queue
        /// If the session that this consumer belongs to is syncPoint then each message
        /// is enqueued under syncpoint and commit is used to commit them.
        /// </summary>
        /// <param name="timeout">timeout in milleseconds</param>
        /// <returns>Message object, null if timeout</returns>
        private ProviderMessage ReceiveInternal(long timeout)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveInternal()");
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReceiveInternal() : timeout = " + timeout);

            //Is this a valid consumer
            CheckConsumerValidity();

            if (session_.IsAsynchronous)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveInternal() via Exception");
                ThrowAsyncInProgress();
            }

            // NOTE: From here on out _NEVER_ just return w/out first
            //       checking 'timeout' since it may be -1, meaning
            //       "never time out". In other words, if timeout is -1
            //       then upon finishing this method we should loop back
            //       up to the top of this method until we actually get
            //       a message or, if running async, until our sub-task
            //       is told to stop.
            // NOTE:
            // From here on out we only use 0 to mean 'wait forever' because
            // it's not subject to overflow.

            if (timeout == -1)
                timeout = 0;
            else if (timeout == 0)
                timeout = -1;

            // If the session is stopped and we only want to wait
            // for 0 secs then we can return immediately.
            if (session_.State == WmqSessionState.Stopped && timeout == 0)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveInternal() Session is stopped");
                return null;
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReceiveInternal() : Waiting for session start");

            // We need to chunk things now. Will update this to wait at least CHUNKTIME seconds before 
            // timing out. I.e. if we pass in zero then we will still want to be signalled within a minute on a session
            // in order to scan for new durable destinations
            long timeLeft;
            if (timeout == -1)
            {
                session_.WaitForSessionToStartForEver();
                timeLeft = -1;
            }
            else
            {
                timeLeft = session_.WaitForSessionToStart(timeout);
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReceiveInternal() : Session started, timeleft = " + timeLeft);

            // This means we've been told to stop waiting...
            if (timeout > 0 && timeLeft == 0)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveInternal() : Ran out of time");
                return null;
            }

            // OK - by this time we're ready to try and get our message to return
            WmqMessage message = GetAMessage(timeLeft);

            if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveInternal()");
            return message;
        }
        #endregion

        #region GetAMessage Method
        private WmqMessage GetAMessage(long timeOut)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetAMessage()");

            WmqMessage gotMessage = null;
            string messageId = null;
            long thisWaitTime = 0;
            long totalTimeWaited = 0;
            bool wantNewRestartTime = false;
            bool rescanTimeUp = false;

            if (tc.DebugEnabled && destination_ != null)
            {
                Tr.Debug(tc, "GetAMessage() : timeOut = " + timeOut);
                Tr.Debug(tc, "GetAMessage() : useBrowse = " + useBrowse_);
                if (setForPTP_) { Tr.Debug(tc, "GetAMessage() : PTP Consumer for Queue Name " + destination_.Name); }
                if (setForPubSub_) { Tr.Debug(tc, "GetAMessage() : PubSub Consumer for Topic Name " + destination_.Name); }
            }

            // PSDK1
            // Cap the maximum time we wait for messages.  This means that if we
            // get a WAIT_INTERVAL event on a shared queue, we will not have to wait
            // for the full amount of the wait - we will wait for the cap amount of time
            // before waking up to find out what other Q's we need to check.


            // Do we actually have a way to receive messages?
            if ((!setForPTP_) && (!setForPubSub_)) { return null; }

            // Loop till we get an
            //  exception or the timeout expires - only used if we're in useBrowse_ == true mode
            int retryCount = 0;
            bool truncatedMessageDetected = false;
            try
            {
                // Get a time to bail out at (if we're not waiting forever)

                long bailOut = Time.CurrentTimeMillis() + timeOut;

                // Each pass through this loop is one MQGET. It ends when a message is selected,
                // when the consumer is stopped through SetRunning(false), or on the return paths
                // for timeout and close below.
                do
                {
                    // Do the MQ Get
                    //---------------------------------------------
                    // Set number of mSec to wait for message
                    //---------------------------------------------

                    if (timeOut == -1)
                    {
                        thisWaitTime = CHUNKTIME;
                        bailOut = -1;
                    }
                    else
                    {
                        // Get the min value - we don't want to sleep for too long
                        thisWaitTime = (int)Math.Min(bailOut - Time.CurrentTimeMillis(), CHUNKTIME);

                        // Before any empty get has happened, an overdue deadline still allows one
                        // get with a zero wait. This way a timeout that has already expired still
                        // checks the queue once.
                        if (thisWaitTime < 0 && !truncatedMessageDetected)
                            thisWaitTime = 0;

                        // Once a get has come back empty, a deadline that has passed ends the
                        // receive with null.
                        if (thisWaitTime <= 0 && truncatedMessageDetected)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "GetAMessage() : Timeout expired. Bailing out.");

                            return null;
                        }
                    }


                    // In browse mode messages are looked at without being removed. One that is
                    // wanted is removed afterwards through RemoveBrowsedMessage under the browse
                    // cursor.
                    if (useBrowse_)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "GetAMessage() : Setting up for browse");

                        gmo_.Options = browseOptions_;

                        // Fix any browse/destructive stuff for shared queues
                        if (setForPTP_)
                        {
                            // Set the value for the nextBrowse gmo item for shared queues

                            if (needsRestart_)
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "GetAMessage() : Using browse first");

                                gmo_.Options &= ~MQC.MQGMO_BROWSE_NEXT;
                                gmo_.Options |= MQC.MQGMO_BROWSE_FIRST;
                                wantNewRestartTime = true;
                                needsRestart_ = false;
                                rescanTimeMillis_ = Time.CurrentTimeMillis();
                           
                                rescanTimeMillis_ += rescanTimeInterval_;

                                // Check the rescan time amount
                                if (rescanTimeMillis_ != 0 && rescanTimeMillis_ < bailOut)
                                {
                                    // tweak wait time
                                    thisWaitTime = (int)Math.Max(rescanTimeMillis_ - Time.CurrentTimeMillis(), 0);

                                }

                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "GetAMessage() : rescanTimeMillis = " + rescanTimeMillis_ + ", rescanTimeInterval =" + rescanTimeInterval_);

                            }
                            else
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "GetAMessage() : Using browse next");

                                gmo_.Options &= ~MQC.MQGMO_BROWSE_FIRST;
                                gmo_.Options |= MQC.MQGMO_BROWSE_NEXT;
                                wantNewRestartTime = false;
                            }
                            long rightNow = Time.CurrentTimeMillis();

                            // When the rescan deadline has passed, the browse-next is done without
                            // waiting. An empty result then quickly triggers a restart from the
                            // first message.
                            if (rightNow >= rescanTimeMillis_)
                            {
                                rescanTimeUp = true;

                                // no point in waiting on this get
                                thisWaitTime = 0;

                                // no wait
                                gmo_.Options |= MQC.MQGMO_NO_WAIT;
                                gmo_.Options &= ~MQC.MQGMO_WAIT;
                            }
                            else
                            {                       // Restart time not up, so we use it to limit next wait interval
                                gmo_.Options |= MQC.MQGMO_WAIT;
                                gmo_.Options &= ~MQC.MQGMO_NO_WAIT;

                                // set the timeOutTime
                                if ((rescanTimeMillis_ - rightNow) < thisWaitTime)
                                    thisWaitTime = (int)(rescanTimeMillis_ - rightNow);
                            }
                        } // if (setForPTP_)

                        // We never actually remove messages when browsing. Instead, if the selector was applied
                        // at the broker we remove messages explicitely, otherwise we rely on the expiry of them

                        gmo_.Options &= ~MQC.MQGMO_SYNCPOINT;
                        gmo_.Options &= ~MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
                        gmo_.Options |= MQC.MQGMO_NO_SYNCPOINT;
                    } //if (useBrowse_)
                    else
                    {
                        // A destructive get starts from getOptions_. That value holds only the
                        // fail-if-quiescing flag plus the syncpoint flag set in
                        // SetSyncpointBehaviour. Browse and cursor flags are never part of it.
                        gmo_.Options = getOptions_;

                        // A timeOut of 0 only reaches this point from ReceiveAsync or from the
                        // wait-forever mapping. In both cases it becomes a no-wait get.
                        if (timeOut == 0)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "GetAMessage() : Setting no wait");

                            gmo_.Options |= MQC.MQGMO_NO_WAIT;
                            gmo_.Options &= ~MQC.MQGMO_WAIT;
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "GetAMessage() : Setting waitInterval");

                            gmo_.Options |= MQC.MQGMO_WAIT;
                            gmo_.Options &= ~MQC.MQGMO_NO_WAIT;
                        }

                        gmo_.Options &= ~MQC.MQGMO_BROWSE_NEXT;
                        // GetSyncPointOptions returns exactly one of the three syncpoint flags.
                        // This matches syncPoint_, which was set once at construction.
                        gmo_.Options |= GetSyncPointOptions();
                    }

                    // Set the wait time
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetAMessage() : Setting waitInterval for this get = " + thisWaitTime);
                    }

                    gmo_.WaitInterval = (int)thisWaitTime;

                    // From command level 700 the properties are asked for as an MQRFH2 header.
                    // IsLocalMessage and the selector read them from there.
                    if (cmdLevel >= MQC.MQCMDL_LEVEL_700)
                    {
                        gmo_.Options |= MQC.MQGMO_PROPERTIES_FORCE_MQRFH2;
                    }

                    if (setForPubSub_)
                    {
                        // On a shared subscriber queue, only messages whose correlation id matches
                        // this subscription's id are taken. Other subscribers' messages are left
                        // in place.
                        if (subscription_.SharedQueue)
                        {
                            // get message for this subscription only when in shared subscriptions mode (issue #3575)
                            receivedMessage_.CorrelationId = subscriberId_;
                            gmo_.MatchOptions |= MQC.MQMO_MATCH_CORREL_ID;
                        }
                    }
                    else if (!specialCase_)
                    {
                        gmo_.MatchOptions = MQC.MQMO_NONE;
                    }

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetAMessage() : About to MQGET. Retry #" + retryCount++);


                    try
                    {
                        //---------------------------------------
                        //  MQ Get the required message
                        //---------------------------------------

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "GetAMessage() : No spi optimisation.");

                        {
                            // The queue is reopened here if Close or an error left it closed. It
                            // is opened by name with openOptions_, on the session's queue manager.
                            if ((mqReceiveQueue_ == null) || (!mqReceiveQueue_.IsOpen))
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "GetAMessage() : Creating new mqReceiveQueue_!");
                                String qname = wmqQueue_.GetStringProperty("XMSC_DESTINATION_NAME");
                                mqReceiveQueue_ =
                                  new MQQueue(
                                    (MQQueueManager)session_.QueueManager,
                                    qname,
                                    openOptions_,
                                    session_.QueueManager.Name,
                                    "",
                                    ""
                                    );
                            }

                            if (tc.DebugEnabled && gmo_ != null)
                            {
                                Tr.Debug(tc, "GetAMessage() : About to get. thisWaitTime = " + thisWaitTime);
                                Tr.Debug(tc, "GetAMessage() : About to get. gmo_.WaitInterval = " + gmo_.WaitInterval);
                            }

                            try
                            {
                                // A version 2 descriptor is asked for first. If the queue manager
                                // answers MQRC_WRONG_MD_VERSION, the get is retried once with
                                // version 1 after the message object has been cleared.
                                receivedMessage_.Version = MQC.MQMD_VERSION_2;
                                mqReceiveQueue_.Get(receivedMessage_, gmo_);
                            }
                            catch (MQException mqex)
                            {
                                if (mqex.ReasonCode == MQC.MQRC_WRONG_MD_VERSION) 
                                {
                                    // tried to get a V2 MD with mqseries.jar <= 5.3 QMgr
                                    if (tc.DebugEnabled)
                                        Tr.Debug(tc, "GetAMessage() : Get call failed for MD version 2. Now trying MD version 1.");

                                    try
                                    {
                                        // set the MD version to 1 and retry the get
                                        receivedMessage_.ClearMessage();
                                        receivedMessage_.Version = MQC.MQMD_VERSION_1;
                                        mqReceiveQueue_.Get(receivedMessage_, gmo_);

                                        if (tc.DebugEnabled)
                                        {
                                            Tr.Debug(tc, "GetAMessage() : Get call completed for MD version 1.");
                                        }
                                    }
                                    catch (MQException mqex2)
                                    {
                                        if (tc.DebugEnabled)
                                        {
                                            Tr.Debug(tc, "GetAMessage() : Get call failed for MD version 1 with the following exception:");
                                        }

                                        if (tc.DebugEnabled)
                                        {
                                            Tr.Exception(tc, mqex2);
                                        }

                                        // rethrow
                                        throw;
                                    }
                                }
                                else
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "GetAMessage() : Get call failed for MD version 2 with the following exception:");
                                    }

                                    if (tc.DebugEnabled)
                                    {
                                       Tr.Exception(tc, mqex);
                                    }

                                    // rethrow
                                    throw;
                                }
                            }

                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "GetAMessage() : Get call completed");
                            }

                            // Under syncpoint-if-persistent only persistent messages join the unit
                            // of work. So only those make a commit necessary.
                            if (syncPoint_ == SPIP && receivedMessage_.Persistence == MQC.MQPER_PERSISTENT)
                                session_.CommitRequired = true;

                        } // spi not being used.

                        // Assume message is usable by default, unless we need to check it
                        // message is selected and then pass to app
                        bool returnMessage = true;

                        // Set values for messages read in, special cases for browse
                        if (setForPubSub_)
                        {
                            // noLocal is only honoured for pub/sub; PTPInitialise forces it to
                            // false. A message published on this same connection is dropped.
                            if (noLocal_)
                                returnMessage = !IsLocalMessage();
                        }
                        else if (useBrowse_)
                        {
                            // A browse can see a message again after a restart. IsNewPTPMessage
                            // drops those already seen in the previous generation.
                            returnMessage = IsNewPTPMessage();
                        }

                        //All messages need to undergo selection from this level
                        //  This is because if a message has arrived on the consumer's
                        //  queue before the broker scanned for new subscribers and
                        //  updated the selection string, then it would not be seen
                        //  for pubsub, and ptp messages arriving during a message scan on http
                        //  would incorrectly be deemed selected.
                        if (returnMessage)
                        {
                            // The selector is applied again here even when the broker or match
                            // options should have filtered. A message can reach the subscriber
                            // queue before the broker picks up the selector.
                            gotMessage = IsMessageSelected();

                            // if we failed selection go get somebody else
                            if (gotMessage == null)
                                returnMessage = false;
                        }

                        // If this is the case then we need to remove the message as broker can't do it for us
                        if (useBrowse_)
                        {
                            // For pub/sub a browsed message is always removed, whether selected or
                            // not, so the subscriber queue does not fill up with rejected
                            // messages. For PTP only selected messages are removed.
                            if (returnMessage || setForPubSub_)
                            {
                                // Remove those no-longer-needed messages, if browsing
                                if (!RemoveBrowsedMessage(returnMessage))
                                {
                                    // Race condition encountered - message already removed
                                    gotMessage = null;
                                }
                                // Need to reset gmo here for browse and takes.
                                
                                if (wantNewRestartTime)
                                    needsRestart_ = true;
                            }
                            else
                            {
                                // A rejected PTP message is recorded in the next generation's seen
                                // list. It is then skipped after the browse restarts.
                                if (messageId != null)
                                    nextGenSeenList_.Add(messageId, new object());

                                gotMessage = null;
                            }
                        } // if (useBrowse_) - PTP or PS doesn't matter

                        // A BackoutCount at or above the queue's threshold sends the message to
                        // poison handling instead of the application. Example: with threshold 3,
                        // the fourth delivery (BackoutCount 3) is diverted. A threshold of 0 turns
                        // this off.
                        if (backOutThreshold_ != 0 && receivedMessage_.BackoutCount >= backOutThreshold_)
                        {
                            // we have backout processing
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "GetAMessage() : backoutThreshold reached");

                            WmqMsg tmpMsg1 = new WmqMsg(receivedMessage_, this.xmsPropertyContext );
                            WmqMessage poisonMsg = tmpMsg1.CreateXMSMessage(session_);
                            HandlePoisonMessage(poisonMsg);

                            returnMessage = false;
                        }

                        // Commit the MQGET operation as required if we have a message we want
                        if (gotMessage != null)
                            CommitIfRequired(returnMessage, true);

                        // assume they don't want this message
                        if (!returnMessage)
                            gotMessage = null;

                        // For client acknowledge and transacted sessions a delivered message
                        // leaves work pending until the application acknowledges or commits.
                        switch (session_.AcknowledgeMode)
                        {
                            case AcknowledgeMode.ClientAcknowledge:
                            case AcknowledgeMode.SessionTransacted:
                                // If we got a message and didn't reject it we
                                // have to commit it (it might have already been done)
                                if (returnMessage && gotMessage != null)
                                    session_.CommitRequired = true;

                                break;
                            case AcknowledgeMode.AutoAcknowledge:
                                // If the user didn't reject this message and we returned it 
                                // we are done - the user HAS the message already!

                                break;
                        } // switch
                    } //try
                    catch (MQException mqAexcetion)
                    {
                        // MQRC_NO_MSG_AVAILABLE is the normal end of a wait or of a browse pass.
                        // It is handled in place and the loop tries again. Any other MQ error is
                        // wrapped and thrown.
                        if (mqAexcetion.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                        {
                            // We need to do a bit of tracking around this
                            // when we are browsing. If we timed out on a next then we
                            // may have run out of messages and need to start again with first
                            truncatedMessageDetected = true;

                            // A close during the wait ends the receive with null rather than
                            // getting again from a closed handle.
                            if (IsClosed || session_.IsClosed)
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "GetAMessage() : Session has been closed. Returning null.");
                                return null;
                            }

                            // Also set this to deal with possible wrap-arounds in use
                            if (Time.CurrentTimeMillis() >= rescanTimeMillis_)
                            {
                                rescanTimeUp = true;
                            }

                            // Reset the browse location indicator if the rescantime is up 
                            // or we just did a BROWSE_FIRST

                            if (wantNewRestartTime || rescanTimeUp)
                                needsRestart_ = true;

                            // Only gets that actually waited count toward the total. No-wait gets
                            // add nothing. Example: with a 12000 ms timeout, empty waits of 5000,
                            // 5000 and 2000 reach 12000 and the loop returns null.
                            if ((gmo_.Options & MQC.MQGMO_WAIT) == MQC.MQGMO_WAIT)
                                totalTimeWaited += thisWaitTime;

                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "GetAMessage() : Used " + totalTimeWaited + " of " + timeOut + " ms");

                            if ((timeOut != -1) && (totalTimeWaited >= timeOut))
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "GetAMessage() : totalTimeWaited >= timeOut. Bailing out.");

                                return null;
                            }

                            // The seen lists rotate when a browse pass ends. Ids seen in this pass
                            // become the ones to skip in the next pass, and older ids are
                            // forgotten. The new list starts with room for at least 10 entries.
                            if (useBrowse_)
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "GetAMessage() : Requesting restart");

                                needsRestart_ = true;
                                prevGenSeenList_ = nextGenSeenList_;
                                int size = prevGenSeenList_.Count;

                                if (size < 10)
                                    size = 10;

                                nextGenSeenList_ = new Hashtable(size);
                            } // if (useBrowse_)
                        } // no msg avail
                        else
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "GetAMessage() : MQException thrown while getting message:");
                            }

                            if (tc.EntryEnabled) Tr.Exit(tc, "GetAMessage()");
                            ThrowGenericException(
                                typeof(IllegalStateException),
                                null,
                                mqAexcetion,
                                this,
                                tc,
                                null
                                );
                        }
                    }// catches
                } while ((gotMessage == null) && running);

                // Reached with null when the consumer was stopped before a message was selected.
                return gotMessage;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetAMessage()");
            }
        } // GetAMessage Method
        #endregion

        #region ReceiveAsync Method (called by session)
        /// <summary>
        /// ReceiveAsync
        /// </summary>
        /// <returns>true if a message was received</returns>
        /// <param name="timeout"></param>
        internal bool ReceiveAsync(long timeout)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveAsync()");
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReceiveAsync() : timeout = " + timeout);

            bool gotAMessage = false;

            try
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ReceiveAsync() : Performing initial validity checks");
                }

                //Is this a valid consumer
                CheckConsumerValidity();

                // ReceiveAsync is only valid with a listener registered. The listener is read
                // again after the get, because it may have been removed in the meantime.
                if (MessageListener == null)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ReceiveAsync() : No registered MessageListener. Throwing new Exception.");
                    }
                    // no message listener registered on this consumer so we give up
                    if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveAsync via Exception");
                    ThrowNoMsgListener();
                }

                // Check the queue reference in case someone forgot to give one to us

                if (mqReceiveQueue_ == null)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ReceiveAsync() : MQ Queue reference is null. Throwing new Exception.");
                    }

                    throw XMSErrUtils.NewException(
                            typeof(XMSException),
                            "NULL_ASYNC_QUEUE_CWSMQ0119",
                            null,
                            null,
                            this,
                            tc,
                            null);
                }

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ReceiveAsync() : Validity checks passed");
                }

                // Do not process if the session is stopped

                if (session_.State != WmqSessionState.Started)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ReceiveAsync() : Session is not started returning immediately");
                    }

                    return false;
                }

                WmqMessage thisMsg = GetAMessage(timeout);

                if (thisMsg != null)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ReceiveAsync() : Entering async delivery block");
                    }

                    // Check again that any messageListener has not been deregistered
                    // between picking up the reference to it, and this call to onMessage event
                    if (this.MessageListener != null)
                    {

                        // [307324] changed the callback to be set to redeliver
                        // only for acknack mode
                        bool redeliverNeeded = true;
                        int attempts = 0;

                        // In auto and dups-ok modes, a listener that throws gets the same message
                        // again, up to maxAsyncAttempts_ times in all. That limit is 5, or the
                        // queue's backout threshold when that is not 0. After the last failed
                        // attempt, or after the first failure in other modes, the message goes to
                        // PutBackMsg.
                        while (redeliverNeeded)
                        {
                            try
                            {
                                redeliverNeeded = false;

                                ++attempts;

                                // Give the WmqMessage object to the message listener callback
                                this.MessageListener.OnMessage(thisMsg);
                            }
                            catch (Exception listenerException)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Exception thrown from MessageListener.onMessage()");
                                    Tr.Exception(tc, listenerException);
                                }

                                // [307324]
                                if (
                                    (ackMode_ == AcknowledgeMode.AutoAcknowledge) ||
                                    (ackMode_ == AcknowledgeMode.DupsOkAcknowledge)
                                   )
                                {
                                    if (attempts < maxAsyncAttempts_)
                                    {
                                        if (tc.DebugEnabled)
                                        {
                                            Tr.Debug(
                                                tc,
                                                "We will attempt to redeliver this message"
                                                );
                                        }

                                        redeliverNeeded = true;
                                        // Later deliveries of the same message are marked as
                                        // redelivered to the listener.
                                        thisMsg.JMSRedelivered = true;
                                        continue;
                                    }
                                }

                                // receivedMessage_ still holds the last MQGET result, so the
                                // message put back is the one that was just delivered.
                                PutBackMsg(receivedMessage_);
                            }
                        }
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ReceiveAsync() : MessageListener has been deregistered before we could pass it the message");
                        }

                        // The listener went away after the get. The message is put back before the
                        // error is raised, so it is not lost in auto and dups-ok modes.
                        PutBackMsg(receivedMessage_);
                        ThrowNoMsgListener();
                    }

                    // false marks this call as coming from the delivery path. The ack-mode rules
                    // then apply instead of the deferral used inside GetAMessage.
                    CommitIfRequired(true, false /*called from GetAMessage*/);
                    gotAMessage = true;
                }

                return gotAMessage;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveAsync()");
            }
        } // ReceiveAsync
        #endregion

        #region PutBackMsg
        private void PutBackMsg(MQMessage Msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PutBackMsg", Msg);

            // A message is only put back when the get is not in a unit of work that a backout
            // would undo. That is auto or dups-ok on a non-transacted session; other modes do
            // nothing here.
            if (!session_.Transacted &&
                (ackMode_ == AcknowledgeMode.AutoAcknowledge ||
                ackMode_ == AcknowledgeMode.DupsOkAcknowledge)
               )
            {
                int openOptions = (MQC.MQOO_OUTPUT | MQC.MQOO_PASS_ALL_CONTEXT | MQC.MQOO_FAIL_IF_QUIESCING);

                MQQueue requeueDestination = null;

                try
                {
                    requeueDestination = session_.QueueManager.AccessQueue(mqReceiveQueue_.Name, openOptions, session_.QueueManager.Name, null, null);
                    // put the message on that queue
                    MQPutMessageOptions pmo = new MQPutMessageOptions();
                    pmo.Options = MQC.MQPMO_PASS_ALL_CONTEXT;
                    // Passing the receive queue's context keeps the original identity and origin
                    // fields on the re-put message.
                    pmo.ContextReference = mqReceiveQueue_;

                    requeueDestination.Put(Msg, pmo);
                }
                catch (MQException mqe)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Exception(tc, mqe);
                    }
                    // A failed put-back is logged and ignored. The finally block still closes the
                    // queue it opened.
                    return; // carry on regardless
                }
                finally
                {
                    if (requeueDestination != null)
                        requeueDestination.Close();

                    if (tc.EntryEnabled) Tr.Exit(tc, "PutBackMsg");
                }
            }
        } // PutBackMsg
        #endregion

        #region IsLocalMessage Method
        //-----------------------------------------------------
        // IsLocalMessage
        // 
        // Returns whether or not this message was sent by a
        // subscriber on the same connection. This can only occur
        // for pubsub messages.
        // This method is the oppposite of IsMessageForMe in Wmq XMS C++
        //-----------------------------------------------------
        private bool IsLocalMessage()
        {
            bool localMessage = false;

            if (tc.EntryEnabled) Tr.Entry(tc, "IsLocalMessage()");

            try
            {
                // Read the format of the message to see if we are dealing with an old 
                // message format such as RFH1, or the most up to date format (RFH2).
                ulong format = 0;

                // The 8-byte MQMD format name is folded big-endian into one 64-bit value. The
                // comparisons below then match each header name as a single number in either ASCII
                // or EBCDIC.
                for (int i = 0; i < 8; i++)
                {
                    format = format << 8;
                    ulong byteVal = receivedMessage_.Format[i];
                    if (byteVal < 0)
                    {
                        byteVal = byteVal + 256;
                    }
                    format = format + byteVal;
                }

                // Get the unique connection id
                String connIdString = null;

                // format is set to MQHRF in ASCII or EBCDIC
                if (format == 0x4D51485246202020 || format == 0xD4D8C8D9C6404040)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsLocalMessage() : Received message has RFH1 header");

                    try
                    {
                        RFH msgRFH = new RFH(receivedMessage_);

                        if (msgRFH != null)
                        {
                            connIdString = msgRFH.GetValue("UNIQUE_CONNECTION_ID");
                        }
                    }
                    catch (Exception)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "IsLocalMessage() : Couldn't create an RFH from the incoming message");
                    }
                }
                else if (format == 0x4D51485246322020 || format == 0xD4D8C8D9C6F24040)
                {// format is set to MQHRF2 in ASCII or EBCDIC
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsLocalMessage() : Received message has RFH2 header");
                    int msgSize = 0;
                    // The reads below follow the MQRFH2 layout from its start. StrucLength is at
                    // offset 8 and the flags at offset 32. A 4-byte field follows, and the
                    // name/value data begins at offset 40.
                    receivedMessage_.SkipBytes(8); // StrucId + Version
                    Int32 MQStrucLength = receivedMessage_.ReadInt();

                    receivedMessage_.SkipBytes(20); // Rest of SID + iEncoding + iCodedCharSetId + Format Name

                    Int32 MQFlags = receivedMessage_.ReadInt(); // Flags
                    receivedMessage_.SkipBytes(4); // NameValueCCSID

                    // Everything past the first 40 bytes is read as name/value data. Example: a
                    // StrucLength of 200 gives 160 bytes.
                    msgSize = MQStrucLength - 40; // 32 bytes for header. 4 for length of var length string. 4 for NameValueCCSID

                    byte[] buffer3 = new byte[msgSize];
                    buffer3 = receivedMessage_.ReadBytes(msgSize);

                    // But value is UTF8 encoded                
                    string nameValueString = Encoding.UTF8.GetString(buffer3);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsLocalMessage() : nameValueString is " + nameValueString);

                    // 22 is the length of the opening tag, so connIdStart points just past it. If
                    // the tag is missing, IndexOf returns -1, the start becomes 21, and the >= 22
                    // check rejects it.
                    int connIdStart = nameValueString.IndexOf("<UNIQUE_CONNECTION_ID>") + 22;
                    int connIdEnd = nameValueString.IndexOf("</UNIQUE_CONNECTION_ID>");
                    if (connIdStart >= 22 && connIdEnd >= connIdStart)
                        connIdString = nameValueString.Substring(connIdStart, connIdEnd - connIdStart);
                }
                else ThrowWrongMsgFormat(new Object[] { "IsLocalMessage" });

            if (connIdString == null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "IsLocalMessage() : No UNIQUE_CONNECTION_ID in message");
            }
            else
            {
                    // An RFH1 header holds the connection id as hex of its UTF-8 bytes, while an
                    // RFH2 header holds it as plain text. So the two header types are compared
                    // differently.
                    if ((format == 0x4D51485246202020 || format == 0xD4D8C8D9C6404040) &&
                        connIdString.Equals(
                          WmqV6XMSUtil.BytesToHex(
                              Encoding.UTF8.GetBytes(session_.Connection.ConnectionID)
                              )))
                    {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc,
                                  "IsLocalMessage() : RFH1 ID's match (" +
                                    connIdString +
                                    "), therefore the message is local!"
                                  );
                                Tr.Debug(tc, "Message will be discarded. Setting retry = true");
                            }

                            // Connection IDs match
                            localMessage = true;
                    }
                    else if ((format == 0x4D51485246322020 || format == 0xD4D8C8D9C6F24040) &&
                        connIdString.Equals(session_.Connection.ConnectionID))
                    {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc,
                                  "IsLocalMessage() : RFH2 ID's match (" +
                                    connIdString +
                                    "), therefore the message is local!"
                                  );
                                Tr.Debug(tc, "Message will be discarded. Setting retry = true");
                            }

                            // Connection IDs match, this message is local
                            localMessage = true;
                    }
                    else
                    {
                        if (tc.DebugEnabled && session_ != null)
                        {
                            Tr.Debug(tc,
                            "IsLocalMessage() : IDs don't match. Incoming=" +
                              connIdString + ", Connection=" +
                              session_.Connection.ConnectionID
                              );
                            Tr.Debug(tc, "Message is non-local, therefore valid");
                        }

                        localMessage = false;
                    }
                } // rfh body RFH2

                // The message read position goes back to the start so that building the message
                // later reads the headers from the beginning.
                receivedMessage_.Seek(0);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "IsLocalMessage() : returning " + localMessage);

                return localMessage;
            }
            catch (MQException mqe)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, mqe);
                    Tr.Debug(tc, "IsLocalMessage() : Leaving via MQException");
                }
                throw;  // Shove it up the stack
            }
            catch (Exception ex)
            {
                // Any error other than an MQ one while parsing the header is reported as a wrong
                // message format.
                throw TraceWrongMsgFormat(new Object[] { "IsLocalMessage" }, ex);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "IsLocalMessage()");
            }
        } // IsLocalMessage
        #endregion

        #region IsMessageSelected Method
        private WmqMessage IsMessageSelected()
        {
            try
            {

                WmqMsg msg = null;
                WmqMessage xmsMsg = null;
                // We need to work on only one buffer for things to work.

                if (tc.EntryEnabled) Tr.Entry(tc, "IsMessageSelected()");

                try
                {
                    msg = new WmqMsg(receivedMessage_, this.xmsPropertyContext );

                    // The messageBody destination property set to 1 makes every message a bytes
                    // message, whatever its format.
                    if (needMqMessageBody)
                    {
                        xmsMsg = msg.CreateXMSBytesMessage(session_);
                    }
                    else
                    {
                        xmsMsg = msg.CreateXMSMessage(session_);
                    }

                    WmqMarshalUtils.SetMQMDPropsFromHeader(destination_, xmsMsg, msg.mqMessage);
                }
                catch (Exception mex)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "IsMessageSelected() : Exception thrown creating XMSMessage:" + mex);
                        Tr.Exception(tc, mex);
                    }
                    throw;
                }

                // In the case of PubSub or a PTP browse, we are now in a position
                // to perform the MessageSelection we checked earlier on
                // will then return WmqMessage

                bool messageSuitable = true;

                // The local selector only runs for PTP browse mode and for pub/sub when
                // selectorSet_ is true. In every other case the message is accepted as it stands.
                if ((setForPTP_ && useBrowse_) ||
                    (setForPubSub_ && selectorSet_))
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsMessageSelected() : About to check selector");

                    messageSuitable = selector_.IsSelected(xmsMsg);
                }
                else
                {
                   // We got the message - Now just return it
                   if (tc.DebugEnabled)
                       Tr.Debug(tc, "IsMessageSelected(): Just returning WmqMessage");
                    return xmsMsg;
                }

                if (messageSuitable)
                {
                    // We got the message - Now just return it

                    if (tc.DebugEnabled) Tr.Debug(tc, "IsMessageSelected() : messageSuitable is true, returning WmqMessage");
                    return xmsMsg;
                }
                else
                {
                    // message was not selected - return null
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsMessageSelected() : messageSuitable is false, returning null");
                    return null;
                }

            }
            catch (Exception ex)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "IsMessageSelected() : Leaving via Exception :" + ex);

                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "IsMessageSelected()");
            }
        } // IsMessageSelected
        #endregion

        #region CommitIfRequired
        //---------------------------------------------------------------
        // Commits after a successful 'receive' get
        // Called by either Receive() or ReceiveAsync().
        //---------------------------------------------------------------
        private void CommitIfRequired(bool messageWanted, bool calledFromGetAMessage)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CommitIfRequired()");

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CommitIfRequired() : Message is" + (messageWanted ? " " : " not ") + "wanted");

                if (tc.DebugEnabled) Tr.Debug(tc, "CommitIfRequired() : Session.acknowledgeMode = " + ackMode_);

            // Inside GetAMessage on an asynchronous consumer, nothing is committed here. Only
            // CommitRequired is set. Pub/sub always marks its get for commit so the subscriber
            // stream moves on. PTP marks only wanted messages and clears the flag for rejected
            // ones.
            if ((session_.IsAsynchronous || MessageListener != null ) && calledFromGetAMessage )
                {
                    // This means we're a MDB or something and we'll let the session, on the
                    // completion of message delivery/acknowledgement, decide to do the work
                    // to commit the message we've received
                    if (setForPubSub_)
                    {
                        // For pubsub we _always_ commit, so we can get on with the next message in the stream.
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "We are in PubSub async delivery mode");
                        session_.CommitRequired = true;
                    }
                    else if (setForPTP_)
                    {
                        // For ptp we never commit for browse or rejected messages, but for
                        // wanted messages we defer the decision to commit to the MessageListener's
                        // event handler
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "We are in PTP async delivery mode");
                        if (messageWanted)
                            session_.CommitRequired = true;
                        else
                            session_.CommitRequired = false;     // Just rolls off the stack
                    }

                    return;
                }

                switch (ackMode_)
                {
                    // In auto and dups-ok modes the get is committed straight away, but only if it
                    // was under syncpoint. Under syncpoint-if-persistent that means only
                    // persistent messages; under NO_SYNCPOINT there is nothing to commit.
                    case AcknowledgeMode.AutoAcknowledge:
                    case AcknowledgeMode.DupsOkAcknowledge:
                        // If we weren't syncpointing we removed this message so we're done
                        if (syncPoint_ == SPIP)
                        {                                                   // Check for persistence of message 0 non-pers 1 pers
                            if (receivedMessage_.Persistence == MQC.MQPER_PERSISTENT)
                            {
                                session_._AcknowledgeInternal();
                            }
                        }
                        else if (syncPoint_ == SYNCPOINT)
                        {
                            session_._AcknowledgeInternal();
                        }

                        //Kill any leftover commit requirements
                        session_.CommitRequired = false;
                        break;

                    case AcknowledgeMode.ClientAcknowledge:
                    case AcknowledgeMode.SessionTransacted:
                        // A rejected message with no other pending work is committed at once so it
                        // does not stay locked in the unit of work. Anything else is left for the
                        // application's commit or acknowledge.
                        if (!messageWanted && !session_.CommitRequired)
                        {
                            if (this.Transacted || (ackMode_ == AcknowledgeMode.SessionTransacted))
                            {
                                session_.Commit(false);
                            }
                            else
                            {
                                // Just commit
                                session_._AcknowledgeInternal();
                            }
                            session_.CommitRequired = false;
                        }
                        else
                        {
                            // will be committed at a later time
                            session_.CommitRequired = true;
                        }

                        break;

                    default:
                        //----------------------------------------------------------
                        // Log an exception. We should never get here
                        //----------------------------------------------------------

                        //This means an internal error
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "CommitIfRequired() : Unknown acknowledge mode. Value = " + ackMode_);
                        throw XMSErrUtils.NewException(
                            typeof(XMSException),
                            "INVALID_ACKNOWLEDGE_MODE_CWSMQ0230",
                            new Object[] { "CommitIfRequired()" },
                            null,
                            this,
                            tc,
                            null);
                }
            }
            catch (Exception ex)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, ex);
                throw; // Shove it up the stack delicately
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CommitIfRequired()");
            }
        }// CommitIfRequired()
        #endregion


        #region private void IsNewPTPMessage()
        //--------------------------------------------------
        // When we're in the mode for doing shared queue browses we have
        // to be a little sneaky, so we don't keep returning stuff we've already seen
        // when another consumer goes sucks up rogue messages
        private bool IsNewPTPMessage()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "IsNewPTPMessage()");

                // Message ids are turned into strings only to serve as hashtable keys. The same
                // conversion must be used on both sides of the lookup.
                string messageId =
                    Encoding.UTF8.GetString(receivedMessage_.MessageId);

                // A message seen in the previous pass is skipped once and carried into the current
                // pass's list. It keeps being skipped across restarts while it stays on the queue.
                // The second check keeps Add from throwing on a duplicate key.
                if ((messageId != null && prevGenSeenList_.ContainsKey(messageId)) &&
                    !(nextGenSeenList_.ContainsKey(messageId)))
                {
                    // We've seen it - don't return it
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsNewPTPMessage() : Message found in seen list. Skipping.");
                    nextGenSeenList_.Add(messageId, new object());
                    return false;
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsNewPTPMessage() : returning true");
                    return true;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "IsNewPTPMessage()");
            }
        }// IsNewPTPMessage
        #endregion

        #region private void SetupBackoutDLQ()
        private void SetupBackoutDLQ()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetupBackoutDLQ()");
            // The queue handle is taken from the open receive queue. It is only replaced when that
            // queue is an alias and its base queue has to be asked instead.
            MQQueue queue = mqReceiveQueue_;
            MQQueue targetQueue = null;

            try
            {
                int openQOptions = MQC.MQOO_INQUIRE | MQC.MQOO_INPUT_SHARED;

                if (queue.QueueType == MQC.MQQT_ALIAS)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "SetupBackoutDLQ() : Queue " + inquireQueue + "is an ALIAS queue.");

                    //First, we have to resolve the target queue name from the alias
                    int[] select1 = { MQC.MQCA_BASE_Q_NAME };
                    // MQ object names are 48 bytes, blank-padded, hence the fixed buffers and the
                    // Trim.
                    byte[] values1 = new byte[48];

                    queue.Inquire(select1, new int[0], values1);
                    String nameFromQueue = Encoding.UTF8.GetString(values1, 0,48);

                    targetQueue = session_.QueueManager.AccessQueue(nameFromQueue, openQOptions, session_.QueueManager.Name, null, null);
                    queue = targetQueue;
                }

                //Now area ready to deal with the resolved (and found) queue
                int[] select2 = { MQC.MQCA_BACKOUT_REQ_Q_NAME };
                byte[] values2 = new byte[48];
                queue.Inquire(select2, new int[0], values2);
                String backOutQueue = (Encoding.UTF8.GetString(values2, 0, 48)).Trim();

                int[] select3 = { MQC.MQIA_BACKOUT_THRESHOLD, MQC.MQIA_Q_TYPE };
                int[] values3 = new int[2];
                queue.Inquire(select3, values3, null);

                // A threshold of 0 means no backout processing. GetAMessage and
                // ShouldMessageBeRequeued then never treat a message as poison.
                int backOutThreshold = values3[0];
                backOutThreshold_ = backOutThreshold;
                queueType_ = values3[1];

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetupBackoutDLQ() : Returned from inquire, threshold = " + backOutThreshold + ", borq = '" + backOutQueue + "'");
            
                //180100: Check that backout threshold is not undefined 
                if (backOutThreshold != 0)
                {
                       // The async redelivery limit follows the backout threshold, so a listener
                       // is not retried more often than the queue allows.
                       maxAsyncAttempts_ = backOutThreshold;
                }


                // Use the backout queue if defined, otherwise the queue manager's DLQ
                if (backOutQueue.Length != 0)
                {
                    backoutRetryQueue_ = backOutQueue.Trim();
                }
                else
                {
                    backoutRetryQueue_ = session_.DeadLetterQueue.Trim();
                }
            }
            catch (MQException mqe)
            {
                // If the queue cannot be inquired because it is in use, a threshold of 20 is
                // assumed so poison handling still takes effect. Other errors leave the threshold
                // at its previous value.
                if (mqe.ReasonCode == MQC.MQRC_OBJECT_IN_USE)
                {
                    backOutThreshold_ = 20;

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "SetupBackoutDLQ() : Cannot inquire backout threshold, hence defaulting value to " + backOutThreshold_);
                        Tr.Exception(tc, mqe);
                    }
                }
                else if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SetupBackoutDLQ() : Cannout inquire BOQNAME and BOTHRESH");
                    Tr.Exception(tc, mqe);
                }

            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SetupBackoutDLQ() : Error setting up BOQ and DLQ");
                    Tr.Exception(tc, e);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetupBackoutDLQ()");

                // Only the base queue opened here is closed. The receive queue stays open.
                if ( (targetQueue != null) && (targetQueue.IsOpen) )
                {
                    targetQueue.Close();
                    queue = null;
                }
            }
        } // SetupBackoutDLQ()
        #endregion

        #region private void BackoutRequeue()
        private void BackoutRequeue(MQMessage msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "BackoutRequeue()");

            MQQueue requeueDestination = null;

            try
            {
                // With no requeue queue known, this throws. The caller then falls back to discard
                // or dead-letter.
                if ((backoutRetryQueue_ == null) || (backoutRetryQueue_.Length == 0))
                    ThrowNoBackoutq(new Object[] { "BackoutRequeue" });

                backoutRetryQueue_ = (backoutRetryQueue_.Trim());

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "BackoutRequeue() : BORQ = <" + backoutRetryQueue_ + ">");
                }

                // We need the special processing for PTP and PS cases
                // What other reasons could we be exiting out of the below for?
                // We should maybe assume ReasonCode == MQGMO_DEFAULT_CONTEXT in that case.
                try
                {
                    // 211105: fixing open options for changed optimistic publication rules
                    int clOptions = (MQC.MQOO_OUTPUT | MQC.MQOO_PASS_ALL_CONTEXT | MQC.MQOO_FAIL_IF_QUIESCING);
                    requeueDestination = session_.QueueManager.AccessQueue(backoutRetryQueue_, clOptions, session_.ResolvedQmName, null, null);

                    MQPutMessageOptions pmo = new MQPutMessageOptions();
                    // The put is under syncpoint and passes the receive queue's context. It
                    // becomes part of the same unit of work as the get.
                    pmo.Options = MQC.MQPMO_SYNCPOINT;
                    pmo.Options |= MQC.MQPMO_PASS_ALL_CONTEXT;
                    pmo.ContextReference = mqReceiveQueue_;
                    requeueDestination.Put(msg, pmo);

                    // If we're in an  Ack mode we don't commit message requeue
                    // as we're relying on our backoutthreshold to stop us looping
                    if (Transacted || (ackMode_ == AcknowledgeMode.ClientAcknowledge))
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "BackoutRequeue() : Unable to commit requeued message as session is transacted or Client Ack");
                    }
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "BackoutRequeue() : Commiting requeued message");
                        session_.QueueManager.Commit();
                    }
                } // try
                catch (MQException mqe)
                {
                    // Deal with the message going away between receive and put
                    if (mqe.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "BackoutRequeue() : Message to requeue has disappeared! Continue as normal");
                    }
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "BackoutRequeue() : Unable to requeue message");
                    }
                    // Any MQ failure on the requeue surfaces as a send failure naming the target
                    // queue. The finally block still closes the queue.
                    ThrowSendFailed(new Object[] { requeueDestination != null ? requeueDestination.Name : backoutRetryQueue_ }, mqe);
                } // catch

                return;
            } // try
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw;     // Shove it up the stack delicately
            }
            finally
            {
                try
                {
                    if (requeueDestination != null) requeueDestination.Close();
                }
                catch (MQException)
                {
                    // ignore
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "BackoutRequeue()");
            }
        }//void BackoutRequeue()
        #endregion

        #region private void RemoveBrowsedMessage()
        // removes any no-longer-needed browsed messages . Only applies when running in useBrowse_ == true mode.
        private bool RemoveBrowsedMessage(bool messageSuitable)
        {
            try
            {
                bool result = true;
                if (tc.EntryEnabled) Tr.Entry(tc, "RemoveBrowsedMessage()");

                // The caller's browse options are saved here and restored in the finally block.
                // The next browse-next then continues from the same cursor.
                int orig_gmo_opts = gmo_.Options;

                // Set the options to use for the get to actually remove the message
                // This must get around any race conditions with messages going away
                // under our feet

                // Actually, the three bits here are all mutually exclusive
                if (messageSuitable)
                    gmo_.Options = acceptOptions_;
                else
                    gmo_.Options = deleteOptions_;

                try
                {

                    // get the truncated message - no need for payload
                    mqReceiveQueue_.Get(new MQMessage(), gmo_, 1);

                    // Yippee! We removed our message. Now we can finally be truly happy.
                    result = true;
                }
                catch (MQException mqex)
                {
                    if (mqex.CompletionCode == MQC.MQCC_WARNING && mqex.ReasonCode == MQC.MQRC_TRUNCATED_MSG_ACCEPTED)
                    {
                        // This is the normal and expected return code after successful truncated GET
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "RemoveBrowsedMessage() : Accepted truncated message. Expected result");
                        result = true;
                    }

                    else if (mqex.ReasonCode == MQC.MQRC_NO_MSG_UNDER_CURSOR)
                    {
                        // Message has been removed by another competing consumer - nothing to do here!
                        result = false;
                        
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "RemoveBrowsedMessage() : Couldn't dequeue message - message expired or competing consumers?");
                    }
                    else if (mqex.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                    {
                        // [313955] it could be removed by the expiry
                        result = false;
                        
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "RemoveBrowsedMessage() : Couldn't dequeue message - message expired or competing consumers?");
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "RemoveBrowsedMessage() : Caught Exception thrown from Get()");
                        
                        // Can't really do much more than leave
                        ThrowGenericException(
                            typeof(IllegalStateException), 
                            new object[] { mqex, "WmqV6MessageConsumer.RemoveBrowsedMessage" }, 
                            null, 
                            mqex,
                            tc, 
                            null);
                    }
                }
                finally
                {
                    // restore the orig. Gmo options
                    gmo_.Options = orig_gmo_opts;
                }

                return result;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "RemoveBrowsedMessage() : Leaving via Exception:" + e);
                
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveBrowsedMessage()");
            }
        } // RemoveBrowsedMessage()
        #endregion

        #region private void RemoveBadMessage()
        private void RemoveBadMessage(MQMessage msg, int reason)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveBadMessage()");

            try
            {
                // All the work is being done by discard or deadletter
                if ((msg.Report & MQC.MQRO_DISCARD_MSG) == MQC.MQRO_DISCARD_MSG)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "RemoveBadMessage() : Discarding message as per MQMD.Report");

                    Discard(msg, reason);

                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "RemoveBadMessage() : Dead-lettering message as per MQMD.Report");

                    DeadLetter(msg, reason);
                }
                return;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                throw; // Shove it up the stack delicately
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveBadMessage()");
            }
        } // RemoveBadMessage()
        #endregion

        #region private void Discard()
        private void Discard(MQMessage msgRef, int reason)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Discard()");

            WmqMsg msgWrapper = new WmqMsg(msgRef, this.xmsPropertyContext );
            MQMessage msg2 = null;

            try
            {
                // We support report to either queue or file so we just want to check for exception reports

                if ((msgWrapper.mqMessage.Report & MQC.MQRO_EXCEPTION_WITH_FULL_DATA) != 0)
                {
                    msg2 = GenerateReport(msgWrapper, reason);

                    // Now put it where we want it

                    String replyToQName = msgWrapper.mqMessage.ReplyToQueueName.Trim();
                    String replyToQMgr = msgWrapper.mqMessage.ReplyToQueueManagerName.Trim();

                    try
                    {
                        int clOptions = (MQC.MQOO_OUTPUT | MQC.MQOO_PASS_ALL_CONTEXT | MQC.MQOO_FAIL_IF_QUIESCING);

                        MQQueue MQReplyQueue =
                            session_.QueueManager.AccessQueue(replyToQName, clOptions, replyToQMgr, null, null);
                        MQPutMessageOptions pmo = new MQPutMessageOptions();
                        // The report goes to the sender's reply-to queue under syncpoint, with the
                        // receive queue's context.
                        pmo.Options = (MQC.MQPMO_SYNCPOINT | MQC.MQPMO_PASS_ALL_CONTEXT);
                        pmo.ContextReference = mqReceiveQueue_;
                        MQReplyQueue.Put(msg2, pmo);
                        MQReplyQueue.Close();
                    }
                    catch (MQException mqe)
                    {
                        // The message cannot be sent to its expire queue, but the original message cannot be 
                        // allowed to exist on its actual queue any more if we are discarding it
                        // We'll try sending it to the DLQ and our application code will see it under an alias
                        // if nothing strange gets passed on the DLQ. After all, _why_ would it refuse to be expired
                        // and not get sent down the DLQ?
                        //--------------------------------------------
                        // Store the original Reply-to-Q & Qmgr first so we can substitute
                        // it into the XQH
                        //--------------------------------------------

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Discard() : Could not put report message to replyToQ");
                            Tr.Exception(tc, mqe);
                            Tr.Debug(tc, "Discard() : Attempting to put to DLQ instead");
                        }

                        if (session_.DeadLetterQueue == null)
                        {
                            session_.DeadLetterQueue = session_.DeadLetterQueue;
                        }

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Discard() : DLQ = <" + session_.DeadLetterQueue + ">");
                        }

                        // Check that noone set this to empty string
                        if ((session_.DeadLetterQueue == null) || (session_.DeadLetterQueue.Length == 0))
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Discard() : Unable to find DLQ name - is one defined?");
                            ThrowDlqFailed(new Object[] { "Discard" }, null);
                        }

                        // we could not send to the reply-to queue
                        // send it to the DLQ instead, with an XQH build with
                        // destQ=RetoTo queue DestMgr=RetoTo mgr

                        DLH dlh = new DLH();

                        // NB values are only available if the cast to MQException above succeeded.
                        dlh.Reason = mqe.ReasonCode;
                        dlh.DestQName = replyToQName;
                        dlh.DestQMgrName = replyToQMgr;
                        dlh.PutApplType = MQC.MQAT_WINDOWS_NT;
                        dlh.PutApplName = "Message Service Client .NET ";

                        //---------------------------------------------
                        // Convert dates, times to YYYYMMDD and HHMMSSTH as appropriate
                        //--------------------------------------------
                        String dString = "00000000" +
                          (DateTime.Today.Year * 10000 +
                           DateTime.Today.Month * 100 +
                           DateTime.Today.Day);
                        dString = dString.Substring(dString.Length - 8);
                        dlh.PutDate = dString;

                        // The time fields are summed as hour*1000000 + minute*10000 + second*100 +
                        // millisecond, zero-padded, with the last 8 digits kept. Example: 09:05:07
                        // with 0 ms gives 9050700, which becomes "09050700".
                        String tString = "00000000" +
                          (DateTime.Now.Hour * 1000000 +
                           DateTime.Now.Minute * 10000 +
                           DateTime.Now.Second * 100 +
                           DateTime.Now.Millisecond
                           );

                        tString = tString.Substring(tString.Length - 8);

                        dlh.PutTime = tString;

                        dlh.Write(msg2); // done with the message

                        int dlqOptions = (MQC.MQOO_OUTPUT | MQC.MQOO_PASS_ALL_CONTEXT | MQC.MQOO_FAIL_IF_QUIESCING);
                        MQQueue dlq = session_.QueueManager.AccessQueue(session_.DeadLetterQueue, dlqOptions, session_.ResolvedQmName, null, null);
                        MQPutMessageOptions dlqPmo = new MQPutMessageOptions();
                        dlqPmo.Options = (MQC.MQPMO_SYNCPOINT | MQC.MQPMO_PASS_ALL_CONTEXT);
                        dlqPmo.ContextReference = mqReceiveQueue_;
                        dlq.Put(msg2, dlqPmo);
                        dlq.Close();
                    } // report message couldn't be sent to reply to queue
                }
            }
            catch (MQException mqe)
            {
                if (tc.EntryEnabled)
                    Tr.Exception(tc, mqe);

                if (mqe.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    // Message has been removed by another rogue consumer.
                    // We don't care - just continue as normal
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Discard() : Message to discard has disappeared! Continue as normal");
                }
                else
                    if (msgWrapper != null && msgWrapper.mqMessage.Persistence == MQC.MQPER_NOT_PERSISTENT)
                    {
                        // Progress through to the commit at the bottom of the method
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Discard() : Could not send report message, but message isnon-persistent - so subsume the error");

                    }
                    else
                    {
                        // We're probably trying to report a fault on something its possible to report a fault on.
                        // BAD JUJU - backout the JMS message
                        try
                        {
                            // Where this class owns the unit of work (not transacted and not
                            // client acknowledge), the get and any partial puts are backed out
                            // before the error is raised. The message then stays on its queue.
                            if (Transacted || (ackMode_ == AcknowledgeMode.ClientAcknowledge))
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "Discard() : Unable to backout the message as session is transacted or Client Ack");
                            }
                            else
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "Discard() : Backing out the message");

                                // no point in throwing this one - we're already in a error path
                                session_.QueueManager.Backout();
                            }
                        }
                        catch (MQException)
                        {
                            // do nothing....
                        }

                        ThrowGenericException(new object[] { }, mqe, null, null, "XMS_WMQ_205");
                    } // reasonCode != MQRC_NO_MSG_AVAILABLE
            } // message reporting catch
            catch (Exception ex)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, ex);
                {
                    // A persistent message is backed out and the error rethrown. A non-persistent
                    // one falls through to the commit below.
                    if (msgWrapper != null && msgWrapper.mqMessage.Persistence == MQC.MQPER_NOT_PERSISTENT)
                    {
                        // commit - in case we got as far as putting to our DLQ - but subsume the error
                        // we'll just ignore any error they throw us.
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Discard() : Message is non-persistent so ignoring error");
                    }
                    else
                    {
                        // We're probably trying to report a fault on something its possible to report a fault on.
                        // BAD JUJU - backout the JMS message
                        try
                        {
                            if (Transacted || (ackMode_ == AcknowledgeMode.ClientAcknowledge))
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "Discard() : Unable to backout the message as session is transacted or Client Ack");
                            }
                            else
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "Discard() : Backing out the message");

                                // no point in throwing this one - we're already in a error path
                                session_.QueueManager.Backout();
                            }
                        }
                        catch (MQException)
                        {
                            // do nothing....
                        }
                        throw;
                    }
                }
            }

            try
            {
                // Since all we want to do is ack the message there is no need
                // to commit - just let it roll off the stack and get
                // out of the way

                if (Transacted || (ackMode_ == AcknowledgeMode.ClientAcknowledge))
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Discard() : Unable to commit the report message as session is transacted or Client Ack");
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Discard() : Commiting the report message");
                    session_.QueueManager.Commit();
                }

                return;
            } // message reporting catch
            catch (MQException mqe)
            {
                ThrowGenericException(new object[] { }, mqe, null, null, "XMS_WMQ_206");
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Discard()");
            }
        }
        #endregion

        #region private void DeadLetter()
        private void DeadLetter(MQMessage message, int reason)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeadLetter()");

            MQMessage msg2 = null;
            String replyToQName = null;
            String replyToQMgr = null;
            MQQueue dlq = null;
            MQQueue reportQueue = null;

            WmqMsg msgWrapper = new WmqMsg(message, this.xmsPropertyContext );

            try
            {
                // The queue manager's dead-letter queue name is inquired only once per session and
                // decoded with the queue manager's CCSID. A blank answer leaves it unset, and the
                // check below then fails.
                if (session_.DeadLetterQueue == null)
                {
                    try
                    {
                        // We want the queue manager's ccsid and not that of the connection object we inquire earlier

                        int[] selectors = { MQC.MQCA_DEAD_LETTER_Q_NAME };
                        byte[] deadLetterQ_bytes = new byte[48];
                        session_.QueueManager.Inquire(selectors, new int[1], deadLetterQ_bytes);

                        String deadLetterQ_str = session_.Connection.WmqQmgrCcsidAsEncoding.GetString(deadLetterQ_bytes ).Trim();

                        if (deadLetterQ_str != null && deadLetterQ_str.Length > 0)
                            session_.DeadLetterQueue = deadLetterQ_str;

                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "DeadLetter(): qm.inquire threw " + mqe);

                        // Only a broken connection stops the lookup. Other inquiry errors fall
                        // through to the missing-queue check.
                        if (mqe.ReasonCode == MQC.MQRC_CONNECTION_BROKEN)
                        {
                            ThrowGenericException( new object[]{ }, mqe, null, null, "XMS_WMQ_207");
                        }
                    }
                }

                if (tc.DebugEnabled && session_ != null)
                {
                    Tr.Debug(tc, "DeadLetter() : DLQ = <" + session_.DeadLetterQueue + ">");
                }

                // Check that noone unset this variable
                if ((session_.DeadLetterQueue == null) || (session_.DeadLetterQueue.Length == 0))
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "DeadLetter() : Unable to find DLQ name - is one defined?");
                    ThrowDlqFailed(new Object[] { "Discard" }, null);
                }

                // A report is only prepared when the sender asked for full-data exception reports.
                // It is sent after the message itself is on the dead-letter queue.
                if ((msgWrapper.mqMessage.Report & MQC.MQRO_EXCEPTION_WITH_FULL_DATA) != 0)
                {
                    msg2 = GenerateReport(msgWrapper, reason);
                    replyToQName = msgWrapper.mqMessage.ReplyToQueueName.Trim();
                    replyToQMgr = msgWrapper.mqMessage.ReplyToQueueManagerName.Trim();
                }

                //---------------------------------------------
                // Now build the DLH for the msg
                //---------------------------------------------


                if (tc.DebugEnabled)
                    Tr.Debug(tc, "DeadLetter() : Constructing DLH");

                DLH dlh;

                dlh = new DLH();
                dlh.Reason = reason;

                // For shared PTPconsumers we want to use update the DestQ to the actual queue name (XMS-193)
                // Otherwise, reconstructed exceptions don't know which queue its come from 
                dlh.DestQName = mqReceiveQueue_.Name;

                // we'll never know the actual mgr its been on, but connectionmanager can at least supply the registered name
                dlh.DestQMgrName = session_.QueueManager.Name;

                dlh.PutApplType = MQC.MQAT_JAVA;
                dlh.PutApplName = "MQ XMS Message Consumer";

                //---------------------------------------------
                // Convert dates, times to YYYYMMDD and HHMMSSTH as appropriate
                //--------------------------------------------
                String dString = "00000000" +
                  (DateTime.Today.Year * 10000 +
                   DateTime.Today.Month * 100 +
                   DateTime.Today.Day);
                dString = dString.Substring(dString.Length - 8);
                dlh.PutDate = dString;

                String tString = "00000000" +
                  (DateTime.Now.Hour * 1000000 +
                   DateTime.Now.Minute * 10000 +
                   DateTime.Now.Second * 100 +
                   DateTime.Now.Millisecond
                   );

                tString = tString.Substring(tString.Length - 8);

                dlh.PutTime = tString;

                MQMessage dlqMsg = msgWrapper.mqMessage;

                // The dead-letter header is written into the original message, which is then put
                // on the dead-letter queue under syncpoint, together with the get.
                dlh.Write(dlqMsg); // done with the message

                // [DF229177] for DLQ it should be really put with syncpoint so that we can do rollback.
                int clOptions = (MQC.MQOO_OUTPUT | MQC.MQOO_PASS_ALL_CONTEXT | MQC.MQOO_FAIL_IF_QUIESCING);

                dlq = session_.QueueManager.AccessQueue(session_.DeadLetterQueue, clOptions, session_.QueueManager.Name, null, null);

                MQPutMessageOptions pmo = new MQPutMessageOptions();
                pmo.Options = MQC.MQPMO_SYNCPOINT;
                dlq.Put(dlqMsg, pmo);

                // Put any report in on the replyTo Q with a DLH which includes the expected replyto destination

                if (msg2 != null)
                {
                    try
                    {
                        clOptions = (MQC.MQOO_OUTPUT | MQC.MQOO_PASS_ALL_CONTEXT | MQC.MQOO_FAIL_IF_QUIESCING);

                        reportQueue = session_.QueueManager.AccessQueue(replyToQName, clOptions, replyToQMgr, null, null);
                        pmo = new MQPutMessageOptions();
                        pmo.Options = (MQC.MQPMO_SYNCPOINT | MQC.MQPMO_PASS_ALL_CONTEXT);
                        pmo.ContextReference = mqReceiveQueue_;
                        reportQueue.Put(msg2, pmo);
                    }
                    catch (MQException mqex)
                    {
                        // Update the DLH and put the report on the DLQ instead
                        dlh.DestQName = replyToQName;
                        dlh.DestQMgrName = replyToQMgr;
                        dlh.Reason = mqex.ReasonCode;
                        dlh.Write(msg2); // done with the message
                        dlq.Put(msg2, pmo);
                    } // put to reporting Q catch
                } // report creation
            } // message dlq catch
            catch (MQException mqe)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, mqe);

                if (mqe.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    // Message has been removed by another rogue consumer
                    // We don't care - just stay silent and move on
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "DeadLetter() : Message to dead-letter has disappeared! Continue as normal");
                }
                else
                    if (msgWrapper != null && msgWrapper.mqMessage.Persistence == MQC.MQPER_NOT_PERSISTENT)
                    {
                        // commit - in case we got as far as putting to our DLQ - but subsume the error
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "DeadLetter() : Could not send report message, but message isnon-persistent - so subsume the error");

                    }
                    else
                    {
                        // We're probably trying to report a fault on something its possible to report a fault on.
                        try
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "DeadLetter() : Backing out attempt to send Report message");

                            // Backout is only possible when this class owns the unit of work. In
                            // transacted and client-acknowledge sessions it is left to the
                            // application.
                            if (Transacted || (session_.AcknowledgeMode == AcknowledgeMode.ClientAcknowledge))
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "DeadLetter() : Unable to backout Report message as session is transacted or Client Ack");
                            }
                            else
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "DeadLetter() : Backing out Report message");
                                session_.QueueManager.Backout();
                            }
                        } // report nested catch
                        catch (MQException)
                        {
                            // do nothing....can this happen?
                        }

                        // BAD JUJU - throw this as an exception to inform the user
                        ThrowDlqFailed(new Object[] { "DeadLetter()" }, mqe);
                    } // rollback possible
            } // dlq carch
            catch (Exception ex)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, ex);
                    Tr.Exit(tc, "DeadLetter()");
                }

                // 183493 - look at the message to see if its persistence is 0 - in which case carry on
                if (msgWrapper != null && msgWrapper.mqMessage.Persistence == MQC.MQPER_NOT_PERSISTENT)
                {
                    // commit - in case we got as far as putting to our DLQ - but subsume the error
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "DeadLetter() : Message is non-persistent so ignoring error");

                }
                else
                {
                    try
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "DeadLetter() : Backing out attempt to DLQ message");

                        if (Transacted || (ackMode_ == AcknowledgeMode.ClientAcknowledge))
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "DeadLetter() : Unable to backout DLQ'd message as session is transacted or Client Ack");
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "DeadLetter() : Backing out DLQ'd message");

                            session_.QueueManager.Backout();
                        }
                    } // DLQ nested catch
                    catch (MQException)
                    {
                        // do nothing....
                    }

                    throw; // Shove it up the stack delicately
                } // persistence check
            } // message dlq catch

            try
            {
                // we have to close these now because of a mismatch in close
                // options - browse_map_marked requires a keepQ hence the close
                // option in the close options is close source has to go if the
                // queue has browse_map_marks.

                if (dlq != null) dlq.Close();
                if (reportQueue != null) reportQueue.Close();

                // Since all we want to do is ack the message there is no need
                // to commit - just let it roll off the stack and get
                // out of the way

                if (Transacted || (ackMode_ == AcknowledgeMode.ClientAcknowledge))
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "DeadLetter() : Unable to commit requeued message as session is transacted or Client Ack");
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "DeadLetter() : Commiting requeued message");
                    session_.QueueManager.Commit();
                }
                return;
            }
            catch (MQException mqe)
            {
                ThrowDlqFailed(new Object[] { "DeadLetter" }, mqe);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "DeadLetter()");
            }
        }
        #endregion

        #region private MQMessage GenerateReport(MQMessage msg)
        private MQMessage GenerateReport(WmqMsg msg, int reason)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GenerateReport()");

            MQMessage report = new MQMessage();

            System.IO.BinaryWriter dos = new System.IO.BinaryWriter(new System.IO.MemoryStream());

            try
            {
                // The report takes encoding, character set, format, priority and persistence from
                // the original message, never expires, and carries the reason code as Feedback.
                report.Report = MQC.MQRO_NONE;
                report.MessageType = MQC.MQMT_REPORT;
                report.Expiry = MQC.MQEI_UNLIMITED;
                report.Feedback = reason;
                report.Encoding = msg.mqMessage.Encoding;
                report.CharacterSet = msg.mqMessage.CharacterSet;
                report.Format = msg.mqMessage.Format;
                report.Priority = msg.mqMessage.Priority;
                report.Persistence = msg.mqMessage.Persistence;

                // Now handle any report flags...
                if ((msg.mqMessage.Report & MQC.MQRO_PASS_MSG_ID) == MQC.MQRO_PASS_MSG_ID)
                {
                    report.MessageId = msg.mqMessage.MessageId;
                }

                // Without PASS_CORREL_ID the report is correlated with the original message id.
                // This is the usual way a sender matches a report to what it sent.
                if ((msg.mqMessage.Report & MQC.MQRO_PASS_CORREL_ID) == MQC.MQRO_PASS_CORREL_ID)
                {
                    report.CorrelationId = msg.mqMessage.CorrelationId;
                }
                else
                {
                    report.CorrelationId = msg.mqMessage.MessageId;
                }

                report.ReplyToQueueName = "";

                report.ReplyToQueueManagerName = session_.ResolvedQmName;

                report.PutApplicationType = MQC.MQAT_JAVA;
                report.PutApplicationName = "MQ XMS Message Consumer";

                // put the summary in? yes
                if ((msg.mqMessage.Report & MQC.MQRO_EXCEPTION_WITH_FULL_DATA) == MQC.MQRO_EXCEPTION_WITH_FULL_DATA)
                {
                    // full data means the whole msg
                    // [BUG#213014]
                    byte[] newMsgData = new byte[msg.messageData.Length];
                    newMsgData = msg.messageData;

                    report.Write(newMsgData); // write out the user data

                } // full data report
                else
                    if ((msg.mqMessage.Report & MQC.MQRO_EXCEPTION_WITH_DATA) == MQC.MQRO_EXCEPTION_WITH_DATA)
                    {
                        string format = msg.mqMessage.Format;
                        int charSet = msg.mqMessage.CharacterSet;

                        try
                        {
                            // Header formats are written out as they are
                            if (format.StartsWith("MQH"))
                            {
                                msg.WriteTo( new BinaryWriter( dos.BaseStream ), charSet); // write the whole header in
                            }
                        }
                        catch (IOException)
                        {
                        }
                    } // exception with data
            }
            catch (IOException ioe)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, ioe);
                    Tr.Exit(tc, "GenerateReport()");
                }
                throw;
            }
            catch (MQException mqe)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, mqe);
                    Tr.Exit(tc, "GenerateReport()");
                }
                throw;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GenerateReport()");
            return report;
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose only marks the consumer closed. It does not close the queue or the subscription,
        /// which Close does.
        /// </summary>
        private void Dispose(bool disposing)
        {
            closed_ = true;
        }
        #endregion


        #region CreateMQOpenOptions
        private void CreateMQOpenOptions()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateMQOpenOptions()");

            // Complete the getMessageOpts
            gmo_ = new MQGetMessageOptions();
            // getOptions_ is taken from gmo_ once the fail-if-quiescing flag is set. Later changes
            // to gmo_ during gets do not affect it.
            gmo_.Version = MQC.MQGMO_VERSION_1;

            // [BUG#218246] moved the FIQ section
            // of code up so that we can use it in
            // determining the getOptions_ for the non
            // browse behaviour and also build up the
            // the openOptions_

            if (session_.Fiq == 1)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateMQOpenOptions() : FIQ behaviour : Yes");

                gmo_.Options |= MQC.MQGMO_FAIL_IF_QUIESCING;
                openOptions_ |= MQC.MQOO_FAIL_IF_QUIESCING;

                // The open options are also set here for actual behaviour not just
                // the gmo options.  PMR17492,004,724
                browseOptions_ |= MQC.MQGMO_FAIL_IF_QUIESCING;
                acceptOptions_ |= MQC.MQGMO_FAIL_IF_QUIESCING;
                deleteOptions_ |= MQC.MQGMO_FAIL_IF_QUIESCING;
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateMQOpenOptions() : FIQ behaviour : No");
            }

            // We don't want to use any matches for the selection yet
            gmo_.MatchOptions = MQC.MQMO_NONE;

            // Complete the base get options for normal M.P.M accept behaviour            
            getOptions_ = gmo_.Options;

            // All browses are done without syncpoint, but will get a syncpoint when combined
            // by bitwise operator against the gmo_.Options in the actual get itself.
            browseOptions_ |= MQC.MQGMO_BROWSE_FIRST;

            // Whilst we technically don't need the browseOptions for a nondestructive accept here
            // its included for completeness should we expose this value to the app in the future
            acceptOptions_ |= (MQC.MQGMO_MSG_UNDER_CURSOR | MQC.MQGMO_ACCEPT_TRUNCATED_MSG);
            // Removing a rejected message happens outside syncpoint, so it is final even if the
            // session later rolls back. acceptOptions_ gets its syncpoint flag later, in
            // SetSyncpointBehaviour.
            deleteOptions_ |= (MQC.MQGMO_MSG_UNDER_CURSOR | MQC.MQGMO_ACCEPT_TRUNCATED_MSG | MQC.MQGMO_NO_SYNCPOINT);

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "CreateMQOpenOptions() : getOptions = " + getOptions_);
                Tr.Debug(tc, "CreateMQOpenOptions() : browseOptions = " + browseOptions_);
                Tr.Debug(tc, "CreateMQOpenOptions() : deleteOptions = " + deleteOptions_);
                Tr.Debug(tc, "CreateMQOpenOptions() : acceptOptions = " + acceptOptions_);
                Tr.Debug(tc, "CreateMQOpenOptions() : openOptions = " + openOptions_);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateMQOpenOptions()");
        } // CreateMQOpenOptions()
        #endregion

        #region SetupMessageSelection
        private void SetupMessageSelection(MQMessage receivedMsg, MQGetMessageOptions getMsgOptions)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetupMessageSelection()");

            // Use this as an indicator of in syntax-land or what
            selector_ = new WmqSelector();

            if (selector_.Equals((Object)"\0"))  //null string - i.e. lexically malformed selector
                throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_SELECTOR_CWSMQ0102", null, null, this, tc, null);

            // From the above we know that the selector is syntactically valid, but not necessarily of the
            // right format. Let's see now if we can smash this into an MQ Msg selector.

            specialCase_ = selector_.SetSelector(messageSelector_, new WmqMsg(receivedMsg,null), getMsgOptions);

            // We must use the local selection routines for P-t-P QUEUE browses now...

            if (selector_.selector.Trim().Length == 0)
                useBrowse_ = false;
            else
                useBrowse_ = !specialCase_;

            selectorString_ = selector_.Selector;

            // When BrokerMessageSelection is 1, pub/sub messages are not filtered locally.
            if (session_.Connection.BrokerMessageSelection == 1)
            {
                // If broker message selection is not enabled, we don't want to let broker deal with our
                // selectors for pubsub.
                selectorSet_ = false;
            }
            else
            {
                selectorSet_ = true;
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetupMessageSelection() : selectorSet = " + selectorSet_);
                Tr.Debug(tc, "SetupMessageSelection() : useBrowse = " + useBrowse_);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "SetupMessageSelection()");
        } // SetupMessageSelection
        #endregion



        #region Checking the validity of this consumer
        //------------------------------------------------
        // Checks to see whether it is still safe to perform
        // consumer operations on this consumer.
        //------------------------------------------------
        private void CheckConsumerValidity()
        {
            // Every public operation except Close starts with this check, so calls on a closed
            // consumer throw instead of touching the queue.
            if (IsClosed)
            {
                Exception ex =
                    XMSErrUtils.NewException(
                        typeof(XMSException),
                        "CONSUMER_CLOSED_CWSMQ0100",
                        new Object[] { },
                        null,
                        this,
                        tc,
                        null
                        );

                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, ex);
                }
                throw ex;
            }
        } // CheckConsumerValidity();
        #endregion



        #region ThrowBadDestinationException(occurs only one)
        //-----------------------------------------
        // Throws a bad destination exception 
        // Called only if the destination type was invalid
        // - invalid constructor called
        //-----------------------------------------
        private void ThrowBadDestinationException(
            Type exceptionType,
            String destName,
            String probeId)
        {
            // This is the thing that really goes all the way back to the user
            Exception ex =
                XMSErrUtils.NewException(
                    exceptionType,
                    "MC_CREATE_FAILED_CWSMQ0108",
                    new Object[] { destName },
                    null,  // no caught exception
                    null,  // no caller
                    null,  // no trace
                    probeId
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowBadDestinationException
        #endregion


        #region ThrowGenericException
        //-------------------------------------------------------
        // Wraps a caught exception in an exception of the given type
        //-------------------------------------------------------
        private void ThrowGenericException(
            Object[] messageParams,
            Exception caughtException,
            Object caller,
            TraceComponent theirTc,
            String probeId
            )
        {
            ThrowGenericException(typeof(XMSException),
                                  messageParams,
                                  caughtException,
                                  caller,
                                  theirTc,
                                  probeId);
        }

        private void ThrowGenericException(
            Type exceptionType,
            Object[] messageParams,
            Exception caughtException,
            Object caller,
            TraceComponent theirTc,
            String probeId
            )
        {
            Exception e =
                XMSErrUtils.NewException(
                    exceptionType,
                    "EXCEPTION_RECEIVED_CWSMQ0006",
                    messageParams,
                    caughtException,
                    caller,
                    theirTc,
                    probeId
                    );

            // The original exception is attached as the linked exception, so the MQ reason code
            // stays available to the caller.
            if (caughtException != null)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, caughtException);
                }
                if (e is XMSException)
                {
                    ((XMSException)e).LinkedException = caughtException;
                }
            }

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, e);
            }

            throw e;

        } // ThrowGenericException
        #endregion

        #region ThrowDlqFailed
        private void ThrowDlqFailed(
            Object[] messageParams,
            Exception caughtException)
        {
            Exception e =
                XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "DLQ_FAILED_CWSMQ0011",
                    messageParams,
                    null,  //no linked exception
                    caughtException, // caller
                    tc,
                    null
                    );

            if (caughtException != null)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, caughtException);
                }
            }

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, e);
            }

            throw e;
        }
        #endregion

        #region ThrowTempTopicDeleted
        private void ThrowTempTopicDeleted()
        {
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(InvalidDestinationException),
                    "TEMPTOPIC_DELETED_CWSMQ0184",
                    new Object[] { },
                    null,  // no linked exception
                    null,  // no original exception
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowTempTopicDeleted()
        #endregion

        #region ThrowTempTopicOutOfScope
        private void ThrowTempTopicOutOfScope()
        {
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(InvalidDestinationException),
                    "TEMPTOPIC_OUT_OF_SCOPE_CWSMQ0186",
                    new Object[] { },
                    null,
                    null,
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowTempTopicOutOfScope()
        #endregion

        #region ThrowTempTopicInvalid
        private void ThrowTempTopicInvalid()
        {
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(InvalidDestinationException),
                    "TEMPTOPIC_NOT_VALID_CWSMQ0187",
                    new Object[] { },
                    null,
                    null,
                    tc,
                    null
                    );
            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowTempTopicInvalid()
        #endregion

        #region ThrowInvalidSubq
        private void ThrowInvalidSubq(Object[] messageParams)
        {
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(InvalidDestinationException),
                    "PUBSUB_INVALID_SUBQ_CWSMQ0114",
                    messageParams,
                    null,
                    null,
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowInvalidSubq()
        #endregion

        #region ThrowAsyncInProgress
        private void ThrowAsyncInProgress()
        {
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "ASYNC_IN_PROGRESS_CWSMQ0101",
                    null,
                    null,
                    this,
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowAsyncInProgress()
        #endregion

        #region ThrowInvalidProperty
        private void ThrowInvalidProperty()
        {
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "MC_INVALID_PROPERTY_CWSMQ0109",
                    null,
                    null,
                    this,
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowInvalidProperty()
        #endregion

        #region ThrowNoMsgListener
        private void ThrowNoMsgListener()
        {
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "NO_MSG_LISTENER_CWSMQ0118",
                    null,
                    null,
                    this,
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowNoMsgListener()
        #endregion

        #region ThrowWrongMsgFormat
        private void ThrowWrongMsgFormat(Object[] messageParams)
        {//throws IllegalStateException
            throw TraceWrongMsgFormat(messageParams, null);
        } // ThrowWrongMsgFormat

        private Exception TraceWrongMsgFormat(Object[] messageParams, Object caller)
        {//throws IllegalStateException
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "WRONG_MSG_FORMAT_CWSMQ0127",
                    messageParams,
                    null,
                    caller,
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            return ex;
        } // ThrowWrongMsgFormat

        #endregion

        #region ThrowNoBackoutq
        private void ThrowNoBackoutq(Object[] messageParams)
        {
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "NO_BOQ_DEFINED_CWSMQ0112",
                    messageParams,
                    null,  // no caught exception
                    null,  // no original exception
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowNoBackoutq()
        #endregion

        #region ThrowSendFailed
        private void ThrowSendFailed(
            Object[] messageParams,
            Object caller
            )
        {//throws IllegalStateException
            Exception ex =
                XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "SEND_FAILED_CWSMQ0082",
                    messageParams,
                    null,
                    caller,
                    tc,
                    null
                    );

            if (tc.DebugEnabled)
            {
                Tr.Exception(tc, ex);
            }
            throw ex;
        } // ThrowSendFailed
        #endregion
       #region NoLocal Method
        public bool NoLocal
        {
            get
            {
                return noLocal_;
            }
            // noLocal is read-only after construction. Subscriptions are opened with the value
            // taken at creation.
            set
            {
                // Not used for PTP model
                throw XMSErrUtils.NewException(
                    typeof(NotSupportedException), 
                    "PROP_READONLY_CWSMQ0012",
                    new Object[]{ "XMSC_NOLOCAL" },
                    null, 
                    this, 
                    tc,
                    null);
            }
        }
        #endregion

        #region property Transacted

        //------------------------------------------
        // Returns an indication of whether the consumer
        // is transacted
        //------------------------------------------
        public bool Transacted
        {
            get
            {
                return transacted_;
            }
            set
            { //we don't set these at message consumer creation time
                throw XMSErrUtils.NewException(
                    typeof(XMSException),
                    "PROP_READONLY_CWSMQ0012",
                    new Object[] { "XMSC.TRANSACTED" },
                    null,
                    this,
                    tc,
                    null
                    );
            }
        } // Transacted
        #endregion

        //-----------------------------------------------------------
        // Returns an indication of the characterSet to be used
        // when populating the mqMessage ccsid field
        //-----------------------------------------------------------

        #region private int GetCharacterSet(ProviderMessage msg, ProviderDestination dest)
        private int GetCharacterSet(ProviderMessage msg, ProviderDestination dest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetCharacterSet()");

            // First use whatever characterSet is defined for the specific
            // message, defined for the destination, defined for the connection, then
            // finally the host's default.
            //-----------------------------------
            // Legal message cases:
            // 0) Not there - should not happen (tested for now)
            // 1) An int
            // 2) A string representing the int
            // 3) A Java Charset
            //
            //-----------------------------------
            // Legal destination cases:
            // 0) Not there - should not happen (tested for now)
            // 1) An int
            // 2) A string representing the int
            //
            // legal connection cases:
            // 1) An int
            // 2) A string representing the int
            //
            //------------------------
            // Get all the options in text form
            Object mqCcsidObject = null;
            int mqCcsidInt = 0;
            try
            {
                // The character set is taken from the message property first, then the
                // destination's CCSID, then the connection. A result of 0, or any error while
                // parsing, falls back to the connection's CCSID.
                if (msg.PropertyExists("JMS_IBM_Character_Set"))
                {
                    mqCcsidObject = msg.GetStringProperty("JMS_IBM_Character_Set");

                }
                else if (dest.PropertyExists("CCSID"))
                {
                    mqCcsidObject = dest.GetIntProperty("CCSID");
                }
                else
                {
                    mqCcsidInt = session_.Connection.WmqCcsid;
                }


                // Now check the parsing

                if (mqCcsidObject is int)
                {
                    mqCcsidInt = (int)mqCcsidObject;
                }
                else if (mqCcsidObject is string)
                {
                    // Try to parse the string as an int
                    mqCcsidInt = int.Parse((string)mqCcsidObject);

                }
                else if (mqCcsidObject is System.Text.Encoding)
                {
                    mqCcsidInt = WmqCcsid.GetMqCcsid((System.Text.Encoding)mqCcsidObject);
                }

                if (mqCcsidInt == 0)
                    mqCcsidInt = session_.Connection.WmqCcsid;

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetCharacterSet() : mqCcsid = " + mqCcsidInt);
                }
                return mqCcsidInt;
            }
            catch (Exception)
            {

                // If we did not find a ccsid before then use the default
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetCharacterSet() : using default mqCcsid = " + mqCcsidInt);
                }

                // We don't care about this type of error condition
                mqCcsidInt = session_.Connection.WmqCcsid;
                return mqCcsidInt;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetCharacterSet()");
            }
        }
        #endregion
    }
}
