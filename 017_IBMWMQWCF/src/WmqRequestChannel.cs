/*
 * Sends request messages to an MQ destination named by a wmq URI and returns the matching reply,
 * acting as a WCF request channel. The constructor parses the URI, takes the encoder, buffer pool
 * and concurrency limit from its WmqChannelFactory, and builds a connection manager in the request
 * role. Every open, close and request runs through one AsyncIOHelper, and the synchronous methods
 * are built from the Begin/End pairs. Each request gets a fresh ID used as both MsgId and
 * CorrelId. When open reports a temporary reply destination, each request creates, reads and
 * deletes its own temporary queue; otherwise the delegate only sends, and the ReplyHelper made at
 * open is handed to the I/O helper with that ID.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO;

using IBM.XMS;
using IBM.WMQ.Nmqi;
using WMQConstants = IBM.WMQ.MQC;

namespace IBM.WMQ.WCF {
    public class WmqRequestChannel : ChannelBase, IRequestChannel {
        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqRequestChannel.cs";
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqRequestChannel));

        protected static string objectId = string.Empty;

        EndpointAddress remoteAddress_ = null;
        WmqChannelFactory<IRequestChannel> parent_;
        WmqMsgEncoder encoder_;
        BufferManager bufferManager_;

        Uri via_;
        WmqUri wmqUri_;
        AsyncIOHelper asyncIOHelper_;
        /// <summary>
        /// This field stays false until a successful open sets it from the connection manager.
        /// BeginRequest uses it to choose between the per-request temporary queue path and the
        /// ReplyHelper path.
        /// </summary>
        bool isTempReplyDest_;

        IWmqConnectionManager wmqConnectionManager_;
        ReplyHelper replyHelper_;
        /// <summary>
        /// Supplies a new ID for every request, and its Root feeds the correlation selector built
        /// in the constructor.
        /// </summary>
        RequestIdGenerator correlIdGenerator_;

        internal WmqRequestChannel(ChannelManagerBase factory, EndpointAddress remoteAddress, Uri via) : base(factory) {
            if (trace_.EntryEnabled) {
                trace_.Entry("<init>WmqRequestChannel(ChannelManagerBase,EndpointAddress,Uri)", new object[] { factory, remoteAddress, via });
            }

            objectId = this.GetType()?.ToString() + "#" + this.GetHashCode().ToString("X8");

            // All three arguments are required. This check comes before the scheme test, which
            // would otherwise read Scheme on a null via.
            if (factory == null || remoteAddress == null || via == null) {
                Exception exc = WcfMQExceptionHelper.Create(this.GetType(), "NULL_OBJECT_WCFCH0007", new object[] { factory, remoteAddress, via }, this, null, "WCF007001", "WmqRequestChannel", "%C%");
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("<init>WmqRequestChannel(ChannelManagerBase,EndpointAddress,Uri)", exc, 1);
                }
                throw exc;
            }

            // The scheme must equal wmq ignoring case, so a URI starting with WMQ: passes and one
            // starting with http: is rejected before WmqUri parses it.
            if (!String.Equals(via.Scheme, WmqConstants.Scheme, StringComparison.InvariantCultureIgnoreCase)) {
                Exception exc = WcfMQExceptionHelper.Create(typeof(ArgumentException), "INVALID_SCHEME_WCFCH0301", new object[] { via.Scheme }, this);
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("<init>WmqRequestChannel(ChannelManagerBase,EndpointAddress,Uri)", exc, 2);
                }
                throw exc;
            }

            wmqUri_ = new WmqUri(via);

            // The cast fails for any factory other than WmqChannelFactory<IRequestChannel>, so
            // this channel can only be built over that factory type.
            parent_ = (WmqChannelFactory<IRequestChannel>)factory;
            via_ = via;
            remoteAddress_ = remoteAddress;

            encoder_ = (WmqMsgEncoder)this.parent_.MessageEncoderFactory.Encoder;
            bufferManager_ = parent_.BufferManager;
            // The I/O helper is sized by the factory's MaxConcurrentCalls. It is opened here,
            // before the channel opens, because OnBeginOpen already runs its work through it.
            asyncIOHelper_ = new AsyncIOHelper(parent_.MaxConcurrentCalls);
            asyncIOHelper_.Open();

            isTempReplyDest_ = false;

            if (bufferManager_ == null || encoder_ == null) {
                Exception exc = WcfMQExceptionHelper.Create(this.GetType(), "NULL_OBJECT_WCFCH0007", new object[] { bufferManager_, encoder_ }, this, null, "WCF007006", "WmqRequestChannel", "%C%");
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("<init>WmqRequestChannel(ChannelManagerBase,EndpointAddress,Uri)", exc, 3);
                }
                throw exc;
            }

            correlIdGenerator_ = new RequestIdGenerator();
            // The selector matches any JMSCorrelationID that starts with this generator's Root.
            // For a Root of ABC the string is JMSCorrelationID LIKE 'ABC%'.
            string correlIdPattern = "JMSCorrelationID LIKE '" + correlIdGenerator_.Root + "%'";
            // The connection manager is only constructed here. It connects in OnBeginOpen and is
            // closed in OnEndClose or OnAbort.
            wmqConnectionManager_ = new WmqConnectionManager(WmqConnectionManager.Role.REQUEST, wmqUri_, parent_.WmqBindingElement, encoder_, bufferManager_, false, correlIdPattern, via_.OriginalString, remoteAddress_);
            if (trace_.EntryEnabled) {
                trace_.Exit("<init>WmqRequestChannel(ChannelManagerBase,EndpointAddress,Uri)");
            }
        }

        // IRequestChannel.

        #region IRequestChannel Members
        EndpointAddress IRequestChannel.RemoteAddress {
            get { return remoteAddress_; }
        }

        Uri IRequestChannel.Via {
            get { return via_; }
        }
        #endregion

        public BufferManager BufferManager {
            get { return bufferManager_; }
        }

        public MessageEncoder Encoder {
            get { return encoder_; }
        }

        internal IWmqConnectionManager ConnectionManager {
            get { return wmqConnectionManager_; }
        }

        /// <summary>
        /// Runs the asynchronous pair back to back with no callback, so a synchronous open takes
        /// the same path and checks as an asynchronous one.
        /// </summary>
        protected override void OnOpen(TimeSpan timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnOpen(TimeSpan)", new object[] { timeout });
            }

            IAsyncResult openInProc = this.OnBeginOpen(timeout, null, null);
            OnEndOpen(openInProc);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnOpen(TimeSpan)");
            }
        }

        /// <summary>
        /// Builds an aborted-channel exception that names the via URI and gives it to the I/O
        /// helper. Only then is the connection manager closed, with false, where OnEndClose passes
        /// true.
        /// </summary>
        protected override void OnAbort() {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnAbort()");
            }

            Exception exc = WcfMQExceptionHelper.Create(typeof(CommunicationObjectAbortedException), "CHANNEL_ABORTED_WCFCH0330", new object[] { via_.OriginalString }, this);

            asyncIOHelper_.Abort(exc);
            wmqConnectionManager_.Close(false);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnAbort()");
            }
        }

        protected override void OnClose(TimeSpan timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnClose(TimeSpan)", new object[] { timeout });
            }

            IAsyncResult closeInProc = this.OnBeginClose(timeout, null, null);
            OnEndClose(closeInProc);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnClose(TimeSpan)");
            }
        }

        /// <summary>
        /// With no timeout given, the request allows the send and receive defaults together, and
        /// SumTimeouts keeps that sum from overflowing.
        /// </summary>
        public Message Request(Message message) {
            if (trace_.EntryEnabled) {
                trace_.Entry("Request(Message)", new object[] { message });
            }

            Message reply = this.Request(message, SumTimeouts(DefaultSendTimeout, DefaultReceiveTimeout));

            if (trace_.EntryEnabled) {
                trace_.Exit("Request(Message)", reply);
            }

            return reply;
        }

        // Adds two timeouts, giving TimeSpan.MaxValue when the sum would exceed it.
        private static TimeSpan SumTimeouts(TimeSpan first, TimeSpan second) {
            // For a send timeout of 1 minute and a receive timeout of TimeSpan.MaxValue, MaxValue
            // minus MaxValue is zero and 1 minute is at least zero, so MaxValue is returned
            // instead of an overflowing sum. For 1 and 10 minutes the check fails and the result
            // is 11 minutes.
            return (first >= TimeSpan.MaxValue - second) ? TimeSpan.MaxValue : first + second;
        }

        /// <summary>
        /// Runs BeginRequest and EndRequest back to back. The catch only traces the exception
        /// before throwing it again.
        /// </summary>
        public Message Request(Message message, TimeSpan timeout) {
            if (trace_.EntryEnabled) {
                trace_.Entry("Request(Message,TimeSpan)", new object[] { message, timeout });
            }

            try {
                IAsyncResult async = this.BeginRequest(message, timeout, null, null);
                Message reply = this.EndRequest(async);
                if (trace_.EntryEnabled) {
                    trace_.Exit("Request(Message,TimeSpan)", reply);
                }
                return reply;
            }
            catch (Exception exc) {
                if (trace_.EntryEnabled) {
                    trace_.catchBlock("Request(Message,TimeSpan)", exc);
                    trace_.throwBlock("Request(Message,TimeSpan)", exc);
                }

                throw exc;
            }
        }

        /// <summary>
        /// Validates the timeout before the I/O helper begins closing. The connection itself is
        /// closed later, in OnEndClose.
        /// </summary>
        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });
            }

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            IAsyncResult async = asyncIOHelper_.BeginClose(timeout, callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", async);
            }

            return async;
        }

        /// <summary>
        /// The helper's close outcome is checked first, and only then is the connection manager
        /// closed. An exception from that close is converted by ThrowCommsException for the CLOSE
        /// operation and thrown in its place.
        /// </summary>
        protected override void OnEndClose(IAsyncResult result) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnEndClose(IAsyncResult)", new object[] { result });
            }

            Exception exc = null;
            string currUOW = null;

            asyncIOHelper_.EndClose(result, out exc, out currUOW);

            WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.CLOSE, exc, currUOW, via_.OriginalString, this);

            try {
                wmqConnectionManager_.Close(true);
            }
            catch (Exception commExc) {
                if (trace_.EntryEnabled) {
                    trace_.catchBlock("OnEndClose(IAsyncResult)", commExc);
                }

                Exception translateCommExc = WcfMQExceptionHelper.ThrowCommsException(OperationType.CLOSE, commExc, via_.OriginalString, this);
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("OnEndClose(IAsyncResult)", translateCommExc);
                }
                throw translateCommExc;
            }

            if (trace_.EntryEnabled) {
                trace_.Exit("OnEndClose(IAsyncResult)");
            }

        }

        /// <summary>
        /// The open work runs as a delegate on the I/O helper in concurrent mode. Any exception is
        /// stored in the result instead of being thrown, so the caller meets it through OnEndOpen.
        /// </summary>
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });
            }

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation asyncOp = new AsyncIOOperation(delegate (AsyncTimedResult ar, object param) {
                if (trace_.EntryEnabled) {
                    trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new object[] { ar, param });
                }
                try {
                    wmqConnectionManager_.Open();
                    // The kind of reply destination is known only after connecting. ReplyHelper is
                    // created only for a non-temporary destination, so replyHelper_ stays null
                    // when each request uses its own temporary queue.
                    isTempReplyDest_ = wmqConnectionManager_.IsTemporaryDestination;
                    if (!isTempReplyDest_) {
                        replyHelper_ = new ReplyHelper(this);
                    }
                    ar.SetCompletedAsSuccess(null, false);
                }
                catch (Exception e) {
                    if (trace_.EntryEnabled) {
                        trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
                    }
                    ar.SetCompletedAsFailure(e, false);
                }
                if (trace_.EntryEnabled) {
                    trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }
                return;
            });

            IAsyncResult async = asyncIOHelper_.BeginAsync(asyncOp, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", async);
            }

            return async;
        }

        protected override void OnEndOpen(IAsyncResult result) {
            if (trace_.EntryEnabled) {
                trace_.Entry("OnEndOpen(IAsyncResult)", new object[] { result });
            }

            Exception exc = null;
            string currentUOW = null;
            // EndAsync returns the exception the delegate stored and the current unit of work, and
            // both go to the OPEN check together with the via URI.
            asyncIOHelper_.EndAsync(result, out exc, out currentUOW);

            WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.OPEN, exc, currentUOW, via_.OriginalString, this);

            if (trace_.EntryEnabled) {
                trace_.Exit("OnEndOpen(IAsyncResult)");
            }
        }

        public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("BeginRequest(Message,AsyncCallback,object)", new object[] { message, callback, state });
            }

            IAsyncResult async = this.BeginRequest(message, SumTimeouts(DefaultSendTimeout, DefaultReceiveTimeout), callback, state);

            if (trace_.EntryEnabled) {
                trace_.Exit("BeginRequest(Message,AsyncCallback,object)", async);
            }

            return async;
        }

        public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state) {
            if (trace_.EntryEnabled) {
                trace_.Entry("BeginRequest(Message,TimeSpan,AsyncCallback,object)", new object[] { message, timeout, callback, state });
            }

            // Requests are refused unless the channel is open, because the connection and
            // isTempReplyDest_ are only set by a completed open.
            this.ThrowIfDisposedOrNotOpen();

            WcfMQExceptionHelper.ValidateTimeout(timeout);

            if (message == null) {
                Exception exc = WcfMQExceptionHelper.Create(typeof(ArgumentNullException), "NULL_OBJECT_WCFCH0007", new object[] { "message" }, this);
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("BeginRequest(Message,TimeSpan,AsyncCallback,object)", exc);
                }
                throw exc;
            }

            // The ID is made before the delegate runs so that its hex form can go to BeginAsync
            // along with replyHelper_.
            byte[] correlId = correlIdGenerator_.GetNewId(); // gets the request associated unique correlID
            string correlIdHexStr = RequestIdGenerator.Bin2Hex(correlId);
            // These locals are captured by this call's delegate, so every request holds its own
            // temporary queue and concurrent requests never share one.
            string tempDest = null; // temporary dest to receive reply if request/reply is used.
            Hobj tempDestHobj = null;

            AsyncIOOperation asyncOp = new AsyncIOOperation(delegate (AsyncTimedResult ar, object param) {
                if (trace_.EntryEnabled) {
                    trace_.Entry("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new object[] { ar, param });
                }

                // param is the message passed to BeginAsync below. Anything else is thrown out of
                // the delegate instead of being stored in ar.
                if (!(param is Message)) {
                    Exception invObjExc = WcfMQExceptionHelper.Create(this.GetType(), "INVALID_OBJECT_TYPE_WCFCH0006", new object[] { param }, this, null, "WCF007003", "BeginRequest", "%C%");
                    if (trace_.EntryEnabled) {
                        trace_.throwBlock("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", invObjExc);
                    }

                    throw invObjExc;
                }

                Message requestMessage = (Message)param;
                bool opStatus       = false, // operation status: true - success, false - failure
                                     recvStatus     = false; // true - receive success, false - receive failure.

                // This buffer carries the parsed MQMD into this request's own descriptor.
                byte[] structbuffer = new byte[wmqUri_.UriParsedMQMD.GetLength()]; // buffer for MQMD structure
                wmqUri_.UriParsedMQMD.WriteStruct(structbuffer, 0);

                MQMessageDescriptor uriMQMD = new MQMessageDescriptor(); // establish an MQMD for this message using the info in uriMQMD.
                // A copy of the parsed MQMD is used, so the MsgId, CorrelId and ReplyToQueue
                // writes below stay private to this request.
                uriMQMD.ReadStruct(structbuffer, 0);

                // These flags decide the outcome at the end: a reply, or a null reply after the
                // channel left Opened, is a success; a null reply on an open channel is a timeout;
                // a stored exception is a failure.
                bool msgAccepted            = false; // whether message accepted by provider
                Message replyMessage            = null;
                bool operationDone              = false;

                // send/recv message
                Exception exc                   = null;
                try {
                    // A temporary queue is created for each request only on this path. Otherwise
                    // tempDest stays null and is passed to Send that way.
                    if (isTempReplyDest_) {
                        tempDest = wmqConnectionManager_.CreateTemporaryDestination(out tempDestHobj); // creates a new temporary destination if needed.
                    }

                    // Both MsgId and CorrelId carry the same new ID, which is also the value whose
                    // hex form reaches BeginAsync.
                    uriMQMD.MsgId       = correlId; // message id is unique with each request
                    uriMQMD.CorrelId    = correlId;

                    string stringUsed = RequestIdGenerator.Bin2Hex(correlId);
                    // Send uses the URI's destination, tempDest as the reply target when one
                    // exists, and this request's private MQMD. msgAccepted is overwritten again by
                    // Receive on the temporary path.
                    wmqConnectionManager_.Send(requestMessage, wmqUri_.Destination, tempDest, uriMQMD, out msgAccepted);

                    // now receive reply message.
                    if (isTempReplyDest_) {
                        WmqMessageDetails  tempmsgDetails = null;
                        MQMessageDescriptor msgPutterMqmd = new MQMessageDescriptor();
                        // The TimeSpan that DisableTimer returns becomes the receive wait, so with
                        // the timer off this Receive governs how long the request waits for its
                        // reply.
                        TimeSpan recvTimeout = ar.DisableTimer(); // temporarily disable the timer on get.
                        try {
                            replyMessage = wmqConnectionManager_.Receive(recvTimeout, tempDest, tempDestHobj, out tempmsgDetails, out msgAccepted, out recvStatus);
                            // A reply completes as success with that message. A null reply after
                            // the channel left Opened completes as success with null, while a null
                            // reply on an open channel leaves exc null and opStatus false, which
                            // becomes SetCompletedAsTimeout below.
                            if (replyMessage != null) {
                                operationDone = true;
                                opStatus = true;
                                exc = null;
                            }
                            else if (State != CommunicationState.Opened) {
                                operationDone = true;
                                opStatus = true;
                                exc = null; // return null message to indicate that the channel was closed, gracefully.
                            }
                            else {
                                operationDone = true;
                                opStatus = false;
                                exc = null;
                            }
                        }
                        catch (Exception e) {
                            if (trace_.EntryEnabled) {
                                trace_.catchBlock("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 1);
                            }

                            // A receive failure is wrapped in a CommunicationException that names
                            // the via URI and carries e. Send and queue-creation failures reach
                            // the outer catch unwrapped.
                            Exception cause = WcfMQExceptionHelper.Create(typeof(CommunicationException), "BAD_WMQ_REPLY_MSG_WCFCH0318", new object[] { via_.OriginalString }, this, e);

                            operationDone = true;
                            opStatus = false;
                            exc = cause;
                        }
                    }
                }
                catch (Exception e) {
                    // Failures while creating the temporary queue or sending land here with the
                    // original exception, and the request completes as a failure.
                    if (trace_.EntryEnabled) {
                        trace_.catchBlock("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 2);
                    }
                    operationDone = true;
                    opStatus = false;
                    exc = e;
                }
                finally {
                    // The temporary queue is deleted whether the request succeeded or failed, but
                    // only if it was created. The ReplyToQueue reset changes only this request's
                    // MQMD copy.
                    if (isTempReplyDest_ && tempDestHobj != null) { // delete the temporary reply queue
                        wmqConnectionManager_.DestroyTemporaryDestination(tempDest, tempDestHobj);
                        uriMQMD.ReplyToQueue = null;
                    }
                }

                // On the non-temporary path nothing sets operationDone, so after a successful send
                // this delegate leaves ar uncompleted. replyHelper_ and correlIdHexStr are handed
                // to BeginAsync with it.
                if (operationDone) {
                    if (opStatus) {
                        ar.SetCompletedAsSuccess(replyMessage, false);
                    }
                    else {
                        if (exc == null) {
                            ar.SetCompletedAsTimeout(false);
                        }
                        else {
                            ar.SetCompletedAsFailure(exc, false);
                        }
                    }
                }
                if (trace_.EntryEnabled) {
                    trace_.Exit("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }
                return;
            });

            // The message becomes the delegate's param, while timeout, callback and state apply to
            // the whole operation.
            IAsyncResult async = asyncIOHelper_.BeginAsync(asyncOp, message, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state, replyHelper_, correlIdHexStr);

            if (trace_.EntryEnabled) {
                trace_.Exit("BeginRequest(Message,TimeSpan,AsyncCallback,object)", async);
            }

            return async;
        }

        /// <summary>
        /// EndAsync yields the completed value ob, the stored exception, the unit of work and a
        /// separate reply object that must be a Message. If the RECEIVE check throws, that Message
        /// is closed before the exception is rethrown.
        /// </summary>
        public Message EndRequest(IAsyncResult result) {
            if (trace_.EntryEnabled) {
                trace_.Entry("EndRequest(IAsyncResult)", new object[] { result });
            }

            Exception exc   = null;
            object    reply = null;
            string    currUOW;
            object ob = asyncIOHelper_.EndAsync(result, out exc, out currUOW, out reply);

            if (!(reply is Message)) {
                Exception invObjExc = WcfMQExceptionHelper.Create(this.GetType(), "INVALID_OBJECT_TYPE_WCFCH0006", new object[] { reply }, this, null, "WCF007004", "EndRequest", "%C%");
                if (trace_.EntryEnabled) {
                    trace_.throwBlock("EndRequest(IAsyncResult)", invObjExc, 1);
                }
                throw invObjExc;
            }

            try {
                WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.RECEIVE, exc, currUOW, via_.OriginalString, this);
            }
            catch {
                ((Message)reply).Close();
                throw;
            }

            // ob may be null, as when the delegate succeeds with no reply after the channel left
            // Opened. Any non-null value must be a Message.
            if (ob != null) {
                if (!(ob is Message)) {
                    Exception invObjExc = WcfMQExceptionHelper.Create(this.GetType(), "INVALID_OBJECT_TYPE_WCFCH0006", new object[] { ob }, this, null, "WCF007005", "EndRequest", "%C%");
                    if (trace_.EntryEnabled) {
                        trace_.throwBlock("EndRequest(IAsyncResult)", invObjExc, 3);
                    }

                    throw invObjExc;
                }
            }

            Message ret = (Message)ob;
            if (trace_.EntryEnabled) {
                trace_.Exit("EndRequest(IAsyncResult)", ret);
            }
            return ret;
        }
    }
}
