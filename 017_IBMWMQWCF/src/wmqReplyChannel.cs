using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

using IBM.WMQ;

//Begin NewAPI


//End NewAPI

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Provides a base class for the service-side implementation of the IReplyChannel pattern.
    /// </summary>
    class WmqReplyChannel : ChannelBase, IReplyChannel
    {
        /// <summary>
        /// SCCS method ids for World Wide Trace (WWT) mapping
        /// </summary>
        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqReplyChannel.cs";

        // User defined objects
        // Trace helper
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqReplyChannel));
        protected static string objectId = String.Empty;

        MessageEncoder encoder_;
        BufferManager bufferManager_;
        WmqChannelListener<IReplyChannel> listener_;
        
        RequestContext cachedRequest_;
        AsyncIOHelper asyncIOHelper_;
        AsyncIOHelper.RunMode asyncIORunMode_;
        IWmqConnectionManager wmqConnectionManager_ = null;
       
        bool wmqConnectionManagerActive_;

        object cacheLock_;
        object thisLock_;

        // Reference to the local transaction context
        LocalTransactionManager.TransactionContext localTxContext_ = null;

        // The path/queue we are listening on.
        Uri via_;

        /// <summary>
        /// Constructor
        /// </summary>
        internal WmqReplyChannel(ChannelManagerBase listener)
            : base(listener)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("<init>WmqReplyChannel(ChannelManagerBase)", listener); }
            objectId = this.GetType().ToString() + "#" + this.GetHashCode().ToString("X8",
                System.Globalization.CultureInfo.InvariantCulture);

            // A null listener is rejected before any listener members are read.
            if (listener == null)
            {
                Exception exc = WcfMQExceptionHelper.Create(this.GetType(), "NULL_OBJECT_WCFCH0007", new object[] { listener }, this, null, "WCF006001", "WmqReplyChannel", "%C%");
                if (trace_.EntryEnabled) { trace_.throwBlock("<init>WmqReplyChannel(ChannelManagerBase)", exc, 1); }
                throw exc;
            }

            // The listener is cast through object because a direct cast from ChannelManagerBase to
            // the generic listener type is not allowed.
            listener_ = (WmqChannelListener<IReplyChannel>)(object)listener;

            via_ = listener_.Uri;
            encoder_ = listener_.MessageEncoderFactory.Encoder;

            bufferManager_ = listener_.BufferManager;
            asyncIOHelper_ = new AsyncIOHelper(0);

            asyncIOHelper_.Open();
            wmqConnectionManagerActive_ = false;
            thisLock_ = new object();
            cacheLock_ = new object();

            // The Uri, buffer manager and encoder must all be present. Later receive and error
            // paths use via_.OriginalString without a null check.
            if ((via_ == null) || (bufferManager_ == null) || (encoder_ == null))
            {
                Exception exc = WcfMQExceptionHelper.Create(this.GetType(), "NULL_OBJECT_WCFCH0007", new object[] { via_, bufferManager_, encoder_ }, this, null, "WCF006003", "WmqReplyChannel", "%C%");
                if (trace_.EntryEnabled) { trace_.throwBlock("<init>WmqReplyChannel(ChannelManagerBase)", exc, 2); }
                throw exc;
            }

            // The run mode is fixed here for the channel's lifetime. Open and every receive use
            // Sequential when local transactions are enabled and Concurrent otherwise.
            asyncIORunMode_ = listener_.LocalTransactionManager.IsEnabled ? AsyncIOHelper.RunMode.Sequential :
                                                                            AsyncIOHelper.RunMode.Concurrent;

            // Both the channel's own Faulted event and the listener's go to OnFault, so a listener
            // fault also faults this channel.
            this.Faulted+=new EventHandler(OnFault);
            listener_.Faulted += new EventHandler(OnFault);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("<init>WmqReplyChannel(ChannelManagerBase)"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)
        }

        /// <summary>
        /// This is null until the channel opens and is a clone of the listener's connection
        /// manager.
        /// </summary>
        public IWmqConnectionManager ConnectionManager
        {
            get
            {
                return wmqConnectionManager_;
            }
        }

        public EndpointAddress LocalAddress
        {
            get
            {
                return null;
            }
        }

        public Uri Via
        {
            get
            {
                return via_;
            }
        }

        public BufferManager BufferManager
        {
            get
            {
                return bufferManager_;
            }
        }

        public MessageEncoder Encoder
        {
            get
            {
                return encoder_;
            }
        }

        /// <summary>
        /// This is null unless local transactions are enabled and the channel has been opened.
        /// </summary>
        public LocalTransactionManager.TransactionContext LocalTxContext
        {
            get
            {
                return localTxContext_;
            }
        }

        public override T GetProperty<T>()
        {
            if (trace_.EntryEnabled) { trace_.Entry("GetProperty<T>()"); }
            // Lookups go to the channel itself first, then to the encoder, then to the base class.
            if (typeof(T) == typeof(IReplyChannel))
            {
                T typedObject = (T)(object)this;
                if (trace_.EntryEnabled) { trace_.Exit("GetProperty<T>()", typedObject, 1); }
                return typedObject;
            }

            T msgEncoderProperty = encoder_.GetProperty<T>();

            if (msgEncoderProperty != null)
            {
                if (trace_.EntryEnabled) { trace_.Exit("GetProperty<T>()", msgEncoderProperty, 2); }
                return msgEncoderProperty;
            }
            T channelProperty = base.GetProperty<T>();
            if (trace_.EntryEnabled) { trace_.Exit("GetProperty<T>()", channelProperty, 3); }
            return channelProperty;
        }

        private void OnFault(object sender, EventArgs args)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("OnFault(object,EventArgs)", sender, args); }
            // Fault() raises this channel's Faulted event, which calls OnFault again. This state
            // check stops that second call from faulting a second time.
            if (this.State != CommunicationState.Faulted)
            {
                Fault();
            }

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("OnFault(object,EventArgs)"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)
        }

        /// <summary>
        /// Abort the WMQ connection, cancel transactional work
        /// and release resources.
        /// </summary>
        /// <returns></returns>
        protected override void OnAbort()
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("OnAbort()"); }
            // User code start

            CloseInternal(false, false);

            // Abort tears down the connection without throwing and without completing
            // transactional work. The CommunicationException is then handed to the async helper
            // for operations still pending.
            Exception excOnAbort = WcfMQExceptionHelper.Create(typeof(CommunicationException), "CHANNEL_ABORTED_WCFCH0330", new object[] { via_.OriginalString }, this, null, null);

            asyncIOHelper_.Abort(excOnAbort);
            // User code end




            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("OnAbort()"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

        }

        protected override void OnClose(TimeSpan timeout)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("OnClose(TimeSpan)", timeout); }

            // Synchronous close runs the asynchronous close and waits for it, so both paths share
            // one implementation.
            IAsyncResult result = OnBeginClose(timeout, null, null);
            OnEndClose(result);


            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("OnClose(TimeSpan)"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

        }

        protected override void OnOpen(TimeSpan timeout)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("OnOpen(TimeSpan)", timeout); }

            // Synchronous open runs the asynchronous open and waits for it, so both paths run the
            // same delegate under the same run mode.
            IAsyncResult result = OnBeginOpen(timeout, null, null);
            OnEndOpen(result);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("OnOpen(TimeSpan)"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

        }

        public RequestContext ReceiveRequest()
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("ReceiveRequest()"); }
            RequestContext rc = ReceiveRequest(DefaultReceiveTimeout);


            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("ReceiveRequest()", rc); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return rc;
        }

        public RequestContext ReceiveRequest(TimeSpan timeout)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("ReceiveRequest(TimeSpan)", timeout); }
            RequestContext context;

            if (!TryReceiveRequest(timeout, out context))
            {
                // A false result from TryReceiveRequest means the timeout expired. ReceiveRequest
                // turns that into a timeout exception.
                Exception exc = WcfMQExceptionHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout.ToString(), via_.OriginalString, this);
                if (trace_.EntryEnabled) { trace_.throwBlock("ReceiveRequest(TimeSpan)", exc); }
                throw exc;
            }

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("ReceiveRequest(TimeSpan)", context); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return context;
        }

        public bool TryReceiveRequest(TimeSpan timeout, out RequestContext context)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("TryReceiveRequest(TimeSpan,out RequestContext)", timeout, "context : out"); }
            bool retval = false;
            context = null;

            // The channel could be closed by MessageDispatcher - [Issue 3161]
            if ((this.State == CommunicationState.Closed) || (this.State == CommunicationState.Closing))
            {
                if (trace_.EntryEnabled) { trace_.Exit("TryReceiveRequest(TimeSpan,out RequestContext)", true, 1); }
                return true;
            }

            // This check comes after the closed test, so only a disposed channel, or one that has
            // not yet opened, throws here.
            ThrowIfDisposedOrNotOpen();

            // Check validity of timeout parameter
            WcfMQExceptionHelper.ValidateTimeout(timeout);

            try
            {
                retval = ReceiveRequestInternal(timeout, out context);
            }
            catch (Exception exc)
            {
                // ### Start of WWT Exception Trace ### //
                // [18] - Exception Trace - Method name WmqReplyChannel class (40)
                if (trace_.EntryEnabled) { trace_.catchBlock("TryReceiveRequest(TimeSpan,out RequestContext)", exc); }
                // Every receive failure reaches the caller as a communication exception built from
                // the original one.
                Exception throwable = WcfMQExceptionHelper.ThrowCommsException(OperationType.RECEIVE, exc, via_.OriginalString, this);
                // ### End of WWT Exception Trace ### //
                // [19] - Exit trace - Method name WmqReplyChannel class (20)
                if (trace_.EntryEnabled) { trace_.throwBlock("TryReceiveRequest(TimeSpan,out RequestContext)", throwable); }
                throw throwable;
            }
            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("TryReceiveRequest(TimeSpan,out RequestContext)", retval, 2); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retval;
        }

        public bool WaitForRequest(TimeSpan timeout)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("WaitForRequest(TimeSpan)", timeout); }
            RequestContext context = null;

            // cacheLock_ is held across the whole receive. ReceiveRequestInternal takes the same
            // lock again on this thread, which is allowed because Monitor locks are re-entrant.
            lock (cacheLock_)
            {
                if (TryReceiveRequest(timeout, out context))
                {
                    // The received request is kept for the next ReceiveRequest or
                    // TryReceiveRequest call. A closed channel's null context can also be stored
                    // here.
                    cachedRequest_ = context;

                    // ### End of WWT Entry Trace ### //
                    if (trace_.EntryEnabled) { trace_.Exit("WaitForRequest(TimeSpan)", true, 1); }
                    // [16] - Exit trace - Method name WmqReplyChannel class (20)

                    return true;
                }
            }

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("WaitForRequest(TimeSpan)", false, 2); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return false;
        }

        // IAsyncCommunicationObject methods
		
		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
           	// ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", timeout, callback, state); }

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            // Irrespective of whether exceptions are thrown during close, 
            // we have to close the connection
            CloseInternal(true, true);
            IAsyncResult retval = asyncIOHelper_.BeginClose(timeout, callback, state);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", retval); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retval;
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("OnEndClose(IAsyncResult)", result); }

            // Check if the delegate returned an exception/timeout
            Exception exc;
            String timeout;

            asyncIOHelper_.EndClose(result, out exc, out timeout);

            // Exceptions or timeouts recorded by the async close are rethrown here on the caller's
            // thread.
            WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.CLOSE, exc, timeout, via_.OriginalString, this);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("OnEndClose(IAsyncResult)"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", timeout, callback, state); }

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation del = (ar, param) =>
            {
                // ### Start of WWT Entry Trace ### //
                // [12] - Entry trace - Message ID in HEX
                // [13] - Entry trace - Message ID in DEC
                // [14] - Number of arguments
                // [15] - Method name WmqReplyChannel class (40)
                if (trace_.EntryEnabled) { trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param); }

                bool errorOccurred = false;
                try
                {
                    lock (thisLock_)
                    {
                        IWmqConnectionManager cm = listener_.ConnectionManager;
                        // The listener's connection manager must already exist and be open before
                        // this channel can open.
                        if ((cm == null) || (!cm.IsOpen))
                        {
                            Exception exc = WcfMQExceptionHelper.Create(typeof(AsyncIOOperation), "NULL_OBJECT_WCFCH0007", new object[] { cm }, this, null, "WCF006004", "OnBeginOpen", "%C%");
                            if (trace_.EntryEnabled) { trace_.throwBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", exc); }
                            throw exc;
                        }

                        // The channel works on its own clone of the listener's connection manager,
                        // so closing it in CloseInternal leaves the listener's connection open.
                        wmqConnectionManager_ = (IWmqConnectionManager)cm.Clone();

                        wmqConnectionManagerActive_ = true;

                        // If local transactions are enabled, create a context
                        if (listener_.LocalTransactionManager.IsEnabled)
                        {
                            localTxContext_ = listener_.LocalTransactionManager.CreateContext(wmqConnectionManager_);
                        }
                    }
                    // If the result does not accept the success completion, the open is treated as
                    // failed and the cloned connection is closed in the finally block.
                    if (!ar.SetCompletedAsSuccess(null, false))
                    {
                        errorOccurred = true;
                    }
                }
                catch (Exception error)
                {
                    // ### Start of WWT Exception Trace ### //
                    // [18] - Exception Trace - Method name WmqReplyChannel class (40)
                    if (trace_.EntryEnabled) { trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", error); }
                    if (trace_.DebugEnabled) { trace_.Debug("Exception:" + error, new object[] { }); }
                    ar.SetCompletedAsFailure(error, false);
                    errorOccurred = true;
                }
                finally
                {
                    // A failed open closes without throwing and without letting transactional work
                    // complete. Any exception from that close would hide the original error.
                    if (errorOccurred)
                    {
                        // As opening failed, close any connections to WMQ
                        CloseInternal(false, false);
                    }
                    // ### End of WWT Exception Trace ### //
                    // [19] - Exit trace - Method name WmqReplyChannel class (20)
                    if (trace_.EntryEnabled) { trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", (object)new object[] { ar, param }); }
                }
            };

            IAsyncResult retVal = asyncIOHelper_.BeginAsync(del, asyncIORunMode_, timeout, callback, state);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", retVal); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retVal;
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("OnEndOpen(IAsyncResult)", result); }

            // Check if the delegate returned an exception/timeout
            Exception exc;
            String timeout;

            asyncIOHelper_.EndAsync(result, out exc, out timeout);

            // Check for exception / timeout

            WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN, exc, timeout, via_.OriginalString, this);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("OnEndOpen(IAsyncResult)"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)
        }

        // IReplyChannel methods
        public IAsyncResult BeginReceiveRequest(AsyncCallback callback, object state)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("BeginReceiveRequest(AsyncCallback,object)", callback, state); }
            // Use default receive timeout
            IAsyncResult retVal = BeginTryReceiveRequest(DefaultReceiveTimeout, callback, state);
            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("BeginReceiveRequest(AsyncCallback,object)", retVal); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retVal;
        }

        public IAsyncResult BeginReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("BeginReceiveRequest(TimeSpan,AsyncCallback,object)", timeout, callback, state); }

            IAsyncResult retVal = BeginTryReceiveRequest(timeout, callback, state);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("BeginReceiveRequest(TimeSpan,AsyncCallback,object)", retVal); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retVal;
        }

        public RequestContext EndReceiveRequest(IAsyncResult result)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("EndReceiveRequest(IAsyncResult)", result); }
            RequestContext context;
            String timeout;

            // A false result means the receive timed out, and it is reported with the timeout text
            // recorded by the helper.
            if (!EndReceiveRequestInternal(result, out context, out timeout))
            {
                Exception exc = WcfMQExceptionHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout, via_.OriginalString, this);
                if (trace_.EntryEnabled) { trace_.throwBlock("EndReceiveRequest(IAsyncResult)", exc); }
                throw exc;
            }
            
            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("EndReceiveRequest(IAsyncResult)", context); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return context;
        }

        public IAsyncResult BeginTryReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)", timeout, callback, state); }

            // The channel could be closed by MessageDispatcher - [Issue 3161]
            if ((this.State == CommunicationState.Closed) || (this.State == CommunicationState.Closing))
            {
                // The closed-channel shortcut completes at once with a plain AsyncResult.
                // EndReceiveRequestInternal recognises this type and returns true with a null
                // context.
                AsyncResult tmp = new AsyncResult(callback, state);
                tmp.SetCompletedAsSuccess(true, false);

                // ### End of WWT Entry Trace ### //
                if (trace_.EntryEnabled) { trace_.Exit("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)", tmp, 1); }
                // [16] - Exit trace - Method name WmqReplyChannel class (20)

                return tmp;
            }

            ThrowIfDisposedOrNotOpen();

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation del = (ar, param) =>
            {
                // ### Start of WWT Entry Trace ### //
                // [12] - Entry trace - Message ID in HEX
                // [13] - Entry trace - Message ID in DEC
                // [14] - Number of arguments
                // [15] - Method name WmqReplyChannel class (40)
                if (trace_.EntryEnabled) { trace_.Entry("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param); }
                
                RequestContext context = null;
                // Disabling the timer hands the remaining time to this delegate. The receive then
                // enforces the timeout itself and reports success, timeout or failure explicitly.
                TimeSpan delayedTimeout = ar.DisableTimer();

                try
                {
                    if (ReceiveRequestInternal(delayedTimeout, out context))
                    {
                        ar.SetCompletedAsSuccess(context, false);
                    }
                    else
                    {
                        ar.SetCompletedAsTimeout(false);
                    }
                }
                catch (Exception error)
                {
                    // ### Start of WWT Exception Trace ### //
                    // [18] - Exception Trace - Method name WmqReplyChannel class (40)
                    if (trace_.EntryEnabled) { trace_.catchBlock("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", error); }
                    ar.SetCompletedAsFailure(error, false);
                }
                // ### End of WWT Entry Trace ### //
                // [16] - Exit trace - Method name WmqReplyChannel class (20)
                if (trace_.EntryEnabled) { trace_.Exit("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)"); }
            };
            IAsyncResult retVal = asyncIOHelper_.BeginAsync(del, asyncIORunMode_, timeout, callback, state);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)", retVal, 2); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retVal;
        }

        public bool EndTryReceiveRequest(IAsyncResult result, out RequestContext context)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("EndTryReceiveRequest(IAsyncResult,out RequestContext)", result, "context : out"); }
            // Leaking out DispatchTimeoutException to indicate that a valid request isnt available
            // yet - [Issue 3162]
            String timeout;

            // A timeout gives false instead of an exception. EndReceiveRequest, by contrast,
            // throws on the same outcome.
            bool retVal = EndReceiveRequestInternal(result, out context, out timeout);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("EndTryReceiveRequest(IAsyncResult,out RequestContext)", retVal); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retVal;
        }


        public IAsyncResult BeginWaitForRequest(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("BeginWaitForRequest(TimeSpan,AsyncCallback,object)", timeout, callback, state); }

            // The channel could be closed by MessageDispatcher - [Issue 3161]
            if ((this.State == CommunicationState.Closed) || (this.State == CommunicationState.Closing))
            {
                AsyncResult tmp = new AsyncResult(callback, state);
                tmp.SetCompletedAsSuccess(true, false);

                // ### End of WWT Entry Trace ### //
                if (trace_.EntryEnabled) { trace_.Exit("BeginWaitForRequest(TimeSpan,AsyncCallback,object)", tmp, 1); }
                // [16] - Exit trace - Method name WmqReplyChannel class (20)

                return tmp;
            }

            ThrowIfDisposedOrNotOpen();

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation del = (ar, param) =>
            {
                // ### Start of WWT Entry Trace ### //
                // [12] - Entry trace - Message ID in HEX
                // [13] - Entry trace - Message ID in DEC
                // [14] - Number of arguments
                // [15] - Method name WmqReplyChannel class (40)
                if (trace_.EntryEnabled) { trace_.Entry("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param); }
                Exception error = null;

                bool isRequestPresent = false;
                RequestContext context = null;

                lock (cacheLock_)
                {
                    // The timer is disabled and the receive done under cacheLock_. This means a
                    // request cached here cannot interleave with another waiter or with
                    // ReceiveRequestInternal taking it from the cache.
                    TimeSpan delayedTimeout = ar.DisableTimer();

                    try
                    {
                        isRequestPresent = ReceiveRequestInternal(delayedTimeout, out context);
                        if (isRequestPresent)
                        {
                            // A request found while waiting is cached, not returned. The next
                            // receive hands it out first.
                            cachedRequest_ = context;
                        }
                    }
                    catch (Exception exc)
                    {
                        // ### Start of WWT Exception Trace ### //
                        // [18] - Exception Trace - Method name WmqReplyChannel class (40)
                        if (trace_.EntryEnabled) { trace_.catchBlock("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", exc); }
                        if (trace_.DebugEnabled) { trace_.Debug("Exception:" + exc, new object[] { }); }
                        error = exc;
                    }
                }

                if (error != null)
                {
                    ar.SetCompletedAsFailure(error, false);
                }
                else if (isRequestPresent)
                {
                    ar.SetCompletedAsSuccess(context, false);
                }
                else
                {
                    ar.SetCompletedAsTimeout(false);
                }
                // ### End of WWT Entry Trace ### //
                // [16] - Exit trace - Method name WmqReplyChannel class (20)
                if (trace_.EntryEnabled) { trace_.Exit("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)"); }
            };
            IAsyncResult retVal = asyncIOHelper_.BeginAsync(del, asyncIORunMode_, timeout, callback, state);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("BeginWaitForRequest(TimeSpan,AsyncCallback,object)", retVal, 2); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retVal;
        }

        public bool EndWaitForRequest(IAsyncResult result)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("EndWaitForRequest(IAsyncResult)", result); }
            String timeout;
            RequestContext context;

            // The context is discarded because a request found while waiting has already been
            // cached.
            bool retVal = EndReceiveRequestInternal(result, out context, out timeout);

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("EndWaitForRequest(IAsyncResult)", retVal); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retVal;
        }

        /// <summary>
        /// Lets other components fault the channel. OnFault then handles the Faulted event.
        /// </summary>
        public void TriggerFaultState()
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("TriggerFaultState()"); }
            Fault();

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("TriggerFaultState()"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)
        }

        /// <summary>
        ///  INTERNAL helper functions
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ReceiveRequestInternal(TimeSpan timeout, out RequestContext context)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("ReceiveRequestInternal(TimeSpan,out RequestContext)", timeout, "context : out"); }
            bool retval = false;

            // issue 3202
            // if an exception is seen when receiving messages on a transacted channel,
            // any pending transactional work is cancelled and the exception propagated up.

            bool hasException = false;
            bool errorSeenOnReceive = false;

            Message message = null;

            WmqMessageDetails details = null;

            // If local tx is enabled and have not read a message from the queue for this context,
            // promote transaction to local manager
            if ((localTxContext_ != null) && (cachedRequest_ == null))
            {
                bool userTxAlreadyActive = false;

                if (localTxContext_.Entry() && localTxContext_.PromoteScopeToManager())
                {
                    // ...Transactional work already with this context
                    userTxAlreadyActive = true;
                }

                // If Entry or PromoteScopeToManager fails, the queue is not read. The method then
                // takes the no-message path: it cancels the transaction and returns false while
                // Opened, or true while Closing or Closed.
                if (!userTxAlreadyActive)
                {
                    hasException = true;
                }
            }

            Exception receivedException = null;
            bool localTxErrorRollback = false;
            bool sessionInvalid = false;

            if (!hasException)
            {
                if (this.State == CommunicationState.Opened)
                {
                    lock (cacheLock_)
                    {
                        if (cachedRequest_ != null)
                        {
                            context = cachedRequest_;
                            // A cached request is handed out exactly once. Clearing it also lets
                            // the next call promote a fresh local transaction.
                            cachedRequest_ = null;

                            // ### Start of WWT Entry Trace ### //
                            if (trace_.EntryEnabled) { trace_.Exit("ReceiveRequestInternal(TimeSpan,out RequestContext)", true, 1); }
                            // [16] - Exit trace - Method name WmqReplyChannel class (20)

                            return true;
                        }
                    }

                    try
                    {
                        if (trace_.DebugEnabled)
                        {
                            trace_.Debug("Reply Channel waiting for msg", new object[] { });
                        }

                        message = wmqConnectionManager_.Receive(timeout, null, null, out details, out localTxErrorRollback, out errorSeenOnReceive);

                        if (trace_.DebugEnabled)
                        {
                            trace_.Debug("Reply Channel got the msg - " + message, new object[] { });
                        }
                    }
                    catch (Exception exc)
                    {
                        // ### Start of WWT Entry Trace ### //
                        // [12] - Entry trace - Message ID in HEX
                        // [13] - Entry trace - Message ID in DEC
                        // [14] - Number of arguments
                        // [15] - Method name WmqReplyChannel class (40)
                        if (trace_.EntryEnabled) { trace_.catchBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", exc, 1); }
                        // issue 3202
                        // need to record the exception that occured; we dont want to immediately
                        // propagate the exception as in the transacted case, we need to cancel any
                        // pending transactions before propagating any exceptions

                        if (trace_.DebugEnabled) { trace_.Debug("Exception in Reply Channel while getting the msg" + exc.StackTrace, new object[] { }); }
                        receivedException = exc;
                    }
                }
            }

            // issue 3202
            // check if a message is available, but the session is invalid
            // this would mean that it is safe to throw away the received message
            if ((localTxContext_ != null) && errorSeenOnReceive && !localTxContext_.WorkEnlisted())
            {
                message = null;
            }

            // issue 3202
            // check for a received message
            // note that message will be null only in case:
            // a) there was no message on the queue
            // b) an exception was seen during receive (includes faulting a channel)
            if (message == null)
            {
                context = null;

                Exception exceptionToSend = null;
                bool commitTransaction = false;

                // On a closed or closing channel, true is returned with a null context, as the
                // receive contract requires. Returning false here would look like a timeout.
                if ((this.State == CommunicationState.Closed) || (this.State == CommunicationState.Closing))
                {
                    // according to the contract, if the State is not opened, return
                    // true to indicate that the channel has been closed
                    retval = hasException = true;
                }
                else if (this.State == CommunicationState.Faulted)
                {
                    exceptionToSend = new CommunicationObjectFaultedException();
                }
                else if (receivedException != null)
                {
                    // When the receive reports that a rollback is needed, the channel is faulted
                    // and the transaction cancelled. Without that flag, the error is still thrown,
                    // but the transaction is committed first.
                    if (localTxErrorRollback)
                    {
                        // the exception requires a rollback, so the channel is faulted
                        sessionInvalid = true;
                        exceptionToSend = receivedException;
                    }
                    else
                    {
                        // exception has been seen, but no rollback is required
                        // commit the transaction
                        commitTransaction = true;
                        exceptionToSend = receivedException;
                    }
                }
                else
                {
                    retval = false;
                }

                // Fault runs before the transaction is settled and before the exception is thrown,
                // so callers already see the Faulted state when the exception reaches them.
                if (sessionInvalid)
                {
                    Fault();
                }

                // Every no-message path cancels the local transaction, except a receive error that
                // needs no rollback, which commits it.
                if (localTxContext_ != null)
                {
                    if (commitTransaction)
                    {
                        localTxContext_.Commit();
                    }
                    else
                    {
                        localTxContext_.Cancel();
                    }
                }

                if (exceptionToSend != null)
                {
                    if (trace_.DebugEnabled)
                    {
                        trace_.Debug("Exception - " + exceptionToSend, new object[] { });
                    }

                    // ### Start of WWT Entry Trace ### //
                    if (trace_.EntryEnabled) { trace_.throwBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", exceptionToSend, 1); }
                    // [16] - Exit trace - Method name WmqReplyChannel class (20)

                    throw exceptionToSend;
                }
            }
            else
            {
                // create request context
                try
                {
                    context = new WmqRequestContext(this, message, details);
                    if (localTxContext_ != null)
                    {
                        // Once a request context exists, the transaction is not completed
                        // automatically while that request is outstanding.
                        localTxContext_.SetAutoComplete(false);
                    }
                }
                catch (Exception exc)
                {
                    // ### Start of WWT Entry Trace ### //
                    // [12] - Entry trace - Message ID in HEX
                    // [13] - Entry trace - Message ID in DEC
                    // [14] - Number of arguments
                    // [15] - Method name WmqReplyChannel class (40)
                    if (trace_.EntryEnabled) { trace_.catchBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", exc, 2); }
                    // cancel pending work
                    if (localTxContext_ != null)
                    {
                        // If building the request context fails, pending transactional work is
                        // cancelled before the exception is rethrown, so no transaction is left
                        // open without a request.
                        localTxContext_.Cancel();
                    }

                    if (trace_.DebugEnabled) { trace_.Debug("ReplyChannel, Receive Request Internal, RequestContext exception - "  +  exc.StackTrace, new object[] { }); }
                    // ### End of WWT Exception Trace ### //
                    // [19] - Exit trace - Method name WmqReplyChannel class (20)

                    throw;
                }
                // Success is reported only after the context is built and auto-complete is turned
                // off.
                retval = true;
            }

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("ReceiveRequestInternal(TimeSpan,out RequestContext)", retval, 2); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retval;
        }

        private bool EndReceiveRequestInternal(IAsyncResult result, out RequestContext context, out String timeout)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("EndReceiveRequestInternal(IAsyncResult,out RequestContext,out String)", result, "context : out", "timeout : out"); }
            bool retVal = false;

            AsyncResult tmp = result as AsyncResult;

            // If the call is issued on a closed channel
            if ((tmp != null) && !(result is AsyncTimedResult))
            {
                tmp.End();
                timeout = null;
                context = null;
                retVal = true;
            }
            else
            {
                // Check if the delegate returned an exception/timeout
                Exception exc;

                Object res = asyncIOHelper_.EndAsync(result, out exc, out timeout);

                // A null timeout is passed, so only an exception is thrown here. The timeout
                // itself is reported through the return value and the timeout out-parameter.
                WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.RECEIVE, exc, null, via_.OriginalString, this);

                // If timeout occured, return.
                if (timeout != null)
                {
                    context = null;
                    retVal = false;
                }
                else
                {
                    // A null result with no timeout gives true and a null context. Any other type
                    // than RequestContext is rejected.
                    if ((res != null) && !(res is RequestContext))
                    {
                        Exception exceptionOnEndReceive = WcfMQExceptionHelper.Create((Type)null, "NULL_OBJECT_WCFCH0007", new object[] { res }, null, null, "WCF006002", "EndReceiveRequestInternal", "%C%");
                        if (trace_.EntryEnabled) { trace_.throwBlock("EndReceiveRequestInternal(IAsyncResult,out RequestContext,out String)", exceptionOnEndReceive); }
                        throw exceptionOnEndReceive;
                    }

                    context = (RequestContext)res;
                    retVal = true;
                }
            }

            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("EndReceiveRequestInternal(IAsyncResult,out RequestContext,out String)", retVal); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)

            return retVal;
        }

        /// <summary>
        /// Releases the connection manager and local transaction context. It may be called more
        /// than once, from abort, close or a failed open.
        /// </summary>
        protected void CloseInternal(bool throwExceptions, bool allowTransactionalWorkToComplete)
        {
            // ### Start of WWT Entry Trace ### //
            // [12] - Entry trace - Message ID in HEX
            // [13] - Entry trace - Message ID in DEC
            // [14] - Number of arguments
            // [15] - Method name WmqReplyChannel class (40)
            if (trace_.EntryEnabled) { trace_.Entry("CloseInternal(bool,bool)", throwExceptions, allowTransactionalWorkToComplete); }
            listener_.Faulted -= new EventHandler(OnFault);

            try
            {
                lock (thisLock_)
                {
                    // The flag is cleared before Close is called, so a second CloseInternal, from
                    // abort, a failed open or close, never closes the same connection manager
                    // twice, even if the first Close threw.
                    if (wmqConnectionManagerActive_)
                    {
                        wmqConnectionManagerActive_ = false;

                        // issue 3214, review 3208
                        // Relay flag to connection manager in case exceptions are expected.
                        wmqConnectionManager_.Close(throwExceptions);
                    }

                    // issue 3182, review 3207
                    // If we have an active local tx context, release it
                    if (localTxContext_ != null)
                    {
                        // The flag tells the context whether pending transactional work may
                        // complete or must be discarded. It is true only from the close path.
                        localTxContext_.Close(allowTransactionalWorkToComplete);
                    }

                    // Warn that a request is being discarded
                    if ((cachedRequest_ != null) && trace_.DebugEnabled)
                    {
                        trace_.Debug("Request discarded from message cache: " + cachedRequest_, new object[] { });
                    }
                }
            }
            catch (Exception exc)
            {
                // ### Start of WWT Exception Trace ### //
                // [18] - Exception Trace - Method name WmqReplyChannel class (40)
                if (trace_.EntryEnabled) { trace_.catchBlock("CloseInternal(bool,bool)", exc); }

                // Close passes throwExceptions true, so failures are wrapped in a
                // CommunicationException. Abort and a failed open pass false, so failures are only
                // traced and the teardown always finishes quietly.
                if (throwExceptions)
                {
                    Exception exceptionOnCloseInternal = WcfMQExceptionHelper.Create(typeof(CommunicationException), "CLOSE_ERROR_WCFCH0308", new object[] { via_.OriginalString }, this, exc, null);
                    // ### Start of WWT Throw Trace ### //
                    // [18] - Throw Trace - Method name WmqReplyChannel class (40)
                    if (trace_.EntryEnabled) { trace_.throwBlock("CloseInternal(bool,bool)", exceptionOnCloseInternal); }
                    // ### End of WWT Throw Trace ### //
                    // [19] - Exit trace - Method name WmqReplyChannel class (20)
                    throw exceptionOnCloseInternal;
                }
                else if (trace_.DebugEnabled)
                {
                    trace_.Debug("Exception ignored:- " + exc, new object[] { });
                }
            }
            // ### End of WWT Entry Trace ### //
            if (trace_.EntryEnabled) { trace_.Exit("CloseInternal(bool,bool)"); }
            // [16] - Exit trace - Method name WmqReplyChannel class (20)
        }
    }
}
