/*
 * Implements a WCF request channel that sends a message and waits for its reply through an
 * XmsConnectionManager in the REQUEST role. The constructor accepts only "jms" URIs. It takes the
 * encoder and buffer manager from the factory and builds the connection manager with a
 * correlation-id selector, but leaves it closed. Open, close and request all run through one
 * AsyncIOHelper: each synchronous form calls its Begin/End pair, and each Begin wraps the work in
 * an AsyncIOOperation that marks its AsyncTimedResult as success, failure or timeout. Opening
 * decides whether replies arrive on a per-request temporary destination or through a ReplyHelper.
 * Requests need the channel to be Opened.
 */
using System;
using System.Text;



namespace IBM.XMS.WCF
{
  using System;
  using System.ServiceModel;
  using System.ServiceModel.Channels;
  using IBM.XMS;



  /// <summary>
  /// A channel object that supplies both the WCF lifecycle overrides and the IRequestChannel
  /// request/reply calls; one instance serves many concurrent requests up to the factory's
  /// MaxConcurrentCalls.
  /// </summary>
  public class XmsRequestChannel : ChannelBase, IRequestChannel
  {
    /// <summary>
    /// The endpoint given at construction, returned unchanged by IRequestChannel.RemoteAddress and
    /// passed to the connection manager.
    /// </summary>
    private EndpointAddress remoteAddress_;
    /// <summary>
    /// The creating factory, cast from ChannelManagerBase in the constructor; any other factory
    /// type makes that cast throw InvalidCastException. It supplies the encoder, buffer manager,
    /// MaxConcurrentCalls and binding element.
    /// </summary>
    private XmsChannelFactory<IRequestChannel> parent_;



    private MessageEncoder encoder_;
    private BufferManager bufferManager_;
    private Uri via_;
    private JmsUri jmsUri_;
    /// <summary>
    /// Runs every open, close and request operation of this channel. It is opened in the
    /// constructor, so BeginAsync can be used as soon as the channel object exists.
    /// </summary>
    private AsyncIOHelper asyncIOHelper_;
    /// <summary>
    /// Stays false until the open operation copies IsTemporaryDestination from the opened
    /// connection manager. When true, each request creates, waits on and destroys its own temporary
    /// reply destination.
    /// </summary>
    private bool isTempReplyDest_;
    private IConnectionManager xmsConnectionManager_;
    /// <summary>
    /// Created at open only when replies do not use a temporary destination, so it stays null
    /// otherwise. It is passed to BeginAsync with every request's correlation id.
    /// </summary>
    private ReplyHelper replyHelper_;
    /// <summary>
    /// Its Root forms the message selector given to the connection manager, and GetNewId supplies
    /// the per-request id.
    /// </summary>
    private RequestIdGenerator correlIdGenerator_;



    private static readonly TraceHelper trace_ = new TraceHelper(typeof (XmsRequestChannel));





    internal XmsRequestChannel (ChannelManagerBase factory,
            EndpointAddress remoteAddress, Uri via): base(factory)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("<init>XmsRequestChannel(ChannelManagerBase," +
                      "EndpointAddress,Uri)",
                      new Object[]{factory, remoteAddress, via});
      }

      // Null arguments are reported through FFDCHelper.WriteFFST under WCF007001, together with
      // the values received.
      if (factory == null || remoteAddress == null || via == null)
      {
        FFDCHelper.WriteFFST ("XmsRequestChannel.constructor",
                              "WCF007001", this,
                              new Object[]{factory,
                                    remoteAddress, via});
      }

      if (!String.Equals (via.Scheme, "jms",
                          StringComparison.InvariantCultureIgnoreCase))
      {
        Exception exc_;

        exc_ = ExceptionHelper.Create (typeof (ArgumentException),
                                      "INVALID_SCHEME_WCFCH0301",
                                      new Object[]{via.Scheme}, trace_, this);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock (
                "<init>XmsRequestChannel(ChannelManagerBase,EndpointAddress," +
                "Uri)", exc_);
        }

