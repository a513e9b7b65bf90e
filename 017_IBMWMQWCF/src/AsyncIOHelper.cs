using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections;
using System.Threading;
using System.IO;
using IBM.WMQ;
using IBM.WMQ.WCF;

namespace IBM.WMQ.WCF
{
	/// <summary>
	/// AsyncIOHelper provides a way to perform asynchronous method calls. Because 
	/// asynchronous completion relies solely on the completion of block of execution
	/// to perform subsequent user code, the timeout cannot be restricted only to the
	/// method execution. For instance, if the send timeout is set to 1 minute, it is 
	/// essential that upon completion of method execution, that the completed 
	/// notification(IAsyncResult.SetCompleted) is invoked before 1 minute is 
	/// up. This is important so that the user code will be able to detect the
	/// eventual completion of the method. However, in the WCF framework, the timeout
	/// (e.g. send timeout) should apply to the entire process of the 
	/// method exectution (e.g. Send method), the completion and the subsequent user 
	/// code completion.
	/// 		The following example illustrates this.
	/// <code>
	/// 		AsyncIOHelper ioHelper = new AsyncIOHelper();
	/// 		QueueIOParam param = queueIOParamPool_.Get();
	/// 
	///				AsyncTimedResult ar = ioHelper.BeginAsync(new AsyncIOOperation(queue.PutInternal),
	///						param, timeout, null, null);
	/// 		try
	/// 		{
	/// 			Exception e;
	/// 			String asyncTimeout;
	/// 			object[] paramArray;
	/// 			ioHelper.EndAsync(ar, out e, out asyncTimeout, out paramArray);
	/// 			if (e != null) throw e;
	///			}
	///			finally {
	///				queueIOParamPool_.Put(param);
	///			}
	///	</code>
	/// The IAsyncResult returned by <i> Begin </i> is an instance of the
	///	<i> AsyncTimedResult </i>. To end of the operation, one must use the
	/// IAsyncResult from this instance, and call <i>End(IAsyncResult ar, out Exception
	/// e, out String timeout)</i>. 
	/// <p> 
	/// In synchronous mode, the <i> Begin </i> method will be be blocked until the caller
	/// method completes execution. In asynchronous mode, <i> Begin </i> will queue the request
	/// to a worker thread to execute, and immediately return with the IAsyncResult.
	/// 
	/// </summary>
	public class AsyncIOHelper
	{
		private static readonly TraceHelper trace_ = new TraceHelper(typeof(AsyncIOHelper));

		/// <summary>
		/// RunMode defines how a <code> AsyncIOOperation </code> should be performed.
		/// <p>If run mode is <code> RunMode.Sequential </code>, then the 
		/// operation is executed in a worker thread. The subsequent <code> BeginInvoke
		/// </code> call will queue the request, while maintaining the order of
		/// the request. Therefore if the <code> AsyncRunMode </code> is
		/// <code> RunMode.Sequential, </code> then the
		/// requests will be executed in serial, in a single thread. 
		/// <p>
		/// If the run mode is <code>RunMode.Concurrent</code>, then the operation is
		/// invoked in a thread obtained from the thread pool. The request execution
		/// order cannot be guaranteed.
		/// </summary>
		public enum RunMode
		{
			Sequential,
			Concurrent
		} 

		/// <summary>
		/// Lifecycle is one way: Uninitialised to Open to Closing to Closed. Open only succeeds
		/// from Uninitialised, so an instance cannot be reopened after Close.
		/// </summary>
		enum IOState {
			Uninitialised,
			Open,
			Closing,
			Closed
		}

		/// <summary>
		/// All mutable state below is read and written under this lock, including from worker and
		/// thread pool threads.
		/// </summary>
		private object thisLock_ = new Object();
		private IOState state_ = IOState.Uninitialised;
		private AsyncResult closeWaitAsyncResult_;
		private bool newWorkItemEventDisposed_ = false;
		private AutoResetEvent newWorkItemEvent_ = new AutoResetEvent(false);
		private Hashtable activeRequests_;
		private Queue workerRequestIds_;
		private Queue concurrentRequestIds_;
		private Thread workerThread_;
		/// <summary>
		/// Zero means no limit on concurrent calls; any other value caps how many thread pool items
		/// run at once, with the surplus parked in concurrentRequestIds_.
		/// </summary>
		internal int maxConcurrentCalls_ = 16;
		internal int concurrentCalls_ = 0;

		/// <summary>
		/// One queued operation: the delegate to run, its argument, and the result it must
		/// complete. Stored in activeRequests_ keyed by the result's UniqueID.
		/// </summary>
		private class IORequest {
			internal AsyncTimedResult result;
			internal AsyncIOOperation operation;
			internal object param;

			// sccsid is to identify the file with source build level
			// to avoid clash with similar naming patterns of version 
			// identification string
    		public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/common/AsyncIOHelper.cs";

