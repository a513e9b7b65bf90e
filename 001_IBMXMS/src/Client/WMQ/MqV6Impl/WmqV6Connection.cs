using System;
using System.Collections;
using System.Threading;
using System.Text;
using IBM.WMQ;

using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Factories;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  /// <summary>
  /// WmqV6Connection implements the ProviderConnection interface
  /// for the WMQ classic provider, connecting directly to a queue manager.
  /// The specific XMS methods not defined by the ProviderConnection 
  /// interface are declared by WmqCommonConnection.
  /// This class also provides some helper methods used by WMQ for XMS
  /// specific to the classic provider.
  /// </summary>
	internal class WmqV6Connection:
		WmqPropertyContext,
		ProviderConnection,
		WmqCommonConnection,
		IDisposable
	{
    private static readonly TraceComponent tc =
      Tr.Register(typeof(WmqV6Connection), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

    // Destination type values passed to CreateTemporaryDestination.
    private const int DestinationTypeQueue = 1;
    private const int DestinationTypeTopic = 2;

    // Value of the fail-if-quiesce property that enables it.
    private const int FailIfQuiesceYes = 1;
		
    private ArrayList            sessions_             = new ArrayList();

    private readonly IBM.XMS.XmsPropertyContext properties_;
    private int tempTopicCount_;

    // Current state of connection.
    private WmqV6ConnectionState state_;
    private readonly ArrayList temporaryDestinations_  = new ArrayList();
    private int temporaryDestinationNumber = 1;
    private bool cliendIdFixed_;

    // Object to synchronise updates to state_ and sessions_ and cliendIdFixed_
    private object               stateLock_            = new object();

    // The callback object for user defined exceptions
    private ProviderExceptionListener      exceptionHandler_;
    private readonly MQSPIQueueManager     initialQmgr_;

    // Hashtable of WMQ properties created by the WmqEnvironment object.
    private readonly Hashtable mqProperties_;
    private readonly WmqConnectionFactory factory_;

    // The Wmq ID for this connection - this is the messageId of the first message sent on the connection.
    private String connectionID_;

    protected Hashtable temporaryQueues = new Hashtable();
    private bool moreThanOneSession_ = false;
    internal bool connectedUsingCcdt = false;
		
    // The userName and password passed here are handed to the WmqEnvironment
    // object, which computes the WMQ properties used to connect to the queue manager.

    internal WmqV6Connection(
      String userName,
      String password,
      IBM.XMS.XmsPropertyContext connectionProps,
      bool isCCDTSet)
      : base(connectionProps)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

      // This must be set before GetMqProperties, which receives the flag to choose how the
      // connection properties are computed.
      this.connectedUsingCcdt = isCCDTSet;
      this.properties_ = connectionProps;

      WmqEnvironment env = new WmqEnvironment(this, userName, password);
      this.mqProperties_ = env.GetMqProperties(this.connectedUsingCcdt);

      string tempQPrefix = GetStringProperty(XMSC.WMQ_TEMP_Q_PREFIX);
      // A null, empty or all-blank prefix is replaced with "AMQ.*" before the queue manager is
      // created, so CreateTemporaryDestination normally takes the prefixed AccessQueue path.
      if (tempQPrefix == null || tempQPrefix.Trim() == String.Empty)
      {
        // Stored in this connection's properties, so it is read back later by
        // CreateTemporaryDestination.
        SetStringProperty(XMSC.WMQ_TEMP_Q_PREFIX, "AMQ.*");
      }

      // Create the initial MQ queue manager object for this connection.
      // This will connect to the queue manager.
      this.initialQmgr_ = CreateQueueManager(this.QueueManagerName);

      if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
    }

    /**
     * Start delivery of incoming messages.
     */
    public void Start()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
      if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
    }

    /*****************************************************************/
    /* The listener that receives exceptions for this connection.    */
    /*****************************************************************/
    public IBM.XMS.Provider.ProviderExceptionListener ExceptionListener
    {
      /* BEGIN_NOTRANSLATE */
      get 
      {
        CheckClosed();
        return this.exceptionHandler_;
      }
      set
      { 
        this.exceptionHandler_ = value;
      }
      /* END_NOTRANSLATE */
    }
		
    /**
     * Create a session for use with this connection.
     * 
     * @param propertyContext	Properties override for the new session object.
     * 
     * @return The ProviderSession object for this session.
     */
    public IBM.XMS.Provider.ProviderSession CreateSession(
      IBM.XMS.XmsPropertyContext propertyContext,
      AcknowledgeMode ackMode)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateSession()");

      IBM.XMS.Provider.ProviderSession providerSession = null;

      // Just for console trace - these variables are not used elsewhere.
      // Do them here as a non-cost operation
      propertyContext.GetBooleanProperty("XMSC_TRANSACTED");
      propertyContext.GetIntProperty("XMSC_ACKNOWLEDGE_MODE");

      // Lock on self to avoid changes to these attributes of the connection
      // while evaluating whether it is in a suitable state for the creation
      // of a session.
      lock (this)
      {
        // The first session reuses initialQmgr_; every later session gets its own connection
        // handle. The check and the flag update sit under one lock so two racing callers cannot
        // both take the shared handle.
        if (moreThanOneSession_ == true)
        {
          // 2 or more sessions => 2 or more connection handles
          // We rely on this, because:
          // Consumer with unspecified clientId:  Each time gets a new connHandle
          // Consumer with specified clientId:    Each time gets a new connHandle
          //
          MQSPIQueueManager qmgr = this.CreateQueueManager(QueueManagerName, true);
          providerSession = new WmqV6Session(this, qmgr, propertyContext);
        }
        else
        {
          // First usage of this connection
          // Exactly 1 session => Exactly 1 connection handle
          //
          providerSession = new WmqV6Session(this, this.initialQmgr_, propertyContext);
          // Set only after the first session is built, so if the WmqV6Session constructor throws,
          // the next call still gets the initial handle.
          moreThanOneSession_ = true;
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "CreateSession()");

      return providerSession;
    }
		
    /* Implements the ProviderConnection method Close */
    public void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

      try
      {
        this.Dispose(true);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
      }
    }

    /*****************************************************************/
    /* Stop delivery of incoming messages.                           */
    /*****************************************************************/
    public void Stop()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");

      if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
    }

    /**
     * The clientID of this connection.
     */
    public String ClientID
    {
      /* BEGIN_NOTRANSLATE */
      get
      {
        CheckClosed();

        lock (this.stateLock_)
        {
          return this.properties_.GetStringProperty(XMSC.CLIENT_ID);
        }         
      }
      set
      {
        CheckClosed();

        lock (this.stateLock_)
        {
          // Case1: Reset (to unspecified)
          if (value == null || value == "")
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "ClientID.set(): Ignoring null or empty clientID - does not affect fixed state.");
          }
          else if (!cliendIdFixed_)
          {
            // Case2: Set client ID before fix time
            lock (this.stateLock_)
            {
              this.properties_.SetStringProperty(XMSC.CLIENT_ID, value);
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "ClientID.set(): New id = " + value);
          }
          else
          {
            // Case3: Attempt to set client ID after fix time          
            if (tc.DebugEnabled) Tr.Debug(tc, "ClientID.set(): Attempting to set client id after it has been fixed.");

            // Once cliendIdFixed_ is set, a non-empty id always fails with IllegalStateException.
            throw XMSErrUtils.NewException(
              typeof(IllegalStateException),
              "CLIENT_ID_FIXED_CWSMQ0041",
              null,
              null,
              this,
              tc,
              null);
          }
        }
      }
      /* END_NOTRANSLATE */
    }

    /**
     * Base connection: not applicable for binding.
     */
    public String ConnectionName
    {
      get
      { 
        return null;
      }
    }

    /**
     * Base connection: not applicable for binding.
     */
    public String ConnectionUId
    {
      get
      {
        return null;
      }
    }
		
		
    /**
     * Create a temporary destination of the given type.
     * 
     * @param destType     The type of temporary destination - queue, topic.
     * @param propContext  Properties controlling the temporary destination.
     * 
     * @return The newly created temorary destination.
     */
    public  IBM.XMS.Client.WMQ.Common.WmqDestination CreateTemporaryDestination(
      int destType,
      IBM.XMS.XmsPropertyContext propContext)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporaryDestination(destType,propContext)", new Object[] {destType});

      IBM.XMS.Client.WMQ.Common.WmqDestination tempDest = null;

      try
      {
        switch (destType)
        {
          case DestinationTypeQueue:
            {
              MQQueue tempQueue = null;
              string tempQprefix = GetStringProperty(XMSC.WMQ_TEMP_Q_PREFIX);
              string tempQModelName = GetStringProperty(XMSC.WMQ_TEMPORARY_MODEL);
              int    openOptions = MQC.MQOO_INQUIRE;

              // Fail-if-quiescing is added only when the property equals FailIfQuiesceYes; any
              // other value leaves MQOO_INQUIRE alone.
              if (Fiq == FailIfQuiesceYes)
                openOptions = openOptions | MQC.MQOO_FAIL_IF_QUIESCING;

              if (tc.DebugEnabled) Tr.Debug(tc, "CreateTemporaryDestination : TempQPrefix = " + tempQprefix);

              // A non-empty prefix is passed with the queue manager's own name as the dynamic
              // queue's target; otherwise the queue manager's default naming applies.
              if (tempQprefix != null && tempQprefix.Length > 0)
              {
                // Create a queue object referring to the tempQprefix passed in
                try
                {
                  tempQueue = this.initialQmgr_.AccessQueue(tempQModelName, openOptions, this.initialQmgr_.Name, tempQprefix, null);
                }
                catch (MQException mqe)
                {
                  if (tc.DebugEnabled) Tr.Exception(tc, mqe);
                  throw XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "INVALID_TEMPQ_CWSMQ0182",
                    null,
                    mqe,
                    this,
                    tc,
                    null);
                }	
              }
              else
              {
                // TempDestPrefix is either null(meaning that none was set) 
                // or length = 0 (meaning it will use the default set by the QMgr
                // In either case do not pass either value to the AccessQueue call
                // If it is null or =0 it will pick up the global.PERMANENT-DYNAMIC-QUEUE
                // queue defined as the default prefix on the qmgr.
                if (tc.DebugEnabled) Tr.Debug(tc, "CreateTemporaryDestination : Using QMgr default prefix for temporaryQueue");
                try
                {
                  tempQueue = this.initialQmgr_.AccessQueue(tempQModelName, openOptions);
                }
                catch (MQException mqe)
                {
                  if (tc.DebugEnabled) Tr.Exception(tc, mqe);
                  throw XMSErrUtils.NewException(
                    typeof(IllegalStateException),
                    "INVALID_TEMPQ_CWSMQ0182",
                    null,
                    mqe,
                    this,
                    tc,
                    null);
                }	
              }

              // The name is read from the opened queue because the queue manager chooses the final
              // dynamic name from the model and prefix.
              tempDest = new WmqTemporaryQueue(tempQueue.Name, this, propContext);
              // The opened MQQueue is kept keyed by the destination so DeleteTemporaryDestination
              // can find it and close it.
              this.AddTemporaryQueue(tempDest, tempQueue);
              break;
            }
          case DestinationTypeTopic:
            {
              // The topic name is "temporaryDest/" followed by the connection's hash code and a
              // running number, e.g. hash 4711 and number 3 give "temporaryDest/47113". Nothing is
              // created on the queue manager for a topic.
              StringBuilder tempDestName = new StringBuilder("temporaryDest/");
              tempDestName.Append(this.GetHashCode());
              // The counter starts at 1 and is incremented after use, outside any lock.
              tempDestName.Append(this.temporaryDestinationNumber++);
              tempDest = new WmqTemporaryTopic(tempDestName.ToString(), this, propContext);
              break;
            }
          default:
            {
              Exception ex = XMSErrUtils.NewException(
                typeof(InvalidDestinationException),
                "Invalid Destination domain type: " + destType.ToString(),
                null,
                null,
                this,
                tc,
                null);

              if (tc.DebugEnabled) Tr.Exception(tc, ex);

              throw ex;
            }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryDestination(destType,propContext)", new Object[] {tempDest});
      }

      return tempDest;
    }

    public void DeleteTemporaryDestination(WmqDestination dest)
    {
      // A destination that was never added, or that belongs to another connection, looks up as
      // null and is reported as a closed queue.
      MQQueue tempQueue;
      lock (this.stateLock_)
      {
        tempQueue = (MQQueue)temporaryQueues[dest];
        temporaryQueues.Remove(dest);
      }
      try
      {
        if (tempQueue == null)
        {
          Exception ex = XMSErrUtils.NewException(
            typeof(IllegalStateException),
            "QUEUE_CLOSED_CWSMQ0183",
            null,
            null,
            this,
            tc,
            null);

          if (tc.DebugEnabled) Tr.Exception(tc, ex);

          throw ex;
        }
        else
        {
          switch (tempQueue.DefinitionType)
          {
            // A permanent dynamic queue created from the model queue
            // is deleted and purged when it is closed.
            case MQC.MQQDT_PERMANENT_DYNAMIC:
              tempQueue.CloseOptions = MQC.MQCO_DELETE_PURGE;
              break;
            // A predefined queue is not deleted. A temporary dynamic
            // queue is closed with the default close options.
            case MQC.MQQDT_PREDEFINED:
            case MQC.MQQDT_TEMPORARY_DYNAMIC:
              break;
            // For any other definition type, including one that
            // cannot be determined, the queue is deleted and purged.
            default:
              tempQueue.CloseOptions = MQC.MQCO_DELETE_PURGE;
              break;
          }
          // Close failures are only traced and are not rethrown, so deleting a temporary
          // destination never fails because of the close itself.
          try
          {
            tempQueue.Close();
          }
          catch (MQException mqe)
          {
          	if (tc.DebugEnabled)
          	{
              if (tempQueue != null)
              {
                Tr.Debug(tc, "Delete() : Exception closing the temporary Queue : " + tempQueue.Name);
                Tr.Exception(tc, mqe);
              }
            }
          }
          tempQueue = null;
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Delete()");
      }
    }

    #region IDisposable Members

    public void Dispose()
    {
      this.Dispose(true);
    }

    private void Dispose(bool disposing)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");

      // Only the initial handle is disconnected here; handles created for later sessions are not
      // touched by this method.
      if (disposing && this.initialQmgr_ != null)
      {
        try
        {
          this.initialQmgr_.Disconnect();
        }
        catch (MQException mqe)
        {
          //  Create XMS IllegalStateException for MQException with original
          //  MQException as linked exception.
          IllegalStateException ise = (IllegalStateException) XMSErrUtils.NewException(
           typeof(IllegalStateException),
           "EXCEPTION_RECEIVED_CWSMQ0006",
           null,
           mqe,
           this,
           tc,
           null);

          if (tc.DebugEnabled)
          {
            Tr.Exception(tc, ise);
            Tr.Debug(tc, "Disconnect(): MQException received during queue manager disconnect");
          }

          // An MQException from Disconnect is rethrown as IllegalStateException, while any other
          // exception is traced and swallowed.
          throw ise;
        }
        catch (Exception e)
        {
          if (tc.DebugEnabled)
          {
            Tr.Exception(tc, e);
            Tr.Debug(tc, "Disconnect(): Exception received during queue manager disconnect");
          }
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
    }

    #endregion IDisposable Members

    /**
     * Check if this connection has been closed and if so throw
     * an illegal state exception.
     */
    private void CheckClosed()
    {
      if (this.IsClosed)
      {
        Exception ise = XMSErrUtils.NewException(
         typeof(IllegalStateException),
         "CONNECTION_CLOSED_CWSMQ0040",
         new Object[0],
         null,
         this,
         tc,
         null);

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CheckClosed(): Connection is closed.");
          Tr.Exception(tc, ise);
        }

        throw ise;
      }
    }

    /**
     * Property indicating if this connection is closed.
     */
    internal bool IsClosed
    {
      get
      {
        // state_ is read here without the lock, unlike the State getter.
        return this.state_ == WmqV6ConnectionState.Closed;
      }
    }

    /**
     * Deliver an exception to the Connection-level ProviderExceptionListener (if any).
     * This method is used by sessions and consumers to deliver exceptions.
     * 
     * @param e                The exception.
     * @param connectionBroken Specifies whether the underlying connection has
     *                         become corrupted and is no longer usable. The
     *                         only operation that can be safely called when 
     *                         this parameter is true is the Close() call.
     */
    internal void DeliverException(Exception e,
                                   bool connectionBroken)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DeliverException()");

      // This reads ExceptionListener, whose getter calls CheckClosed, so once the connection is
      // closed this throws instead of delivering.
      if (this.ExceptionListener != null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "DeliverException() : Exception is as follows:");
          Tr.Exception(tc, e);
        }

        // The listener is called while stateLock_ is held, so a listener that waits on another
        // thread that needs this lock would block it.
        lock (this.stateLock_)
        {
          try
          {
            XMSException xe = null;
            // A non-XMS exception is wrapped, and its message is copied with the original kept as
            // the linked exception, so the listener always receives an XMSException.
            if (e is XMSException)
            {
              xe = (XMSException) e;
            }
            else
            {
              xe = new XMSException(e.Message);
              xe.LinkedException = e;
            }

            this.ExceptionListener.OnException(xe, connectionBroken);
          }
          catch (Exception e1)
          {
            if (tc.DebugEnabled)
              Tr.Debug(tc, "DeliverException(): Exception Handler threw exception : " + e1.ToString());
          }
        }
      }
      else
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "DeliverException() : No ExceptionListener registered. Cannot deliver following exception:");
          Tr.Exception(tc, e);
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "DeliverException()");
    }

    /**
     * Remove the given session from the list of sessions created from
     * this connection.
     */
    internal void RemoveSession(WmqV6Session session)
    {
      lock (this.stateLock_)
      {
        this.sessions_.Remove(session);
      }
    }

    /**
     * This property indicates the current state of the connection.
     * 
     * Setting it to a defined state wakes up all threads waiting
     * on the state lock.
     */
    internal WmqV6ConnectionState State
    {
      get
      {
        lock (this.stateLock_)
        {
          return this.state_;
        }
      }
      set
      {
        // An undefined enum value is traced and ignored, so state_ only ever holds a defined
        // state.
        if (Enum.IsDefined(typeof(WmqV6ConnectionState), value))
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "State.set(): New state = " + value.ToString());

          lock (this.stateLock_)
          {
            this.state_ = value;
            // Waiters on stateLock_ are woken on every valid assignment, even when the state does
            // not change.
            Monitor.PulseAll(this.stateLock_);
          }
        }
        else
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "State.set(): Invalid new state = " + value.ToString("d"));
        }
      }
    }

    internal MQSPIQueueManager CreateQueueManager()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueueManager()");

      if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueueManager()");

      // The Entry and Exit traces are written before the delegated call runs, so the call's own
      // trace comes after this method's exit trace.
      return CreateQueueManager(this.QueueManagerName, false);
    }

    internal MQSPIQueueManager CreateQueueManager(string qmgrName)
    {
      return CreateQueueManager(qmgrName, false);
    }

    internal MQSPIQueueManager CreateQueueManager(string qmgrName, bool isSessionHConn)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueueManager(name)");

      MQSPIQueueManager qmgr = null;

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "CreateQueueManager(name) : name = " + qmgrName);
        if (this.mqProperties_ != null)
        {
          Tr.Debug(tc, "CreateQueueManager(name) : mqProperties_ hastable is non-null. Count = " + this.mqProperties_.Count.ToString());
          IDictionaryEnumerator ienum = this.mqProperties_.GetEnumerator();
          while (ienum.MoveNext())
          {
            DictionaryEntry entry = (DictionaryEntry)ienum.Current;
            Tr.Debug(tc, "mqProperties_ element. key = " + ((entry.Key != null ? entry.Key.ToString() : null)) + ", value = " + ((entry.Value != null ? entry.Value.ToString() : null)));
          }
        }
        else
          Tr.Debug(tc, "CreateQueueManager(name) : mqProperties_ is null!");
      }

      try
      {
        qmgr = new MQSPIQueueManager(qmgrName, this.mqProperties_);
        if (qmgr.CompletionCode != MQC.MQCC_OK)
        {
          if (tc.DebugEnabled && qmgr != null)
          {
            Tr.Debug(tc, "CreateQueueManager(name) : CompletionCode is not MQCC_OK.");
            Tr.Debug(tc, "CreateQueueManager(name) : CompletionCode: " + qmgr.CompletionCode.ToString() + ", Reason: " + qmgr.ReasonName);
          }

          // An SSL_ALREADY_INITIALIZED warning is accepted only for session handles; any other
          // non-OK completion code falls through and the queue manager is returned unchanged.
          if (qmgr.CompletionCode == MQC.MQCC_WARNING && qmgr.ReasonCode == MQC.MQRC_SSL_ALREADY_INITIALIZED)
          {
            if (isSessionHConn)
            {
              // Session H-Conn and SSL_ALREADY_INITIALISED
              // Then we believe it to be safe to reuse the H-Conn, because:
              // The only time we get SSL_ALREADY_INITIALISED here is when:
              // The connection is fully shareable and we already have an H-Conn for this connection
              // and H-Conns are per-connection.
              //
              return qmgr;
            }
            else
            {
              // NON Session H-Conn, and SSL_ALREADY_INITIALISED
              // In this scenario, it is NOT safe to reuse the H-Conn,
              // because this scenario includes blocking calls such as receiveNoWait()
              // which will produce undesirable results if we reuse the H-Conn,
              // since they're not wrapped in internalLock calls.

              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "CreateQueueManager(name) : MQRC_SSL_ALREADY_INITIALIZED recieved.");
                Tr.Debug(tc, "CreateQueueManager(name) : Multiple SSL connections to the same queue manager in a single process are not allowed.");
              }
              // Raised as a SecurityException so callers can tell it apart from a plain connection
              // failure.
              throw XMSErrUtils.NewException(
                typeof(SecurityException),
                "SSL_ALREADY_INITIALIZED_CWSMQ0048", 
                new Object[0], 
                null,
                this,
                tc,
                null);
            }
          }
        }
        return qmgr;
      }
      catch (MQException mqe)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateQueueManager(name) : MQException occured");
          Tr.Exception(tc, mqe);
        }
        XMSException xmse;
        switch (mqe.ReasonCode)
        {
          case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
            xmse = (XMSException)XMSErrUtils.NewException(
            typeof(XMSException),
            "Q_MGR_NOT_AVAILABLE_CWSMQ0043",
            new Object[0], 
            mqe,
            this,
            tc,
            null);
            break;
          case MQC.MQRC_NOT_AUTHORIZED:
            xmse = (XMSException)XMSErrUtils.NewException(
            typeof(SecurityException),
            "NOT_AUTHORIZED_CWSMQ0044",
            new Object[0], 
            mqe,
            this,
            tc,
            null);
            break;
          case MQC.MQRC_SECURITY_ERROR:
            xmse = (XMSException)XMSErrUtils.NewException(
            typeof(SecurityException),
            "SECURITY_ERROR_CWSMQ0045", 
            new Object[0], 
            mqe,
            this,
            tc,
            null);
            break;
          case MQC.MQRC_ENVIRONMENT_ERROR:
            xmse = (XMSException)XMSErrUtils.NewException(
            typeof(XMSException),
            "ENVIRONMENT_ERROR_CWSMQ0046",
            new Object[0], 
            mqe,
            this,
            tc,
            null);
            break;
          default:
            xmse = (XMSException)XMSErrUtils.NewException(
            typeof(XMSException),
            "EXCEPTION_RECEIVED_CWSMQ0006",
            new Object[] {mqe, "WmqV6Connection.CreateQueueManager"},
            mqe,
            this,
            tc,
            null);
            break;
        }
        // Set again after NewException so every branch, including the default one, ends up linked
        // to the MQException.
        xmse.LinkedException = mqe;
        throw xmse;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueueManager(name)");
      }
    }

    private void AddTemporaryQueue(WmqDestination tempDest, MQQueue tempQueue)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AddTemporaryDestination()");

      lock (this.stateLock_)
      {
        this.temporaryQueues.Add(tempDest, tempQueue);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "AddTemporaryDestination()");
    }

    internal String ConnectionID
    {
      get
      {
        // The id is computed lazily on first read and then cached; this is not locked, so two
        // first readers may each run CreateUniqueID.
        if (this.connectionID_ == null)
        {
          this.connectionID_ = CreateUniqueID();
        }
        return this.connectionID_;
      }
    }

    private String CreateUniqueID()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateUniqueID()");

      string id;

      //	Create a message on the SYSTEM.JMS.REPORT.QUEUE queue. This message is
      //	NOT committed, therefore by backing out we get a unique msgId.
      //	This message ID is unique to the connection.
      //	It is necessary for new messages being put, so that when they are sent
      //	to the Broker, they are not discarded on the basis of having duplicate
      //	msgIds on the same queue.
      try
      {
        // The queue is opened for both output and shared input, and the put below is made under
        // syncpoint, so the backout leaves no message behind while MessageId still holds the id
        // the queue manager assigned.
        MQQueue adminCmdQueue = this.initialQmgr_.AccessQueue(
          "SYSTEM.JMS.REPORT.QUEUE",
          MQC.MQOO_OUTPUT + MQC.MQOO_INPUT_SHARED);

        if (tc.DebugEnabled) Tr.Debug(tc, "CreateUniqueID() : Queue created");

        // Create a new MQMessage and put it under syncpoint to permit a backout.
        MQMessage msg = new MQMessage();
        MQPutMessageOptions pmo = new MQPutMessageOptions();
        pmo.Options |= MQC.MQPMO_SYNCPOINT;
        // Clearing NO_SYNCPOINT guarantees that syncpoint is the only option in effect; without it
        // the put could be committed and the backout would remove nothing.
        pmo.Options &= (~MQC.MQPMO_NO_SYNCPOINT);

        if (tc.DebugEnabled && pmo != null) Tr.Debug(tc, "CreateUniqueID() : About to put with pmo.Options = " + pmo.Options.ToString());
        adminCmdQueue.Put(msg, pmo);
        if (tc.DebugEnabled && pmo != null) Tr.Debug(tc, "CreateUniqueID() : Put successful. Backing out. = " + pmo.Options.ToString());
        // Backout comes before Close, so the uncommitted message is removed while the queue is
        // still open.
        this.initialQmgr_.Backout();
        adminCmdQueue.Close();
        // Each message-id byte becomes two hex characters, so the id is MQ_MSG_ID_LENGTH * 2
        // characters long.
        id = WmqV6XMSUtil.BytesToHex(msg.MessageId);
      }
      catch (MQException mqe)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateUniqueID() : Exception caught trying to create a unique Connection ID");
          Tr.Exception(tc, mqe);
        }
        // On failure the id is that same length but all blanks, so callers still get a value of
        // the expected width, and the error is not raised.
        id = new String(' ', MQC.MQ_MSG_ID_LENGTH * 2);
      }

      if (tc.DebugEnabled) Tr.Debug(tc, "CreateUniqueID() : id = " + id);

      if (tc.EntryEnabled) Tr.Exit(tc, "CreateUniqueID()");

      return id;
    }

    /**
    * The Connection type for the connection.
    * 
    * It can be read but not changed on this connection.
    */
    public int ConnectionMode
    {
      /* BEGIN_NOTRANSLATE */
      get
      {
        CheckClosed();

        lock (this.stateLock_)
        {
          return this.properties_.GetIntProperty(XMSC.WMQ_CONNECTION_MODE);
        }
      }
      set
      {
        // The connection mode is fixed when the connection is created, so setting it always
        // throws.
        throw XMSErrUtils.NewException(
          typeof(NotSupportedException),
          "CONNECTION_MODE_FIXED_CWSMQ0047",
          null,
          null,
          this,
          tc,
          null);
      }
      /* END_NOTRANSLATE */
    }
		
    internal MQSPIQueueManager InitialQueueManager
    {
      get
      {
        return this.initialQmgr_;
      }
    }

    /**
     * The value of tempTopicCount_ - used when assigning unique
     * names to new instances of WmqTemporaryTopic.
     */
    internal int TemporaryTopicCount
    {
      get
      {
        return this.tempTopicCount_;
      }
      set
      {
        this.tempTopicCount_ = value;
      }
    }

    internal int WmqCcsid
    {
      get
      {
        return GetIntProperty("CCSID");
      }
    }

    internal Encoding WmqCcsidAsEncoding
    {
      get
      {
        return IBM.XMS.Client.WMQ.Common.WmqCcsid.GetDotnetEncoding(WmqCcsid);
      }
    }

    internal int WmqQmgrCcsid
    {
      get
      {
        return GetIntProperty("XMSC_WMQ_QMGR_CCSID");
      }
    }

    internal Encoding WmqQmgrCcsidAsEncoding
    {
      get
      {
        return IBM.XMS.Client.WMQ.Common.WmqCcsid.GetDotnetEncoding(WmqQmgrCcsid);
      }
    }

    internal WmqConnectionFactory ConnectionFactory
    {
      get
      {
        return this.factory_;
      }
    }

    /**
     * The hashtable of the WMQ properties computed in the WmqEnvironment
     * object - this is obtained when logging into an MQ Queue Manager.
     */
    internal Hashtable MqProperties
    {
      get
      {
        return this.mqProperties_;
      }
    }

    internal string QueueManagerName
    {
      get
      {
        return GetStringProperty(XMSC.WMQ_QUEUE_MANAGER);
      }
    }

    internal int Fiq
    {
      get
      {
        // Compared against FailIfQuiesceYes when temporary queues are opened.
        return GetIntProperty("failIfQuiesce");
      }
    }

    internal int BrokerVersion
    {
      get
      {
        return GetIntProperty("brokerVersion");
      }
    }

    internal string BrokerControlQueue
    {
      get
      {
        return GetStringProperty(XMSC.WMQ_BROKER_CONTROLQ);
      }
    }

    internal string BrokerQueueManager
    {
      get
      {
        return GetStringProperty(XMSC.WMQ_BROKER_QMGR);
      }
    }

    internal string BrokerPublishQueueManager
    {
      get
      {
        return GetStringProperty(XMSC.WMQ_BROKER_PUBQ_QMGR);
      }
    }

    internal string BrokerPublishQueue
    {
      get
      {
        return GetStringProperty(XMSC.WMQ_BROKER_PUBQ);
      }
    }

    internal string BrokerNonDurableSubscriberQueue
    {
      get
      {
        return GetStringProperty(XMSC.WMQ_BROKER_SUBQ);
      }
    }

    internal string BrokerDurableSubscriberQueue
    {
      get
      {
        return GetStringProperty(XMSC.WMQ_BROKER_DUR_SUBQ);
      }
    }

    internal int BrokerMessageSelection
    {
      get
      {
        return GetIntProperty(XMSC.WMQ_MESSAGE_SELECTION);
      }
    }

    internal int BrokerPublishAcknowledgeInterval
    {
      get
      {
        return GetIntProperty(XMSC.WMQ_PUB_ACK_INTERVAL);
      }
    }

    internal int AsyncConsumerMessageBatchSize
    {
      get
      {
        return GetIntProperty(XMSC.WMQ_MSG_BATCH_SIZE);
      }
    }

    internal int AsyncConsumerPollingInterval
    {
      get
      {
        return GetIntProperty(XMSC.WMQ_POLLING_INTERVAL);
      }
    }


	} /* WmqV6Connection */
} /* namespace IBM.XMS.Client.WMQ.MqV6Impl */
