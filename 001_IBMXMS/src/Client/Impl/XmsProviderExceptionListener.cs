using System.Collections;
using System;
using System.Threading;
using IBM.XMS.Client;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Queues connection exceptions and hands them one at a time to the application's
    /// ExceptionListener on a single worker thread. While exceptions remain queued, that thread
    /// keeps delivering them, and it exits once the queue stays empty.
    /// </summary>
    class XmsProviderExceptionListener : ProviderExceptionListener, System.IDisposable
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsProviderExceptionListener), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// These states are read and written under lock_. Only IDLE and DELIVERYINPROGRESS allow
        /// the listener to be replaced. PAUSING and PAUSED are entered only when a listener sets a
        /// new listener from inside its own callback.
        /// </summary>
        internal const Int32 STATE_IDLE = (Int32)0;
        internal const Int32 STATE_DELIVERYINPROGRESS = (Int32)1;
        internal const Int32 STATE_DELIVERYPAUSING = (Int32)2;
        internal const Int32 STATE_DELIVERYPAUSED = (Int32)3;

        private object listenerLock = new Object();

        private Int32 state_;

        /// <summary>
        /// Bit mask of exception categories to deliver. Bit 0 stands for the connection-broken
        /// category. The default of -1 accepts every category.
        /// </summary>
        private int asyncExceptionFlags_ = -1;
        /// <summary>
        /// Once this is true, every later exception is dropped without being queued, so at most one
        /// connection-broken exception is ever delivered.
        /// </summary>
        private Boolean connectionBrokenExReceived_;
        private Thread activeDeliveryThread_;
        private ExceptionListener eListener_;
        private ArrayList exceptions_;
        private Object lock_;
        //object used to signal the delivery thread
        private static readonly Object listenerThread = new Object();

        //dedicated delivery thread
        private XmsThread workerThread = null;


        /// <summary>
        /// Construct an exception listener object with a empty/unitialised listener
        /// Note that stop on consumer takes care to clean the AL and we also check for
        /// null AL before delivery
        /// </summary>
        /// <param name="asyncExceptionFlags">
        /// A bit mask in which each bit represents a category of XMSException 
        /// to be delivered to this listener
        /// </param>
        public XmsProviderExceptionListener(Int32 asyncExceptionFlags)
            : this(asyncExceptionFlags, null)
        {
        }

        /// <summary>
        /// Construct an exception listener object with a specified listener object
        /// </summary>
        /// <param name="asyncExceptionFlags">
        /// A bit mask in which each bit represents a category of XMSException 
        /// to be delivered to this listener
        /// </param>
        /// <param name="listener">
        /// The Application's ExceptionListener
        /// </param>
        public XmsProviderExceptionListener(Int32 asyncExceptionFlags, ExceptionListener listener)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsProviderExceptionListener_ctor(int,ExceptionListener)");

            asyncExceptionFlags_ = asyncExceptionFlags;
            eListener_ = listener;
            lock_ = new System.Object();
            // A synchronized list is used because Run checks Count outside lock_. Removals still
            // happen under lock_, so only the worker takes items off the list.
            exceptions_ = ArrayList.Synchronized(new ArrayList(10));

            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsProviderExceptionListener_ctor(int,ExceptionListener)");
        }
        /// <summary>
        /// Set the exception listener used by the provider to deliver an 
        /// exception on a connection
        /// <p>The application supplies an ExceptionListener object - the provider delivers
        /// XMSExceptions to this object  
        /// </p><par> When a Session supplies an ExceptionListener to a MessageConsumer then 
        /// the Session's ExceptionListener is also called if there is an exception
        /// problem that is not specific to a particular MessageConsumer..
        /// </par>
        /// <p> A connection wide ExceptionListener can be used in conjunction with 
        /// the MessageConsumer's ExceptionListener 
        /// </p>
        /// <p>The setting of an ExceptionListener with a null value is allowed and is 
        /// equivalent to clearing the ExceptionListener
        /// </p>
        /// </summary>
        /// <value>the ExceptionListener object</value>
        public virtual ExceptionListener ExceptionListener
        {
            get
            {
                return eListener_;
            }

            set
            {
                // Setting the same listener again returns before the lock is taken, so it neither
                // changes state nor restarts delivery.
                if (this.eListener_ == value)
                    return;
                lock (this.lock_)
                {
                    // if delivery is pausing or paused, then it is too late to set the
                    // exception listener object. The provider must continue to call the
                    // object it is currently using.
                    if ((this.state_ != STATE_IDLE) && (this.state_ != STATE_DELIVERYINPROGRESS)) return;

                    // when called on the active delivery thread, no other delivery can run
                    // during this callback, so delivery is marked as paused here before
                    // swapping the listener.
                    if ((this.state_ == STATE_DELIVERYINPROGRESS) && Object.ReferenceEquals(this.activeDeliveryThread_, Thread.CurrentThread))
                    {
                        this.state_ = STATE_DELIVERYPAUSED;
                        this.activeDeliveryThread_ = null;
                        try
                        {
                            if (this.state_ == STATE_DELIVERYPAUSING)
                                Monitor.Wait(this.lock_, 10000);
                        }
                        catch (ThreadInterruptedException ie)
                        {
                            if (tc.EntryEnabled) Tr.Exception(tc, ie);
                        }
                        // If the state is still PAUSING, the wait timed out or was interrupted
                        // without Run acknowledging it, so the state goes back to in-progress and
                        // the swap continues anyway.
                        if (this.state_ == STATE_DELIVERYPAUSING)
                        {
                            this.state_ = STATE_DELIVERYINPROGRESS;
                        }
                    }

                    this.eListener_ = value;

                    // start the exception delivery thread again if we have more
                    // exceptions to deliver.
                    if (this.state_ != STATE_DELIVERYINPROGRESS)
                    {
                        if (this.exceptions_.Count > 0)
                        {
                            RaiseEventForListenerThread();
                            this.state_ = STATE_DELIVERYINPROGRESS;
                        }
                        else
                        {
                            this.state_ = STATE_IDLE;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called from JMS providers internal implementation when an exception 
        /// has occurred on a connection. The behaviour of this method is defined 
        /// by the underlying JMS provider - the purpose is to give the application 
        /// a route to be informed asynchronously of any exceptions it does not 
        /// already know about on a connection (with the possible exception of 
        /// RuntimeExceptions)
        /// <p><code>onException()</code>  is the route of asynchronous Exception 
        /// delivery
        /// </p>
        /// </summary>
        /// <param name="exception">The exception reported</param>
        /// <param name="connectionBroken">
        /// A boolean determining if this is the exception that means that the connection 
        /// has broken - used when the user won't be reconnecting
        /// </param>
        public virtual void OnException(XMSException exception, Boolean connectionBroken)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "OnException(Exception, Boolean)");
            try
            {
                lock (lock_)
                {
                    // A null exception is traced and dropped. It is never queued.
                    if (null == exception)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception, Boolean)", new Object[] { exception });

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "OnException(Exception, Boolean)");

                        return;
                    }
                    //trace the exception when there is no listener to receive it
                    {
                        // With no listener set, the exception is only traced, but it is still
                        // queued further down. Run discards it when it finds the listener still
                        // null at delivery time.
                        if (eListener_ == null)
                        {

                            Hashtable exceptionArguments = new Hashtable();
                            exceptionArguments.Add("ExceptionListener", "<NULL>");
                            exceptionArguments.Add("Exception", exception);
                            XMSException ocpe1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                                                                            "XMSCC3034",
                                                                                            new Object[] { exceptionArguments },
                                                                                            exception, this);
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, ocpe1);
                        }
                    }
                    //no point in delivering/queueing if connection already broken
                    if (connectionBrokenExReceived_)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "Connection already broken - Exception ignored", exception });

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "OnException(Exception,Boolean)");

                        return;
                    }
                    //need to record if this is a "catch-all" exception.
                    if (connectionBroken)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "Connection broken exception received" });

                        connectionBrokenExReceived_ = true;
                    }
                    // All bits start set. For an ordinary exception bit 0 is cleared, giving
                    // ...11110. Example: with flags = 1 only connection-broken exceptions pass,
                    // because (~1 & 1) == 0.
                    int thisEx = -1;

                    // clear the connection-broken category bit
                    if (!connectionBroken)
                        thisEx ^= 1;

                    // If no bit of this category is enabled in asyncExceptionFlags_, the exception
                    // is traced and discarded without being queued.
                    if ((thisEx & asyncExceptionFlags_) == 0)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "Exception type not required for listener - ignored", exception });

                        Hashtable exceptionArguments = new Hashtable();
                        exceptionArguments.Add("XMSC_INSERT_EXCEPTION", exception);
                        XMSException ocpe1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                                                                        "OnException(Exception,Boolean)",
                                                                                        new object[] { "XMSCC3035", exceptionArguments }, exception, null);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ocpe1);
                        return;
                    }
                    //add exception to list to be delivered
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "XMSCC3036", exception });

                    exceptions_.Add(exception);

                    //kick off producer if not already delivering
                    if (state_ == STATE_IDLE)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "Starting new work item to deliver exception" });

                        state_ = STATE_DELIVERYINPROGRESS;
                        RaiseEventForListenerThread();
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "OnException(exception, connectionBroken)");
            }
            return;
        }

        /// <summary>
        /// Start the delivery thread, or wake it if it is already running
        /// </summary>
        private void RaiseEventForListenerThread()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "StartListenerThread()");

            try
            {
                // The static monitor makes checking and starting the worker one step, so two
                // callers cannot both create a thread. A live worker is woken with Pulse rather
                // than replaced.
                lock (listenerThread)
                {
                    if (workerThread == null || !workerThread.IsAlive)
                    {
                        ThreadStart thread = new ThreadStart(Run);
                        workerThread = new XmsThread(thread);
                        workerThread.Start();
                    }
                    else
                        Monitor.Pulse(listenerThread);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "StartListenerThread()");
            }
            return;
        }



        /// <summary>
        /// The producer for the asynchronous exception delivery thread
        /// Effectively, a thread owns us while we have more exceptions to
        /// deliver - we only give it up when queue is empty.
        /// </summary>
        public virtual void Run()
        {
            XMSException exception = null;
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Run()");

            try
            {
                for (; ; )
                {
                    // Answers a pause request made by the ExceptionListener setter. The state
                    // becomes PAUSED, the waiting setter is signalled, and the worker stops being
                    // the active delivery thread.
                    if (state_ == STATE_DELIVERYPAUSING)
                    {
                        state_ = STATE_DELIVERYPAUSED;
                        Monitor.Pulse(lock_);
                        activeDeliveryThread_ = null;
                    }
                    else if (exceptions_.Count == 0)
                    {
                        state_ = STATE_IDLE;
                        // Waits up to 1 s for a pulse. After the wait, the check below ends the
                        // thread if nothing has arrived in the meantime.
                        WaitForEvent();
                    }

                    lock (listenerThread)
                    {
                        if ((state_ == STATE_IDLE) && (exceptions_.Count == 0))
                        {
                            workerThread = null;
                            return;
                        }
                    }

                    //get the next exception to deliver
                    ExceptionListener listener;
                    lock (lock_)
                    {
                        object item = exceptions_[0];
                        exceptions_.RemoveAt(0);
                        if (item is XMSException)
                            exception = (XMSException)item;
                        // Records the worker as the active delivery thread so the setter can tell
                        // when it is being called from inside a callback.
                        if (activeDeliveryThread_ == null)
                            activeDeliveryThread_ = Thread.CurrentThread;
                    }
                    // The listener is read after the lock is released, so a concurrent swap takes
                    // effect from the next exception onwards.
                    listener = eListener_;
                    //ignore exceptions that come in for a null listener
                    if (listener != null)
                    {
                        try
                        {

                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Run()", new Object[] { "Delivered Exception to Listener", new Object[] { exception } });

                            //deliver to listener object
                            listener(exception);
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Run()", new Object[] { "Delivering Exception" });
                        }
                        catch (Exception hisey)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, hisey);
                            Hashtable inserts = new Hashtable();
                            inserts.Add("Exception", hisey);
                            inserts.Add("Message", "XMSCC1026");
                            FFDCFilter.WriteFFST("ExceptionListener_Run()", "XJ008001", this, new Object[] { inserts });
                        }
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Run()");
            }
        }

        /// <summary>
        /// Method causes an exception delivery thread to 'sleep' until either there are exceptions to 
        /// deliver or some time has elapsed.  This code should make one thread very interested in the 
        /// listenerThread lock using wait() with a timout, when signalled via pulse its awoken and
        /// delivers exceptions - mutual exclusion should prevent more than on signal to wait.  As a back
        /// up if a pulse is missed this method times out after 1 second and checks for any missed traffic 
        /// before going back to sleep.
        /// </summary>
        private void WaitForEvent()
        {
            lock (listenerThread)
            {
                // The 1000 ms timeout is a fallback for a missed Pulse. The worker rechecks the
                // queue at least once a second.
                Monitor.Wait(listenerThread, 1000);
            }
        }

        /// <summary>
        /// Method used to signal exception pushing thread to simply gracefully quit
        /// - no more exception delivery will then take place
        /// </summary>
        internal void KillExceptionThread()
        {
            lock (listenerThread)
            {
                // PulseAll wakes a waiting worker. If the queue is empty when it wakes, Run
                // returns.
                Monitor.PulseAll(listenerThread);
            }
        }

        void IDisposable.Dispose()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Dispose()");
            KillExceptionThread();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Dispose()");
        }
    }
}
