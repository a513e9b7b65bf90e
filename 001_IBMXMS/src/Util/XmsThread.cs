#pragma warning disable CS1591, CS0168

using System;
using System.Threading;
using IBM.WMQ;

namespace IBM.XMS.Util
{
    public class XmsThread : IThreadRunnable
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(IBM.XMS.Util.XmsThread), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
        private Thread threadField_ = null;
        private readonly System.Object threadStateLock_ = new System.Object();
        /// <summary>
        /// Created signalled, so the first Suspend call returns at once and does not block; later
        /// calls block until Resume sets the event again.
        /// </summary>
        AutoResetEvent suspendMe = new AutoResetEvent(true);
        public XmsThread()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");
            // With no delegate given, the thread runs the virtual Run, so a subclass supplies the
            // body by overriding it.
            threadField_ = new Thread(new ThreadStart(Run));
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");
        }

        public XmsThread(string Name) 
	    {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(Name)");
            threadField_ = new Thread(new ThreadStart(Run));
            // Goes through the Name property, which leaves an existing name alone and sets it only
            // while it is still null.
            this.Name = Name;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(Name)");
        }
	
        public XmsThread(System.Threading.ThreadStart Start) 
	    {	    
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(ThreadStart)");
            threadField_ = new Thread(Start);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(ThreadStart)");
	    }
	
        public XmsThread(System.Threading.ThreadStart Start, string Name) 
	    {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(ThreadStart, Name)");
            threadField_ = new Thread(Start);
            this.Name = Name;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(ThreadStart, Name)");
	    }

        /// <summary>
        /// Run method, to be overridden by inheriting classes.
        /// </summary>
        public virtual void Run()
        {
        }

        /// <summary>
        /// Start method, to be overridden by inheriting classes.
        /// </summary>
        public virtual void Start()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Start()");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Start() : Current ThreadState = " + threadField_.ThreadState.ToString());

                // Start only acts on an unstarted thread, so repeated calls are ignored rather
                // than throwing from Thread.Start.
                if ((threadField_.ThreadState & ThreadState.Unstarted) != 0)
                {
					threadField_.Start();
                    int sleepCount = 0;
                    int retryLimit = 10;
                    int sleepInterval = 100;
                    // Waits until the new thread leaves Unstarted, so callers that check IsAlive
                    // or ThreadState right after Start see it as running.
                    while ((threadField_.ThreadState & ThreadState.Unstarted) != 0)
                    {
                        sleepCount++;
                        // Backs off by a growing interval, 100 ms then 200 ms and so on, giving at
                        // most ten waits of 5.5 seconds in total; after that it moves on even if
                        // the thread still shows Unstarted.
                        Thread.Sleep(sleepCount * sleepInterval);	// Drop time slice
                        if (sleepCount == retryLimit)
                            break;
                    }

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Start() : Sleep count = " + sleepCount.ToString());
                }
                else
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Start() : Already issued Start() once before, ignoring current request.");

                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Start() : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Start()");
        }

        /// <summary>
        /// Interrupt method, to be overridden by inheriting classes.
        /// </summary>
        public virtual void Interrupt()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Interrupt()");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Interrupt() : Current ThreadState = " + threadField_.ThreadState.ToString());

                threadField_.Interrupt();

                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Interrupt() : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Interrupt()");
        }

    	/// <summary>
        /// Method to get and set the underlying thread object.
        /// </summary>
        public System.Threading.Thread Instance
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "Instance.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "Instance.get()");
                lock (threadStateLock_)
                {
                    // The lock makes a replaced thread object visible to other callers that read
                    // it under the same lock.
                    return threadField_;
                }
            }
            set {
                if (tc.EntryEnabled) Tr.Entry(tc, "Instance.set()");

                lock (threadStateLock_)
                {
                    threadField_ = value;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "Instance.set()");
            }
        }

        /// <summary>
        /// Property to get and set the thread name.
        /// It also uses locks to get and set the thread state.
        /// </summary>
        public String Name
        {
        	
        	get
        	{
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled && threadField_ != null)
                        Tr.Debug(tc, "Name.get() = " + threadField_.Name);

        		    return threadField_.Name;
                }
        	}
        	
        	set
        	{
                lock (threadStateLock_)
                {
                    // A thread's name can be set only once, so a second name is logged and dropped
                    // instead of raising an exception.
                    if (threadField_.Name == null)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Name.set() new name = " + value);

                        threadField_.Name = value;
            		}
                    else
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Name.set() Non-null name exists. Ignoring set request. New value requested = " + value);
        		}
        	}
        }

        /// <summary>
        /// Method to get and set priotiy.
        /// It also uses locks to get and set the thread state.
        /// </summary>
        public System.Threading.ThreadPriority Priority
        {
            get {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled && threadField_ != null)
                        Tr.Debug(tc, "Priority.get() returns " + threadField_.Priority.ToString());

                    return threadField_.Priority;
                }
            }
            set {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Priority.set() new value " + value.ToString());

                    threadField_.Priority = value;
                }
            }
        }

        /// <summary>
        /// Method to get IsAlive.
        /// It also uses locks to get and set the thread state.
        /// </summary>
    	public bool IsAlive
    	{
    	    get
    	    {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled && threadField_ != null)
                        Tr.Debug(tc, "IsAlive.get() : Current ThreadState = " + threadField_.ThreadState.ToString());

                    if (tc.DebugEnabled && threadField_ != null)
                        Tr.Debug(tc, "IsAlive.get() returns " + threadField_.IsAlive.ToString());

                    return threadField_.IsAlive;
                }
            }
    	}

        /// <summary>
        /// Property to get and set IsBackground.
        /// It also uses locks to get and set the thread state.
        /// </summary>
    	public bool IsBackground
    	{
    	    get
    	    {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled && threadField_ != null)
                        Tr.Debug(tc, "IsBackground.get() : Current ThreadState = " + threadField_.ThreadState.ToString());

                    if (tc.DebugEnabled && threadField_ != null)
                        Tr.Debug(tc, "IsBackground.get() returns " + threadField_.IsBackground.ToString());

                    return threadField_.IsBackground;
                }
            }
            set
            {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsBackground.set() new value = " + value.ToString());

                    threadField_.IsBackground = value;

                    if (tc.DebugEnabled && threadField_ != null)
                        Tr.Debug(tc, "IsBackground.set() : New ThreadState = " + threadField_.ThreadState.ToString());
                }
            }
        }
    	
        /// <summary>
        /// Join method.
        /// It also uses locks to get and set the thread state.
        /// </summary>
    	public void Join()
    	{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Join()");

            System.Threading.Thread joinTarget;
            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Join() : Current ThreadState = " + threadField_.ThreadState.ToString());

                joinTarget = threadField_;
            }

            // The join runs outside the lock, so the wrapped thread and other callers can still
            // use the members of this wrapper while it waits.
            joinTarget.Join();

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Join() : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Join()");
    	}
    	
        /// <summary>
        /// Join method with parameter for milliseconds.
        /// It also uses locks to get and set the thread state.
        /// </summary>
    	public void Join(long MiliSeconds)
    	{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Join(millis)");

            System.Threading.Thread joinTarget;
            lock (threadStateLock_)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "Join(millis) : Millis = " + MiliSeconds.ToString());

                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Join(millis) : Current ThreadState = " + threadField_.ThreadState.ToString());

                joinTarget = threadField_;
            }

            // One millisecond is 10000 ticks, so 250 ms becomes a TimeSpan of 2,500,000 ticks.
            // The join runs outside the lock, like Join().
            joinTarget.Join(new System.TimeSpan(MiliSeconds * 10000));

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Join(millis) : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Join(millis)");
    	}

        /// <summary>
        /// Join method with parameters for milliseconds and nanoseconds.
        /// It also uses locks to get and set the thread state.
        /// </summary>
    	public void Join(long MiliSeconds, int NanoSeconds)
    	{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Join(millis, nanos)");

            System.Threading.Thread joinTarget;
            lock (threadStateLock_)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "Join(millis, nanos) : Millis = " + MiliSeconds.ToString() + ". Nanos = " + NanoSeconds.ToString());

                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Join(millis, nanos) : Current ThreadState = " + threadField_.ThreadState.ToString());

                joinTarget = threadField_;
            }

            // One tick is 100 ns, so nanoseconds are divided by 100; 5 ms and 1500 ns give
            // 50000 + 15 = 50015 ticks, and anything under 100 ns is lost. The join runs outside
            // the lock, like Join().
            joinTarget.Join(new System.TimeSpan(MiliSeconds * 10000 + NanoSeconds / 100));

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Join(millis, nanos) : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Join(millis, nanos)");
    	}

        /// <summary>
        /// Signals the suspend event so that a suspended thread can continue.
        /// It also uses locks to get and set the thread state.
        /// </summary>
        public void Resume()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Resume()");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Resume() : Current ThreadState = " + threadField_.ThreadState.ToString());

				// Auto-reset event: a Set releases one waiting Suspend, and if nobody is waiting
				// it stays signalled, so the next Suspend passes straight through.
				suspendMe.Set();

                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Resume() : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Resume()");
        }

    	/// <summary>
        /// Abort method.
        /// It also uses locks to get and set the thread state.
    	/// </summary>
    	public void Abort()
    	{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Abort()");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Abort() : Current ThreadState = " + threadField_.ThreadState.ToString());

                threadField_.Abort();

                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Abort() : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Abort()");
    	}

    	/// <summary>
        /// Abort method with state.
        /// It also uses locks to get and set the thread state.
    	/// </summary>
        public void Abort(System.Object stateInfo)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Abort(stateInfo)");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Abort(stateInfo) : Current ThreadState = " + threadField_.ThreadState.ToString());

                threadField_.Abort(stateInfo);

                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Abort(stateInfo) : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Abort(stateInfo)");
        }
    	
    	/// <summary>
        /// Suspend method.
        /// The underlying Suspend and Resume mechanisms are not used; the suspendMe auto reset event
        /// coordinates the work together with Resume.
    	/// </summary>
    	public void Suspend()
    	{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Suspend()");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Suspend() : Current ThreadState = " + threadField_.ThreadState.ToString());
            }

            // Waits on the calling thread, not on the wrapped one, and outside the lock so that
            // Resume can still take the lock and set the event.
            suspendMe.WaitOne();

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null)
                    Tr.Debug(tc, "Suspend() : New ThreadState = " + threadField_.ThreadState.ToString());
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Suspend()");
    	}

    	/// <summary>
        /// ToString method.
        /// It also uses locks to get and set the thread state.
    	/// </summary>
    	public override String ToString()
    	{
            lock (threadStateLock_)
            {
                // The lock is re-entrant, so reading Name and Priority here, which take the same
                // lock, does not deadlock.
                return "Thread[" + Name + "," + Priority.ToString() + ",]";
            }
    	}
    	
    	/// <summary>
        /// Current method.
    	/// </summary>
    	public XmsThread Current()
    	{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Current()");

            XmsThread threadContainer = new XmsThread();
            // Wraps the caller's thread in place of the new unstarted one; the thread made by the
            // constructor is never started.
            threadContainer.Instance = Thread.CurrentThread;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Current()");

            return threadContainer;
    	}
    }
}
