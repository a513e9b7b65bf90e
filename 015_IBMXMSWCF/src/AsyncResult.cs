/*
 * Implements IAsyncResult as a one-shot completion record. A producer calls one of the
 * SetCompletedAs methods to record a result, an exception or a timeout, and a consumer calls End
 * to block until that happens and read the outcome. Only the first completion is kept; later calls
 * return false and change nothing. The wait handle is created lazily under a lock. It is signalled
 * on completion if it already exists, or created already signalled if completion came first.
 */
using System;
using System.Threading;

namespace IBM.XMS.WCF
{
    public class AsyncResult : IAsyncResult
    {

        // *** Initialisation methods

        public AsyncResult(AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>AsyncResult(AsyncCallback,object)", new object[] { callback, state });

            // A null callback is allowed; SetCompleted then only records the outcome.
            callback_ = callback;
            state_ = state;

            if (trace_.EntryEnabled) trace_.Exit("<init>AsyncResult(AsyncCallback,object)");
        }


        // *** Set completion state

        public bool SetCompletedAsSuccess(Object result, bool completedSynchronously)
        {
            if (trace_.EntryEnabled) trace_.Entry("SetCompletedAsSuccess(object,Boolean)", new object[] { result, completedSynchronously });

            // Returns false when the instance was already completed, in which case this result is
            // discarded.
            bool retVal = SetCompleted(result, null, completedSynchronously, false);

            if (trace_.EntryEnabled) trace_.Exit("SetCompletedAsSuccess(object,Boolean)", retVal);
            return retVal;
        }


        public bool SetCompletedAsFailure(Exception exception, bool completedSynchronously)
        {
            if (trace_.EntryEnabled) trace_.Entry("SetCompletedAsFailure(Exception,Boolean)", new object[] { exception, completedSynchronously });

            bool retVal = SetCompleted(null, exception, completedSynchronously, false);

            if (trace_.EntryEnabled) trace_.Exit("SetCompletedAsFailure(Exception,Boolean)", retVal);
            return retVal;
        }


        public bool SetCompletedAsTimeout(bool completedSynchronously)
        {
            if (trace_.EntryEnabled) trace_.Entry("SetCompletedAsTimeout(Boolean)", new object[] { completedSynchronously });

            // A timeout carries neither result nor exception; End reports it only through its
            // timedOut output.
            bool retVal = SetCompleted(null, null, completedSynchronously, true);

            if (trace_.EntryEnabled) trace_.Exit("SetCompletedAsTimeout(Boolean)", retVal);
            return retVal;
        }


        // *** Result retrieval methods

        // This function will block until the AsyncResult completes, but
        // then return the output parameters.
        // N.B. The object that we return is just the return value of the request
        // if it was successful.

        public Object End(out Exception e, out bool timedOut)
        {
            if (trace_.EntryEnabled) trace_.Entry("End(out Exception,out Boolean)", new object[] { "e : out", "timedOut : out" });

            // Wait for operation to complete.
            if (!isCompleted_)
            {
                // Reading AsyncWaitHandle creates the handle if needed, and one built after
                // completion starts signalled, so this wait cannot miss a completion that lands
                // after the isCompleted_ check.
                AsyncWaitHandle.WaitOne();
                // The handle is dropped after one wait, so a later read of AsyncWaitHandle builds
                // a fresh handle that is already signalled.
                AsyncWaitHandle.Close();
                asyncWaitHandle_ = null;
            }

            e = exception_;
            // An exception takes precedence: timedOut is reported only when no exception was
            // recorded, and the result only when neither applies. For example, after
            // SetCompletedAsTimeout, e is null, timedOut is true and null is returned.
            timedOut = (e == null) ? timedOut_ : false;
            Object retVal = ((e == null) && !timedOut) ? result_ : null;

            if (trace_.EntryEnabled) trace_.Exit("End(out Exception,out Boolean)", retVal);
            return retVal;
        }

        public Object End()
        {
            if (trace_.EntryEnabled) trace_.Entry("End()");

            Exception e;
            bool timedOut;
            // The outcome details are discarded, so here a failure or timeout looks the same as a
            // successful null result.
            Object retVal = End(out e, out timedOut);

            if (trace_.EntryEnabled) trace_.Exit("End()", retVal);
            return retVal;
        }


        // *** IAsyncResult implementation
        public Object AsyncState
        {
            get
            {
                return state_;
            }
        }


        public bool CompletedSynchronously
        {
            get
            {
                // Stays false until completion, even if the completing call is about to pass true.
                return isCompleted_ && completedSynchronously_;
            }
        }


        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (asyncWaitHandle_ != null)
                {
                    return asyncWaitHandle_;
                }

                lock (thisLock_)
                {
                    if (asyncWaitHandle_ == null)
                    {
                        // Starting signalled when already completed keeps a late waiter from
                        // blocking, because SetCompleted only signals a handle that existed at
                        // completion time.
                        asyncWaitHandle_ = new ManualResetEvent(isCompleted_);
                    }
                }

                return asyncWaitHandle_;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return isCompleted_;
            }
        }


        // *** Internal

        private bool SetCompleted(Object result, Exception exception, bool completedSynchronously, bool timedOut)
        {
            if (trace_.EntryEnabled) trace_.Entry("SetCompleted(object,Exception,Boolean,Boolean)", new object[] { result, exception, completedSynchronously, timedOut });

            lock (thisLock_)
            {
                // First completion wins: when a timeout races with a reply, whichever arrives
                // second gets false.
                if (isCompleted_)
                {
                    if (trace_.EntryEnabled) trace_.Exit("SetCompleted(object,Exception,Boolean,Boolean)", false, 1);
                    return false;
                }

                completedSynchronously_ = completedSynchronously;
                exception_ = exception;
                timedOut_ = timedOut;
                result_ = result;
                isCompleted_ = true;

                // Any handle already created is signalled, since a caller may be waiting on it.
                if (asyncWaitHandle_ != null)
                {
                    asyncWaitHandle_.Set();
                }
            }

            // Runs after the lock is released and only in the call that completed the instance, so
            // the callback runs at most once.
            if (callback_ != null)
            {
                callback_(this);
            }

            if (trace_.EntryEnabled) trace_.Exit("SetCompleted(object,Exception,Boolean,Boolean)", true, 2);
            return true;
        }


        // *** Private

        private static readonly TraceHelper trace_ = new TraceHelper(typeof(AsyncResult));

        private AsyncCallback callback_;
        private Object state_;

        private bool completedSynchronously_;

        private bool timedOut_;
        private bool isCompleted_;

        private object thisLock_ = new object();
        private ManualResetEvent asyncWaitHandle_;

        // Set by SetComplete...
        private Exception exception_;
        private Object result_;
    }
}
