using System;
using System.Threading;
using IBM.WMQ.WCF;

namespace IBM.WMQ.WCF
{
	/// <summary>
	/// Internal utility class that provides an implementation of the IAsyncResult interface.
	/// </summary>
	public class AsyncResult: IAsyncResult
	{
		private static readonly TraceHelper trace_ = new TraceHelper(typeof(AsyncResult));

		// sccsid is to identify the file with source build level
		// to avoid clash with similar naming patterns of version 
		// identification string
  		public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/common/AsyncIOHelper.cs";

		/// <summary>
		/// Construct an instance of AsyncResult with the given async parameters.
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="state"></param>
		public AsyncResult(AsyncCallback callback, Object state)
		{
			if(trace_.EntryEnabled) trace_.Entry("<init>AsyncResult(AsyncCallback,object)", new Object[] { callback, state });

			this.callback_ = callback;
			this.state_ = state;

			if(trace_.EntryEnabled) trace_.Exit("<init>AsyncResult(AsyncCallback,object)");
		}


		/// <summary>
		/// Invokes the callback only for the first request. Subsequent calls will
		/// be ignored
		/// </summary>
		/// <param name="completedSynchronously"></param>
		/// <returns>True if this was the first call to set. False if this is not
		/// the first call.</returns>
		public bool SetCompletedAsSuccess(Object result, bool completedSynchronously)
		{
			if(trace_.EntryEnabled) trace_.Entry("SetCompletedAsSuccess(object,Boolean)", new Object[] { result, completedSynchronously });
			
			bool retval = SetCompleted(result, null, completedSynchronously, false); 
			
			if(trace_.EntryEnabled) trace_.Exit("SetCompletedAsSuccess(object,Boolean)", retval);
			return retval;
		}


		/// <summary>
		/// Invokes the callback only for the first request. Subsequent calls will
		/// be ignored
		/// </summary>
		/// <param name="completedSynchronously"></param>
		/// <returns>True if this was the first call to set. False if this is not
		/// the first call.</returns>
		public bool SetCompletedAsFailure(Exception exception, bool completedSynchronously)
		{
			if(trace_.EntryEnabled) trace_.Entry("SetCompletedAsFailure(Exception,Boolean)", new Object[] { exception, completedSynchronously });
			
			bool retval = SetCompleted(null, exception, completedSynchronously, false);

			if(trace_.EntryEnabled) trace_.Exit("SetCompletedAsFailure(Exception,Boolean)", retval);
			return retval;
		}

		
		/// <summary>
		/// Invokes the callback only for the first request. Subsequent calls will
		/// be ignored
		/// </summary>
		/// <param name="completedSynchronously"></param>
		/// <returns>True if this was the first call to set. False if this is not
		/// the first call.</returns>
		public bool SetCompletedAsTimeout(bool completedSynchronously)
		{
			if(trace_.EntryEnabled) trace_.Entry("SetCompletedAsTimeout(Boolean)", new Object[] { completedSynchronously });
			
			bool retval = SetCompleted(null, null, completedSynchronously, true);

			if(trace_.EntryEnabled) trace_.Exit("SetCompletedAsTimeout(Boolean)", retval);
			return retval;
		}

		/// <summary>
		/// End the asynchronous operation. If it returns successfully without
		/// setting e or timeout, the requested operation was not cancelled or
		/// timed-out. If the operation was successful, the method will return
		/// the object returned by the operation.
		/// </summary>
		/// <param name="e">An output paramater that holds the exception, if the 
		/// operation has failed.</param>
		/// <param name="timeout">An output parameter that is set to true if the 
		/// operation has timed out.</param>
		/// <returns>The return object, if the operation has succeeded and has not been
		/// cancelled or timed-out. Otherwise returns null.</returns>
		public Object End(out Exception e, out bool timedOut)
		{
			if(trace_.EntryEnabled) trace_.Entry("End(out Exception,out Boolean)", new Object[] { "e : out", "timedOut : out" });

			Object retval = null;

			// The wait handle is only created and waited on when the result has not yet completed.
			// A completed result returns at once.
			if(!isCompleted_) 
			{
				AsyncWaitHandle.WaitOne();
				// The handle is closed and dropped after the wait, so End should be called only
				// once per result.
				AsyncWaitHandle.Close();

				// so we know if it is odd that a caller has accessed the wait handle after completed.
				asyncWaitHandle_ = null;
			}

			e = this.exception_;

			// An error takes precedence over a timeout. The result value is returned only when
			// there is neither.
			if(e != null) 
			{
				timedOut = false;
			}
			else 
			{
				timedOut = this.timedOut_;
			}

			if((e == null) && !timedOut)
			{
				retval = this.result_;
			}

			if(trace_.EntryEnabled) trace_.Exit("End(out Exception,out Boolean)", retval);
			return retval;
		}

