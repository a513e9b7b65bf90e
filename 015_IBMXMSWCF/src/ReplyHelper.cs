/*
 * Routes replies arriving on one connection to the requesters waiting for them. The constructor
 * takes the connection manager, encoder and buffer manager from the parent channel. It then starts
 * a background thread running Run, which blocks in Receive and matches each received message to an
 * AsyncTimedResult by correlation ID. Callers must register with AddRequester before their reply
 * comes back, since a reply with no matching entry is only traced and dropped. When Run ends, it
 * completes every requester still registered, and if it ended on an error it stores that error so
 * later AddRequester calls fail at once.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
namespace IBM.XMS.WCF
{
    /// <summary>
    /// Receives replies on a background thread and hands each one to the
    /// requester waiting for its correlation ID.
    /// </summary>
    public class ReplyHelper
    {
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(ReplyHelper));

        /// <summary>
        /// Guards threadExitException_ and makes the check-then-add in AddRequester atomic with the
        /// exit sweep in Run's finally block. A new requester is therefore either refused with the
        /// stored error or is already in the table when the sweep takes its snapshot.
        /// </summary>
        private Object stateLock_ = new Object();

        private IConnectionManager xmsConnectionManager_;
        private MessageEncoder encoder_;
        private BufferManager bufferManager_;
        private XmsRequestChannel parent_;
        private Thread workerThread_;
        /// <summary>
        /// Set only when Run exits on an error; it stays null after a close.
        /// </summary>
        private Exception threadExitException_;
        /// <summary>
        /// Maps correlation ID strings to AsyncTimedResult requesters; the synchronized wrapper
        /// lets Run read it without taking stateLock_.
        /// </summary>
        private Hashtable requestors_;

        internal ReplyHelper(XmsRequestChannel parent)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>ReplyHelper(XmsRequestChannel)", parent);
            if (parent == null)
            {
                FFDCHelper.WriteFFST("ReplyHelper.constructor", "WCF011002", this, parent);
            }
            this.parent_ = parent;
            xmsConnectionManager_ = parent_.ConnectionManager;
            encoder_ = parent_.Encoder;
            bufferManager_ = parent_.BufferManager;
            if (xmsConnectionManager_ == null || bufferManager_ == null || encoder_ == null)
            {
                FFDCHelper.WriteFFST("ReplyHelper.constructor", "WCF011003", this, xmsConnectionManager_, bufferManager_, encoder_);
            }
            requestors_ = Hashtable.Synchronized(new Hashtable());
            workerThread_ = new Thread(new ThreadStart(Run));
            // A background thread does not keep the process alive, which matters because it blocks
            // in Receive with no timeout and ends only when Run returns.
            workerThread_.IsBackground = true;
            workerThread_.Name = GetType() + " ReplyThread";
            workerThread_.Start();
            if (trace_.EntryEnabled) trace_.Exit("<init>ReplyHelper(XmsRequestChannel)");
        } // end of <init>ReplyHelper(XmsRequestChannel)

        /// <summary>
        /// Registers a requester under its correlation ID. A duplicate ID makes Hashtable.Add throw
        /// ArgumentException, which is written as an FFDC record rather than passed on, so the
        /// first requester keeps the entry. A null ID is caught the same way, because
        /// ArgumentNullException derives from ArgumentException.
        /// </summary>
        public void AddRequester(String correlId, AsyncTimedResult requestor)
        {
            if (trace_.EntryEnabled) trace_.Entry("AddRequester(String,AsyncTimedResult)", correlId, requestor);
            try
            {
                lock (stateLock_)
                {
                    // If the worker thread has died, fail this request immediately
                    if (threadExitException_ != null)
                    {
                        if (trace_.EntryEnabled) trace_.throwBlock("AddRequester(String,AsyncTimedResult)", threadExitException_);
                        // Rethrows the error that ended the worker thread, so the caller learns at
                        // once that no reply will be delivered.
                        throw threadExitException_;
                    }
                    requestors_.Add(correlId, requestor);
                }
            }
            catch (ArgumentException)
            {
                // A requester with the same correlation ID is already registered
                FFDCHelper.WriteFFST("ReplyHelper.AddRequestor", "WCF011001", this, correlId, requestor); // FFDC
            }
            if (trace_.EntryEnabled) trace_.Exit("AddRequester(String,AsyncTimedResult)");
        } // End of AddRequester(String,AsyncTimedResult)

        public void RemoveRequester(String correlId)
        {
            if (trace_.EntryEnabled) trace_.Entry("RemoveRequester(String)", correlId);
            lock (stateLock_)
            {
                requestors_.Remove(correlId);
            }
            if (trace_.EntryEnabled) trace_.Exit("RemoveRequester(String)");
        } // End of RemoveRequester(String)

        // worker thread routine
        private void Run()
        {
            // Loops until a close error, an unexpected exception, or a failure that nobody waits
            // for. lastReceiveException is null at the top of every pass, because a stored failure
            // is either delivered and cleared or ends the loop. Requesters are never removed here;
            // the caller removes them with RemoveRequester.
            if (trace_.EntryEnabled) trace_.Entry("Run()");
            Exception lastReceiveException = null;
            try
            {
                while (true)
                {
                    AsyncTimedResult matchingRequester = null;
                    Message message = null;
                    XmsMessageDetails xmsMsgDetails = null;
                    bool extraMsgWaiting = false;
                    bool backoutRequested = false;
                    try
                    {
                        message = xmsConnectionManager_.Receive(
                            TimeSpan.MaxValue,
                            null,
                            out xmsMsgDetails,
                            out extraMsgWaiting,
                            out backoutRequested);
                    }
                    catch (Exception e)
                    {
                        if (trace_.EntryEnabled) trace_.catchBlock("Run()", e, 1);
                        // A receive failure with this XMS error code is treated as the channel
                        // closing. The thread returns with lastReceiveException null, so the
                        // finally block completes pending requesters as successes with a null
                        // message; any other failure is kept for delivery below.
                        if (e is XMSException && String.CompareOrdinal(
                            "CANNOT_USE_OBJ_WCFCH0003", ((XMSException)e).ErrorCode) == 0)
                        {
                            if (trace_.DebugEnabled) trace_.Debug("ReplyHelper Closing");
                            return;
                        }
                        else
                        {
                            lastReceiveException = e;
                        }
                    }
                    // The lookup runs whether or not Receive threw, so a failure reaches a
                    // specific requester only if correlation details came back with it.
                    if (xmsMsgDetails != null && xmsMsgDetails.CorrelationIdSet)
                    {
                        matchingRequester = (AsyncTimedResult)requestors_[xmsMsgDetails.CorrelationId];
                    }
                    if (message != null)
                    {
                        if (matchingRequester != null)
                        {
                            matchingRequester.SetCompletedAsSuccess(message, false);
                        }
                        else
                        {
                            if (trace_.DebugEnabled) trace_.Debug(
                                "WARNING - Reply received with no requestor matching the correlID", xmsMsgDetails.CorrelationId);
                        }
                    }
                    else if (lastReceiveException != null)
                    {
                        if (matchingRequester != null)
                        {
                            Exception ex = ExceptionHelper.Create(typeof(CommunicationException),
                               "BAD_REPLY_MSG_WCFCH0318",
                               new Object[] { ((IRequestChannel)parent_).Via.OriginalString },
                               trace_, this, lastReceiveException);
                            matchingRequester.SetCompletedAsFailure(ex, false);
                            // Cleared so the next pass starts clean.
                            lastReceiveException = null;
                        }
                        else
                        {
                            // Returning with lastReceiveException still set makes the finally
                            // block fail every registered requester with it and record it in
                            // threadExitException_.
                            return; // nobody waiting, no need to receive
                        }
                    }
                    else
                    {
                        // With neither a message nor an error, the loop simply receives again.
                        if (trace_.DebugEnabled) trace_.Debug(
                            "WARNING - Recieve returned without an exception or message", null);
                    }
                }
            }
            catch (Exception exInOpenLoop)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("Run()", exInOpenLoop, 2);
                lastReceiveException = exInOpenLoop;
            }
            finally
            {
                // now that the thread is exiting, complete all pending receives
                lock (stateLock_)
                {
                    // Completions run over a snapshot, so entries removed while completing (for
                    // example by RemoveRequester on this same thread, which can re-enter
                    // stateLock_) do not disturb the enumeration.
                    Hashtable requestersClone = (Hashtable)requestors_.Clone();
                    if (lastReceiveException != null)
                    {
                        foreach (Object requester in requestersClone.Values)
                        {
                            ((AsyncTimedResult)requester).SetCompletedAsFailure(lastReceiveException, false);
                        }
                        threadExitException_ = lastReceiveException;
                    }
                    else
                    {
                        foreach (Object requester in requestersClone.Values)
                        {
                            ((AsyncTimedResult)requester).SetCompletedAsSuccess(null, false);
                        }
                    }
                }
            }
        } // End of run()

    } // End of Replyhelper

} // End of namespace IBM.XMS.WCF
