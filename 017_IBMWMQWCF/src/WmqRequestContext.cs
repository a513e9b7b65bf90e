/*
 * Wraps one received request so that a service can send its reply back over the queue connection
 * of the reply channel that received it. The constructor reads the encoder, local transaction
 * context, buffer manager and connection manager from the channel, turns the request's message
 * details into reply details that must name a destination, and opens the connection manager. Every
 * Reply and BeginReply overload ends in the four-argument BeginReply, which queues a send on the
 * async helper; the result and any failure come back through EndReply. The outcome of that send
 * decides whether the local transaction is committed, rolled back or marked for commit. Close and
 * Abort then finish that transaction, stop the async helper and close the connection manager, each
 * at most once.
 */
#region Using declarations

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

#endregion

namespace IBM.WMQ.WCF
{
    internal class WmqRequestContext : RequestContext
    {
        #region consts and statics

        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqRequestContext.cs";

        #endregion

        #region Instance - methods

        /// <summary>
        /// This constructor should be called from within a transaction scope if transactions are being used
        /// </summary>
        /// <param name="replyChannel"></param>
        /// <param name="wcfRequestMsg"></param>
        /// <param name="wcfRequestMsgDetails"></param>
        internal WmqRequestContext(WmqReplyChannel replyChannel, Message wcfRequestMsg, WmqMessageDetails
                                                                                            wcfRequestMsgDetails)
        {
            if (trace_.EntryEnabled)
                trace_.Entry("<init>WmqRequestContext(WmqReplyChannel,Message,WmqMessageDetails)", new object[]
                {
                    replyChannel,
                    wcfRequestMsg,
                    wcfRequestMsgDetails
                });

            // objectId is static, so each construction overwrites the one value shared by all
            // instances; it is the type name, '#', and the hash code as eight uppercase hex
            // digits, e.g. a hash of 1194 gives "...WmqRequestContext#000004AA".
            objectId = GetType() + "#" + GetHashCode().ToString("X8");
            // These are checked before anything is read from replyChannel, so a null argument
            // fails here rather than with a NullReferenceException further down.
            if (replyChannel == null || wcfRequestMsg == null || wcfRequestMsgDetails == null)
            {
                Exception e = WcfMQExceptionHelper.Create(typeof (WmqRequestContext), "NULL_OBJECT_WCFCH0007",
                                                          new object[]
                                                          {
                                                              replyChannel,
                                                              wcfRequestMsg,
                                                              wcfRequestMsgDetails
                                                          }, this, null,
                                                          "WCF008001", "WmqRequestContext", "%C%");

                if (trace_.EntryEnabled)
                    trace_.throwBlock("<init>WmqRequestContext(WmqReplyChannel,Message,WmqMessageDetails)", e, 1);
                throw e;
            }


            // These values are read from the channel once; afterwards this context uses its own
            // copies and does not read the channel's properties again.
            parent_ = replyChannel;
            encoder_ = parent_.Encoder;
            localTxContext_ = parent_.LocalTxContext;
            bufferManager_ = parent_.BufferManager;
            wmqConnectionManager_ = parent_.ConnectionManager;
            // The helper is opened here so BeginReply can queue work on it; Close waits for its
            // work and Abort fails it.
            asyncIOHelper_ = new AsyncIOHelper(0);
            asyncIOHelper_.Open();
            wcfRequestMsg_ = wcfRequestMsg;
            forceCommit_ = false;

            // localTxContext_ is not checked because null is allowed and means no local
            // transaction; every later use guards against null.
            if (encoder_ == null || bufferManager_ == null || wmqConnectionManager_ == null)
            {
                Exception e = WcfMQExceptionHelper.Create(GetType(), "NULL_OBJECT_WCFCH0007", new object[]
                                                                                              {
                                                                                                  encoder_,
                                                                                                  bufferManager_,
                                                                                                  wmqConnectionManager_
                                                                                              }, this, null,
                                                          "WCF008004");
                if (trace_.EntryEnabled)
                    trace_.throwBlock("<init>WmqRequestContext(WmqReplyChannel,Message,WmqMessageDetails)", e, 2);
                throw e;
            }

            // The reply details come from the request details; if the request names nowhere to
            // reply to, construction fails with a CommunicationException that quotes the channel's
            // Via address.
            wcfRequestMsgDetails_ = wcfRequestMsgDetails.ConvertToReply();
            if (!wcfRequestMsgDetails_.DestinationSet) // No destination?
            {
                Exception e = WcfMQExceptionHelper.Create(typeof (CommunicationException), "NO_REPLY_DEST_WCFCH0303",
                                                          new object[]
                                                          {
                                                              parent_.Via.OriginalString
                                                          }, this, null);
                if (trace_.EntryEnabled)
                    trace_.throwBlock("<init>WmqRequestContext(WmqReplyChannel,Message,WmqMessageDetails)", e, 3);

                throw e;
            }
            // The connection manager is opened as the last step, and the flag set right after it
            // is what lets Close or Abort close it once.
            wmqConnectionManager_.Open();
            wmqConnectionManagerActive_ = true;
            if (trace_.EntryEnabled)
                trace_.Exit("<init>WmqRequestContext(WmqReplyChannel,Message,WmqMessageDetails)");
        }