			internal IORequest(AsyncIOOperation operation, object param, AsyncTimedResult result)
			{

				if(trace_.EntryEnabled) trace_.Entry("<init>IORequest(AsyncIOOperation,object,AsyncTimedResult)",new Object[] { operation, param, result});

				this.result = result;
				this.param = param;
				this.operation = operation;

				if(trace_.EntryEnabled) trace_.Exit("<init>IORequest(AsyncIOOperation,object,AsyncTimedResult)");
			}
		}

		/// <summary>
		/// Carries the helper along with the request because the thread pool callback is static and
		/// needs the helper's lock and queues to start the next parked request.
		/// </summary>
		private class ConcurrentRequest {
			internal IORequest request;
			internal AsyncIOHelper ioHelper;

			// sccsid is to identify the file with source build level
			// to avoid clash with similar naming patterns of version 
			// identification string
   			public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/common/AsyncIOHelper.cs";

			internal ConcurrentRequest(IORequest req, AsyncIOHelper helper)
			{
				if(trace_.EntryEnabled) trace_.Entry("<init>ConcurrentRequest(IORequest,AsyncIOHelper)",new Object[] { req, helper});

				request = req;
				ioHelper = helper;

				if(trace_.EntryEnabled) trace_.Exit("<init>ConcurrentRequest(IORequest,AsyncIOHelper)");
			}
		}

		/// <summary>
		/// Construct an instance of AsyncIOHelper that supports a configurable maximum
		/// number of concurrent calls. The AsyncIOHelper relies on an instance-scope thread queue
		/// that is executed by a single-thread to perform synchronous execution of operations. In
		/// the worst case, this thread queue can contain up to numberOfCalls * 2 entries. For instance,
		/// a minimum value of maxConcurrentCalls of 16 and a timeout of 30 seconds will allow
		/// a worst case queue size of 32 entries. Under these conditions the user-application will
		/// observe a maximum timeout of 30 seconds under normal operation, and a worst-case
		/// timeout of 60 seconds if there is any delay with a call that caused the method call to
		/// execute but the End() to have not been called.
		/// </summary>
		/// <param name="maxConcurrentCalls">The maximum number of allowable concurrent calls. As the
		/// invoked method call completes, the completion callback must not be blocked. If the callback
		/// for this method is blocked, the the number of concurrent calls may exceed the allowable
		/// maximum.</param>
		public AsyncIOHelper(int maxConcurrentCalls)
		{
			if(trace_.EntryEnabled) trace_.Entry("<init>AsyncIOHelper(int)", new object[] { maxConcurrentCalls });

			this.maxConcurrentCalls_ = maxConcurrentCalls;

			if(trace_.EntryEnabled) trace_.Exit("<init>AsyncIOHelper(int)");
		}

		/// <summary>
		/// Opens the async operation.
		/// </summary>
		public void Open()
		{
			if(trace_.EntryEnabled) trace_.Entry("Open()");
			
			lock(thisLock_) 
			{
				// A second Open, or an Open after Close, is rejected because the queues and
				// request table are only created here.
				if(state_ != IOState.Uninitialised)
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(InvalidOperationException), "CANNOT_OPEN_OBJ_WCFCH0001", new Object[] { state_ }, this, null, "WCF001001", "Open", "%C%");
					if(trace_.EntryEnabled) trace_.throwBlock("Open()", e);
					throw e;
				}

				// The collections are created at Open rather than in the constructor; before Open
				// they are null and BeginAsync refuses to run because the state is not Open.
				activeRequests_ = new Hashtable();
				workerRequestIds_ = new Queue();
				concurrentRequestIds_ = new Queue();
				state_ = IOState.Open;
			}
			
