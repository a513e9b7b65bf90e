using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using IBM.XMS;
using IBM.XMS.WCF;
using System.ServiceModel.Dispatcher;
using System.IO;

namespace IBM.XMS.WCF
{
    // REQUEST-REPLY SERVICE
    internal class XmsReplyChannel : ChannelBase, IReplyChannel
    {
        #region Public properties
        /// <summary>
        /// Gets the Xms Connection Manager that will be used to
        /// post requests on the request-reply queue
        /// </summary>
        public IConnectionManager ConnectionManager
        {
            get { return xmsConnectionManager_; }
        }

        /// <summary>
        /// Gets the local address of the reply channel
        /// (not applicable in this case)
        /// </summary>
        public EndpointAddress LocalAddress
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the URI of the source Xms Channel Factory on the host
        /// </summary>
        public Uri Via
        {
            get
            {
                // Determine the URI that the request was received on,
                // this will be outgoing from the service.
                // The remote URI is used as the Via to pass through
                // to the request context.
                return via_;
            }
        }

        /// <summary>
        /// Gets the BufferManager of this object
        /// </summary>
        public BufferManager BufferManager
        {
            get { return bufferManager_; }
        }

        /// <summary>
        /// Gets the Encoder of this object
        /// </summary>
        public MessageEncoder Encoder
        {
            get { return encoder_; }
        }

        /// <summary>
        /// Returns the Transaction Context so that the ReceiveHandler can know
        /// whether or not the message is going to be received within a transaction
        /// or not.
        /// </summary>
        public LocalTransactionManager.TransactionContext LocalTxContext
        {
            get { return localTxContext_; }
        }
        #endregion

        #region CommunicationObject and ChannelBase members

        /// <summary>
        /// Returns the specified Property
        /// </summary>
        /// <typeparam name="T">The property to retrieve</typeparam>
        /// <returns></returns>
        public override T GetProperty<T>()
        {
            if (trace_.EntryEnabled) trace_.Entry("GetProperty<T>()");
            T retValue;

            // Only a request for IReplyChannel itself answers with this channel; every other type
            // goes to the encoder first, then to ChannelBase.
            if (typeof(T) == typeof(IReplyChannel))
            {
                retValue = (T)(object)this;
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", retValue, 1);
                return retValue;
            }

            // Mono: MessageEncoder.GetProperty is not implemented; no encoder property then.
            try { retValue = encoder_.GetProperty<T>(); } catch (NotImplementedException) { retValue = null; }
            // A non-null property from the encoder wins, so an encoder exposing a type that
            // ChannelBase also answers hides the base value.
            if (retValue != null)
            {
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", retValue, 2);
                return retValue;
            }

            // Mono: ChannelBase.GetProperty does not ask the listener; ask it here.
            retValue = base.GetProperty<T>() ?? listener_.GetProperty<T>();
            if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", retValue, 3);
            return retValue;
        }

        /// <summary>
        /// Moves the Channel Reply Channel to a faulted state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnFault(object sender, EventArgs args)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnFault(object,EventArgs)", sender, args);
            // Fault() is skipped when already faulted, because this handler is attached both to
            // this channel's own Faulted event and to the listener's, and the channel's own
            // Fault() raises it again.
            if (State != CommunicationState.Faulted)
            {
                Fault();
            }
            if (trace_.EntryEnabled) trace_.Exit("OnFault(object,EventArgs)");
        }

        /// <summary>
        /// Abort asynchronously aborts the communications stack. Immediately 
        /// transitions the channel or listener from either the Created, 
        /// Opening, Opened, Closing, or Faulted state to the Closed state. 
        /// Causes the channel or listener to throw exceptions with a 
        /// communicationException information type for any associated state, 
        /// callback methods, or resources, and empties the timer cache. 
        /// If a channel or listener needs to perform some action or acquire 
        /// exclusive access to a resource associated with an open operation, 
        /// that open operation immediately aborts.
        /// </summary>
        protected override void OnAbort()
        {
            if (trace_.EntryEnabled) trace_.Entry("OnAbort()");
            // Abort closes without throwing and without letting transactional work complete, so a
            // pending local transaction is not waited on.
            CloseInternal(false /*throwExceptions*/, false);

            Exception ex = ExceptionHelper.Create(typeof(CommunicationException),
                "CHANNEL_ABORTED_WCFCH0330", new String[] { via_.OriginalString }, trace_, null);

            // The helper is aborted after the connection is closed, so operations still pending on
            // it complete with this CommunicationException.
            asyncIOHelper_.Abort(ex);
            if (trace_.EntryEnabled) trace_.Exit("OnAbort()");
        }