        #endregion

        #region RequestContext - Instance - properties

        public override Message RequestMessage
        {
            get { return wcfRequestMsg_; }
        }

        #endregion

        #region RequestContext - methods

        /// <summary>
        /// Aborting finishes any local transaction first: a reply that failed while isOpen was
        /// false set forceCommit_, so its work is committed; otherwise the work is rolled back.
        /// </summary>
        public override void Abort()
        {
            if (trace_.EntryEnabled) trace_.Entry("Abort()");

            // Complete transaction
            if (localTxContext_ != null)
            {
                if (forceCommit_)
                    localTxContext_.Commit();
                else
                    localTxContext_.Rollback();
                // Completing the transaction and then clearing the field stops a later Close or
                // Abort from touching the same transaction again.
                localTxContext_.Complete();
                localTxContext_ = null;
            }

            // Abort async operation
            Exception abortException =
                WcfMQExceptionHelper.Create(typeof (CommunicationObjectAbortedException), "CHANNEL_ABORTED_WCFCH0330",
                                            new object[]
                                            {
                                                parent_.Via.OriginalString
                                            }, this);

            // Any send still queued on the helper fails with this
            // CommunicationObjectAbortedException, which names the channel address.
            asyncIOHelper_.Abort(abortException);

            // The flag is cleared before closing so that a second Abort, or a Close after Abort,
            // leaves the connection manager alone; Abort passes false where Close passes true.
            if (wmqConnectionManagerActive_)
            {
                wmqConnectionManagerActive_ = false;
                wmqConnectionManager_.Close(false);
            }

            if (trace_.EntryEnabled) trace_.Exit("Abort()");
        }

        public override void Close()
        {
            if (trace_.EntryEnabled) trace_.Entry("Close()");
            
            Close(TimeSpan.MaxValue);
            
            if (trace_.EntryEnabled) trace_.Exit("Close()");
        }

        public override void Close(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("Close(TimeSpan)", new object[] {timeout});
            try
            {
                // Queued replies are waited on first, within the timeout, so a send that is still
                // running can commit before the transaction is completed here.
                asyncIOHelper_.Close(timeout);
                // Complete transaction
                if (localTxContext_ != null)
                {
                    // Unlike Abort, Close never calls Rollback; a transaction that was neither
                    // committed by a reply nor forced is just completed.
                    if (forceCommit_)
                        localTxContext_.Commit();
                    localTxContext_.Complete();
                    localTxContext_ = null;
                }

                if (wmqConnectionManagerActive_)
                {
                    wmqConnectionManagerActive_ = false;
                    wmqConnectionManager_.Close(true);
                }
            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("Close(TimeSpan)", e);
                // Any failure while closing, including a timeout from the helper, is rethrown as a
                // communication exception for the CLOSE operation that names the channel address.
                Exception ne = WcfMQExceptionHelper.ThrowCommsException(OperationType.CLOSE, e, parent_.Via.OriginalString, this);
                if (trace_.EntryEnabled) trace_.throwBlock("Close(TimeSpan)", ne);
                throw ne;
            }

            if (trace_.EntryEnabled) trace_.Exit("Close(TimeSpan)");
        }

