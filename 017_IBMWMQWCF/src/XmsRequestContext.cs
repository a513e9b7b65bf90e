using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IBM.WMQ.WCF
{

    /// <summary>
    /// The IRequestContext implementation for the XMS.
    /// This class is responsible for sending responses to requests received
    /// within a service dispatch.
    /// </summary>
    /// 
    internal class XmsRequestContext : RequestContext
    {

        // Static trace helper
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsRequestContext));

        // 
        XmsReplyChannel parent_;
        /// <summary>
        /// These are borrowed from the reply channel; the request context shares them.
        /// </summary>
        BufferManager bufferManager_;
        MessageEncoder encoder_;
        AsyncIOHelper asyncIOHelper_;

        // 
        Message wcfRequestMsg_;
        XmsMessageDetails wcfRequestMsgDetails_;

        //
        bool xmsConnectionManagerActive_;
        /// <summary>
        /// Active is true only between a successful open in the constructor and the first close or
        /// abort, so the manager is closed at most once here.
        /// </summary>
        IConnectionManager xmsConnectionManager_;

        // engaged local tx, if there is one (then the dispatch context)
        LocalTransactionManager.TransactionContext localTxContext_;

        // reflect for rollback and commit decisions
        bool forceCommit_;


        /// <summary>
        /// Constructs the XmsRequestContext instance given the Reply channel
        /// and the request message details with it.
        /// It requires a reply component object and message details for the incoming
        /// request. This is used in subsequent reply send operation.
        /// </summary>
        /// <param name="replyChannel">XmsReplyChannel - The machinery to sendng out the reply</param>
        /// <param name="wcfRequestMsg">Message - The request message object</param>
        /// <param name="wcfRequestMsgDetails">XmsMessageDetails - The request message details</param>
        /// 
        internal XmsRequestContext(XmsReplyChannel replyChannel, Message wcfRequestMsg, XmsMessageDetails wcfRequestMsgDetails)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>XmsRequestContext(XmsReplyChannel,Message,XmsMessageDetails)", new object[] { replyChannel, wcfRequestMsg, wcfRequestMsgDetails });
            }

            if (null == replyChannel || null == wcfRequestMsg || null == wcfRequestMsgDetails)
            {
                FFDCHelper.WriteFFST("XmsRequestContext.constructor", "WCF008001", this, replyChannel, wcfRequestMsg, wcfRequestMsgDetails);
            }

            parent_ = replyChannel;
            encoder_ = parent_.Encoder;

            // context
            localTxContext_ = parent_.LocalTxContext;

            bufferManager_ = parent_.BufferManager;
            xmsConnectionManager_ = parent_.ConnectionManager;


            // Zero means no limit, since replies are bounded only by the requests already
            // received.
            asyncIOHelper_ = new AsyncIOHelper(0); // no limits on concurrent replies: this class servers replies equal to the number of requests received already

            asyncIOHelper_.Open();

            wcfRequestMsg_ = wcfRequestMsg;

            forceCommit_ = false;

            if (null == encoder_ || null == bufferManager_ || null == xmsConnectionManager_)
            {
                FFDCHelper.WriteFFST("XmsRequestContext.constructor", "WCF008004",
                                    this, encoder_, bufferManager_, xmsConnectionManager_);
            }


            // this is a response object, prepare it as one

            // convert the request details to reply details (used by the subsequent reply SEND)

            wcfRequestMsgDetails_ = wcfRequestMsgDetails.ConvertToReply();

            // Without a reply destination no reply could be sent, so the context fails at
            // construction rather than at the first Reply.
            if (!(wcfRequestMsgDetails_.DestinationSet)) // definitely set to a non null reply dest in the reply object
            {
                Exception e = ExceptionHelper.Create(typeof(CommunicationException), "NO_REPLY_DEST_WCFCH0303", new object[] { parent_.Via.OriginalString }, trace_, this);

                if (trace_.EntryEnabled)
                    trace_.throwBlock("<init>XmsRequestContext(XmsReplyChannel,Message,XmsMessageDetails)", e);

                throw e;
            }

            // We need a conn and jms session to the queue manager to talk back to the client - open
            xmsConnectionManager_.Open();

            xmsConnectionManagerActive_ = true;


            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>XmsRequestContext(XmsReplyChannel,Message,XmsMessageDetails)");
            }
        }


        public override Message RequestMessage
        {
            get { return wcfRequestMsg_; }
        }

        public override void Abort()
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("Abort()");
            }

            if (localTxContext_ != null)
            {

                // request was transacted (note App commit/rollback would have
                // disposed the localTxContext)

                // rollback
                if (forceCommit_ == false)
                {
                    localTxContext_.Rollback();
                }
                else
                {
                    localTxContext_.Commit();
                }

                // Complete ends the context and the field is cleared, so a later Close or Abort
                // does not finish it again.
                localTxContext_.Complete();
                localTxContext_ = null;
            }


            Exception abortException = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException),
                                                              "CHANNEL_ABORTED_WCFCH0330", new Object[] { parent_.Via.OriginalString },
                                                              trace_, null);

            // Abort the request & notify any blockages

            //  - IO initiation helper
            asyncIOHelper_.Abort(abortException);

            if (xmsConnectionManagerActive_ == true)
            {

                xmsConnectionManagerActive_ = false;

                // Close the conn manager
                xmsConnectionManager_.Close(false); // dest closed if temp


            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Abort()");
            }

        }

        public override void Close()
        {


            if (trace_.EntryEnabled)
            {
                trace_.Entry("Close()");
            }

            Close(TimeSpan.MaxValue);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Close()");
            }

        }

        public override void Close(TimeSpan timeout)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("Close(TimeSpan)", new object[] { timeout });
            }

            try // close is used by the service to tell us it wont be doing anymore replies with this request/reply context...
            {
                // stop the reply initiator
                asyncIOHelper_.Close(timeout);

                if (localTxContext_ != null)
                {

                    // request was transacted (note App commit/rollback would have
                    // disposed the localTxContext)

                    if (forceCommit_ == true)
                    {
                        localTxContext_.Commit();
                    }

                    localTxContext_.Complete();
                    localTxContext_ = null;
                }


                if (xmsConnectionManagerActive_ == true)
                {

                    xmsConnectionManagerActive_ = false;

                    xmsConnectionManager_.Close(true); // CLOSE dest as well if it was temp,  

                }


            }
            catch (Exception e)
            {

                if (trace_.EntryEnabled)
                    trace_.catchBlock("Close(TimeSpan)", e);

                // Any failure while closing is rethrown as a communication exception for the close
                // operation.
                ExceptionHelper.ThrowCommsException(OperationType.CLOSE, e, parent_.Via.OriginalString);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Close(TimeSpan)");
            }
        }

        public override void Reply(Message message)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("Reply(Message)", new object[] { message });
            }

            // MaxValue means wait for the send with no time limit.
            Reply(message, TimeSpan.MaxValue);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Reply(Message)");
            }

        }

        public override void Reply(Message message, TimeSpan timeout)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("Reply(Message,TimeSpan)", new object[] { message, timeout });
            }

            IAsyncResult r = BeginReply(message, timeout, null, null);
            EndReply(r);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Reply(Message,TimeSpan)");
            }

        }

        public override IAsyncResult BeginReply(Message message, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeginReply(Message,AsyncCallback,object)", new object[] { message, callback, state });
            }

            IAsyncResult r = BeginReply(message, TimeSpan.MaxValue, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeginReply(Message,AsyncCallback,object)", r);
            }

            return r;
        }

        public override IAsyncResult BeginReply(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeginReply(Message,TimeSpan,AsyncCallback,object)", new object[] { message, timeout, callback, state });
            }

            ExceptionHelper.ValidateTimeout(timeout);

            AsyncIOOperation ioop = delegate(AsyncTimedResult ar, object param)
            {

                if (trace_.EntryEnabled)
                {
                    trace_.Entry("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new object[] { ar, param });
                }

                // A null reply message is allowed through and passed to Send unchanged.
                if ((param != null) && (param is Message == false))
                    FFDCHelper.WriteFFST("XmsRequestContext.BeginReply", "WCF008002", this, param);


                Message msg = (Message)param;

                bool xmsEx = false;

                try
                {
                    xmsConnectionManager_.Send(msg, wcfRequestMsgDetails_, out xmsEx);

                    if (localTxContext_ != null)
                    {
                        // The transaction is committed only after the reply is sent, so the
                        // request is consumed only once its reply has left.
                        localTxContext_.Commit(); // good to commit this tx
                    }

                    ar.SetCompletedAsSuccess(null, false);
                }
                catch (Exception e)
                {

                    if (trace_.EntryEnabled)
                        trace_.catchBlock("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);

                    // A messaging-layer failure faults the reply channel and rolls back so the
                    // request can be redelivered. Any other failure, such as with the message
                    // itself, marks the transaction for commit so a request that can never be
                    // answered is not retried forever.
                    if (xmsEx)
                    {
                        parent_.TriggerFaultState();

                        if (localTxContext_ != null)
                        {
                            localTxContext_.Rollback();
                        }
                    }
                    else
                    {

                        // commit regardless in this case

                        if (localTxContext_ != null)
                        {
                            forceCommit_ = true;
                        }

                    }


                    ar.SetCompletedAsFailure(e, false);
                }

                if (trace_.EntryEnabled)
                {
                    trace_.Exit("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }

                return;
            };

            IAsyncResult r = asyncIOHelper_.BeginAsync(ioop, message, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeginReply(Message,TimeSpan,AsyncCallback,object)", r);
            }

            return r;

        }

        public override void EndReply(IAsyncResult result)
        {

            if (trace_.EntryEnabled)
            {
                trace_.Entry("EndReply(IAsyncResult)", new object[] { result });
            }

            Exception e;
            string reason;
            object outStash;
            asyncIOHelper_.EndAsync(result, out e, out reason, out outStash);

            if ((outStash != null) && (outStash is Message == false))
                FFDCHelper.WriteFFST("XmsRequestContext.BeginReply", "WCF008003", this, outStash);

            try
            {
                // The destination string is only for the error text; an empty string is used when
                // no destination is set.
                string reqDest = ((wcfRequestMsgDetails_.Destination != null) ? wcfRequestMsgDetails_.Destination.ToString() : "");
                ExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.SEND,
                                                                e, reason, reqDest);
            }
            catch
            {
                // The reply message is closed on failure before the error is rethrown.
                if (outStash != null)
                {
                    ((Message)outStash).Close();
                }
                throw;
            }


            if (trace_.EntryEnabled)
            {
                trace_.Exit("EndReply(IAsyncResult)");
            }

        } // end of EndReply method


    } // end of class XmsRequestContext
}