        /// <summary>
        /// This method is hidden from the API because it is not supported and the
        /// override is sealed on the base class.
        /// </summary>
        /// <param name="timeout"></param>
        protected override void OnClose(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnClose(TimeSpan)", timeout);
            IAsyncResult result = OnBeginClose(timeout, null, null);
            OnEndClose(result);
            if (trace_.EntryEnabled) trace_.Exit("OnClose(TimeSpan)");
        }

        /// <summary>
        /// This method is hidden from the API because it is not supported and the
        /// override is sealed on the base class.
        /// </summary>
        /// <param name="timeout"></param>
        protected override void OnOpen(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnOpen(TimeSpan)", timeout);
            IAsyncResult result = OnBeginOpen(timeout, null, null);
            OnEndOpen(result);
            if (trace_.EntryEnabled) trace_.Exit("OnOpen(TimeSpan)");
        }
        #endregion

        #region IReplyChannel members
        /// <summary>
        /// Receive a message, block until one is available.
        /// </summary>
        /// <returns></returns>
        public RequestContext ReceiveRequest()
        {
            if (trace_.EntryEnabled) trace_.Entry("ReceiveRequest()");
            RequestContext ret = ReceiveRequest(DefaultReceiveTimeout);
            if (trace_.EntryEnabled) trace_.Exit("ReceiveRequest()", ret);
            return ret;
        }