        public override void Reply(Message message)
        {
            if (trace_.EntryEnabled) trace_.Entry("Reply(Message)", new object[] {message});
            // TimeSpan.MaxValue is passed as the timeout for a reply with no limit.
            Reply(message, TimeSpan.MaxValue);
            if (trace_.EntryEnabled) trace_.Exit("Reply(Message)");
        }

        public override void Reply(Message message, TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("Reply(Message,TimeSpan)", new object[] {message, timeout});
            // The synchronous reply reuses the asynchronous path so that both share one send and
            // one error-handling route.
            IAsyncResult r = BeginReply(message, timeout, null, null);
            EndReply(r);
            if (trace_.EntryEnabled) trace_.Exit("Reply(Message,TimeSpan)");
        }


        public override IAsyncResult BeginReply(Message message, AsyncCallback callback, object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("BeginReply(Message,AsyncCallback,object)", new object[] {message, callback, state});
            IAsyncResult result = BeginReply(message, TimeSpan.MaxValue, callback, state);
            if (trace_.EntryEnabled) trace_.Exit("BeginReply(Message,AsyncCallback,object)", result);
            return result;
        }


        public override IAsyncResult BeginReply(Message message, TimeSpan timeout, AsyncCallback callback,
                                                object state)
        {
            // The timeout is checked before the operation is built, so an invalid timeout throws
            // at once and nothing is queued.
            if (trace_.EntryEnabled) trace_.Entry("BeginReply(Message,TimeSpan,AsyncCallback,object)", new object[] {message, timeout, callback, state});

            // setup for anonymous method
            WcfMQExceptionHelper.ValidateTimeout(timeout);

            // Perform async operation
            AsyncIOOperation op = delegate(AsyncTimedResult ar, object param)
                                  {
                                      if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new object[] {ar, param});
                                      // param is the reply message that BeginAsync was given;
                                      // anything that is not a Message is rejected, while a null
                                      // param gets past this check.
                                      if (param != null && !(param is Message))
                                      {
                                          Exception e1 = WcfMQExceptionHelper.Create(GetType(), "NULL_OBJECT_WCFCH0007",
                                                                                     new object[] {param}, this, null,
                                                                                     "WCF008002", "BeginReply", "%C%");
                                          if (trace_.EntryEnabled)
                                              trace_.throwBlock("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e1);

                                          throw e1;
                                      }
                                      Message wcfReplyMsg = (Message) param;
                                      bool isOpen = false;
                                      try
                                      {
                                          if (trace_.DebugEnabled)
                                              trace_.Debug("In RequestContext,BeginReply,invoking connectionManager.Send()", Array.Empty<object>());
                                          // The reply goes to the destination taken from the
                                          // request details, with the reply message descriptor
                                          // built in the constructor; isOpen, set by Send, decides
                                          // which failure path runs below.
                                          wmqConnectionManager_.Send(wcfReplyMsg, wcfRequestMsgDetails_.Destination,
                                                                     null, wcfRequestMsgDetails_.ReplyMqmd,
                                                                     out isOpen);
                                          // On success the local transaction is committed here,
                                          // inside the operation, so the receive and the reply are
                                          // committed together.
                                          if (localTxContext_ != null)
                                              localTxContext_.Commit();
                                          ar.SetCompletedAsSuccess(null, false);
                                      }
                                      catch (Exception asyncIOReplyException)
                                      {
                                          if (trace_.EntryEnabled)
                                              trace_.catchBlock("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", asyncIOReplyException);

                                          // When isOpen is true the whole channel is faulted and
                                          // the transaction rolled back; when it is false the
                                          // transaction is left open with forceCommit_ set, so
                                          // Close or Abort commits it later.
                                          if (isOpen)
                                          {
                                              parent_.TriggerFaultState();
                                              if (localTxContext_ != null)
                                                  localTxContext_.Rollback();
                                          }
                                          else
                                          {
                                              if (localTxContext_ != null)
                                                  forceCommit_ = true;
                                          }
                                          // The failure is stored on the result instead of being
                                          // thrown, and EndReply reports it to the caller.
                                          ar.SetCompletedAsFailure(asyncIOReplyException, false);
                                      }
                                      if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                                  };

