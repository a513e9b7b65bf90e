using System;
using System.Linq;
using System.ServiceModel.Channels;    // for MessageEncoder and BufferManager
using System.ServiceModel;
using IBM.XMS;
using IBM.XMS.Client.Impl;

namespace IBM.XMS.WCF
{
    class XmsConnectionManager : IConnectionManager, ICloneable
    {
        #region Fields

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsConnectionManager));
        private readonly object thisLock_ = new object(); //lock for synch methods in this class

        private Role role_; // role of this connection manager - REQUEST, REPLY, OUTPUT or INPUT
        private JmsUri jmsUri_;
        private IConnectionFactory[] connFact_;
        private IDestination sendDest_;
        private IDestination rcvDest_;
        private MessageEncoder encoder_;
        private BufferManager bufferManager_;
        private Boolean transactional_;
        private String selector_;
        private String endpointUri_;
        private EndpointAddress remoteAddress_;
        private SoapJmsIbmTransportBindingElement bindingElement_;
        private int clientConnectionMode_;

        // Variables set on Open()
        private volatile bool open_;                        // has this connection manager entered into open phase?
        private volatile bool closed_;                      // has this connection manager been closed
        private volatile bool isTempRcvDest_;                // is set only if rcvDest_ is a model queue and a temp rcv dest needs to be created
        XmsSessionResource xmsSendSessionResource_;
        XmsSessionResource xmsRcvSessionResource_;
        IMessageConsumer xmsMsgConsumer_;
        IMessageProducer xmsMsgProducer_;
        Boolean isDefaultMsgProducer_;
        Boolean isSharedSendRcvSessionResource_;
        #endregion Fields

        #region Role enum

        /// <summary>
        /// Describes the role of this connection manager
        /// INPUT : Only receives messages
        /// OUTPUT : Only sends messages
        /// REQUEST : Sends a message and receives a reply
        /// REPLY : Receives a message and sends a reply
        /// </summary>
        public enum Role
        {
            INPUT = 0,
            OUTPUT = 5,
            REQUEST = 10,
            REPLY = 15
        }//Role enum

        #endregion Role enum

        #region Constructors

        /// <summary>
        /// Constructs an instance of XmsConnectionManager. Prepares the connection factory and determines the destinations
        /// Does not initialise any other resources (such as connection, session, producer or consumer) - however a physical connection may be made (as part of XMS Connection factory behaviour)
        /// </summary>
        /// <param name="role">The role of this new connection manager</param>
        /// <param name="jmsUri">The parsed URI to use for jms connection details</param>
        /// <param name="bindingElement">The custom binding element which specifies the connection manager configuration</param>
        /// <param name="encoder">Provides WCF xml encoding capabilities</param>
        /// <param name="bufferManager">Prvides buffer management capabilities</param>
        /// <param name="transactional">True indicates transactional processing</param>
        /// <param name="selector"></param>
        internal XmsConnectionManager(Role role, JmsUri jmsUri, SoapJmsIbmTransportBindingElement bindingElement, MessageEncoder encoder, BufferManager bufferManager, Boolean transactional, String selector, String endpointUri, EndpointAddress remoteAddress)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsConnectionManager(Role,JmsUri,SoapJmsIbmTransportBindingElement,MessageEncoder,BufferManager,bool,String,String,EndpointAddress)", new Object[] { role, jmsUri, bindingElement, encoder, bufferManager, transactional, selector, endpointUri, remoteAddress });

            // validate
            if (jmsUri == null || encoder == null || bufferManager == null || bindingElement == null)
            {
                FFDCHelper.WriteFFST("XmsConnectionManager.constructor", "WCF014001", this, new object[] { jmsUri, encoder, bufferManager, bindingElement });
            }

            // REQUEST, OUTPUT and REPLY are NOT POSSIBLE TRANSACTIONAL INPUT LISTENER must be excluded
            if (transactional)
            {
                if (role == Role.OUTPUT || role == Role.REQUEST)
                {
                    FFDCHelper.WriteFFST("XmsConnectionManager.constructor", "WCF014002", this, new object[] { transactional, role });
                }
            }

            // initialise
            this.role_ = role;
            this.jmsUri_ = jmsUri;
            this.encoder_ = encoder;
            this.bufferManager_ = bufferManager;
            this.transactional_ = transactional;
            this.selector_ = selector;
            this.endpointUri_ = endpointUri;
            this.remoteAddress_ = remoteAddress;
            this.bindingElement_ = bindingElement;
            clientConnectionMode_ = bindingElement_.ClientConnectionMode;  // must initialise before invoking PrepareConnectionFactory()

            // prepare connection factory
            connFact_ = PrepareConnectionFactory(this.jmsUri_);
            ValidateConnectionFactory(connFact_);

            // assign destinations
            PrepareDestinations(this.role_, this.jmsUri_, out sendDest_, out rcvDest_);

            if (trace_.EntryEnabled) trace_.Exit("<init>XmsConnectionManager(Role,JmsUri,SoapJmsIbmTransportBindingElement,MessageEncoder,BufferManager,bool,String,String,EndpointAddress)");
        }//constructor


        #endregion Constructors

        #region Publics
        public Boolean IsOpen { get { return open_; } }
        public Boolean IsTemporaryDestination { get { return isTempRcvDest_; } }

        /// <summary>
        /// Opens the Xms Connection Manager. This creates the resources if this cm is a clone
        /// </summary>
        public void Open()
        {
            if (trace_.EntryEnabled) trace_.Entry("Open()");

            lock (thisLock_)
            {
                if (closed_)
                {
                    Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                        "CANNOT_OPEN_OBJ_WCFCH0001", new Object[] { "CLOSED" },
                        trace_, this);
                    
                    if (trace_.EntryEnabled) trace_.throwBlock("Open()", e);
                    throw e;
                }
                if (!open_)
                {
                    // create all the xms objects 

                    OpenInternal(null);
                }
                else
                { // just bump up the ref count
                    if (xmsSendSessionResource_ != null)
                        xmsSendSessionResource_.AddReference();
                    if (xmsRcvSessionResource_ != null)
                        xmsRcvSessionResource_.AddReference();
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("Open()");
        }

        /// <summary>
        /// Closes the connection manager and associated resources if it is the last one to reference it.
        /// XMS objects shared are zero ref counted and ref count disambiguation is required
        /// </summary>
        public void Close(Boolean throwExceptions)
        {
            if (trace_.EntryEnabled) trace_.Entry("Close(bool)", new Object[] { throwExceptions });

            lock (thisLock_)
            {
                if (open_)
                {
                    if (xmsSendSessionResource_ != null)
                    {
                        if (xmsSendSessionResource_.ReferenceCount == 1) {  // last one to close the connection
                            open_ = false;
                            closed_ = true;
                        }
                        
                        xmsSendSessionResource_.RemoveReference(throwExceptions);                        
                    }
                    if (xmsRcvSessionResource_ != null)
                    {
                        if (xmsRcvSessionResource_.ReferenceCount == 1) {  // last one to close the connection
                            open_ = false;
                            closed_ = true;
                        }

                        xmsRcvSessionResource_.RemoveReference(throwExceptions);
                    }
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("Close(bool)");

        }//Close

  
        /// <summary>
        /// Returns an IDestination which is a new, temporary queue owned by this XmsSessionResource
        /// </summary>
        /// <returns></returns>
        public IDestination CreateTemporaryDestination()
        {
            if (trace_.EntryEnabled) trace_.Entry("CreateTemporaryDestination()");

            IDestination tmpDest = null;
            lock (thisLock_)
            {
                if (!open_)
                {
                    Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                        "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" },
                        trace_, this);

                    if (trace_.EntryEnabled) trace_.throwBlock("CreateTemporaryDestination()", e);
                    throw e;
                }

                ISession session = null;
                Object sessionLock = null;
                if (xmsSendSessionResource_ != null)
                {
                    session = xmsSendSessionResource_.Session;
                    sessionLock = xmsSendSessionResource_.SessionLock;
                }
                else if (xmsRcvSessionResource_ != null)
                {
                    session = xmsRcvSessionResource_.Session;
                    sessionLock = xmsRcvSessionResource_.SessionLock;
                }
                else
                {
                    FFDCHelper.WriteFFST("CreateTemporaryDestination", "WCF014003", this, null);
                }

                lock (sessionLock)
                {
                    tmpDest = session.CreateTemporaryQueue();
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("CreateTemporaryDestination()", tmpDest);
            return tmpDest;
        }//CreateTemporaryDestination


        /// <summary>
        /// Destroys an IDestination, if it is temporary and is owned by this XmsSessionResource
        /// </summary>
        /// <param name="tempDest"></param>
        public void DestroyTemporaryDestination(IDestination tempDest)
        {
            if (trace_.EntryEnabled) trace_.Entry("DestroyTemporaryDestination(IDestination)", new Object[] { tempDest });

            lock (thisLock_)
            {
                if (!open_)
                {
                    Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                        "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" },
                        trace_, this);

                    if (trace_.EntryEnabled) trace_.throwBlock("DestroyTemporaryDestination(IDestination)", e);
                    throw e;
                }

                if (tempDest != null)
                {
                    ((IDisposable)tempDest).Dispose();
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("DestroyTemporaryDestination(IDestination)");
        }//DestroyTemporaryDestination



        /// <summary>
        /// Sends a WCF message
        /// </summary>
        /// <param name="wcfMessage"></param>
        public void Send(Message wcfMessage, XmsMessageDetails overrides, out Boolean isExceptionUnRecoverable)
        {
            if (trace_.EntryEnabled) trace_.Entry("Send(Message,XmsMessageDetails,out bool)", new Object[] { wcfMessage, overrides, "isExceptionUnRecoverable : out" });

            isExceptionUnRecoverable = false;
            overrides = overrides == null ? new XmsMessageDetails() : overrides;

            if (!open_)
            {
                Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" },
                    trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", e, 1);
                throw e;
            }
            if (role_ != Role.OUTPUT && role_ != Role.REQUEST && role_ != Role.REPLY)
            {
                Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "CANNOT_USE_OBJ_WCFCH0003", new Object[] { role_ },
                    trace_, this, null, "WCF001003");

                if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", e, 2);
                throw e;
            }
            if ((xmsSendSessionResource_ == null) || ((xmsMsgProducer_ == null) && !overrides.DestinationSet))
            {
                FFDCHelper.WriteFFST("Send", "WCF014004", this, new object[] { xmsSendSessionResource_, xmsMsgProducer_, overrides.DestinationSet });
            }

            string wcfAction = null;
            ArraySegment<byte> messageData = new ArraySegment<byte>();
            Boolean isReply = (role_ == Role.REPLY);
            Boolean isRqOrOpInputRqd = (role_ == Role.OUTPUT || role_ == Role.INPUT); // Rule#31,23
            byte[] overrideMessageId = overrides.MessageIdSet ? overrides.MessageIdAsBytes : null;
            String overrideCorrelId = overrides.CorrelationIdSet ? overrides.CorrelationId : null;
            IDestination overrideDest = overrides.DestinationSet ? overrides.Destination : this.sendDest_;
            IDestination replyDest = overrides.ReplyDestinationSet ? overrides.ReplyDestination : this.jmsUri_.ReplyDestination;

            try
            {
                // encode the WCF Message - and also reduce the problem of Process corruption with synchonous reads
                if ( wcfMessage != null)
                {
                    if (trace_.DebugEnabled)
                    {
                        if (role_ == Role.REPLY)
                            TraceHelper.WcfResponseSent(wcfMessage);
                        else
                            TraceHelper.WcfMessageSent(wcfMessage);
                    }
                    wcfAction = wcfMessage.Headers.Action;
                    messageData = XmsMessageEncoder.EncodeWCFMessage(wcfMessage, this.remoteAddress_, encoder_, bufferManager_);
                }

                lock (xmsSendSessionResource_.SessionLock)
                {
                    // Prepare message for sending - this involves data mapping
                    IMessage xmsMsgToSend;
                    if (isReply)
                    {
                        if (jmsUri_.ReplyMsgFormat == "MQSTR")
                        {
                            // write text
                            if (trace_.DebugEnabled) trace_.Debug("ReplyMessageFormat is set to text", new Object[] { });
                            xmsMsgToSend = (ITextMessage)xmsSendSessionResource_.Session.CreateTextMessage();
                            XmsMessageEncoder.WriteSoapJMSReplyMessageContents((ITextMessage)xmsMsgToSend, messageData, overrideMessageId, overrideCorrelId);
                        }
                        else
                        {
                            // write bytes
                            if (trace_.DebugEnabled) trace_.Debug("ReplyMessageFormat is set to bytes or is not set", new Object[] { });
                            xmsMsgToSend = (IBytesMessage)xmsSendSessionResource_.Session.CreateBytesMessage();
                            XmsMessageEncoder.WriteSoapJMSReplyMessageContents((IBytesMessage)xmsMsgToSend, messageData, overrideMessageId, overrideCorrelId);
                        }
                    }
                    else
                    {
                        // this message will go either on an input or an output destination - with no WCF constructs on it, just WMQ properties.
                        xmsMsgToSend = (IBytesMessage)xmsSendSessionResource_.Session.CreateBytesMessage();
                        XmsMessageEncoder.WriteSoapJMSRequestMessageContents((IBytesMessage)xmsMsgToSend, messageData.Array, messageData.Offset, messageData.Count, replyDest, jmsUri_.ToString(), jmsUri_.TargetService, wcfAction, overrideMessageId, overrideCorrelId, isRqOrOpInputRqd); 
                    }

                    try
                    {

                        //Send using the specified destination.
                        if (overrideMessageId != null)
                        {
                            //WRITE 20 BYTES IN THE XMSC_WMQ_ACCP_MSGID property(mdWriteEnabled).
                            ((IPropertyContext)overrideDest).SetBooleanProperty("mdWriteEnabled", true);
                        }

                        if (xmsMsgProducer_ == null || ((isDefaultMsgProducer_ == false || overrides.DestinationSet)
                            && !xmsMsgProducer_.Destination.ToString().Equals(overrideDest.ToString())))
                        {                            
                            if (xmsMsgProducer_ != null)
                            {
                                xmsMsgProducer_.Close(); // close old producer
                            }
                            xmsMsgProducer_ = xmsSendSessionResource_.Session.CreateProducer(overrideDest);
                            isDefaultMsgProducer_ = false;
                        }

                        if (overrides.SendPropertiesSet)
                        {
                            // Send the message with the specified JMS Delivery mode, priority and TimeToLive properties
                            xmsMsgProducer_.Send(xmsMsgToSend, overrides.SendProperties.DeliveryMode,
                                                overrides.SendProperties.Priority, overrides.SendProperties.TimeToLive);
                        }
                        else
                        {
                            xmsMsgProducer_.Send(xmsMsgToSend);
                        }

                    }
                    catch (Exception ex)
                    {
                        //Bug#16153
                        //To free the session from the sendReplyMsg poison msg code in case of any exception in sending the reply msg.
                        if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,XmsMessageDetails,out bool)", ex, 1);

                        if (isReply)
                        {
                            // Feature#14858, RULE#21
                            // Poison Behaviour for REPLY messages
                            xmsMsgToSend.JMSDeliveryMode = overrides.SendProperties.DeliveryMode;

                            Exception ex2 = HandlePoisonReplyMessage(xmsSendSessionResource_.XmsConnectionResource.Connection, rcvDest_, overrideDest, xmsMsgToSend, transactional_, endpointUri_);;

                            if (ex2 != null)
                            {
                                // Rule#22
                                isExceptionUnRecoverable = true;
                                if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", ex2, 3);
                                throw ex2;
                            }
                            Exception e = ExceptionHelper.Create(typeof(CommunicationException),
                                "POISON_MESSAGE_REPLY_WCFCH0321",
                                new Object[] { endpointUri_, xmsMsgToSend.JMSCorrelationID, overrideDest.ToString() },
                                trace_, null, ex);

                            if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", e, 4);
                            throw e;
                            // Poison Behaviour ends
                        }
                        else
                        {
                            throw; // for non Replies, just rethrow
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,XmsMessageDetails,out bool)", ex, 2);

                if (open_)
                    throw; // only re-throw if this cm hasn't been closed.

                if (trace_.DebugEnabled) trace_.Debug("Exception ignored as closing", new Object[] { ex });

                // wrap throw off to caller as an InvalidOperationException
                // this is to ensure tha WMQChannelFactory (or the like) aborts this channel and the client
                // if required can recreate the channel and get going again.
                // Abort is necessary because we cannot handle a channel which was closed by the server
                Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" },
                    trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", e, 7);
                throw e;


            }
            finally
            {
                // Return the buffer here once only now - let XmsMessageEncoder return the buffer just before returning, to maintain
                // thread safety with UseSynchronousReceive models - as Receive (incl SOAP Parse) must be synchronised
                if (messageData.Array != null)
                    bufferManager_.ReturnBuffer(messageData.Array);
            }
            return;
        }//Send


        /// <summary>
        /// Receives a WCF message
        /// </summary>
        /// <param name="timeout">TimeSpan.Zero for Non-Blocking. Other for Blocking with expiry</param>
        /// <returns>null if a message could not be found</returns>
        public Message Receive(TimeSpan timeout, XmsReceiveProps overrides, out XmsMessageDetails msgDetails, out Boolean isExceptionUnRecoverable, out Boolean isTransactionEnlisted)
        {
            if (trace_.EntryEnabled) trace_.Entry("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", new Object[] { timeout, overrides, "msgDetails : out", "isExceptionUnRecoverable : out", "isTransactionEnlisted : out" });
            
            isExceptionUnRecoverable = false;
            isTransactionEnlisted = false;
            msgDetails = null;
            overrides = overrides == null ? new XmsReceiveProps() : overrides;
            Message wcfMessage = null;
            IMessage xmsMessage = null;
            XmsSessionResource xmsRcvSessRes = null;
            IMessageConsumer xmsRcvMsgCons = null;

            if (!open_)
            {
                Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" },
                    trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e, 1);
                throw e;
            }
            if (role_ != Role.REQUEST && role_ != Role.INPUT && role_ != Role.REPLY)
            {
                Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "CANNOT_USE_OBJ_WCFCH0003", new Object[] { role_ },
                    trace_, this, null, "WCF001003");

                if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e, 2);
                throw e;
            }
            if (timeout < TimeSpan.Zero)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentOutOfRangeException),
                    "INVALID_TIMEOUT_WCFCH0004", new Object[] { timeout },
                    trace_, null);

                if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e, 3);
                throw e;
            }
            if ((xmsRcvSessionResource_ == null)
                || (!isTempRcvDest_ && xmsMsgConsumer_ == null)
                || (isTempRcvDest_ && (!overrides.DestinationSet || transactional_)))
            {
                FFDCHelper.WriteFFST("Receive", "WCF014005",
                                    this, new object[] { isTempRcvDest_, xmsRcvSessionResource_,
                                                        xmsMsgConsumer_, overrides.DestinationSet,
                                                        transactional_ });
            }

            Boolean isPoisonableRcv = (role_ == Role.INPUT || role_ == Role.REPLY);

            try
            {
                if (isTempRcvDest_)
                {     
                    // Gets the XmsSessionResource to share Connection_Session from the XmsConnection.
                    xmsRcvSessRes = GetNewXmsSessionResource(xmsRcvSessionResource_.XmsConnectionResource);
                    xmsRcvMsgCons = xmsRcvSessRes.Session.CreateConsumer(overrides.Destination, selector_);
                }
                else
                {
                    xmsRcvSessRes = xmsRcvSessionResource_;
                    xmsRcvMsgCons = xmsMsgConsumer_;
                }

                lock (xmsRcvSessRes.SessionLock)
                {
                    // Obtain the message
                    try
                    {
                        if (timeout == TimeSpan.Zero)
                        {
                            xmsMessage = xmsRcvMsgCons.ReceiveNoWait();
                        }
                        else
                        {
                            long timeoutMs = timeout == TimeSpan.MaxValue ? (long) 0 : (long) timeout.TotalMilliseconds;
                            xmsMessage = xmsRcvMsgCons.Receive(timeoutMs);
                        }
                    } catch (Exception)
                    {
                        // set unrecoverable exception
                        isExceptionUnRecoverable = true;
                        throw;
                    }
                    // Process the message
                    if (xmsMessage != null)
                    {
                        // we need to set the transaction enlistment flagfor every message we receive in XMS Client
                        if (transactional_)
                        {
                            isTransactionEnlisted = true;
                        }
                        // Construct the headers
                        try
                        {
                            // Constructs the msg details, in case epReplyChannel creation is in progress, this gets overrridden by RM Channel Listener properties anyway.
                            msgDetails = new XmsMessageDetails(xmsMessage);
                            if (role_ == Role.REQUEST)
                            {
                                // Replies sent by WMQ could have invalid format for WCF, causing error when the ConvertToWCFMessage is performed.
                                // XmsMessageEncoder.ValidateXMSReplyMessage() is used to validate the response message from the server.
                                XmsMessageEncoder.ValidateXMSReplyMessage(xmsMessage, endpointUri_);
                            }
                            wcfMessage = XmsMessageEncoder.ConvertToWCFMessage(xmsMessage, encoder_, bufferManager_);
                        }
                        catch (Exception ex)
                        {
                            if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", ex, 1);

                            if (isPoisonableRcv)
                            {
                                // Feature#14858, RULE#16
                                // poison behaviour only for input and reply roles
                                // ServiceModel framework cannot perform its own message validation

                                Exception ex2 = HandlePoisonMessage(xmsRcvMsgCons, xmsMessage, transactional_, endpointUri_);
                                
                                if (ex2 != null)
                                {
                                    // Rule#14
                                    isExceptionUnRecoverable = true;
                                    if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", ex2, 5);
                                    throw ex2;  // message has already been discarded
                                }
                                Exception e = ExceptionHelper.Create(typeof(CommunicationException),
                                            "POISON_MESSAGE_WCFCH0320",
                                            new Object[] { endpointUri_, xmsMessage.JMSMessageID },
                                            trace_, null, ex);

                                if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e, 6);
                                throw e;
                                // Poison Behaviour ends
                            }
                            // otherwise, just re-throw.
                            throw;
                        }

                        // Finally trace the received message
                        if (trace_.DebugEnabled)
                        {
                            if (wcfMessage != null) TraceHelper.WcfMessageReceived(wcfMessage);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e, 2);

                if (open_)
                    throw; // only re-throw if this cm hasn't been closed. Else allow the code to run 
                // to end and return null

                if (trace_.DebugEnabled) trace_.Debug("Exception ignored as closing", new Object[] { e });
            }
            finally
            {
                if (isTempRcvDest_ && xmsRcvSessRes != null)
                {                                       
                        xmsRcvSessRes.RemoveReference(true);                    
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", wcfMessage);
            return wcfMessage;
        }//Receive

        public void Commit()
        {
            if (trace_.EntryEnabled) trace_.Entry("Commit()");

            lock (thisLock_)
            {
                if (!open_)
                {
                    Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                        "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" },
                        trace_, this);

                    if (trace_.EntryEnabled) trace_.throwBlock("Commit()", e);
                    throw e;
                }
                if (transactional_)
                {

                    //Lock fix
                    if (isSharedSendRcvSessionResource_)
                    {
                        lock (xmsRcvSessionResource_.SessionLock)
                        {
                            xmsRcvSessionResource_.Session.Commit();
                        }
                    }
                    else
                    {
                        if (xmsRcvSessionResource_ != null)
                        {
                            lock (xmsRcvSessionResource_.SessionLock)
                            {
                                xmsRcvSessionResource_.Session.Commit();
                            }
                        }
                        if (xmsSendSessionResource_ != null)
                        {
                            lock (xmsSendSessionResource_.SessionLock)
                            {
                                xmsSendSessionResource_.Session.Commit();
                            }
                        }
                    }
                }
                else if (trace_.DebugEnabled) trace_.Debug("Commit called on non-transactional session", null);
            }

            if (trace_.EntryEnabled) trace_.Exit("Commit()");
        }//Commit

        public void Rollback()
        {
            if (trace_.EntryEnabled) trace_.Entry("Rollback()");

            lock (thisLock_)
            {
                if (!open_)
                {
                    Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                        "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" },
                        trace_, this);

                    if (trace_.EntryEnabled) trace_.throwBlock("Rollback()", e);
                    throw e;
                }
                if (transactional_)
                {
                    //Lock fix
                    if (isSharedSendRcvSessionResource_)
                    {
                        lock (xmsRcvSessionResource_.SessionLock)
                        {
                            xmsRcvSessionResource_.Session.Rollback();
                        }
                    }
                    else
                    {
                        if (xmsRcvSessionResource_ != null)
                        {
                            lock (xmsRcvSessionResource_.SessionLock)
                            {
                                xmsRcvSessionResource_.Session.Rollback();
                            }
                        }
                        if (xmsSendSessionResource_ != null)
                        {
                            lock (xmsSendSessionResource_.SessionLock)
                            {
                                xmsSendSessionResource_.Session.Rollback();
                            }
                        }
                    }
                }
                else if (trace_.DebugEnabled) trace_.Debug("Rollback called on non-transactional session", null);
            }

            if (trace_.EntryEnabled) trace_.Exit("Rollback()");
        }//Rollback

        /// <summary>
        /// Returns a clone of this object with the same configuration.
        /// It MUST have the same underlying XmsConnectionResource (which stores the Connection and ConnectionFactory) as the one cloned.
        /// All clones refer to the same connection and its associated sessions and endpoints (Consumer/Producer)
        /// </summary>
        /// <returns></returns>
        public Object Clone()
        {
            if (trace_.EntryEnabled) trace_.Entry("Clone()");

            XmsConnectionManager clone = null;

            lock (thisLock_)
            {
                if (closed_)
                {
                    Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                        "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "CLOSED" },
                        trace_, this);

                    if (trace_.EntryEnabled) trace_.throwBlock("Clone()", e);
                    throw e;
                }

                clone = new XmsConnectionManager(this.role_, this.jmsUri_, this.bindingElement_, this.encoder_, this.bufferManager_,
                                                this.transactional_, this.selector_, this.endpointUri_, this.remoteAddress_);

                // if already open, initialise this clone now
                if (open_)
                {
                    XmsConnectionResource xmsConnRes = null;
                    if (xmsSendSessionResource_ != null)
                        xmsConnRes = xmsSendSessionResource_.XmsConnectionResource;
                    else if (xmsRcvSessionResource_ != null)
                        xmsConnRes = xmsRcvSessionResource_.XmsConnectionResource;
                    clone.OpenInternal(xmsConnRes);
                }

            }

            if (trace_.EntryEnabled) trace_.Exit("Clone()", clone);
            return clone;
        }//Clone


        #endregion Publics

        #region Privates
        private void OpenInternal(XmsConnectionResource xmsConnRes)
        {
            if (trace_.EntryEnabled) trace_.Entry("OpenInternal(XmsConnectionResource)", new Object[] { xmsConnRes });

            InitialiseXmsResources(xmsConnRes);
            open_ = true;

            if (trace_.EntryEnabled) trace_.Exit("OpenInternal(XmsConnectionResource)");
        }//OpenInternal


        /// <summary>
        /// Initialises the XmsResources
        /// </summary>

        private void InitialiseXmsResources(XmsConnectionResource xmsConnRes)
        {
            if (trace_.EntryEnabled) trace_.Entry("InitialiseXmsResources(XmsConnectionResource)", new Object[] { xmsConnRes });
            //Lock fix
            this.isSharedSendRcvSessionResource_ = false;

            try
            {
                // Only creates the resources required for each cm based on its role.

                // Builds the send XmsConnectionResouce	only if role is OUTPUT or REQUEST or REPLY  
                if (role_ == Role.OUTPUT)
                {    // to create Connection only for OUTPUT.
                    this.xmsSendSessionResource_ = GetNewXmsSessionResource(xmsConnRes); // creates and return a SessionRegistry for Session using Connection passed which may be NULL
                    this.xmsRcvSessionResource_ = null;
                }
                else if (role_ == Role.REQUEST)
                {
                    this.xmsSendSessionResource_ = GetNewXmsSessionResource(xmsConnRes);
                    this.xmsRcvSessionResource_ = GetNewXmsSessionResource(this.xmsSendSessionResource_.XmsConnectionResource);
                }           
                else if (role_ == Role.INPUT)
                {
                    this.xmsSendSessionResource_ = null;
                    this.xmsRcvSessionResource_ = GetNewXmsSessionResource(xmsConnRes);                    
                }
                else if (role_ == Role.REPLY)
                {
                    this.xmsSendSessionResource_ = GetNewXmsSessionResource(xmsConnRes); // create new connection

                    if (transactional_)
                    {
                        // REPLY can only be on the same session for Tx Processing
                        this.xmsSendSessionResource_.AddReference(); // increases the reference count so that it doesnt get destroyed until all references are removed subsequently
                        this.xmsRcvSessionResource_ = xmsSendSessionResource_;
                        //Lock fix
                        this.isSharedSendRcvSessionResource_ = true;
                       
                    }
                    else
                    {
                        this.xmsRcvSessionResource_ = GetNewXmsSessionResource(this.xmsSendSessionResource_.XmsConnectionResource);
                    }
                    
                }

                // Defines the producer and consumer if destinations are specified
                if (this.sendDest_ != null)
                {
                    this.xmsMsgProducer_ = this.xmsSendSessionResource_.Session.CreateProducer(this.sendDest_);
                    this.isDefaultMsgProducer_ = true;
                    
                }
                // rcvDest can be null - for instance for a http balancer approach (jms: from the epr URI)
                // However in this situation, it is illegal for role to be Receiver.
                if (this.rcvDest_ != null)
                {
                    // rcvDest can be a valid model queue, and cannot be a valid model queue - if model
                    // a temp queue is created from the model at receive time.

                    try
                    {
                        this.xmsMsgConsumer_ = this.xmsRcvSessionResource_.Session.CreateConsumer(rcvDest_, selector_);
                    }
                    catch (XMSException  xmse)
                    {
                        if (trace_.EntryEnabled) trace_.catchBlock("InitialiseXmsResources(XmsConnectionResource)", xmse, 1);

                        if (this.role_ == Role.REQUEST
                            && "XMSWMQ2022".CompareTo(xmse.ErrorCode) == 0)
                        {
                            if (transactional_)
                            {
                                // neither RTx nor ATx support this  (A = Amalgamated, R= RequestReply)
                                FFDCHelper.WriteFFST("InitialiseXmsResources", "WCF014006", this, new Object[] { transactional_, xmse });
                                throw;
                            }
                            else
                            {
                                // set flag for new temp Q to be created at receive time
                                this.isTempRcvDest_ = true;

                                // will create temporary destination at receive time
                                if (trace_.DebugEnabled) trace_.Debug("Reply destination is a model q - useing temp reply destination", null);
                            }
                        }
                        else {
                            throw;
                        }

                    }
                }
            }
            catch (Exception)
            {
                if (this.xmsSendSessionResource_ != null)
                    this.xmsSendSessionResource_.RemoveReference(false);
                //Bug#17034
                if (this.xmsRcvSessionResource_ != null)
                    this.xmsRcvSessionResource_.RemoveReference(false);

                // reset relevant members                
                this.isTempRcvDest_ = false;
                this.isDefaultMsgProducer_ = false;
                this.isSharedSendRcvSessionResource_ = false;
                this.xmsMsgProducer_ = null;
                this.xmsMsgConsumer_ = null;
                                
                throw;
            }

            if (trace_.EntryEnabled) trace_.Exit("InitialiseXmsResources(XmsConnectionResource)");
        }//InitialiseXmsResources

        /// <summary>
        /// Validates whether connection factory provided is applicable to the role and client connection mode
        /// </summary>
        /// <param name="connFact"></param>
        private void ValidateConnectionFactory(IConnectionFactory[] connFact)
        {
            if (trace_.EntryEnabled) trace_.Entry("ValidateConnectionFactory(IConnectionFactory [ ])", new Object[] { connFact });

            for (int i = 0; i < connFact.Length; i++)
            {
                if ( ((IPropertyContext)connFact[i]).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 1 &&
                        ((IPropertyContext)connFact[i]).GetStringProperty("XMSC_WMQ_SSL_CIPHER_SPEC") != null)
                {
                    Exception e  = ExceptionHelper.Create(typeof(CommunicationException),
                        "MANAGED_SSL_NOT_SUPPORTED_WCFCH0204",
                        new Object[] { endpointUri_ },
                        trace_, null);

                    if (trace_.EntryEnabled) trace_.throwBlock("ValidateConnectionFactory(IConnectionFactory [ ])", e);
                    throw e;
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("ValidateConnectionFactory(IConnectionFactory [ ])");
        }//ValidateConnectionFactory


        /// <summary>
        /// Prepares the array of connection factories, and in this case also sets the temporary model queue name
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private IConnectionFactory[] PrepareConnectionFactory(JmsUri uri)
        {
            if (trace_.EntryEnabled) trace_.Entry("PrepareConnectionFactory(JmsUri)", new Object[] { uri });

            IConnectionFactory[] connFact = uri.ConnectionFactory;

            // If the customer has changed the Binding Element to a Managed binding, then we should
            // switch the connection mode of the CF if it was in ClientMode
           if ( this.clientConnectionMode_ == 1 )
            {
                foreach (IConnectionFactory cf in connFact)
                {
                    if (((IPropertyContext)cf).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 1)
                    {
                        ((IPropertyContext)cf).SetIntProperty("XMSC_WMQ_CONNECTION_MODE", 5);
                    }
                }
            }           

            if (this.role_ == Role.REQUEST && uri.ReplyDestination != null)
            {
                String tmpModel = uri.ReplyDestination.Name;
                foreach (IConnectionFactory cf in connFact)
                {
                    ((IPropertyContext)cf).SetStringProperty("XMSC_WMQ_TEMPORARY_MODEL", tmpModel);
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("PrepareConnectionFactory(JmsUri)", connFact);
            return connFact;
        }//PrepareConnectionFactory

        
        /// <summary>
        /// Determines the send and receive destinations to be used for configuration of producer and consumer
        /// </summary>
        /// <param name="role"></param>
        /// <param name="uri"></param>
        /// <param name="sendDest"></param>
        /// <param name="rcvDest"></param>
        private void PrepareDestinations(Role role, JmsUri uri, out IDestination sendDest, out IDestination rcvDest)
        {
            if (trace_.EntryEnabled) trace_.Entry("PrepareDestinations(Role,JmsUri,out IDestination,out IDestination)", new Object[] { role, uri, "sendDest : out", "rcvDest : out" });

            sendDest = null;
            rcvDest = null;

            // PREPARE SEND DESTINATION
            // All properties defined in URI can be defaulted here - otherwise specified on a per-transmission basis
            if (role == Role.OUTPUT || role == Role.REQUEST)
            {
                sendDest = uri.Destination;
                ((IPropertyContext) sendDest).SetStringProperty("deliveryMode", uri.Persistence);
                ((IPropertyContext) sendDest).SetStringProperty("timeToLive", uri.TimeToLive);
                ((IPropertyContext) sendDest).SetStringProperty("priority", uri.Priority);

                if (role == Role.REQUEST)
                    ((IPropertyContext) sendDest).SetBooleanProperty("mdWriteEnabled", true);
            }

            // PREPARE RECEIVE DESTINATION
            if (role == Role.REQUEST)
                rcvDest = uri.ReplyDestination;
            else if (role == Role.INPUT || role == Role.REPLY)
                rcvDest = uri.Destination;

            if (trace_.EntryEnabled) trace_.Exit("PrepareDestinations(Role,JmsUri,out IDestination,out IDestination)");
        }//PrepareDestinations

        /// <summary>
        /// Returns a new XmsSessionResource i.e. a new connection, and Session 
        /// </summary>
        /// <returns></returns>
        private XmsSessionResource GetNewXmsSessionResource(XmsConnectionResource xmsConnRes)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetNewXmsSessionResource(XmsConnectionResource)", new Object[] { xmsConnRes });

            XmsSessionResource s = null;
            if (xmsConnRes == null)
            {
                s = new XmsSessionResource(this.connFact_, this.endpointUri_, this.transactional_);
            }
            else
                s = new XmsSessionResource(xmsConnRes, this.transactional_);

            if (trace_.EntryEnabled) trace_.Exit("GetNewXmsSessionResource(XmsConnectionResource)", s);
            return s;
        }//GetNewXmsSessionResource


        #endregion Privates

        #region Static functions

        internal static Exception HandlePoisonMessage(IMessageConsumer msgConsumer, IMessage msg, Boolean transactional, String endpointURI)
        {
            Exception ex = null;
            if (msgConsumer != null && msg != null)
            {
                try
                {
                    ((XmsMessageConsumerImpl)msgConsumer).HandlePoisonMessage(msg);
                }
                catch (Exception e)
                {
                    // msg discard/backout has failed
                    if (transactional) {
                        ex = ExceptionHelper.Create(typeof(CommunicationException),
                            "POISON_MSG_ERROR_WCFCH0316",
                            new Object[] { endpointURI, msg.JMSMessageID },
                            trace_, null, e);
                    }else
                    {
                        ex = ExceptionHelper.Create(typeof(CommunicationException),
                            "POISON_MSG_ERROR_DISCARD_WCFCH0315",
                            new Object[] { endpointURI, msg.JMSMessageID },
                            trace_, null, e);
                    }

                }

            
            }

            return ex;

        }//HandlePoisonMessage

       internal static Exception HandlePoisonReplyMessage(IConnection conn, IDestination requestDest, IDestination replyDest, IMessage msg, Boolean transactional, String endpointURI)
        {
            Exception ex = null;

            
            
            if (requestDest != null && msg != null)
            {
                try
                {
                    // As per rule#22 
                    // Create a new Session, not shared with the Reply MDB.
                    // If Send() of response fails, the message should go to SYSTEM.BROKER.DEFAULT.STREAM queue even 
                    // if the Response Q is full.
                    ISession poisonSession = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                    try
                    {
                        ((XmsMessageConsumerImpl)poisonSession.CreateConsumer(requestDest)).HandlePoisonMessage(msg);
                    }
                    finally
                    {
                        try
                        {
                            poisonSession.Close(); // also closes the consumer created on it
                        }
                        catch (Exception)
                        {
                            // the message has been handled; a failure to close the session does not change that
                        }
                    }
                }
                catch (Exception e)
                {
                    string replyDestString = (replyDest == null) ? "<null>" : replyDest.ToString();
                    // msg discard/backout has failed
                    if (transactional)
                    {
                        ex = ExceptionHelper.Create(typeof(CommunicationException),
                            "POISON_REPLY_MSG_ERROR_WCFCH0323",
                            new Object[] { endpointURI, msg.JMSCorrelationID, replyDestString  },
                            trace_, null, e);
                    }
                    else
                    {
                        ex = ExceptionHelper.Create(typeof(CommunicationException),
                            "POISON_REPLY_MSG_ERROR_DISCARD_WCFCH0322",
                            new Object[] { endpointURI, msg.JMSCorrelationID, replyDestString  },
                            trace_, null, e);
                    }

                }


            }

            return ex;

        }//HandlePoisonReplyMessage



        #endregion Static functions
    }//XmsConnectionManager
}//namespace IBM.XMS.WCF