        /// <summary>
        /// Receive a message with a TimeOut, block for the given time period until it's available.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public RequestContext ReceiveRequest(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("ReceiveRequest(TimeSpan)", timeout);
            RequestContext retVal;
            if (!TryReceiveRequest(timeout, out retVal))
            {
                ExceptionHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout.ToString(), via_.OriginalString);
            }
            if (trace_.EntryEnabled) trace_.Exit("ReceiveRequest(TimeSpan)", retVal);
            return retVal;
        }

        /// <summary>
        /// Try to Receive a message with a TimeOut, block for the given time period
        /// until it's available. If we timeout, don't throw an exception. 
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool TryReceiveRequest(TimeSpan timeout, out RequestContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("TryReceiveRequest(TimeSpan,out RequestContext)", timeout, "context : out");

            bool retVal = false;
            context = null;

            // A closed or closing channel reports success with a null context instead of throwing,
            // so the dispatcher's receive loop ends quietly rather than faulting.
            if (State == CommunicationState.Closed || State == CommunicationState.Closing)
            {
                if (trace_.EntryEnabled) trace_.Exit("TryReceiveRequest(TimeSpan,out RequestContext)", true /* Return True */, 1);
                return true;
            }

            // This check comes after the closing test on purpose: a closing channel would
            // otherwise throw here.
            ThrowIfDisposedOrNotOpen();
            ExceptionHelper.ValidateTimeout(timeout);

            // Until we have a decent means to detect when a connection has been closed then
            // we might not receive an exception that causes a shutdown when connected to a
            // dead opponent. 

            try
            {
                retVal = ReceiveRequestInternal(timeout, out context);
            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("TryReceiveRequest(TimeSpan,out RequestContext)", e);
                // Every failure from the receive is rethrown as a communication exception,
                // including CommunicationObjectFaultedException thrown for a faulted channel.
                ExceptionHelper.ThrowCommsException(OperationType.RECEIVE, e, via_.OriginalString);
            }
            if (trace_.EntryEnabled) trace_.Exit("TryReceiveRequest(TimeSpan,out RequestContext)", retVal, 2);
            return retVal;
        }

        /// <summary>
        /// This method blocks the called thread until a Message is available at
        /// the service for processing, or the timeout value has been exceeded.
        /// A request context is created and caches the message for future retrieval.
        /// This method may be called before the ReceiveRequest methods.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool WaitForRequest(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("WaitForRequest(TimeSpan)", timeout);
            RequestContext context = null;
            // cacheLock_ is held for the whole blocking receive, so a second WaitForRequest or a
            // BeginWaitForRequest operation waits until this one has filled or left the cache.
            lock (cacheLock_)
            {
                if (TryReceiveRequest(timeout, out context))
                {
                    // On a closed or closing channel the receive returns true with a null context,
                    // so the cache is set to null and true is still returned.
                    cachedRequest_ = context;
                    if (trace_.EntryEnabled) trace_.Exit("WaitForRequest(TimeSpan)", true /* Return Yes */, 1);
                    return true;
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("WaitForRequest(TimeSpan)", false /* Return No */, 2);
            return false;
        }
        #endregion

        #region Begin/End for ChannelBase (psuedo IAsyncResult but not inheriting IAsyncResult)
        /// <summary>
        /// Called to close the channel, enables other communications to proceed.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        protected override IAsyncResult OnBeginClose(TimeSpan timeout,
                              System.AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            ExceptionHelper.ValidateTimeout(timeout);

            // The connection is closed at the start of the close, with exceptions thrown and
            // transactional work allowed to complete, before the helper's close is started with
            // the timeout.
            CloseInternal(true, true);                  // Throw exceptions and give work a chance to complete

            IAsyncResult retVal = asyncIOHelper_.BeginClose(timeout, callback, state);
            if (trace_.EntryEnabled) trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", retVal);
            return retVal;
        }

        /// <summary>
        /// Called to complete the close operation.
        /// </summary>
        /// <param name="result"></param>
        protected override void OnEndClose(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndClose(IAsyncResult)", result);

            Exception exception;
            String timeout;
            // EndClose hands back a non-null timeout string when the close overran; the check
            // below turns that, or a captured exception, into a throw.
            asyncIOHelper_.EndClose(result, out exception, out timeout);
            ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.CLOSE, exception, timeout, via_.OriginalString);

            if (trace_.EntryEnabled) trace_.Exit("OnEndClose(IAsyncResult)");
        }

        /// <summary>
        /// Open the ReplyChannel asychronously.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout,
                              System.AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            ExceptionHelper.ValidateTimeout(timeout);

            // Create an AsyncIOOperation delegate to do the core configuration
            // of the MessageService.  This delegate is passed to the AsyncIOHelper
            // in the BeginAsync call then subsequent processing is deferred to the
            // AsyncIOHelper class.
            AsyncIOOperation op = delegate(AsyncTimedResult ar, object param)
            {
                if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
                bool doClose = false;
                try
                {
                    lock (thisLock_)
                    {
                        // Make a copy of the connection manager
                        IConnectionManager connManager = listener_.ConnectionManager;
                        // A null or closed listener connection is only logged; the Clone below
                        // then throws for a null manager, and the catch block fails the open and
                        // closes the channel.
                        if (connManager == null || !connManager.IsOpen)
                        {
                            FFDCHelper.WriteFFST("AsyncIOOperation[XmsInputChannel.OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)",
                                             "WCF006004", null, new object[] { connManager });
                        }
                        // Each channel works on its own clone of the listener's connection
                        // manager, so closing it does not close the listener's.
                        xmsConnectionManager_ = (IConnectionManager)connManager.Clone();
                        // This flag is set in the same lock as the assignment, so CloseInternal
                        // only closes a manager once, and only after a clone has been made.
                        xmsConnectionManagerActive_ = true;

                        // If local transactions are enabled, create a new LocalTransactionContext...
                        if (listener_.LocalTransactionManager.IsEnabled)
                        {
                            // The transaction context is bound to this channel's cloned manager,
                            // not to the listener's.
                            localTxContext_ = listener_.LocalTransactionManager.CreateContext(xmsConnectionManager_);
                        }
                    }

                    // If the user has issued an abort whilst we're trying to open the connection
                    // then the first SetCompletedAsSuccess is going to return false since we'll already
                    // be in a completed state and the abort function will have closed off the connection.
                    // When this happens we should not issue the close call - hence the extra doClose variable
                    if (ar.SetCompletedAsSuccess(null, false) == false)
                    {
                        doClose = true;
                    }
                }
                catch (Exception e)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
                    ar.SetCompletedAsFailure(e, false);
                    doClose = true;
                }
                finally
                {
                    if (doClose)
                    {
                        // Errors are swallowed here because the failure, if any, has already been
                        // recorded on the async result.
                        CloseInternal(false, false);
                    }
                }
            };
            // Opening runs on the helper's threads, in the run mode chosen in the constructor.
            IAsyncResult retVal = asyncIOHelper_.BeginAsync(op, asyncIORunMode_, timeout, callback, state);
            if (trace_.EntryEnabled) trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", retVal);
            return retVal;
        }

        /// <summary>
        /// Finish the asynchronous open operation.
        /// </summary>
        /// <param name="result"></param>
        protected override void OnEndOpen(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndOpen(IAsyncResult)", result);

            Exception exception;
            String timeout;
            asyncIOHelper_.EndAsync(result, out exception, out timeout);
            ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN, exception, timeout, via_.OriginalString);

            if (trace_.EntryEnabled) trace_.Exit("OnEndOpen(IAsyncResult)");
        }

        /// <summary>
        /// Begin an asynchronous wait for a message to be received.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginReceiveRequest(AsyncCallback callback,
                                                             object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("BeginReceiveRequest(AsyncCallback,object)", callback, state);
            IAsyncResult retVal = BeginTryReceiveRequest(DefaultReceiveTimeout, callback, state);
            if (trace_.EntryEnabled) trace_.Exit("BeginReceiveRequest(AsyncCallback,object)", retVal);
            return retVal;
        }

        /// <summary>
        /// Begin an asynchronous wait for a message to be received.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginReceiveRequest(TimeSpan timeout,
                                  AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("BeginReceiveRequest(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            IAsyncResult retVal = BeginTryReceiveRequest(timeout, callback, state);
            if (trace_.EntryEnabled) trace_.Exit("BeginReceiveRequest(TimeSpan,AsyncCallback,object)", retVal);
            return retVal;
        }

        /// <summary>
        /// Complete the asynchronous wait for a message operation.
        /// Waits for the asynchronous operation to complete or the timeout to occur
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public RequestContext EndReceiveRequest(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("EndReceiveRequest(IAsyncResult)", result);

            RequestContext retVal;
            String timeout;
            // A false result means the receive timed out, and the timeout string returned
            // alongside is used in the message of the thrown exception.
            if (EndReceiveRequestInternal(result, out retVal, out timeout) == false)
            {
                ExceptionHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout, via_.OriginalString);
            }
            if (trace_.EntryEnabled) trace_.Exit("EndReceiveRequest(IAsyncResult)", retVal);
            return retVal;
        }

        /// <summary>
        /// Try an asynchronous wait for a message to be received.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginTryReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)", timeout, callback, state);

            // A closed or closing channel returns a plain AsyncResult that has already completed;
            // EndReceiveRequestInternal tells it apart from an AsyncTimedResult and reports
            // success with a null context.
            if (State == CommunicationState.Closed || State == CommunicationState.Closing)
            {
                AsyncResult enclosed = new AsyncResult(callback, state);
                enclosed.SetCompletedAsSuccess((object)true /* Completed: initializing WCF may not do this */, false);
                IAsyncResult retVal1 = enclosed;
                if (trace_.EntryEnabled) trace_.Exit("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)", retVal1, 1);
                return retVal1;
            }

            // These checks run only for an open channel, after the closing test, so a closing
            // channel never throws here.
            ThrowIfDisposedOrNotOpen();
            ExceptionHelper.ValidateTimeout(timeout);

            // Create an AsyncIOOperation delegate to do the core configuration
            // of the MessageService.  This delegate is passed to the AsyncIOHelper
            // in the BeginAsync call then subsequent processing is deferred to the
            // AsyncIOHelper class.
            AsyncIOOperation op = delegate(AsyncTimedResult ar, object param)
            {
                if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
                RequestContext rc = null;
                // The timer is turned off and the time left is handed to the blocking receive,
                // which then enforces the timeout itself; without this the helper's timer and the
                // receive could both try to complete the result.
                System.TimeSpan remainingTime = ar.DisableTimer();

                // we need to be able to block here - otherwise we could busy-wait loop
                try
                {
                    // A false return means the receive timed out with no message; the result is
                    // marked as a timeout so that End reports false rather than throwing.
                    if (ReceiveRequestInternal(remainingTime, out rc))
                        ar.SetCompletedAsSuccess(rc, false);
                    else
                        ar.SetCompletedAsTimeout(false);
                }
                catch (System.Exception e)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
                    ar.SetCompletedAsFailure(e, false);
                }
                if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
            };
            IAsyncResult retVal = asyncIOHelper_.BeginAsync(op, asyncIORunMode_, timeout, callback, state);
            if (trace_.EntryEnabled) trace_.Exit("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)", retVal, 2);
            return retVal;
        }

        /// <summary>
        /// Complete the asynchronous try Receive operation.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool EndTryReceiveRequest(IAsyncResult result, out RequestContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("EndTryReceiveRequest(IAsyncResult,out RequestContext)", result, "context : out");
            string timeout;
            // Unlike EndReceiveRequest, a timeout here is reported as false rather than thrown.
            bool received = EndReceiveRequestInternal(result, out context, out timeout);
            if (trace_.EntryEnabled) trace_.Exit("EndTryReceiveRequest(IAsyncResult,out RequestContext)", received);
            return received;
        }

        /// <summary>
        /// Wait for a message arrive asynchronously.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginWaitForRequest(TimeSpan timeout, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("BeginWaitForRequest(TimeSpan,AsyncCallback,object)", timeout, callback, state);

            if (State == CommunicationState.Closed || State == CommunicationState.Closing)
            {
                AsyncResult enclosed = new AsyncResult(callback, state);
                enclosed.SetCompletedAsSuccess((object)true /* WaitForRequest returns a bool */, false);
                IAsyncResult retVal1 = enclosed;
                if (trace_.EntryEnabled) trace_.Exit("BeginWaitForRequest(TimeSpan,AsyncCallback,object)", retVal1, 1);
                return retVal1;
            }

            ThrowIfDisposedOrNotOpen();
            ExceptionHelper.ValidateTimeout(timeout);

            // Create an AsyncIOOperation delegate to do the core configuration
            // of the MessageService.  This delegate is passed to the AsyncIOHelper
            // in the BeginAsync call then subsequent processing is deferred to the
            // AsyncIOHelper class.
            AsyncIOOperation op = delegate(AsyncTimedResult ar, object param)
            {
                if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);

                Exception excep = null;
                bool received = false;
                RequestContext rc = null;
                // As in WaitForRequest, the cache lock is held across the blocking receive so that
                // only one waiter fills cachedRequest_ at a time.
                lock (cacheLock_)
                {
                    // The timer is disabled inside the lock, so the time spent waiting for the
                    // lock comes out of the remaining time passed to the receive.
                    System.TimeSpan remainingTime = ar.DisableTimer();

                    // we need to be able to block here - otherwise we could busy-wait loop
                    try
                    {
                        received = ReceiveRequestInternal(remainingTime, out rc);
                        if (received == true)
                        {
                            // The received context stays cached, and the next
                            // ReceiveRequestInternal hands it out without reading the queue again.
                            cachedRequest_ = rc;
                        }
                    }
                    catch (Exception e)
                    {
                        if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
                        excep = e;
                    }
                }

                // The result is completed only after the cache lock has been released, so a
                // completion callback that calls ReceiveRequest can take the lock without
                // deadlocking.
                if (excep != null)
                    ar.SetCompletedAsFailure(excep, false);
                else if (received == true)
                    ar.SetCompletedAsSuccess(rc, false);
                else
                    ar.SetCompletedAsTimeout(/* has no affect since it has been disabled */ false);
                if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
            };
            IAsyncResult retVal = asyncIOHelper_.BeginAsync(op, asyncIORunMode_, timeout, callback, state);
            if (trace_.EntryEnabled) trace_.Exit("BeginWaitForRequest(TimeSpan,AsyncCallback,object)", retVal, 2);
            return retVal;
        }

        /// <summary>
        /// Complete the asynchronous wait for a message operation.
        /// Waits for the asynchronous operation to complete or the timeout to occur
        /// This method may be called before the ReceiveRequest methods.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool EndWaitForRequest(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("EndWaitForRequest(IAsyncResult)", result);
            string timeout;
            RequestContext context;
            // Only the bool is returned; the context is also kept in cachedRequest_ for the next
            // receive.
            bool retVal = EndReceiveRequestInternal(result, out context, out timeout);
            if (trace_.EntryEnabled) trace_.Exit("EndWaitForRequest(IAsyncResult)", retVal);
            return retVal;
        }

        #endregion

        /// <summary>
        /// Forces the channel into a Faulted state in order to allow a reader to 
        /// recover following an error reported by the transaction subsystem when 
        /// it is not safe to retial the connection
        /// </summary>
        public void TriggerFaultState()
        {
            if (trace_.EntryEnabled) trace_.Entry("TriggerFaultState()");
            // Fault() raises the Faulted event, and OnFault does nothing more because the state is
            // already Faulted.
            Fault();
            if (trace_.EntryEnabled) trace_.Exit("TriggerFaultState()");
        }

        #region Private methods
        /// <summary>
        /// ReceiveRequestInternal returns a bool value to indicate whether the value has
        /// been constructed or not. This allows for WaitForRequest to block on a non
        /// zero timespan rather than propogate it up a level and Zero spin in a Try
        /// guise.
        /// This is possible because the underlying connectionmanager Receive will correctly
        /// timeout on blocking receives. However it will NOT timeout if not using a connection
        /// and TimeSpan.Zero passed to it.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ReceiveRequestInternal(TimeSpan timeout, out RequestContext context)
        {
            if (trace_.EntryEnabled) trace_.Entry("ReceiveRequestInternal(TimeSpan,out RequestContext)", timeout, "context : out");

            bool retVal = false;
            bool doRollback = false;
            System.ServiceModel.Channels.Message message = null;
            XmsMessageDetails messageDetails = null;
            Exception ex = null;
            bool exFromXMSAPI = false;
            bool exFromTransactionSubSystem = false;

            // If there is no cached message and we have local transactions enabled
            if (localTxContext_ != null && cachedRequest_ == null)
            {
                // Start a local transaction
                // If services are running within a local transaction then the localTxContext_ will be non-null and
                // there will be no cached message, since this method should only be called once per transaction, and no transaction
                // could be in progress if there is a cached message. More particularly, ReceiveRequestInternal will be being called
                // from the WaitForRequest method, which itself was invoked from the dispatcher layer, waiting for a message under a transaction.
                // This is nescessary because we must ensure that the LocalTransactionManager always knows whether or not local transactionality is
                // in force on the channel (i.e. whether or not the transaction scope should be promoted to a connection scope).

                bool enlisted = false;
                // If either the entry or the promotion fails, doRollback skips the receive and the
                // path below with a null message cancels the transaction.
                if (localTxContext_.Entry())
                {
                    // Promote the ToS to the MQ manager, since we want to be sure we're not under a CoordinationContext
                    if (localTxContext_.PromoteScopeToManager())
                    {
                        enlisted = true;
                    }
                }
                if (!enlisted)
                {
                    doRollback = true;
                }
            }

            // The receive is made only on an opened channel; in any other state the null message
            // falls into the state checks below.
            if (!doRollback && State == CommunicationState.Opened)
            {
                // The cached request is taken and cleared inside the lock, so it is handed to
                // exactly one caller.
                lock (cacheLock_)
                {
                    if (cachedRequest_ != null)
                    {
                        context = cachedRequest_;
                        cachedRequest_ = null;
                        if (trace_.EntryEnabled) trace_.Exit("ReceiveRequestInternal(TimeSpan,out RequestContext)", true /* Return True */, 1);
                        return true;
                    }
                }

                try
                {
                    // Receive a message on a Connection Manager with a default TimeSpan...
                    // NOTE: The connecion usage setting in the transaction attribute has no effect on this method
                    // since the passed XmsTransaction is null. As a result, we will only connect-and-close, or
                    // use a previously transactionally-enlisted connection...
                    message = xmsConnectionManager_.Receive(timeout, null, out messageDetails, out exFromXMSAPI, out exFromTransactionSubSystem);
                }
                catch (Exception e)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", e, 1);
                    ex = e;
                }
            }

            // If the transaction subsystem raised an error and no work has been enlisted, any
            // message returned is dropped, so it is not processed outside the transaction.
            if ((localTxContext_ != null) && exFromTransactionSubSystem && !localTxContext_.WorkEnlisted())
            {
                message = null;
            }

            if (message == null)
            {
                context = null;
                Exception throwable = null;
                bool doFault = false;
                bool doCancel = false;
                // The order matters: a closed or closing channel wins over any error and reports
                // true with no context, so the dispatcher stops without seeing an exception.
                if (State == CommunicationState.Closed || State == CommunicationState.Closing)
                {
                    retVal = true;
                }
                else if (State == CommunicationState.Faulted)
                {
                    throwable = new CommunicationObjectFaultedException();
                }
                else if (ex == null)
                {
                    // No message and no exception on an opened channel means the timeout elapsed,
                    // and false is returned.
                    retVal = false;
                }
                else if (exFromXMSAPI != true)
                {
                    doCancel = true;
                    throwable = ex;
                }
                else
                {
                    doFault = true;
                    throwable = ex;
                }
                if (doFault)
                {
                    Fault();
                }
                // With no message, the transaction is committed only for a non-XMS error; every
                // other case, including a timeout and a failed enlist, cancels it.
                if (localTxContext_ != null)
                {
                    if (doCancel)
                    {
                        localTxContext_.Commit();
                    }
                    else
                    {
                        localTxContext_.Cancel();
                    }
                }
                if (throwable != null)
                {
                    if (trace_.EntryEnabled) trace_.throwBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", throwable, 1);
                    throw throwable;
                }
            }
            else
            {
                // create the pending context which will
                // hold onto the message before being passed
                // to the chain.
                try
                {
                    context = new XmsRequestContext(this, message, messageDetails);
                    if (localTxContext_ != null)
                    {
                        // Disable auto-complete if running under a transaction.
                        // NOTE: This will need to change if we add support for
                        // spanning a local transaction across a one-way request context.
                        localTxContext_.SetAutoComplete(false);
                    }

                }
                catch (Exception e)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", e, 2);
                    // If the request context cannot be created then
                    // the transaction should be cancelled.
                    if (localTxContext_ != null)
                    {
                        // If the context cannot be built, the transaction is cancelled so that the
                        // received message is not consumed without processing.
                        localTxContext_.Cancel();
                    }
                    throw;
                }
                retVal = true;
            }
            if (trace_.EntryEnabled) trace_.Exit("ReceiveRequestInternal(TimeSpan,out RequestContext)", retVal, 2);
            return retVal;
        }

        private bool EndReceiveRequestInternal(IAsyncResult result, out RequestContext context, out string timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("EndReceiveRequestInternal(IAsyncResult,out RequestContext,out String)", result, "context : out", "timeout : out");
            bool retVal = false;

            // A plain AsyncResult, not an AsyncTimedResult, comes only from the Begin methods on a
            // closed or closing channel, and always counts as success with a null context.
            if ((result is AsyncTimedResult) == false && result is AsyncResult)
            {
                ((AsyncResult)result).End();
                timeout = null;
                context = null;
                retVal = true;
            }
            else
            {
                Exception exception;
                object workDone = asyncIOHelper_.EndAsync(result, out exception, out timeout);
                // Null is passed in place of the timeout so that a timeout is returned to the
                // caller as false instead of being thrown here.
                ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.RECEIVE, exception, null, via_.OriginalString);

                if (timeout != null)
                {
                    // We've hit the ReceiveTimeout without successfully receiving a message.
                    context = null;
                    retVal = false;
                }
                else
                {
                    // A non-context result is only logged; the cast that follows then throws
                    // InvalidCastException.
                    if (workDone != null && !(workDone is System.ServiceModel.Channels.RequestContext))
                    {
                        // Somethings gone wrong here
                        FFDCHelper.WriteFFST("XmsReplyChannel.EndReceiveRequestInternal",
                                             "WCF006002", this, new object[] { workDone });
                    }
                    // workDone can also be null, which gives a null context with a true result.
                    context = (System.ServiceModel.Channels.RequestContext)workDone;
                    retVal = true;
                }
            }

            if (trace_.DebugEnabled)
            {
                trace_.Debug("Return context?: ", (context == null) ? "no" : "yes");
                trace_.Debug("Return timeout: ", timeout);
            }
            if (trace_.EntryEnabled) trace_.Exit("EndReceiveRequestInternal(IAsyncResult,out RequestContext,out String)", retVal);
            return retVal;
        }

        /// <summary>
        /// Close any internal allocated resources
        /// </summary>
        /// <param name="throwExceptions"></param>
        protected void CloseInternal(bool throwExceptions, bool allowTransactionalWorkToComplete)
        {
            if (trace_.EntryEnabled) trace_.Entry("CloseInternal(bool,bool)", throwExceptions, allowTransactionalWorkToComplete);
            listener_.Faulted -= new EventHandler(OnFault);
            try
            {
                lock (thisLock_)
                {
                    // Close connection manager.
                    if (xmsConnectionManagerActive_)
                    {
                        xmsConnectionManagerActive_ = false;
                        xmsConnectionManager_.Close(throwExceptions);
                    }

                    if (localTxContext_ != null)
                    {
                        // The flag decides whether in-flight transactional work may finish: true
                        // from Close, false from Abort and from a failed open.
                        localTxContext_.Close(allowTransactionalWorkToComplete);
                    }

                    // Discard any messages that have been cached for subsequent
                    // retrieval from context.GetRequest() method.
                    if (cachedRequest_ != null)
                    {
                        if (trace_.DebugEnabled) trace_.Debug("Request discarded from message cache: ", cachedRequest_);
                    }
                }
            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("CloseInternal(bool,bool)", e);
                // If we fail to close then attempt to report the
                // reason back through an exception only if we have been
                // requested to throw exceptions
                if (throwExceptions == true)
                {
                    Exception exceptionToThrow = ExceptionHelper.Create(typeof(CommunicationException),
                        "CLOSE_ERROR_WCFCH0308", new Object[] { via_.OriginalString }, trace_, null, e, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("CloseInternal(bool,bool)", exceptionToThrow);
                    throw exceptionToThrow;
                }
                else
                {
                    if (trace_.DebugEnabled) trace_.Debug("Exception ignored", e);
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("CloseInternal(bool,bool)");
        }
        #endregion

        #region Fields and constructor

        /// <summary>
        /// Traceing helper for this new designed class.
        /// </summary>
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsReplyChannel));

        private MessageEncoder encoder_;
        private BufferManager bufferManager_;
        private XmsChannelListener<IReplyChannel> listener_;
        private RequestContext cachedRequest_;
        private AsyncIOHelper asyncIOHelper_;
        private AsyncIOHelper.RunMode asyncIORunMode_;
        private IConnectionManager xmsConnectionManager_;
        private bool xmsConnectionManagerActive_;
        private object cacheLock_;
        private object thisLock_;
        private LocalTransactionManager.TransactionContext localTxContext_;
        private System.Uri via_;

        /// <summary>
        /// Create a XmsReplyChannel
        /// </summary>
        /// <param name="listener"></param>
        internal XmsReplyChannel(ChannelManagerBase listener)
            : base(listener)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsReplyChannel(ChannelManagerBase)", listener);
            if (listener == null)
            {
                // do logging stuff to let people know the listener can't be Null
                FFDCHelper.WriteFFST("XmsReplyChannel.constructor", "WCF006001", this, new object[] { listener });
            }
            // The cast is to XmsChannelListener<IReplyChannel>; a null listener is only logged
            // above and then fails on the first access below.
            listener_ = (XmsChannelListener<IReplyChannel>)(object)listener;

            via_ = listener_.Uri;
            encoder_ = listener_.MessageEncoderFactory.Encoder;
            bufferManager_ = listener_.BufferManager;

            // The async helper is opened here, not in OnOpen, so Begin calls and Abort have a live
            // helper for the whole life of the channel.
            asyncIOHelper_ = new AsyncIOHelper(0);
            asyncIOHelper_.Open();
            xmsConnectionManagerActive_ = false;
            thisLock_ = new Object();
            cacheLock_ = new Object();

            // Missing values are only logged; a null via_ will later fail wherever
            // via_.OriginalString is used.
            if (via_ == null || bufferManager_ == null || encoder_ == null)
            {
                FFDCHelper.WriteFFST("XmsReplyChannel.constructor", "WCF006003", this,
                                     new object[] { via_, bufferManager_, encoder_ });
            }

            // With local transactions the operations run in turn on the helper's one worker thread;
            // otherwise concurrently on pool threads.
            asyncIORunMode_ = listener_.LocalTransactionManager.IsEnabled ? AsyncIOHelper.RunMode.Sequential
                 : AsyncIOHelper.RunMode.Concurrent;

            Faulted += new EventHandler(OnFault);
            // Subscribing to the listener's Faulted event makes a listener fault also fault this
            // channel.
            listener_.Faulted += new EventHandler(OnFault);
            if (trace_.EntryEnabled) trace_.Exit("<init>XmsReplyChannel(ChannelManagerBase)");
        }
        #endregion
    }
}
