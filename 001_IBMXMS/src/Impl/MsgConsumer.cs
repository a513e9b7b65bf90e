using System;
using System.Collections.Generic;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;




namespace IBM.XMS.Impl
{
/// <summary>
/// Consumer for one destination with two exclusive modes: synchronous Receive calls, or delivery to
/// a registered MessageListener on the core callback thread. After close, every public member
/// except Close and Dispose throws IllegalStateException through CheckClosed.
/// </summary>
internal class MsgConsumer : PropertyContext, IMessageConsumer
{

    private IConsumerSession          coreConsumerSession_;
    private AsynchConsumeMessagesCallback consumeMsgsCallback_;
    private Boolean                   consumeMsgsCallbackRegistered_;
    private ISICoreConnection         coreConnection_;
    private MessageListener           msgCallback_;
    private Boolean                   closed_;
    private Session                   session_;
    private readonly AcknowledgeMode  sessionAckMode_;
    private ConsumerProperties        props_;
    private readonly object           sessionSyncLock_;
    private SelectionCriteriaFactory  selectionCriteriaFactory_;
    private readonly object           sessionLock_ = new object();
    private readonly object           closedLock_ = new object();
    protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();

    private static readonly             TraceComponent  tc =
        Tr.Register(
            typeof(MsgConsumer),
            "XmsExternal",
            "amqmxmsstd.NLS.CWSIAXMSMessages"
            );
    
    //----------------------------------------
    // METHODS
    //----------------------------------------
    // internal methods
    //---------------------------
    // C'tor
    internal MsgConsumer(ISICoreConnection coreConnection, Session newSession, ConsumerProperties newProps)
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties)");

            if (tc.DebugEnabled)
            {
                String debugString =
                String.Format(
                        "coreConnection = {0}\n" +
                        "theDest = {1}\n" +
                        "sel = {2}\n" +
                        "noL = {3}" +
                        "newSession = {4}\n",
                        coreConnection,
                        newProps.Destination,
                        newProps.Selector, //Messsageselector
                        newProps.NoLocal,
                        newSession);

                Tr.Debug(tc, "ctor(): " + debugString);
            }

            // Initialise our properties using the ones provided by the connection.
            this.props_            = newProps;
            this.coreConnection_   = coreConnection;

            // Hold on to our session
            this.session_ = newSession;
            this.sessionSyncLock_ = session_.SessionSyncLock;

