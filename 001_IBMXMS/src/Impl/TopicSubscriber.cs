using System;
using System.Runtime.CompilerServices;

using IBM.XMS.Core;
using IBM.XMS.Util;




namespace IBM.XMS.Impl
{
  /// <summary>
  /// A TopicSubscriber implementation. Receives messages sent to a Topic. 
  /// </summary>
  /// 
  /// <see cref="IBM.XMS.ITopicSubscriber"/>
  internal class TopicSubscriber :
    MsgConsumer,
    ITopicSubscriber
  {

    #region Constructor(s)

    /// <summary>
    /// Constructor.
    /// </summary>
    ///
    /// <param name="coreConnection">
    /// The core connection object used to access core services.
    /// </param>
    ///
    /// <param name="session">
    /// The session that created this message consumer.
    /// </param>
    ///
    /// <param name="props">
    /// The ConsumerProperties that was used to create this consumer.
    /// </param>
    ///
    /// <exception cref="XMSException">
    /// An XMS Exception
    /// </exception>
    ///
    internal TopicSubscriber(ISICoreConnection coreConnection,
			     Session session,
			     ConsumerProperties props)
                       : base(coreConnection, session, props)
    {
      // The base MsgConsumer constructor has already run, so any failure there surfaces before
      // this trace entry is written.
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties) ");
        if (tc.DebugEnabled)
	{
	  Tr.Debug(tc, "ctor(): coreConnection = " + coreConnection);
	  // The null-conditional guards against a consumer built without a destination, so tracing
	  // itself cannot throw here; props must still be non-null.
	  Tr.Debug(tc, "ctor(): dest = " + props.Destination?.ToString());
	  Tr.Debug(tc, "ctor(): selector = " + props.Selector);
  	  Tr.Debug(tc, "ctor(): noLocal = " + props.NoLocal);
	  Tr.Debug(tc, "ctor(): session = " + session);
       	}
      } 
      finally 
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties) ");
      }
    } // ctor(...)

    #endregion Constructor(s)
    

    #region Public API methods

    /// <summary>
    /// Gets the boolean indicating whether this subscriber receives its 
    /// own messages.
    /// </summary>
    ///
    /// <exception cref="XMSException">An XMS Exception.</exception>
    /// 
    public override bool NoLocal
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "NoLocal.get()");

          // A closed subscriber raises an exception rather than reporting its filter setting.
          CheckClosed();

          // The override only adds tracing and the closed check; the stored value comes from the
          // base consumer.
          bool retVal = base.NoLocal;

          if (tc.DebugEnabled) Tr.Debug(tc, "NoLocal.get(): Return boolean : " + retVal);
          return retVal;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "NoLocal.get()");
        }
      }
    } // method get_NoLocal


    /// <summary>
    /// Gets the Topic associated with this subscriber.
    /// </summary>
    ///
    /// <value>The ITopic associated with this subscriber.</value>
    ///
    /// <exception cref="XMSException">An XMS Exception.</exception>
    /// 
    public ITopic Topic
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "Topic.get()");

          // Checked first so a closed subscriber fails instead of returning its destination.
          CheckClosed();

          // Assumes the consumer was created on a topic; any other destination type would fail
          // this cast with InvalidCastException.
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

    #endregion Public API methods


    #region Private data members

    // Trace instance
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicSubscriber),
                                                   "XmsExternal",
                                                   "amqmxmsstd.NLS.CWSIAXMSMessages");

    #endregion Private data members

  } // class TopicSubscriber
} // namespace IBM.XMS.Impl