			if(trace_.EntryEnabled) trace_.Exit("Open()");
		}

		/// <summary>
		/// Abort closes and releases all currently active IO processing. The error is also
		/// tied to all ongoing requests.
		/// </summary>
		public void Abort(Exception e)
		{
			if(trace_.EntryEnabled) trace_.Entry("Abort(Exception)", new Object[] { e });

			lock(thisLock_)
			{
				// Abort on an unopened or already closed helper is a no-op, so calling it twice is
				// harmless.
				if((state_ != IOState.Uninitialised) && (state_ != IOState.Closed))
				{
					// Iterate over a copy because completing a result runs user callbacks, which
					// may call EndAsync and remove entries from activeRequests_ while the loop is
					// running.
					System.Collections.ArrayList activeRequests = new System.Collections.ArrayList(activeRequests_);

					foreach(System.Collections.DictionaryEntry de in activeRequests)
					{
						IORequest r = (IORequest)de.Value;
						// A null error completes every pending request as success with a null
						// result; otherwise each request ends with the same exception.
						if(e == null)
						{
							// SetCompleted only takes effect on the first call, so a request that
							// already finished or timed out keeps its own outcome.
							r.result.SetCompletedAsSuccess(null, false);
						}
						else
						{
							r.result.SetCompletedAsFailure(e, false);
						}
					}

					// Entries are not removed from activeRequests_ here, so callers can still call
					// EndAsync on these results afterwards.
					state_ = IOState.Closed;
					CloseInternal();

					// A BeginClose that is still waiting for active requests is released here.
					if(closeWaitAsyncResult_ != null)
					{
						closeWaitAsyncResult_.SetCompletedAsSuccess(null, false);
					}
				}
				// else do nothing
			}

			if(trace_.EntryEnabled) trace_.Exit("Abort(Exception)");
		}

		/// <summary>
		/// Calls to close the operation without tying any errors. Allows all ongoing
		/// operations to be completed till a given timeout. Once the timeout has elapsed
		/// any pending operations are forced to be completed. New requests are prohibited
		/// while closing the operation.
		/// <p> Use BeginClose and EndClosed for asynchronous closure.
		/// </summary>
		public void Close(TimeSpan timeout)
		{
			if(trace_.EntryEnabled) trace_.Entry("Close(TimeSpan)", new Object[] { timeout });

			String asyncTimeout;
			Exception asyncError;

			// Close is BeginClose followed by EndClose, so the caller blocks until every active
			// request has been ended or the timeout fires.
			IAsyncResult ar = BeginClose(timeout, null, null);

			// handles the error scenario for us. If there's an error, an exception
			// is rethrown.
			EndClose(ar, out asyncError, out asyncTimeout);

			if(asyncError != null) 
			{
				if(trace_.EntryEnabled) trace_.throwBlock("Close(TimeSpan)", asyncError, 1);
				throw asyncError;
			}
			// A close that times out leaves the state at Closing, because EndClose only moves to
			// Closed when there is neither error nor timeout.
			if(asyncTimeout != null)
			{
				TimeoutException e = new TimeoutException();
				if(trace_.EntryEnabled) trace_.throwBlock("Close(TimeSpan)", e, 2);
				throw e;
			}

			if(trace_.EntryEnabled) trace_.Exit("Close(TimeSpan)");
		}


		/// <summary>
		/// Performs an asynchronous close of the operation. 
		/// </summary>
		/// <param name="timeout">The maximum time to wait until the outstanding requests to complete.</param>
		/// <param name=" userCallback">The call back that will be invoked while completing the asynchronous operation.</param>
		/// <param name="userState">The state that will be assigned to the returned IAsyncResult.</param>
		/// <returns>An IAsyncResult. The IAsyncResult returned is an instance of AsyncTimedResult.
		/// The AsyncTimedResult can be used with the <code>EndClose</code> method to obtain detailed
		/// error and notification of timeout.</p>
		/// </returns>
		public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback userCallback, Object userState)
		{
			if(trace_.EntryEnabled) trace_.Entry("BeginClose(TimeSpan,AsyncCallback,object)", new Object[] { timeout, userCallback, userState });

			AsyncResult ar = null;
			bool completeResultNow = false;

			// A negative timeout is rejected. TimeSpan.Zero is accepted, and so is MaxValue, which
			// turns off the timer in AsyncTimedResult.
			if(timeout < TimeSpan.Zero)
			{
				// invalid timeout value.
				Exception e = WcfMQExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "INVALID_TIMEOUT_WCFCH0004", new Object[] { timeout }, this, null, null);
				if(trace_.EntryEnabled) trace_.throwBlock("BeginClose(TimeSpan,AsyncCallback,object)", e);
				throw e;
			}

			lock(thisLock_)
			{
				// If the helper is not open, the close completes at once and the state is left
				// unchanged. A helper that was never opened therefore stays Uninitialised.
				if(state_ != IOState.Open) 
				{
					ar = new AsyncResult(userCallback, userState);
					completeResultNow = true;
				}
				else if(activeRequests_.Count == 0)
				{
					ar = new AsyncResult(userCallback, userState);
					completeResultNow = true;
					state_ = IOState.Closing;
				}
				else
				{
					// Only this branch can time out. The result is stored so that the EndAsync
					// call that removes the last active request can complete it.
					ar = new AsyncTimedResult(timeout, userCallback, userState, null, null);
					closeWaitAsyncResult_ = ar;
					completeResultNow = false;
					// From Closing onward BeginAsync refuses new work, but queued requests keep
					// running because the worker only stops once the state is Closed.
					state_ = IOState.Closing;
				}
			}

			if(completeResultNow) 
			{
				// call back outside the lock to prevent holding up
				// object monitor.
				ar.SetCompletedAsSuccess(null, true);
			}

			if(trace_.EntryEnabled) trace_.Exit("BeginClose(TimeSpan,AsyncCallback,object)", ar);
			return ar;
		}

		/// <summary>
		/// End the close operational and return.
		/// If the close encounters an error, then e is non-null. If the close times out,
		/// then the timeout output parameter will be non-null.
		/// </summary>
		/// <param name="ar">The IAsyncResult to use to end the asynchronous operation.</param>
		/// <param name="e">An output parameter to hold any error that has occurred during the
		/// close operation.</param>
		/// <param name="timeout">An output parameter to indicate the close operation has timed 
		/// out. If this is non-null, then the close has timed out.</param>
		public void EndClose(IAsyncResult ar, out Exception e, out String timeout)
		{
			if(trace_.EntryEnabled) trace_.Entry("EndClose(IAsyncResult,out Exception,out String)", new Object[] { ar, "e : out", "timeout : out" });

			if(ar == null) 
			{
				Exception excp = WcfMQExceptionHelper.Create(typeof(ArgumentNullException), "NULL_OBJECT_WCFCH0007", new Object[] { "IAsyncResult ar" }, this, null, null);
				if(trace_.EntryEnabled) trace_.throwBlock("EndClose(IAsyncResult,out Exception,out String)", excp, 1);
				throw excp;
			}

			// Both shapes that BeginClose returns are accepted: a plain AsyncResult from the
			// immediate paths and an AsyncTimedResult from the waiting path.
			if(!(ar is AsyncResult)) 
			{
				Exception excp = WcfMQExceptionHelper.Create(typeof(ArgumentException), "INVALID_OBJECT_TYPE_WCFCH0006", new Object[] { "IAsyncResult ar", "AsyncResult" }, this, null, null);
				if(trace_.EntryEnabled) trace_.throwBlock("EndClose(IAsyncResult,out Exception,out String)", excp, 2);
				throw excp;
			}

			bool timedOut;

			((AsyncResult)ar).End(out e, out timedOut);

			timeout = null;

			// if timed out, get the details out of brackets
			if(timedOut)
			{
				// A timeout can only come from the timer in AsyncTimedResult, so any other type
				// reporting a timeout is rejected.
				if(!(ar is AsyncTimedResult)) 
				{
					Exception excp = WcfMQExceptionHelper.Create(typeof(ArgumentException), "INVALID_OBJECT_TYPE_WCFCH0006", new Object[] { "IAsyncResult ar", "AsyncTimedResult" }, this, null, null);
					if(trace_.EntryEnabled) trace_.throwBlock("EndClose(IAsyncResult,out Exception,out String)", excp, 3);
					throw excp;
				}

				AsyncTimedResult tr = (AsyncTimedResult)ar;
				TimeSpan ts = tr.Timeout;
				
				// The timeout is reported as the configured TimeSpan text, not as the time
				// actually elapsed. For example, 30 seconds gives "00:00:30".
				timeout = tr.Timeout.ToString();
			}

			if((e == null) && !timedOut)
			{
				lock(thisLock_)
				{
					// The state check makes this step idempotent. If Abort already moved the state
					// to Closed, CloseInternal is not run a second time.
					if(state_ == IOState.Closing) 
					{
						state_ = IOState.Closed;
						CloseInternal();
					}
				}
			}

			if(trace_.EntryEnabled) trace_.Exit("EndClose(IAsyncResult,out Exception,out String)");
		}

		/// <summary>
		/// Begin the asynchronous operation specified by asyncOp. The asychronous operations are
		/// exectued in a sequential queue, therefore preserving the executing order and guaranteeing also
		/// the execution of multiple requests in serial. Use the BeginAsync call only for 
		/// asynchronous invocations. 
		/// </summary>
		/// <param name="asyncOp">The delegate encapsulating the code to execute as a separte unit.</param>
		/// <param name="timeout">The amount of time to wait before timing out.</param>
		/// <param name="userCallback">The call back delegate to invoke upon completion of the
		/// asynchronous operation. Can be null.</param>
		/// <param name="userState">The custom user state to assign to the IAsyncResult returned by
		/// this method. This value can be null.</param>
		/// <returns>An IAsyncResult that is an instance of <class>AsynctimedResult</class>. Use
		/// this IAsyncResult with any <code> End*() </code> call to end the asynchronous operation. A
		/// timeout will be reported when the <code>End*()</code> method is called, as long as the
		/// operation delegated to asyncOp has competed within the timeout, 
		/// so that the user
		/// is notified of a timeout while invoking the <code>End</code> method.</returns>
		public IAsyncResult BeginAsync(AsyncIOOperation asyncOp, RunMode runMode, 
			TimeSpan timeout, AsyncCallback userCallback, Object userState)
		{
			if(trace_.EntryEnabled) trace_.Entry("BeginAsync(AsyncIOOperation,RunMode,TimeSpan,AsyncCallback,object)", new Object[] { asyncOp, runMode, timeout, userCallback, userState });

			IAsyncResult ar = BeginAsync(asyncOp, null, runMode, timeout, userCallback, userState, null, null);

			if(trace_.EntryEnabled) trace_.Exit("BeginAsync(AsyncIOOperation,RunMode,TimeSpan,AsyncCallback,object)", ar);
			return ar;
		}

		/// <summary>
		/// Begin the asynchronous operation specified by asyncOp. The asychronous operations are
		/// exectued in a sequential queue, therefore preserving the executing order and guaranteeing also
		/// the execution of multiple requests in serial. Use the BeginAsync call only for 
		/// asynchronous invocations. This particular BeginAsync method is targeted for operations
		/// pertaining to the MQ queue.
		/// </summary>
		/// <param name="asyncOp">The delegate encapsulating the code to execute as a separte unit.</param>
		/// <param name="timeout">The amount of time to wait before timing out.</param>
		/// <param name="userCallback">The call back delegate to invoke upon completion of the
		/// asynchronous operation. Can be null.</param>
		/// <param name="userState">The custom user state to assign to the IAsyncResult returned by
		/// this method. This value can be null.</param>
		/// <returns>An IAsyncResult that is an instance of <class>AsynctimedResult</class>. Use
		/// this IAsyncResult with any <code> End*() </code> call to end the asynchronous operation. A
		/// timeout will be reported when the <code>End*()</code> method is called, as long as the
		/// operation delegated to asyncOp has competed within the timeout, so that the user
		/// is notified of a timeout while invoking the <code>End</code> method.</returns>
		public IAsyncResult BeginAsync(AsyncIOOperation asyncOp, Object asyncOpParam, RunMode runMode, TimeSpan timeout, 
			AsyncCallback userCallback, Object userState)
		{
			if(trace_.EntryEnabled) trace_.Entry("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object)", new Object[] { asyncOp, asyncOpParam, runMode, timeout, userCallback, userState });

			IAsyncResult ar = (AsyncTimedResult)BeginAsync(asyncOp, asyncOpParam, runMode, timeout, userCallback, userState, null, null);

			if(trace_.EntryEnabled) trace_.Exit("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object)", ar);
			return ar;
		}

		/// <summary>
		/// Begin the asynchronous operation specified by asyncOp. The asychronous operations are
		/// exectued in a sequential queue, therefore preserving the executing order and guaranteeing also
		/// the execution of multiple requests in serial. Use the BeginAsync call only for 
		/// asynchronous invocations. This particular BeginAsync call is similar to the previous call
		/// but allows specification of asyncOpParam. 
		/// </summary>
		/// <param name="asyncOp">The delegate encapsulating the code to execute as a separte unit.</param>
		/// <param name="timeout">The amount of time to wait before timing out.</param>
		/// <param name="userCallback">The call back delegate to invoke upon completion of the
		/// asynchronous operation. Can be null.</param>
		/// <param name="userState">The custom user state to assign to the IAsyncResult returned by
		/// this method. This value can be null.</param>
		/// <returns>An IAsyncResult that is an instance of <class>AsynctimedResult</class>. Use
		/// this IAsyncResult with any <code>End*()</code> call to end the asynchronous operation. A
		/// timeout will be reported when the <code>End*()</code> method is called, as long as the
		/// operation delegated to asyncOp has competed within the timeout, so that the user
		/// is notified of a timeout while invoking the <code>End</code> method.</returns>
		public IAsyncResult BeginAsync(AsyncIOOperation asyncOp, Object asyncOpParam, RunMode runMode, TimeSpan timeout,
			AsyncCallback userCallback, Object userState, ReplyHelper replyHelper, string correlId)
		{
			if(trace_.EntryEnabled) trace_.Entry("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", new Object[] { asyncOp, asyncOpParam, runMode, 
				timeout, userCallback, userState, replyHelper, correlId });

			IORequest ioReq = null;
			AsyncTimedResult result = null;

			// Same rule as BeginClose. Zero is allowed and MaxValue means there is no timer.
			if(timeout < TimeSpan.Zero)
			{
				Exception excp = WcfMQExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "INVALID_TIMEOUT_WCFCH0004", new Object[] { timeout }, this, null, null);
				if(trace_.EntryEnabled) trace_.throwBlock("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", excp, 1);
				throw excp;
			}

			lock(thisLock_)
			{
				if(state_ != IOState.Open) 
				{
					Exception excp = WcfMQExceptionHelper.Create(typeof(InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { state_ }, this, null, "WCF001003", "BeginAsync", "%C%");
					if(trace_.EntryEnabled) trace_.throwBlock("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", excp, 2);
					throw excp;
				}

				// The timer starts here, so the timeout covers time spent waiting in the queue,
				// the operation itself and the wait for EndAsync.
				result = new AsyncTimedResult(timeout, userCallback, userState, replyHelper, correlId);

				// Registration happens before the request is queued, so a reply can be matched to
				// this result even if it arrives before the operation returns. NotifyCompletion
				// undoes it.
				if(replyHelper != null && correlId != null)
				{
					replyHelper.AddRequester(correlId, result);
				}

				ioReq = new IORequest(asyncOp, asyncOpParam, result);

				// Every request is registered, including those with a null operation. Each one
				// must be ended with EndAsync, or a pending close never completes.
				activeRequests_[result.UniqueID] = ioReq;

				// the asyncOp block can be null so just return the IAsyncResult
				// and let the user call the matching EndAsync to complete the operation.
				
				if(asyncOp != null) 
				{
					if(runMode == RunMode.Concurrent)
					{
						// Below the cap, or when there is no cap, the request is dispatched
						// straight away. The counter only goes down in OnExecuteRequestConcurrent,
						// when no parked request is waiting.
						if((maxConcurrentCalls_ == 0) || (concurrentCalls_ < maxConcurrentCalls_))
						{
							ConcurrentRequest cReq = new ConcurrentRequest(ioReq, this);

							ThreadPool.QueueUserWorkItem(new WaitCallback(OnExecuteRequestConcurrent), cReq);
							Interlocked.Increment(ref concurrentCalls_);
						}
						else
						{
							// Above the cap, the id is parked. A finishing concurrent call picks
							// it up in FIFO order and reuses its slot, leaving the counter
							// unchanged.
							concurrentRequestIds_.Enqueue(result.UniqueID);
						}
					}
					else
					{
						// start the worker thread if need be.
						if(workerThread_ == null)
						{
							workerThread_ = new Thread(new ThreadStart(WorkerThread));
							// Background, so a worker blocked on the event does not keep the
							// process alive.
							workerThread_.IsBackground = true;
							workerThread_.Name = this.GetType().ToString() + " WorkerThread";
							workerThread_.Start();
						}

						workerRequestIds_.Enqueue(result.UniqueID);

						// Signalling on every request is not needed. The worker drains the whole
						// queue before it waits, so only a change from empty to non-empty has to
						// wake it.
						if(workerRequestIds_.Count == 1)
						{
							// wake the worker only when the first request is queued up.
							newWorkItemEvent_.Set();
						}
					}
				}
			}

			if(trace_.EntryEnabled) trace_.Exit("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", result);
			return result;
		}

		/// <summary>
		/// Begin the asynchronous operation specified by asyncOp. The asychronous operations are
		/// exectued in a sequential queue, therefore preserving the executing order and guaranteeing also
		/// the execution of multiple requests in serial. Use the BeginAsync call only for 
		/// asynchronous invocations.
		/// </summary>
		/// <param name="timeout">The amount of time to wait before timing out.</param>
		/// <param name="userCallback">The call back delegate to invoke upon completion of the
		/// asynchronous operation. Can be null.</param>
		/// <param name="userState">The custom user state to assign to the IAsyncResult returned by
		/// this method. This value can be null.</param>
		/// <returns>An IAsyncResult that is an instance of <class>AsynctimedResult</class>. Use
		/// this IAsyncResult with any <code>End*()</code> call to end the asynchronous operation. A
		/// timeout will be reported when the <code>End*()</code> method is called, as long as the
		/// operation delegated to asyncOp has competed within the timeout, so that the user
		/// is notified of a timeout while invoking the <code>End</code> method.</returns>
		public AsyncTimedResult BeginAsync(TimeSpan timeout, AsyncCallback userCallback, Object userState)
		{
			if(trace_.EntryEnabled) trace_.Entry("BeginAsync(TimeSpan,AsyncCallback,object)", new Object[] { timeout, userCallback, userState });

			// With no operation, the returned result only completes through an outside
			// SetCompleted call, the timer, or Abort.
			AsyncTimedResult ar = (AsyncTimedResult)BeginAsync(null, null, RunMode.Sequential, timeout, userCallback, userState, null, null);

			if(trace_.EntryEnabled) trace_.Exit("BeginAsync(TimeSpan,AsyncCallback,object)", ar);
			return ar;
		}


		/// <summary>
		/// Ends the asynchronous operation. 
		/// </summary>
		/// <param name="ar">The IAsyncResult that was returned earlier.</param>
		/// <returns>The object returned by the requested asynchronous operation if completed 
		/// successfully.</returns>
		public object EndAsync(IAsyncResult ar)
		{
			if(trace_.EntryEnabled) trace_.Entry("EndAsync(IAsyncResult)", new Object[] { ar });
			
			Exception e;
			String timeout;
			object asyncOpParam;
			
			object retval = EndAsync(ar, out e, out timeout, out asyncOpParam);		

			if(trace_.EntryEnabled) trace_.Exit("EndAsync(IAsyncResult)", retval);
			return retval;
		}

		/// <summary>
		/// Ends the asynchronous operation.
		/// </summary>
		/// <param name="ar">The IAsyncResult that was returned by BeginAsync method.</param>
		/// <param name="e">An output parameter to hold any error that has occured while
		/// executing the operation.</param>
		/// <param name="timeout">An output parameter to denote if the operation has timed 
		/// out. If the operation has timed-out, then the timeout parameter will contain
		/// a non-null value.</param>
		/// <returns>The object returned by the requested asynchronous operation if completed 
		/// successfully.</returns>
		public object EndAsync(IAsyncResult ar, out Exception e, out String timeout)
		{
			if(trace_.EntryEnabled) trace_.Entry("EndAsync(IAsyncResult,out Exception,out String)", new Object[] { ar, "e : out", "timeout : out" });
			
			object asyncOpParam;
			object retval = EndAsync(ar, out e, out timeout, out asyncOpParam);		

			if(trace_.EntryEnabled) trace_.Exit("EndAsync(IAsyncResult,out Exception,out String)", retval);
			return retval;
		}

		/// <summary>
		/// Ends the asynchronous operation.
		/// </summary>
		/// <param name="ar">The IAsyncResult that was returned by BeginAsync method.</param>
		/// <param name="e">An output parameter to hold any error that has occured while
		/// executing the operation.</param>
		/// <param name="timeout">An output parameter to denote if the operation has timed 
		/// out. If the operation has timed-out, then the timeout parameter will contain
		/// a non-null value.</param>
		/// <param name="param">An output parameter to retrieve the asyncOpParam. This parameter
		/// is meaningful only if a non-zero asyncOp was passed to BeginAsync for async
		/// operation.</param>
		/// <returns>The object returned by the requested asynchronous operation if completed 
		/// successfully.</returns>
		public object EndAsync(IAsyncResult ar, out Exception e, out String timeout, out object asyncOpParam)
		{
			if(trace_.EntryEnabled) trace_.Entry("EndAsync(IAsyncResult,out Exception,out String,out object)", new Object[] { ar, "e : out", "timeout : out", "asyncOpParam : out" });

			object retval = null;

			if(ar == null) 
			{
				Exception excp = WcfMQExceptionHelper.Create(typeof(ArgumentNullException), "NULL_OBJECT_WCFCH0007", new Object[] { "IAsyncResult ar" }, this, null, null);
				if(trace_.EntryEnabled) trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", excp, 1);
				throw excp;
			}

			if(!(ar is AsyncTimedResult)) 
			{
				Exception excp = WcfMQExceptionHelper.Create(typeof(ArgumentException), "INVALID_OBJECT_TYPE_WCFCH0006", new Object[] { "IAsyncResult ar", "AsyncTimedResult" }, this, null, null);
				if(trace_.EntryEnabled) trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", excp, 2);
				throw excp;
			}

			IORequest req = null;
			bool activeRequestsEmpty = false;

			AsyncTimedResult ar2 = (AsyncTimedResult)ar;

			// The table is read outside the lock. An unknown id, or one already removed by an
			// earlier EndAsync, gives an ArgumentException, so each result can be ended only once.
			req = (IORequest)activeRequests_[ar2.UniqueID];

			if(req == null) 
			{
				Exception excp = WcfMQExceptionHelper.Create(typeof(ArgumentException), "INVALID_ASYNC_RESULT_WCFCH0601", new Object[] { "IAsyncResult ar" }, this, null, null);
				if(trace_.EntryEnabled) trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", excp, 3);
				throw excp;
			}

			try 
			{
				bool timedOut;

				// This blocks until the operation, the timer, or Abort completes the result.
				retval = ar2.End(out e, out timedOut);

				if(timedOut) 
				{
					TimeSpan ts = req.result.Timeout;
					timeout = req.result.Timeout.ToString();
				}
				else 
				{
					timeout = null;
				}

				asyncOpParam = req.param;
			}
			finally 
			{
				// Removal happens in finally, so the entry is dropped even if End throws.
				// Otherwise a pending close would wait for this request forever.
				lock(thisLock_) 
				{
					activeRequests_.Remove(ar2.UniqueID);
					
					if(state_ == IOState.Closing)
					{
						// Only the BeginClose path that waits sets closeWaitAsyncResult_. The
						// immediate paths leave it null, so nothing is completed here for them.
						if((activeRequests_.Count == 0) && (closeWaitAsyncResult_ != null))
						{
							activeRequestsEmpty = true;
						}
					}
				}

				if(activeRequestsEmpty) 
				{
					// completing the final asyncResult must occur outside the lock
					// to prevent the monitor object from being locked for a long time
					// as the user processes completion.
					closeWaitAsyncResult_.SetCompletedAsSuccess(null, false);
				}
			}

			if(trace_.EntryEnabled) trace_.Exit("EndAsync(IAsyncResult,out Exception,out String,out object)", retval);
			return retval;
		}
		

		/// <summary>
		/// Completes the close, called after close has been commanded.
		/// </summary>
		private void CloseInternal()  
		{
			if(trace_.EntryEnabled) trace_.Entry("CloseInternal()");
			
			lock(thisLock_)
			{
				// The state is set again here because EndClose and Abort both hold this lock (the
				// lock is re-entrant) and have already set Closed. It also keeps CloseInternal
				// correct on its own.
				state_ = IOState.Closed;

				// Wake the worker so it sees Closed, closes the event itself and exits. After the
				// worker has closed the event, Set must not be called.
				if((this.workerThread_ != null) && (!newWorkItemEventDisposed_))
				{
					newWorkItemEvent_.Set();
				}

				// note: no other locations for the workerthread must be modified while
				// the queue cleanup is not yet complete. This is greatly important because 
				// the queues will get processed only in the worker thread.
				//
				// nullfy worker thread so that it can be re-created incase the queue
				// is reused after close.

				this.workerThread_ = null;

				// Clearing the queues stops any further parked concurrent ids from being started.
				// OnExecuteRequestConcurrent checks for null before it dequeues.
				this.workerRequestIds_ = null;
				this.concurrentRequestIds_ = null;
			}

			if(trace_.EntryEnabled) trace_.Exit("CloseInternal()");
		}


		/// <summary>
		/// Calls the sync* method to execute a particular operation.
		/// Propagates the exception to the callee by rethrowing it.
		/// </summary>
		/// <param name="request"></param>
		private static void OnExecuteRequest(object request)
		{
			if(request == null)
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(ArgumentNullException), "NULL_OBJECT_WCFCH0007", new Object[] { "AsyncIOHelper.OnExecuteRequest" }, null, null, "WCF001004", "onExecuteRequest", "%C%");
				if(trace_.EntryEnabled) trace_.throwBlock("OnExecuteRequest(object)", e);
				throw e;
			}

			IORequest ioReq = (IORequest)request;

			// Skip a request that has already completed, for example after its timeout ran out
			// while it was still queued, so the operation never starts late.
			if(!ioReq.result.IsCompleted) 
			{
				ioReq.operation(ioReq.result, ioReq.param);
			}
		}

		private static void OnExecuteRequestConcurrent(object request)
		{
			ConcurrentRequest r = (ConcurrentRequest)request;

			// This runs on a thread pool thread. An exception from the operation escapes before
			// the slot is handed on, and the counter is not decreased.
			OnExecuteRequest(r.request);

			AsyncIOHelper h = r.ioHelper;

			lock(h.thisLock_) 
			{
				// A finished call passes its slot to the next parked request rather than
				// decreasing the count, which keeps the number in flight at or below the cap.
				IORequest nextReq = null;
				while((nextReq == null) && (h.concurrentRequestIds_ != null) && (h.concurrentRequestIds_.Count > 0))
				{
					long nextId = (long)h.concurrentRequestIds_.Dequeue();
					nextReq = (IORequest)h.activeRequests_[nextId];
				}
				if(nextReq != null)
				{
					ConcurrentRequest c = new ConcurrentRequest(nextReq, h);
					ThreadPool.QueueUserWorkItem(new WaitCallback(OnExecuteRequestConcurrent), c);
				}
				else
				{
					Interlocked.Decrement(ref h.concurrentCalls_);
				}
			}
		}

		/// <summary>
		/// Runs in a different thread and methods from queue one at a time and calls the methods in serial.
		/// The WorkerThread opperates in threads the AsyncIOHelper instance and is useful for supporting
		/// sequential execution of IO requests without requiring use of different threads to guarantee 
		/// in-order execution of requests. For instance, consider the following example:
		/// 
		/// Queue queue = new Queue();
		/// MQMessage msg1 = new MQMessage();
		/// MQMessage msg2 = new MQMessage();
		/// MQMessage msg3 = new MQMessage();
		/// 
		/// queue.Put(msg1);
		/// queue.Put(msg2);
		/// queue.Put(msg3);
		/// 
		/// MQMessage msgOut1 = undelivered1.Queue.Get();
		/// MQMessage msgOut2 = undelivered1.Queue.Get();
		/// MQMessage msgOut3 = undelivered1.Queue.Get();
		/// 
		/// If we do not have a worker thread, and each queue operation is performed in its own thread (any thread)
		/// then we cannot gurarantee that the messages will be received in the order msg1, msg2 and msg3.
		/// For sequential delivery of the requests within a single instance of AsyncIOHelper, we need to use
		/// a dedicated worker thread to process the requests as they are enqueued.
		/// </summary>
		private void WorkerThread()
		{
			if(trace_.EntryEnabled) trace_.Entry("WorkerThread()");
			
			bool goToSleep = false;
			IORequest req = null;
			
			while(true) 
			{
				// The worker only waits after it has found the queue empty. Because the event
				// auto-resets, it does not miss a Set that happened while it was busy.
				if(goToSleep) 
				{
					newWorkItemEvent_.WaitOne();
					goToSleep = false;
				}

				lock(thisLock_)
				{
					// If we are no longer open or closing, exit the worker loop.
					if(state_ != IOState.Open && state_ != IOState.Closing) 
					{
						// The worker thread MUST be the only thread waiting
						// on this event. Therefore at this point no locks should
						// be necessary to dispose the object.
						newWorkItemEvent_.Close();
						this.newWorkItemEvent_ = null;
						this.newWorkItemEventDisposed_ = true;
						break;
					}

					// The continue leaves the lock, and the wait then happens at the top of the
					// loop without holding it.
					if(workerRequestIds_.Count == 0) 
					{
						goToSleep = true;
						continue;
					}

					long reqId = (long)workerRequestIds_.Dequeue();

					req = (IORequest)activeRequests_[reqId];

					// An id whose request was already ended with EndAsync is skipped.
					if(req == null)
					{
						continue;
					}
				}

				if(req == null) 
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(NullReferenceException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { "AsyncIOHelper.WorkerThread" }, this, null, "WCF001005", "WorkerThread", "%C%");
					if(trace_.EntryEnabled) trace_.throwBlock("WorkerThread()", e);
					throw e;
				}
			
				// The operation runs outside the lock, so BeginAsync and EndAsync calls are not
				// blocked while it executes.
				OnExecuteRequest(req);
			}

			if(trace_.EntryEnabled) trace_.Exit("WorkerThread()");
		}
	}
}
