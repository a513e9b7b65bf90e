using System;
using System.Collections;
using System.ServiceModel.Channels;
using System.Threading;

namespace IBM.XMS.WCF
{
  /// <summary>
  /// This class is used to perform internal non-blocking I/O operations.
  /// </summary>
  public class AsyncIOHelper
  {
    /// <summary>
    /// Specifies the processing mode.
    /// </summary>
    public enum RunMode
    {
      /// <summary>
      /// All requests for the asynchronous operation are executed in the same
      /// worker thread sequentially
      /// </summary>
      Sequential,
      /// <summary>
      /// Requests for the asynchronous operation are executed in separate 
      /// worker threads concurrently
      /// </summary>
      Concurrent
    }

    /// <summary>
    /// States only move forward: Uninitialised to Open in Open(), then Closing, then Closed, or
    /// straight to Closed from Abort.
    /// </summary>
    private enum IOState
    {
      Uninitialised,
      Open,
      Closing,
      Closed
    }

    /// <summary>
    /// This class is used to hold the information for an I/O request.
    /// </summary>
    private class IORequest
    {
      /// <summary>
      /// The timed result.
      /// </summary>
      internal AsyncTimedResult result;

      /// <summary>
      /// The operation.
      /// </summary>
      internal AsyncIOOperation operation;

      /// <summary>
      /// The parameter given to the AsyncIOOperation handler.
      /// </summary>
      internal object param;

      /// <summary>
      /// Constructor.
      /// </summary>
      internal IORequest(
          AsyncIOOperation operation,
          object param,
          AsyncTimedResult result)
      {
        if (trace_.EntryEnabled)
          trace_.Entry("<init>IORequest(AsyncIOOperation,object,AsyncTimedResult)",
              new object[3] { operation, param, result });

        this.result = result;
        this.param = param;
        this.operation = operation;

        if (trace_.EntryEnabled)
          trace_.Exit("<init>IORequest(AsyncIOOperation,object,AsyncTimedResult)");
      }
    }

    /// <summary>
    /// This class is used to hold the information of a concurrent request.
    /// </summary>
    private class ConcurrentRequest
    {
      /// <summary>
      /// The I/O request.
      /// </summary>
      internal IORequest request;

      /// <summary>
      /// The AsyncIOHelper object invoking this class.
      /// </summary>
      internal AsyncIOHelper ioHelper;

      /// <summary>
      /// Constructor.
      /// </summary>
      internal ConcurrentRequest(
          IORequest req,
          AsyncIOHelper helper)
      {
        if (trace_.EntryEnabled)
          trace_.Entry("<init>ConcurrentRequest(IORequest,AsyncIOHelper)",
              new object[2] { req, helper });

        request = req;
        ioHelper = helper;

        if (trace_.EntryEnabled)
          trace_.Exit("<init>ConcurrentRequest(IORequest,AsyncIOHelper)");
      }
    }

    /// <summary>
    /// Guards state_, the request table and both id queues, and is shared with the pooled worker
    /// callbacks through ConcurrentRequest.
    /// </summary>
    private object thisLock_ = new object();

    AsyncIOHelper.IOState state_ = AsyncIOHelper.IOState.Uninitialised;
    AsyncResult closeWaitAsyncResult_ = null;
    AutoResetEvent newWorkItemEvent_ = new AutoResetEvent(false);
    bool newWorkItemEventDisposed_ = false;
    Hashtable activeRequests_ = null;

    Queue workerRequestIds_ = null;
    Queue concurrentRequestIds_ = null;
    Thread workerThread_ = null;
    /// <summary>
    /// Counts pooled requests currently running; it is read under thisLock_ when deciding whether
    /// to queue a new request.
    /// </summary>
    internal int concurrentCalls_ = 0;
    /// <summary>
    /// Zero means no limit on concurrent requests; any other value caps how many run at once in the
    /// thread pool.
    /// </summary>
    internal int maxConcurrentCalls_ = 16;

    private static readonly TraceHelper trace_ = new TraceHelper(
        typeof(AsyncIOHelper));

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="maxConcurrentCalls">The maximum number of concurrent 
    /// requests to this helper object; 0 = unlimited</param>
    public AsyncIOHelper(int maxConcurrentCalls)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("<init>AsyncIOHelper(int)",
            new object[1] { maxConcurrentCalls });

