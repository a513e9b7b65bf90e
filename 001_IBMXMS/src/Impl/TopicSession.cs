using System;
using System.Runtime.CompilerServices;

using IBM.XMS.Core;
using IBM.XMS.Util;


using AcknowledgeMode = IBM.XMS.AcknowledgeMode;
using DeliveryMode = IBM.XMS.DeliveryMode;
using IConnection = IBM.XMS.IConnection;
using IDestination = IBM.XMS.IDestination;
using IMessage = IBM.XMS.IMessage;
using IMessageConsumer = IBM.XMS.IMessageConsumer;
using IMessageProducer = IBM.XMS.IMessageProducer;
using IQueueBrowser = IBM.XMS.IQueueBrowser;
using TopicSession = IBM.XMS.Impl.TopicSession;
using TopicConnection = IBM.XMS.Impl.TopicConnection;
using TopicPublisher = IBM.XMS.Impl.TopicPublisher;
using TopicSubscriber = IBM.XMS.Impl.TopicSubscriber;


namespace IBM.XMS.Impl
{
  /// <summary>
  /// A TopicSession implementation. 
  /// </summary>
  /// 
  /// <see cref="IBM.XMS.ITopicSession"/>
  internal class TopicSession :
    Session,
    ITopicSession
  {

    #region Constructor(s)

    /// <summary>
    /// Constructor. Creates a TopicSession.
    /// </summary>
    ///
    /// <param name="transaction">
    /// true if this session should support local transactions.
    /// </param>
    ///
    /// <param name="ackMode">
    /// The acknowledgement mode to use for this session -
    /// AUTO_ACKNOWLEDGE or CLIENT_ACKNOWLEDGE.
    /// </param>
    ///
    /// <param name="coreConnection">
    /// The core connection object used to access core services.
    /// </param>
    ///
    /// <param name="topicConnection">
    /// The TopicConnection created this session instance.
    /// </param>
    ///
    /// <exception cref="XMSException">
    /// An XMS exception.
    /// </exception>
    ///
    internal TopicSession(bool transaction,
			  AcknowledgeMode ackMode,
			  ISICoreConnection coreConnection,
			  TopicConnection topicConnection)
                     : base(transaction, 
			    ackMode,
			    coreConnection,
			    topicConnection)
    {
      // The base Session constructor does the real set-up; this body only records entry and exit.
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ctor(bool, AcknowledgeMode, ISICoreConnection, TopicConnection)");
      } 
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(bool, AcknowledgeMode, ISICoreConnection, TopicConnection)");
      }

    } // TopicSession(...)

    #endregion Constructor(s)


    #region Public API methods

    /// <summary>
    /// Creates a ITopicPublisher.
    /// </summary>
    ///
    /// <returns>
    /// Returns a TopicPublisher instance.
    /// </returns>
    ///
    /// <param name="topic">
    /// The ITopic to Publish to
    /// </param>
    /// <exception cref="IBM.XMS.XMSException">
    /// An XMS Exception.
    /// </exception>
    /// 
    public ITopicPublisher CreatePublisher(ITopic topic)
    { 
      try 
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreatePublisher()");
        if (tc.DebugEnabled) Tr.Debug(tc, "CreatePublisher(): Topic : " + topic);

	// The inner catch exists only to trace the failure; the bare throw rethrows the original
	// XMSException with its stack intact, and the outer finally still logs exit.
	try
	{
          // CreateProducer in the base session calls back into InstantiateProducer, which this
          // class overrides to return a TopicPublisher, so the cast holds when creation goes
          // through that override.
          ITopicPublisher publisher = (ITopicPublisher) CreateProducer(topic);

          if (tc.DebugEnabled) Tr.Debug(tc, "CreatePublisher(): Returns : " + publisher);
          return publisher;
	}
	catch(XMSException e)
	{
	  if (tc.DebugEnabled) 
    	  {
            Tr.Debug(tc, "CreatePublisher(): Caught exception : " + e);
          }

	  // Other exception types are not caught here and propagate untraced apart from the exit
	  // record.
	  throw;
        }
      } 
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreatePublisher()");
      }
    } // method CreatePublisher(...)



    /// <summary>
    /// Creates a durable or non durable subscriber depending upon whether 
    /// a valid durable subscriber name has been set.
    /// </summary>
    ///
    /// <returns>
    /// Returns a IMessageConsumer instance.
    /// </returns>
    ///
    /// <param name="topic">The topic to subscribe for.</param>
    ///
    /// <param name="messageSelector">The message selector.</param>
    ///
    /// <param name="noLocal">
    /// true if messages published locally should not be subscribed for.
    /// </param>
    ///
    /// <exception cref="IBM.XMS.XMSException">An XMS exception.</exception>
    ///
    public ITopicSubscriber CreateSubscriber(ITopic topic,
					     string messageSelector,
					     bool noLocal)
    { 
      try 
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateSubscriber(ITopic, String, bool)");

        if (tc.DebugEnabled)
	{
	  // The string is built only when debug tracing is on; a null selector is formatted as an
	  // empty value.
	  string paramsStr = String.Format("Params: topic = {0}\n" +
					   "messageSelector = {1}\n" +
					   "oLocal = {2}",
					   topic,
					   messageSelector,
					   noLocal);
          Tr.Debug(tc, "CreateSubscriber(ITopic, String, bool): " + paramsStr);
 	}

	try
	{
          // CreateConsumer reaches InstantiateConsumer, overridden below to build a
          // TopicSubscriber, which is what makes this cast valid.
          ITopicSubscriber subscriber = (ITopicSubscriber) CreateConsumer(topic, messageSelector, noLocal);

          if (tc.DebugEnabled) Tr.Debug(tc, "CreateSubscriber(ITopic, String, bool): Returns: " + subscriber);
          return subscriber;
	}
	catch(XMSException e)
	{
	  if (tc.DebugEnabled) Tr.Debug(tc, "CreateSubscriber(ITopic, String, bool): Caught: " + e);
	  throw;
	}
      } 
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateSubscriber(ITopic, String, bool)");
      }
    } // method CreateSubscriber(...)


    /// <summary>
    /// Creates a Subscriber instance.
    /// </summary>
    ///
    /// <returns>
    /// Returns a IMessageConsumer instance.
    /// </returns>
    ///
    /// <param name = "topic">
    /// The destination to use for this subscriber.
    /// </param>
    ///
    /// <exception cref="IBM.XMS.XMSException">
    /// An XMS exception.
    /// </exception>
    ///
    public ITopicSubscriber CreateSubscriber(ITopic topic) 
    {
      try 
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateSubscriber(ITopic)");
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateSubscriber(ITopic): topic = " + topic);

	try
	{
          // A null selector and noLocal false are the defaults for a plain subscription, so every
          // message on the topic is delivered, including ones published on this connection.
          ITopicSubscriber subscriber = CreateSubscriber(topic, null, false);

          if (tc.DebugEnabled) Tr.Debug(tc, "CreateSubscriber(ITopic): Returns : " + subscriber);
          return subscriber;
	}
	catch(XMSException e)
	{
	  if (tc.DebugEnabled) Tr.Debug(tc, "CreateSubscriber(ITopic): Exception : " + e);
          throw;
	}
      } 
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateSubscriber(ITopic)");
      }
    } // method CreateSubscriber(...)


    /// <summary>
    /// This operation is unsupported on the TopicSession and a call to it 
    /// will throw a IllegalStateException.
    /// </summary>
    ///
    /// <param name="queue">Ignored.</param>
    ///
    /// <param name="messageSelector">Ignored.</param>
    ///
    /// <returns></returns>
    ///
    /// <exception cref="IBM.XMS.IllegalStateException">
    /// Thrown always
    /// </exception>
    ///
    public override IQueueBrowser CreateBrowser(IDestination queue, string messageSelector)
    {
      // A topic session refuses every queue operation; each override throws IllegalStateException
      // unconditionally and never returns, so the declared return value is never produced.
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueueBrowser(IQueue, String)");

        if (tc.DebugEnabled)
	{
	  string paramStr = String.Format("queueName = {0}, messageSelector = {1}", queue, messageSelector);
          Tr.Debug(tc, "CreateQueueBrowser(IQueue, String): " + paramStr);
	}


        // The message key and the operation and class names fill the error text; the finally still
        // records exit after the throw.
        throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                           "INVALID_OP_FOR_CLASS_CWSIA0483",
                                           new object[] {"CreateBrowser", "TopicSession"},
                                           null,
                                           this,
                                           tc,
                                           null);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueueBrowser(IQueue, String)");
      }
    } // method CreateBrowser(...)



    /// <summary>
    /// This operation is unsupported on the TopicSession and a call to it 
    /// will throw a IllegalStateException.
    /// </summary>
    ///
    /// <param name="queue">Ignored.</param>
    ///
    /// <returns></returns>
    ///
    /// <exception cref="IBM.XMS.IllegalStateException">
    /// Thrown always
    /// </exception>
    ///
    public override IQueueBrowser CreateBrowser(IDestination queue)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateBrowser(IQueue)");

        if (tc.DebugEnabled) Tr.Debug(tc,
                                      "CreateBrowser(IQueue): queueName = " + queue);


        // Same error as the two-argument overload, so callers see one consistent failure for any
        // browser request.
        throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                           "INVALID_OP_FOR_CLASS_CWSIA0483",
                                           new object[] {"CreateBrowser", "TopicSession"},
                                           null,
                                           this,
                                           tc,
                                           null);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateBrowser(IQueue)");
      }
    } // method CreateBrowser(...)


    /// <summary>
    /// This operation is unsupported on the TopicSession and a call to it 
    /// will throw a IllegalStateException.
    /// </summary>
    ///
    /// <param name="queueName">Ignored.</param>
    ///
    /// <returns></returns>
    ///
    /// <exception cref="IBM.XMS.XMSException">
    /// Thrown always
    /// </exception>
    ///
    public override IDestination CreateQueue(string queueName)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueue()");

        if (tc.DebugEnabled) Tr.Debug(tc, "CreateQueue(): queueName = " + queueName);


        // The queue name is traced but not validated; the call fails whatever name is passed,
        // including null.
        throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                           "INVALID_OP_FOR_CLASS_CWSIA0483",
                                           new object[] {"CreateQueue", "TopicSession"},
                                           null,
                                           this,
                                           tc,
                                           null);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueue()");
      }
    } // method CreateQueue(...)


    /// <summary>
    /// This operation is unsupported on the TopicSession and a call to it 
    /// will throw a IllegalStateException.
    /// </summary>
    ///
    /// <returns></returns>
    ///
    /// <exception cref="IBM.XMS.IllegalStateException">
    /// Thrown always
    /// </exception>
    ///
    public override IDestination CreateTemporaryQueue()
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporaryQueue()");

        // No parameters to trace, so this override goes straight to the throw after the entry
        // record.
        throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                           "INVALID_OP_FOR_CLASS_CWSIA0483",
                                           new object[]{"CreateTemporaryQueue", "TopicSession"},
                                           null,
                                           this,
                                           tc,
                                           null);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryQueue()");
      }
    } // method CreateTemporaryQueue(...)

    #endregion Public API methods


    #region Protected API methods

    /// <summary>
    /// Subclasses may override this method.
    /// </summary>
    ///
    /// <returns>
    /// Returns a TopicSubscriber instance.
    /// </returns>
    ///
    /// <param name="newProps">The Consumer Properties.</param>
    ///
    /// <exception cref="IBM.XMS.XMSException">
    /// An XMS exception.
    /// </exception>
    /// 
    protected override IMessageConsumer InstantiateConsumer(ConsumerProperties newProps)
    {
      // Hook called from the base session's consumer creation; returning a TopicSubscriber here is
      // what lets CreateSubscriber cast the result to ITopicSubscriber.
      try
      {
	if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateConsumer(ConsumerProperties)");


	try
	{
          // The subscriber shares this session's core connection and keeps a reference to this
          // session as its owner.
          TopicSubscriber subscriber = 
          	new TopicSubscriber(CoreConnection,
				    this,
				    newProps);

          if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateConsumer(ConsumerProperties): Returns : " + subscriber);
          return subscriber;
        }
	catch(XMSException e)
	{
	  if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateConsumer(ConsumerProperties): Exception : " + e);
          throw;
	}
      }
      finally
      {
	if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateConsumer(ConsumerProperties)");
      }
    }


    /// <summary>
    /// Returns a Topic Publisher instance.
    /// </summary>
    ///
    /// <param name="jsDest">Destination to use.</param>
    ///
    /// <returns>
    /// Returns a TopicPublisher instance.
    /// </returns>
    /// 
    protected override IMessageProducer InstantiateProducer(IDestination jsDest)
    {
      // Hook called from the base session's producer creation; returning a TopicPublisher here is
      // what makes the cast in CreatePublisher succeed.
      try
      {
	if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateProducer(Destination)");
	if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateProducer(Destination): jsDest = " + jsDest);

	try
	{
          TopicPublisher publisher = new TopicPublisher(jsDest, 
	  						CoreConnection,
  							this);

     	  // The misspelled label appears in trace output as written; match on it exactly when
     	  // searching traces.
     	  if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateProduver(Destination): Returns : " + publisher);
          return publisher;
        }
	catch(XMSException e)
	{
	  if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateProducer(ConsumerProperties): Exception : " + e);
          throw;
	}
      }
      finally
      {
	if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateProducer(Destination)");
      }
    } // method InstantiateProducer(...)
    #endregion Protected API methods


    /// <summary>
    /// One trace component per class, registered once when the type is first used and shared by all
    /// instances.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicSession),
                                                   "XmsExternal",
                                                   "amqmxmsstd.NLS.CWSIAXMSMessages");

  } // class TopicSession
} // namespace IBM.XMS.Impl
