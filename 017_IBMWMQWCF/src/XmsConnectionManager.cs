using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using IBM.XMS;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Manages XMS connections, sessions, producers and consumers for WCF.
    /// </summary>
    internal class XmsConnectionManager : IConnectionManager, ICloneable
    {
        /// <summary>
        /// The explicit values spread the roles apart. Only the names are compared in this file.
        /// </summary>
        public enum Role
        {
            INPUT,
            OUTPUT = 5,
            REQUEST = 10,
            REPLY = 15
        }

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsConnectionManager));

        // can use one lock for all non performing code
        private object thisLock_ = new object();


        // Role of this object
        private Role role_;

        // XMS administered objects
        private JmsUri jmsUri_;
        private IConnectionFactory[] connFact_;
        private IDestination sendDest_;
        private IDestination rcvDest_;
        private volatile bool isTempRcvDest_ = false;

        private MessageEncoder encoder_;
        private BufferManager bufferManager_;

        private bool transactional_;
        private string selector_;

        // The key URI of this destination
        private string endpointUri_;
        private EndpointAddress remoteAddress_;

        private SoapJmsIbmTransportBindingElement bindingElement_;
        private int clientConnectionMode_;

        private volatile bool open_ = false;
        private volatile bool closed_ = false;


        private XmsSessionResource xmsSendSessionResource_;
        private XmsSessionResource xmsRcvSessionResource_;

        private IMessageConsumer xmsMsgConsumer_;
        private IMessageProducer xmsMsgProducer_;
        private bool isDefaultMsgProducer_ = false;

        private bool isSharedSendRcvSessionResource_ = false;

        internal XmsConnectionManager(Role role,
                                   JmsUri jmsUri,
                                   SoapJmsIbmTransportBindingElement bindingElement,
                                   MessageEncoder encoder,
                                   BufferManager bufferManager,
                                   bool transactional,
                                   string selector,
                                   string endpointUri,
                                   EndpointAddress remoteAddress)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsConnectionManager(Role,JmsUri,SoapJmsIbmTransportBindingElement,MessageEncoder,BufferManager,bool,String,String,EndpointAddress)", new Object[] { role, jmsUri, bindingElement, encoder, bufferManager, transactional, selector, endpointUri, remoteAddress });

            // Missing required arguments are recorded as a failure report. Construction then
            // carries on.
            if (jmsUri == null || encoder == null
                    || bufferManager == null || bindingElement == null)
            { FFDCHelper.WriteFFST("XmsConnectionManager.constructor", "WCF014001", this, new object[] { jmsUri, encoder, bufferManager, bindingElement }); }

            // OUTPUT and REQUEST roles are not expected to be transactional. Such a combination is
            // recorded as a failure report.
            if (transactional)
            {
                if (role == Role.OUTPUT || role == Role.REQUEST)
                {
                    FFDCHelper.WriteFFST("XmsConnectionManager.constructor", "WCF014002", this, new object[] { transactional, role });
                }
            }

            role_ = role;
            jmsUri_ = jmsUri;
            encoder_ = encoder;
            bufferManager_ = bufferManager;
            transactional_ = transactional;
            selector_ = selector;
            endpointUri_ = endpointUri;
            remoteAddress_ = remoteAddress;

            bindingElement_ = bindingElement;

            clientConnectionMode_ = bindingElement_.ClientConnectionMode;

            connFact_ = PrepareConnectionFactory(jmsUri_);
            PrepareDestinations(role_, jmsUri_, out sendDest_, out rcvDest_);

            if (trace_.EntryEnabled) trace_.Exit("<init>XmsConnectionManager(Role,JmsUri,SoapJmsIbmTransportBindingElement,MessageEncoder,BufferManager,bool,String,String,EndpointAddress)");
        }

        public bool IsOpen
        {
            get { return open_; }         
        }

        public bool IsTemporaryDestination
        {
            get { return isTempRcvDest_; }
        }

        #region Lifecycle Methods

        public void Open()
        {
            if (trace_.EntryEnabled) trace_.Entry("Open()");

            lock (thisLock_)
            {
                // Once closed, a manager cannot be reopened. A new one must be obtained, for
                // example through a new channel factory.
                if (closed_)
                {
                    //Cannot re-open closed XmsConnectionManager
                    Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_OPEN_OBJ_WCFCH0001", new Object[] { "CLOSED" }, trace_, this);
                    if (trace_.EntryEnabled) trace_.throwBlock("Open()", e);
                    throw e;
                }

                if (!open_)
                {
                    //opening fresh
                    OpenInternal(null);
                }
                else
                {
                    //already open
                    //Add reference and dont throw exception
                    if (xmsSendSessionResource_ != null)
                        xmsSendSessionResource_.AddReference();
                    if (xmsRcvSessionResource_ != null)
                        xmsRcvSessionResource_.AddReference();
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("Open()");
        }

        public void Close(bool throwExceptions)
        {
            if (trace_.EntryEnabled) trace_.Entry("Close(bool)", new Object[] { throwExceptions });

            lock (thisLock_)
            {
                if (open_)
                {
                    //Dont allow this connection manager to be used to open new resource if it has been closed once
                    //Let the user create a new channel factory and channel if they want to.
                    //This simplifies handling of cleanups
                    if (xmsSendSessionResource_ != null)
                    {
                        // Only the call that drops the last reference marks the manager closed.
                        // Earlier calls that match extra Open calls leave it usable. The check
                        // runs before RemoveReference, while the count still includes this caller.
                        if (xmsSendSessionResource_.ReferenceCount == 1)
                        {
                            open_ = false;
                            closed_ = true;
                        }
                        xmsSendSessionResource_.RemoveReference(throwExceptions);
                    }

                    // The receive side is checked on its own, so the manager closes when either
                    // resource reaches its last reference.
                    if (xmsRcvSessionResource_ != null)
                    {
                        if (xmsRcvSessionResource_.ReferenceCount == 1)
                        {
                            open_ = false;
                            closed_ = true;
                        }
                        xmsRcvSessionResource_.RemoveReference(throwExceptions);
                    }
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("Close(bool)");
        }
        #endregion

        public IDestination CreateTemporaryDestination()
        {
            if (trace_.EntryEnabled) trace_.Entry("CreateTemporaryDestination()");

            IDestination result = null;
            lock (thisLock_)
            {
                if (!open_)
                {
                    // Cannot call CreateTemporaryDestination on a non-open XmsConnectionManager
                    Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" }, trace_, this);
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

                // A temporary queue is created under the session lock, so it cannot overlap a send
                // or receive on the same session. The send session is used first if one exists.
                lock (sessionLock)
                {
                    result = session.CreateTemporaryQueue();
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("CreateTemporaryDestination()", result);
            return result;
        }

        /// <summary>
        /// A null destination is ignored. Otherwise the temporary queue is disposed.
        /// </summary>
        public void DestroyTemporaryDestination(IDestination tempDest)
        {
            if (trace_.EntryEnabled) trace_.Entry("DestroyTemporaryDestination(IDestination)", new Object[] { tempDest });
            if (tempDest != null)
            {
                ((IDisposable)tempDest).Dispose();
            }
            if (trace_.EntryEnabled) trace_.Exit("DestroyTemporaryDestination(IDestination)");
        }

        #region Outbound Methods (including Request session)
        public void Send(Message wcfMessage, XmsMessageDetails overrides, out bool isExceptionUnRecoverable)
        {
            if (trace_.EntryEnabled) trace_.Entry("Send(Message,XmsMessageDetails,out bool)", new Object[] { wcfMessage, overrides, "isExceptionUnRecoverable : out" });

            isExceptionUnRecoverable = false;

            // A null overrides value is replaced by an empty one, so every "Set" flag below reads
            // false and the defaults apply.
            overrides = overrides == null ? new XmsMessageDetails() : overrides;
            if (!open_)
            {
                // Cannot call Send on a non-open XmsConnectionManager
                Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" }, trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)",e,1);
                throw e;
            }

            if (role_ != Role.OUTPUT && role_ != Role.REQUEST && role_ != Role.REPLY)
            {
                // Cannot call Send on for the role of XmsConnectionManager
                Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { role_ }, trace_, this, null, "WCF001003");
                if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", e,2);
                throw e;
            }

            // This condition is supposed to happen only if the SessionModel property of an administered object is not set in PSCF Control Panel.
            // But we need to handle it at runtime also because user can specify some other session model for the default property value.
            if (xmsSendSessionResource_ == null || (xmsMsgProducer_ == null && !overrides.DestinationSet))
            {
                FFDCHelper.WriteFFST("Send", "WCF014004", this, new object[] { xmsSendSessionResource_, xmsMsgProducer_, overrides.DestinationSet });
            }

            String action = null;
            ArraySegment<byte> wcfMessageBytes = new ArraySegment<byte>();

            bool isReply = role_ == Role.REPLY;
            // INPUT is counted here although Send rejects that role above, so in practice only
            // OUTPUT sends one-way.
            bool isOneWay = role_ == Role.OUTPUT || role_ == Role.INPUT;
            byte[] messageId = overrides.MessageIdSet ? overrides.MessageIdAsBytes : null;
            string correlationID = overrides.CorrelationIdSet ? overrides.CorrelationId : null;
            IDestination destToUse = overrides.DestinationSet ? overrides.Destination : sendDest_;
            // If no reply destination is given, the one from the URI is used. It may be null when
            // the reply queue is temporary.
            IDestination replyDestToUse = overrides.ReplyDestinationSet ? overrides.ReplyDestination : (IDestination)jmsUri_.ReplyDestination;

            try
            {
                // A null message sends an empty body. The default ArraySegment has a null Array,
                // and the finally block returns only a non-null Array.
                if (wcfMessage != null)
                {
                    if (trace_.DebugEnabled)
                    {
                        if (role_ == Role.REPLY)
                        {
                            TraceHelper.WcfResponseSent(wcfMessage);
                        }
                        else
                        {
                            TraceHelper.WcfMessageSent(wcfMessage);
                        }
                    }
                    action = wcfMessage.Headers.Action;
                    wcfMessageBytes = XmsMessageEncoder.EncodeWCFMessage(wcfMessage, remoteAddress_, encoder_, bufferManager_);
                }

                // The session lock covers building the message, switching producers and sending,
                // so two threads never use one session at once.
                lock (xmsSendSessionResource_.SessionLock)
                {
                    IMessage xmsMsg;
                    if (role_ == Role.REPLY)
                    {
                        // Replies are written as text messages only when the reply format is
                        // MQSTR. Any other value, or none, gives a bytes message.
                        if (jmsUri_.ReplyMsgFormat == "MQSTR")
                        {
                            if (trace_.DebugEnabled) { trace_.Debug("ReplyMsgFormat is set to MQSTR"); }
                            xmsMsg = xmsSendSessionResource_.Session.CreateTextMessage();
                            XmsMessageEncoder.WriteSoapJMSReplyMessageContents((ITextMessage)xmsMsg, wcfMessageBytes, messageId, correlationID);
                        }
                        else
                        {

                            if (trace_.DebugEnabled) { trace_.Debug("ReplyMsgFormat is set to none or is not set"); }
                            xmsMsg = xmsSendSessionResource_.Session.CreateBytesMessage();
                            XmsMessageEncoder.WriteSoapJMSReplyMessageContents((IBytesMessage)xmsMsg, wcfMessageBytes, messageId, correlationID);
                        }

                    }
                    else
                    {
                        xmsMsg = xmsSendSessionResource_.Session.CreateBytesMessage();
                        XmsMessageEncoder.WriteSoapJMSRequestMessageContents((IBytesMessage)xmsMsg,
                                                                             wcfMessageBytes.Array, wcfMessageBytes.Offset, wcfMessageBytes.Count,
                                                                             replyDestToUse, jmsUri_.ToString(),
                                                                             jmsUri_.TargetService, action,
                                                                             messageId, correlationID, isOneWay);
                    }

                    try
                    {
                        // An explicit message ID needs mdWriteEnabled on the destination before
                        // the send. This sets the flag on the destination object itself, which may
                        // be the shared default.
                        if (messageId != null)
                        {
                            destToUse.SetBooleanProperty("mdWriteEnabled", true);
                        }

                        // Moving away from using sessionModel properties in MDA- now create a producer for each send unless unchanged
                        if (xmsMsgProducer_ == null ||  
								((isDefaultMsgProducer_ == false || overrides.DestinationSet) 
								 && xmsMsgProducer_.Destination.ToString().Equals(destToUse.ToString()) == false))
                        {
                            if (xmsMsgProducer_ != null)
                                xmsMsgProducer_.Close();

                            xmsMsgProducer_ = xmsSendSessionResource_.Session.CreateProducer(destToUse);
                            isDefaultMsgProducer_ = false;
                        }


                        // Explicit send properties override the delivery mode, priority and time
                        // to live. Otherwise the producer's defaults apply.
                        if (overrides.SendPropertiesSet)
                        {
                            xmsMsgProducer_.Send(xmsMsg, overrides.SendProperties.DeliveryMode, overrides.SendProperties.Priority, overrides.SendProperties.TimeToLive);
                        }
                        else
                        {
                            xmsMsgProducer_.Send(xmsMsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,XmsMessageDetails,out bool)", ex,1);
                        // Only a failed reply is moved aside, onto the handling for the request
                        // destination. Failures on requests and one-way messages are rethrown
                        // unchanged.
                        if (isReply)
                        {
                            //Only handle reply message in the poison msg queue if invalid reply msg error occured
                            //If reply msg is poison due to a runtime. just throw the exception

                            // Handle unrecoverable soap message
                            // set delivery mode of msg to one specified in the binding
                            xmsMsg.JMSDeliveryMode = overrides.SendProperties.DeliveryMode;
                            Exception e = HandlePoisonReplyMessage(xmsSendSessionResource_.XmsConnectionResource.Connection, rcvDest_, destToUse, xmsMsg, transactional_, endpointUri_);
                            // A non-null result means the reply could not be moved aside. It is
                            // flagged as unrecoverable.
                            if (e != null)
                            {
                                isExceptionUnRecoverable = true;
                                if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", e,3);
                                throw e;
                            }

                            // Invalid SOAP Reply message
                            e = ExceptionHelper.Create(typeof(CommunicationException), "POISON_MESSAGE_REPLY_WCFCH0321", new Object[] { endpointUri_, xmsMsg.JMSCorrelationID, destToUse.ToString() }, trace_, null, ex);
                            if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", e,4);
                            throw e;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,XmsMessageDetails,out bool)", e,2);
                // if Send fails, it may be because we are closing down
                if (open_)
                {
                    throw;
                }
                else
                {
                    if (trace_.DebugEnabled) { trace_.Debug("Exception ignored as closing", new Object[] { e }); }
                    // else we are closing, so ignore the exception and report that we are not open
                    Exception e2 = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" }, trace_, this);
                    if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,XmsMessageDetails,out bool)", e2,7);
                    throw e2;
                }
            }
            finally
            {
                if (wcfMessageBytes.Array != null)
                {
                    bufferManager_.ReturnBuffer(wcfMessageBytes.Array);
                }
            }
        }

        #endregion
     
        #region Inbound methods (including Reply session)
        public Message Receive(TimeSpan timeout, XmsReceiveProps overrides, out XmsMessageDetails msgDetails, out bool isExceptionUnRecoverable, out bool isTransactionEnlisted)
        {
            if (trace_.EntryEnabled) trace_.Entry("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", new Object[] { timeout, overrides, "msgDetails : out", "isExceptionUnRecoverable : out", "isTransactionEnlisted : out" });

            isExceptionUnRecoverable = false;
            isTransactionEnlisted = false;
            msgDetails = null;
            overrides = (overrides == null) ? new XmsReceiveProps() : overrides;

            Message result = null;
            IMessage xmsMsg = null;

            XmsSessionResource tempXmsSessionResource = null;
            IMessageConsumer tempXmsMsgConsumer = null;

            if (!open_)
            {
                // Cannot call Receive on a non-open XmsConnectionManager
                Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" }, trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e,1);
                throw e;
            }

            if (role_ != Role.INPUT && role_ != Role.REPLY && role_ != Role.REQUEST)
            {
                // Cannot call Receive on for the role of XmsConnectionManager
                Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { role_ }, trace_, this, null, "WCF001003");
                if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e,2);
                throw e;
            }
            if (timeout < TimeSpan.Zero)
            {
                // Cannot call Receive with invalid timeout
                Exception e = ExceptionHelper.Create(typeof(System.ArgumentOutOfRangeException), "INVALID_TIMEOUT_WCFCH0004", new Object[] { timeout }, trace_, null);
                if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e,3);
                throw e;
            }

            // A temporary receive destination requires a caller-supplied destination and is never
            // transactional. Otherwise a standing consumer must already exist.
            if (xmsRcvSessionResource_ == null
                    || (isTempRcvDest_ == false && xmsMsgConsumer_ == null)
                    || (isTempRcvDest_ == true && (overrides.DestinationSet == false || transactional_ == true)))
            {
                FFDCHelper.WriteFFST("Receive", "WCF014005", this, new object[] { isTempRcvDest_, xmsRcvSessionResource_, xmsMsgConsumer_, overrides.DestinationSet, transactional_ });
            }

            // INPUT and REPLY receive incoming requests, so they qualify for poison-message
            // handling.
            bool isRequestOrOneway = role_ == Role.INPUT || role_ == Role.REPLY;
           

            try
            {
                // With a temporary reply queue, each call builds its own session and consumer on
                // the shared connection, using the destination the caller supplies. The finally
                // block releases that session whether or not a message arrived.
                if (isTempRcvDest_)
                {
                    tempXmsSessionResource = GetNewXmsSessionResource(xmsRcvSessionResource_.XmsConnectionResource);
                    tempXmsMsgConsumer = tempXmsSessionResource.Session.CreateConsumer(overrides.Destination, selector_);
                }
                else
                {
                    tempXmsSessionResource = xmsRcvSessionResource_;
                    tempXmsMsgConsumer = xmsMsgConsumer_;
                }

                lock (tempXmsSessionResource.SessionLock)
                {
                    try
                    {
                        // A zero timeout polls without waiting.
                        if (timeout == TimeSpan.Zero)
                        {
                            xmsMsg = tempXmsMsgConsumer.ReceiveNoWait();
                        }
                        else
                        {
                            // TimeSpan.MaxValue maps to 0, which XMS treats as wait indefinitely.
                            // Any other value is passed in whole milliseconds, so 1.5 seconds
                            // becomes 1500.
                            long timeout_l = (timeout == TimeSpan.MaxValue) ? 0 : (long)timeout.TotalMilliseconds;
                            xmsMsg = tempXmsMsgConsumer.Receive(timeout_l);
                        }
                    }
                    catch (Exception)
                    {
                        // Protect against stack traces / FFDCs trying to print out invalid JMS state
                        // later, as this may be the point at which other mappings hit errors
                        isExceptionUnRecoverable = true;
                        throw;
                    }


                    if (xmsMsg != null)
                    {
                        // A received message in a transactional session belongs to the open
                        // transaction until Commit or Rollback is called.
                        if (transactional_)
                            isTransactionEnlisted = true;

                        try
                        {
                            msgDetails = new XmsMessageDetails(xmsMsg);

                            //For roundtrip request messages we need to validate the reply message contents to
                            //ensure compliance with WCF/SOAP and the reply transport requirements
                            if (role_ == Role.REQUEST)
                            {
                                XmsMessageEncoder.ValidateXMSReplyMessage(xmsMsg, endpointUri_);
                            }

                            result = XmsMessageEncoder.ConvertToWCFMessage(xmsMsg, encoder_, bufferManager_);
                        }
                        catch (System.Exception e)
                        {
                            //Only handle oneway and reply messages in the poison msg queue. Never request messages
                            //If message is poison due to a runtime.. we need to allow this exception to be thrown to
                            //the client.

                            if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e,1);
                            // Malformed one-way and request-service messages are moved aside
                            // through the consumer, so they are not received again and again. On
                            // the REQUEST side the error goes straight to the caller.
                            if (isRequestOrOneway)
                            {
                                //If we pass invalid SOAP message content (e.g. non XML, non WCF etc.). Handle poison message for queue msg provider
                                Exception e2 = HandlePoisonMessage(tempXmsMsgConsumer, xmsMsg, transactional_, endpointUri_);
                                // A non-null result means the message could not be moved aside.
                                // The caller is told the error is unrecoverable.
                                if (e2 != null)
                                {
                                    // Unable to handle the poison message...
                                    isExceptionUnRecoverable = true;
                                    if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e2,5);
                                    throw e2;
                                }

                                // Invalid SOAP message
                                e = ExceptionHelper.Create(typeof(CommunicationException), "POISON_MESSAGE_WCFCH0320", new Object[] { endpointUri_, xmsMsg.JMSMessageID }, trace_, null, e);
                                if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e,6);
                                throw e;
                            }
                            else
                            {
                                throw;
                            }
                        }


                        if (trace_.DebugEnabled)
                        {
                            //TRACE- log the received message to MSG.
                            if (result != null)
                            {
                                TraceHelper.WcfMessageReceived(result);
                            }
                        }

                    }
                }
            

            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", e,2);
                // if Receive fails, it may be because we are closing down
                // in which case, the receive fails without error
                if (open_)
                {
                    throw;
                }
                else
                {
                    if (trace_.DebugEnabled) { trace_.Debug("Exception ignored as closing", new Object[] { e }); }

                    // else we are closing, so ignore the exception
                }
            }
            finally
            {
                // Only the per-call temporary session is released here. The standing receive
                // session stays open for later calls.
                if (isTempRcvDest_ && tempXmsSessionResource != null)
                {
                    tempXmsSessionResource.RemoveReference(true);
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("Receive(TimeSpan,XmsReceiveProps,out XmsMessageDetails,out bool,out bool)", result);

            return result;
        }

        #endregion

        #region Transaction methods

        public void Commit()
        {
            if (trace_.EntryEnabled) trace_.Entry("Commit()");

            lock (thisLock_)
            {
                if (!open_)
                {
                    // Cannot call Commit on a non-open XmsConnectionManager
                    Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" }, trace_, this);
                    if (trace_.EntryEnabled) trace_.throwBlock("Commit()", e);
                    throw e;
                }

                if (transactional_)
                {
                    // With a shared session the send and receive fields refer to one resource, so
                    // a single commit covers both. Committing it twice would commit a second,
                    // unrelated unit of work.
                    if (isSharedSendRcvSessionResource_)
                    {
                        lock (xmsRcvSessionResource_.SessionLock)
                        {
                            xmsRcvSessionResource_.Session.Commit();
                        }
                        if (trace_.EntryEnabled) trace_.Exit("Commit()");
                        return;
                    }

                    //locks released in the correct order due to stack sequencing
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
                else
                {
                    if (trace_.DebugEnabled)
                        // Commit should not be called on a non-transactional XmsConnectionManager
                        trace_.Debug("Commit called on non-transactional session", null);
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("Commit()");
        }

        public void Rollback()
        {
            if (trace_.EntryEnabled) trace_.Entry("Rollback()");

            lock (thisLock_)
            {
                if (!open_)
                {
                    // Cannot call Rollback on a non-open XmsConnectionManager
                    Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "NOT_OPEN" }, trace_, this);
                    if (trace_.EntryEnabled) trace_.throwBlock("Rollback()", e);
                    throw e;
                }

                if (transactional_)
                {
                    // With a shared session a single rollback covers both the receive and the send
                    // side.
                    if (isSharedSendRcvSessionResource_)
                    {
                        lock (xmsRcvSessionResource_.SessionLock)
                        {
                            xmsRcvSessionResource_.Session.Rollback();
                        }
                        if (trace_.EntryEnabled) trace_.Exit("Rollback()");
                        return;
                    }

                    // The receive session is rolled back first, in the same order Commit uses.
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
                else
                {
                    if (trace_.DebugEnabled)
                        // Rollback should not be called on a non-transactional XmsConnectionManager
                        trace_.Debug("Rollback called on non-transactional session", null);
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("Rollback()");
        }

        #endregion

        #region Clone
        public Object Clone()
        {
            if (trace_.EntryEnabled) trace_.Entry("Clone()");

            XmsConnectionManager result = null;
            /* Dont allow object to be cloned once it has been closed */
            lock (thisLock_)
            {
                if (closed_)
                {
                    //Cannot Clone closed XmsConnectionManager
                    Exception e = ExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "CLOSED" }, trace_, this);
                    if (trace_.EntryEnabled) trace_.throwBlock("Clone()", e);
                    throw e;
                }

                // Need to clone available physical resources for send/recv/reply sesssions too if present
                result = new XmsConnectionManager(role_, jmsUri_, bindingElement_,
                                              encoder_, bufferManager_, transactional_,
                                              selector_, endpointUri_, remoteAddress_);

                if (open_)
                {
                    XmsConnectionResource xmsConnRes = null;
                    if (xmsSendSessionResource_ != null)
                    {
                        xmsConnRes = xmsSendSessionResource_.XmsConnectionResource;
                    }
                    else if (xmsRcvSessionResource_ != null)
                    {
                        xmsConnRes = xmsRcvSessionResource_.XmsConnectionResource;
                    }

                    // The send session's connection is used first. A REQUEST role makes both
                    // sessions on one connection, so either choice gives the same connection.
                    result.OpenInternal(xmsConnRes);
                }

            }

            if (trace_.EntryEnabled) trace_.Exit("Clone()", result);
            return result;
        }
        #endregion

        /// <summary>
        /// Runs under the caller's lock, from Open or Clone. open_ is set only after every resource
        /// is built.
        /// </summary>
        private void OpenInternal(XmsConnectionResource xmsConnRes)
        {
            if (trace_.EntryEnabled) trace_.Entry("OpenInternal(XmsConnectionResource)", new Object[] { xmsConnRes });

            // Dont lock as this is called from locked Open and Clone methods

            InitialiseXmsResources(xmsConnRes);

            open_ = true;

            if (trace_.EntryEnabled) trace_.Exit("OpenInternal(XmsConnectionResource)");
        }

        private void InitialiseXmsResources(XmsConnectionResource xmsConnRes)
        {
            if (trace_.EntryEnabled) trace_.Entry("InitialiseXmsResources(XmsConnectionResource)", new Object[] { xmsConnRes });

            // Reset on each open, because only the transactional REPLY branch shares one session.
            isSharedSendRcvSessionResource_ = false;

            try
            {
                if (role_ == Role.OUTPUT)
                {
                    xmsSendSessionResource_ = GetNewXmsSessionResource(xmsConnRes);
                    xmsRcvSessionResource_ = null;
                }
                else if (role_ == Role.REQUEST)
                {
                    xmsSendSessionResource_ = GetNewXmsSessionResource(xmsConnRes);
                    // The reply session is created on the same connection as the send session, so
                    // one connection serves both.
                    xmsRcvSessionResource_ = GetNewXmsSessionResource(xmsSendSessionResource_.XmsConnectionResource);
                }
                else if (role_ == Role.INPUT)
                {
                    xmsSendSessionResource_ = null;
                    xmsRcvSessionResource_ = GetNewXmsSessionResource(xmsConnRes);
                }
                else if (role_ == Role.REPLY)
                {
                    xmsSendSessionResource_ = GetNewXmsSessionResource(xmsConnRes);

                    // When transactional, the reply is sent and the request is received on one
                    // shared session, so both commit or roll back together. AddReference balances
                    // the second field that now points at the same resource, so each field's
                    // RemoveReference drops one reference.
                    if (transactional_)
                    {
                        // When transactional you must use the same XMS session for receive and send in a REQUEST/REPLY (roundtrip scenario)
                        // In this XMS.NET client binding code base that would mean using 1 session as the response message must be
                        // sent from the pick-up of the request in ReplyService before the ReplyService's receive session is committed.
                        // To get around this part of the rule I allow the send session to be used as the receive session rather than 
                        // create a different session. The send session is only used for send application messages anyhow.

                        xmsSendSessionResource_.AddReference();
                        xmsRcvSessionResource_ = xmsSendSessionResource_;
                        isSharedSendRcvSessionResource_ = true;
                    }
                    else
                    {
                        xmsRcvSessionResource_ = GetNewXmsSessionResource(xmsSendSessionResource_.XmsConnectionResource);
                    }
                }

                // This builds the underlying producer and consumer
                if (sendDest_ != null)
                {
                    xmsMsgProducer_ = xmsSendSessionResource_.Session.CreateProducer(sendDest_);
                    isDefaultMsgProducer_ = true;
                }

                //If rcvDest is null it is request role and doesn't have preconfigured reply destination in the WCF code path
                if (rcvDest_ != null)
                {
                    try
                    {
                        xmsMsgConsumer_ = xmsRcvSessionResource_.Session.CreateConsumer(rcvDest_, selector_);
                    }
                    catch (XMSException e)
                    {
                        if (trace_.EntryEnabled) trace_.catchBlock("InitialiseXmsResources(XmsConnectionResource)", e,1);
                        // Only a REQUEST role that gets this specific error code falls back to a
                        // temporary reply queue. Every other consumer failure is rethrown.
                        if (role_ == Role.REQUEST && "XMSWMQ2022".CompareTo(e.ErrorCode) == 0)
                        {
                            //User defined reply has not been specified so use temporaryModel dynamic queue
                            if (transactional_)
                            {
                                //A transactional request on a temporary dynamic reply queue is not supported
                                FFDCHelper.WriteFFST("InitialiseXmsResources", "WCF014006", this, new object[] { transactional_, e });
                                throw;
                            }
                            else
                            {
                                // For non-transactional setups we are able to use a generic temporary queue.
                                isTempRcvDest_ = true;
                                if (trace_.DebugEnabled) trace_.Debug("Reply destination is a model q - useing temp reply destination");
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (xmsSendSessionResource_ != null)
                {
                    xmsSendSessionResource_.RemoveReference(false);
                }
                if (xmsRcvSessionResource_ != null)
                {
                    xmsRcvSessionResource_.RemoveReference(false);
                }
                isTempRcvDest_ = false;
                isDefaultMsgProducer_ = false;
                isSharedSendRcvSessionResource_ = false;
                xmsMsgProducer_ = null;
                xmsMsgConsumer_ = null;

                throw;
            }

            if (trace_.EntryEnabled) trace_.Exit("InitialiseXmsResources(XmsConnectionResource)");
        }

        /** Check the connection factory details to see if the client side is configured correctly */
        private void ValidateConnectionFactory(IConnectionFactory[] connFact)
        {
            if (trace_.EntryEnabled) trace_.Entry("ValidateConnectionFactory(IConnectionFactory [ ])", new Object[] { connFact });

            // A client connection with an SSL cipher spec set is rejected before any connection is
            // made.
            for (int i = 0; i < connFact.Length; i++)
            {
                // Check if an SSL cipher spec is set on a client connection
                if ((((IPropertyContext)connFact[i]).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 1) &&
                    (((IPropertyContext)connFact[i]).GetStringProperty("XMSC_WMQ_SSL_CIPHER_SPEC") != null))
                {
                    Exception e = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "MANAGED_SSL_NOT_SUPPORTED_WCFCH0204", new Object[] { endpointUri_ }, trace_, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("ValidateConnectionFactory(IConnectionFactory [ ])", e);
                    throw e;
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("ValidateConnectionFactory(IConnectionFactory [ ])");
        }
        
        private IConnectionFactory[] PrepareConnectionFactory(JmsUri uri)
        {
            if (trace_.EntryEnabled) trace_.Entry("PrepareConnectionFactory(JmsUri)", new Object[] { uri });

            IConnectionFactory[] result = uri.ConnectionFactory;

            // Changes the connection mode from 1 to 5 on every factory in the URI. These are the
            // URI's own factory objects, so the change persists on them.
            if (clientConnectionMode_ == 1)
            {
                // Rather than mapping in client, we could let the code do it through
                // the connection code, although this means a later failure...

                foreach (IConnectionFactory cf in result)
                {
                    if (((IPropertyContext)cf).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 1)
                    {
                        ((IPropertyContext)cf).SetIntProperty("XMSC_WMQ_CONNECTION_MODE", 5);
                    }
                }
            }

            // the connection factories might need customisation with a temporary model if defaults are not set from mda
            if (role_ == Role.REQUEST && uri.ReplyDestination != null)
            {
                String temporaryModel = ((IDestination)uri.ReplyDestination).Name;
                foreach (IConnectionFactory cf in result)
                {
                    ((IPropertyContext)cf).SetStringProperty("XMSC_WMQ_TEMPORARY_MODEL", temporaryModel);
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("PrepareConnectionFactory(JmsUri)", result);
            return result;
        }

        private void PrepareDestinations(XmsConnectionManager.Role role, JmsUri uri, out IDestination sendDest, out IDestination rcvDest)
        {
            if (trace_.EntryEnabled) trace_.Entry("PrepareDestinations(Role,JmsUri,out IDestination,out IDestination)", new Object[] { role, uri, "sendDest : out", "rcvDest : out" });

            sendDest = null;
            rcvDest = null;

            // Send properties are stored on the URI's own destination object, so every sender that
            // uses it sees the same settings.
            if (role == Role.OUTPUT || role == Role.REQUEST)
            {
                sendDest = uri.Destination;

                /* default destination is not a clone, and it is not aware of send properties, 
                 * therefore these properties need to be set and remembered by the destination. */

                sendDest.SetStringProperty("deliveryMode", uri.Persistence);
                sendDest.SetStringProperty("timeToLive", uri.TimeToLive);
                sendDest.SetStringProperty("priority", uri.Priority);

                if (role == Role.REQUEST)
                {
                    sendDest.SetBooleanProperty("mdWriteEnabled", true);
                }
            }

            // For REQUEST, the receive side is the reply destination, or null when none is set.
            if (role == Role.REQUEST)
            {
                // If we are in a roundtrip scenario the rcvDest will be the replyDest from the server if set, otherwise
                // the consumer will be created with a tempQ url (i.e. rcvDest will be null)
                rcvDest = (IDestination)uri.ReplyDestination;
            }
            else if (role == Role.INPUT || role == Role.REPLY)
            {
                rcvDest = (IDestination)uri.Destination;
            }

            if (trace_.EntryEnabled) trace_.Exit("PrepareDestinations(Role,JmsUri,out IDestination,out IDestination)");
        }

        private XmsSessionResource GetNewXmsSessionResource(XmsConnectionResource xmsConnRes)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetNewXmsSessionResource(XmsConnectionResource)", new Object[] { xmsConnRes });

            XmsSessionResource result = null;

            // Without an existing connection, a new one is created for this session. With one, the
            // session shares it.
            if (xmsConnRes == null)
            {
                // NOTE: Each call to here can only create a new XmsConnection if required by not passing in
                //       an existing connection. I.e. XA True would attempt to create a new XA capable 
                //       XmsConnectionResource for each call to the constructor below which demands one 
                //       resource per session at the moment.
                result = new XmsSessionResource(connFact_, endpointUri_, transactional_);
            }
            else
            {
                // Create a session from the passed in connection
                result = new XmsSessionResource(xmsConnRes, transactional_);
            }


            if (trace_.EntryEnabled) trace_.Exit("GetNewXmsSessionResource(XmsConnectionResource)", result);
            return result;
        }

        #region Static Methods
        /// <summary>
        /// Returns null when the message was moved aside or nothing was passed in. Otherwise it
        /// returns the exception for the caller to throw. The message text depends on whether the
        /// session is transactional.
        /// </summary>
        internal static Exception HandlePoisonMessage(IMessageConsumer msgConsumer, IMessage msg, bool transactional, string endpointURI)
        {
            // The return parameter indicates where we succeeded in handling the poison
            // message and are able to continue normal operation, or whether we need
            // to throw an exception indicating an unrecoverable error

            Exception ex = null;

            if (msgConsumer != null && msg != null)
            {
                try
                {
                    ((IBM.XMS.Client.Impl.XmsMessageConsumerImpl)msgConsumer).HandlePoisonMessage(msg);
                }
                catch (Exception e)
                {
                    if (transactional)
                    {
                        ex = ExceptionHelper.Create(typeof(CommunicationException), "POISON_MSG_ERROR_WCFCH0316", new Object[] { endpointURI, msg.JMSMessageID }, trace_, null, e);
                    }
                    else
                    {
                        ex = ExceptionHelper.Create(typeof(CommunicationException), "POISON_MSG_ERROR_DISCARD_WCFCH0315", new Object[] { endpointURI, msg.JMSMessageID }, trace_, null, e);
                    }
                }
            }
            return ex;
        }

        /// <summary>
        /// Moves a failed reply aside by way of a consumer on the request destination. It returns
        /// null on success, or when there is no request destination or message.
        /// </summary>
        internal static Exception HandlePoisonReplyMessage(IConnection conn, IDestination requestDest, IDestination replyDest, IMessage msg, bool transactional, string endpointURI)
        {
            Exception ex = null;

            if (requestDest != null && msg != null)
            {
                try
                {
                    IMessageConsumer msgConsumer;
                    // A new non-transacted, auto-acknowledge session on the given connection is
                    // used, so this step is not part of any open transaction.
                    ISession poisonSession = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                    try
                    {
                        msgConsumer = poisonSession.CreateConsumer(requestDest);
                        ((IBM.XMS.Client.Impl.XmsMessageConsumerImpl)msgConsumer).HandlePoisonMessage(msg);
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
                    string replyDestName = replyDest == null ? "<null>" : replyDest.ToString();
                    if (transactional)
                    {
                        ex = ExceptionHelper.Create(typeof(CommunicationException), "POISON_REPLY_MSG_ERROR_WCFCH0323", new Object[] { endpointURI, msg.JMSCorrelationID, replyDestName }, trace_, null, e);
                    }
                    else
                    {
                        ex = ExceptionHelper.Create(typeof(CommunicationException), "POISON_REPLY_MSG_ERROR_DISCARD_WCFCH0322", new Object[] { endpointURI, msg.JMSCorrelationID, replyDestName }, trace_, null, e);
                    }
                }
            }
            return ex;
        }
        #endregion
    }
}
