/*
 * Matches replies to outstanding requests for one request channel. A background thread loops
 * receiving from the WMQ or XMS connection manager, whichever the constructor supplied. It
 * completes the AsyncTimedResult registered under each reply's correlation id. Callers register
 * with AddRequester before a reply can arrive and unregister with RemoveRequester. stateLock_
 * serialises registration against the thread's final cleanup. When the loop ends, every
 * still-registered requester is completed: as a failure if an exception was recorded, otherwise as
 * a success with a null message. A recorded exception also makes later AddRequester calls throw.
 */
using System;
using System.Collections;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IBM.WMQ.WCF
{
    public class ReplyHelper
    {
        /// <summary>
        /// Exactly one of the two connection managers is set, depending on the constructor used;
        /// Run uses the WMQ manager whenever it is non-null.
        /// </summary>
        private IConnectionManager xmsConnectionManager_;
        private IWmqConnectionManager wmqConnectionManager_;
        private MessageEncoder encoder_;
        private BufferManager bufferManager_;
        /// <summary>
        /// Only one parent channel is set; Run uses whichever is non-null to build the failure
        /// message from its Via address.
        /// </summary>
        private WmqRequestChannel wmqRequestChannel_;
        private XmsRequestChannel xmsRequestChannel_;
        protected string objectId = String.Empty;

        private Thread workerThread_;
        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/common/ReplyHelper.cs";

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(ReplyHelper));

        /// <summary>
        /// Set only by Run's finally block when the loop ended with a recorded exception; from then
        /// on AddRequester rethrows it.
        /// </summary>
        private Exception threadExitException_;
        /// <summary>
        /// Maps correlation id strings to AsyncTimedResult objects; it is wrapped with
        /// Hashtable.Synchronized so the receive thread's lookups do not take stateLock_.
        /// </summary>
        private Hashtable requestors_;
        /// <summary>
        /// Because AddRequester and Run's finally both hold this lock, a registration cannot
        /// interleave with the final snapshot and completion of pending requesters.
        /// </summary>
        private object stateLock_ = new Object();

        /// <summary>
        /// All validation happens before the worker thread is created, so a constructor that throws
        /// leaves no receive thread running.
        /// </summary>
        internal ReplyHelper(WmqRequestChannel parent)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>ReplyHelper(WmqRequestChannel)",parent);
            }
            objectId = this.GetType().ToString() + "#" + this.GetHashCode().ToString("X8");
            if (parent == null)
            {
                ArgumentNullException except = (ArgumentNullException)WcfMQExceptionHelper.Create(typeof(ArgumentNullException), "NULL_OBJECT_WCFCH0007", new Object[] { parent }, this, null, "WCF011002", "ReplyHelper", "%C%");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>ReplyHelper(WmqRequestChannel)", except, 1);
                }
                throw except;
            }
            wmqRequestChannel_ = parent;
            wmqConnectionManager_ = wmqRequestChannel_.ConnectionManager;
            encoder_ = wmqRequestChannel_.Encoder;
            bufferManager_ = wmqRequestChannel_.BufferManager;
            if (wmqConnectionManager_ == null || bufferManager_ == null || encoder_ == null)
            {
                NullReferenceException except = (NullReferenceException)WcfMQExceptionHelper.Create(typeof(NullReferenceException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { wmqConnectionManager_, bufferManager_, encoder_ }, this, null, "WCF011003", "ReplyHelper", "%C%");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>ReplyHelper(WmqRequestChannel)", except, 2);
                }
                throw except;
            }
            Hashtable tHashtable = new Hashtable();
            requestors_ = Hashtable.Synchronized(tHashtable);
            workerThread_ = new Thread(new ThreadStart(this.Run));
            // A background thread does not keep the process alive. Starting it here means replies
            // are consumed from construction onward.
            workerThread_.IsBackground = true;
            workerThread_.Name = this.GetType().ToString() + " ReplyThread";
            workerThread_.Start();
            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>ReplyHelper(WmqRequestChannel)");
            }
        }
        /// <summary>
        /// Unlike the WMQ constructor, this one records a null parent or missing members as an FFST
        /// and carries on instead of throwing.
        /// </summary>
        internal ReplyHelper(XmsRequestChannel parent)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>ReplyHelper(XmsRequestChannel)",parent);
            }
            if (parent == null)
            {
                FFDCHelper.WriteFFST("ReplyHelper.constructor", "WCF011002", this, new object[] { parent });
            }
            xmsRequestChannel_ = parent;
            xmsConnectionManager_ = xmsRequestChannel_.ConnectionManager;
            encoder_ = xmsRequestChannel_.Encoder;
            bufferManager_ = xmsRequestChannel_.BufferManager;
            if (xmsConnectionManager_ == null || bufferManager_ == null || encoder_ == null)
            {
                FFDCHelper.WriteFFST("ReplyHelper.constructor", "WCF011003", this, new object[] { xmsConnectionManager_, bufferManager_, encoder_ });
            }
            Hashtable tHashtable = new Hashtable();
            requestors_ = Hashtable.Synchronized(tHashtable);
            workerThread_ = new Thread(new ThreadStart(this.Run));
            workerThread_.IsBackground = true;
            workerThread_.Name = this.GetType().ToString() + " ReplyThread";
            workerThread_.Start();
            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>ReplyHelper(XmsRequestChannel)");
            }
        }
        /// <summary>
        /// A duplicate correlId makes Hashtable.Add throw ArgumentException, which is rewrapped as
        /// CANNOT_USE_OBJ with probe WCF011001. After the receive thread has failed, the stored
        /// exit exception is thrown instead.
        /// </summary>
        public void AddRequester(string correlId, AsyncTimedResult requestor)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("AddRequester(String,AsyncTimedResult)",correlId,requestor);
            }
            try
            {
                lock (stateLock_)
                {
                    if (threadExitException_ != null)
                    {
                        if (trace_.EntryEnabled)
                        {
                            trace_.throwBlock("AddRequester(String,AsyncTimedResult)", threadExitException_, 1);
                        }
                        throw threadExitException_;
                    }
                    requestors_.Add(correlId, requestor);
                }
            }
            catch (ArgumentException ae)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.catchBlock("AddRequester(String,AsyncTimedResult)", ae);
                }
                ArgumentException except = (ArgumentException)WcfMQExceptionHelper.Create(ae.GetType(), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { correlId, requestor }, this, ae, "WCF011001");
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("AddRequester(String,AsyncTimedResult)", except, 2);
                }
                throw except;
            }
            if (trace_.EntryEnabled)
            {
                trace_.Exit("AddRequester(String,AsyncTimedResult)");
            }
        }
        public void RemoveRequester(string correlId)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("RemoveRequester(String)",correlId);
            }
            lock (stateLock_)
            {
                // Removing an absent key does nothing, so calling this twice or after the thread
                // has exited is harmless.
                requestors_.Remove(correlId);
            }
            if (trace_.EntryEnabled)
            {
                trace_.Exit("RemoveRequester(String)");
            }
        }
        private void Run()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Run()");
            }
            Exception reportedException = null;
            try
            {
                // The loop ends only through a break or an exception escaping to the outer catch.
                for (; ; )
                {
                    AsyncTimedResult requestor = null;
                    Message replyMsg = null;
                    WmqMessageDetails wmqMessageInfo = null;
                    bool batchedMessage = false;
                    bool lastMessageInBatch = false;
                    XmsMessageDetails xmsMessageInfo = null;
                    try
                    {
                        if (wmqConnectionManager_ != null)
                            replyMsg = wmqConnectionManager_.Receive(TimeSpan.MaxValue, null, null, out wmqMessageInfo, out batchedMessage, out lastMessageInBatch);
                        else
                            replyMsg = xmsConnectionManager_.Receive(TimeSpan.MaxValue, null, out xmsMessageInfo, out batchedMessage, out lastMessageInBatch);
                    }
                    catch (Exception receiveEx)
                    {
                        if (trace_.EntryEnabled)
                        {
                            trace_.catchBlock("Run()", receiveEx, 1);
                        }
                        // These three cases mean the connection is closing. They break without
                        // recording an exception, so the finally block completes pending
                        // requesters as successes with a null message.
                        if (receiveEx is IBM.XMS.XMSException && "CANNOT_USE_OBJ_WCFCH0003" == ((IBM.XMS.XMSException)receiveEx).ErrorCode)
                        {
                            if (trace_.DebugEnabled)
                            {
                                trace_.Debug("ReplyHelper Closing");
                            }
                            break;
                        }
                        else if (receiveEx is WCFException && "CANNOT_USE_OBJ_WCFCH0003" == ((WCFException)receiveEx).WCFErrorCode)
                        {
                            break;
                        }
                        else if (receiveEx is InvalidOperationException)
                        {
                            if (trace_.DebugEnabled)
                            {
                                trace_.Debug("Just breaking, since the connection will be closed ");
                            }
                            break;

                        }
                        // Any other receive failure is recorded, and the loop tries to pin it to a
                        // requester below.
                        reportedException = receiveEx;
                    }
                    // XMS replies are looked up by CorrelationId and WMQ replies by
                    // CorrelationIdString. A reply with no correlation id, or with an unregistered
                    // one, leaves requestor null.
                    if (xmsMessageInfo != null && xmsMessageInfo.CorrelationIdSet)
                        requestor = (AsyncTimedResult)requestors_[xmsMessageInfo.CorrelationId];
                    if (wmqMessageInfo != null && wmqMessageInfo.CorrelationIdSet)
                        requestor = (AsyncTimedResult)requestors_[wmqMessageInfo.CorrelationIdString];

                    // A reply with no matching requester is dropped. A matched requester stays in
                    // the table until its owner calls RemoveRequester.
                    if (replyMsg != null)
                    {
                        if (requestor != null)
                        {
                            requestor.SetCompletedAsSuccess(replyMsg, false);
                        }
                    }
                    else if (reportedException != null)
                    {
                        // A failed receive that cannot be tied to a requester ends the loop with
                        // reportedException still set. For example, an unknown receive error with
                        // no message details makes the finally block fail every pending requester
                        // and set threadExitException_.
                        if (requestor == null)
                        {
                            break;
                        }
                        if (wmqRequestChannel_ != null)
                        {
                            CommunicationException ex = (CommunicationException)WcfMQExceptionHelper.Create(typeof(CommunicationException), "BAD_REPLY_MSG_WCFCH0318", new Object[] { ((IRequestChannel)wmqRequestChannel_).Via.OriginalString }, this, reportedException, null);
                            requestor.SetCompletedAsFailure(ex, false);
                            // Clearing the exception confines this failure to the one matched
                            // requester, and the loop keeps receiving.
                            reportedException = null;
                        }
                        else if (xmsRequestChannel_ != null)
                        {
                            CommunicationException ex = (CommunicationException)WcfMQExceptionHelper.Create(typeof(CommunicationException), "BAD_REPLY_MSG_WCFCH0318", new Object[] { ((IRequestChannel)xmsRequestChannel_).Via.OriginalString }, this, reportedException, null);
                            requestor.SetCompletedAsFailure(ex, false);
                            reportedException = null;
                        }
                    }
                }
                return;
            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.catchBlock("Run()", e, 2);
                }
                // Catches failures outside the receive call, such as a completion callback
                // throwing, so the finally block still fails all pending requesters.
                reportedException = e;
                return;
            }
            finally
            {
                lock (stateLock_)
                {
                    // Completions run over a cloned snapshot of the table; the entries themselves
                    // are left for RemoveRequester.
                    Hashtable oldItems = (Hashtable)requestors_.Clone();
                    if (reportedException != null)
                    {
                        foreach (AsyncTimedResult result in oldItems.Values)
                        {
                            result.SetCompletedAsFailure(reportedException, false);
                        }
                        threadExitException_ = reportedException;
                    }
                    else
                    {
                        foreach (AsyncTimedResult result in oldItems.Values)
                        {
                            result.SetCompletedAsSuccess(null, false);
                        }
                    }
                }
            }
        }
    }
}