            // The message is passed as the operation's parameter, and Concurrent mode is requested
            // for this send.
            IAsyncResult retValDummy = asyncIOHelper_.BeginAsync(op, message, AsyncIOHelper.RunMode.Concurrent, timeout,
                                                                 callback, state);

            if (trace_.EntryEnabled) trace_.Exit("BeginReply(Message,TimeSpan,AsyncCallback,object)", retValDummy);
            return retValDummy;
        }

        public override void EndReply(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("EndReply(IAsyncResult)", new object[] {result});

            Exception exception;
            string exceptionString;
            object exceptionParam;
            asyncIOHelper_.EndAsync(result, out exception, out exceptionString, out exceptionParam);
            // exceptionParam is expected to be the message that was given to BeginReply; any other
            // type is treated as an internal error.
            if (exceptionParam != null && !(exceptionParam is Message))
            {
                Exception e = WcfMQExceptionHelper.Create(GetType(), "NULL_OBJECT_WCFCH0007",
                                                          new object[] {exceptionParam}, this, null, "WCF008003",
                                                          "EndReply", "%C%");
                if (trace_.EntryEnabled)
                    trace_.throwBlock("EndReply(IAsyncResult)", e, 1);
                throw e;
            }

            try
            {
                // An empty string stands in for a missing destination, because it is only used in
                // the text of the error.
                string dest = (wcfRequestMsgDetails_.Destination != null) ? wcfRequestMsgDetails_.Destination.ToString() : "";
                // This throws if the send failed or timed out, and returns normally on success.
                WcfMQExceptionHelper.CheckAsyncOpExceptionAndTimeout(OperationType.SEND, exception, exceptionString, dest, this);
            }
            catch (Exception exc)
            {

                if (trace_.EntryEnabled) trace_.catchBlock("EndReply(IAsyncResult)", exc);

                // Our buffer was not taken, so we are responsible for closeing it
                if (exceptionParam != null)
                    ((Message) exceptionParam).Close();
                // A bare throw keeps the original exception and its stack trace once the message
                // has been closed.
                throw;
            }

            if (trace_.EntryEnabled) trace_.Exit("EndReply(IAsyncResult)");
        }

        #endregion

        #region Static - data

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqRequestContext));
        protected static string objectId = String.Empty;

        #endregion

        #region Instance - data

        /// <summary>
        /// The reply channel that received the request; it supplies the Via address for errors and
        /// is faulted when a reply fails while isOpen is true.
        /// </summary>
        private WmqReplyChannel parent_;

        private BufferManager bufferManager_;
        private MessageEncoder encoder_;
        private AsyncIOHelper asyncIOHelper_;
        private Message wcfRequestMsg_;
        private WmqMessageDetails wcfRequestMsgDetails_;
        private IWmqConnectionManager wmqConnectionManager_;
        /// <summary>
        /// True from the end of the constructor until the first Close or Abort; it guards the
        /// single close of the connection manager.
        /// </summary>
        private bool wmqConnectionManagerActive_;
        /// <summary>
        /// Null when there is no local transaction or once Close or Abort has completed it.
        /// </summary>
        private LocalTransactionManager.TransactionContext localTxContext_;
        /// <summary>
        /// Set only by a failed reply where isOpen was false; it makes Close and Abort commit
        /// instead of completing without a commit or rolling back.
        /// </summary>
        private bool forceCommit_;

        #endregion
    }
}