		/// <summary>
		/// Ends the asynchronous operation without reporting error or timeout details.
		/// </summary>
		/// <returns>If the operation has been successful, the method will return the object
		/// that was returned by the operation otherwise returns null.</returns>
		public Object End()
		{
			if(trace_.EntryEnabled) trace_.Entry("End()");

			Exception e;
			bool timedOut;

			Object retval = End(out e, out timedOut);

			if(trace_.EntryEnabled) trace_.Exit("End()", retval);
			return retval;
		}
			
		/// <summary>
		/// Returns the assigned object that was assigned when construted or when SetCompleted was called.
		/// </summary>
		public object AsyncState
		{
			get 
			{
				return state_;
			}
		}

		/// <summary>
		/// Returns true if the operation has completed synchronously, otherwise returns
		/// false. 
		/// </summary>
		public bool CompletedSynchronously
		{
			get 
			{
				// Before completion this always reports false, whatever flag was passed in.
				return (isCompleted_ == true) && (completedSynchronously_ == true);
			}
		}

		/// <summary>
		/// Returns the wait handle, which will be signaled when async operation
		/// has completed.
		/// </summary>
		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get 
			{
				// note: checking against a variable instead of object
				// to reduce hints to the compiler to control block.

				if(asyncWaitHandle_ == null)
				{
					lock(thisLock_)
					{
						if(asyncWaitHandle_ == null) 
						{
							asyncWaitHandle_ = new ManualResetEvent(isCompleted_);
						}
					}
				}

				return asyncWaitHandle_;
			}
		}

		/// <summary>
		/// Returns a bool indicating if the operation has completed either by processing,
		/// setting an error, or cancelling.
		/// </summary>
		public bool IsCompleted 
		{
			get 
			{
				return isCompleted_;
			}
		}

		/// <summary>
		/// Internal method to process the AsyncResult and kickstart the completion of the
		/// guarded operation.
		/// </summary>
		/// <param name="result"></param>
		/// <param name="exception"></param>
		/// <param name="completedSynchronously"></param>
		/// <param name="timedOut"></param>
		/// <returns></returns>
		private bool SetCompleted(Object result, Exception exception, bool completedSynchronously, bool timedOut)
		{
			if(trace_.EntryEnabled) trace_.Entry("SetCompleted(object,Exception,Boolean,Boolean)", new Object[] { result, exception, completedSynchronously, timedOut });
			
			lock(thisLock_)
			{
				// Only the first completion counts. Later success, failure or timeout calls return
				// false and do not run the callback again.
				if(isCompleted_) 
				{
					if(trace_.EntryEnabled) trace_.Exit("SetCompleted(object,Exception,Boolean,Boolean)", false, 1);
					return false;
				}

				this.completedSynchronously_ = completedSynchronously;
				this.exception_ = exception;
				this.timedOut_ = timedOut;
				this.result_ = result;
				this.isCompleted_ = true;

				// Any handle already created is signalled, since a caller may be waiting on it.
				if(this.asyncWaitHandle_ != null)
				{
					this.asyncWaitHandle_.Set();
				}
			} 

			// The callback runs outside the lock, so it can call End or other members without
			// deadlocking on this result.
			if(callback_ != null) 
			{
				callback_(this);
			}

			if(trace_.EntryEnabled) trace_.Exit("SetCompleted(object,Exception,Boolean,Boolean)", true, 2);
			return true;
		}

		private AsyncCallback callback_;
		private Object state_;
		private bool completedSynchronously_ = false;
		private bool timedOut_ = false;
		private bool isCompleted_ = false;
		private ManualResetEvent asyncWaitHandle_ = null;
		private object thisLock_ = new Object();
		private Exception exception_ = null;
		private Object result_ = null;
	}

}