      maxConcurrentCalls_ = maxConcurrentCalls;

      if (trace_.EntryEnabled)
        trace_.Exit("<init>AsyncIOHelper(int)");
    }

    /// <summary>
    /// This method opens the asyncIOHelper.
    /// </summary>
    public void Open()
    {
      if (trace_.EntryEnabled)
        trace_.Entry("Open()");

      lock (thisLock_)
      {
        // Open may run only once; reopening after Close or Abort is rejected because the state
        // never returns to Uninitialised.
        if (state_ != AsyncIOHelper.IOState.Uninitialised)
        {
          Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
             "CANNOT_OPEN_OBJ_WCFCH0001",
             new object[1] { state_ }, trace_, this, null, "WCF001001");
          if (trace_.EntryEnabled)
            trace_.throwBlock("Open()", e);
          throw e;
        }

        activeRequests_ = new Hashtable();
        workerRequestIds_ = new Queue();
        concurrentRequestIds_ = new Queue();
        state_ = AsyncIOHelper.IOState.Open;
      }

      if (trace_.EntryEnabled)
        trace_.Exit("Open()");
    }

    /// <summary>
    /// This method is used to forcefully close the end point.
    /// </summary>
    /// <param name="e">e.</param>
    public void Abort(Exception e)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("Abort(Exception)", new object[1] { e });

      lock (thisLock_)
      {
        if ((state_ != AsyncIOHelper.IOState.Uninitialised) &&
            (state_ != AsyncIOHelper.IOState.Closed))
        {
          // The table is copied first so completions can run while the loop walks a stable
          // snapshot.
          foreach (DictionaryEntry entry in new ArrayList(activeRequests_))
          {
            IORequest request = (IORequest)entry.Value;
            // A null exception completes every pending request as a success with a null result
            // instead of as a failure.
            if (e == null)
              request.result.SetCompletedAsSuccess(null, false);
            else
              request.result.SetCompletedAsFailure(e, false);
          }

          // Closed is set directly, without waiting for outstanding requests, unlike Close.
          state_ = IOState.Closed;
          CloseInternal();
        }
      }

      if (trace_.EntryEnabled)
        trace_.Exit("Abort(Exception)");
    }

    /// <summary>
    /// This method closes the endpoint.
    /// </summary>
    /// <param name="timeout"></param>
    /// <exception cref=
    /// "System.ArgumentOutOfRangeException when the timeout parameters are negetive.</exception>
    public void Close(TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("Close(TimeSpan)", new object[1] { timeout });

      string timedOutResult = null;
      Exception exception = null;

      // Close waits synchronously on its own begin/end pair, so a call with pending requests
      // blocks until they end or the timeout elapses.
      IAsyncResult asyncResult = BeginClose(timeout, null, null);

      EndClose(asyncResult, out exception, out timedOutResult);

      if (exception != null)
      {
        if (trace_.EntryEnabled)
          trace_.throwBlock("Close(TimeSpan)", exception, 1);
        throw exception;
      }

      // A timed-out close leaves the state at Closing, because EndClose moves to Closed only on
      // success without timeout.
      if (timedOutResult != null)
      {
        System.TimeoutException e = new TimeoutException();
        if (trace_.EntryEnabled)
          trace_.throwBlock("Close(TimeSpan)", e, 2);
        throw e;
      }

      if (trace_.EntryEnabled)
        trace_.Exit("Close(TimeSpan)");
    }

    /// <summary>
    /// This method begins a close call to the end point so as to allow 
    /// asynchronous communications.
    /// </summary>
    /// <param name="timeout">timeout.</param>
    /// <param name="userCallback">userCallback.</param>
    /// <param name="userState">userState.</param>
    /// <exception cref="System.ArgumentOutOfRangeException when any of the parameters are null."></exception>
    public IAsyncResult BeginClose(
        TimeSpan timeout,
        AsyncCallback userCallback,
        object userState)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("BeginClose(TimeSpan,AsyncCallback,object)",
            new object[3] { timeout, userCallback, userState });

      AsyncResult asyncResult = null;
      bool completedAsyncResult = false;

      if (timeout < TimeSpan.Zero)
      {
        Exception e = ExceptionHelper.Create(typeof(ArgumentOutOfRangeException),
                "INVALID_TIMEOUT_WCFCH0004",
                new object[1] { timeout }, trace_, null);
        if (trace_.EntryEnabled)
          trace_.throwBlock("BeginClose(TimeSpan,AsyncCallback,object)", e);
        throw e;
      }

      lock (thisLock_)
      {
        // Closing an unopened or already closing or closed helper completes at once and changes
        // nothing.
        if (state_ != AsyncIOHelper.IOState.Open)
        {
          asyncResult = new AsyncResult(userCallback, userState);
          completedAsyncResult = true;
        }
        else
        {
          // With no requests in flight the close completes immediately; otherwise it waits until
          // EndAsync removes the last active request.
          if (activeRequests_.Count == 0)
          {
            asyncResult = new AsyncResult(userCallback, userState);
            completedAsyncResult = true;
            state_ = AsyncIOHelper.IOState.Closing;
          }
          else
          {
            asyncResult = new AsyncTimedResult(
                timeout, userCallback, userState, null, null);
            closeWaitAsyncResult_ = asyncResult;
            completedAsyncResult = false;
            state_ = AsyncIOHelper.IOState.Closing;
          }
        }
      }

      // The completion runs outside the lock so the user callback cannot run while this thread
      // holds thisLock_.
      if (completedAsyncResult)
        asyncResult.SetCompletedAsSuccess(null, true);
      if (trace_.EntryEnabled)
        trace_.Exit("BeginClose(TimeSpan,AsyncCallback,object)",
            asyncResult);
      return asyncResult;
    }

    /// <summary>
    /// This method ends the close process begun with BeginClose.
    /// </summary>
    /// <param name="ar">ar.</param>
    /// <param name="e">e.</param>
    /// <param name="timeout">timeout</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public void EndClose(
        IAsyncResult ar, out Exception e, out string timeout)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("EndClose(IAsyncResult,out Exception,out String)",
            new object[3] { ar, "e : out", "timeout : out" });
      if (ar == null)
      {
        Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                "NULL_OBJECT_WCFCH0007",
                new object[1] { "IAsyncResult ar" }, trace_, this);
        if (trace_.EntryEnabled)
          trace_.throwBlock("EndClose(IAsyncResult,out Exception,out String)", ex, 1);
        throw ex;
      }

      if ((ar is AsyncResult) == false)
      {
        Exception ex = ExceptionHelper.Create(typeof(ArgumentException),
                "INVALID_OBJECT_TYPE_WCFCH0006",
                new object[2] { "IAsyncResult ar", "AsyncResult" }, trace_, this);
        if (trace_.EntryEnabled)
          trace_.throwBlock("EndClose(IAsyncResult,out Exception,out String)", ex, 2);
        throw ex;
      }

      bool timed;
      AsyncResult asyncResult = (AsyncResult)ar;
      asyncResult.End(out e, out timed);

      timeout = null;
      // A timed completion can only come from the AsyncTimedResult created when requests were
      // still pending.
      if (timed == true)
      {
        if ((ar is AsyncTimedResult) == false)
        {
          Exception ex = ExceptionHelper.Create(typeof(ArgumentException),
                    "INVALID_OBJECT_TYPE_WCFCH0006",
                    new object[2] { "IAsyncResult ar", "AsyncTimedResult" }, trace_, this);
          if (trace_.EntryEnabled)
            trace_.throwBlock("EndClose(IAsyncResult,out Exception,out String)", ex, 3);
          throw ex;
        }

        AsyncTimedResult atRes = (AsyncTimedResult)ar;
        TimeSpan ts = atRes.Timeout;
        timeout = atRes.Timeout.ToString();
      }

      // Only a clean, untimed close finishes the shutdown; the Closing check keeps an Abort that
      // already ran from repeating it.
      if ((e == null) && (timed == false))
      {
        lock (thisLock_)
        {
          if (state_ == AsyncIOHelper.IOState.Closing)
          {
            state_ = AsyncIOHelper.IOState.Closed;
            CloseInternal();
          }
        }
      }

      if (trace_.EntryEnabled)
        trace_.Exit("EndClose(IAsyncResult,out Exception,out String)");
    }

    /// <summary>
    /// Begins an asynchronous operation.
    /// </summary>
    /// <param name="asyncOp">The callback function to make the actual I/O with 
    /// the end point synchronously.</param>
    /// <param name="runMode">The request mode for the asynchronous operation.
    /// </param>
    /// <param name="timeout">The amount of time this I/O will wait for any 
    /// blocking calls inside the I/O handling code to complete.</param>
    /// <param name="userCallback">The method to execute when resultant 
    /// AsyncTimedResult thread completes execution.</param>
    /// <param name="userState">The context information to pass to userCallback.
    /// </param>
    public IAsyncResult BeginAsync(
        AsyncIOOperation asyncOp,
        AsyncIOHelper.RunMode runMode,
        TimeSpan timeout,
        AsyncCallback userCallback,
        object userState)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("BeginAsync(AsyncIOOperation,RunMode,TimeSpan,AsyncCallback,object)",
            new object[5] { asyncOp, runMode, timeout, userCallback, userState });
      IAsyncResult result = BeginAsync(asyncOp, null, runMode, timeout,
          userCallback, userState, null, null);
      if (trace_.EntryEnabled)
        trace_.Exit("BeginAsync(AsyncIOOperation,RunMode,TimeSpan,AsyncCallback,object)",
            result);
      return result;
    }

    /// <summary>
    /// Begins an asynchronous operation. Used for replies.
    /// </summary>
    /// <param name="asyncOp">The callback function to make the actual I/O with 
    /// the end point synchronously.</param>
    /// <param name="asyncOpParam">The argument to pass to asyncOp.</param>
    /// <param name="runMode">The request mode for the asynchronous operation.
    /// </param>
    /// <param name="timeout">The amount of time this I/O will wait for any 
    /// blocking calls inside the I/O handling code to complete.</param>
    /// <param name="userCallback">The method to execute when resultant 
    /// AsyncTimedResult thread completes execution.</param>
    /// <param name="userState">The context information to pass to userCallback.
    /// </param>
    /// <param name="replyHelper">The replyHelper object waiting for the connection
    /// to the response queue to open.</param>
    /// <param name="correlId">The correlation ID to use for the queue connection
    /// opening to prevent deadlocks while a queue connection is being opened.</param>
    /// <exception cref="System.ArgumentOutOfRangeException when any of the parameters are null."></exception>
    public IAsyncResult BeginAsync(
        AsyncIOOperation asyncOp,
        object asyncOpParam,
        AsyncIOHelper.RunMode runMode,
        TimeSpan timeout,
        AsyncCallback userCallback,
        object userState,
        ReplyHelper replyHelper,
        string correlId)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)",
            new object[8] { asyncOp, asyncOpParam, runMode, timeout, userCallback, userState, replyHelper, correlId });
      IORequest request = null;
      AsyncTimedResult asyncResult = null;

      if (timeout < TimeSpan.Zero)
      {
        Exception e = ExceptionHelper.Create(typeof(ArgumentOutOfRangeException),
                "INVALID_TIMEOUT_WCFCH0004",
                new object[1] { timeout }, trace_, null);
        if (trace_.EntryEnabled)
          trace_.throwBlock("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", e, 1);
        throw e;
      }

      lock (thisLock_)
      {
        if (state_ != AsyncIOHelper.IOState.Open)
        {
          Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
              "CANNOT_USE_OBJ_WCFCH0003",
              new object[1] { state_ }, trace_, this, null, "WCF001003");
          if (trace_.EntryEnabled)
            trace_.throwBlock("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", e, 2);
          throw e;
        }

        asyncResult = new AsyncTimedResult(
            timeout, userCallback, userState, replyHelper, correlId
            );

        // The requester is registered before the request is queued, so a reply matching correlId
        // can find it as soon as the operation runs.
        if (replyHelper != null)
        {
          // If this is a reply consumer, add it to the list of replyHelper
          // objects requests linked to this correlId
          if (correlId != null)
            replyHelper.AddRequester(correlId, asyncResult);
        }

        request = new IORequest(asyncOp, asyncOpParam, asyncResult);

        // The entry is keyed by the result's unique id and stays until EndAsync removes it, so
        // every request must be ended exactly once or Close will wait for it.
        activeRequests_[asyncResult.UniqueID] = request;
        // A null operation only creates a pending result that something else completes; nothing is
        // queued or executed for it.
        if (asyncOp != null)
        {
          if (runMode == AsyncIOHelper.RunMode.Concurrent)
          {
            // Over the limit, the id is parked; a finishing concurrent request picks it up, so
            // parked work starts only when a running one ends.
            if ((maxConcurrentCalls_ != 0) && (concurrentCalls_ >= maxConcurrentCalls_))
            {
              concurrentRequestIds_.Enqueue(asyncResult.UniqueID);
            }
            else
            {
              ConcurrentRequest req = new ConcurrentRequest(request, this);
              ThreadPool.QueueUserWorkItem(OnExecuteRequestConcurrent, req);
              // The count is raised after queuing, but both steps happen under thisLock_, which
              // the completion path also takes before decrementing.
              Interlocked.Increment(ref concurrentCalls_);
            }
          }
          else
          {
            // One background worker thread is created lazily on the first sequential request and
            // serves all later ones in FIFO order.
            if (workerThread_ == null)
            {
              workerThread_ = new Thread(WorkerThread);
              workerThread_.IsBackground = true;
              workerThread_.Name = GetType().ToString() + " WorkerThread";
              workerThread_.Start();
            }

            workerRequestIds_.Enqueue(asyncResult.UniqueID);
            // Signals only on the first queued item; the worker keeps draining the queue without
            // waiting while items remain.
            if (workerRequestIds_.Count == 1)
              newWorkItemEvent_.Set();
          }
        }
      }
      if (trace_.EntryEnabled)
        trace_.Exit("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)",
            asyncResult);
      return asyncResult;
    }

    /// <summary>
    /// Begins an asynchronous operation.
    /// </summary>
    /// <param name="asyncOp">The callback function to make the actual I/O with 
    /// the end point synchronously.</param>
    /// <param name="asyncOpParam">The argument to pass to asyncOp.</param>
    /// <param name="runMode">The request mode for the asynchronous operation.
    /// </param>
    /// <param name="timeout">The amount of time this I/O will wait for any 
    /// blocking calls inside the I/O handling code to complete.</param>
    /// <param name="userCallback">The method to execute when resultant 
    /// AsyncTimedResult thread completes execution.</param>
    /// <param name="userState">The context information to pass to userCallback.
    /// </param>
    /// <exception cref="System.ArgumentOutOfRangeException when any of the parameters are null."></exception>
    public IAsyncResult BeginAsync(
        AsyncIOOperation asyncOp,
        object asyncOpParam,
        AsyncIOHelper.RunMode runMode,
        TimeSpan timeout,
        AsyncCallback userCallback,
        object userState)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object)",
            new object[6] { asyncOp, asyncOpParam, runMode, timeout, userCallback, userState });
      IAsyncResult result = (AsyncTimedResult)BeginAsync(asyncOp,
          asyncOpParam, runMode, timeout,
          userCallback, userState, null, null);
      if (trace_.EntryEnabled)
        trace_.Exit("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object)",
            result);
      return result;
    }

    /// <summary>
    /// This method performs all the exceptionhandling 
    /// and resourcemanagement required for an endpoint call.
    /// </summary>
    /// <param name="timeout"></param>
    /// <param name="userCallback"></param>
    /// <param name="userState"></param>
    public AsyncTimedResult BeginAsync(
        TimeSpan timeout,
        AsyncCallback userCallback,
        object userState)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("BeginAsync(TimeSpan,AsyncCallback,object)",
            new object[3] { timeout, userCallback, userState });
      AsyncTimedResult result = (AsyncTimedResult)BeginAsync(null, null,
          AsyncIOHelper.RunMode.Sequential, timeout,
          userCallback, userState, null, null);
      if (trace_.EntryEnabled)
        trace_.Exit("BeginAsync(TimeSpan,AsyncCallback,object)", result);
      return result;
    }

    /// <summary>
    /// Ends an asynchronous operation. without any parameters. Is called by the 
    /// entity that calls BeginAsync exactly once for each AsyncTimedResult
    /// object returned by BeginAsync.
    /// </summary>
    /// <param name="ar">
    /// ar.</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public object EndAsync(IAsyncResult ar)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("EndAsync(IAsyncResult)", new object[1] { ar });
      Exception e;
      string s;
      object asyncOpParam;
      object obj = EndAsync(ar, out e, out s, out asyncOpParam);
      if (trace_.EntryEnabled)
        trace_.Exit("EndAsync(IAsyncResult)", obj);
      return obj;
    }

    /// <summary>
    /// Ends an asynchronous operation. Is called by the entity that calls
    /// BeginAsync exactly once for each AsyncTimedResult object
    /// returned by BeginAsync.
    /// </summary>
    /// <param name="ar">ar.</param>
    /// <param name="e">e.</param>
    /// <param name="timeout">timeout.</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public object EndAsync(IAsyncResult ar,
        out Exception e, out string timeout)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("EndAsync(IAsyncResult,out Exception,out String)",
            new object[3] { ar, "e : out", "timeout : out" });
      object asyncOpParam;
      object obj = EndAsync(ar, out e, out timeout, out asyncOpParam);
      if (trace_.EntryEnabled)
        trace_.Exit("EndAsync(IAsyncResult,out Exception,out String)", obj);
      return obj;
    }

    /// <summary>
    /// Ends an asynchronous operation. Is called by the entity that calls 
    /// BeginAsync exactly once for each AsyncTimedResult object 
    /// returned by BeginAsync.
    /// </summary>
    /// <param name="ar">ar.</param>
    /// <param name="e">e.</param>
    /// <param name="timeout">timeout.</param>
    /// <param name="asyncOpParam">asyncOpParam.</param>
    /// <exception cref="System.ArgumentNullException when any of the parameters are null."></exception>
    public object EndAsync(
        IAsyncResult ar,
        out Exception e,
        out string timeout,
        out object asyncOpParam)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("EndAsync(IAsyncResult,out Exception,out String,out object)",
            new object[4] { ar, "e : out", "timeout : out", "asyncOpParam : out" });

      if (ar == null)
      {
        Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
                "NULL_OBJECT_WCFCH0007",
                new object[1] { "IAsyncResult ar" }, trace_, this);
        if (trace_.EntryEnabled)
          trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", ex, 1);
        throw ex;
      }

      if ((ar is AsyncTimedResult) == false)
      {
        Exception ex = ExceptionHelper.Create(typeof(ArgumentException),
                "INVALID_OBJECT_TYPE_WCFCH0006",
                new object[2] { "IAsyncResult ar", "AsyncTimedResult" }, trace_, this);
        if (trace_.EntryEnabled)
          trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", ex, 2);
        throw ex;
      }

      object result = null;
      IORequest request = null;

      asyncOpParam = null;
      request = null;
      bool raiseCloseEvent = false;
      AsyncTimedResult asyncResult = (AsyncTimedResult)ar;

      // The lookup happens outside thisLock_; an id that was never issued or was already ended
      // gives null and is rejected.
      request = (IORequest)activeRequests_[asyncResult.UniqueID];

      if (request == null)
      {
        Exception ex = ExceptionHelper.Create(typeof(ArgumentException),
                "INVALID_ASYNC_RESULT_WCFCH0601",
                new object[1] { "IAsyncResult ar" }, trace_, this);
        if (trace_.EntryEnabled)
          trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", ex, 3);
        throw ex;
      }

      try
      {
        bool timed = false;
        result = asyncResult.End(out e, out timed);

        if (timed == true)
          timeout = request.result.Timeout.ToString();
        else
          timeout = null;
        asyncOpParam = request.param;
      }
      finally
      {
        // Removal happens in finally so the request leaves the table even if End throws, which
        // keeps a pending Close from waiting forever.
        lock (thisLock_)
        {
          activeRequests_.Remove(asyncResult.UniqueID);

          if (state_ == AsyncIOHelper.IOState.Closing)
          {
            if ((activeRequests_.Count == 0) && (closeWaitAsyncResult_ != null))
            {
              raiseCloseEvent = true;
            }
          }
        }

        // The close result is completed outside the lock so its callback cannot run while
        // thisLock_ is held.
        if (raiseCloseEvent == true)
          closeWaitAsyncResult_.SetCompletedAsSuccess(null, false);
      }

      if (trace_.EntryEnabled)
        trace_.Exit("EndAsync(IAsyncResult,out Exception,out String,out object)",
            result);
      return result;
    }

    void CloseInternal()
    {
      if (trace_.EntryEnabled)
        trace_.Entry("CloseInternal()");

      lock (thisLock_)
      {
        state_ = AsyncIOHelper.IOState.Closed;

        // Wakes a waiting worker so it sees the Closed state and exits; the flag avoids signalling
        // an event the worker has already disposed.
        if ((workerThread_ != null) && (newWorkItemEventDisposed_ == false))
          newWorkItemEvent_.Set();

        // Clearing the fields drops the references; the thread itself ends on its next loop pass.
        workerThread_ = null;
        workerRequestIds_ = null;
        concurrentRequestIds_ = null;
      }

      if (trace_.EntryEnabled)
        trace_.Exit("CloseInternal()");
    }

    static void OnExecuteRequest(object request)
    {
      if (request == null)
      {
        FFDCHelper.WriteFFST(
            "AsyncIOHelper.OnExecuteRequest",
            "WCF001004", null, null
            );
        return;
      }
      IORequest ioreq = (IORequest)request;

      // A result that already completed, such as by timeout or Abort, is skipped, so its operation
      // never runs.
      if (ioreq.result.IsCompleted == false)
      {
        ioreq.operation(ioreq.result, ioreq.param);
      }
    }

    static void OnExecuteRequestConcurrent(object request)
    {
      ConcurrentRequest param = (ConcurrentRequest)request;

      // The next parked id is started by this same completion before the count is touched, so the
      // number of running requests stays at the limit while work is waiting.
      OnExecuteRequest(param.request);

      AsyncIOHelper ioHelper = param.ioHelper;

      lock (ioHelper.thisLock_)
      {
        // After close, the queues are null, so no parked request is started and the count just
        // drops.
        if ((ioHelper.concurrentRequestIds_ != null) &&
            (ioHelper.concurrentRequestIds_.Count > 0))
        {
          long reqId = (long)ioHelper.concurrentRequestIds_.Dequeue();
          ConcurrentRequest p = new ConcurrentRequest(
              (IORequest)(ioHelper.activeRequests_[reqId]),
              ioHelper);
          ThreadPool.QueueUserWorkItem(OnExecuteRequestConcurrent, p);
        }
        else
          Interlocked.Decrement(ref ioHelper.concurrentCalls_);
      }
    }

    void WorkerThread()
    {
      if (trace_.EntryEnabled)
        trace_.Entry("WorkerThread()");

      bool waitForWork = false;
      IORequest request = null;

      while (true)
      {
        if (waitForWork)
        {
          // Waits without a timeout; only BeginAsync or CloseInternal wakes the worker.
          newWorkItemEvent_.WaitOne();
          waitForWork = false;
        }

        lock (thisLock_)
        {
          // The worker keeps running while Closing so the requests already queued can still finish
          // before the close completes.
          if ((state_ != AsyncIOHelper.IOState.Open) &&
              (state_ != AsyncIOHelper.IOState.Closing))
          {
            // The worker owns the event's disposal; CloseInternal checks the disposed flag before
            // signalling it.
            newWorkItemEvent_.Close();
            newWorkItemEvent_ = null;
            newWorkItemEventDisposed_ = true;
            break;
          }

          if (workerRequestIds_.Count == 0)
          {
            waitForWork = true;
            continue;
          }

          long reqId = (long)workerRequestIds_.Dequeue();
          request = (IORequest)activeRequests_[reqId];
        }

        if (request == null)
        {
          FFDCHelper.WriteFFST(
              "AsyncIOHelper.EndAsync",
              "WCF001005", this, null
              );
        }

        // Runs outside the lock so a slow operation does not block BeginAsync or EndAsync on other
        // threads.
        OnExecuteRequest(request);
      }
      if (trace_.EntryEnabled)
        trace_.Exit("WorkerThread()");
    }
  }
}
