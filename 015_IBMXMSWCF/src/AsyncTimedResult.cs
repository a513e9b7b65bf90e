/*
 * Extends AsyncResult with an optional one-shot timeout and cleanup of a pending request entry.
 * The base class is given a static completion callback. On completion, that callback stops the
 * timer, removes the correlation id from the ReplyHelper and then calls the caller's own callback.
 * If the timer fires first, its callback marks the timer expired and completes the result as timed
 * out, which triggers that same chain.
 */
using System;
using System.Threading;

namespace IBM.XMS.WCF
{
    public class AsyncTimedResult : AsyncResult
    {
        // *** Initialisation methods

        public AsyncTimedResult(TimeSpan timeout, AsyncCallback userCallback, Object userState, ReplyHelper replyHelper, String correlId)
            : base(onCompletionCallback_, userState)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>AsyncTimedResult(TimeSpan,AsyncCallback,object,ReplyHelper,String)", new object[] { timeout, userCallback, userState, replyHelper, correlId });

            // Kept separately because the base holds the static completion callback, which
            // forwards to this one.
            userCallback_ = userCallback;

            // Assign a unique ID
            uniqueID_ = Interlocked.Increment(ref uniqueIDSeed_);

            replyHelper_ = replyHelper;
            correlId_ = correlId;

            // Set timeout state
            this.timeout_ = timeout;
            // TimeSpan.MaxValue means wait without limit: no timer is made, and DisableTimer
            // reports MaxValue.
            timerEnabled_ = timeout != TimeSpan.MaxValue;

            // Create timeout timer if required
            if (timerEnabled_)
            {
                // The deadline lets DisableTimer compute the time left; with a 30 second timeout
                // disabled after 12 seconds it returns about 18 seconds.
                timerEnd_ = DateTime.Now.AddTicks(timeout.Ticks);
                // A period of -1 milliseconds makes the timer fire once, after timeout, with this
                // instance as state.
                timer_ = new Timer(onTimerCallback_, this, timeout, TimeSpan.FromMilliseconds(-1.0));
            }

            if (trace_.EntryEnabled) trace_.Exit("<init>AsyncTimedResult(TimeSpan,AsyncCallback,object,ReplyHelper,String)");
        }

        // *** DOTNET object property methods

        // Unique ID

        public long UniqueID
        {
            get
            {
                return uniqueID_;
            }
        }

        public TimeSpan Timeout
        {
            get
            {
                return timeout_;
            }
        }

        // *** Timer methods

        public TimeSpan DisableTimer()
        {
            if (trace_.EntryEnabled) trace_.Entry("DisableTimer()");
            TimeSpan retVal;

            // Disable the timer if applicable
            if (!timerEnabled_)
            {
                retVal = TimeSpan.MaxValue;
            }
            else if (timerExpired_)
            {
                // After expiry no time is left, so Zero is returned without touching the timer.
                retVal = TimeSpan.Zero;
            }
            else
            {
                // Stops further firing; clearing timerEnabled_ makes any later call return
                // MaxValue.
                timer_.Change(-1, -1);
                timer_ = null;
                timerEnabled_ = false;

                // Compute any remaining timeout time and return as Timespan
                long ticks = timerEnd_.Ticks - DateTime.Now.Ticks;
                // Clamped at zero when the deadline has passed but the timer callback has not yet
                // marked the timer expired.
                retVal = new TimeSpan(Math.Max(0L, ticks));
            }

            if (trace_.EntryEnabled) trace_.Exit("DisableTimer()", retVal);
            return retVal;
        }

        // *** Completion

        public void NotifyCompletion()
        {
            if (trace_.EntryEnabled) trace_.Entry("NotifyCompletion()");

            if (replyHelper_ != null && correlId_ != null)
            {
                // A result built without a ReplyHelper or correlation id skips this cleanup.
                replyHelper_.RemoveRequester(correlId_);
            }

            if (trace_.EntryEnabled) trace_.Exit("NotifyCompletion()");
        }

        // *** Internal

        // Request completion callback

        static void OnCompletionCallback(IAsyncResult ar)
        {
            AsyncTimedResult self = (AsyncTimedResult)ar;


            // On a timeout completion timerExpired_ is already set, so this returns Zero and
            // leaves the timer alone.
            self.DisableTimer();

            // Notify that this request is done for reply helper cleanup
            self.NotifyCompletion();

            // Invoke user supplied callback if supplied.
            if (self.userCallback_ != null)
            {
                self.userCallback_(ar);
            }
        }

        // Request timeout timer callback

        static void OnTimerCallback(Object state)
        {
            AsyncTimedResult self = (AsyncTimedResult)state;

            // Exceptions thrown during completion, including from the user callback that
            // SetCompletedAsTimeout runs on this timer thread, are discarded.
            try
            {
                // Set as timeout & completed

                self.timerExpired_ = true;
                // Returns false if a reply completed first; then only the NotifyCompletion call in
                // the finally block has any effect.
                self.SetCompletedAsTimeout(false);
            }
            catch
            {
            }
            finally
            {
                // Notify that this request is done for reply helper cleanup
                self.NotifyCompletion();
            }
        }


        // Private Data

        static readonly TraceHelper trace_ = new TraceHelper(typeof(AsyncTimedResult));

        static long uniqueIDSeed_ = 0L;
        /// <summary>
        /// Static delegates are used because the base constructor call cannot refer to an instance
        /// method of the object being built.
        /// </summary>
        static System.Threading.TimerCallback onTimerCallback_ = new System.Threading.TimerCallback(OnTimerCallback);
        static AsyncCallback onCompletionCallback_ = new AsyncCallback(OnCompletionCallback);

        Timer timer_;
        DateTime timerEnd_;
        TimeSpan timeout_;
        bool timerExpired_;
        bool timerEnabled_;
        AsyncCallback userCallback_;
        long uniqueID_;

        ReplyHelper replyHelper_;
        string correlId_;
    }
}
