using System;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using System.Collections;
using System.Diagnostics;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Implementation of <code>MessageProducer</code>.
  /// </summary>
  class XmsMessageProducerImpl : XmsPropertyContextImpl, IMessageProducer, IPropertyContext, IDisposable
  {
    #region Attributes

    // Constants for setting up default property values
    internal const int defaultPriority = 4;
    private const long defaultTimeToLive = 0;
    private const Boolean defaultDisableMessageTimestamp = false;
    private const Boolean defaultDisableMessageID = false;

    private static DeliveryMode defaultDeliveryMode = DeliveryMode.Persistent;

    // Cache for performance
    private Boolean disableTimestamp_;
    private Boolean disableMessageID_;

    internal XmsDestinationImpl destination_;         // Destination for unidentified producer
    private ProviderMessageProducer providerProducer_;  // Owned provider object
    private XmsSessionImpl session_;
    internal State state_;
    internal ProducerProperties producerProps_;

    //Added to synchronise sessions
    private Object sessionSyncLock_;

    #endregion Attributes

    #region Trace

    private static readonly TraceComponent tc = Tr.Register(typeof(XmsMessageProducerImpl),
                                      "XmsClientImpl",
                                      "amqmxmsstd.NLS.CWSMQMessages");

    #endregion Trace

    #region Constructor

    /// <summary>
    /// This constructor is for when an application is creating a XmsMessageProducer
    /// Initialise with attributes from XmsSession
    /// User attributes will never be null.
    /// </summary>
    protected internal XmsMessageProducerImpl(IDestination dest, XmsSessionImpl session)
      : base(session.Properties, true)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(dest,session)");
      try
      {
        // The producer starts in state 1. Every public member checks this state, so it must be set
        // before any property is written.
        state_ = new State(1);
        producerProps_ = new ProducerProperties(this);

        // Add the message producer properties

        // IBM-specific
        if (defaultDeliveryMode == DeliveryMode.NonPersistent)
        {
          // The delivery mode is stored as an int: 1 means non-persistent and 2 means persistent,
          // and the getters and send paths translate it the same way.
          SetIntProperty("deliveryMode", 1);
        }
        else if (defaultDeliveryMode == DeliveryMode.Persistent)
        {
          SetIntProperty("deliveryMode", 2);
        }

        SetIntProperty("priority", defaultPriority);
        SetLongProperty("timeToLive", defaultTimeToLive);
        SetBooleanProperty("XMSC_DISABLE_MSG_TS", defaultDisableMessageTimestamp);
        SetBooleanProperty("XMSC_DISABLE_MSG_ID", defaultDisableMessageID);

        // d207985
        SyncDestination.ExtractMqDestination(ref dest,
          "XmsMessageProducerImpl.Ctor(IDestination, ISession)");

        // A destination from another provider is rejected before the cast on the next line, which
        // would otherwise throw InvalidCastException. A null destination is allowed and makes this
        // an unidentified producer.
        CheckNotAlienDestination(dest, "XmsMessageProducerImpl_ctor()");  // d195560

        destination_ = (XmsDestinationImpl)dest;
        session_ = session;

        //Obtain the session synchroinise lock and store it as we need it in Send_()
        sessionSyncLock_ = session.SessionSyncLock;

        // A producer created on a session that is already closed (state 3) fails here with
        // IllegalStateException.
        CheckProducerAndSessionValidity(); // d213207
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(dest,session)");
      }
    }

    #endregion Constructor

    #region Public members

    /// <summary>
    /// returns the delivery mode setting
    /// </summary>
    /// <return>
    /// DeliveryMode
    /// </return>
    public virtual DeliveryMode DeliveryMode
    {
      get
      {
        CheckProducerAndSessionValidity();  // d212945
        state_.CheckNotClosed("XMSCC0026");

        // retrieving producer properties
        int deliveryMode = GetIntProperty("deliveryMode");
        DeliveryMode returnMode = DeliveryMode.Persistent;
        // A stored value other than 1 or 2 is reported as Persistent.
        if (deliveryMode == 1)
        {
          returnMode = DeliveryMode.NonPersistent;
        }
        else if (deliveryMode == 2)
        {
          returnMode = DeliveryMode.Persistent;
        }

        return returnMode;
      }
      set
      {
        CheckProducerAndSessionValidity();  // d212945
        state_.CheckNotClosed("XMSCC0026");
        // Any DeliveryMode other than Persistent or NonPersistent is ignored without error, and
        // the previous setting is kept.
        if (value == DeliveryMode.Persistent)
        {
          SetIntProperty("deliveryMode", 2);
        }
        else if (value == DeliveryMode.NonPersistent)
        {
          SetIntProperty("deliveryMode", 1);
        }
      }
    }

    /// <summary>
    /// returns the default destination for this MessageProducer
    /// </summary>
    /// <return>
    /// IDestination
    /// </return>
    public virtual IDestination Destination
    {
      get                     // d204665
      {
        state_.CheckNotClosed("XMSCC0026");
        CheckProducerAndSessionValidity();

        return destination_;
      }
    }

    /// <summary>
    /// returns the current setting for DisableMessageID
    /// </summary>
    /// <return>
    /// Boolean
    /// </return>
    public virtual Boolean DisableMessageID
    {
      get
      {
        state_.CheckNotClosed("XMSCC0026");
        CheckProducerAndSessionValidity();
        return GetBooleanProperty("XMSC_DISABLE_MSG_ID");
      }
      // Unlike the getter, this setter does not check that the producer is open when the session
      // is open; CheckProducerAndSessionValidity performs that check anyway.
      set
      {
        CheckProducerAndSessionValidity();
        disableMessageID_ = value;
        SetBooleanProperty("XMSC_DISABLE_MSG_ID", value);
      }
    }

    /// <summary>
    /// returns the current setting for DisableMessageTimestamp
    /// </summary>
    /// <return>
    /// Boolean
    /// </return>
    public virtual Boolean DisableMessageTimestamp
    {
      // This getter performs no closed check, so it still works after Close.
      get
      {
        // Get the raw property value from the property hashtable directly
        // because this property is controlled automatically by the provider
        // when sending messages, and ttherefore should not be changed. We need
        // to recalculate it here in case it has changed since the last Send.
        // First update the hashtable property
        disableTimestamp_ = ParseBoolean(properties_["XMSC_DISABLE_MSG_TS"], "XMSC_DISABLE_MSG_TS");
        return disableTimestamp_;
      }
      set             // d204665
      {
        CheckProducerAndSessionValidity();

        disableTimestamp_ = value;
        SetBooleanProperty("XMSC_DISABLE_MSG_TS", value);
      }
    }

    /// <summary>
    /// get the message priority level
    /// </summary>
    /// <return>
    /// int  message priority level
    /// </return>
    public virtual int Priority
    {
      get                     // d204665
      {
        state_.CheckNotClosed("XMSCC0026");
        CheckProducerAndSessionValidity();

        //work out priority based on existing property setup,
        //convert DEFAULT and AS-PARENT to suit JMS
        int retPriority = GetIntProperty("priority");
        // -2 and -1 are accepted by the setter as special values, but the getter reports them as
        // defaultPriority (4).
        if (retPriority == -2 ||
            retPriority == -1)
        {
          retPriority = defaultPriority;
        }
        return retPriority;
      }
      set
      {
        CheckProducerAndSessionValidity();
        state_.CheckNotClosed("XMSCC0026");

        // Validate the value
        if (value != -2 &&
            value != -1)
        {
          if (value < 0 || value > 9)
          {
            ThrowInvalidValue(
              new Object[] { value, "Priority" }
            );
          }
        }
        SetIntProperty("priority", value);
      }
    }


    /// <summary>
    /// get the current default time to live value
    /// </summary>
    /// <return>
    /// long default time to live value
    /// </return>
    public virtual long TimeToLive
    {
      get                     // d204665
      {
        state_.CheckNotClosed("XMSCC0026");
        CheckProducerAndSessionValidity();

        return GetLongProperty("timeToLive");
      }

      set                     // d204665
      {
        state_.CheckNotClosed("XMSCC0026");
        CheckProducerAndSessionValidity();

        if (value < 0)
        {
          ThrowInvalidValue(
            new Object[] { value, "TimeToLive" }
          );
        }
        SetLongProperty("timeToLive", value);
      }
    }

    /// <summary>
    /// get/set the ProviderMessageProducer for our producer
    /// </summary>
    public virtual ProviderMessageProducer ProviderProducer
    {
      get
      {
        return providerProducer_;
      }
      set
      {
        providerProducer_ = value;
      }
    }

    #endregion Public members

    #region IMessageProducer implementation

    /// <summary>
    /// closes the message producer
    /// </summary>
    public virtual void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
      Close(false);
      if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
    }

    /// <summary>
    /// closes the message producer, with extra parameter
    /// </summary>
    public virtual void Close(Boolean closingFromSession)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
      //Acquire the lock to synchronise
      try
      {
        lock (sessionSyncLock_)
        {
          // State.Close reports that the producer was already closed, which makes repeated Close
          // calls do nothing. RemoveProducer is reached only when a provider producer exists.
          if (state_.Close())
            return;
          if (providerProducer_ != null)
          {
            // Close the provider producer
            providerProducer_.Close();
            session_.RemoveProducer(this);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
      }
    }


    /// <summary>
    /// Sends a message to the specified destination with explicit settings.
    /// </summary>
    /// <param name="dest">Destination on which to send message.
    /// </param>
    /// <param name="msg">message object
    /// </param>
    /// <param name="deliveryMode">Delivery mode (persistent/non-persistent) for this send.
    /// </param>
    /// <param name="priority">Message priority (0-9) for this send
    /// </param>
    /// <param name="timeToLive">Time to live for this send
    /// </param>
    /// <return>
    /// void
    /// </return>
    /// <exception cref="InvalidDestinationException">If TemporaryQueue/Topic already closed
    /// </exception>
    public virtual void Send(IDestination dest,
                             IMessage msg,
                             DeliveryMode deliveryMode,
                             int priority,
                             long timeToLive)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Send(dest, msg," +
                     "deliveryMode, priority," +
                     "timeToLive)");
      try
      {
        // The MQ destination has to be extracted before the null and type checks, because those
        // checks run on whatever dest holds after extraction.
        SyncDestination.ExtractMqDestination(ref dest,
          "Send (IDestination, IMessage, DeliveryMode, Priority, TimeToLive)");

        // d237360 Always need a destination on send
        CheckNotNullDestination(dest, "Send(IDestination,IMessage,DeliveryMode,int,long)");

        // d195560 Is an avoidable ClassCastException possible
        CheckNotAlienDestination(dest, "Send(IDestination,IMessage,DeliveryMode,int,long)");

        // The cast cannot fail here, because CheckNotAlienDestination has already rejected any
        // destination that is not an XmsDestinationImpl.
        Send_(false, (XmsDestinationImpl)dest, msg,
              deliveryMode, priority, timeToLive, true);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Send(dest, msg," +
                                         "deliveryMode, priority," +
                                         "timeToLive)");
      }
    }


    /// <summary>
    /// Sends a message to the specified destination with the producer's settings.
    /// </summary>
    /// <param name="dest">Destination on which to send message.
    /// </param>
    /// <param name="message">message object
    /// </param>
    /// <return>
    /// void
    /// </return>
    public virtual void Send(IDestination dest,
                             IMessage message)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Send(dest, message)");
      try
      {
        SyncDestination.ExtractMqDestination(ref dest,
          "Send (IDestination, IMessage)");

        // d237360 Always need a destination on send
        CheckNotNullDestination(dest, "Send(IDestination,IMessage)");

        // d195560 Is an avoidable ClassCastException possible
        CheckNotAlienDestination(dest, "Send(IDestination,IMessage)");

        // A stored delivery mode other than 1 or 2 falls back to NonPersistent. The DeliveryMode
        // getter reports Persistent in that same case.
        DeliveryMode dlvrMode = DeliveryMode.NonPersistent;
        int dlvrModeDefaultInt = GetIntProperty("deliveryMode");
        if (dlvrModeDefaultInt == 1)
        {
          dlvrMode = DeliveryMode.NonPersistent;
        }
        else if (dlvrModeDefaultInt == 2)
        {
          dlvrMode = DeliveryMode.Persistent;
        }
        // Priority and time to live are read raw from the property table, so a stored -2 or -1
        // priority reaches Send_ unchanged and is not validated there, because this overload
        // passes false.
        int priority = ParseInt32(properties_["priority"], "priority");
        long tto = ParseInt64(properties_["timeToLive"], "timeToLive");
        Send_(false, (XmsDestinationImpl)dest, message,
              dlvrMode, priority, tto, false);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Send(dest, message)");
      }
    }



    /// <summary>
    /// Sends a message to the producer's destination with explicit settings.
    /// </summary>
    /// <param name="message">message object
    /// </param>
    /// <param name="deliveryMode">Delivery mode (persistent/non-persistent) for this send.
    /// </param>
    /// <param name="priority">Message priority (0-9) for this send
    /// </param>
    /// <param name="timeToLive">Time to live for this send
    /// </param>
    /// <return>
    /// void
    /// </return>
    public virtual void Send(IMessage message,
                             DeliveryMode deliveryMode,
                             int priority,
                             long timeToLive)
    {
      // Unlike the other overloads, this one writes no entry and exit trace; the explicit values
      // are still validated in Send_.
      Send_(true, destination_, message,
            deliveryMode, priority, timeToLive, true);
    }



    /// <summary>
    /// Sends a message to the producer's destination with the producer's settings.
    /// </summary>
    /// <param name="message">message object
    /// </param>
    /// <return>
    /// void
    /// </return>
    public virtual void Send(IMessage message)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Send( message)");
      try
      {
        DeliveryMode dlvrMode = DeliveryMode.NonPersistent;
        int dlvrModeDefaultInt = ParseInt32(properties_["deliveryMode"],
                                            "deliveryMode");
        if (dlvrModeDefaultInt == 1)
        {
          dlvrMode = DeliveryMode.NonPersistent;
        }
        else if (dlvrModeDefaultInt == 2)
        {
          dlvrMode = DeliveryMode.Persistent;
        }
        int priority = ParseInt32(properties_["priority"], "priority");
        long tto = ParseInt64(properties_["timeToLive"], "timeToLive");
        Send_(true, destination_, message, dlvrMode, priority, tto, false);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Send( message)");
      }
    }

    /// <summary>
    /// Validates that supplied DeliveryMode has a valid value. Valid values are
    /// NonPersistent, Persistent, -2 and -1.
    /// </summary>
    /// <param name="deliveryMode">deliveryMode object
    /// </param>
    /// <return>
    /// void
    /// </return>
    private void ValidateDeliveryMode(DeliveryMode deliveryMode)
    {
      if (deliveryMode != DeliveryMode.NonPersistent &&
          deliveryMode != DeliveryMode.Persistent &&
          (int)deliveryMode != -2 &&
          (int)deliveryMode != -1)
      {
        Hashtable props = new Hashtable();
        props["XMSC_INSERT_VALUE"] = deliveryMode;
        props["XMSC_INSERT_TYPE"] = "JmsDeliveryMode";
        ThrowInvalidValue(
          new Object[] { props }
        );
      }
    }

    /// <summary>
    /// Validates that supplied priority is within 0-9.
    /// </summary>
    /// <param name="pri">int specifying priority
    /// </param>
    /// <return>
    /// void
    /// </return>
    private void ValidatePriority(int pri)
    {               // d195560 Throw exception if value not 0-9
      if (pri < 0 || pri > 9)
      {
        Hashtable props = new Hashtable();
        props["XMSC_INSERT_VALUE"] = pri;
        props["XMSC_INSERT_TYPE"] = "JmsPriority";
        ThrowInvalidValue(
          new Object[] { props }
        );
      }
    }

    /// <summary>
    /// Validates that supplied time to live is valid.
    /// </summary>
    /// <param name="timeToLive">long specifying value
    /// </param>
    /// <return>
    /// void
    /// </return>
    private void ValidateTimeToLive(long timeToLive)
    {            // d195560 Throw exception if value not valid
      if (timeToLive < 0)
      {
        Hashtable props = new Hashtable();
        props["XMSC_INSERT_VALUE"] = timeToLive;
        props["XMSC_INSERT_TYPE"] = "JmsTimeToLive";
        ThrowInvalidValue(
          new Object[] { props }
        );
      }
    }

    #endregion IMessageProducer implementation

    #region XmsPropertyContext implementation

    /// <summary>
    /// Validate a given property
    /// </summary>
    /// <param name="name">property name
    /// </param>
    /// <param name="value">property value
    /// </param>
    /// <return>
    /// Boolean
    /// </return>
    public override Boolean ValidateProperty(String name, Object value)
    {
      Boolean ret = false;
      if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(name,value)");
      try
      {
        state_.CheckNotClosed("XMSCC0026");
        Boolean valid = true;

        // d195560 Limited validation of the delivery mode property
        if (name.Equals("deliveryMode"))
        {
          // The delivery mode must be 1 (non-persistent) or 2 (persistent). ValidateDeliveryMode
          // throws for other values, except -2 and -1, which it lets through; those are then
          // rejected by the valid check below.
          valid = ((int)value == 2) ||
                  ((int)value == 1);
          //ValidateDeliveryMode sets InvalidValue exception if needed.
          ValidateDeliveryMode((DeliveryMode)value);
        }
        else if (name.Equals("timeToLive"))
        {
          // A time to live has to be boxed as a long and a priority as an int. Any other boxed
          // type fails the cast on the next line with an InvalidCastException.
          valid = (value is long);
          ValidateTimeToLive((long)value);
        }
        else if (name.Equals("priority"))
        {
          valid = (value is int);
          ValidatePriority((int)value);
        }

        if (!valid)
        {
          Hashtable props = new Hashtable();
          props["XMSC_INSERT_VALUE"] = value;
          props["XMSC_INSERT_TYPE"] = name;
          ThrowInvalidValue(
            new Object[] { props }
          );
        }
        else if (providerProducer_ != null)
        {
          // Once the producer has passed its own checks, the provider producer, when one exists,
          // has the final say on whether the property is valid.
          ret = providerProducer_.ValidateProperty(name, value);
        }
        else
        {
          ret = true;
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(name,value)");
      }
      return ret;
    }


    /// <summary>
    /// Send message with the specified settings,destination can be null
    /// </summary>
    private void Send_(Boolean inIdentifiedContext,
                       XmsDestinationImpl dest,
                       IMessage message,
                       DeliveryMode deliveryMode,
                       int priority,
                       long timeToLive,
                       Boolean explicitDlvModePriorityAndTimeToLive)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Send_(" +
                     "inIdentifiedContext, " +
                     "dest, message, " +
                     "deliveryMode, priority, " +
                     "timeToLive," +
                     "explicitDlvModePriorityAndTimeToLive)");

      XmsDestinationImpl to = dest;
      try
      {
        //Acquire the session lock to synchronise
        lock (sessionSyncLock_)
        {
          state_.CheckNotClosed("XMSCC0026");
          session_.CheckSynchronousUsage("Send_");                                 // D214665

          // d195565 Refactored to follow JMS better

          if (inIdentifiedContext)
          {
            // A send without a destination argument requires a producer that was created with a
            // destination, and a send with a destination argument requires a producer created
            // without one. Breaking either rule throws an XMSException.
            CheckNotUnidentifiedProducer();                                       // D214665
          }
          else
          {
            CheckNotIdentifiedProducer();                                         // D214665
            to = dest;
          }

          CheckNotNullMessage(message, "Send(bool,XmsDestinationImpl,IMessage,DeliverMode,int,long,bool)");   // d195565
          // Sending to a temporary queue or topic that has already been deleted throws
          // InvalidDestinationException before any property is updated.
          CheckTemporaryDest(to);

          // d195560 If the properties are not default validate them
          if (explicitDlvModePriorityAndTimeToLive)
          {
            // Validate the values
            ValidatePriority((int)priority);
            ValidateDeliveryMode(deliveryMode);
            ValidateTimeToLive(timeToLive);
          }

          // This must run before SendMessage, because SendMessage reads the effective values back
          // from producerProps_.
          producerProps_.Update(to, (int)deliveryMode, priority, timeToLive);    // d214665

          SendMessage(message, to);                               // d195565
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Send_(" +
                      "inIdentifiedContext, " +
                      "dest, message, " +
                      "deliveryMode, priority, " +
                      "timeToLive," +
                      "explicitDlvModePriorityAndTimeToLive)");
      }
    }

    // d427442 (SPR# MWYY7HY7E6) MQ Fix Packs _17/_19 only
    // JMS PTP Temporary Queues no longer can be used after they have been closed or deleted.
    private void CheckTemporaryDest(XmsDestinationImpl dest)
    {
      Boolean deletedTemporaryDest = false;

      if (dest is XmsTemporaryQueueImpl)
      {
        deletedTemporaryDest = ((XmsTemporaryQueueImpl)dest).Deleted;
      }
      else if (dest is XmsTemporaryTopicImpl)
      {
        deletedTemporaryDest = ((XmsTemporaryTopicImpl)dest).Deleted;
      }

      if (deletedTemporaryDest)
      {
        Hashtable props = new Hashtable();
        props["XMSC_INSERT_VALUE"] = dest;
        props["XMSC_INSERT_TYPE"] = dest.GetType().ToString();
        if (tc.DebugEnabled) Tr.Debug(tc, "CheckTemporaryDest(XmsDestinationImpl dest), throwing TempQClosedOrDeleted exception", props);
        ThrowTempQClosedOrDeleted(new Object[] { props }, null);
      }
    }

    // d195565 Refactored - split into decode and out functions
    private void SendMessage(IMessage message, XmsDestinationImpl dest)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SendMessage(message, dest)");
      try
      {
        session_.CheckXaTransactedSession("Send");

        // Check if the message has been sent by an alien provider
        bool IsAlienMessageFlag = IsAlienMessage(message);

        XmsMessageImpl xmsMessage = null;
        if (IsAlienMessageFlag)
        {
          // A message that is not this client's own type, or that belongs to another connection
          // type, is converted into a new XMS message before it is sent. The caller's original
          // object is updated afterwards and is never sent itself.
          xmsMessage =
            XmsMessageImpl.MessageToXmsMessageImpl(session_, message);
        }
        else
        {
          xmsMessage = (XmsMessageImpl)message;
        }

        // switch off the readonly flag if necessary (SPR MMIY663Z6N)
        if (xmsMessage.IsPropertyReadOnly)
        {
          // Properties on a message that was received can be read-only. They are made writable
          // here because the encoding property is set on the next lines.
          xmsMessage.IsPropertyReadOnly = false;
        }

        // Obtain and ensure the message has an encoding setting
        int messageEncoding = CalculateEncoding(xmsMessage, dest);
        // The encoding is written onto the message every time, so the provider always finds an
        // explicit value on it.
        xmsMessage.SetIntProperty("JMS_IBM_Encoding", messageEncoding);

        ProviderMessage providerMessage = xmsMessage.ProviderMessage;

        // The effective time to live, delivery mode and priority all come from producerProps_,
        // which Send_ updates just before calling this method. Calling this method without that
        // update would send with stale settings.
        long timeToLive = producerProps_.EffectiveTTL;

        providerMessage.JMSDeliveryMode = (DeliveryMode)producerProps_.EffectiveDeliveryMode;
        providerMessage.JMSPriority = producerProps_.EffectivePriority;
        providerMessage.JMSDestinationAsString = dest.providerDestination_.ToURI();
        // The message ID is cleared so that no earlier ID is reused; the provider assigns a new
        // one during the send.
        providerMessage.JMSMessageID = null;        // provider sets from mqMessage.messageId in Send

        long start = 0;
        // This reads through the property getter rather than the field, so a value written
        // straight into the property table since the last send is picked up and the cached field
        // is refreshed with it.
        Boolean disableMessageTimestamp = DisableMessageTimestamp;
        if (timeToLive != 0 || !disableMessageTimestamp)
        {
          // Converts the current UTC time to milliseconds since the Unix epoch: 621355968000000000
          // is the tick count of 1970-01-01 and one millisecond is 10000 ticks. The clock is read
          // only when an expiry or a timestamp will use it, so with a zero time to live and
          // timestamps disabled, start stays 0.
          start = (DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000;
        }
        // expiration
        if (timeToLive == 0)
        {
          providerMessage.JMSExpiration = 0;
        }
        else
        {
          // A nonzero time to live is measured from the same instant as the timestamp, so for
          // example a send at start 1000 with a time to live of 500 expires at 1500. A zero time
          // to live means the message never expires and leaves the expiration at 0.
          providerMessage.JMSExpiration = start + timeToLive;
        }

        // timestamp
        if (!disableMessageTimestamp)
        {
          providerMessage.JMSTimestamp = start;
        }
        else
        {
          providerMessage.JMSTimestamp = 0;
          // The disabled flag is also copied onto the provider message, taken from the cached
          // field that the DisableMessageTimestamp getter has just refreshed a few lines above.
          providerMessage.SetBooleanProperty("XMSC_DISABLE_MSG_TS", disableTimestamp_);
        }

        // A producer that has its own destination always sends to that destination. Only a
        // producer with no destination of its own uses the destination passed to this send.
        ProviderDestination providerDestination =
          (destination_ == null) ? dest.providerDestination_ : destination_.providerDestination_;

        // Let the provider producer do the destination processing
        providerProducer_.Send(providerDestination,
                                         providerMessage);
        // Headers are copied back only after the provider send returns, so a foreign message
        // object ends up carrying the message ID and the other headers that were actually used for
        // the send.
        if (IsAlienMessageFlag)
        {
          UpdateAlienMessage(message, providerMessage, dest);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "SendMessage(message, dest)");
      }
    }


    // d195565 New method - check if the message has been sent by an alien provider
    // We will check if session's connection type name appears in
    // the message object.
    private bool IsAlienMessage(IMessage message)
    {
      //First check if the message is an implementation of XmsMessageImpl
      if (!(message is XmsMessageImpl))
        return true;

      //Now compare the messageProvider with the session provider
      if (!(((XmsMessageImpl)message).connectionTypeName_
          .Equals(session_.ConnectionTypeName)))
        return true;

      return false;
    }

    // d195565 New method - copy the JMSMsg Headers back to the alien message
    private void UpdateAlienMessage(IMessage message,
                                    ProviderMessage providerMessage,
                                    IDestination dest)
    {
      // The delivery mode, priority, expiry and timestamp that were actually used are copied back,
      // so the caller's object reflects the send.
      message.JMSPriority = providerMessage.JMSPriority;
      message.JMSDeliveryMode = providerMessage.JMSDeliveryMode;
      message.JMSMessageID = providerMessage.JMSMessageID;
      message.JMSExpiration = providerMessage.JMSExpiration;
      message.JMSTimestamp = providerMessage.JMSTimestamp;

      // JMS checks dest caching policy - we don't need to as sender==caller
      message.JMSDestination = dest;

      // Set the properties regardless.  Ignore errors as this will not
      // always be supported by the user message producer.
      try
      {
        message.SetStringProperty("JMSXAppID"
                                  , providerMessage.GetStringProperty("JMSXAppID")
                                  );
        message.SetStringProperty("JMSXUserID"
                                  , providerMessage.GetStringProperty("JMSXUserID")
                                  );
        message.SetStringProperty("JMSXGroupID"
                                  , providerMessage.GetStringProperty("JMSXGroupID")
                                  );
        message.SetIntProperty("JMSXGroupSeq"
                               , providerMessage.GetIntProperty("JMSXGroupSeq")
                               );
      }
      catch (Exception)
      { }

      // SPR#PMAN7JKMQX
      try
      {
        message.SetStringProperty("JMS_IBM_PutDate"
          , providerMessage.GetStringProperty("JMS_IBM_PutDate"));
        message.SetStringProperty("JMS_IBM_PutTime"
          , providerMessage.GetStringProperty("JMS_IBM_PutTime"));
        message.SetIntProperty("JMS_IBM_PutApplType"
          , providerMessage.GetIntProperty("JMS_IBM_PutApplType"));
      }
      catch (Exception)
      { }
    }

    // d214665 MQ v6 onwards - this flavour is for uncommitted use by private methods
    private void CheckNotIdentifiedProducer()
    {
      if (destination_ != null)
      {
        Exception linkedException =
          XMSErrUtils.NewException(typeof(XMSException),
                                   "DEST_SPECIFIED_ON_SEND_CWSMQ0084",
                                   new object[] { },
                                   null, // exception available at this point
                                   this,
                                   tc,
                                   null);

        if (tc.DebugEnabled) Tr.Exception(tc, linkedException);
        throw linkedException;
      }
    }
    private void CheckNotUnidentifiedProducer()
    {
      if (destination_ == null)
      {
        Exception linkedException =
          XMSErrUtils.NewException(typeof(XMSException),
                                   "NO_DEST_SPECIFIED_ON_SEND_CWSMQ0083",
                                   new object[] { },
                                   null, // exception available at this point
                                   this,
                                   tc,
                                   null);

        if (tc.DebugEnabled) Tr.Exception(tc, linkedException);
        throw linkedException;
      }
    }
    // end d214665

    // d195565 Common method to check message for null and throw exception
    private void CheckNotNullMessage(IMessage message, String methodName)
    {
      if (message == null)
      {
        if (tc.EntryEnabled) Tr.Exit(tc, methodName + " via Exception (message to be sent is null)");
        Exception linkedException =
          XMSErrUtils.NewException(typeof(XMSException),
                                   "MP_MSG_NULL_CWSMQ0086",
                                   new object[] { "WmqMessageProducer." + methodName },
                                   null, // exception available at this point
                                   this,
                                   tc,
                                   null);

        if (tc.DebugEnabled) Tr.Exception(tc, linkedException);
        throw linkedException;
      }
    }

    // d195560 Common method to check destination for null and throw exception
    private void CheckNotNullDestination(Object destination, String methodName)
    {
      if (destination == null)            // d236807, d237360
      {
        if (tc.EntryEnabled) Tr.Exit(tc, methodName + " via Exception (message to be sent is null)");
        if (destination == null)
        {
          Exception linkedException =
            XMSErrUtils.NewException(typeof(XMSException),
                                     "XMSCC0085",
                                     new object[] { "WmqMessageProducer." + methodName },
                                     null, // exception available at this point
                                     this,
                                     tc,
                                     null);

          if (tc.DebugEnabled) Tr.Exception(tc, linkedException);
          throw linkedException;
        }
      }
    }

    // d195560 Common method to check destination and throw exception if not Wmq type
    private void CheckNotAlienDestination(IDestination destination, String methodName)
    {
      if (destination != null && !(destination is XmsDestinationImpl))
      {
        //Check for alien destination only if specified, in our implementation
        //destination == null is valid - we'll find the destination in the session


        Exception linkedException =
          XMSErrUtils.NewException(typeof(XMSException),
                                   "XMSCC0099",
                                   new object[] { "WmqMessageProducer." + methodName },
                                   null, // exception available at this point
                                   this,
                                   tc,
                                   null);

        if (tc.DebugEnabled) Tr.Exception(tc, linkedException);
        throw linkedException;
      }
    }
    #endregion XmsPropertyContext implementation


    #region protected and private members


    /// <summary>
    /// Dispose the container
    /// </summary>
    public void Dispose()
    {
      // Dispose is the same as Close, and a producer that is already closed is tolerated.
      Close();
      // Take myself off the finalization queue so I won't be finalized
      GC.SuppressFinalize(this);
    }// public void Dispose


    /// <summary>
    /// Check if the invocation is valid
    /// </summary>
    private void CheckProducerAndSessionValidity()
    {
      state_.CheckNotClosed("XMSCC0026");
      // State 3 of the session is treated as closed; any call on the producer in that state throws
      // IllegalStateException.
      if (session_.State == 3)
      {
        Exception linkedException =
          XMSErrUtils.NewException(typeof(IllegalStateException),
                                   "SESSION_CLOSED_CWSMQ0060",
                                   new object[] { },
                                   null,
                                   this,
                                   tc,
                                   null);

        if (tc.DebugEnabled) Tr.Exception(tc, linkedException);
        throw linkedException;
      }
    }


    /// <summary>
    /// throws the exception XMSException
    /// with the message MP_MSG_NULL if the message is null
    /// </summary>
    private void CheckNullMessageReference(IMessage msg, String methodName)
    {             // d195565 Use same message as other methods in this class
      if (msg == null)
      {
        if (tc.EntryEnabled) Tr.Exit(tc, methodName + " via Exception (message to be sent is null)");
        Exception ouex =
          XMSErrUtils.NewException(typeof(XMSException),
                                   "MP_MSG_NULL_CWSMQ0086",
                                   new object[] { "WmqMessageProducer." + methodName },
                                   null, // exception available at this point
                                   this,
                                   tc,
                                   null);

        if (tc.DebugEnabled) Tr.Exception(tc, ouex);
        throw ouex;
      }
    }

    /// <summary>
    /// throws the exception XMSException
    /// with the message INVALID_VALUE
    /// </summary>
    private void ThrowInvalidValue(Object[] messageParams)
    {
      Exception ouex =
        XMSErrUtils.NewException(typeof(XMSException),
                                 "INVALID_VALUE_CWSMQ0007",
                                 messageParams,
                                 null,
                                 this,
                                 tc,
                                 null);

      if (tc.DebugEnabled) Tr.Exception(tc, ouex);
      throw ouex;
    }

    /// <summary>
    /// Define the method ThrowTempQClosedOrDeleted
    /// throws the exception InvalidDestinationException
    /// with the message TEMPQ_CLOSED_OR_DELETED
    /// </summary>
    private void ThrowTempQClosedOrDeleted(Object[] messageParams, Exception caughtException)
    {
      Exception linkedException =
        XMSErrUtils.NewException(typeof(InvalidDestinationException),
                                 "TEMPQ_CLOSED_OR_DELETED_CWSMQ0089",
                                 messageParams,
                                 caughtException,
                                 this,
                                 tc,
                                 null);

      // A caught exception is linked onto the new exception as its cause when that exception is an
      // XMSException.
      if (caughtException != null)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, caughtException);
        if (linkedException is XMSException)
        {
          ((XMSException)linkedException).LinkedException = caughtException;
        }
      }

      if (tc.DebugEnabled) Tr.Exception(tc, linkedException);
      throw linkedException;
    }

    /// <summary>
    /// Calculate the encoding of the supplied message, as defined by;
    /// 1. Value of the message's encoding property if specified
    /// 2. Value of the destination's encoding property if not zero
    /// 3. Default to native encoding
    /// </summary>
    /// <param name="message">message
    /// </param>
    /// <return>
    /// int
    /// </return>
    private int CalculateEncoding(XmsMessageImpl message, IDestination destination)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CalculateEncoding()");
      int encoding = 0;

      try
      {
        // Order of precedence: an encoding the caller set on the message wins; next comes the
        // destination's encoding if it is nonzero; a zero destination encoding falls back to the
        // native encoding.
        if (message.PropertyExists("JMS_IBM_Encoding"))
        {
          // d300230, encoding specified by user on the message
          encoding = message.GetIntProperty("JMS_IBM_Encoding");
        }
        else
        {
          // No message encoding, check destination
          encoding = ((XmsDestinationImpl)destination).ParseInt32(
            ((XmsDestinationImpl)destination).Properties["encoding"],
            "encoding");

          if (encoding == 0)
          {
            encoding = XMSC.WMQ_ENCODING_NATIVE;
          }
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "CalculateEncoding() : encoding = " + encoding);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CalculateEncoding()");
      }
      return encoding;
    }

    #endregion protected

  }// internal class XmsMessageProducerImpl
}// namespace
