using System;
using System.Threading;
using IBM.WMQ.WCF;

namespace IBM.WMQ.WCF
{
	/// <summary>
	/// Provides a mechanism to wait for completion until a particular <code>TimeSpan</code>. 
	/// Provides an implementation for the <code>IAsyncResult</code> as well and the 
	/// mechanism for notifying users of timeout.
	/// </summary>
	/// 
	public class AsyncTimedResult : AsyncResult
	{
		private static readonly TraceHelper trace_ = new TraceHelper(typeof(AsyncTimedResult));

		/// <summary>
		/// Constructs a result that times out after the given timeout unless the timeout
		/// is TimeSpan.MaxValue.
		/// </summary>
		/// <param name="timeout"></param>
		/// <param name="userCallback"></param>
		/// <param name="userState"></param>
		public AsyncTimedResult(TimeSpan timeout, AsyncCallback userCallback, Object userState,
			ReplyHelper replyHelper, string correlId) : base(onCompletionCallback_, userState)
		{
			if(trace_.EntryEnabled) trace_.Entry("<init>AsyncTimedResult(TimeSpan,AsyncCallback,object,ReplyHelper,String)", new Object[] { timeout, userCallback, userState, replyHelper, correlId });

			userCallback_ = userCallback;
			// The shared seed is increased atomically, so ids are unique across all results in the
			// process; the helper uses them as its table key.
			uniqueID_ = Interlocked.Increment(ref uniqueIDSeed_);
			replyHelper_ = replyHelper;
			correlId_ = correlId;

			timeout_ = timeout;
			// TimeSpan.MaxValue means wait forever: no timer is created, and DisableTimer reports
			// MaxValue.
			timerEnabled_ = (timeout != TimeSpan.MaxValue);

			if(timerEnabled_) 
			{
				// The deadline is stored so that DisableTimer can return what is left of the
				// timeout. For example, 30 seconds with 12 seconds used leaves 18 seconds.
				timerEnd_ = DateTime.Now.AddTicks(timeout.Ticks);
				// The timer fires once. A period of -1 milliseconds turns off repeats.
				timer_ = new System.Threading.Timer(onTimerCallback_, this, timeout, TimeSpan.FromMilliseconds(-1));
			}

			if(trace_.EntryEnabled) trace_.Exit("<init>AsyncTimedResult(TimeSpan,AsyncCallback,object,ReplyHelper,String)");
		}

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
		
		/// <summary>
		/// Disables the timer and returns the remaining <code>TimeSpan</code> 
		/// for the specified timeout.
		/// </summary>
		/// <returns>If infinite timeout, returns TimeSpan.MaxValue. If timed out, 
		/// returns TimeSpan.Zero. Otherwise returns the remaining timeout.</returns>
		public TimeSpan DisableTimer()
		{
			if(trace_.EntryEnabled) trace_.Entry("DisableTimer()");
			
			TimeSpan timeSpan;

			if(timerEnabled_)
			{
				// Once the timer has fired, report zero remaining time and leave the timer as it
				// is.
				if(timerExpired_)
				{
					timeSpan = TimeSpan.Zero;
				}
				else
				{
					// Stopping the timer first narrows the window in which it can fire after the
					// operation has completed.
					timer_.Change(-1, -1);
					timer_ = null;
					timerEnabled_ = false;
					long ticks = timerEnd_.Ticks - DateTime.Now.Ticks;

					// awkward check just to prevent negative timeSpan.
					timeSpan = new TimeSpan(System.Math.Max((Int64)0, ticks));
				}
			}
			else
			{
				timeSpan = TimeSpan.MaxValue;
			}

			if(trace_.EntryEnabled) trace_.Exit("DisableTimer()", timeSpan);
			return timeSpan;
		}

		public void NotifyCompletion()
		{
			if(trace_.EntryEnabled) trace_.Entry("NotifyCompletion()");

			if((replyHelper_ != null) && (correlId_ != null))
			{
				replyHelper_.RemoveRequester(correlId_);
			}

			if(trace_.EntryEnabled) trace_.Exit("NotifyCompletion()");
		}

		/// <summary>
		/// This is always the base completion callback. It stops the timer and drops the reply
		/// registration before the user callback runs.
		/// </summary>
		private static void OnCompletionCallback(IAsyncResult ar)
		{
			AsyncTimedResult result = (AsyncTimedResult)ar;
			
			result.DisableTimer();   //timer stop
			result.NotifyCompletion(); //remove reply helper

			if(result.userCallback_ != null) 
			{
				result.userCallback_(ar);
			}			
		}

		/// <summary>
		/// Timer callback method that sends timeout exception. If the calling thread has
		/// not disabled the timer before this callback is invoked, then the Timer will implicitly
		/// invoke this method. 
		/// </summary>
		/// <param name="state"></param>
		private static void OnTimerCallback(Object state)
		{
			AsyncTimedResult result = (AsyncTimedResult)state;

			try 
			{
				// Set before completing, so that DisableTimer, which runs inside the completion
				// callback, reports zero remaining time.
				result.timerExpired_ = true;
				result.SetCompletedAsTimeout(false);
			}
			catch{	}
			finally 
			{
				// Runs even if completion throws, so the correlation id is always removed when the
				// timer fires. If the result had already completed, the removal simply happens a
				// second time.
				result.NotifyCompletion();
			}
		}

		// globals
		private static long uniqueIDSeed_ = 0;
		private static TimerCallback onTimerCallback_ = new TimerCallback(OnTimerCallback);
		private static AsyncCallback onCompletionCallback_ = new AsyncCallback(OnCompletionCallback);

		private Timer timer_ = null;
		private DateTime timerEnd_;
		private TimeSpan timeout_;
		private bool timerExpired_ = false;
		private bool timerEnabled_ = false;
		private AsyncCallback userCallback_ = null;
		private long uniqueID_;

		private ReplyHelper replyHelper_;
		private String correlId_;
	}
}
