/*
 * Implements a WCF input channel that takes messages for a "wmq" URI from an MQ connection. The
 * constructor takes the URI, encoder and buffer manager from its listener. Opening clones the
 * listener's open connection manager and, when local transactions are enabled, builds a
 * transaction context on the clone. Every sync and async receive or wait runs through
 * ReceiveInternal, and async ones finish through EndReceiveInternal. Wait calls park a received
 * message in cachedMessage_, which the next receive hands back first, and a volatile pauseAbort
 * flag set on some receive failures makes OnAbort return early.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using IBM.WMQ;
using NlsStrings = IBM.WMQ.WCF.WCFCHMessages;
using IBM.WMQ.WCF;

namespace IBM.WMQ.WCF
{
  /// <summary>
  /// Receives are only valid once the channel is Opened, except that on a Closing or Closed channel
  /// every receive and wait call succeeds at once with a null message.
  /// </summary>
  public class WmqInputChannel
      :
      ChannelBase, IInputChannel
  {
    #region Public_Data_Members


    public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqInputChannel.cs";


    #endregion

    #region Protected_Data_Members

    protected string objectId = string.Empty;

    #endregion

    #region Private_Data_Members

    /// <summary>
    /// One trace helper is shared by every instance, and each call to it is guarded by EntryEnabled
    /// or DebugEnabled.
    /// </summary>
    private static readonly TraceHelper
    trace_ = new TraceHelper(typeof(WmqInputChannel));

    private MessageEncoder encoder_;
    private BufferManager bufferManager_;
    /// <summary>
    /// Set during open to a clone of the listener's connection manager; every receive and close
    /// goes through this clone.
    /// </summary>
    private IWmqConnectionManager wmqConnectionManager_;
    /// <summary>
    /// True only between a successful clone in open and the first CloseInternal, so the clone is
    /// closed at most once; it is read and written under thisLock_.
    /// </summary>
    private bool wmqConnectionManagerActive_;
    /// <summary>
    /// Runs the open, receive, wait and close operations and enforces their timeouts; it is opened
    /// in the constructor.
    /// </summary>
    private AsyncIOHelper asyncIOHelper_;
    private AsyncIOHelper.RunMode asyncIORunMode_;
    private WmqChannelListener<IInputChannel> listener_;
    /// <summary>
    /// Holds a message taken by a wait call until the next ReceiveInternal hands it out; guarded by
    /// cacheLock_.
    /// </summary>
    private Message cachedMessage_;
    private object cacheLock_;
    /// <summary>
    /// Serialises the clone-and-activate step of open with CloseInternal.
    /// </summary>
    private object thisLock_;
    /// <summary>
    /// Stays null unless the listener's local transaction manager is enabled when the channel
    /// opens; its presence switches ReceiveInternal into transactional mode.
    /// </summary>
    private LocalTransactionManager.TransactionContext localTxContext_;
    private Uri via_;
    /// <summary>
    /// Volatile because a receive worker thread sets it while OnAbort reads it on whichever thread
    /// aborts the channel.
    /// </summary>
    private volatile bool pauseAbort;
    #endregion

    #region WmqInputChannel
    /**
     * <summary>
     * WmqInputChannel Constructor
     * </summary>
     *
     * <param name = "listener">
     *  The Channel's ChannelManagerBase.
     * </param>
     */
    internal WmqInputChannel(ChannelManagerBase listener)
        : base(listener)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("<init>WmqInputChannel(ChannelManagerBase)", listener);
      }

      if (listener == null)
      {
        WcfMQExceptionHelper.Create(typeof(ArgumentNullException),
            NlsStrings.NULL_OBJECT_WCFCH0007,
            new object[] { listener }, this, null,
            "WCF004001", "WmqInputChannel", "%C%");
      }

      // The cast throws InvalidCastException if the manager is not a
      // WmqChannelListener<IInputChannel>, so the channel only works under that listener type.
      listener_ = (WmqChannelListener<IInputChannel>)listener;
      via_ = listener_.Uri;
      encoder_ = listener_.MessageEncoderFactory.Encoder;
      bufferManager_ = listener_.BufferManager;
      wmqConnectionManagerActive_ = false;
      thisLock_ = new object();
      cacheLock_ = new object();

      if ((via_ == null) ||
          (bufferManager_ == null) ||
          (encoder_ == null))
      {
        WcfMQExceptionHelper.Create(typeof(ArgumentNullException),
            NlsStrings.NULL_OBJECT_WCFCH0007,
            new object[] { via_, bufferManager_, encoder_ }, this, null,
            "WCF004003", "WmqInputChannel", "%C%");
      }

      // The scheme is compared case-insensitively, so "WMQ" and "wmq" both pass; any other scheme
      // throws ArgumentException.
      if (!(string.Equals(via_.Scheme, "wmq",
                                        StringComparison.
                                        InvariantCultureIgnoreCase)))
      {
        Exception exception;

        exception = WcfMQExceptionHelper.Create(typeof(ArgumentException),
                    NlsStrings.INVALID_SCHEME_WCFCH0301,
                    new object[] { via_.Scheme }, this, null, null);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock("<init>WmqInputChannel(ChannelManagerBase)",
              exception);
        }

        throw exception;
      }

      // The helper is opened here rather than in OnOpen, so BeginAsync and BeginClose are ready
      // before any state transition.
      asyncIOHelper_ = new AsyncIOHelper(0);
      asyncIOHelper_.Open();
      // With local transactions on, the run mode is Sequential (one worker thread),
      // otherwise Concurrent. Open, receive and wait all use this mode.
      asyncIORunMode_ = (listener_.LocalTransactionManager.IsEnabled)
                        ? AsyncIOHelper.RunMode.Sequential
                        : AsyncIOHelper.RunMode.Concurrent;
      // Faults of the channel and of its listener both route to OnFault; the listener subscription
      // is removed again in CloseInternal.
      this.Faulted += new EventHandler(OnFault);
      listener_.Faulted += new EventHandler(OnFault);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("<init>WmqInputChannel(ChannelManagerBase)");
      }

    }
    #endregion

    /// <summary>
    /// Lookup order is IInputChannel first, which returns this channel, then the encoder, then
    /// ChannelBase; a property the encoder answers with a non-null value never reaches the base
    /// class.
    /// </summary>
    public override T GetProperty<T>()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("GetProperty<T>()");
      }

      if (typeof(T) == typeof(IInputChannel))
      {
        T result = (T)(object)this;

        if (trace_.EntryEnabled)
        {
          trace_.Exit("GetProperty<T>()", result, 1);
        }

        return result;
      }

      T encoderResult = encoder_.GetProperty<T>();

      // For a non-nullable value type T this test is always true, so the encoder's answer is
      // returned even when it is the default value.
      if (encoderResult != null)
      {
        if (trace_.EntryEnabled)
        {
          trace_.Exit("GetProperty<T>()", encoderResult, 2);
        }

        return encoderResult;
      }

      T baseResult = base.GetProperty<T>();

      if (trace_.EntryEnabled)
      {
        trace_.Exit("GetProperty<T>()", baseResult, 3);
      }

      return baseResult;
    }

    /// <summary>
    /// Every call returns null.
    /// </summary>
    public System.ServiceModel.EndpointAddress LocalAddress
    {
      get { return null; }
    }

    #region Other_Protected_Methods

    #region OnFault
    private void OnFault(object sender, EventArgs args)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnFault(object,EventArgs)", sender, args);
      }

      // The channel's own Faulted event also lands here after the state is already Faulted, so
      // this check stops a second Fault call; a listener fault passes it and faults the channel.
      if (this.State != CommunicationState.Faulted)
      {
        this.Fault();
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnFault(object,EventArgs)");
      }
    }
    #endregion

    #region OnAbort

    protected override void OnAbort()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnAbort()");
      }

      // ignore abort if pausing abort and let internal asynchOp complete as failure
      if (pauseAbort)
      {
        return;
      }  

      // Closes the cloned connection without throwing and without letting transactional work
      // complete, before pending helper operations are failed.
      CloseInternal(false, false);

      Exception exception;

      exception = WcfMQExceptionHelper.Create(
                  typeof(CommunicationObjectAbortedException),
                  NlsStrings.CHANNEL_ABORTED_WCFCH0330,
                  new object[] { via_.OriginalString }, this, null, null);
      // Operations still pending on the helper end with this aborted exception rather than running
      // on a closed connection.
      asyncIOHelper_.Abort(exception);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnAbort()");
      }
    }
    #endregion

    #region OnClose

    /// <summary>
    /// Runs the async close pair back to back, so both paths share CloseInternal(true, true) and
    /// the helper's close timeout.
    /// </summary>
    protected override void OnClose(TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnClose(TimeSpan)", timeout);
      }

      IAsyncResult iar = OnBeginClose(timeout, null, null);
      OnEndClose(iar);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnClose(TimeSpan)");
      }
    }
    #endregion

    #region OnOpen

    protected override void OnOpen(TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnOpen(TimeSpan)", timeout);
      }

      // Clears any paused abort before opening; OnBeginOpen clears it again for callers that open
      // asynchronously.
      pauseAbort = false;

      IAsyncResult iar = OnBeginOpen(timeout, null, null);
      OnEndOpen(iar);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnOpen(TimeSpan)");
      }
    }
    #endregion

    #region Receive

    public Message Receive()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Receive()");
      }

      // DefaultReceiveTimeout comes from ChannelBase.
      Message result = Receive(DefaultReceiveTimeout);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Receive()", result);
      }

      return result;
    }

    public Message Receive(TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Receive(TimeSpan)", timeout);
      }

      Message message;

      // TryReceive returns false only on timeout, which becomes a TimeoutException here; on a
      // closing channel it returns true, so this method returns null.
      if (!(TryReceive(timeout, out message)))
      {
        Exception e = WcfMQExceptionHelper.ThrowTimeoutException(
                      OperationType.RECEIVE, timeout.ToString(),
                      via_.OriginalString, this);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock("Receive(TimeSpan)", e);
        }

        throw e;
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Receive(TimeSpan)", message);
      }

      return message;
    }
    #endregion

    #region TryReceive

    public bool TryReceive(TimeSpan timeout, out Message message)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("TryReceive(TimeSpan,out Message)", timeout, "message : out");
      }

      message = null;

      // A Closing or Closed channel answers true with a null message without touching the
      // connection.
      if (this.State == CommunicationState.Closed ||
          this.State == CommunicationState.Closing)
      {
        if (trace_.EntryEnabled)
        {
          trace_.Exit("TryReceive(TimeSpan,out Message)", true, 1);
        }

        return true; // when closing we just return Empty Messages
      }

      ThrowIfDisposedOrNotOpen();

      WcfMQExceptionHelper.ValidateTimeout(timeout);

      bool result = false;

      try
      {
        // Any exception from ReceiveInternal, including a faulted-channel exception, goes to
        // ThrowCommsException, and the exception it returns is thrown.
        result = ReceiveInternal(timeout, out message);
      }
      catch (Exception ce)
      {
        if (trace_.EntryEnabled)
        {
          trace_.catchBlock("TryReceive(TimeSpan,out Message)", ce);
        }
        // The receive has ended, so an abort that ReceiveInternal paused may now close the
        // connection, as on the async path.
        pauseAbort = false;

        Exception e = WcfMQExceptionHelper.ThrowCommsException(
                      OperationType.RECEIVE, ce,
                      via_.OriginalString, this);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock("TryReceive(TimeSpan,out Message)", e);
        }

        throw e;
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("TryReceive(TimeSpan,out Message)", result, 2);
      }

      return result;
    }
    #endregion

    #region WaitForMessage

    public bool WaitForMessage(TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("WaitForMessage(TimeSpan)", timeout);
      }

      Message message = null;
      // Holding cacheLock_ across the whole receive makes a concurrent ReceiveInternal on another
      // thread wait at its cache check until this wait ends.
      lock (cacheLock_)
      {
        // If a message is already cached, ReceiveInternal returns it and clears the cache, and the
        // line below stores it back, so two waits in a row keep one message, for example M, rather
        // than fetching a second.
        if (TryReceive(timeout, out message))
        {
          cachedMessage_ = message;

          if (trace_.EntryEnabled)
          {
            trace_.Exit("WaitForMessage(TimeSpan)", true, 1);
          }

          return true;
        }
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("WaitForMessage(TimeSpan)", false, 2);
      }

      return false;
    }

    #endregion

    #region OnBeginClose

    protected override IAsyncResult OnBeginClose(TimeSpan timeout,
        AsyncCallback callback, object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)",
            timeout, callback, state);
      }

      // The timeout is checked before CloseInternal runs, so an invalid timeout leaves the
      // connection open.
      WcfMQExceptionHelper.ValidateTimeout(timeout);

      // Closes the connection synchronously on the calling thread with throwExceptions true, so a
      // close error surfaces here as a CommunicationException and not from OnEndClose.
      CloseInternal(true, true);

      IAsyncResult result = asyncIOHelper_.BeginClose(timeout, callback, state);


      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", result);
      }

      return result;
    }
    #endregion

    #region OnEndClose

    protected override void OnEndClose(IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnEndClose(IAsyncResult)", result);
      }

      Exception asynchException;
      string timedOut;

      // An exception or timeout recorded by the helper's close is turned into a thrown exception
      // by CheckAsyncOpExceptionAndTimeout.
      asyncIOHelper_.EndClose(result, out asynchException, out timedOut);
      WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.CLOSE,
          asynchException, timedOut, via_.OriginalString, this);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnEndClose(IAsyncResult)");
      }
    }
    #endregion

    #region OnBeginOpen

    protected override IAsyncResult OnBeginOpen(TimeSpan timeout,
        AsyncCallback callback, object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)",
            timeout, callback, state);
      }

      WcfMQExceptionHelper.ValidateTimeout(timeout);
      pauseAbort = false;
      // The open work runs on the helper's worker under the channel's run mode; the returned
      // IAsyncResult completes when this delegate sets it or the timeout expires.
      AsyncIOOperation asyncOp = new AsyncIOOperation(((ar, param) =>
                 {
                   if (trace_.EntryEnabled)
                   {
                     trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                     ar, param);
                   }

                   bool cleanUpOpen = false;

                   try
                   {
                     lock (thisLock_)
                     {
                       IWmqConnectionManager listenCxManager;
                       listenCxManager = listener_.ConnectionManager;

                       // Open fails unless the listener already has an open connection manager;
                       // the listener must therefore be opened first.
                       if (listenCxManager == null || !listenCxManager.IsOpen)
                       {
                         Exception exception;

                         exception = WcfMQExceptionHelper.Create(
                                     typeof(ArgumentNullException),
                                     NlsStrings.NULL_OBJECT_WCFCH0007,
                                     new object[] { listenCxManager }, this, null,
                                     "WCF004004", "OnBeginOpen", "%C%");

                         if (trace_.EntryEnabled)
                         {
                           trace_.throwBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                               exception);
                         }

                         throw exception;
                       }
                       else
                       {
                         wmqConnectionManager_ =
                             (IWmqConnectionManager)listenCxManager.Clone();

                         // Set active flag after a successful clone
                         wmqConnectionManagerActive_ = true;

                         if (listener_.LocalTransactionManager.IsEnabled)
                         {
                           // The context is built on the clone, so transactional receives use the
                           // channel's connection.
                           localTxContext_ = listener_.LocalTransactionManager.CreateContext(wmqConnectionManager_);
                         }
                       }
                     }

                     if (!ar.SetCompletedAsSuccess(null, false))
                       cleanUpOpen = true; // Clean up if async already timed out
                   }
                   catch (Exception e)
                   {
                     if (trace_.EntryEnabled)
                     {
                       trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                           e);
                     }

                     ar.SetCompletedAsFailure(e, false);
                     cleanUpOpen = true; // Clean up, as no client to close the channel
                   }
                   finally
                   {
                     if (cleanUpOpen)
                     {
                       // Cleanup passes false, false so a close error cannot hide the failure or
                       // timeout already recorded on the result.
                       CloseInternal(false, false);
                     }
                   }
                 }));

      IAsyncResult result;
      result = asyncIOHelper_.BeginAsync(asyncOp, asyncIORunMode_,
               timeout, callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", result);
      }

      return result;
    }
    #endregion

    #region OnEndOpen

    protected override void OnEndOpen(IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnEndOpen(IAsyncResult)", result);
      }

      Exception asynchEx;
      string timedOut;

      // EndAsync reports the operation's exception and any timeout text, which the check below
      // turns into a thrown exception.
      asyncIOHelper_.EndAsync(result, out asynchEx, out timedOut);
      WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN,
          asynchEx, timedOut, via_.OriginalString, this);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnEndOpen(IAsyncResult)");
      }
    }
    #endregion

    #region BeginReceive
    public IAsyncResult BeginReceive(AsyncCallback callback, object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginReceive(AsyncCallback,object)", callback, state);
      }

      IAsyncResult result = BeginReceive(DefaultReceiveTimeout, callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginReceive(AsyncCallback,object)", result);
      }

      return result;
    }

    /// <summary>
    /// Both overloads hand off to BeginTryReceive; only EndReceive differs, throwing on timeout
    /// where EndTryReceive returns false.
    /// </summary>
    public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback,
                                     object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginReceive(TimeSpan,AsyncCallback,object)", timeout,
                     callback, state);
      }

      IAsyncResult result = BeginTryReceive(timeout, callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginReceive(TimeSpan,AsyncCallback,object)", result);
      }

      return result;
    }
    #endregion

    #region EndReceive
    public Message EndReceive(IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("EndReceive(IAsyncResult)", result);
      }

      Message message;
      string timeout;
      // The timeout text returned by EndReceiveInternal is placed in the TimeoutException message.
      if (!(EndReceiveInternal(result, out message, out timeout)))
      {
        Exception e = WcfMQExceptionHelper.ThrowTimeoutException(
                      OperationType.RECEIVE, timeout,
                      via_.OriginalString, this);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock("EndReceive(IAsyncResult)", e);
        }

        throw e;
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("EndReceive(IAsyncResult)", message);
      }

      return message;
    }
    #endregion

    #region BeginTryReceive

    public IAsyncResult BeginTryReceive(TimeSpan timeout,
                                        AsyncCallback callback,
                                        object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginTryReceive(TimeSpan,AsyncCallback,object)",
            timeout, callback, state);
      }

      // On a Closing or Closed channel a plain AsyncResult is completed synchronously with the
      // value true; EndReceiveInternal recognises it by type and yields true with a null message.
      if (this.State == CommunicationState.Closed ||
          this.State == CommunicationState.Closing)
      {
        AsyncResult tempResult = new AsyncResult(callback, state);
        tempResult.SetCompletedAsSuccess(true, false);

        IAsyncResult closedResult = tempResult;

        if (trace_.EntryEnabled)
        {
          trace_.Exit("BeginTryReceive(TimeSpan,AsyncCallback,object)",
              closedResult, 1);
        }

        return closedResult; // when closing we just return Empty Messages
      }

      ThrowIfDisposedOrNotOpen();

      WcfMQExceptionHelper.ValidateTimeout(timeout);

      AsyncIOOperation asyncOp = new AsyncIOOperation(((ar, param) =>
                 {
                   if (trace_.EntryEnabled)
                   {
                     trace_.Entry("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                     ar, param);
                   }

                   Message receivedMessage = null;
                   // The part of the timeout left when the worker starts, as returned by
                   // DisableTimer, is passed to the receive, so the MQ receive bounds the wait
                   // from then on.
                   TimeSpan remainingTimeout = ar.DisableTimer();

                   try
                   {
                     if (ReceiveInternal(remainingTimeout, out receivedMessage))
                     {
                       ar.SetCompletedAsSuccess(receivedMessage, false);
                     }
                     else
                     {
                       // A false from ReceiveInternal means no message and no error, so the
                       // operation ends as a timeout.
                       ar.SetCompletedAsTimeout(false);
                     }
                   }
                   catch (Exception e)
                   {
                     if (trace_.EntryEnabled)
                     {
                       trace_.catchBlock("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                           e);
                     }

                     ar.SetCompletedAsFailure(e, false);
                     // The flag is cleared only after the failure is recorded, so an abort paused
                     // by ReceiveInternal could not cut the operation short before it completed.
                     pauseAbort = false;
                   }

                   if (trace_.EntryEnabled)
                   {
                     trace_.Exit("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                   }
                 }));

      IAsyncResult result;
      result = asyncIOHelper_.BeginAsync(asyncOp, asyncIORunMode_, timeout,
                                         callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginTryReceive(TimeSpan,AsyncCallback,object)", result, 2);
      }

      return result;
    }
    #endregion

    #region EndTryReceive

    public bool EndTryReceive(IAsyncResult result, out Message message)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("EndTryReceive(IAsyncResult,out Message)", result,
            "message : out");
      }

      string timeout;
      // The out timeout text is dropped, since a timeout here is just a false result.
      bool endResult = EndReceiveInternal(result, out message, out timeout);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("EndTryReceive(IAsyncResult,out Message)", endResult);
      }

      return endResult;
    }
    #endregion

    #region BeginWaitForMessage

    public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback
                                            callback, object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginWaitForMessage(TimeSpan,AsyncCallback,object)", timeout,
                     callback, state);
      }

      // Same closing shortcut as BeginTryReceive: a completed plain AsyncResult that ends as true.
      if (this.State == CommunicationState.Closed ||
          this.State == CommunicationState.Closing)
      {
        AsyncResult tempResult = new AsyncResult(callback, state);
        tempResult.SetCompletedAsSuccess(true, false);

        IAsyncResult closedResult = tempResult;

        if (trace_.EntryEnabled)
        {
          trace_.Exit("BeginWaitForMessage(TimeSpan,AsyncCallback,object)",
              closedResult, 1);
        }

        return closedResult;
      }

      ThrowIfDisposedOrNotOpen();

      WcfMQExceptionHelper.ValidateTimeout(timeout);

      AsyncIOOperation asyncOp = new AsyncIOOperation(((ar, param) =>
                 {
                   if (trace_.EntryEnabled)
                   {
                     trace_.Entry("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                     ar, param);
                   }

                   Exception ex = null;
                   bool gotMessage = false;
                   Message receivedMessage = null;

                   // The lock spans the receive and the cache write, so a message never lands in
                   // cachedMessage_ while another receive is checking it.
                   lock (cacheLock_)
                   {
                     TimeSpan remainingTimeout = ar.DisableTimer();
                     try
                     {
                       gotMessage = ReceiveInternal(remainingTimeout, out receivedMessage);
                       if (gotMessage)
                       {
                         cachedMessage_ = receivedMessage;
                       }
                     }
                     catch (Exception e)
                     {
                       if (trace_.EntryEnabled)
                       {
                         trace_.catchBlock("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                             e);
                       }

                       ex = e;
                     }
                   }
                   // Completion runs outside the lock so callbacks triggered by it do not run
                   // while cacheLock_ is held.
                   if (ex != null)
                   {
                     ar.SetCompletedAsFailure(ex, false);
                   }
                   else if (gotMessage)
                   {
                     // The message is returned as the result, but EndWaitForMessage discards it;
                     // the copy in cachedMessage_ is the one the next receive delivers.
                     ar.SetCompletedAsSuccess(receivedMessage, false);
                   }
                   else
                   {
                     ar.SetCompletedAsTimeout(false);
                   }
                   // Unlike BeginTryReceive, the flag is cleared after every completion, whether
                   // success, timeout or failure.
                   pauseAbort = false;
                   if (trace_.EntryEnabled)
                   {
                     trace_.Exit("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                   }
                 }));

      IAsyncResult result;
      result = asyncIOHelper_.BeginAsync(asyncOp, asyncIORunMode_, timeout,
                                         callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginWaitForMessage(TimeSpan,AsyncCallback,object)", result, 2);
      }

      return result;
    }
    #endregion

    #region EndWaitForMessage


    public bool EndWaitForMessage(IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("EndWaitForMessage(IAsyncResult)", result);
      }

      string timeout;
      Message message;

      // Only the true or false result is reported; the received message stays in cachedMessage_.
      bool endResult = EndReceiveInternal(result, out message, out timeout);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("EndWaitForMessage(IAsyncResult)", endResult);
      }

      return endResult;
    }
    #endregion

    #endregion

    #region Other_Private_Methods

    #region ReceiveInternal
    /// <summary>
    /// Returns true with a message, true with null when the channel is Closing or Closed, or false
    /// when no message arrived and no error occurred; it rethrows a receive error or throws
    /// CommunicationObjectFaultedException when the channel is faulted.
    /// </summary>
    private bool ReceiveInternal(TimeSpan timeout, out Message message)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("ReceiveInternal(TimeSpan,out Message)", timeout,
            "message : out");
      }

      bool channelValid = true;
      bool noWork = false;

      message = null;

      // If there is no transactional work to pick up then drop out before
      // the receive is attempted.
      if (localTxContext_ != null && cachedMessage_ == null)
      {
        bool workToProcess = false;

        // Both Entry and PromoteScopeToManager must succeed for a receive to happen. For example,
        // if Entry returns false on an Opened channel, noWork is set, message stays null, no
        // exception is captured, so the method cancels the context and returns false, which
        // callers report as a timeout.
        if (localTxContext_.Entry())
        {
          if (localTxContext_.PromoteScopeToManager())
          {
            workToProcess = true;
          }
        }

        if (!(workToProcess))
        {
          noWork = true;
        }
      }

      Exception throwException = null;
      bool faultCommunicationObject = false;
      bool commitOnEnlistment = false;

      // In any state but Opened no receive is attempted and the null-message branch below decides
      // the result.
      if (!(noWork) && this.State == CommunicationState.Opened)
      {
        lock (cacheLock_)
        {
          if (cachedMessage_ != null)
          {
            // Deliver the message buffered by WaitForMessage
            message = cachedMessage_;
            cachedMessage_ = null;

            if (trace_.EntryEnabled)
            {
              trace_.Exit("ReceiveInternal(TimeSpan,out Message)", true, 1);
            }

            return true;
          }
        }

        WmqMessageDetails details = null;
        try
        {
          // Besides the message, the connection manager reports whether a failure should fault the
          // channel and whether the message must be enlisted in the local transaction.
          message = wmqConnectionManager_.Receive(timeout, null, null, out details, out faultCommunicationObject, out commitOnEnlistment);
        }
        catch (MQException me)
        {
          // These four reason codes set pauseAbort so that an OnAbort arriving while this receive
          // unwinds returns early. The pending async operation can then complete as a failure
          // instead of being aborted underneath it. Any other MQException leaves pauseAbort
          // unchanged. The flag is cleared again when an async receive or wait completes, when a
          // synchronous receive fails, and on open.
          if (me.ReasonCode == 2009 || me.ReasonCode == 2273 || me.ReasonCode == 2195 || me.ReasonCode == 2018)
          {
            pauseAbort = true;
            if (trace_.DebugEnabled)
            {
              trace_.Debug("Setting pauseAbort to let this thread complete as Failure..");
            }
          }

          if (trace_.EntryEnabled)
          {
            trace_.catchBlock("ReceiveInternal(TimeSpan,out Message)", me);
          }

          throwException = me;
        }
        catch (System.Exception e)
        {
          if (trace_.EntryEnabled)
          {
            trace_.catchBlock("ReceiveInternal(TimeSpan,out Message)", e);
          }

          throwException = e;
        }
      }

      // Backout transactional work if enlistment failed.
      if (localTxContext_ != null && commitOnEnlistment && !(localTxContext_.WorkEnlisted()))
      {
        // Dropping the message sends control to the branch below; with no captured exception on an
        // Opened channel that returns false and cancels the transactional work.
        message = null;
      }

      // With no message the outcome is: Closing or Closed returns true; Faulted throws
      // CommunicationObjectFaultedException and cancels; no error returns false and cancels; an
      // error commits then rethrows unless the manager asked for a fault, in which case the
      // channel is faulted, the work cancelled and the error rethrown.
      if (message == null)
      {
        Exception exceptionToRethrow = null;
        bool commitTransactionalWork = false;
        bool cancelTransactionalWork = false;

        if (this.State == CommunicationState.Closed ||
            this.State == CommunicationState.Closing)
        {
          channelValid = true;
        }
        else if (this.State == CommunicationState.Faulted)
        {
          exceptionToRethrow = new CommunicationObjectFaultedException();
        }
        else if (throwException == null)
        {
          channelValid = false;
        }
        else
        {
          if (!(faultCommunicationObject))
          {
            commitTransactionalWork = true;
          }
          else
          {
            cancelTransactionalWork = true;
          }

          exceptionToRethrow = throwException;

        }

        if (cancelTransactionalWork)
        {
          // Fault runs before the transaction is cancelled; the Faulted event then reaches
          // OnFault, which sees the Faulted state and does not fault again.
          this.Fault();
        }

        if (localTxContext_ != null)
        {
          if (commitTransactionalWork)
          {
            // Transactional work is committed even though the receive failed, when the failure did
            // not call for a fault.
            localTxContext_.Commit();
          }
          else
          {
            localTxContext_.Cancel();
          }
        }

        if (exceptionToRethrow != null)
        {
          if (trace_.EntryEnabled)
          {
            trace_.throwBlock("ReceiveInternal(TimeSpan,out Message)",
                exceptionToRethrow);
          }

          throw exceptionToRethrow;
        }
      }
      if (trace_.EntryEnabled)
      {
        trace_.Exit("ReceiveInternal(TimeSpan,out Message)", channelValid, 2);
      }

      return channelValid;
    }
    #endregion

    #region EndReceiveInternal
    private bool EndReceiveInternal(IAsyncResult result,
                                    out Message message,
                                    out string timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("EndReceiveInternal(IAsyncResult,out Message,out String)",
            result, "message : out", "timeout : out");
      }

      bool channelValid = false;

      // A plain AsyncResult comes only from the closing shortcuts, so it ends as true with a null
      // message and no timeout.
      if (!(result is AsyncTimedResult) && (result is AsyncResult))
      {
        ((AsyncResult)result).End();

        timeout = null;
        message = null;
        channelValid = true;
      }
      else
      {
        Exception asynchException;
        object asynchResult = asyncIOHelper_.EndAsync(result, out asynchException,
                              out timeout);
        // Null is passed in place of the timeout text so a timeout does not throw here; the caller
        // decides whether a false result becomes an exception.
        WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.RECEIVE,
            asynchException, null, via_.OriginalString, this);

        if (timeout != null)
        {
          message = null;
          channelValid = false;
        }
        else
        {
          // A null result is accepted as true with a null message; any non-Message object raises
          // InvalidOperationException.
          if (asynchResult != null && !(asynchResult is Message))
          {
            Exception exception;

            exception = WcfMQExceptionHelper.Create(typeof(InvalidOperationException),
                        NlsStrings.INVALID_OBJECT_TYPE_WCFCH0006,
                        new object[] { asynchResult }, this, null,
                        "WCF004002", "EndReceiveInternal", "%C%");

            if (trace_.EntryEnabled)
            {
              trace_.throwBlock("EndReceiveInternal(IAsyncResult,out Message,out String)",
                  exception);
            }

            throw exception;
          }

          message = (Message)asynchResult;
          channelValid = true;
        }
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("EndReceiveInternal(IAsyncResult,out Message,out String)",
            channelValid);
      }

      return channelValid;

    }
    #endregion

    #region CloseInternal
    /// <summary>
    /// Callers choose the strictness: OnBeginClose passes true, true, while OnAbort and a failed or
    /// timed-out open pass false, false so errors are swallowed.
    /// </summary>
    protected void CloseInternal(bool throwExceptions, bool
                                 allowTransactionalWorkToComplete)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("CloseInternal(bool,bool)", throwExceptions,
                     allowTransactionalWorkToComplete);
      }

      // Unsubscribing first means a later listener fault can no longer fault this channel.
      listener_.Faulted -= new EventHandler(OnFault);

      try
      {
        lock (thisLock_)
        {
          if (wmqConnectionManagerActive_)
          {
            // The flag is cleared before Close, so even if Close throws, a later call will not
            // close the connection again.
            wmqConnectionManagerActive_ = false;
            wmqConnectionManager_.Close(throwExceptions);
          }

          if (localTxContext_ != null)
          {
            // The transaction context is closed on every call, not only the first.
            localTxContext_.Close(allowTransactionalWorkToComplete);
          }
        }
      }
      catch (Exception e)
      {
        if (trace_.EntryEnabled)
        {
          trace_.catchBlock("CloseInternal(bool,bool)", e);
        }

        // With throwExceptions false the error is only traced and the caller carries on.
        if (throwExceptions)
        {
          Exception exception;

          exception = WcfMQExceptionHelper.Create(typeof(CommunicationException),
                      NlsStrings.CLOSE_ERROR_WCFCH0308,
                      new object[] { via_.OriginalString },
                      this, e, null);

          if (trace_.EntryEnabled)
          {
            trace_.throwBlock("CloseInternal(bool,bool)", exception);
          }

          throw exception;
        }
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("CloseInternal(bool,bool)");
      }
    }
    #endregion

    #endregion

  }
}
