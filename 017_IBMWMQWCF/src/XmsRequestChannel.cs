using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IBM.WMQ.WCF
{

    /// <summary>
    /// The IRequestChannel implementation for the XMS.
    /// This class is responsible for sending requests and receiving
    /// corresponding replies.
    /// </summary>
    /// 
    public class XmsRequestChannel : ChannelBase, IRequestChannel
    {
        // Static trace helper
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsRequestChannel));

        //
        // Private fields
        //
        EndpointAddress remoteAddress_;
        XmsChannelFactory<IRequestChannel> parent_;
        MessageEncoder encoder_;
        BufferManager bufferManager_;
        Uri via_;
        JmsUri jmsUri_;
        AsyncIOHelper asyncIOHelper_;

        // Temporary reply destination creation behaviour flag
        bool isTempReplyDest_;

        // XMS conn manager under use by this channel
        IConnectionManager xmsConnectionManager_;

        // 
        // Holder for callbacks of requests, which are sent by this request channel and 
        // are awaiting replies; to be dispatched from the channel's
        // defined generic reply callback on receiving the corresponding replies.
        //
        ReplyHelper replyHelper_;

        // Request message correlid generator
        RequestIdGenerator correlIdGenerator_;

        internal XmsRequestChannel(ChannelManagerBase factory, EndpointAddress remoteAddress, Uri via) : base(factory)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>XmsRequestChannel(ChannelManagerBase,EndpointAddress,Uri)", new object[] { factory, remoteAddress, via });
            }

            // A null argument is only logged here; execution continues, so a null via fails on the
            // scheme check just below.
            if (null == factory || null == remoteAddress || null == via)
            {
                FFDCHelper.WriteFFST("XmsRequestChannel.constructor", "WCF007001", this, factory, remoteAddress, via);
            }

            // Only the jms scheme is accepted, compared without regard to case; any other scheme
            // is rejected before any connection state is built.
            if (string.Equals(via.Scheme, "jms", StringComparison.InvariantCultureIgnoreCase) == false)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_SCHEME_WCFCH0301", new object[] { via.Scheme }, trace_, this);

                if (trace_.EntryEnabled)
                    trace_.throwBlock("<init>XmsRequestChannel(ChannelManagerBase,EndpointAddress,Uri)", e);

                throw e;
            }

            jmsUri_ = new JmsUri(via);


            // The factory is assumed to be an XmsChannelFactory of IRequestChannel; any other
            // ChannelManagerBase throws InvalidCastException here.
            parent_ = (XmsChannelFactory<IRequestChannel>)factory;
            via_ = via;
            remoteAddress_ = remoteAddress;

            encoder_ = parent_.MessageEncoderFactory.Encoder;
            bufferManager_ = parent_.BufferManager;
            // MaxConcurrentCalls bounds how many request operations this helper runs at once.
            asyncIOHelper_ = new AsyncIOHelper(parent_.MaxConcurrentCalls);
            asyncIOHelper_.Open();

            // Stays false until open has asked the connection manager whether replies come back on
            // a temporary destination.
            isTempReplyDest_ = false;

            // Like the argument check above, a missing encoder or buffer manager is logged but
            // does not stop construction.
            if (null == bufferManager_ || null == encoder_)
            {
                FFDCHelper.WriteFFST("XmsRequestChannel.constructor", "WCF007006", this, bufferManager_, encoder_);
            }

            correlIdGenerator_ = new RequestIdGenerator();

            // The selector matches every reply whose correlation id begins with this channel's
            // generator root, so one shared reply queue can carry replies for many channels and
            // each channel only sees its own. This relies on GetNewId values being rendered by
            // Bin2Hex with the root as a prefix.
            string xmsMsgSelector = "JMSCorrelationID LIKE '" + correlIdGenerator_.Root + "%'";

            // we have destination for we are able to create a XMS conn manager

            xmsConnectionManager_ = new XmsConnectionManager(
                XmsConnectionManager.Role.REQUEST, jmsUri_,
                parent_.BindingElement, encoder_, bufferManager_, false,
                xmsMsgSelector, via_.OriginalString, remoteAddress_);


            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>XmsRequestChannel(ChannelManagerBase,EndpointAddress,Uri)");
            }
        }


        /*****************/
        //
        // Public properties
        //
        /*****************/

        /// <summary>
        /// Gets the address of the endpoint which the channel is trying to connect to
        /// </summary>
        EndpointAddress IRequestChannel.RemoteAddress
        {
            get { return remoteAddress_; }
        }

        /// <summary>
        /// Gets the URI via which the channel is connecting
        /// </summary>
        Uri IRequestChannel.Via
        {
            get { return via_; }
        }

        /// <summary>
        /// Buffer manager used by this channel
        /// </summary>
        public BufferManager BufferManager
        {
            get { return bufferManager_; }
        }

        /// <summary>
        /// Message encoder used by this channel
        /// </summary>
        public MessageEncoder Encoder
        {
            get { return encoder_; }
        }

        /// <summary>
        /// The conn manager associated with this channel, if there is one, else null
        /// </summary>
        internal IConnectionManager ConnectionManager
        {
            get { return xmsConnectionManager_; }
        }


        /*****************/
        //
        // Public methods
        //
        /*****************/


        /// <summary>
        /// Synchronous open method. Runs the asynchronous open and waits for it. 
        /// </summary>
        /// <param name="timeout"></param>
        /// 
        protected override void OnOpen(TimeSpan timeout)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnOpen(TimeSpan)", new object[] { timeout });
            }

            // Passing no callback makes the begin/end pair block, so the synchronous and
            // asynchronous paths share one open routine.
            IAsyncResult r = OnBeginOpen(timeout, null, null);
            OnEndOpen(r);


            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnOpen(TimeSpan)");
            }

        }

        /// <summary>
        /// FORCED abort of this instance of request channel
        /// </summary>
        ///
        /// 
        protected override void OnAbort()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnAbort()");
            }

            // Create abort exception

            Exception abortException = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException),
                                                              "CHANNEL_ABORTED_WCFCH0330", new Object[] { via_.OriginalString },
                                                              trace_, null);

            // Abort the request & notify any blockages

            //  - IO initiation helper
            asyncIOHelper_.Abort(abortException);

            // Passing false closes without waiting for a clean finish; the helper is aborted first
            // so pending requests fail with the abort exception rather than a connection error.
            xmsConnectionManager_.Close(false); // closes dest as well if temp (a success is anyway not expected here)


            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnAbort()");
            }
        }

        /// <summary>
        /// Synchronous close. Runs the asynchronous close and waits for it.
        /// </summary>
        /// <param name="timeout"></param>
        /// 
        protected override void OnClose(TimeSpan timeout)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnClose(TimeSpan)", new object[] { timeout });
            }

            IAsyncResult r = OnBeginClose(timeout, null, null);
            OnEndClose(r);


            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnClose(TimeSpan)");
            }
        }

        /// <summary>
        /// Request operation. 
        /// Uses the default send and receive timeouts.
        /// </summary>
        /// <param name="message">Request message</param>
        /// <returns>Reply message</returns>
        /// 
        public Message Request(Message message)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Request(Message)", new object[] { message });
            }

            // The overall budget is the sum of both defaults, because one timeout covers both
            // sending the request and receiving its reply.
            Message m = Request(message, SumTimeouts(DefaultSendTimeout, DefaultReceiveTimeout));

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Request(Message)", m);
            }

            return m;
        }

        /// <summary>
        /// Adds two timeouts, giving TimeSpan.MaxValue when the sum would exceed it.
        /// </summary>
        private static TimeSpan SumTimeouts(TimeSpan first, TimeSpan second)
        {
            if (first >= TimeSpan.MaxValue - second)
                return TimeSpan.MaxValue;
            return first + second;
        }

        /// <summary>
        /// Request operation. 
        /// Runs the asynchronous request and waits for the reply.
        /// </summary>
        /// <param name="message">Request message</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>Reply message</returns>
        /// 
        public Message Request(Message message, TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Request(Message,TimeSpan)", new object[] { message, timeout });
            }

            IAsyncResult r = BeginRequest(message, timeout, null, null);
            Message m = EndRequest(r);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Request(Message,TimeSpan)", m);
            }

            return m;
        }

        /// <summary>
        /// Begin asynchronous close.
        /// </summary>
        /// <param name="timeout">Timeout for close</param>
        /// <param name="callback">Callback to be called on completion</param>
        /// <param name="state">Opaque object to be passed into the callback on completion</param>
        /// <returns>Async result object</returns>
        /// 
        protected override IAsyncResult OnBeginClose
            (TimeSpan timeout, AsyncCallback callback, object state)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });
            }

            ExceptionHelper.ValidateTimeout(timeout);

            IAsyncResult r = asyncIOHelper_.BeginClose(timeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", r);
            }

            return r;
        }

        /// <summary>
        /// Wait for completion of asynchronous close and check result.
        /// </summary>
        /// <param name="result">Async result object as returned by a 
        /// preceding Begin call</param>
        /// 
        protected override void OnEndClose(IAsyncResult result)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnEndClose(IAsyncResult)", new object[] { result });
            }

            Exception e;
            string reason;
            asyncIOHelper_.EndClose(result, out e, out reason);

            // Any close failure or timeout from the helper is raised here, before the connection
            // manager is closed, so a failed close leaves the connection manager open.
            ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.CLOSE,
                                                            e, reason, via_.OriginalString);

            try
            {
                // True asks for an orderly close; any failure is rethrown as a communication
                // exception for the close operation.
                xmsConnectionManager_.Close(true); // closes dest as well if temp
            }
            catch (Exception ee)
            {

                if (trace_.EntryEnabled)
                    trace_.catchBlock("OnEndClose(IAsyncResult)", ee);

                ExceptionHelper.ThrowCommsException(OperationType.CLOSE, ee, via_.OriginalString);
            }



            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnEndClose(IAsyncResult)");
            }
        }

        /// <summary>
        /// Begin asynchronous open.
        /// </summary>
        /// <param name="timeout">Timeout</param>
        /// <param name="callback">Callback to be called on completion</param>
        /// <param name="state">Opaque object to be passed to the callback on completion</param>
        /// <returns>Async result object</returns>
        ///
        /// 
        protected override IAsyncResult OnBeginOpen
            (TimeSpan timeout, AsyncCallback callback, object state)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });
            }

            ExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation o = delegate(AsyncTimedResult ar, object param)
            {

                if (trace_.EntryEnabled)
                {
                    trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new object[] { ar, param });
                }

                //JUST DO THE SYNC OP....
                try
                {
                    // Open runs synchronously inside the helper's operation so the helper's
                    // timeout still applies to it.
                    xmsConnectionManager_.Open();

                    // Do we require a temporary reply destination ?
                    isTempReplyDest_ = xmsConnectionManager_.IsTemporaryDestination;

                    // With a fixed reply destination, many requests share one queue, so a
                    // ReplyHelper must route each reply to its request by correlation id. With
                    // temporary destinations each request receives its own reply directly and no
                    // helper is created.
                    if (isTempReplyDest_ == false)
                    {
                        // we need demultiplexing at this channel level
                        replyHelper_ = new ReplyHelper(this);
                    }

                    ar.SetCompletedAsSuccess(null, false);
                }
                catch (Exception e)
                {

                    if (trace_.EntryEnabled)
                        trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);

                    ar.SetCompletedAsFailure(e, false);
                }


                if (trace_.EntryEnabled)
                {
                    trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }

                return;
            };


            // Concurrent mode lets open run alongside other operations already queued on the
            // helper.
            IAsyncResult r = asyncIOHelper_.BeginAsync(o, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", r);
            }

            return r;

        }

        /// <summary>
        /// Wait for completion of asynchronous open and check result
        /// </summary>
        ///
        /// <param name="result">Async result object as returned by a preceding Begin call</param>
        /// 
        protected override void OnEndOpen(IAsyncResult result)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnEndOpen(IAsyncResult)", new object[] { result });
            }

            Exception e;
            string reason;
            // EndAsync reports the outcome through out parameters; the next call turns an
            // exception or timeout reason into a thrown error.
            asyncIOHelper_.EndAsync(result, out e, out reason);

            ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN,
                                                            e, reason, via_.OriginalString);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnEndOpen(IAsyncResult)");
            }

        }

        /// <summary>
        /// Begin asynchronous send request operation.
        /// Use defaults for timeout, reply destination
        /// </summary>
        /// <param name="message">Request message</param>
        /// <param name="callback">Callback to be called on completion</param>
        /// <param name="state">Opaque object to be passed into the callback on completion</param>
        /// <returns>Async result object</returns>
        /// 
        public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeginRequest(Message,AsyncCallback,object)", new object[] { message, callback, state });
            }

            IAsyncResult r = BeginRequest(message, SumTimeouts(DefaultSendTimeout, DefaultReceiveTimeout), callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeginRequest(Message,AsyncCallback,object)", r);
            }

            return r;
        }

        /// <summary>
        /// Begin asynchronous send request operation.
        /// Use default reply dest
        /// </summary>
        /// <param name="message">Request message</param>
        /// <param name="timeout">Timeout to be observed for both sending the request and receiving the corresponding reply</param>
        /// <param name="callback">Callback to be called on completion</param>
        /// <param name="state">Opaque object to be passed into the callback on completion</param>
        /// <returns>Async result object</returns>
        /// 
        public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeginRequest(Message,TimeSpan,AsyncCallback,object)", new object[] { message, timeout, callback, state });
            }

            // Rejects requests before open completes, because replyHelper_ and isTempReplyDest_
            // are only set during open.
            ThrowIfDisposedOrNotOpen();

            ExceptionHelper.ValidateTimeout(timeout);

            if (null == message)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentNullException), "NULL_OBJECT_WCFCH0007", new object[] { "message" }, trace_, null);

                if (trace_.EntryEnabled)
                    trace_.throwBlock("BeginRequest(Message,TimeSpan,AsyncCallback,object)", e);

                throw e;
            }

            // Generate the request message correlid

            // prepare msg to be sent
            byte[] correlid = correlIdGenerator_.GetNewId();
            // The same hex string is used for the message id, the correlation id and the key the
            // reply helper waits on, so all three must stay identical.
            string correlIdStr = RequestIdGenerator.Bin2Hex(correlid);

            // Runs once per request; the request message reaches it as the param object.
            AsyncIOOperation ioop = delegate(AsyncTimedResult ar, object param)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Entry("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new object[] { ar, param });
                }

                if (param is Message == false)
                    FFDCHelper.WriteFFST("XmsRequestChannel.BeginRequest", "WCF007003", this, param);

                Message msg = (Message)param;

                XmsMessageDetails details = new XmsMessageDetails();

                Boolean xmsEx = false;
                bool gotReply = false;

                try
                {

                    // Set reply destination
                    // In case of use of reqest channel owned reply destination, per request, 
                    // the destination is always temporary and has to be set per request in this method.

                    if (isTempReplyDest_)
                    {
                        details.ReplyDestination = xmsConnectionManager_.CreateTemporaryDestination();
                    }


                    details.MessageId = correlIdStr;

                    details.CorrelationId = correlIdStr;

                    // SEND request message
                    xmsConnectionManager_.Send(msg, details, out xmsEx);

                    if (isTempReplyDest_)
                    {
                        // Request channel manages temporary reply destination. Hence need to demultiplex synchronously
                        Message replyMessage = null;
                        XmsMessageDetails wrmd = null;

                        XmsReceiveProps receiveProps = new XmsReceiveProps();
                        // The helper's timer is stopped and its remaining time handed to the
                        // blocking receive, so the receive timeout and the helper timer cannot
                        // both fire for one request.
                        TimeSpan remainingOpTimeout = ar.DisableTimer();

                        receiveProps.Destination = details.ReplyDestination;

                        try
                        {
                            // RECEIVE reply message

                            replyMessage = xmsConnectionManager_.Receive(remainingOpTimeout, receiveProps, out wrmd, out xmsEx, out gotReply);

                            // A null reply while the channel is still open means the wait ran out;
                            // when the channel is no longer open it is treated as a completed
                            // request with no reply.
                            if (replyMessage != null)
                            {
                                ar.SetCompletedAsSuccess(replyMessage, false);
                            }
                            else if (State != CommunicationState.Opened)
                            {
                                ar.SetCompletedAsSuccess(null, false);
                            }
                            else
                            { // timedout
                                ar.SetCompletedAsTimeout(false);
                            }
                        }
                        catch (Exception e)
                        {

                            if (trace_.EntryEnabled)
                                trace_.catchBlock("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 1);

                            // Any receive failure is wrapped as a bad-reply communication error
                            // that keeps the original as the inner exception.
                            Exception bre = ExceptionHelper.Create(typeof(CommunicationException), "BAD_REPLY_MSG_WCFCH0318", new Object[] { via_.OriginalString }, trace_, this, e);
                            ar.SetCompletedAsFailure(bre, false);
                        }

                    }



                }
                catch (Exception e)
                {

                    if (trace_.EntryEnabled)
                        trace_.catchBlock("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 2);

                    ar.SetCompletedAsFailure(e, false);
                }
                finally
                {
                    // The temporary destination is destroyed whether the request succeeded, failed
                    // or timed out, so none are left behind per request.
                    if (isTempReplyDest_)
                    {
                        if (null != details.ReplyDestination)
                        {
                            xmsConnectionManager_.DestroyTemporaryDestination(details.ReplyDestination);
                            details.ReplyDestination = null;
                        }
                    }
                }


                if (trace_.EntryEnabled)
                {
                    trace_.Exit("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }

                return;
            };


            // For a shared reply destination the helper and the correlation id are passed in, so
            // the reply dispatched by ReplyHelper can complete this operation; replyHelper_ is
            // null when temporary destinations are used.
            IAsyncResult r = asyncIOHelper_.BeginAsync(ioop, message, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state, replyHelper_, correlIdStr);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeginRequest(Message,TimeSpan,AsyncCallback,object)", r);
            }

            return r;
        }

        /// <summary>
        /// Wait for completion of asynchronous send request operation and check result
        /// </summary>
        /// <param name="result">Async result object as returned by a preceding BeginRequest call</param>
        /// <returns>Reply message</returns>
        /// 
        public Message EndRequest(IAsyncResult result)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("EndRequest(IAsyncResult)", new object[] { result });
            }

            Exception e;
            object rm;
            string reason;
            // The returned stash holds the reply, or null when none arrived; rm gives back the
            // request message passed to BeginAsync.
            object stash = asyncIOHelper_.EndAsync(result, out e, out reason, out rm);

            //
            // The object returned in the result, corresponding
            // to this request, is the request message.
            //

            if (rm is Message == false)
            {
                FFDCHelper.WriteFFST("XmsRequestChannel.EndRequest", "WCF007004", this, rm);
            }

            try
            {
                // On failure or timeout the request message is closed before the error is
                // rethrown, so the caller does not have to release it.
                ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.RECEIVE,
                                                            e, reason, via_.OriginalString);
            }
            catch
            {
                ((Message)rm).Close();
                throw;
            }

            // Reply/Response message
            if (stash != null)
            {
                if (stash is Message == false)
                {
                    FFDCHelper.WriteFFST("XmsRequestChannel.EndRequest", "WCF007005", this, stash);
                }
            }

            // A null stash yields a null reply, which happens when the channel stopped being open
            // before a reply arrived.
            Message m = (Message)stash;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("EndRequest(IAsyncResult)", m);
            }

            return m;

        }



    }
}