            // Describe destination type with some core helper constants, and
            // enforce any specific default settings required (eg for a Queue ReadAhead
            // should be disabled by default?)
            Destination theDest = (Destination)props_.Destination;
            try
            {
            this.selectionCriteriaFactory_ = SelectionCriteriaFactory.Instance;
            }
            catch(SIErrorException e)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", null, e, this, tc, "XMS_IMPL_7");
            }

            // Read-ahead starts off for every destination type; both topic branches set the same
            // value. It is only switched on below, for WPM connections, when it is explicitly
            // enabled.
            if (theDest is ITopic)
            {
                props_.DestinationType     = CoreDestinationType.TopicSpace;
                if(props_.SupportsMultipleConsumers)
                    props_.ReadAhead           = false;
                else
                    props_.ReadAhead           = false;
            }
            else
            {
                props_.DestinationType     = CoreDestinationType.Queue;
                props_.ReadAhead           = false;
            }

            // Obtain the Destination specific readAhead setting and see if it affects
            // the default setting PROVIDED the connection type is WMQ for Pub/Sub.
            int destinationReadAhead = theDest.ReadAhead;
            // On any connection type other than WPM, read-ahead always stays off, whatever the
            // destination or the connection says.
            if (((Connection)session_.Connection).ConnType != ConnectionType.WPM)
            {
                props_.ReadAhead = false;
            }
            else
            {
                // If destinationSpecificReadAhead is set to READ_AHEAD_AS_CONNECTION send up the stack
                // the default readahead we receive from the connection.
                if (destinationReadAhead == -1)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor(): Inherit read ahead from Connection.");

                    // Obtain the Connection specific readAhead setting and see if it affects
                    // the default setting PROVIDED the connection type is WMB for Pub/Sub.
                    int connectionReadAhead = (int)session_.PassThruProps["XMSC_WPM_READ_AHEAD"];
                    if (connectionReadAhead == -2)
                    {
                        // Application hasn't explicitly set a value so
                        // keep default, already configured by connection.

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ctor(): Connection said keep defaults.");
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ctor(): Connection explicitly set readAhead: " + destinationReadAhead);

                        // Application has explicitly set a value
                        // so try to use it otherwise use the
                        // value of enabled.
                        if (connectionReadAhead == 1) // If set explicitly to WPM_READ_AHEAD_ENABLED switch ReadAhead on
                            props_.ReadAhead = true;
                        else                                           // Any other setting the readahead setting is off.
                            props_.ReadAhead = false;

                    }
                }
                else // The destination readAhead has been set on the destiantion to whatever it is, we use it so.
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor(): Destination explicitly set readAhead: " + destinationReadAhead);

                    // If setting on destination explicitly set to enabled, turn readAhead on otherwise turn it off.
                    if (destinationReadAhead == 1)
                        props_.ReadAhead = true;
                    else
                        props_.ReadAhead = false;
                }
            }

            // Get our acknowlegement mode from the session
            sessionAckMode_ = (AcknowledgeMode)session_.AcknowledgeMode;
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ctor(): acknowledge mode: " + sessionAckMode_);

            // We're going to enforce the (JMS) session over message, so this is used to
            // both enforce the QoS and sent to the Message path
            props_.Reliability = Reliability.AssuredPersistent;

            // Recovery express should be enabled if acknowledge mode is not auto or dups_ok all
            bool recovExpress = true;
            if (sessionAckMode_ == AcknowledgeMode.AutoAcknowledge ||
                    sessionAckMode_ == AcknowledgeMode.DupsOkAcknowledge)
            {
                recovExpress = false;
            }

            props_.RecovExpress = recovExpress;

            // Create consumer session
            coreConsumerSession_ = CreateCoreConsumerSession(
                    coreConnection_,
                    props_);

            // Check if connection is currently started.
            // If so, start the underlying core consumer.
            if (session_.State == Session.SessionState.Started)
            {
                if (tc.EntryEnabled)
                    Tr.Debug(tc, "ctor(): Start consumer because connection was already started.");

                Start();
            }
            else
            {
                Stop();
            }

            // Add properties to the property context
            propAccessors.AddMapping(this, "XMSC_IS_SUBSCRIPTION_MULTICAST",
                                           "IsSubscriptionMulticast",
                                           typeof(bool));

            propAccessors.AddMapping(this, "XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST",
                                           "IsSubscriptionReliableMulticast",
                                           typeof(bool));
            propAccessors.AddMapping(this, "XMSC_NOLOCAL",
                                           "NoLocal",
                                           typeof(bool));
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties)");
        }
    } // end C'tor



    //--------------------------------------------
    // Methods inherited from PropertyContext
    //
    public override Object GetObjectProperty(String name)
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetObjectProperty()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetObjectProperty(): name = " + name);

            // Check if property name is valid (non-null and non-empty)
            CheckPropName(name, "GetObjectProperty");

            Object val = null;

            // Check whether property is a static, commonly used one which should have a mapped accessor function
            if (!propAccessors.ExecuteGet(name, out val))
            {
                // Otherwise ...
                // Get the specified property from the properties object
                val = props_[name];
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetObjectProperty(): value = " + val);

            return val;
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetObjectProperty()");
        }
    } // End GetObjectProperty()



    //---------------------------
    public override void SetObjectProperty(String name, Object value)
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetObjectProperty()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetObjectProperty(): name = " + name);
                Tr.Debug(tc, "SetObjectProperty(): value = " + value);
            }

            // Check if property name is valid (non-null and non-empty)
            CheckPropName(name, "SetObjectProperty");

            // Check whether property is a static, commonly used one which should have
            // a mapped accessor function
            if (!propAccessors.ExecuteSet(name, value))
            {
                // Otherwise ...
                // Set the specified property within the properties object
                props_[name] = value;
            }
        }
    	finally
	    {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetObjectProperty()");
        }
	} // End SetObjectProperty()



    // End of methods inherited from PropertyContext
    //--------------------------------------------
    
    //---------------------------
    // IMessageConsumer methods
    public String MessageSelector
    {
        get
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "MessageSelector.get_()");

                CheckClosed();
                string selector = props_.Selector;

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "MessageSelector.get(): msg. selector = " + selector);

                return selector;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "MessageSelector.get()");
            }
        }
    } // End MessageSelector property


    public IDestination Destination
    {
        get
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Destination.get()");

                CheckClosed();
                IDestination theDest = props_.Destination;

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "Destination.get(): returing destination = " + theDest);

                return theDest;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Destination.get()");
            }
        }
    } // End Destination property


    public void Close()
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Close()");

			Dispose();
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Close()");
        }
    } // End Close method


    public MessageListener MessageListener 
    {
        get
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "MessageListener.get()");

                CheckClosed();
                return msgCallback_;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "MessageListener.get()");
            }
        }
        set
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "MessageListener.set()");

                // Changing the listener holds the session sync lock, so it cannot overlap a
                // synchronous Receive on the same session.
                lock(sessionSyncLock_)
                {
                    CheckClosed();
                    if (value == null)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "MessageListener.set(): Request to deregister asynchronous message callback.");

                        // Setting the listener to null turns the consumer back into a synchronous
                        // one. The session's sync registration lets Receive calls be accepted
                        // again.
                        RemoveAsyncHandler();
                        // Register this consumer in the session's sync list.
                        session_.RegisterSyncConsumer(this);
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "MessageListener.set(): Application has supplied a handler to register.");

                        SetAsyncHandler(value);
                        // Register this consumer in the session's (A)sync list.
                        session_.RegisterAsyncConsumer(this);
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "MessageListener.set()");
            }
        }
    } // End MessageListener property



    //---------------------------
    // Method ReceiveNoWait()
    // Gets the next message that has arrived, that this instance of the JmsMsgConsumerImpl
    // class could receive (selector filtered).
    public IMessage ReceiveNoWait()
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReceiveNoWait()");

            lock(sessionSyncLock_)
            {
                CheckClosed();
                // The session rejects synchronous receives when it is in asynchronous use, for
                // example while a listener is registered.
                session_.CheckSynchronousUsage("ReceiveNoWait");
                
                // Get the message if the connection is not stopped
                if (session_.State == Session.SessionState.Started)
                {
                    // Do not wait for a message.
                    IMessage theMsg = this.ReceiveInboundMessage(-1);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ReceiveNoWait(): Returning message : " + theMsg);

                    return theMsg;
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ReceiveNoWait(): Consumer not started. Returning null.");

                    return null;
                } // End if !getMessageNoWait
            }
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReceiveNoWait()");
        }
    } // End of ReceiveNoWait() method


    //---------------------------
    // Method Receive(long timeout)
    // Gets the next message that arrives, within the timeout specified, that this 
    // instance of the amqmMsgConsumerImpl class could receive (selector filtered).
    //
    // no higher level method to be overridden
    public IMessage Receive(long timeout)
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Receive(long)");

                lock(sessionSyncLock_)
                {
                    CheckClosed();
                    session_.CheckSynchronousUsage("Receive");

                    // Get a message from the consumer.
                    IMessage theMsg = this.ReceiveInboundMessage((int)timeout);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Receive(long): Returning message: " + theMsg);

                    return theMsg;

                }
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Receive(long)");
        }
    } // End Receive(long)


    //---------------------------
    // Method Receive()
    // Gets the next message that arrives, with no set time to wait for a message.
    //
    // no higher level method to be overridden    
    public IMessage Receive()
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Receive()");

                lock(sessionSyncLock_)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Receive(): Got sessionSyncLock_.");

                    CheckClosed();
                    session_.CheckSynchronousUsage("Receive");

                    // Block for indeterminate time
                    IMessage theMsg = this.ReceiveInboundMessage(0);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Receive(): Returning message: " + theMsg);

                    return theMsg;
                }
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Receive()");
        }
    } // End of Receive()




    //------------------------------------------
    public void Dispose()
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Dispose()");

            Dispose(true);
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Dispose()");
        }
    } // End Dispose()




    //---------------------------
    protected virtual void Dispose(Boolean disposing)
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Dispose(bool)");

            // If disposing equals true, dispose all managed and unmanaged resources.
            if(disposing)
            {
                // Perform real cleanup on the managed and unmanaged resource.
                lock(closedLock_)
                {
                    // closedLock_ guards closed_, so close runs only once. A second Close or
                    // Dispose call just records the event in the trace.
                    if (!closed_)
                    {
                        Stop() ;
                        if (coreConsumerSession_ != null)
                        {
                            // Close the consumer session.
                            try
                            {
                                coreConsumerSession_.Close();
                            }
                            catch(SIException e)
                            {
                                // A failure while closing the core session is wrapped for its
                                // trace output but not thrown, so the session removal and the
                                // closed flag below still take effect.
                                XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{e, "MsgConsumer.Dispose"}, e, this, tc);
                            }
    
                            // Release our reference on the core consumer.
                            coreConsumerSession_        = null ;
                            consumeMsgsCallback_        = null ;
                            msgCallback_                = null ;
                        }
                        
                        // Remove the refererence to the consumer in the session.
                        session_.RemoveConsumer(this);
                        closed_ = true;
                    } // End not closed
                    else
                    {    
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Dispose(bool): Already closed.");

                    } // End if not closed
                } // End locking of closed lock.
            }
            else // Called from finalizer.
            {
                // release the handlers.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "Dispose(bool): Called from finalizer.");
            } // end if disposing
        } // End try
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Dispose(bool)");
        } // End finally
    } // End Dispose(bool) 




    //---------------------------
    // Internal Methods
    //---------------------------
    // Method CreateCoreConsumerSession
    // Receives: the core connection, the search criteria and the dest. name
    // Returns:    a consumer object
    virtual protected IConsumerSession CreateCoreConsumerSession(ISICoreConnection coreConn, ConsumerProperties props)
    {
        
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateCoreConsumer()");

            Destination      amqmDestination = (Destination) props.Destination;
            ISelectionCriteria sCriteria = null;

            
            // This exception-handling block tries to add ISIDestinationAddress information to an Exception.
            ISIDestinationAddress destAddr = null;

            try
            {
                sCriteria = selectionCriteriaFactory_.CreateSelectionCriteria(amqmDestination.DestDiscrim, 
                                                                              props.Selector, 
                                                                              SelectorDomain.JMS);

                ISIDestinationAddress destConsumerSI = amqmDestination.ConsumerSIDestinationAddress;
		        destAddr = Message.DestinationAddressFactory.CreateSIDestinationAddress(destConsumerSI.DestinationName, destConsumerSI.BusName);

            // Set multicast enabled based on the multicast property
                if (((Connection)session_.Connection).ConnType == ConnectionType.WMQI)
                {
                    // A destination value of -1 means the value comes from the session's
                    // pass-through properties. If none is set there, multicast is off (0). A
                    // string value is converted to a number.
                    int mcValue = amqmDestination.GetIntProperty("multicast");

                    if (mcValue == -1)
                    {
                        object iObj = session_.PassThruProps["multicast"];
                        if (iObj == null) 
                        { 
                            mcValue = 0;
                        }
                        else
                        {
                            if (iObj is String)
                            {
                                mcValue = Convert.ToInt32(iObj);
                            }
                            else
                            {
                                mcValue = (int)iObj;
                            }
                        }

                    }

                    // Any value other than 0 turns multicast on. Reliable multicast is on when bit
                    // 0x1 or bit 0x4 is set: a value of 4 makes it reliable, a value of 2 does
                    // not.
                    destAddr.MulticastEnabled = (mcValue != 0);
                    destAddr.ReliableMulticast = ((mcValue & 0x5) != 0);
                }
            }
            catch (SIErrorException siee)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", null, siee, this, tc, "XMS_IMPL_8");
            }

            Reliability unrecoverableReliability = props.UnrecoverableReliability;

            // Create the consumer session
            IConsumerSession conSess = null;

            try
            {
                ISITransaction siTrans = null;

                conSess = coreConn.CreateConsumerSession(destAddr,
                                                         props.DestinationType,
                                                         sCriteria,
                                                         props.Reliability,
                                                         props.ReadAhead,
                                                         props.NoLocal,
                                                         unrecoverableReliability,
                                                         false,
                                                         null);
                                                      
                // Set the multicast properties.
                props_["XMSC_IS_SUBSCRIPTION_MULTICAST"]           = (Boolean) conSess.MulticastEnabled;
                props_["XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST"]  = (Boolean) conSess.MulticastReliable ;
                props_["XMSC_NOLOCAL"]                             = (Boolean) props.NoLocal;
            }
            catch(SISelectorSyntaxException s)
            {
                throw XMSErrUtils.NewException(typeof(InvalidSelectorException),
                    "INVALID_SELECTOR_CWSIA0083",
                    null,
                    s,
                    this,
                    tc);
            }
            catch(SINotAuthorizedException n)
            {
                // return the reason why we could not create the specified destination
                string msgStr ;
                // A permission failure is reported as not a topic or not a queue, depending on the
                // destination type chosen in the constructor.
                if (props.DestinationType == CoreDestinationType.TopicSpace)
                    msgStr = "NOT_A_TOPIC_CWSIA0087";
                else
                    msgStr = "NOT_A_QUEUE_CWSIA0086";

                throw XMSErrUtils.NewException(typeof(SecurityException),
                        msgStr,        
                        new Object[]{amqmDestination},
                        n,
                        this,
                        tc);
            }
            catch(SINotPossibleInCurrentConfigurationException n)
            {
                throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                        "MC_CREATE_FAILED_CWSIA0086",
                        new Object[]{amqmDestination},
                        n,
                        this,
                        tc);
            }
            catch(SITemporaryDestinationNotFoundException n)
            {
                throw XMSErrUtils.NewException(typeof(SecurityException),
                        "MC_CREATE_FAILED_CWSIA0086",
                        new Object[]{amqmDestination.Name},
                        n,
                        this,
                        tc);
            }
            catch(SIIncorrectCallException s)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{s, "MsgConsumer.CreateCoreConsumer (#6)"}, s, this, tc, "XMS_IMPL_9");
            }
            catch(SIException s)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{s,"MsgConsumer.CreateCoreConsumer (#5)"}, s, this, tc);
            }

            return conSess;
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateCoreConsumer()");
        }
    } // End CreateCoreConsumerSession()


    //---------------------------
    // Start allows message delivery to MessageListeners registered to this consumer
    //
    protected internal void Start()
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Start()");

            if (coreConsumerSession_ != null)
            {
                // Tell the consumer to start accepting messages again
                try
                {
                    coreConsumerSession_.Start(false);
                }
                catch(SIException e)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{e,"MsgConsumer.Start"}, e, this, tc);
                }
            } // end if not closed.
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Start()");
        }
    } // End Start()




    //---------------------------
    // Stop() - (re)stops the consumer
    //
    protected internal void Stop()
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Stop()");

            // A null core session means the consumer is closed, so Stop does nothing instead of
            // failing.
            if (coreConsumerSession_ != null)
            {
                // Tell the core consumer to stop sending it messages
                try
                {
                    coreConsumerSession_.Stop();
                }
                catch(SIException s)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{s,"MsgConsumer.Stop"}, s, this, tc);
                }
            }
            else
            {
                // A closed consumer may be stopped repeatedly, so only trace here.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "Stop(): coreConsumerSession_ is null, already closed?");
            } // End  if not closed.
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Stop()");
        }
    } // End Stop()




    //---------------------------
    // Method checkClosed()
    // A simple method to test if this instance of the JmsMsgConsumerImpl class is open
    // if not, throws a new JMSException.
    internal void CheckClosed()
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CheckClosed()");

            lock(closedLock_)
            {
                if (closed_)
                {
                    throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                                        "CONSUMER_CLOSED_CWSIA0081",
                                                        null,
                                                        null,
                                                        this,
                                                        tc);
                }
            }
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "CheckClosed()");
        }
    } // End checkClosed()




    //---------------------------
    // Private methods
    //---------------------------
    // Method setAsyncHandler(MessageListener)
    private void SetAsyncHandler(MessageListener callback)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "SetAsyncHandler()");

        try
        {

            // Delivery is stopped while the callback is swapped, so no message reaches a
            // half-registered handler.
            coreConsumerSession_.Stop();

            // Register asynchronous callback.
            Int32 batchSize = 1;
            Boolean deliverImmediately = false;

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetAsyncHandler(): Registering async. callback.");
                Tr.Debug(tc, "SetAsyncHandler(): batchSize = " + batchSize);
                Tr.Debug(tc, "SetAsyncHandler(): deliverImmediately = " + deliverImmediately);
            }
            
            // The core callback is registered only once. Replacing one listener with another
            // changes only msgCallback_, which the registered handler reads on every delivery.
            if (!consumeMsgsCallbackRegistered_)
            {
                if (consumeMsgsCallback_ == null)
                {
                    consumeMsgsCallback_ = new AsynchConsumeMessagesCallback(AsyncConsumeMessagesHandler);
                }

                coreConsumerSession_.RegisterAsynchConsumerCallback(consumeMsgsCallback_,
                                                                    0,
                                                                    0,
                                                                    batchSize,
                                                                    session_.OrderingContext);
                consumeMsgsCallbackRegistered_ = true;
            }

            msgCallback_ = callback;

            // Restart the consumer. Its start method will check if it's activated.
            // Only restart if our parent session is in a started state.
            if (session_.State == Session.SessionState.Started)
            {
                coreConsumerSession_.Start(deliverImmediately);
            }
        }
        catch(SIIncorrectCallException s)
        {
            throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{s,"MsgConsumer.SetAsynchHandler"}, s, this, tc, "XMS_IMPL_10");
        }
        catch(SIException s)
        {
            throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{s,"MsgConsumer.SetAsynchHandler"}, s, this, tc);
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetAsyncHandler()");
        }
    } // End SetAsyncHandler(MessageListener)






    //---------------------------
    // Method removeAsynchHandler()
    private void RemoveAsyncHandler()
    {
        try
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RemoveAsyncHandler()");

            // With no listener set there is nothing to remove, so the core session is not stopped.
            if (msgCallback_ != null)
            {
                // Deregister asynchronous callback.
                try
                {
                    //Stop AsyncConsumer
                    coreConsumerSession_.Stop();

                    coreConsumerSession_.DeregisterAsynchConsumerCallback();
                    consumeMsgsCallbackRegistered_ = false;

                    // Restart the(now synchrnous)consumer.
                    // Only restart if our parent session is in a started state.
                    if (session_.State == Session.SessionState.Started)
                    {
                        coreConsumerSession_.Start(false);
                    }

                    // The listener reference is cleared only after the core session has been
                    // restarted. If the restart throws, msgCallback_ keeps its old value while the
                    // callback is already deregistered.
                    msgCallback_ = null;
                }
                catch(SIIncorrectCallException s)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{s,"MsgConsumer.RemoveAsyncListener"}, s, this, tc, "XMS_IMPL_11");
                }
                catch(SIException s)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{s,"MsgConsumer.RemoveAsyncListener"}, s, this, tc);
                }
            } // End if callback not null
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "RemoveAsyncListener()");
        }
    } // End RemoveAsyncHandler()




    // Impl-only extra methods
    //------------------------------
    public virtual Boolean NoLocal
    {
        get
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "NoLocal.get()");

                CheckClosed();
                Boolean bRet = props_.NoLocal;

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "NoLocal.get(): Return bool : " + bRet);

                return bRet;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "NoLocal.get()");
            }
        }

        set
        {
            // Only a value set when the consumer was created counts, so the setter always throws.
            throw new System.NotSupportedException("NoLocal.set");
        }
    } // End noLocal extra method

    //------------------------------
    public virtual Boolean IsSubscriptionReliableMulticast
    {
        get
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "IsSubscriptionReliableMulticast.get()");

                CheckClosed();
                Boolean bRet = (Boolean)props_["XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST"];

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "IsSubscriptionReliableMulticast.get(): Return bool : " + bRet);

                return bRet;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsSubscriptionReliableMulticast.get()");
            }
        }

        set
        {
            throw new System.NotSupportedException("IsSubscriptionReliableMulticast.set");
        }
    } // End IsSubscriptionReliableMulticast extra method

    //------------------------------
    public virtual Boolean IsSubscriptionMulticast
    {
        get
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "IsSubscriptionMulticast.get()");

                CheckClosed();
                Boolean bRet = (Boolean)props_["XMSC_IS_SUBSCRIPTION_MULTICAST"];

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "IsSubscriptionMulticast.get(): Return bool : " + bRet);

                return bRet;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsSubscriptionMulticast.get()");
            }
        }

        set
        {
            throw new System.NotSupportedException("IsSubscriptionMulticast.set");
        }
    } // End IsSubscriptionMulticast extra method



    //-------------------------------
    // Method receiveInboundMessage() Most primary of primary receive methods
    private IMessage ReceiveInboundMessage(long timeout)
    {
        try
        {
            IMessage returnMessage = null;
            
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReceiveInboundMessage()");

            if (tc.DebugEnabled)
            {
                String debugString = String.Format("timeout = {0}", timeout);
                Tr.Debug(tc, "ReceiveInboundMessage(): " + debugString);
            }


            ISITransaction siTrans = session_.Transaction;
            ISIBusMessage      newMessage       = null; 

            if (session_.State != Session.SessionState.Started)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "WARNING - APPLICATION CALLED RECEIVE BUT CONNECTION IS NOT STARTED");
            }


            try
            {
                // Perform the receive and then set the required JMS properties
                // on the message.
                if (timeout != -1)
                {
                    newMessage = coreConsumerSession_.ReceiveWithWait(siTrans,(int)timeout);

                }
                else
                {
                    newMessage = coreConsumerSession_.ReceiveNoWait(siTrans);
                }
                // A null result on a session that is not started gets a warning with a stack
                // trace, because a stopped session never delivers messages.
                if(newMessage == null && session_.State != Session.SessionState.Started)
                {
                    Exception exc = new Exception();
                    Tr.Warning(tc,
                        "MC_CONN_STOPPED_CWSIA0087",
                         new Object[]{exc.StackTrace});
                }
                returnMessage = XMSUtils.InboundMessagePath(newMessage, session_);

                if(returnMessage != null && ((Message)returnMessage).MsgReference.JmsDestination == null && !((Destination)props_.Destination)._InhibitDestination)
                {
                    if (tc.DebugEnabled) 
                    {
                        Tr.Debug(tc, "ReceiveInboundMessage(): This message was not sent by a JMS client, and so has no JmsDestination field set.");
                        Tr.Debug(tc, "ReceiveInboundMessage(): Setting JMS Destination to "+props_.Destination.Name);
                    }
                    returnMessage.JMSDestination = props_.Destination;
                }

                // Notify the session of a successful consume so that it can record
                // any transaction-related changes in state.
                if (returnMessage != null && siTrans != null)
                {
                    session_.NotifyMessageConsumed(siTrans);
                }
            }
            catch(SISessionUnavailableException)
            {
                // Swallow the exception and just return a null message
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ReceiveInboundMessage(): Caught SISessionUnavailableException.");
            }
            catch(SIException s)
            {
                throw XMSErrUtils.NewException(typeof(XMSException), "INBOUND_MSG_ERROR_CWSIA0103", new Object[]{s}, s, this, tc);
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReceiveInboundMessage(): returns Message " + returnMessage);

            return returnMessage;
        } // End try
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReceiveInboundMessage()");
        }
    } // End ReceiveInboundMessage()




    //---------------------------
    // Method AsyncConsumeMessageHandler(ILockedMessageEnumeration)
    // IconsumeMessagescallback implementation
    private void AsyncConsumeMessagesHandler(ILockedMessageEnumeration lockedMessages)
    {
        if (tc.EntryEnabled)
            Tr.Entry(tc, "AsyncConsumeMessagesHandler() ");

        try
        {
            IMessage message = null;

            try
            {
                int remainingMessages = lockedMessages.RemainingMessageCount;
                // Exactly one locked message is expected per callback, because the callback is
                // registered with a batch size of 1. Any other count throws IllegalStateException,
                // which the XMSException handler below turns into an unlock and a report to the
                // connection.
                if (remainingMessages != 1)
                {
                    if (tc.DebugEnabled)
                    {
                        String errorDebugString = String.Format(
                           "AsyncConsumeMessagesHandler() : Unexpected lockedMessages.RemainingMessageCount = {0}, Should be 1.",
                           lockedMessages.RemainingMessageCount);

                        Tr.Debug(tc, errorDebugString);
                    } //This should not happen since we use only no wait receives. The check is kept so
                    //that any future use of wait receives shows up in the trace.

                    throw XMSErrUtils.NewException(typeof(IllegalStateException), 
                                                    "INTERNAL_ERROR_CWSIA0499",
                                                    new object[]{remainingMessages, "lockedMessages.RemainingMessageCount"},
                                                    null,
                                                    this,
                                                    tc);
                }


                // Take the first message from this batch and convert it to
                // a JMS Message. 
                message = XMSUtils.InboundMessagePath(lockedMessages.NextLocked(), session_);
            }
            catch(SIException siex)
            {
                //WMB throws exception from Asynchronous_consumer thread
                //if destination is disabled for receiving messages.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Caught exception getting message "+
                                 "from IConsumerSession: " + siex);

                //There was some error in getting message from IConsumerSession,
                //message would be present with ConsumerSession, unlock it,
                //so that it can be again sent to us.
                try
                {
                    IConsumerSession cs = lockedMessages.ConsumerSession;
                    if(cs != null)
                    {
                        cs.UnlockAll();
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Couldn't get ConsumerSession, closing.");

                        EmergencyClose();
                    }
                }          
                catch(SIException unlockSIEx)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Exception trying to unlock "+
                                            "lockedMessages : " + unlockSIEx);
                    EmergencyClose();
                }

                XMSException jmsex = (XMSException) XMSErrUtils.NewException(
                                                        typeof(XMSException),
                                                        "EXCEPTION_RECEIVED_CWSIA0085",
                                                        new Object[]{siex,"Consumer.ConsumeMessages"},
                                                        siex,
                                                        this,
                                                        tc,
                                                        "XMS_IMPL_12") ;
                
                //Inform Session that there was some error
                Connection conn = (Connection)session_.Connection ;
                if (conn != null) {
                        conn.ReportException(jmsex);
                }

            }
            catch(XMSException xmsex)
            {
                //We also catch XMS RuntimeException because some methods of IConsumerSession,
                //strictly do not throw SIRollbackException or SIConnectionLostException,
                //for example lockedMessages.DeleteCurrent(siTran); declares only SISessionUnavailableException
                //and SIErrorException but throws internal_error SIRuntimeException wrapping-
                //XMSException2SIConnectionLostException.

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "AsyncConsumeMessageHandler(): Exception obtaining message "+
                                        "from IConsumerSession: " + xmsex);

                //There was some error in getting message from IConsumerSession,
                // probably XMS gave us a RTE which we caught,
                //message would be present with ConsumerSession, unlock it,
                //so that it can be again sent to us.
                try
                {
                    IConsumerSession cs = lockedMessages.ConsumerSession;

                    if(cs != null)
                    {
                        cs.UnlockAll();
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Couldn't get ConsumerSession, closing");

                        EmergencyClose();
                    }
                }          
                catch(SIException unlockSIEx)
                {
                    FFDCFilter.ProcessException(
                            unlockSIEx,
                            "IBM.XMS.Impl.MsgConsumer.AsyncConsumeMessageHandler", "XMS_IMPL_4", this) ;

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Exception trying to unlock "+
                                            "lockedMessages : " + unlockSIEx);
                    EmergencyClose();
                }

                Connection conn = (Connection)session_.Connection ;
                if (conn != null) {
                        conn.ReportException(xmsex);
                }
            }

            // A null message means conversion failed or an exception was already handled above, so
            // the listener is skipped and only the session-state check below still runs.
            if (message != null)
            {
                // Take the async delivery lock so that this consumer cannot be closed
                // via MessageListener.Close() from inside the onMessage() method.
                session_.AsyncDeliveryLock.Acquire();

                // Deleting, running the listener and then committing or unlocking all happen under
                // sessionLock_, so two delivery threads for this consumer cannot interleave on one
                // message.
                lock(sessionLock_)
                {
                    ISITransaction siTran ;
                    try
                    {
                        // If the session transaction cannot be read, the message cannot be settled
                        // either way, so the consumer is closed at once and the error goes to the
                        // connection. The async delivery lock is released before returning.
                        siTran = session_.Transaction;
                    }
                    catch (XMSException ex)
                    {
                        Connection conn = (Connection)session_.Connection;
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Unrecoverable error, attempting to close this message consumer.");

                        EmergencyClose();

                        // Inform the users exception listener that something has gone wrong
                        if (conn != null) {
                                conn.ReportException(ex);
                        }
                        session_.AsyncDeliveryLock.Release();
                        return;
                    }

                    try
                    {
                        // Delete the message before invoking onMessage;
                        // it is made available again if the message listener fails.

                        if (siTran != null)
                        {
                            // Delete message under transaction if it exists
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Delete under transaction: " + siTran);
                            }
                            // In a transacted session the message is deleted under the transaction
                            // before the listener runs, so it only leaves the destination when the
                            // transaction commits. In a non-transacted session it stays locked
                            // until the listener has returned.
                            lockedMessages.DeleteCurrent(siTran);

                        } // Else if session is not transacted message is deleted at the end.

                        // Prepare for blocking poison message detection by the IConsumerSession.
                        session_.NotifyMessagePreConsume(siTran);


                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Invoke app. message handler.");

                        // Now invoke the message callback.
                        Boolean appMessageListenerCrashed = false ;
                        try
                        {
                            msgCallback_(message); //invokes the callback function
                        }
                        catch(Exception jmsex)
                        {
                            // This flag keeps the success path below from deleting a message that
                            // the listener failed on. That message is unlocked here instead, so it
                            // can be delivered again.
                            appMessageListenerCrashed = true;

                            //Whatever the state of message, rollback the session transaction
                            //if ack mode is DUPS_OK, see JMS 1.1 spec, 4.4.13 Pg#62
                            //"DUPS_OK : when acknowledging, only service the listener, doesn't affect the session."

                            try
                            {
                                // Only in DupsOk mode is the session transaction rolled back after
                                // a listener failure. In the other modes the message is only
                                // unlocked.
                                if (sessionAckMode_ == AcknowledgeMode.DupsOkAcknowledge)
                                {
                                    session_.RollbackTransaction();
                                }

                                // Recover this message
                                IConsumerSession cs = lockedMessages.ConsumerSession;
                                if (cs != null)
                                {
                                    cs.UnlockAll();
                                }
                                else
                                {
                                    if (tc.EntryEnabled)
                                        Tr.Debug(tc, "couldn't get ConsumerSession, closing");

                                    // If there is no core session to unlock the message through,
                                    // the consumer is closed completely, and this also removes it
                                    // from the session.
                                    Close();
                                }

                                // Tidy up and tell user.
                                XMSException jmsmlex =
                                    (XMSException) XMSErrUtils.NewException(typeof(XMSException), "ML_THREW_EXCPTN_CWSIA0089", new Object[]{jmsex, "consumeMessages" }, jmsex, this) ;

                                //If exception listener is registered, pass it the exception
                                Connection conx = (Connection)session_.Connection ;

                                if (conx != null) {
                                        conx.ReportException(jmsmlex);
                                }
                            }
                            catch(Exception fatal)
                            {
                                FFDCFilter.ProcessException(
                                        fatal,
                                       "IBM.XMS.Impl.MsgConsumer.AsyncConsumeMessageHandler", "XMS_IMPL_5", this) ;

                                if (tc.EntryEnabled)
                                    Tr.Debug(tc, "Exception in tidyup after failed onMessage, closing" + fatal);

                                EmergencyClose();
                            }

                        }

                        //Whatever the state of the message, if it's not NULL return the session to normal
                        //(commit if required).

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): App. message handler complete.");
               
                        if(!appMessageListenerCrashed) //Current message, if it exists, has been delivered to app.
                        {
                            if (sessionAckMode_ == AcknowledgeMode.DupsOkAcknowledge)
                            {
                                // The post-consume notification is only sent in DupsOk mode. In
                                // the other modes the session settles the message itself.
                                session_.NotifyMessagePostConsume() ;
                            }

                            if (siTran == null)
                            {
                                // If no recover() was called, delete the message
                                // from the RemoteMsgConsumerSession.
                                if (session_.GetAndResetCommitCount() == 0)
                                {
                                    // App message handler called recover, so dont delete message
                                    if (tc.DebugEnabled)
                                        Tr.Debug(tc, "AsyncConsumeMessagesHandler(): App message handler called recover.");

                                    lockedMessages.ConsumerSession.UnlockAll();
                                }
                                else
                                {
                                    if (tc.DebugEnabled)
                                        Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Delete without transaction.");

                                    lockedMessages.DeleteCurrent(null);
                                }

                            } // End unlocking/deleting of message on unassociated session.

                        } // End handling of Application Message Listener exception
                    } //End try for application processing of the message
                    catch(Exception jmsex)
                    {
                        //Exceptions from poison message detection or from deleting the
                        //current message end up here and cannot be passed to the app.

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Exception thrown by "+
                                                "application OnMessage: " + jmsex);

                        XMSException jms_rtrex =
                            (XMSException) XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0085", new Object[]{jmsex, "OnMessageCallback" }, jmsex, this, tc, "XMS_IMPL_6") ;

                        // Let the app know that an exception has occured.
                        Connection conn = (Connection)session_.Connection ;

                        EmergencyClose();

                        if (conn != null) {
                                conn.ReportException(jms_rtrex);
                        }

                    } // End processing of message

                } // End locking of sessionLock



                // Release the async delivery lock to allow this consumer
                // to be closed once asyncConsumeMessages() has completed.
                session_.AsyncDeliveryLock.Release();
            }
            else
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "AsyncConsumeMessagesHandler() : Inbound XMS message is null - not passing on to OnMessageCallback.");
            }


            // Check we are not closing or closed
            switch (session_.State)
            {   
                case Session.SessionState.Closed:

                    // We've been closed, so just get out.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Session closed, closing this async consumer.");

                    try
                    {
                        // Stop the async consumer so that messages stop coming.
                        Stop() ;
                    }
                    catch(XMSException z)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Ignoring exception thrown "+
                                                "by close: " + z);
                    }
                    break ;

                case Session.SessionState.Stopped:

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Session stopped, stopping async consumer.");

                    // We've have been stopped, so just stop our consumer.
                    try
                    {
                        Stop() ;
                    }
                    catch(XMSException z)
                    {
                        if (tc.EntryEnabled)
                            Tr.Debug(tc, "Exception thrown by stop :" + z);

                        Connection conn = (Connection)session_.Connection ;
                        if (conn != null) {
                                conn.ReportException(z);
                        }
                    }
                    break ;
            } // End switch
        }
        finally
        {
            if (tc.EntryEnabled)
                Tr.Exit(tc, "AsynchConsumeMessagesHandler() ");

        }
    } // End of AsyncConsumeMessagesHandler(ILockedMessageEnumeration)


    protected SelectionCriteriaFactory SelectionCriteriaFactory
    {
        get
        {
            return selectionCriteriaFactory_;
        }
    }


    /// <summary>
    /// Closes the core session and marks the consumer closed without taking closedLock_, without
    /// calling Stop and without removing the consumer from the session. It is used on the delivery
    /// thread when a message can no longer be unlocked or recovered, so close failures are only
    /// recorded and never rethrown.
    /// </summary>
    private void EmergencyClose() 
    {
        if (tc.EntryEnabled)
            Tr.Debug(tc, "EmergencyClose");
        try
        {
            if (coreConsumerSession_ != null)
            {
                coreConsumerSession_.Close();
            }
        }
        catch(SIException s)
        {
            FFDCFilter.ProcessException(
                    s,
                    "IBM.XMS.Impl.MsgConsumer.EmergencyClose",
                    "XMS_IMPL_3",
                    this) ;
            if (tc.DebugEnabled)
                Tr.Debug(tc, "JmsMsgConsumerImpl.emergencyClose#1 Caught exception: "+ s);
        }
        finally
        {
            // Set our references to null so that the garbage
            // collector will clean up our core objects when necessary.
      	    coreConsumerSession_     = null ;
            closed_                  = true ;
        }
        if (tc.EntryEnabled)
            Tr.Debug(tc, "EmergencyClose");
    }
} // End Public Class MsgConsumer
}