        throw exc_;
      }

      // The parsed JmsUri is handed only to the connection manager below; via_ keeps the raw URI
      // for error messages.
      jmsUri_ = new JmsUri (via);
      this.parent_ = (XmsChannelFactory<IRequestChannel>) factory;

      this.via_ = via;
      this.remoteAddress_ = remoteAddress;

      // Encoder and buffer manager are shared with the connection manager and exposed through the
      // public properties below.
      encoder_ = parent_.MessageEncoderFactory.Encoder;
      bufferManager_ = parent_.BufferManager;
      // The helper's concurrency limit comes from the factory's MaxConcurrentCalls.
      asyncIOHelper_ = new AsyncIOHelper (this.parent_.MaxConcurrentCalls);
      asyncIOHelper_.Open ();
      // The real value is known only after the connection manager is opened in OnBeginOpen.
      isTempReplyDest_ = false;

      if (bufferManager_ == null || encoder_ == null)
      {
        FFDCHelper.WriteFFST ("XmsRequestChannel.constructor", "WCF007006",
                              this,
                              new Object[]{bufferManager_, encoder_});
      }

      /*
       * generate a new request id root
       */
      correlIdGenerator_ = new RequestIdGenerator ();


      /*
       * we pass a string for XmsConnectionManager to use as a message
       * selector; request will listen to "JMSCorrelationID LIKE 'Root%'"
       */
      String filter_ = "JMSCorrelationID LIKE '" +
                          this.correlIdGenerator_.Root + "%'";

      // The manager is constructed here but not opened; the delegate queued by OnBeginOpen opens
      // it. The selector limits what this channel receives to correlation ids that begin with this
      // channel's generator root.
      xmsConnectionManager_ = new XmsConnectionManager (
                                            XmsConnectionManager.Role.REQUEST,
                                            jmsUri_,
                                            parent_.BindingElement, encoder_,
                                            bufferManager_,
                                            false, filter_, via_.OriginalString,
                                            remoteAddress_);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("<init>XmsRequestChannel(ChannelManagerBase," +
                     "EndpointAddress,Uri)");
      }
    }


    EndpointAddress IRequestChannel.RemoteAddress
    {
      get
      {
        return this.remoteAddress_;
      }
    }


    Uri IRequestChannel.Via
    {
      get
      {
        return this.via_;
      }
    }


    public BufferManager BufferManager
    {
      get
      {
        return this.bufferManager_;
      }
    }


    public MessageEncoder Encoder
    {
      get
      {
        return this.encoder_;
      }
    }


    /// <summary>
    /// Gives other classes in the assembly access to the same connection manager this channel sends
    /// and receives on.
    /// </summary>
    internal IConnectionManager ConnectionManager
    {
      get
      {
        return this.xmsConnectionManager_;
      }
    }


    /// <summary>
    /// Blocks until the queued open operation ends. A failure or timeout from that operation is
    /// thrown from OnEndOpen.
    /// </summary>
    protected override void OnOpen (TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("OnOpen(TimeSpan)", new Object[]{timeout});
      }

      IAsyncResult result_ = this.OnBeginOpen (timeout, null, null);
      this.OnEndOpen (result_);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("OnOpen(TimeSpan)");
      }
    }


    /// <summary>
    /// Pending operations are aborted with a CommunicationObjectAbortedException naming the via
    /// URI, and only then is the connection manager closed. It is closed with false here, whereas
    /// OnEndClose passes true.
    /// </summary>
    protected override void OnAbort ()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("OnAbort()");
      }

      Exception abortExc_ = ExceptionHelper.Create (
                                            typeof (CommunicationObjectAbortedException),
                                            "CHANNEL_ABORTED_WCFCH0330",
                                            new Object[]{via_.OriginalString},
                                            trace_, null);

      this.asyncIOHelper_.Abort (abortExc_);
      this.xmsConnectionManager_.Close (false);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("OnAbort()");
      }
    }


    /// <summary>
    /// Blocks on the helper's close and then closes the connection manager inside OnEndClose.
    /// </summary>
    protected override void OnClose (TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("OnClose(TimeSpan)", new Object[]{timeout});
      }

      IAsyncResult result_ = this.OnBeginClose (timeout, null, null);
      this.OnEndClose (result_);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("OnClose(TimeSpan)");
      }
    }


    /// <summary>
    /// With no timeout given, the request gets the send and receive defaults added together, since
    /// it covers both the send and the wait for the reply.
    /// </summary>
    public Message Request (Message message)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("Request(Message)", new Object[]{message});
      }

      Message reply_ = this.Request (message,
                                     SumTimeouts (DefaultSendTimeout, DefaultReceiveTimeout));

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("Request(Message)", reply_);
      }

      return reply_;
    }


    /// <summary>
    /// Adds two timeouts, giving TimeSpan.MaxValue when the sum would exceed it.
    /// </summary>
    private static TimeSpan SumTimeouts (TimeSpan first, TimeSpan second)
    {
      // Comparing against MaxValue minus the second value avoids overflow. For example, 1 minute
      // plus 10 minutes gives 11 minutes, while any value plus TimeSpan.MaxValue gives MaxValue
      // because MaxValue - MaxValue is zero.
      return (first >= TimeSpan.MaxValue - second) ? TimeSpan.MaxValue : first + second;
    }


    /// <summary>
    /// Blocks in EndRequest. On the temporary-destination path the reply can be null when the
    /// channel leaves the Opened state while waiting, because that case is completed as a success
    /// without a message.
    /// </summary>
    public Message Request (Message message, TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("Request(Message,TimeSpan)", new Object[]{message, timeout});
      }

      IAsyncResult result_;
      Message reply_;

      result_ = this.BeginRequest (message, timeout, null, null);

      reply_ = this.EndRequest (result_);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("Request(Message,TimeSpan)", reply_);
      }

      return reply_;
    }


    protected override IAsyncResult OnBeginClose (TimeSpan timeout,
                                                  AsyncCallback callback,
                                                  object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("OnBeginClose(TimeSpan,AsyncCallback,object)",
                      new Object[]{timeout, callback, state});
      }

      ExceptionHelper.ValidateTimeout (timeout);

      // The helper is closed first, and OnEndClose closes the connection manager only after the
      // helper reports its result.
      IAsyncResult result_ = asyncIOHelper_.BeginClose (timeout,
                                                        callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("OnBeginClose(TimeSpan,AsyncCallback,object)", result_);
      }

      return result_;
    }



    protected override void OnEndClose (IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("OnEndClose(IAsyncResult)", new Object[]{result});
      }

      Exception e;
      string toStr;

      // An exception or timeout from the helper's close is thrown here, before the connection
      // manager is closed.
      this.asyncIOHelper_.EndClose (result, out e, out toStr);
      ExceptionHelper.CheckAsyncOpExceptionAndTimeout (OperationType.CLOSE,
                                                       e, toStr,
                                                       this.via_.OriginalString);

      try
      {
        // Any failure closing the connection manager is rethrown as a communication exception
        // tagged CLOSE with the via URI.
        this.xmsConnectionManager_.Close (true);
      }
      catch (Exception exc_)
      {
        if (trace_.EntryEnabled)
        {
          trace_.catchBlock ("OnEndClose(IAsyncResult)", exc_);
        }

        ExceptionHelper.ThrowCommsException (OperationType.CLOSE, exc_,
                                            this.via_.OriginalString);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("OnEndClose(IAsyncResult)");
      }
    }


    protected override IAsyncResult OnBeginOpen (TimeSpan timeout,
                                                 AsyncCallback callback,
                                                 Object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("OnBeginOpen(TimeSpan,AsyncCallback,object)",
                      new Object[]{timeout, callback, state});
      }

      ExceptionHelper.ValidateTimeout (timeout);

      AsyncIOOperation aioOperation_;
      // The delegate opens the connection manager and only then reads the temporary-destination
      // flag and creates replyHelper_. BeginRequest depends on both being set before any request
      // runs. Exceptions are stored as a failure on ar instead of being thrown, so they surface
      // from OnEndOpen.
      aioOperation_ = new AsyncIOOperation (delegate (
                                       AsyncTimedResult ar,
                                       Object param)
        {
          if (trace_.EntryEnabled)
          {
            trace_.Entry ("AsyncIOOperation" +
                          "[OnBeginOpen(TimeSpan,AsyncCallback,object)](" +
                          "AsyncTimedResult,object)",
                          new Object[]{ar, param});
          }

          try
          {
            this.xmsConnectionManager_.Open ();
            this.isTempReplyDest_ = this.xmsConnectionManager_.
                                                 IsTemporaryDestination;
            if (!isTempReplyDest_)
            {
              replyHelper_ = new ReplyHelper (this);
            }

            ar.SetCompletedAsSuccess (null,
                                     false);
          }
          catch (Exception exc_)
          {
            if (trace_.EntryEnabled)
            {
              trace_.catchBlock ("AsyncIOOperation" +
                                 "[OnBeginOpen(TimeSpan,AsyncCallback," +
                                 "object)](AsyncTimedResult,object)", exc_);
            }

            ar.SetCompletedAsFailure (exc_, false);
          }

          if (trace_.EntryEnabled)
          {
            trace_.Exit ("AsyncIOOperation" +
                         "[OnBeginOpen(TimeSpan,AsyncCallback,object)]" +
                         "(AsyncTimedResult,object)");
          }
        }
                                               );

      IAsyncResult result_;

      // The open runs concurrently under the caller's timeout; a successful open completes with a
      // null result.
      result_ = this.asyncIOHelper_.BeginAsync (aioOperation_,
                                               AsyncIOHelper.RunMode.Concurrent,
                                               timeout, callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("OnBeginOpen(TimeSpan,AsyncCallback,object)", result_);
      }
      return result_;
    }



    protected override void OnEndOpen (IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("OnEndOpen(IAsyncResult)", new Object[]{result});
      }

      Exception exception_;
      string timeoutStr_;
      // EndAsync returns either a captured exception or a timeout description, and the check turns
      // either one into a thrown exception for the OPEN operation.
      this.asyncIOHelper_.EndAsync (result, out exception_, out timeoutStr_);
      ExceptionHelper.CheckAsyncOpExceptionAndTimeout (OperationType.OPEN,
                                                      exception_, timeoutStr_,
                                                      this.via_.OriginalString);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("OnEndOpen(IAsyncResult)");
      }
    }


    public IAsyncResult BeginRequest (Message message,
                                      AsyncCallback callback, Object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("BeginRequest(Message,AsyncCallback,object)",
                      new Object[]{message, callback, state});
      }

      IAsyncResult result_;

      // Uses the same summed default timeout as Request(Message).
      result_ = this.BeginRequest (message, SumTimeouts (DefaultSendTimeout,
                                                         DefaultReceiveTimeout),
                              callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("BeginRequest(Message,AsyncCallback,object)", result_);
      }

      return result_;
    }



    public IAsyncResult BeginRequest (Message message, TimeSpan timeout,
                                      AsyncCallback callback,
                                      Object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("BeginRequest(Message,TimeSpan,AsyncCallback,object)",
                      new Object[]{message, timeout, callback, state});
      }

      // Requests must wait for Open, because isTempReplyDest_ and replyHelper_ are only set by the
      // open operation.
      this.ThrowIfDisposedOrNotOpen ();
      ExceptionHelper.ValidateTimeout (timeout);

      if (message == null)
      {
        Exception exc_ = ExceptionHelper.Create (typeof (ArgumentNullException),
                                                "NULL_OBJECT_WCFCH0007",
                                                new Object[]{"message"},
                                                trace_, null);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock ("BeginRequest(Message,TimeSpan,AsyncCallback,object)",
                             exc_);
        }

        throw exc_;
      }


      // The id is generated on the caller's thread, before anything is queued. That way the same
      // hex string reaches both the delegate below and BeginAsync together with replyHelper_.
      byte[] correlIdBytes_ = this.correlIdGenerator_.GetNewId ();
      string correlIdStr = RequestIdGenerator.Bin2Hex (correlIdBytes_);


      AsyncIOOperation aioOperation_;
      aioOperation_ = new AsyncIOOperation (delegate (
                                       AsyncTimedResult ar,
                                       Object param)
        {
          if (trace_.EntryEnabled)
          {
            trace_.Entry ("AsyncIOOperation" +
                       "[BeginRequest(Message,TimeSpan,AsyncCallback,object)]" +
                       "(AsyncTimedResult,object)",
                       new Object[]{ar, param});
          }

          // param is the request message that BeginAsync receives below; anything else is reported
          // under WCF007003.
          if (!(param is Message))
          {
            FFDCHelper.WriteFFST ("XmsRequestChannel.BeginRequest",
                                  "WCF007003",
                                  this, new Object[]{param});
          }

          Message requestMsg_ = (Message) param;
          XmsMessageDetails replyMsgDetails_ = new XmsMessageDetails ();
          bool xmsConnectionBroken_ = false;
          bool notStarted_ = false;

          Message replyMsg_ = null;
          bool completed_ = false, success_ = false;
          Exception exc_ = null;

          try
          {
            // In temporary-destination mode each request gets a fresh temporary destination, which
            // is set as the reply destination on the outgoing message details.
            if (this.isTempReplyDest_)
            {
              replyMsgDetails_.ReplyDestination =
                              this.xmsConnectionManager_.
                                          CreateTemporaryDestination ();
            }

            // The message id and the correlation id of the request both carry the same generated
            // id.
            replyMsgDetails_.MessageId = correlIdStr;
            replyMsgDetails_.CorrelationId = correlIdStr;

            this.xmsConnectionManager_.Send (requestMsg_, replyMsgDetails_,
                                            out xmsConnectionBroken_);

            // When replies do not use a temporary destination, a successful send leaves completed_
            // false, so this delegate does not complete ar. replyHelper_ and correlIdStr are
            // passed to BeginAsync for that case.
            if (this.isTempReplyDest_)
            {
              XmsMessageDetails tempReqMsgDetails_ = null;
              XmsReceiveProps recvProps_ = new XmsReceiveProps ();
              TimeSpan tempTimeout_;

              // The value returned by ar.DisableTimer is used as the receive timeout below.
              tempTimeout_ = ar.DisableTimer ();

              recvProps_.Destination = replyMsgDetails_.ReplyDestination;
              try
              {
                replyMsg_ = this.xmsConnectionManager_.Receive (tempTimeout_,
                                                               recvProps_,
                                                               out tempReqMsgDetails_,
                                                               out xmsConnectionBroken_,
                                                               out notStarted_);
                // Three outcomes are possible. A reply means success. A null reply after the
                // channel has left the Opened state is also a success, with a null message. A null
                // reply while the channel is still Opened carries no exception, so it becomes a
                // timeout below.
                if (replyMsg_ != null)
                {
                  completed_ = true;
                  success_ = true;
                  exc_ = null;
                }
                else if (this.State != CommunicationState.Opened)
                {
                  completed_ = true;
                  success_ = true;
                  exc_ = null;
                }
                else
                {
                  completed_ = true;
                  success_ = false;
                  exc_ = null;
                }
              }
              catch (Exception exc1_)
              {
                if (trace_.EntryEnabled)
                {
                  trace_.catchBlock ("AsyncIOOperation" +
                                     "[BeginRequest(Message,TimeSpan," +
                                     "AsyncCallback,object)](" +
                                     "AsyncTimedResult,object)", exc1_, 1);
                }

                Exception exc2_;

                // Receive errors are wrapped in a CommunicationException that names the via URI
                // and keeps the original exception as its inner exception.
                exc2_ = ExceptionHelper.Create (typeof (CommunicationException),
                                               "BAD_REPLY_MSG_WCFCH0318",
                                               new Object[]
                                                   {this.via_.OriginalString},
                                               trace_, this, exc1_);
                completed_ = true;
                success_ = false;
                exc_ = exc2_;
              }

            }
          }
          catch (Exception exc_1)
          {
            if (trace_.EntryEnabled)
            {
              trace_.catchBlock ("AsyncIOOperation" +
                                 "[BeginRequest(Message,TimeSpan," +
                                 "AsyncCallback," +
                                 "object)](AsyncTimedResult,object)", exc_1, 2);
            }

            // This catch covers failures creating the temporary destination and failures in Send;
            // the original exception is kept as the failure.
            completed_ = true;
            success_ = false;
            exc_ = exc_1;
          }
          finally
          {
            // The temporary destination is destroyed on success and on failure alike, and this
            // happens before ar is completed, so it is gone by the time a caller sees the result.
            if (this.isTempReplyDest_ &&
                replyMsgDetails_.ReplyDestination != null)
            {
              this.xmsConnectionManager_.
                              DestroyTemporaryDestination (replyMsgDetails_.
                                                ReplyDestination);
              replyMsgDetails_.ReplyDestination = null;
            }


          }

          // completed_ and success_, together with exc_, map to exactly one of the three
          // completions: success, timeout when there is no exception, or failure.
          if (completed_)
          {
            if (success_)
            {
              ar.SetCompletedAsSuccess (replyMsg_, false);
            }
            else
            {
              if (exc_ == null)
              {
                ar.SetCompletedAsTimeout (false);
              }
              else
              {
                ar.SetCompletedAsFailure (exc_, false);
              }
            }
          }


          if (trace_.EntryEnabled)
          {
            trace_.Exit ("AsyncIOOperation" +
                         "[BeginRequest(Message,TimeSpan,AsyncCallback," +
                         "object)](AsyncTimedResult,object)");
          }
        }
                                               );

      IAsyncResult result_;

      // The request message becomes the operation parameter, and EndRequest gets it back to close
      // it if the request fails.
      result_ = asyncIOHelper_.BeginAsync (aioOperation_, message,
                                         AsyncIOHelper.RunMode.Concurrent,
                                         timeout, callback, state,
                                         replyHelper_, correlIdStr);

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("BeginRequest(Message,TimeSpan,AsyncCallback,object)",
                     result_);
      }
      return result_;
    }



    public Message EndRequest (IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry ("EndRequest(IAsyncResult)", new Object[]{result});
      }

      Exception exception_;
      string timeoutStr_;
      Object retVal_;
      Object param_;

      // EndAsync returns the reply, any error or timeout, and the original request message as
      // param_.
      retVal_ = this.asyncIOHelper_.EndAsync (result, out exception_,
                                             out timeoutStr_, out param_);

      if (!(param_ is Message))
      {
        FFDCHelper.WriteFFST ("XmsRequestChannel.EndRequest",
                              "WCF007004",
                              this, new Object[]{param_});
      }

      try
      {
        // Errors from every stage, including the send, are checked under OperationType.RECEIVE.
        ExceptionHelper.CheckAsyncOpExceptionAndTimeout (OperationType.RECEIVE,
                                                        exception_, timeoutStr_,
                                                        this.via_.OriginalString);
      }
      catch
      {
        /*
         * Optimization - we probably did not process msg, so clear up its
         * contents so that the FlowControl routine shouldn't
         * allocate buffers.
         */
        ((Message) param_).Close ();
        // The original exception is rethrown with its stack trace unchanged, after the request
        // message has been closed.
        throw;
      }

      // A null reply is accepted, as in the closing-channel case; only a non-null object that is
      // not a Message is reported under WCF007005.
      if (retVal_ != null && !(retVal_ is Message))
      {
        FFDCHelper.WriteFFST ("XmsRequestChannel.EndRequest",
                              "WCF007005",
                              this, new Object[]{retVal_});
      }

      Message reply_ = (Message) retVal_;

      if (trace_.EntryEnabled)
      {
        trace_.Exit ("EndRequest(IAsyncResult)", reply_);
      }

      return reply_;
    }
  }
}
