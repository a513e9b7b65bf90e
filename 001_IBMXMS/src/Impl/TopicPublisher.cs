using System;

using IBM.XMS.Core;
using IBM.XMS.Util;


using DeliveryMode = IBM.XMS.DeliveryMode;
using IMessage = IBM.XMS.IMessage;


namespace IBM.XMS.Impl
{

  /// <summary>
  /// Sends messages to a destination. 
  /// </summary>
  /// 
  /// <see cref="IBM.XMS.ITopicPublisher"/>
  internal class TopicPublisher :
    MsgProducer,
    ITopicPublisher
  {

    #region Constructor(s)

    /// <summary>
    /// Constructor
    /// </summary>
    ///
    /// <param name="dest">
    /// The destination to send messages to.
    /// </param>
    ///
    /// <param name="coreConnection">
    /// The core connection object used to access core services.
    /// </param>
    ///
    /// <param name="session">
    /// The session that this TopicPublisher instance belongs to.
    /// </param>
    ///
    internal TopicPublisher(IDestination dest,
			    ISICoreConnection coreConnection,
			    Session session)
                          : base(dest,
				 coreConnection,
				 session)
    {
      // Entry and exit tracing wrap the body in try/finally, so the exit record is written even if
      // tracing itself throws; the base constructor has already run by the time this executes.
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ctor(Destination, ISICoreConnection, Session)");
        // The debug dump is guarded separately from entry tracing, so argument strings are only
        // built when debug tracing is on.
        if (tc.DebugEnabled)
	{
	  Tr.Debug(tc, "ctor(): dest = " + dest);
          Tr.Debug(tc, "ctor(): coreConnection = " + coreConnection);
          Tr.Debug(tc, "ctor(): session = " + session);
   	}
      } 
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(Destination, ISICoreConnection, Session)");
      }

    } // TopicPublisher(...)

    #endregion Constructor(s)


    #region Public API methods

    /// <summary>
    /// Gets the topic.
    /// </summary>
    ///
    /// <value>The topic associated with this publisher.</value>
    ///
    /// <exception cref="XMSException">An JMS exception.</exception>
    /// 
    public ITopic Topic
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "Topic.get()");

          // Checked before the cast so a closed publisher reports the closed state instead of
          // returning its stale destination.
          CheckClosed();

          // The cast assumes this publisher was created for a topic; a destination that does not
          // implement ITopic would raise InvalidCastException here rather than an XMSException.
          ITopic retVal = (ITopic) Destination;

          if (tc.DebugEnabled) Tr.Debug(tc, "Topic.get(): returns : " + retVal);
          return retVal;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "Topic.get()");
        }
      }
    } // method get_Topic


    /// <summary>
    /// Publishes the message using the passed in headers.
    /// </summary>
    ///
    /// <param name = "topic">
    /// The destination to Send this message to.
    /// </param>
    ///
    /// <param name = "message">
    /// The message to Send to this Queue.
    /// </param>
    ///
    /// <param name="deliveryMode">
    /// The delivery mode to use.
    /// </param>
    ///
    /// <param name="priority">
    /// The priority for this message.
    /// </param>
    ///
    /// <param name="timeToLive">
    /// The message's lifetime (in milliseconds).
    /// </param>
    ///
    /// <exception cref="XMSException">An XMS exception.</exception>
    /// <exception cref="ArgumentNullException">The message is null.</exception>
    ///
    public void Publish(ITopic topic,
			IMessage    message,
			DeliveryMode deliveryMode, 
			int         priority,
			long        timeToLive)
    {
      // This overload does no argument checks of its own; null messages and out-of-range priority
      // or time-to-live are left to Send in the base producer.
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Publish(ITopic, IMessage, DeliveryMode, int, long)");

        if (tc.DebugEnabled)
	{
          Tr.Debug(tc, "Publish(): topic : " + topic);
          Tr.Debug(tc, "Publish(): message : " + message);
          Tr.Debug(tc, "Publish(): deliveryMode : " + deliveryMode);
          Tr.Debug(tc, "Publish(): priority : " + priority);
          // The lower-case label differs from the other trace lines, so searches of trace output
          // should not match on case.
          Tr.Debug(tc, "publish(): timeToLive : " + timeToLive);
	}

        // Send this message.
        Send(topic, message, deliveryMode, priority, timeToLive);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Publish(ITopic, IMessage, DeliveryMode, int, long)");
      }
    } // method Publish(...)


    /// <summary>
    /// Publishes a message.
    /// </summary>
    /// 
    /// <param name="topic">
    /// The destination to send this message to.
    /// </param>
    ///
    /// <param name="message">
    /// The message to send to this destination.
    /// </param>
    ///
    /// <exception cref="IBM.XMS.XMSException">
    /// An XMS exception.
    /// </exception>
    ///
    public void Publish(ITopic topic, 
			IMessage message)
    {
      try
      {

        if (tc.EntryEnabled) Tr.Entry(tc, "Publish(ITopic, IMessage)");

        if (tc.DebugEnabled)
	{
          Tr.Debug(tc, "Publish(): topic : " + topic);
          Tr.Debug(tc, "Publish(): message : " + message);
	}

        // Fills in the producer's current default delivery mode, priority and time-to-live, read
        // at call time, so later changes to those defaults affect subsequent publishes.
        Publish(topic,
	       	message,
		DeliveryMode,
		Priority,
		TimeToLive);

      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Publish(ITopic, IMessage)");
      }
    } // method Publish(...)


    /// <summary>
    /// Publishes the message using the passed in headers.
    /// </summary>
    ///
    /// <param name = "message">
    /// The message to Send to this Queue.
    /// </param>
    ///
    /// <param name="deliveryMode">
    /// The delivery mode to use.
    /// </param>
    ///
    /// <param name="priority">
    /// The priority for this message.
    /// </param>
    ///
    /// <param name="timeToLive">
    /// The message's lifetime (in milliseconds).
    /// </param>
    ///
    /// <exception cref="XMSException">An XMS exception.</exception>
    /// <exception cref="ArgumentNullException">The message is null.</exception>
    ///
    public void Publish(IMessage message,
			DeliveryMode deliveryMode,
			int priority,
			long timeToLive)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Publish(IMessage, DeliveryMode, int, long)");

        if (tc.DebugEnabled)
	{
          Tr.Debug(tc, "Publish(): message = " + message);
          Tr.Debug(tc, "Publish(): deliverMode = " + deliveryMode);
          Tr.Debug(tc, "Publish(): priority = " + priority);
          Tr.Debug(tc, "Publish(): timeToLive = " + timeToLive);
	}

        // With no topic argument, Send uses the destination fixed when the publisher was created.
        Send(message,
	    	deliveryMode,
		priority,
		timeToLive);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Publish(IMessage, DeliveryMode, int, long)");
      }

    }// method Publish(...)


    /// <summary>
    /// Publishes a message.
    /// </summary>
    /// 
    /// <param name="message">
    /// The message to send to this destination.
    /// </param>
    ///
    /// <exception cref="IBM.XMS.XMSException">
    /// An JMS exception.
    /// </exception>
    ///
    /// <exception cref="ArgumentNullException">
    /// The message is null.
    /// </exception>
    ///
    public void Publish(IMessage message)
    {
      try
      {

        if (tc.EntryEnabled) Tr.Entry(tc, "Publish(IMessage)");

        if (tc.DebugEnabled)
	{
          Tr.Debug(tc, "Publish(IMessage): Message : " + message);
	}

        // As with the topic overload, the defaults are read on each call rather than captured at
        // construction.
        Publish(message,
		DeliveryMode,
		Priority,
		TimeToLive);
      }
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Publish(IMessage)");
      }
    } // method Publish(...)

    #endregion Public API methods


    #region Private data members

    // Trace
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicPublisher),
                                                   "XmsExternal",
                                                   "amqmxmsstd.NLS.CWSIAXMSMessages");

    #endregion Private data members

  } // class TopicPublisher
} // namespace IBM.XMS.Impl
