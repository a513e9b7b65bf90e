/*
 * Wraps one System.Threading.Thread so that starting, interrupting, joining, aborting and reading
 * or setting its properties all go through a single object, with entry, exit and debug tracing
 * around each call. The constructors build the inner thread either on the virtual Run, which a
 * subclass overrides to supply the work, or on a ThreadStart delegate the caller passes in. Every
 * member reaches the inner thread under threadStateLock_, so swapping it through Instance cannot
 * interleave with another call. The Join overloads copy the reference under that lock and then
 * wait outside it.
 */
using System;
using System.Threading;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{

    // This is a thread object
    internal class WmqThread : IThreadRunnable
    {
        /// <summary>
        /// The wrapped thread. Every constructor sets it, and Instance can replace it, so members
        /// read it under the lock each time rather than caching it.
        /// </summary>
        private Thread threadField_;
        /// <summary>
        /// Serialises reads and swaps of threadField_, and keeps Start's state check and its
        /// polling from interleaving with other members.
        /// </summary>
        private readonly object threadStateLock_ = new object();
        // Constructor

        public WmqThread()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
            // Run is virtual, so this delegate dispatches to the most-derived override, and that
            // override is what executes on the new thread after Start.
            threadField_ = new Thread(Run);
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }


        // Constructor
        public WmqThread(String Name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor(Name)");
            threadField_ = new Thread(Run);
            // A freshly created thread has a null name, so the Name setter's once-only check lets
            // this first assignment through.
            this.Name = Name;
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor(Name)");
        }


        // Constructor
        public WmqThread(ThreadStart Start)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor(ThreadStart)");
            // Instances built this way run the caller's delegate, so an override of Run is never
            // invoked by the inner thread.
            threadField_ = new Thread(Start);
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor(ThreadStart)");
        }


        // Constructor
        public WmqThread(ThreadStart Start, String Name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor(ThreadStart, Name)");
            threadField_ = new Thread(Start);
            this.Name = Name;
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor(ThreadStart, Name)");
        }

        // Class methods

        // Method to be overridden.
        public virtual void Run()
        {
        }

        // Method to be overridden.
        public virtual void Start()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Start()");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Start() : Current ThreadState = " + threadField_.ThreadState);

                // ThreadState is a flags enum, so Unstarted is tested by mask. A second call finds
                // the flag cleared and only logs, instead of letting Thread.Start throw.
                if ((threadField_.ThreadState & ThreadState.Unstarted) != 0)
                {
                    // Since start can be issued only once it is not expected that
                    // the thread will complain due to being in an incorrect state.
                    threadField_.Start();

                    // Polls until the new thread leaves Unstarted, sleeping 100, 200, up to 1000
                    // ms, so at most 5500 ms in all. For example, if the thread leaves Unstarted
                    // at 250 ms, the sleeps are 100 then 200 and the loop ends with sleepCnt 2.
                    // The lock is held throughout, so other members of this object block
                    // meanwhile.
                    int sleepCnt = 0;
                    int maxCnt = 10;
                    int sleepInMills = 100;

                    while ((threadField_.ThreadState & ThreadState.Unstarted) != 0)
                    {
                        // Sleeping with growing intervals while the thread starts.
                        sleepCnt += 1;
                        Thread.Sleep(sleepCnt * sleepInMills);

                        // Gives up silently after the tenth sleep, and Start returns whether or
                        // not the thread has begun.
                        if (sleepCnt == maxCnt) break;
                    }

                    if (tc.DebugEnabled) Tr.Debug(tc, "Start() : Sleep count = " + sleepCnt);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Start() : Already issued Start() once before, ignoring current request.");
                }


                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Start() : New ThreadState = " + threadField_.ThreadState);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
        }

        // Method to be overridden.
        public virtual void Interrupt()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Interrupt()");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Interrupt() : Current ThreadState = " + threadField_.ThreadState);
                // Thread.Interrupt only takes effect when the target blocks in a wait, sleep or
                // join. If the thread is not blocked, the interrupt stays pending until it next
                // blocks.
                threadField_.Interrupt();
                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Interrupt() : New ThreadState = " + threadField_.ThreadState);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Interrupt()");
        }

        /// <summary>
        /// Exposes the raw thread. Setting it redirects every later member of this wrapper to the
        /// new thread, which is how Current attaches to the calling thread.
        /// </summary>
        public Thread Instance
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Instance.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "Instance.get()");
                // The exit trace is written before the lock is taken, so it does not mark when the
                // value is actually read.
                lock (threadStateLock_)
                {
                    return threadField_;
                }
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Instance.set()");
                lock (threadStateLock_)
                {
                    threadField_ = value;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "Instance.set()");
            }
        }

        public String Name
        {
            get
            {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Name.get() = " + threadField_.Name);
                    return threadField_.Name;
                }
            }

            set
            {
                lock (threadStateLock_)
                {
                    // The null check lets only the first name through and turns every later set
                    // into a logged no-op, since a thread's name can be set only once.
                    if (threadField_.Name == null)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "Name.set() new name = " + value);
                        threadField_.Name = value;
                    }
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "Name.set() Non-null name exists. Ignoring set request. New value requested = " + value);
                    }

                }
            }
        }

        public ThreadPriority Priority
        {
            get
            {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Priority.get() returns " + threadField_.Priority);
                    return threadField_.Priority;
                }
            }

            set
            {

                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Priority.set() new value " + value);
                    // The lock orders this with other wrapper calls, but the operating system may
                    // still adjust or ignore the priority.
                    threadField_.Priority = value;
                }
            }
        }

        public bool IsAlive
        {
            get
            {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "IsAlive.get() : Current ThreadState = " + threadField_.ThreadState);

                    if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "IsAlive.get() returns " + threadField_.IsAlive);
                    return threadField_.IsAlive;
                }
            }
        }

        public bool IsBackground
        {
            get
            {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "IsBackground.get() : Current ThreadState = " + threadField_.ThreadState);

                    if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "IsBackground.get() returns " + threadField_.IsBackground);
                    return threadField_.IsBackground;
                }
            }

            set
            {
                lock (threadStateLock_)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "IsBackground.set() new value = " + value);
                    threadField_.IsBackground = value;

                    if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "IsBackground.set() : New ThreadState = " + threadField_.ThreadState);
                }
            }
        }


        // Wait until the thread terminates.
        public void Join()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Join()");

            Thread thread;
            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Join() : Current ThreadState = " + threadField_.ThreadState);
                thread = threadField_;
            }
            // The lock is released before the wait, so other members of this object stay usable
            // until the thread ends.
            thread.Join();
            if (tc.DebugEnabled && thread != null) Tr.Debug(tc, "Join() : New ThreadState = " + thread.ThreadState);
            if (tc.EntryEnabled) Tr.Exit(tc, "Join()");
        }


        // Wait until the thread terminates.
        public void Join(long MiliSeconds)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Join(millis)");

            Thread thread;
            lock (threadStateLock_)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "Join(millis) : Millis = " + MiliSeconds);

                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Join(millis) : Current ThreadState = " + threadField_.ThreadState);
                thread = threadField_;
            }
            // TimeSpan ticks are 100 ns, so milliseconds times 10000 gives ticks; for example 250
            // ms becomes 2,500,000 ticks. Thread.Join's bool result is dropped, so the caller
            // cannot tell a timeout from termination.
            thread.Join(new TimeSpan(MiliSeconds * 10000));
            if (tc.DebugEnabled && thread != null) Tr.Debug(tc, "Join(millis) : New ThreadState = " + thread.ThreadState);
            if (tc.EntryEnabled) Tr.Exit(tc, "Join(millis)");
        }


        // Wait until the thread terminates.
        public void Join(long MiliSeconds, int NanoSeconds)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Join(millis, nanos)");

            Thread thread;
            lock (threadStateLock_)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "Join(millis, nanos) : Millis = " + MiliSeconds + ". Nanos = " + NanoSeconds);

                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Join(millis, nanos) : Current ThreadState = " + threadField_.ThreadState);
                thread = threadField_;
            }
            // Nanoseconds are converted to ticks by dividing by 100, so any remainder below 100 ns
            // is lost. For example, 250 ms and 1550 ns give 2,500,000 + 15 = 2,500,015 ticks.
            thread.Join(new TimeSpan((MiliSeconds * 10000) + (NanoSeconds / 100)));
            if (tc.DebugEnabled && thread != null) Tr.Debug(tc, "Join(millis, nanos) : New ThreadState = " + thread.ThreadState);
            if (tc.EntryEnabled) Tr.Exit(tc, "Join(millis, nanos)");
        }

        public void Abort()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Abort()");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Abort() : Current ThreadState = " + threadField_.ThreadState);
                // Holding the lock across Abort means no other wrapper call sees the thread
                // mid-abort from this side.
                threadField_.Abort();
                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Abort() : New ThreadState = " + threadField_.ThreadState);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Abort()");
        }

        public void Abort(Object stateInfo)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Abort(stateInfo)");

            lock (threadStateLock_)
            {
                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Abort(stateInfo) : Current ThreadState = " + threadField_.ThreadState);
                threadField_.Abort(stateInfo);
                if (tc.DebugEnabled && threadField_ != null) Tr.Debug(tc, "Abort(stateInfo) : New ThreadState = " + threadField_.ThreadState);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Abort(stateInfo)");
        }


        public override string ToString()
        {
            lock (threadStateLock_)
            {
                // Name and Priority take threadStateLock_ again. C# lock is reentrant for the
                // owning thread, so this nesting does not deadlock. A result looks like
                // "Thread[worker,Normal,]".
                return "Thread[" + Name + "," + Priority + ",]";
            }
        }

        public WmqThread Current()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Current()");
            // This does not use the instance it is called on. The new wrapper's constructor makes
            // an inner thread on Run that is replaced at once and never started. Because the
            // calling thread is not Unstarted, Start on the returned wrapper only logs.
            WmqThread jt = new WmqThread();
            jt.Instance = Thread.CurrentThread;
            if (tc.EntryEnabled) Tr.Exit(tc, "Current()");
            return jt;
        }

        /// <summary>
        /// Registered once per type. Its EntryEnabled and DebugEnabled flags gate every trace call,
        /// so string building is skipped when tracing is off.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqThread), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
    }
}
