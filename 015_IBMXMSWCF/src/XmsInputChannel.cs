/*
 * Provides a WCF input channel that receives messages for a "jms" URI through a clone of its
 * listener's connection manager. Opening runs as an operation on an AsyncIOHelper: it clones the
 * connection manager and, when local transactions are enabled, creates a transaction context for
 * it. Every synchronous and asynchronous receive, and both forms of wait-for-message, end up in
 * ReceiveInternal. That method first hands out any message parked in cachedMessage_ by a wait, and
 * otherwise asks the connection manager for one; when none comes back it sorts out whether the
 * channel closed, faulted, timed out or hit an error, and commits or cancels the local
 * transaction. CloseInternal releases the clone and the transaction context under thisLock_, and
 * is called by close, abort and a failed open.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IBM.XMS.WCF {
    /// <summary>
    /// An implementation of <see cref="IInputChannel"/> that allows messages to be received from JMS message queues and topics.
    /// </summary>
    public class XmsInputChannel : ChannelBase, IInputChannel {

        /// <summary>
        /// The singleton trace helper instance for this class.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsInputChannel));

        /// <summary>
        /// Encoder taken from the listener's encoder factory; GetProperty asks it for properties
        /// before falling back to the base class.
        /// </summary>
        private MessageEncoder encoder_;
        private BufferManager bufferManager_;
        /// <summary>
        /// Clone of the listener's connection manager made during open; all receives for this
        /// channel go through it, and CloseInternal closes it.
        /// </summary>
        private IConnectionManager xmsConnectionManager_;
        /// <summary>
        /// Set when the clone is made and cleared before it is closed, so CloseInternal closes it
        /// at most once even though close, abort and a failed open can all call it.
        /// </summary>
        private bool xmsConnectionManagerActive_;
        private AsyncIOHelper asyncIOHelper_;
        /// <summary>
        /// Run mode passed to every BeginAsync call on asyncIOHelper_, fixed in the constructor.
        /// </summary>
        private AsyncIOHelper.RunMode asyncIORunMode_;
        private XmsChannelListener<IInputChannel> listener_;
        /// <summary>
        /// At most one message stored by WaitForMessage or BeginWaitForMessage; the next
        /// ReceiveInternal returns it and sets this back to null without calling the connection
        /// manager.
        /// </summary>
        private Message cachedMessage_;
        /// <summary>
        /// Guards cachedMessage_; the wait methods hold it across the whole receive so that storing
        /// the message and taking it are not interleaved with another wait.
        /// </summary>
        private Object cacheLock_;
        /// <summary>
        /// Guards creation of the connection manager clone and transaction context during open, and
        /// their release in CloseInternal.
        /// </summary>
        private Object thisLock_;
        /// <summary>
        /// Stays null unless the listener's local transaction manager was enabled when the channel
        /// opened; every transactional step in ReceiveInternal and CloseInternal is skipped while
        /// it is null.
        /// </summary>
        private LocalTransactionManager.TransactionContext localTxContext_;
        /// <summary>
        /// URI from the listener; its OriginalString is placed in the exceptions this channel
        /// raises.
        /// </summary>
        private Uri via_;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="listener">The calling channel listener. This is used to access objects for listening for and receiving messages.
        /// The parameter type is stated as ChannelManagerBase so that the method signature matches what the new transport channel factory requires.
        /// </param>
        internal XmsInputChannel(ChannelManagerBase listener) : base(listener) {
            if (trace_.EntryEnabled) {
                trace_.Entry("<init>XmsInputChannel(ChannelManagerBase)", listener);
            }

            // A null listener only records a diagnostic here; nothing in this block throws.
            if (listener == null) {
                FFDCHelper.WriteFFST("XmsInputChannel.constructor", "WCF004001", this, listener);
            }

            // The cast requires the listener to be an XmsChannelListener<IInputChannel>; any other
            // ChannelManagerBase raises InvalidCastException.
            listener_ = (XmsChannelListener<IInputChannel>)listener;
            via_ = listener_.Uri;
            encoder_ = listener_.MessageEncoderFactory.Encoder;
            bufferManager_ = listener_.BufferManager;
            xmsConnectionManagerActive_ = false;
            thisLock_ = new Object();
            cacheLock_ = new Object();

            // Records a diagnostic if the listener supplied no URI, buffer manager or encoder.
            if (via_ == null || bufferManager_ == null || encoder_ == null) {
                FFDCHelper.WriteFFST("XmsInputChannel.constructor", "WCF004003", this, via_, bufferManager_, encoder_);
            }

            // The scheme check ignores case, so "JMS" and "jms" are both accepted; any other
            // scheme throws an ArgumentException naming the scheme.
            if (!String.Equals(via_.Scheme, "jms", StringComparison.InvariantCultureIgnoreCase)) {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_SCHEME_WCFCH0301", new object[] { via_.Scheme },
                    trace_, this, null, null);
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("<init>XmsInputChannel(ChannelManagerBase)", e);
                }
                throw e;
            }

            // The helper is opened here, before the channel itself is opened, because OnBeginOpen
            // queues its work on it.
            asyncIOHelper_ = new AsyncIOHelper(0);
            asyncIOHelper_.Open();
            // When local transactions are enabled, opening and receiving run in turn on the helper's
            // one worker thread. Otherwise they run concurrently on pool threads. This mode is fixed
            // for the life of the channel.
            asyncIORunMode_ = (listener_.LocalTransactionManager.IsEnabled) ? AsyncIOHelper.RunMode.Sequential : AsyncIOHelper.RunMode.Concurrent;

            // Hook the Faulted events from this channel and its listener,
            // in case the channel is faulted for any reason.
            this.Faulted += new EventHandler(OnFault);
            // CloseInternal removes this listener handler again; the handler on this channel's own
            // Faulted event stays attached.
            listener_.Faulted += new EventHandler(OnFault);

            if (trace_.EntryEnabled) {
                trace_.Exit("<init>XmsInputChannel(ChannelManagerBase)");
            }
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#LocalAddress
         */
        public EndpointAddress LocalAddress {
            get {
                // The channel exposes no local address.
                return null;
            }
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IChannel#GetProperty()
         */
        public override T GetProperty<T>() {
            if (trace_.EntryEnabled) {
                trace_.Entry("GetProperty<T>()");
            }

            // A request for IInputChannel returns the channel itself; anything else is looked up
            // on the encoder and, if the encoder returns null, on the base class.
            if (typeof(T) == typeof(IInputChannel)) {
                T me = (T)(Object)this;
                if (trace_.EntryEnabled) {
                    trace_.Exit("GetProperty<T>()", me, 1);
                }
                return me;
            }

            T enc = encoder_.GetProperty<T>();
            if (enc != null) {
                if (trace_.EntryEnabled) {
                    trace_.Exit("GetProperty<T>()", enc, 2);
                }
                return enc;
            } else {
                T baseProp = base.GetProperty<T>();
                if (trace_.EntryEnabled) {
                    trace_.Exit("GetProperty<T>()", baseProp, 3);
                }
                return baseProp;
            }
        }

        /// <summary>
        /// Handles any fault events in the channel or its listener.
        /// </summary>
        /// <param name="sender">The sender of the raised event.</param>
        /// <param name="args">Particular arguments of the raised event.</param>
        private void OnFault(Object sender, EventArgs args) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnFault(object,EventArgs)", sender, args);
            }

            // The state check matters because OnFault is also attached to this channel's own
            // Faulted event; without it, faulting the channel would call Fault again on an already
            // faulted channel.
            if (State != CommunicationState.Faulted) {
                Fault();
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("OnFault(object,EventArgs)");
            }

        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.CommunicationObject#OnAbort()
         */
        protected override void OnAbort() {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnAbort()");
            }

            // Closes without throwing and without letting enlisted transactional work complete,
            // since an abort must not fail.
            CloseInternal(false, false);

            Exception e = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException),
                "CHANNEL_ABORTED_WCFCH0330", new object[] { via_.OriginalString }, trace_, null);
            // Passes the helper an aborted exception that names the URI.
            asyncIOHelper_.Abort(e);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnAbort()");
            }
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.CommunicationObject#OnClose(TimeSpan)
         */
        protected override void OnClose(TimeSpan timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnClose(TimeSpan)", timeout);
            }

            // A synchronous close runs the asynchronous pair and waits on its result, so both
            // paths share the same close logic.
            IAsyncResult result = OnBeginClose(timeout, null, null);
            OnEndClose(result);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnClose(TimeSpan)");
            }
        }

        /* (non-Javadoc)
		 * @see System.ServiceModel.Channels.CommunicationObject#OnOpen(TimeSpan)
		 */
        protected override void OnOpen(TimeSpan timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnOpen(TimeSpan)", timeout);
            }

            // A synchronous open likewise runs OnBeginOpen and OnEndOpen, so the open work runs
            // through asyncIOHelper_ with the channel's run mode.
            IAsyncResult result = OnBeginOpen(timeout, null, null);
            OnEndOpen(result);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnOpen(TimeSpan)");
            }
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#Receive()
         */
        public Message Receive() {
            if (trace_.EntryEnabled) {
                trace_.Entry("Receive()");
            }

            // Uses the channel's DefaultReceiveTimeout.
            Message msg = Receive(DefaultReceiveTimeout);

            if (trace_.EntryEnabled) {
                trace_.Exit("Receive()", msg);
            }

            return msg;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#Receive(TimeSpan)
         */
        public Message Receive(TimeSpan timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("Receive(TimeSpan)", timeout);
            }

            Message msg;

            // A false result from TryReceive becomes a timeout exception. When the channel is
            // closing or closed, TryReceive returns true with a null message, so this method
            // returns null instead of throwing.
            if (!TryReceive(timeout, out msg)) {
                ExceptionHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout.ToString(), via_.OriginalString);
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("Receive(TimeSpan)", msg);
            }

            return msg;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#TryReceive(TimeSpan,System.ServiceModel.Channels.Message)
         */
        public bool TryReceive(TimeSpan timeout, out Message message) {
            if (trace_.EntryEnabled) {
                trace_.Entry("TryReceive(TimeSpan,out Message)", timeout, "message : out");
            }

            message = null;

            // A closing or closed channel reports success with a null message instead of an error,
            // and makes no receive call.
            if (State == CommunicationState.Closed || State == CommunicationState.Closing) {
                if (trace_.EntryEnabled) {
                    trace_.Exit("TryReceive(TimeSpan,out Message)", true, 1);
                }
                return true;
            }

            // Throws when the channel is disposed or not yet open; the timeout is then checked by
            // ExceptionHelper before any receive starts.
            ThrowIfDisposedOrNotOpen();
            ExceptionHelper.ValidateTimeout(timeout);

            bool ok = false;
            try {
                ok = ReceiveInternal(timeout, out message);
            } catch (Exception e) {
                if (trace_.EntryEnabled) {
                    trace_.catchBlock("TryReceive(TimeSpan,out Message)", e);
                }
                // Any exception from ReceiveInternal, including the faulted-channel exception, is
                // passed to ThrowCommsException together with the URI.
                ExceptionHelper.ThrowCommsException(OperationType.RECEIVE, e, via_.OriginalString);
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("TryReceive(TimeSpan,out Message)", ok, 2);
            }

            return ok;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#WaitForMessage(TimeSpan)
         */
        public bool WaitForMessage(TimeSpan timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("WaitForMessage(TimeSpan)", timeout);
            }

            // Uses the existing receive mechanism but keeps the received message in the cache.
            Message msg = null;
            // The lock is held across the receive; ReceiveInternal takes the same lock again,
            // which is allowed because Monitor locks are re-entrant on one thread.
            lock(cacheLock_) {
                if (TryReceive(timeout, out msg)) {
                    // The message is stored rather than returned, so the next receive returns it
                    // without a network call. If a message was already cached, ReceiveInternal
                    // hands that one back and it is simply stored again; if the channel is closed,
                    // null is stored and true is still returned.
                    cachedMessage_ = msg;

                    if (trace_.EntryEnabled) {
                        trace_.Exit("WaitForMessage(TimeSpan)", true, 1);
                    }

                    return true;
                }
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("WaitForMessage(TimeSpan)", false, 2);
            }

            return false;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.CommunicationObject#OnBeginClose(TimeSpan,AsyncCallback,Object)
         */
        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, Object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            }

            // CloseInternal runs synchronously before the helper's close; with both flags true, a
            // failure there surfaces as a CommunicationException and enlisted transactional work
            // may complete.
            ExceptionHelper.ValidateTimeout(timeout);
            CloseInternal(true, true);

            IAsyncResult result = asyncIOHelper_.BeginClose(timeout, callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", result);
            }

            return result;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.CommunicationObject#OnEndClose(IAsyncResult)
         */
        protected override void OnEndClose(IAsyncResult result) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnEndClose(IAsyncResult)", result);
            }

            Exception opex;
            String timeout;
            // The helper reports an exception and a timeout description separately;
            // CheckAsyncOpExceptionAndTimeout turns either one into a thrown exception for a CLOSE
            // operation.
            asyncIOHelper_.EndClose(result, out opex, out timeout);
            ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.CLOSE, opex, timeout, via_.OriginalString);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnEndClose(IAsyncResult)");
            }
        }

        /* (nonJavadoc)
         * @see System.ServiceModel.Channels.CommunicationObject#OnBeginOpen(TimeSpan,AsyncCallback,Object)
         */
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, Object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            }

            ExceptionHelper.ValidateTimeout(timeout);

            // This operation runs on asyncIOHelper_ in the channel's run mode, so it is not on the
            // caller's thread.
            AsyncIOOperation op = delegate(AsyncTimedResult ar, Object param) {
                if (trace_.EntryEnabled) {
                    trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
                }

                bool closeChan = false;
                try {
                    lock (thisLock_) {
                        IConnectionManager cm = listener_.ConnectionManager;
                        // A missing or closed listener connection manager only records a
                        // diagnostic; the Clone call below then runs on it as it is.
                        if (cm == null || !cm.IsOpen) {
                            FFDCHelper.WriteFFST("AsyncIOOperation[XmsInputChannel.OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", 
                                "WCF004004", null, cm);
                        }

                        // The channel keeps and later closes only the clone returned by Clone, not
                        // the listener's connection manager.
                        xmsConnectionManager_ = (IConnectionManager)cm.Clone();
                        // Set under thisLock_ together with the clone, so CloseInternal sees
                        // either both or neither.
                        xmsConnectionManagerActive_ = true;

                        // The transaction context is bound to this channel's clone.
                        if (listener_.LocalTransactionManager.IsEnabled) {
                            localTxContext_ = listener_.LocalTransactionManager.CreateContext(xmsConnectionManager_);
                        }
                    }

                    // If the helper does not accept the success result (a false return), the
                    // channel is closed again in the finally block so the clone is not left open.
                    if (!ar.SetCompletedAsSuccess(null, false)) {
                        closeChan = true;
                    }

                } catch (Exception e) {
                    if (trace_.EntryEnabled) {
                        trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
                    }

                    // The exception is recorded on the result; OnEndOpen then throws it through
                    // CheckAsyncOpExceptionAndTimeout.
                    ar.SetCompletedAsFailure(e, false);
                    closeChan = true;
                } finally {
                    if (closeChan) {
                        // Cleanup after a failed open never throws and does not let transactional
                        // work complete, so the original failure is the one reported.
                        CloseInternal(false, false);
                    }
                }
            };

            IAsyncResult result = asyncIOHelper_.BeginAsync(op, asyncIORunMode_, timeout, callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", result);
            }

            return result;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.CommunicationObject#OnEndOpen(IAsyncResult)
         */
        protected override void OnEndOpen(IAsyncResult result) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnEndOpen(IAsyncResult)", result);
            }

            Exception opex;
            String timeout;
            // The same exception and timeout handling as close, but reported as an OPEN operation.
            asyncIOHelper_.EndAsync(result, out opex, out timeout);
            ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN, opex, timeout, via_.OriginalString);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnEndOpen(IAsyncResult)");
            }
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#BeginReceive(AsyncCallback,Object)
         */
        public IAsyncResult BeginReceive(AsyncCallback callback, Object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("BeginReceive(AsyncCallback,object)", callback, state);
            }

            // Uses the channel's DefaultReceiveTimeout.
            IAsyncResult result = BeginReceive(DefaultReceiveTimeout, callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("BeginReceive(AsyncCallback,object)", result);
            }

            return result;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#BeginReceive(TimeSpan,AsyncCallback,Object)
         */
        public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, Object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("BeginReceive(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            }

            // BeginReceive and BeginTryReceive start the same operation; only EndReceive turns a
            // timeout into an exception.
            IAsyncResult result = BeginTryReceive(timeout, callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("BeginReceive(TimeSpan,AsyncCallback,object)", result);
            }

            return result;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#EndReceive(IAsyncResult)
         */
        public Message EndReceive(IAsyncResult result) {
            if (trace_.EntryEnabled) {
                trace_.Entry("EndReceive(IAsyncResult)", result);
            }

            Message message;
            String timeout;
            // EndReceiveInternal returns false only on timeout; here that becomes a timeout
            // exception carrying the helper's timeout text.
            if (!EndReceiveInternal(result, out message, out timeout)) {
                ExceptionHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout, via_.OriginalString);
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("EndReceive(IAsyncResult)", message);
            }

            return message;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#BeginTryReceive(TimeSpan,AsyncCallback,Object)
         */
        public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, Object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("BeginTryReceive(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            }

            // For a closing or closed channel no work is queued. A plain AsyncResult already
            // completed with true is returned, and EndReceiveInternal recognises it and yields
            // true with a null message.
            if (State == CommunicationState.Closed || State == CommunicationState.Closing) {
                AsyncResult tmpResult = new AsyncResult(callback, state);
                tmpResult.SetCompletedAsSuccess(true, false);

                IAsyncResult result1 = tmpResult;

                if (trace_.EntryEnabled) {
                    trace_.Exit("BeginTryReceive(TimeSpan,AsyncCallback,object)", result1, 1);
                }

                return result1;
            }

            // These checks throw on the caller's thread, before any work is queued.
            ThrowIfDisposedOrNotOpen();
            ExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation op = delegate(AsyncTimedResult ar, Object param) {
                if (trace_.EntryEnabled) {
                    trace_.Entry("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
                }

                Message msg = null;
                // The helper's timer is stopped and the time it returns becomes the receive
                // timeout, so from here on the connection manager's receive, not the timer, bounds
                // the wait.
                TimeSpan timeoutLeft = ar.DisableTimer();

                try {
                    // Each outcome is recorded on the timed result: success carries the message
                    // (null if the channel closed meanwhile), timeout carries no value, and an
                    // exception is stored for the End call.
                    if (ReceiveInternal(timeoutLeft, out msg)) {
                        ar.SetCompletedAsSuccess(msg, false);
                    } else {
                        ar.SetCompletedAsTimeout(false);
                    }
                } catch (Exception e) {
                    if (trace_.EntryEnabled) {
                        trace_.catchBlock("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
                    }
                    ar.SetCompletedAsFailure(e, false);
                }

                if (trace_.EntryEnabled) {
                    trace_.Exit("AsyncIOOperation[BeginTryReceive(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }
            };

            IAsyncResult result = asyncIOHelper_.BeginAsync(op, asyncIORunMode_, timeout, callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("BeginTryReceive(TimeSpan,AsyncCallback,object)", result, 2);
            }

            return result;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#EndTryReceive(IAsyncResult,Message)
         */
        public bool EndTryReceive(IAsyncResult result, out Message message) {
            if (trace_.EntryEnabled) {
                trace_.Entry("EndTryReceive(IAsyncResult,out Message)", result, "message : out");
            }

            String timeout;
            // A timeout gives false and a null message here, not an exception; errors are still
            // thrown by EndReceiveInternal.
            bool ok = EndReceiveInternal(result, out message, out timeout);

            if (trace_.EntryEnabled) {
                trace_.Exit("EndTryReceive(IAsyncResult,out Message)", ok);
            }

            return ok;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#BeginWaitForMessage(TimeSpan,AsyncCallback,Object)
         */
        public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, Object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("BeginWaitForMessage(TimeSpan,AsyncCallback,object)", timeout, callback, state);
            }

            // Same early completion as BeginTryReceive for a closing or closed channel.
            if (State == CommunicationState.Closed || State == CommunicationState.Closing) {
                AsyncResult tmpResult = new AsyncResult(callback, state);
                tmpResult.SetCompletedAsSuccess(true, false);

                IAsyncResult result1 = tmpResult;

                if (trace_.EntryEnabled) {
                    trace_.Exit("BeginWaitForMessage(TimeSpan,AsyncCallback,object)", result1, 1);
                }

                return result1;
            }

            ThrowIfDisposedOrNotOpen();
            ExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation op = delegate(AsyncTimedResult ar, Object param) {
                if (trace_.EntryEnabled) {
                    trace_.Entry("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ar, param);
                }

                Exception e = null;
                bool found = false;
                Message msg = null;
                // cacheLock_ is held across the timer stop and the receive, mirroring
                // WaitForMessage, so the received message is stored before another wait can run.
                lock(cacheLock_) {
                    TimeSpan timeoutLeft = ar.DisableTimer();

                    try {
                        found = ReceiveInternal(timeoutLeft, out msg);
                        if (found) {
                            // Kept in the cache so that the next receive hands it out;
                            // EndWaitForMessage only reports whether one arrived.
                            cachedMessage_ = msg;
                        }
                    } catch (Exception ex) {
                        if (trace_.EntryEnabled) {
                            trace_.catchBlock("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ex);
                        }
                        e = ex;
                    }
                }

                // The result is completed only after cacheLock_ has been released, with exactly
                // one of failure, success or timeout.
                if (e != null) {
                    ar.SetCompletedAsFailure(e, false);
                } else if (found) {
                    ar.SetCompletedAsSuccess(msg, false);
                } else {
                    ar.SetCompletedAsTimeout(false);
                }

                if (trace_.EntryEnabled) {
                    trace_.Exit("AsyncIOOperation[BeginWaitForMessage(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }
            };

            IAsyncResult result = asyncIOHelper_.BeginAsync(op, asyncIORunMode_, timeout, callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("BeginWaitForMessage(TimeSpan,AsyncCallback,object)", result, 2);
            }

            return result;
        }

        /* (non-Javadoc)
         * @see System.ServiceModel.Channels.IInputChannel#EndWaitForMessage(IAsyncResult)
         */
        public bool EndWaitForMessage(IAsyncResult result) {
            if (trace_.EntryEnabled) {
                trace_.Entry("EndWaitForMessage(IAsyncResult)", result);
            }

            String timeout;
            Message msg;
            // The message returned through the result is discarded; it stays in cachedMessage_ for
            // the next receive.
            bool ok = EndReceiveInternal(result, out msg, out timeout);

            if (trace_.EntryEnabled) {
                trace_.Exit("EndWaitForMessage(IAsyncResult)", ok);
            }

            return ok;
        }

        /// <summary>
        /// Receives a message from the JMS provider until the specified timeout has expired.
        /// Before performing the receive it checks if a message is already in the cache,
        /// if so, then no network call is made.
        /// </summary>
        /// <param name="timeout">The amount of time to wait for a message.</param>
        /// <param name="message">After the method returns, set to the received message if the message was received successfully,
        /// otherwise set to null.</param>
        /// <returns>True if the read operation did not timeout, false if it timed out or if the
        /// channel's state was not Opened or if a transaction is running, but not ready to be committed.</returns>
        private bool ReceiveInternal(TimeSpan timeout, out Message message) {
            if (trace_.EntryEnabled) {
                trace_.Entry("ReceiveInternal(TimeSpan,out Message)", timeout, "message : out");
            }

            bool ok = true;
            bool txNotReady = false;
            message = null;

            // With local transactions and an empty cache, a receive may start only if Entry() and
            // then PromoteScopeToManager() both return true. Otherwise no receive is made, message
            // stays null, and the code below reports a timeout and cancels the context.
            if (localTxContext_ != null && cachedMessage_==null) {
                bool isNewTx = false;
                if (localTxContext_.Entry() && localTxContext_.PromoteScopeToManager()) {
                    isNewTx = true;
                }

                if (!isNewTx) {
                    //no new tx, and nothing in cache
                    txNotReady = true;
                }
            }

            Exception e = null;
            bool faultChannel = false;
            bool commitTx = false;

            // check if the listener has any cached messages
            if (!txNotReady && State == CommunicationState.Opened) {
                lock(cacheLock_) { 
                    if (cachedMessage_ != null) {
                        message = cachedMessage_;
                        cachedMessage_ = null;

                        if (trace_.EntryEnabled) {
                            trace_.Exit("ReceiveInternal(TimeSpan,out Message)", true, 1);
                        }

                        return true;
                    }
                }

                XmsMessageDetails mdetails = null;
                try {
                    // Besides the message, the connection manager reports whether a failure should
                    // fault the channel (faultChannel) and whether the transaction should be
                    // committed (commitTx); an exception is kept in e for the analysis below.
                    message = xmsConnectionManager_.Receive(timeout, null, out mdetails, out faultChannel, out commitTx);
                } catch (Exception ex) {
                    if (trace_.EntryEnabled) {
                        trace_.catchBlock("ReceiveInternal(TimeSpan,out Message)", ex);
                    }
                    e = ex;
                }
            }

            // If a commit was requested but no work is enlisted in the transaction,
            // the message is not returned.
            if (localTxContext_ != null & commitTx) {
                // Dropping the message sends control into the no-message branch. For example, with
                // commitTx true and no work enlisted, message becomes null, e is null and the
                // state is Opened, so ok becomes false and the context is cancelled: the caller
                // sees a timeout.
                if (!localTxContext_.WorkEnlisted()) {
                    // don't return a message so it does not get dispatched
                    message = null;
                }
            }


            // The checks run in order and the first match wins: closing or closed gives true with
            // no message; faulted throws; no exception means a timeout (false); a non-fatal
            // exception is rethrown after a commit; a fatal one faults the channel and is
            // rethrown.
            if (message == null) {
                // No message was returned, so work out why...
                Exception ex = null;
                bool commitExceptionFaultedChanel = false;
                bool commitEx = false;

                if (State == CommunicationState.Closed || State == CommunicationState.Closing) {
                    // The receive operation was terminated because the channel was aborted or closed
                    ok = true;
                } else if (State == CommunicationState.Faulted) {
                    // The receive operation was terminated because the channel was faulted
                    ex = new CommunicationObjectFaultedException();
                } else if (e == null) {
                    // The receive simply timed out
                    ok = false;
                } else if (!faultChannel) {
                    // There was an exception that was associated with the receipt of a message, so commit the transaction
                    commitEx = true;                        
                    ex = e;
                } else {
                    // There was a fatal error and the channel needs to be faulted
                    commitExceptionFaultedChanel = true;
                    ex = e;
                }

                // Fault the channel if necessary
                if (commitExceptionFaultedChanel) {
                    // The channel is faulted before the transaction is cancelled and before the
                    // exception is thrown.
                    Fault();
                }

                // Only a non-fatal receive exception commits; timeouts, close, fault and fatal
                // errors all cancel. When a message is returned, this method neither commits nor
                // cancels.
                if (localTxContext_ != null) {
                    if (commitEx) {
                        localTxContext_.Commit();
                    } else {
                        localTxContext_.Cancel();
                    }
                }

                if (ex != null) {
                    if (trace_.EntryEnabled) {
                        trace_.throwBlock("ReceiveInternal(TimeSpan,out Message)", ex);
                    }
                    throw ex;
                }
            }


            if (trace_.DebugEnabled) {
                trace_.Debug("Return message: ", message);
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("ReceiveInternal(TimeSpan,out Message)", ok, 2);
            }

            return ok;
        }

        /// <summary>
        /// Finishes any Begin call of this channel: true with the message on success, true with
        /// null for the early-completed result of a closed channel, and false with the timeout text
        /// on timeout.
        /// </summary>
        private bool EndReceiveInternal(IAsyncResult result, out Message message, out String timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("EndReceiveInternal(IAsyncResult,out Message,out String)", result, "message : out", "timeout : out");
            }

            bool ok = false;

            // Only the early-completed result from the closed-channel paths is a plain AsyncResult
            // rather than an AsyncTimedResult; ending it yields no message and no timeout.
            if (!(result is AsyncTimedResult) && (result is AsyncResult)) {
                ((AsyncResult)result).End();
                timeout = null;
                message = null;
                ok = true;
            } else {
                Exception opex;
                Object workDone = asyncIOHelper_.EndAsync(result, out opex, out timeout);
                // The timeout is passed as null so that only an operation exception throws here;
                // the timeout is reported through the return value instead.
                ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.RECEIVE, opex, null, via_.OriginalString);

                if (timeout != null) {
                    message = null;
                    ok = false;
                } else {
                    // A non-null result that is not a Message records a diagnostic before the cast
                    // below.
                    if (workDone != null && !(workDone is Message)) {
                        FFDCHelper.WriteFFST("XmsInputChannel.EndReceiveInternal", "WCF004002", this, workDone);
                    }

                    message = (Message)workDone;
                    ok = true;
                }
            }

            if (trace_.DebugEnabled) {
                trace_.Debug("Return message: ", message);
                trace_.Debug("Return timeout: ", timeout);
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("EndReceiveInternal(IAsyncResult,out Message,out String)", ok);
            }

            return ok;
        }

        /// <summary>
        /// An internal close method.
        /// </summary>
        /// <param name="throwExceptions">Whether to throw exceptions if any are encountered whilst closing.</param>
        /// <param name="allowTransactionalWorkToComplete">Whether to allow enlisted work to complete during the close.</param>
        protected void CloseInternal(bool throwExceptions, bool allowTransactionalWorkToComplete) {
            if (trace_.EntryEnabled) {
                trace_.Entry("CloseInternal(bool,bool)", throwExceptions, allowTransactionalWorkToComplete);
            }

            // Removing a new delegate works because delegates compare equal when they have the
            // same target and method; the handler on this channel's own Faulted event is left in
            // place.
            listener_.Faulted -= new EventHandler(OnFault);

            try {
                lock (thisLock_) {
                    if (xmsConnectionManagerActive_) {
                        // The flag is cleared before Close, so if Close throws, a later
                        // CloseInternal does not try to close the clone again.
                        xmsConnectionManagerActive_ = false;                       
                        xmsConnectionManager_.Close(throwExceptions);
                    }

                    // Close the local transaction, if not already committed/rolledback
                    if (localTxContext_ != null) {
                        // Unlike the connection manager, the transaction context is closed on
                        // every call while it is non-null, with the caller's choice of letting
                        // enlisted work complete.
                        localTxContext_.Close(allowTransactionalWorkToComplete);
                    }

                    // A message still in the cache is only written to the debug trace here.
                    if (cachedMessage_ != null && trace_.DebugEnabled) {
                        trace_.Debug("Message thrown away from message cache: ", cachedMessage_);
                    }

                }
            } catch (Exception e) {
                if (trace_.EntryEnabled) {
                    trace_.catchBlock("CloseInternal(bool,bool)", e);
                }

                // With throwExceptions, the failure is wrapped in a CommunicationException naming
                // the URI, with the original as its inner exception; otherwise it is written only
                // to the debug trace, so abort and failed-open cleanup never throw.
                if (throwExceptions) {
                    Exception communicationException = ExceptionHelper.Create(typeof(CommunicationException), 
                        "CLOSE_ERROR_WCFCH0308", new object[] { via_.OriginalString }, trace_, null, e);

                    if (trace_.EntryEnabled) {
                        trace_.throwBlock("CloseInternal(bool,bool)", communicationException);
                    }
                    throw communicationException;
                } else {
                    if (trace_.DebugEnabled) {
                        trace_.Debug("Exception ignored", e);
                    }
                }
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("CloseInternal(bool,bool)");
            }
        }
    }
}
