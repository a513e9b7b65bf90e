using System;
using System.Collections;
using System.Text;

using IBM.XMS;
using IBM.XMS.Impl;
using IBM.XMS.Formats;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// Producer bound to one session. When a destination is given at creation, it holds a core
  /// producer session for it. Without one, each send names its destination and goes straight
  /// through the core connection.
  /// </summary>
  class MsgProducer : PropertyContext, IMessageProducer
  {
    public enum ProducerState
    {
      /// <summary>The producer is stopped.</summary>
      Stopped = 0,
      /// <summary>The producer is started.</summary>
      Started = 1,
      /// <summary>The producer is closed.</summary>
      Closed = 2
    }

    private static readonly TraceComponent tc =
      Tr.Register(typeof(MsgProducer),
      "XmsExternal",
      "amqmxmsstd.NLS.CWSIAXMSMessages");

    private ISICoreConnection coreConnection_;

    private IProducerSession prod_;

    //  DeliveryMode defaults to persistent
    private DeliveryMode defDeliveryMode_ = DeliveryMode.Persistent;

    private long defTimeToLive_ = 0;
    /// <summary>
    /// Default priority is 4. Any value set later must stay within 0 to 9, as checked by
    /// ValidatePriority.
    /// </summary>
    private int defPriority_ = 4;

    private Destination dest_ = null; //Can be null
    private Session session_;
    private bool closed_ = false;
    private bool disableTimestamp_ = false;
    private bool disableMessageId_ = false;
    /// <summary>
    /// Taken from the session so that sends from different producers in the same session take turns
    /// under one lock.
    /// </summary>
    private readonly object sessionSyncLock_;
    private readonly object closedLock_ = new object();
    private ProducerProperties producerProperties_;

    private Reliability nonPersistentReliability_ = Reliability.NotSpecified;
    private Reliability persistentReliability_ = Reliability.NotSpecified;

    /// <summary>
    /// Set after a send with explicit values has written them into producerProperties_. The next
    /// plain Send(IMessage) restores the stored defaults and clears it.
    /// </summary>
    private bool propsOverridden_;

    protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();
    private string resolvedUserID_;
    private IOrderingContext orderingContext_;

    internal MsgProducer(IDestination destination
                       , ISICoreConnection coreConnection
                       , Session session)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ctor(Destination, ISICoreConnection, Session)");
        if (tc.DebugEnabled)
        {
          string parms = String.Format("Params: destination = {0}" +
            ", coreConnection = {1}" +
            ", session = {2}", destination, coreConnection, session);
          Tr.Debug(tc, "MsgProducer(): " + parms);
        }

        if (destination != null)
        {
          // throws ImplNativeInstance at failure
          IBM.XMS.Impl.Destination.CheckNativeInstance(destination);
          dest_ = (Destination)destination;
          IBM.XMS.Impl.Destination.CheckBlockedStatus(dest_);
        }

        this.coreConnection_ = coreConnection;
        prod_ = null;
        session_ = session;
        // This reads from session before any null check, so a null session fails here.
        sessionSyncLock_ = session_.SessionSyncLock;

        IDictionary sessPassThruProps = session_.PassThruProps;

        // Map JMS default to MQ default
        // JMS 1.0b Section 3.9.1 Default Quality of Service under Hard Times Condition
        PersistenceType dfltOutPersistence = PersistenceType.Persistent;

        //  This whole section is entirely replaced in JMS 1.1
        //  JMS 1.1 3.9.1 Default only says
        //  timeToLive of 0 default.  Defered delivery is zero.
        //
        //  JMS 1.1 13.6: WMQI should never look at deliveryMode() value
        //  WMQI is always delivered with WMQI_WILL_ARRIVE
        //
        //  This section wraps deliver mode with body mode, so if delivery mode not
        //  persistnet, a body mode of persistent is considered un-available
        if (((Connection)session.Connection).ConnType == IBM.XMS.Core.ConnectionType.WMQI)
        {
          defDeliveryMode_ = DeliveryMode.NonPersistent;
          dfltOutPersistence = PersistenceType.NonPersistent;
        }
        try
        {
          // The resolved user id is fetched once at creation, and a failure here stops the
          // producer being built.
          resolvedUserID_ = coreConnection_.ResolvedUserId;
        }
        catch (SIException e)
        {
          throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0067",
            null, e, (object)this, tc);
        }
        orderingContext_ = session.OrderingContext;


        // The pass-through map must hold an int for this key, or the cast throws. When the key is
        // absent, the express non-persistent level is used.
        if (sessPassThruProps.Contains("XMSC_WPM_NON_PERSISTENT_MAP"))
        {
          nonPersistentReliability_
            = ProducerProperties.LookupReliability((int)sessPassThruProps["XMSC_WPM_NON_PERSISTENT_MAP"]);
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): WARNING: non-persistent mapping not in passThruProps");
          nonPersistentReliability_ = Reliability.ExpressNonPersistent;
        }

        // The value is cast to int here too. When the key is absent, the reliable persistent level
        // is used.
        if (sessPassThruProps.Contains("XMSC_WPM_PERSISTENT_MAP"))
        {
          persistentReliability_
            = ProducerProperties.LookupReliability((int)sessPassThruProps["XMSC_WPM_PERSISTENT_MAP"]);
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): WARNING: persistent mapping not in passThruProps");
          persistentReliability_ = Reliability.ReliablePersistent;
        }

        // Without a destination, producerProperties_ stays null and prod_ is never created. Every
        // send must then name its destination, which skips the producer session path in
        // SendMessage.
        if (dest_ != null)
        {
          producerProperties_
            = new ProducerProperties(dest_, this, sessPassThruProps, dfltOutPersistence);
          try
          {
            CoreDestinationType coreType = CoreDestinationType.NotSpecified;
            // The destination type goes to the core only when type checking is on for the
            // destination. Otherwise the core receives NotSpecified.
            if (dest_.IsProducerTypeCheck)
            {
              if (dest_ is IQueue)
                coreType = CoreDestinationType.Queue;
              else
                coreType = CoreDestinationType.TopicSpace;
            }
            ISIDestinationAddress addr = dest_.ProducerSIDestinationAddress;
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ctor(): Creating producer session;");
              Tr.Debug(tc, "ctor():  dest addr: " + addr);
              Tr.Debug(tc, "ctor():       type: " + coreType.ToString());
            }

            string destDiscrim = dest_.DestDiscrim;     //  thro' AdminCode

            prod_ = coreConnection_.CreateProducerSession(addr
                                                         , destDiscrim
                                                         , coreType
                                                         , orderingContext_
                                                         , null); // Resolved webservices ID
          }
          catch (SINotAuthorizedException e)
          {
            throw (SecurityException)XMSErrUtils.NewException(typeof(SecurityException),
                                  "PRODUCER_AUTH_ERROR_CWSIA0069",
                                   new Object[] { e, "MsgProducer.constructor" },
                                  e, (object)this, tc);
          }
          catch (SINotPossibleInCurrentConfigurationException e)
          {
            // JMS: If the destination does not exist a JMSException is thrown
            string msgKey = "MP_CREATE_FAILED_CWSIA0062";
            throw XMSErrUtils.NewException(typeof(InvalidDestinationException), msgKey
                                           , new Object[] { dest_ }
                                           , e, (object)this, tc);
          }
          catch (SIDestinationNotFoundException e)
          {
            throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                  "DESTINATION_DOES_NOT_EXIST_CWSIA0052",
                  new Object[] { dest_ }, e, (object)this, tc);
          }
          catch (SIIncorrectCallException e)
          {
            throw (XMSException)XMSErrUtils.NewException(typeof(InvalidDestinationException),
              "EXCEPTION_RECEIVED_CWSIA0067",
              new object[] { e, "MsgProducer.constructor" }, e, (object)this, tc,
              "XMS_IMPL_13");
          }
          catch (SIException e)
          {
            throw (XMSException)XMSErrUtils.NewException(typeof(InvalidDestinationException),
              "EXCEPTION_RECEIVED_CWSIA0067",
              new object[] { e, "MsgProducer.constructor" }, e, (object)this, tc);
          }
          catch (Exception e)
          {
            throw (XMSException)XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0067",
              new object[] { e, "MsgProducer.constructor" }, e, (object)this, tc,
              "XMS_IMPL_14");
          }
        }

        // These mappings let named property access reach the typed accessors, so the setters'
        // checks also run for values set by name.
        propAccessors.AddMapping(this, "timeToLive", "TimeToLive", typeof(long));
        propAccessors.AddMapping(this, "priority", "Priority", typeof(int));
        propAccessors.AddMapping(this, "XMSC_DISABLE_MSG_ID", "DisableMessageID", typeof(bool));
        propAccessors.AddMapping(this, "XMSC_DISABLE_MSG_TS", "DisableMessageTimestamp", typeof(bool));

      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(Destination, ISICoreConnection, Session)");
      }
    }

    /// <summary>Get the String property value for the named property.</summary>
    /// <param name="name">The name of the property to be retrieved.</param>
    public override string GetStringProperty(string name)
    {
      CheckPropName(name, "GetStringProperty");

      // - The delivery mode needs converting from common to messaging form
      if (name.Equals("deliveryMode"))
      {
        // Superclass should know about this property, and be able to convert to
        // int...
        string retVal = base.GetStringProperty(name);

        if (retVal != null)
        {
          // The base value is held as the enum's number in text. It is turned back into the enum
          // name, and any other text is returned unchanged.
          if (retVal.Equals(((int)DeliveryMode.NonPersistent).ToString()))
            return DeliveryMode.NonPersistent.ToString();
          else if (retVal.Equals(((int)DeliveryMode.Persistent).ToString()))
            return DeliveryMode.Persistent.ToString();
        }

        return retVal;
      }

      return base.GetStringProperty(name);
    }

    public override object GetObjectProperty(string name)
    {
      CheckPropName(name, "GetObjectProperty");

      object value = null;
      // Mapped names are served by their accessors first, so "deliveryMode" reaches the special
      // case below only when it has no mapping.
      if (propAccessors.ExecuteGet(name, out value))
        return value;

      // - The delivery mode needs converting from common to numeric form
      if (name.Equals("deliveryMode"))
      {
        if (this.DeliveryMode == DeliveryMode.Persistent)
          return (int)DeliveryMode.Persistent;
        if (this.DeliveryMode == DeliveryMode.NonPersistent)
          return (int)DeliveryMode.NonPersistent;
      }

      // Without a destination, producerProperties_ is null and this lookup throws.
      return producerProperties_[name];
    }

    /// <summary>Set the property using the value provided.</summary>
    /// <param name="name">The name of the property to set.</param>
    /// <param name="value">The value to set</param>
    public override void SetObjectProperty(string name, object value)
    {
      CheckPropName(name, "SetObjectProperty");

      if (propAccessors.ExecuteSet(name, value))
        return;

      // - The delivery mode needs converting from common to WMQ form
      if (name.Equals("deliveryMode"))
      {
        string sValue = "";

        if (value is int)
        {
          sValue = ((int)value).ToString();
        }
        else
        {
          // A value that is neither an int nor a string throws on this cast.
          sValue = (string)value;
        }

        // Only the numbers of the two modes are accepted. "-1" and "-2" raise an error, and any
        // other text is ignored without changing the mode.
        if (sValue.Equals(((int)DeliveryMode.Persistent).ToString()))
          this.DeliveryMode = DeliveryMode.Persistent;
        else if (sValue.Equals(((int)DeliveryMode.NonPersistent).ToString()))
          this.DeliveryMode = DeliveryMode.NonPersistent;
        else if (sValue.Equals("-1")
                 || sValue.Equals("-2")
                )
          throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",
            new object[] { "DeliveryMode", sValue },
            null, (object)this, tc);
      }
      else
      {
        producerProperties_[name] = value;
      }
    }

    void ValidateTimeToLive(long timeToLive)
    {
      // Time to live must be from 0 to 9191815209357175807 ms inclusive. The upper bound leaves
      // room to add the current time in milliseconds without going past long.MaxValue.
      if (timeToLive < 0
          || timeToLive > 9191815209357175807L
         )
      {
        throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",
          new object[] { "timeToLieve", timeToLive.ToString() },
          null, (object)this, tc);
      }

      // JMS 1.1 Exended rules on MessageProducer TTL
      if ((timeToLive > 0)
          && (((Connection)session_.Connection).ConnType == ConnectionType.WMQI)
          )
      {
        throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0003",
          new object[] { "timeToLive for RTT", timeToLive },
          null, this);
      }

    }

    /// <summary>
    /// Gets/sets the default for time to leave for this producer.
    /// </summary>
    /// <value>Default message time to live.</value>
    /// <remarks>
    /// <para>Throws:</para>
    /// <para><b>InvalidOperationException</b> - If this <paramref>IMessageProducer</paramref>
    /// has been closed.</para>
    /// <para><b>Exception</b> - Something has gone wrong. Further details will be provided in a 
    /// <paramref>Exception</paramref> that is linked to this one.</para>
    /// </remarks>
    public long TimeToLive
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.get()");
          CheckClosed();

          if (tc.DebugEnabled) Tr.Debug(tc, "TimetoLive.get(): Returns: " + defTimeToLive_);

          return defTimeToLive_;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.get()");
        }
      }

      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.set()");
          CheckClosed();
          if (tc.DebugEnabled) Tr.Debug(tc, "TimeToLive.set(): " + value);

          ValidateTimeToLive(value);

          defTimeToLive_ = value;
          if (producerProperties_ != null)
            producerProperties_.InTTL = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.set()");
        }
      }
    }  //  TimeToLive

    void ValidatePriority(int priority)
    {
      if (priority < 0
          || priority > 9)
      {
        throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",
          new object[] { "Priority", priority.ToString() },
          null, (object)this, tc);
      }
    }

    /// <summary>
    /// Gets/sets the default for messages disptached by this producer.
    /// </summary>
    /// <value>The message priority.</value>
    /// <remarks>
    /// <para>Throws:</para>
    /// <para><b>InvalidOperationException</b> - If this <paramref>IMessageProducer</paramref>
    /// has been closed.</para>
    /// <para><b>Exception</b> - Something has gone wrong. Further details will be provided in a
    /// <paramref>Exception</paramref> that is linked to this one.</para>
    /// </remarks>
    public int Priority
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "Priority.get()");

          // Unlike the other getters, this one works after close because there is no closed check.
          if (tc.DebugEnabled) Tr.Debug(tc, "Priority.get(): Returns: " + defPriority_);
          return defPriority_;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "Priority.get()");
        }

      }

      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "Priority.set()");
          if (tc.DebugEnabled) Tr.Debug(tc, "Priority.set(): value = " + value);

          CheckClosed();

          ValidatePriority(value);

          defPriority_ = value;
          if (producerProperties_ != null)
            producerProperties_.InPriority = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "Priority.set()");
        }
      }
    } // Priority

    /// <summary>
    /// Gets/sets a value indicating whether messages disptached by this producer have a timestamp.
    /// </summary>
    /// <value>True if no timestamp should be set. Default is False.</value>
    /// <remarks>
    /// <para>Throws:</para>
    /// <para><b>InvalidOperationException</b> - If this <paramref>IMessageProducer</paramref>
    /// has been closed.</para>
    /// <para><b>Exception</b> - Something has gone wrong. Further details will be provided in a
    /// <paramref>Exception</paramref> that is linked to this one.</para>
    /// </remarks>
    public bool DisableMessageTimestamp
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DisableMessageTimestamp.get()");
          CheckClosed();

          if (tc.DebugEnabled) Tr.Debug(tc, "DisableMessageTimestamp.get(): return " + disableTimestamp_);
          return disableTimestamp_;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DisableMessageTimestamp.get()");
        }
      }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DisableMessageTimestamp.set()");
          CheckClosed();
          if (tc.DebugEnabled) Tr.Debug(tc, "DisableMessageTimestamp.set(): value = " + value);

          disableTimestamp_ = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DisableMessageTimestamp.set()");
        }
      }
    }

    /// <summary>
    /// Gets the destination with which this producer is associated.
    /// </summary>
    /// <value>Destination</value>
    /// <remarks>
    /// <para>Throws:</para>
    /// <para><b>InvalidOperationException</b> - If this <paramref>IMessageProducer</paramref>
    /// has been closed.</para>
    /// </remarks>
    public IDestination Destination
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "Destination.get()");
          CheckClosed();

          if (tc.DebugEnabled) Tr.Debug(tc, "Destination.get(): Returns: " + (dest_ != null ? dest_.ToString() : null));
          return dest_;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "Destination.get()");
        }
      }
    } //Destination

    public void Send(IDestination destination
                    , IMessage message
                    , DeliveryMode deliveryMode
                    , int priority
                    , long timeToLive)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Send(IDestination, IMessage, DeliveryMode, int, long) ");
        if (tc.DebugEnabled)
        {
          String parms = String.Format("Params: destination = {0}\n" +
            "message = {1}\n" +
            "deliveryMode = {2}\n" +
            "priority = {3}\n" +
            "timeToLive = {4}",
            destination, message, deliveryMode, priority, timeToLive);
          Tr.Debug(tc, "Send(IDestination, IMessage, DeliveryMode, int, long): " + parms);
        }

        // Checks and the send run under the session lock, so sends from producers that share the
        // session do not interleave.
        lock (sessionSyncLock_)
        {
          CheckClosed();
          session_.CheckSynchronousUsage("Send");
          // ISendDestination - MessageProducer's destination - is not needed for this method 

          if (dest_ != null)
          {
            // 
            // Send methods on a MessageProducer with an established default destination,
            // must NOT have destinations specified. (This is to bettr cater to passing JMS messages between
            // MDBs, using message endpoints. JMS 2.0 Final Release, Section 7.8.1 - MessageProducer Methods Should
            // Not Throw Exceptions Due to the OLD SPEC Checked Exceptions.)
            //  
            throw XMSErrUtils.NewException(typeof(System.InvalidOperationException)
              , "DEST_SPECIFIED_ON_SEND_CWSIA0066", null, null, (object)this, tc);
          }

          IBM.XMS.Impl.Destination.CheckNativeInstance(destination);

          //Nonconformance: for some reason when dest is specified in the
          //constructor of a producer XMS.Net throws as exception in Send() if
          //the dest is blocked. Not sure why this is the case but the IBM.XMS.NET
          //has been designed so that only connections can set a destination as
          //blocked. Producers cannot.
          if (dest_ == null)
          {
            IBM.XMS.Impl.Destination.CheckBlockedStatus((Destination)destination);
          }

          if (message == null)
          {
            throw XMSErrUtils.NewException(typeof(MessageFormatException),
              "INVALID_VALUE_CWSIA0068",
              new object[] { "message", message }, null, this, tc);
          }

          ValidatePriority(priority);

          ValidateDeliveryMode(deliveryMode);

          ValidateTimeToLive(timeToLive);

          Destination destRef = destination as Destination;
          // Here persistence is taken from the mode given for this send, whereas the constructor
          // used the producer default.
          PersistenceType persistence = (deliveryMode == DeliveryMode.Persistent
                                        ? PersistenceType.Persistent
                                        : PersistenceType.NonPersistent);

          // Properties are built new for each send to a named destination, so they never change
          // the producer's stored properties.
          ProducerProperties prodProps
            = new ProducerProperties(destRef, this
                                    , session_.PassThruProps
                                    , persistence);
          prodProps.InDeliveryMode = deliveryMode;
          prodProps.InPriority = priority;
          prodProps.InTTL = timeToLive;

          SendMessage(
            prodProps
            , message
            , destRef
          );
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Send(IDestination, IMessage, DeliveryMode, int long) ");
      }
    }

    public void Send(IDestination destination, IMessage message)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Send(IDestination, IMessage) "
                                    , destination, message);
        Send(destination, message,
             defDeliveryMode_, defPriority_, defTimeToLive_);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Send(IDestination, IMessage) ");
      }
    }


    public void Send(IMessage message
                    , DeliveryMode deliveryMode, int priority, long timeToLive)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Send(IMessage, int, int, long)",
                                      message, deliveryMode, priority, timeToLive);

        // Refresh producer properties (fresh from ProducerProperties, ConnectionProperties)
        producerProperties_.Refresh(dest_, this);

        lock (sessionSyncLock_)
        {
          CheckClosed();
          session_.CheckSynchronousUsage("Send");

          if (dest_ == null)
          {
            throw XMSErrUtils.NewException(typeof(System.InvalidOperationException)
                                           , "NO_DEST_SPECIFIED_ON_SEND_CWSIA0065"
                                           , null
                                           , null
                                           , (object)this, tc);
          }

          if (message == null)
          {
            throw XMSErrUtils.NewException(typeof(MessageFormatException),
              "INVALID_VALUE_CWSIA0068",
              new object[] { "message", message }, null, this, tc);
          }

          ValidatePriority(priority);

          ValidateDeliveryMode(deliveryMode);

          ValidateTimeToLive(timeToLive);


          // Need to remember version with parameters to reset to default before preserving in Session.
          propsOverridden_ = true;
          producerProperties_.InDeliveryMode = deliveryMode;
          producerProperties_.InPriority = priority;
          producerProperties_.InTTL = timeToLive;

          SendMessage(
            producerProperties_
            , message
            , dest_
          );
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Send(IMessage, DeliveryMode, int, long)");
      }
    }

    public void Send(IMessage message)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Send(IMessage)");
        // This overload takes the session lock, like the other Send overloads.
        lock (sessionSyncLock_)
        {
        CheckClosed();
        session_.CheckSynchronousUsage("Send");

        if (dest_ == null)
        {
          throw XMSErrUtils.NewException(typeof(System.InvalidOperationException)
                                           , "NO_DEST_SPECIFIED_ON_SEND_CWSIA0065"
                                           , null
                                           , null
                                           , (object)this, tc);
        }

        if (message == null)
        {
          throw XMSErrUtils.NewException(typeof(MessageFormatException),
            "INVALID_VALUE_CWSIA0068",
            new object[] { "message", message }, null, this, tc);
        }


        // Refresh producer properties (fresh from ProducerProperties, ConnectionProperties)
        producerProperties_.Refresh(dest_, this);

        // Restore the producer defaults after a send with explicit parameters
        if (propsOverridden_)
        {
          producerProperties_.InDeliveryMode = defDeliveryMode_;
          producerProperties_.InPriority = defPriority_;
          producerProperties_.InTTL = defTimeToLive_;
          propsOverridden_ = false;
        }

        SendMessage(
          producerProperties_
          , message
          , dest_
        );
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Send(IMessage)");
      }
    }

    /// <summary>
    /// Values outside the enum are rejected, and persistent delivery is also rejected on a WMQI
    /// connection.
    /// </summary>
    void ValidateDeliveryMode(DeliveryMode deliveryMode)
    {
      if (!Enum.IsDefined(typeof(DeliveryMode), deliveryMode))
      {
        throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",
          new object[] { "DeliveryMode", deliveryMode.ToString() },
          null, (object)this, tc);
      }

      // JMS 1.1 Exended rules on MessageProducer delivery mode
      if ((deliveryMode == DeliveryMode.Persistent)
          && (((Connection)session_.Connection).ConnType == ConnectionType.WMQI)
          )
      {
        throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",
          new object[] { "DeliveryMode for RTT", deliveryMode.ToString() },
          null, (object)this, tc);
      }
    }

    /// <summary>
    /// Gets/sets the default delivery mode for messages disptached by this producer.
    /// </summary>
    /// <value>The default delivery mode.</value>
    /// <remarks>
    /// <para>Throws:</para>
    /// <para><b>InvalidOperationException</b> - If this <paramref>IMessageProducer</paramref>
    /// has been closed.</para>
    /// <para><b>Exception</b> - Something has gone wrong. Further details will be provided in a 
    /// <paramref>Exception</paramref> that is linked to this one.</para>
    /// </remarks>
    public DeliveryMode DeliveryMode
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DeliveryMode.get()");
          CheckClosed();

          if (tc.DebugEnabled) Tr.Debug(tc, "DeliveryMode.get(): returns " + defDeliveryMode_);
          return defDeliveryMode_;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DeliveryMode.get()");
        }
      }

      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DeliveryMode.set()");
          CheckClosed();
          if (tc.DebugEnabled) Tr.Debug(tc, "DeliveryMode.set(): value = " + value);

          ValidateDeliveryMode(value);

          // Remember the value as default to be applied on next send
          defDeliveryMode_ = value;
          if (producerProperties_ != null)
            producerProperties_.InDeliveryMode = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DeliveryMode.set()");
        }
      }
    } // DeliveryMode

    public void Close()
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Dispose");
        Dispose();
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
      }
    }

    /// <summary>
    /// Gets/sets a value indicating whether messages disptached by this producer have a unique messageId.
    /// </summary>
    /// <value>True if no message ID should disptached. Default is False.</value>
    /// <remarks>
    /// <para>Throws:</para>
    /// <para><b>InvalidOperationException</b> - If this <paramref>IMessageProducer</paramref>
    /// has been closed.</para>
    /// <para><b>Exception</b> - Something has gone wrong. Further details will be provided in a
    /// <paramref>Exception</paramref> that is linked to this one.</para>
    /// </remarks>
    public bool DisableMessageID
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DisableMessageID.get()");
          CheckClosed();

          if (tc.DebugEnabled) Tr.Debug(tc, "DisableMessageID.get(): return " + disableMessageId_);
          return disableMessageId_;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DisableMessageID.get()");
        }
      }
      set
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "DisableMessageID.set()");
          CheckClosed();
          if (tc.DebugEnabled) Tr.Debug(tc, "DisableMessageID.set(): value = " + value);

          disableMessageId_ = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "DisableMessageID.set()");
        }
      }
    }

    #region Methods from IDisposable

    // Public implementation of Dispose pattern callable by consumers. 

    public void Dispose()
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
        Dispose(true);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
      }
    }

    // Protected implementation of Dispose pattern. 

    protected virtual void Dispose(bool disposing)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");
        if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(bool): disposing = " + disposing);

        // Only explicit disposal closes the core producer. A call from a finalizer leaves that to
        // the shutdown of the session or connection.
        if (disposing) // A deterministic disposal path - Free all managed resources. 
        {
          lock (closedLock_)
          {
            if (!closed_)
            {
              if (prod_ != null)
              {
                try
                {
                  // If this close throws, closed_ stays false and the producer stays registered
                  // with the session, so Dispose can be tried again.
                  prod_.Close();
                }
                catch (SIException e)
                {
                  throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0067",
                                                 new object[] { e, "MsgProducer.Dispose" }, e,
                                                 (object)this, tc);
                }
              }

              session_.RemoveProducer(this);
              // closed_ is set under closedLock_, which CheckClosed also takes, so once it is set
              // every later checked call throws.
              closed_ = true;
            }
            else
            {
              if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(bool): Already closed.");
            }
          }
        }
        else
        {
          // Invoked from the finalizer: disposal is left to the Session/Connection shutdown.
          if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(bool): Invoked from Finalizer: Not performing disposal.");
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
      }
    }

    #endregion


    internal void CheckClosed()
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CheckClosed()");
        lock (closedLock_)
        {
          if (closed_)
          {
            throw XMSErrUtils.NewException(typeof(IllegalStateException)
                                           , "PRODUCER_CLOSED_CWSIA0061"
                                           , null
                                           , null
                                           , (object)this, tc);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CheckClosed()");
      }
    }

    /// <summary>
    /// Turns message and properties into a core message and sends it. All send paths call this
    /// while holding the session lock.
    /// </summary>
    internal void SendMessage(ProducerProperties props
                      , IMessage message
                      , Destination destRef
    )
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SendMessage()");
        PersistenceType qos;
        int priority;
        long ttl;

        Formats.MFP.IJsJmsMessage jmsMsg = null;
        Message msg = null;
        // The producer's own message type is sent as it is. Any other IMessage is copied first,
        // and the header values are copied back to the caller's object after the send.
        Message safe = message as Message;
        if (safe != null)
        {
          jmsMsg = safe.MsgReference;
          // Local properties are cleared before the header fields are set, so nothing from a
          // previous send carries over.
          safe.ClearLocalProperties(); // Apply sensible defaults before send.
        }
        else
        {
          // foreign msgs are copied into JmsMessages
          if (tc.DebugEnabled) Tr.Debug(tc, "SendMessage(): Create a JS message object for foreign message>");
          msg = Message.IMessageToXMSMessage(message);
          safe = msg;
          jmsMsg = msg.MsgReference;
        }



        // Effective values come from the properties object, so a default set on the producer can
        // still be overridden per destination before the checks below run.
        qos = (PersistenceType)props.EffectiveDeliveryMode;
        priority = props.EffectivePriority;
        ttl = props.EffectiveTTL;

        DeliveryMode cEffectiveDeliveryMode = ((PersistenceType)qos == PersistenceType.Persistent
                                           ? DeliveryMode.Persistent
                                           : DeliveryMode.NonPersistent);
        // Mode and time to live are checked again after resolution because the destination may
        // supply values that never went through the property setters.
        ValidateDeliveryMode(cEffectiveDeliveryMode);
        ValidateTimeToLive(ttl);

        // The message is set back to default priority, persistence and no time to live.
        // These will be overridden from message producer values where appropriate.
        jmsMsg.JmsDeliveryMode = (Formats.MFP.PersistenceType)(byte)(int)qos;
        jmsMsg.Priority = priority;

        IList prodFRP = props.ConvertedFRP;
        if (prodFRP != null)
        {
          // If producer is not providing a list, don't clobber it
          jmsMsg.UncheckedForwardRoutingPath = prodFRP;
        }

        IList prodRRPPart = props.ConvertedRRP_Part;
        if (prodRRPPart != null)
        {
          // If producer is not providing a list, don't clobber it

          // The protocol spec says added to end, hence the parts already
          // supplied in the message are appended to the producer's part.

          IList rrpList = prodRRPPart;
          // The producer's part of the reverse path comes first, and any entries already in the
          // message are appended after it, so the order is producer part then user part.
          IList userList = jmsMsg.ReverseRoutingPath;
          if (userList.Count > 0)
          {
            for (int i = 0; i < userList.Count; i++)
            {
              // This adds to the list returned by ConvertedRRP_Part, so the entries from the
              // message end up in that list as well.
              rrpList.Add(userList[i]);
            }
          }

          jmsMsg.UncheckedReverseRoutingPath = rrpList;

          string discrim = props.Discriminator;
          if (tc.DebugEnabled) Tr.Debug(tc, "SendMessage(): Using discriminator from destination: " + discrim);
          // We set the incoming reply discriminator from the destination if-
          // a) There is an incoming discrim specified on the destination and
          // b) There is not a discrim on the inbound message
          if (discrim != null && jmsMsg.ReplyDiscriminator == null)
          {
            jmsMsg.ReplyDiscriminator = discrim;
          }
        }


        // Dont record subscriber destination in send message
        if (!destRef._InhibitDestination && !(jmsMsg is Formats.MFP.WMQI.IWmqiMessage))
        {
          jmsMsg.JmsDestination = destRef.FullEncodeToBytes();
          // XMS FFDC: Record destination in message object for error recovery
          Message lmsg = message as Message;
          if (lmsg != null)
            lmsg.DestReference = destRef;
        }

        // Use this producers default for JMS message ID enabled flag
        if (!disableMessageId_)
        {
          // Every send gets a new id from the session, so sending the same message object twice
          // gives two different ids.
          jmsMsg.ApiMessageIdAsBytes = session_.CreateMessageId();
        }
        else
        {
          // JMS 1.1 4.4.3
          jmsMsg.ApiMessageIdAsBytes = null;
        }

        // Headervalues can be overwritten by user!!
        string jmsxAppId = jmsMsg.JmsXAppId;
        // A non-empty application id already on the message is kept, and only a missing or empty
        // one is replaced with the default code.
        if (jmsxAppId != null
            && jmsxAppId.Length > 0
            )
        {
          //   For JMS applications, either a base product application, 
          //   or one not using a third party product appl.type value, 
          //   this field must be set to the name of the producing JMS 
          //   client application.
          jmsMsg.SetJmsXAppId(jmsxAppId);
        }
        else
        {
          jmsMsg.SetJmsXAppId((byte)1);  // WebSphere MQ JMS client application
        }

        // If JMSXGroupID is unset then one is allocated on send as
        // consecutive groups should have different IDs
        if (jmsMsg.GetObjectProperty("JMSXGroupSeq") != null
            && jmsMsg.GetObjectProperty("JMSXGroupID") == null)
        {
          byte[] msgId = session_.CreateMessageId();
          // The id is "ID:" followed by the hex form of a fresh message id; a two-byte id 0x0A
          // 0xFF would give "ID:0AFF".
          StringBuilder hx = new StringBuilder("ID:");
          Formats.MFP.HexString.BinToHex(msgId, 0, msgId.Length, hx);
          string id = hx.ToString();

          jmsMsg.SetObjectProperty("JMSXGroupID", id);
        }

        long timeNow = 0;
        // The clock is read only when an expiry or a timestamp needs it. Otherwise timeNow stays 0
        // and is never used.
        if (ttl > 0
            || disableTimestamp_ == false)
          timeNow = Time.CurrentTimeMillis();

        // Headervalues can be overwritten by user!!
        // NOTE: if TTL is zero, so is the Expiry.
        if (ttl == 0)
          jmsMsg.JmsExpiration = 0;
        else
          jmsMsg.JmsExpiration
            //Construct expiration time... JMS_JavaDoc: message will be dropped if not consumed by expiration time
            = timeNow
              + ttl;  // ms

        //   We believe the API is defined to have
        //   TTL = 0 default, unlimited message life length.
        jmsMsg.UncheckedTimeToLive = ttl;

        // Use this producer's default for TIMESTAMP enabled flag
        if (disableTimestamp_ == false)
          jmsMsg.Timestamp = timeNow;

        Reliability messageReliability = props.EffectiveReliability;

        // RESERVED FOR USE BY BROKER
        // May need to use different reliability levels from client
        // back to broker and then from broker back to reply queue
        jmsMsg.Reliability = messageReliability;
        // Reply reliability always uses the two mappings fixed in the constructor, whichever
        // delivery mode this send uses.
        safe.UpdateReplyReliability(nonPersistentReliability_, persistentReliability_);
        // RESERVED FOR USE BY BROKER

        // Headervalues can be overwritten by user!!
        string discriminator = props.Discriminator;
        try
        {
          if (tc.DebugEnabled)
          {
            if (discriminator == null)
              Tr.Debug(tc, "SendMessage(): Setting discrim as <null>.");
            else
              Tr.Debug(tc, "SendMessage(): Setting discrim as '" + discriminator + "'");
          }

          // With an open producer session the discriminator is set unchecked. The checked setter
          // is used only for the send without a session, and its ArgumentException becomes an
          // invalid-value error.
          if (prod_ != null)
            jmsMsg.UncheckedDiscriminator = discriminator;
          else
            jmsMsg.Discriminator = discriminator;
        }
        catch (ArgumentException e)
        {
          throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",
                      new object[] { "discriminator", discriminator }, e, (object)this, tc);
        }

        // The routing destination is cleared so that the send is addressed only by the producer
        // session or by the address passed to the core send.
        jmsMsg.RoutingDestination = null;

        ISITransaction trans = null;
        // A transacted session always uses its own transaction. Client, dups-ok and auto
        // acknowledge send with no transaction, and only other modes fall back to the session
        // transaction.
        if (session_.Transacted)
        {
          trans = session_.Transaction;
        }
        else
        {
          switch (session_.AcknowledgeMode)
          {
            case AcknowledgeMode.ClientAcknowledge:
              trans = null;
              break;
            case AcknowledgeMode.DupsOkAcknowledge:
              trans = null;
              break;
            case AcknowledgeMode.AutoAcknowledge:
              trans = null;
              break;

            default:
              trans = session_.Transaction;
              break;
          }
        }


        // A producer made with a destination sends through its own producer session. One made
        // without a destination does a send through the core connection that names the address on
        // each call.
        if (prod_ != null)
        {
          try
          {
            prod_.Send(jmsMsg, trans);
          }
          catch (SINotAuthorizedException e)
          {
            throw XMSErrUtils.NewException(typeof(SecurityException), "EXCEPTION_RECEIVED_CWSIA0067",
              new object[] { e, "MsgProducer.SendMessage (#1)" }, e, (object)this, tc);
          }
          catch (SINotPossibleInCurrentConfigurationException e)
          {
            throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "EXCEPTION_RECEIVED_CWSIA0067",
              new object[] { e, "MsgProducer.SendMessage (#1)" }, e, (object)this, tc);
          }
          catch (SIIncorrectCallException e)
          {
            throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0067",
              new object[] { e, "MsgProducer.SendMessage (#4)" }, e, (object)this, tc,
              "XMS_IMPL_15");
          }
          catch (SIException e)
          {
            throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0067",
              new object[] { e, "MsgProducer.SendMessage (#4)" }, e, (object)this, tc);
          }
        }
        else
        {
          try
          {
            ISICoreConnection core = (ISICoreConnection)coreConnection_;
            CoreDestinationType coreType = CoreDestinationType.NotSpecified;
            // This type check leaves the type unset for a destination that is neither a queue nor
            // a topic. The constructor instead treats every non-queue as a topic space.
            if (destRef.IsProducerTypeCheck)
            {
              if (destRef is IQueue)
                coreType = CoreDestinationType.Queue;
              else if (destRef is ITopic)
                coreType = CoreDestinationType.TopicSpace;
            }
            ISIDestinationAddress coreAddr = destRef.ProducerSIDestinationAddress;
            if (tc.DebugEnabled)
            {

              Tr.Debug(tc, "SendMessage(): About to do core unidentified send;");
              Tr.Debug(tc, "SendMessage(): transaction: " + trans);
              Tr.Debug(tc, "SendMessage():    destAddr: " + coreAddr);
              Tr.Debug(tc, "SendMessage():    destType: " + coreType.ToString());

            }
            core.Send(jmsMsg, trans, coreAddr, coreType, orderingContext_, null);
          }
          catch (SINotAuthorizedException e)
          {
            throw (SecurityException)(XMSErrUtils.NewException(typeof(SecurityException),
              "PRODUCER_AUTH_ERROR_CWSIA0069",
              new Object[] { destRef }, e, (object)this, tc));
          }
          catch (SINotPossibleInCurrentConfigurationException e)
          {
            string msgKey = "SEND_FAILED_CWSIA0063";
            throw (InvalidDestinationException)(XMSErrUtils.NewException(typeof(InvalidDestinationException), msgKey,
              new object[] { destRef }, e, (object)this, tc));
          }
          catch (SITransactionException e)
          {
            String msgKey = "SEND_FAILED_CWSIA0063";
            throw (InvalidDestinationException)(XMSErrUtils.NewException(typeof(InvalidDestinationException), msgKey,
              new object[] { destRef }, e, (object)this, tc));
          }
          catch (SIIncorrectCallException e)
          {
            throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0067",
                  new object[] { e, "MsgProducer.Send (#7)" }, e, (object)this, tc,
                  "XMS_IMPL_16");
          }
          catch (SIException e)
          {
            String msgKey = "EXCEPTION_RECEIVED_CWSIA0067";
            throw XMSErrUtils.NewException(typeof(XMSException), msgKey,
                  new object[] { e, "MsgProducer.Send (#7)" }, e, (object)this, tc);
          }
          catch (Exception e)
          {
            String msgKey = "EXCEPTION_RECEIVED_CWSIA0067";
            throw XMSErrUtils.NewException(typeof(XMSException), msgKey,
                  new object[] { e, "MsgProducer.Send (#8)" }, e, (object)this, tc,
                  "XMS_IMPL_17");
          }
        }

        // Check if we are not using the XMS message object and
        // if so copy the header values back into the message
        // Otherwise we are left with a default object when we specify values which
        // might be unexpected  to the user
        if (!(message is Message))
        {
          message.JMSDeliveryMode = msg.JMSDeliveryMode;
          message.JMSDestination = msg.JMSDestination;
          message.JMSExpiration = msg.JMSExpiration;
          message.JMSMessageID = msg.JMSMessageID;
          message.JMSPriority = msg.JMSPriority;
          message.JMSTimestamp = msg.JMSTimestamp;

          IEnumerator propNames = msg.PropertyNames;
          while (propNames.MoveNext())
          {
            string name = (string)propNames.Current;
            // Only JMSX and JMS_IBM properties are copied back; other properties on the caller's
            // message stay as they are.
            if (name.StartsWith("JMSX")
                || name.StartsWith("JMS_IBM")
               )
            {
              Object value = msg.GetObjectProperty(name);
              try
              {
                message.SetObjectProperty(name, value);
              }
              catch (XMSException e)
              {
                if (tc.DebugEnabled) Tr.Debug(tc, "SendMessage(): Foreign message refused SetObjectProperty(" + name + "): " + e.ToString());
                // If the user has sent a foreign msg, it was moved into a new XMS jms msg.
                // Internal property exclusions mean not everything in that msg object
                // can be copied back into the caller's msg, so a failure here is ignored.
                // These properties are reserved, so no one should be relying on them.
              }
            }
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "SendMessage(Destination, IMessage, DeliveryMode, int, long)");
      }
    }
  }  // messageProducer
}
