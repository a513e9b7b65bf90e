using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Transactions;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// The channel layer listener implementation for a WMQ transport
    /// channel. This layer controls the interaction between the upper
    /// channel layer and the WMQ connection manager, while ensuring
    /// thread safety and serialized access to the WMQ connection.
    /// </summary>
    internal class WmqChannelListener<TShape> : ChannelListenerBase<TShape>
        where TShape : class, IChannel
    {
        #region fields
        /// <summary>
        /// The unique Source Code Control Identifier.
        /// </summary>
        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqChannelListener.cs";

        private BufferManager bufferManager_;
        private readonly string scheme_;
        private Uri listenBaseUri_;
        private string listenRelativeUri_;
        private ListenUriMode listenMode_;
        private Uri uri_;
        private EndpointAddress uriAsEndpointAddress_;
        private WmqUri wmqUri_;
        private IWmqConnectionManager wmqConnectionManager_;
        private bool wmqConnectionManagerActive_;

        // Async Helper for common async functionalities. 
        private AsyncIOHelper asyncIOHelper_;

        // synchronization handle for this channel listener object
        private Object thisLock_;
        private int maxReceivedMessageSize_;
        private WmqMsgEncoderFactory messageEncoderFactory_;
        private WmqIbmTransportBindingElement wmqBindingElement_;
        private AdditionalBindingParameters bindingParameters_;
        private string clientConnMode_;
        private int maxConcurrentCalls_;
        private LocalTransactionManager transactionManager_;

        private int numChannels = 0;
        private bool channelOpenPending_ = false;

        protected string objectId = string.Empty;

        private Queue pendingAcceptResults_ = new Queue();
        private Queue pendingWaitResults_ = new Queue();

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqChannelListener<TShape>));
        #endregion fields

        #region constructors
        /// <summary>
        /// This constructor is used to create a channel listener using a
        /// WMQ Transport BindingElement and a BindingContext.
        /// </summary>
        /// <param name="bindingElement">
        /// The WMQ Transport BindingElement to be used for creating a listener.
        /// </param>
        /// <param name="context">
        /// The binding context.
        /// </param>
        internal WmqChannelListener(WmqIbmTransportBindingElement bindingElement,
                            BindingContext context)
            : base(context.Binding)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>WmqChannelListener(WmqIbmTransportBindingElement,BindingContext)", bindingElement, context);

            // Hash code in 8 hex digits, for example "WmqChannelListener`1[...]#0012AB34", which
            // tells listener instances apart in trace output.
            objectId = GetType()?.ToString() + "#" + GetHashCode().ToString("X8");

            Collection<WmqMsgEncodingBindingElement> messageEncodingBindingElementList;
            WmqConnectionManager.Role role;

            // Make sure that the shape type is IInputChannel or IReplyChannel.
            if ((typeof(TShape) != typeof(IInputChannel)) &&
                (typeof(TShape) != typeof(IReplyChannel)))
            {
                Exception ex =
                    WcfMQExceptionHelper.Create(
                        typeof(InvalidOperationException),
                        "INVALID_SHAPE_WCFCH0201",
                        new Object[] { typeof(TShape) },
                        this, null);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqChannelListener(WmqIbmTransportBindingElement,BindingContext)", ex, 1);
                throw ex;
            }

            wmqBindingElement_ = bindingElement;

            // Cast to int because BufferManager takes an int size; a value larger than
            // Int32.MaxValue would not fit.
            maxReceivedMessageSize_ = (int)wmqBindingElement_.MaxReceivedMessageSize;
            // This is the maximum size the ArraySegment can be, mostly
            // used for creating buffer for the send commands.
            // CreateBufferManager automatically allocates
            // the receiver, so don't need to worry about that here.
            this.bufferManager_ = BufferManager.CreateBufferManager(bindingElement.MaxBufferPoolSize,
                                                     this.maxReceivedMessageSize_);

            scheme_ = wmqBindingElement_.Scheme;

            // Determine message encoder factory.
            messageEncodingBindingElementList =
                context.BindingParameters.FindAll<WmqMsgEncodingBindingElement>();

            // Two or more WMQ encoding elements fail here; with none, the default encoder factory
            // is used.
            if (messageEncodingBindingElementList.Count > 1)
            {
                // Cannot support more than one before a listen is sent.
                Exception ex =
                    WcfMQExceptionHelper.Create(
                        typeof(InvalidOperationException),
                        "INVALID_ELEM_COUNT_WCFCH0202",
                        new Object[] { messageEncodingBindingElementList.Count },
                        this, null);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqChannelListener(WmqIbmTransportBindingElement,BindingContext)", ex, 2);
                throw ex;
            }
            else if (messageEncodingBindingElementList.Count == 1)
            {
                messageEncoderFactory_ =
                    (WmqMsgEncoderFactory)messageEncodingBindingElementList[0].
                        CreateMessageEncoderFactory();
            }
            else
            {
                messageEncoderFactory_ = WmqConstants.DefaultMessageEncoderFactory;
            }

            clientConnMode_ = wmqBindingElement_.ClientConnectionMode;
            // Clamped to at least 1, so a configured value of 0 or below still lets one channel be
            // created; without this CanCreateChannel could never return true.
            maxConcurrentCalls_ = Math.Max(1, wmqBindingElement_.MaxConcurrentCalls);

            // Determine listen uri.
            if (context.ListenUriMode != ListenUriMode.Explicit)
            {
                // Must be explicit
                Exception ex =
                    WcfMQExceptionHelper.Create(
                        typeof(InvalidOperationException),
                        "URI_NOT_EXPLICIT_WCFCH0203",
                        new Object[] { messageEncodingBindingElementList.Count },
                        this, null);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqChannelListener(WmqIbmTransportBindingElement,BindingContext)", ex, 3);
                throw ex;
            }

            listenMode_ = context.ListenUriMode;
            listenBaseUri_ = context.ListenUriBaseAddress;
            listenRelativeUri_ = context.ListenUriRelativeAddress;
            bindingParameters_ = context.BindingParameters.Find<AdditionalBindingParameters>();

            // The relative address is resolved against the base; the resulting scheme is checked
            // next, so base and relative together must produce a "wmq" URI.
            uri_ = new System.Uri(listenBaseUri_, listenRelativeUri_);

            // Check scheme
            if (!String.Equals(uri_.Scheme, "wmq",
                StringComparison.InvariantCultureIgnoreCase))
            {
                Exception ex =
                    WcfMQExceptionHelper.Create(
                        typeof(ArgumentException),
                        "INVALID_SCHEME_WCFCH0301",
                        new Object[] { uri_.Scheme },
                        this, null);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqChannelListener(WmqIbmTransportBindingElement,BindingContext)", ex, 4);
                throw ex;
            }

            // The URI is actually a queue definition, so tear it apart.
            wmqUri_ = new WmqUri(uri_);

            // The EndpointAddress contains the URI.
            // Needed mainly for Replyto in TextMessageEncoding.ReadMessage.
            // It's OK to not specify headers/properties in this EndpointAddress
            // because TextMessageEncoding.ReadMessage doesn't need additional
            // header information resulting from addressing, reference endpoint,
            // or reference properties.
            uriAsEndpointAddress_ = new EndpointAddress(uri_.ToString());

            thisLock_ = new Object();

            // Create AsyncIOHelper. Set the number of threads to 0 so that
            // operations are synchronized.
            asyncIOHelper_ = new AsyncIOHelper(0);
            // With 0 threads, work passed to the helper runs in order rather than in parallel, so
            // access to the WMQ connection is serialized.
            asyncIOHelper_.Open();

            // Get local transaction manager to retrieve ITransactionSettings.
            transactionManager_ =
                new LocalTransactionManager(bindingParameters_);

            // We create a handle for both input and reply channels. How the
            // connection handler is created depends on the Role, and isn't
            // as simple as just checking the type. The enum type is Role.INPUT 
            // and Role.REPLY.
            role = (typeof(TShape) == typeof(IInputChannel)) ?
                    WmqConnectionManager.Role.INPUT :
                    WmqConnectionManager.Role.REPLY;

            wmqConnectionManager_ = new WmqConnectionManager(
                role,
                wmqUri_,
                wmqBindingElement_,
                (WmqMsgEncoder) messageEncoderFactory_.Encoder,
                bufferManager_,
                transactionManager_.IsEnabled,
                null,
                uri_.OriginalString,
                null);

            if (trace_.EntryEnabled) trace_.Exit("<init>WmqChannelListener(WmqIbmTransportBindingElement,BindingContext)");
        }

        #endregion constructors

        #region Properties
        // readonly

        internal IWmqConnectionManager ConnectionManager
        {
            get { return wmqConnectionManager_; }
        }

        internal LocalTransactionManager LocalTransactionManager
        {
            get
            {
                return transactionManager_;
            }
        }

        internal TimeSpan InternalReceiveTimeout
        {
            get
            {
                return base.DefaultReceiveTimeout;
            }
        }

        public MessageEncoderFactory MessageEncoderFactory
        {
            get
            {
                return this.messageEncoderFactory_;
            }
        }

        public BufferManager BufferManager
        {
            get
            {
                return this.bufferManager_;
            }
        }

        public string Scheme
        {
            get
            {
                return "wmq";
            }
        }

        public override Uri Uri
        {
            get { return uri_; }
        }

        public WmqIbmTransportBindingElement WmqBindingElement
        {
            get
            {
                return wmqBindingElement_;
            }
        }

        public string ClientConnectionMode
        {
            get { return clientConnMode_; }
        }

        public Int32 MaxConcurrentCalls
        {
            get { return maxConcurrentCalls_; }
        }

        #endregion Properties


        // Override GetProperty methods. If we need to return
        // our own type, then we can override and return it here.
        public override T GetProperty<T>()
        {
            T ret;

            if (trace_.EntryEnabled) trace_.Entry("GetProperty<T>()");

            // Transaction notification properties take priority over encoder properties and the
            // base class.
            object innerProperty =
                LocalTransactionNotifications.
                    ProcessListenerNotification(typeof(T), transactionManager_);

            if (innerProperty != null)
            {
                T objectInnerProperty = (T)innerProperty;

                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", objectInnerProperty, 1);
                return objectInnerProperty;
            }

            ret = this.MessageEncoderFactory.Encoder.GetProperty<T>();
            if (ret != null)
            {
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", ret, 2);
                return ret;
            }
            // MessageVersion is asked of the encoder only when the encoder's own GetProperty
            // returned null.
            if (typeof(T) == typeof(MessageVersion))
            {
                T objectMessageVersion
                    = (T)(object)this.MessageEncoderFactory.Encoder.MessageVersion;
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", objectMessageVersion, 3);
                return objectMessageVersion;
            }
            ret = base.GetProperty<T>();

            if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", ret, 4);
            return ret;
        }

        /// <summary>
        /// OnOpen() in the listener object is called when the listener
        /// is getting opened (at startup). It synchronously opens the
        /// WMQ connection by calling OnBeginOpen() and OnEndOpen().
        /// </summary>
        /// <param name="timeout">
        /// The TimeSpan specifying the timeout
        /// for this Open operation.
        /// </param>
        protected override void OnOpen(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnOpen(TimeSpan)", timeout);

            // Make it synchronous by simply calling OnEndOpen().
            IAsyncResult asyncResult = this.OnBeginOpen(timeout, null, null);

            this.OnEndOpen(asyncResult);

            if (trace_.EntryEnabled) trace_.Exit("OnOpen(TimeSpan)");
        }


        /// <summary>
        /// OnAbort() in the listener object is called when the
        /// listener needs to abort because of an unrecoverable error.
        /// The WMQ connection is closed and pending asynchronous
        /// operations are aborted. When the listener object is
        /// abort, the communication state changes to Aborted.
        /// </summary>
        protected override void OnAbort()
        {
            if (trace_.EntryEnabled) trace_.Entry("OnAbort()");

            // CloseInternal is run before the pending operations are aborted, so waiters are
            // released only after the connection has been marked inactive and closed.
            this.CloseInternal(false);

            Exception ex =
                    WcfMQExceptionHelper.Create(
                        typeof(CommunicationObjectAbortedException),
                        "CHANNEL_ABORTED_WCFCH0330",
                        new Object[] { uri_.OriginalString },
                        this, null);

            // Pending accepts and waits fail with this exception instead of timing out.
            asyncIOHelper_.Abort(ex);

            if (trace_.EntryEnabled) trace_.Exit("OnAbort()");
        }


        /// <summary>
        /// OnClose() in the listener object is called when the
        /// listener is getting closed (at termination). It synchronously
        /// terminates the WMQ Transport on the listener side by calling
        /// OnBeginClose() and OnEndClose().
        /// </summary>
        /// <param name="timeout">
        /// The TimeSpan specifying the timeout
        /// for this Close operation.
        /// </param>
        protected override void OnClose(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnClose(TimeSpan)", timeout);

            // Make it synchronous by simply calling OnEndClose().
            IAsyncResult asyncResult = this.OnBeginClose(timeout, null, null);

            this.OnEndClose(asyncResult);

            if (trace_.EntryEnabled) trace_.Exit("OnClose(TimeSpan)");
        }


        /// <summary>
        /// OnClosed() in this object is called when we are sure that the
        /// communication object is in Close state. We must call the base
        /// class implementation to ensure that the Closed state is
        /// updated appropriately. We also want to
        /// free the buffer pool resources here.
        /// </summary>
        protected override void OnClosed()
        {
            if (trace_.EntryEnabled) trace_.Entry("OnClosed()");

            base.OnClosed();

            // Clear returns pooled buffers; it runs after base.OnClosed so that the Closed state
            // is set first.
            if (this.bufferManager_ != null)
                this.bufferManager_.Clear();

            if (trace_.EntryEnabled) trace_.Exit("OnClosed()");
        }

        /// <summary>
        /// OnAcceptChannel() in the listener object is called to accept
        /// a new channel. The paramter TimeSpan
        /// is the timeout configured from the client application.
        /// </summary>
        /// <returns>
        /// The channel of the specified shape type.
        /// </returns>
        /// <param name="timeout">
        /// The TimeSpan configured by the client application
        /// specifying the timeout value internally used in OnAcceptChannel().
        /// </param>
        protected override TShape OnAcceptChannel(
            TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnAcceptChannel(TimeSpan)", timeout);

            // Make it synchronous by simply calling OnEndAcceptChannel().
            IAsyncResult ar = OnBeginAcceptChannel(timeout, null, null);
            TShape channel = OnEndAcceptChannel(ar);

            if (trace_.EntryEnabled) trace_.Exit("OnAcceptChannel(TimeSpan)", channel);
            return channel;
        }

        /// <summary>
        /// OnWaitForChannel is used to check if a channel can be returned
        /// to the channel dispatcher. This is supposed to block until one is
        /// available if timeout is not zero.
        /// </summary>
        /// <param name="timeout">
        /// Configured timeout,
        /// </param>
        /// <returns>
        /// true if there is a channel .
        /// </returns>
        protected override bool OnWaitForChannel(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnWaitForChannel(TimeSpan)", timeout);

            IAsyncResult ar = OnBeginWaitForChannel(timeout, null, null);
            bool ret = OnEndWaitForChannel(ar);

            if (trace_.EntryEnabled) trace_.Exit("OnWaitForChannel(TimeSpan)", ret);
            return ret;
        }

        /// <summary>
        /// Called to asynchronously begin to open the listener.
        /// </summary>
        /// <param name="callback">The callback to be 
        /// called when asynchronously opening 
        /// completes.</param>
        /// <param name="state">The asynchronous state 
        /// provided when retrieving 
        /// end results.</param>
        /// <param name="timeout">
        /// Configured timeout value from the client
        /// application that's used within OnBeginOpen().
        /// </param>
        /// <returns>The IAsyncResult object passed to the
        /// method for this asynchronous operation.</returns>
        protected override IAsyncResult OnBeginOpen(
            TimeSpan timeout,
            AsyncCallback callback,
            object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", timeout, callback, state);

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation work = delegate (AsyncTimedResult ar, Object param)
            {
                if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
                try
                {
                    wmqConnectionManager_.Open();
                    // This flag is set only after Open succeeds, so CloseInternal never closes a
                    // connection that failed to open.
                    wmqConnectionManagerActive_ = true;

                    ar.SetCompletedAsSuccess(null, false);
                }
                catch (Exception e)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
                    ar.SetCompletedAsFailure(e, false);
                }
                if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
            };

            IAsyncResult ret = asyncIOHelper_.BeginAsync(work,
                AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);

            if (trace_.EntryEnabled) trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", ret);
            return ret;
        }

        /// <summary>
        /// Called when asynchronously opening 
        /// completes. Checks to ensure 
        /// success and cleans up resources.
        /// </summary>
        /// <param name="result">The IAsyncResult object 
        /// that contains old the call's state and information. </param>
        protected override void OnEndOpen(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndOpen(IAsyncResult)", result);

            Exception exception;
            string errorSource;

            asyncIOHelper_.EndAsync(result,
                out exception, out errorSource);

            WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(
                OperationType.OPEN, exception, errorSource,
                uri_.OriginalString, this);

            if (trace_.EntryEnabled) trace_.Exit("OnEndOpen(IAsyncResult)");
        }

        /// <summary>
        /// Begins an asynchronous operation to close 
        /// the WMQ Transport resources.
        /// </summary>
        /// <param name="callback">The callback to be 
        /// called when asynchronously closing 
        /// completes.</param>
        /// <param name="state">The asynchronous state 
        /// provided when retrieving 
        /// end results.</param>
        /// <param name="timeout">
        /// Configured timeout value from the client
        /// application that's used within OnBeginClose().
        /// </param>
        /// <returns>The IAsyncResult object passed to the
        /// method for this asynchronous operation.</returns>
        protected override IAsyncResult OnBeginClose(
            TimeSpan timeout,
            AsyncCallback callback,
            object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", timeout, callback, state);

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            // The connection is closed synchronously here; the timeout is only validated and is
            // not applied to the close.
            this.CloseInternal(true);

            IAsyncResult ret = new AsyncResult(callback, state);

            // We can safely complete since it's a sync call.
            ((AsyncResult)ret).SetCompletedAsSuccess(
                null, true);

            if (trace_.EntryEnabled) trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", ret);
            return ret;
        }

        /// <summary>
        /// Called when asynchronously closing 
        /// completes. Aborts any pending asynchronous operations.
        /// </summary>
        /// <param name="result">The IAsyncResult object that 
        /// contains old the call's state and information. </param>
        protected override void OnEndClose(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndClose(IAsyncResult)", result);

            // This runs after the close, so pending accepts and waits end with a null exception
            // instead of waiting for their timeouts.
            asyncIOHelper_.Abort(null);

            if (trace_.EntryEnabled) trace_.Exit("OnEndClose(IAsyncResult)");
        }

        /// <summary>
        /// OnBeginAcceptChannel() in the listener object asynchronously
        /// accepts a new channel. If the listener is not open, the
        /// operation completes at once. If the concurrent call limit is
        /// reached or another channel is still opening, the operation
        /// waits; otherwise a new channel is created right away.
        /// The paramter TimeSpan
        /// is the timeout configured from the client application. 
        /// </summary>
        /// <param name="timeout">
        /// The TimeSpan configured by the client specifying the time out
        /// value internally used inside of the 
        /// OnBeginAcceptChannel().
        /// </param>
        /// <param name="callback">
        /// The callback to be called while asynchronously accepting
        /// a new channel a new connection.
        /// </param>
        /// <param name="state">
        /// The asynchronous state provided when retrieving end results.
        /// </param>
        /// <returns>
        /// An IAsyncResult is returned for the asynchronous operation.
        /// </returns>
        protected override IAsyncResult OnBeginAcceptChannel(
            TimeSpan timeout,
            AsyncCallback callback,
            object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginAcceptChannel(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            AsyncResult asyncResult = null;
            bool completeSelf = false;

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            TShape channel = null;
            bool channelCreated = false;

            lock (thisLock_)
            {
                // When the listener is not open, this completes at once with a null channel; the
                // plain AsyncResult is recognised as such in OnEndAcceptChannel.
                if (this.State != CommunicationState.Opened)
                {
                    // Don't block any thread.
                    asyncResult = new AsyncResult(callback, state);
                    completeSelf = true;

                }
                else if (!CanCreateChannel())
                {
                    // Wait until the concurrent call count goes down.
                    asyncResult = asyncIOHelper_.BeginAsync(timeout, callback, state);
                    // Queued so that OnChannelClosed can hand this caller the next channel.
                    this.pendingAcceptResults_.Enqueue(asyncResult);
                }
                else if (this.channelOpenPending_)
                {
                    // Indicate the listener is accepting a channel.
                    asyncResult = asyncIOHelper_.BeginAsync(timeout, callback, state);
                    // Queued so that OnChannelOpened can hand the next channel to this caller once
                    // the channel that is now opening has opened.
                    this.pendingAcceptResults_.Enqueue(asyncResult);
                }
                else
                {
                    // Same block of code as OnWaitForChannel()

                    asyncResult = asyncIOHelper_.BeginAsync(TimeSpan.MaxValue, callback, state);

                    // Accept a new channel right away.
                    channel = CreateChannelInstance(ref channelCreated);

                    // Set under the lock so that later accepts and waits queue up until this
                    // channel raises Opened and OnChannelOpened clears the flag.
                    channelOpenPending_ = true;

                    completeSelf = true;
                }
            }

            // If SetCompletedAsSuccess returns false, the result was already completed elsewhere
            // and the new channel has no owner, so it is aborted. Completion runs outside the lock
            // so that callbacks cannot run while the lock is held.
            if (completeSelf && !asyncResult.SetCompletedAsSuccess(channel, true))
            {
                channel.Abort();
            }
            IAsyncResult ret = asyncResult;
            if (trace_.EntryEnabled) trace_.Exit("OnBeginAcceptChannel(TimeSpan,AsyncCallback,object)", ret);
            return ret;
        }


        /// <summary>
        /// OnEndAcceptChannel() is called after OnBeginAcceptChannel().
        /// This receives the newly accepted channel.
        /// </summary>
        /// <param name="result">
        /// The IAsyncResult object that maintains the state of
        /// this asynchronous operation.
        /// </param>
        /// <returns>
        /// Returns the accepted channel.
        /// </returns>
        protected override TShape OnEndAcceptChannel(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndAcceptChannel(IAsyncResult)", result);
            TShape ret;

            // If timed out, the common exception will thrown.
            ret = null;
            // AsyncTimedResult derives from AsyncResult; a plain AsyncResult is one that was
            // completed right away in OnBeginAcceptChannel. Timed results go through
            // asyncIOHelper_ so that timeouts and errors are turned into exceptions.
            if (!(result is AsyncTimedResult) && result is AsyncResult)
            {
                ret = (TShape)((AsyncResult)result).End();
            }
            else
            {
                Exception exception;
                string errorSource;

                ret = (TShape)asyncIOHelper_.EndAsync(result,
                    out exception, out errorSource);

                // Check and log the exception here
                WcfMQExceptionHelper.
                    CheckAsyncOpExceptionAndTimeout(
                    OperationType.NONE, exception, errorSource,
                    uri_.OriginalString, this);
            }

            if (trace_.EntryEnabled) trace_.Exit("OnEndAcceptChannel(IAsyncResult)", ret);
            return ret;
        }

        /// <summary>
        /// OnBeginWaitChannel() in the listener object asynchronously checks
        /// if there's a channel available for OnAcceptChannel() to receive.
        /// The paramter TimeSpan
        /// is the timeout configured from the client application. 
        /// </summary>
        /// <param name="timeout">
        /// The TimeSpan configured by the client specifying the time out
        /// value internally used inside of the 
        /// OnBeginWaitForChannel().
        /// </param>
        /// <param name="callback">
        /// The callback to be called while asynchronously waiting
        /// for a channel.
        /// </param>
        /// <param name="state">
        /// The asynchronous state provided when retrieving end results.
        /// </param>
        /// <returns>
        /// An IAsyncResult is returned for the asynchronous operation.
        /// </returns>
        protected override IAsyncResult OnBeginWaitForChannel(
            TimeSpan timeout,
            AsyncCallback callback,
            object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginWaitForChannel(TimeSpan,AsyncCallback,object)", timeout, callback, state);

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            AsyncResult asyncResult = null;
            bool completeSelf = false;

            lock (thisLock_)
            {
                if (this.State != CommunicationState.Opened)
                {
                    // Don't block any thread.
                    asyncResult = new AsyncResult(callback, state);
                    completeSelf = true;
                }
                else if (!CanCreateChannel())
                {
                    // Wait until the concurrent call count goes down.
                    asyncResult = asyncIOHelper_.BeginAsync(timeout, callback, state);
                }
                else if (channelOpenPending_)
                {
                    // Indicate the listener is waiting for a channel.
                    asyncResult = asyncIOHelper_.BeginAsync(timeout, callback, state);
                    pendingWaitResults_.Enqueue(asyncResult);
                }
                else
                {
                    // TimeSpan.MaxValue is used because the result completes right away with true.
                    // No channel is created, so channelOpenPending_ stays unchanged.
                    asyncResult = asyncIOHelper_.BeginAsync(TimeSpan.MaxValue, callback, state);

                    completeSelf = true;
                }
            }

            if (completeSelf)
            {
                asyncResult.SetCompletedAsSuccess(true, true);
            }
            IAsyncResult ret = asyncResult;
            if (trace_.EntryEnabled) trace_.Exit("OnBeginWaitForChannel(TimeSpan,AsyncCallback,object)", ret);
            return ret;
        }


        /// <summary>
        /// OnEndWaitChannel() is called after OnBeginWaitChannel().
        /// This confirms that a new channel is
        /// available for OnAcceptChannel() to receive. 
        /// </summary>
        /// <param name="result">
        /// The IAsyncResult object that maintains the state of
        /// this asynchronous operation.
        /// </param>
        /// <returns>
        /// Returns true iff a Channel available
        /// for this listener.
        /// </returns>
        protected override Boolean OnEndWaitForChannel(
            IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndWaitForChannel(IAsyncResult)", result);
            Boolean ret = false;

            if (!(result is AsyncTimedResult) && result is AsyncResult)
            {
                ((AsyncResult)result).End();
                ret = true;
            }
            else
            {
                // A timed-out or aborted wait returns null, which is reported as false rather than
                // thrown.
                ret = (asyncIOHelper_.EndAsync(result) != null);
            }
            if (trace_.EntryEnabled) trace_.Exit("OnEndWaitForChannel(IAsyncResult)", ret);
            return ret;
        }

        private void OnChannelClosed(object sender, EventArgs args)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnChannelClosed(object,EventArgs)", sender, args);
            // A closed channel frees its place (Mono's dispatcher closes the reply channel after each request): a queued accept gets a new one.
            lock (thisLock_) { --numChannels; channelOpenPending_ = true; }
            OnChannelOpened(sender, args);

            if (trace_.EntryEnabled) trace_.Exit("OnChannelClosed(object,EventArgs)");
        }

        private void OnChannelFaulted(object sender, EventArgs args)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnChannelFaulted(object,EventArgs)", sender, args);
            // A fault in any accepted channel faults the whole listener.
            this.Fault();

            if (trace_.EntryEnabled) trace_.Exit("OnChannelFaulted(object,EventArgs)");
        }

        private void OnChannelOpened(object sender, EventArgs args)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnChannelOpened(object,EventArgs)", sender, args);

            AsyncTimedResult asyncResult = null;
            AsyncTimedResult acceptAsyncResult = null;
            TShape channel = null;

            bool completeSelf = false;
            bool completeAccept = false;

            lock (thisLock_)
            {
                // Pending accepts are served before pending waits. Only the first queued accept
                // that is not already completed gets the new channel; results that already
                // completed, by timeout or abort, are dropped from the queue and skipped.
                if (channelOpenPending_ && CanCreateChannel())
                {
                    while (pendingAcceptResults_.Count > 0 && !completeSelf)
                    {
                        asyncResult = (AsyncTimedResult)pendingAcceptResults_.Dequeue();
                        // The timer is disabled before checking IsCompleted, so a result seen here
                        // as not completed cannot then be completed by its own timeout while it is
                        // handed a channel.
                        asyncResult.DisableTimer();
                        if (!asyncResult.IsCompleted)
                        {
                            if (State == CommunicationState.Opened)
                            {
                                // Complete accept.
                                completeSelf = true;
                                // completeSelf is passed by ref and set to false if the limit was
                                // reached in the meantime, in which case the accept is not
                                // completed here and the loop goes on to the next queued result.
                                channel = CreateChannelInstance(ref completeSelf);
                            }
                            else
                            {
                                // Once the listener is no longer open, the dequeued accept
                                // completes with a null channel instead of creating one, so the
                                // caller is released without blocking.
                                completeSelf = true;
                                channel = null;
                            }
                        }
                    }
                }

                // channelOpenPending_ is cleared only when no new channel was handed out here. If
                // an accept got a channel, that channel's own Opened event will run this method
                // again and move the queue along.
                if (!completeSelf || channel == null)
                {
                    // This channel has completed opening.
                    channelOpenPending_ = false;

                    if (CanCreateChannel())
                    {
                        // At most one waiter is released per opened channel; the rest stay queued
                        // until the next Opened event.
                        while (pendingWaitResults_.Count > 0 && !completeAccept)
                        {
                            acceptAsyncResult = (AsyncTimedResult)pendingWaitResults_.Dequeue();
                            acceptAsyncResult.DisableTimer();
                            if (!acceptAsyncResult.IsCompleted)
                            {
                                completeAccept = true;
                            }
                        }
                    }
                }
            }

            // Completion happens outside the lock so that user callbacks cannot run while
            // thisLock_ is held. If the result was already completed, for example by an abort, the
            // channel created for it is never handed out, so it is aborted here.
            if (completeSelf && !asyncResult.SetCompletedAsSuccess(channel, false))
            {
                // Victim of an expeditious user abort.
                // no need to schedule abort.
                channel.Abort();
            }

            if (completeAccept)
            {
                // A waiter completes with true, which OnEndWaitForChannel sees as non-null and
                // reports as a channel being available.
                acceptAsyncResult.SetCompletedAsSuccess(true, false);
            }

            if (trace_.EntryEnabled) trace_.Exit("OnChannelOpened(object,EventArgs)");
        }

        // Upon failure, channelCreated will be set to false.
        private TShape CreateChannelInstance(ref bool channelCreated)
        {
            if (trace_.EntryEnabled) trace_.Entry("CreateChannelInstance(ref bool)", channelCreated);
            TShape channel = null;

            // WmqInputChannel is used for Item contracts.
            // WmqReplyChannel is used for Request/Response (Reply) contracts.
            channelCreated = false;
            // The lock is taken again while callers already hold it; Monitor locks are re-entrant,
            // so this does not deadlock. The limit is checked again so that numChannels never goes
            // past the limit.
            lock (thisLock_)
            {
                if (CanCreateChannel())
                {
                    if (typeof(TShape) == typeof(IInputChannel))
                    {
                        channel = (TShape)(object)new WmqInputChannel(
                            this);
                    }
                    else
                    {
                        channel = (TShape)(object)new WmqReplyChannel(
                            this);
                    }
                    channel.Closed += OnChannelClosed;
                    channel.Faulted += OnChannelFaulted;
                    channel.Opened += OnChannelOpened;
                    // OnChannelClosed decreases it again.
                    ++numChannels;
                    channelCreated = true;
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("CreateChannelInstance(ref bool)", channel);
            return channel;
        }

        private bool CanCreateChannel()
        {
            if (trace_.EntryEnabled) trace_.Entry("CanCreateChannel()");

            // Only one channel exists at a time unless a local transaction manager is enabled;
            // only then does MaxConcurrentCalls apply. Example: MaxConcurrentCalls 10 without
            // transactions still gives a limit of 1.
            int maxConcCalls = transactionManager_.IsEnabled ? maxConcurrentCalls_ : 1;
            bool ret = (numChannels < maxConcCalls);

            if (trace_.EntryEnabled) trace_.Exit("CanCreateChannel()", ret);
            return ret;
        }


        protected void CloseInternal(Boolean throwExceptions)
        {
            if (trace_.EntryEnabled) trace_.Entry("CloseInternal(bool)", throwExceptions);

            try
            {
                if (wmqConnectionManagerActive_)
                {
                    // The flag is cleared before Close, so a second call to CloseInternal, for
                    // example from abort after close, does not close the connection again even if
                    // the first Close threw.
                    wmqConnectionManagerActive_ = false;

                    // Close the WMQ Connection.
                    wmqConnectionManager_.Close(
                        throwExceptions);
                }
            }
            catch (Exception exception)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("CloseInternal(bool)", exception);
                // With throwExceptions false, close errors are only traced and then swallowed.
                if (throwExceptions)
                {
                    Exception ex =
                        WcfMQExceptionHelper.Create(
                            typeof(CommunicationException),
                            "CLOSE_ERROR_WCFCH0308",
                            new Object[] { uri_.OriginalString },
                            this, exception);
                    if (trace_.EntryEnabled) trace_.throwBlock("CloseInternal(bool)", ex);
                    throw ex;
                }
            }

            if (trace_.EntryEnabled) trace_.Exit("CloseInternal(bool)");
        }

    }
}
