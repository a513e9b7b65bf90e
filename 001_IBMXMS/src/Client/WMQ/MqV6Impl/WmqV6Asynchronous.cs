/*
 * Runs a background delivery thread for a session that polls the session's registered message
 * consumers and calls their asynchronous receive. WmqAsynchronous owns the thread and its loop,
 * which is guarded by a locked state value. AsyncMessageConsumers keeps the consumer list, a scan
 * cursor and a marker for the consumer the thread is using at the moment, so that removal from
 * another thread can wait for that consumer to be released. The loop only runs while State is
 * Started, so State must be set to Started before the thread executes Run. Shutdown,
 * ControlAsyncServices and receive failures stop or pause the loop through two volatile flags, the
 * state value and a monitor on suspendLock_. A failed receive removes that consumer, stops the
 * loop and passes the exception to the connection's exception listener.
 */
using IBM.WMQ;
using IBM.XMS.Util;
using System;
using System.Diagnostics;
using System.Threading;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// Delivery worker whose Run loop does all consumer access through consumers_, which
    /// coordinates that use with removals made from other threads.
    /// </summary>
    internal sealed class WmqAsynchronous : IThreadRunnable
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqAsynchronous), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        private readonly AsyncMessageConsumers consumers_;
        private readonly WmqV6Connection connection_;
        private readonly WmqV6Session session_;
        /// <summary>
        /// Interval in milliseconds, used for the blocking receive timeout, the idle sleep and the
        /// session-start wait; three times this value is the consumer removal wait.
        /// </summary>
        private readonly int pollingInterval_;
        /// <summary>
        /// Upper bound on back-to-back zero-wait receives from one consumer during a single
        /// multi-consumer pass.
        /// </summary>
        private readonly int msgBatchSize_;
        private WmqThread asyncThread_;

        /// <summary>
        /// Starts as Stopped, so Run exits at once unless State is set to Started first.
        /// </summary>
        private WmqAsyncState state_ = WmqAsyncState.Stopped;

        private readonly Object stateLock_ = new Object();
        private readonly Object endLock_ = new Object();
        private readonly Object suspendLock_ = new Object();

        /// <summary>
        /// Shared by all instances so each thread gets a distinct name: AsyncDelivery0,
        /// AsyncDelivery1 and so on.
        /// </summary>
        private static int tId = 0;

        /// <summary>
        /// Written by other threads and read by the delivery loop, hence volatile; the loop keeps
        /// going while at least one of the two flags is false, so only Shutdown, which sets both,
        /// ends it through the flags.
        /// </summary>
        private volatile bool stopAsyncThread_;
        /// <summary>
        /// Set by ControlAsyncServices to ask the loop to pulse suspendLock_ on its next idle pass;
        /// on its own this flag does not stop the loop.
        /// </summary>
        private volatile bool suspendAsyncThread_;



        /// <summary>
        /// Thread that ran the constructor.
        /// </summary>
        private Thread ParentThread_;

        internal WmqAsynchronous(WmqV6Session s)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

            this.session_ = s;
            this.connection_ = s.Connection;
            this.msgBatchSize_ = connection_.AsyncConsumerMessageBatchSize;
            this.pollingInterval_ = connection_.AsyncConsumerPollingInterval;
            // Removal waits up to three polling intervals for the delivery thread to release a
            // consumer, which is longer than one blocking receive or sleep of pollingInterval_;
            // for example, 5000 ms gives 15000 ms.
            this.consumers_ = new AsyncMessageConsumers(pollingInterval_ * 3);

            ParentThread_ = Thread.CurrentThread;

            String threadName = "AsyncDelivery" + tId;
            tId += 1;

            asyncThread_ = WmqV6XMSUtil.CreateThread(this, threadName, true);

            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        /// <summary>
        /// Reads and writes happen under stateLock_; values outside the enum are silently ignored,
        /// and every accepted write wakes threads waiting on stateLock_.
        /// </summary>
        internal WmqAsyncState State
        {
            get { lock (stateLock_) { return this.state_; } }
            set
            {
                lock (stateLock_)
                {
                    if (Enum.IsDefined(typeof(WmqAsyncState), value))
                    {
                        this.state_ = value;
                        Monitor.PulseAll(stateLock_);
                    }
                }
            }
        }

        /// <summary>
        /// Shutdown and CallingFromOnMessage compare the current thread with this thread's
        /// Instance, so replacing it changes which thread they treat as the delivery thread.
        /// </summary>
        internal WmqThread AsyncThread
        {
            get { return asyncThread_; }

            set
            {
                asyncThread_ = value;
            }
        }

        internal void AddAsyncConsumer(WmqV6MessageConsumer consumer)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AddAsyncConsumer()");
            consumers_.Add(consumer);
            if (tc.EntryEnabled) Tr.Exit(tc, "AddAsyncConsumer()");
        }

        internal void RemoveAsyncConsumer(WmqV6MessageConsumer consumer)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveAsyncConsumer()");
            consumers_.Remove(consumer);
            if (tc.EntryEnabled) Tr.Exit(tc, "RemoveAsyncConsumer()");
        }

        /// <summary>
        /// On the delivery thread itself, Stopped is set directly; on any other thread both flags
        /// are set. Either way the loop ends at its next condition check. This method does not wait
        /// for the thread to finish.
        /// </summary>
        internal void Shutdown()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Shutdown()");

            if (System.Threading.Thread.CurrentThread.Equals(asyncThread_.Instance))
            {
                if (tc.DebugEnabled) Tr.Entry(tc, "Shutdown() : Being called by our own thread.");
                State = WmqAsyncState.Stopped;
            }
            else
            {
                suspendAsyncThread_ = true;
                stopAsyncThread_ = true;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Shutdown()");
        }

        /// <summary>
        /// Called from Run's outer finally; it sets Stopped before pulsing suspendLock_, so a
        /// ControlAsyncServices caller woken here, or one arriving later, sees that the thread has
        /// finished.
        /// </summary>
        private void End()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "End()");

            State = WmqAsyncState.Stopped;

            lock (suspendLock_)
            {
                Monitor.PulseAll(suspendLock_);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "End()");
        }

        internal bool HasConsumers()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HasConsumers()");

            bool rc = consumers_.Count() > 0;

            if (tc.DebugEnabled) Tr.Debug(tc, "HasConsumers() : return = " + rc);

            if (tc.EntryEnabled) Tr.Exit(tc, "HasConsumers()");

            return rc;
        }

        /// <summary>
        /// Returns true only when the caller is the delivery thread, so callers can detect that
        /// they are running inside the receive loop.
        /// </summary>
        internal bool CallingFromOnMessage()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CallingFromOnMessage()");

            Thread callingThread = Thread.CurrentThread;
            bool calledFromOnMessage = false;
            if (this.asyncThread_.Instance.Equals(callingThread)) calledFromOnMessage = true;

            if (tc.DebugEnabled) Tr.Debug(tc,
                    "CallingFromOnMessage() : returning = " + calledFromOnMessage);

            if (tc.EntryEnabled) Tr.Exit(tc, "CallingFromOnMessage()");

            return calledFromOnMessage;
        }




        //-----------------------------------------------------------------------
        // Method: Run
        //
        public void Run()
        {
            // Each iteration makes a zero-wait batch pass when there are two or more consumers. If
            // nothing arrived, it then either waits for a stopped session, sleeps, or blocks on
            // the first consumer for up to pollingInterval_. With zero or one consumer the batch
            // pass is skipped, so every iteration goes straight to the idle path and a single
            // consumer is read only through the blocking receive.
            if (tc.EntryEnabled) Tr.Entry(tc, "Run()");

            bool nothingReceived = true;
            WmqV6MessageConsumer myConsumer = null;
            WmqV6MessageConsumer blockOnConsumer = null;

            try
            {
                // Ends when State leaves Started or when both flags are set; the suspend flag
                // alone, from ControlAsyncServices, keeps it running.
                while (State == WmqAsyncState.Started && (!stopAsyncThread_ || !suspendAsyncThread_))
                {
                    try
                    {
                        // Reset on every iteration; a non-null blockOnConsumer after the pass
                        // means something was received and the idle path is skipped.
                        nothingReceived = true;
                        blockOnConsumer = null;

                        /*
                         * The machinations get a little complicated here.
                         *
                         * If there is more than one consumer, this is the idea...
                         *  - We loop and receive asynchronously across all consumers
                         *    for msgBatchSize messages
                         *
                         *  - If we get no messages on a pass across all the consumers
                         *    or if the number of messages received on a consumer equals
                         *    msgBatchSize, we set up a synchronous receive on one of
                         *    the consumers.
                        */
                        if (consumers_.Count() > 1)
                        {
                            // Reset is true only for the first LockNext, so each pass starts at
                            // index 0 and visits every consumer once; LockNext returns null after
                            // the last one, which ends the pass.
                            bool reset = true;
                            while (State == WmqAsyncState.Started)
                            {
                                myConsumer = consumers_.LockNext(reset);
                                if (null == myConsumer)
                                    break;

                                // Each call uses a wait of 0, and a false return moves the scan to
                                // the next consumer. Example: with a batch size of 10, a consumer
                                // that keeps returning true gets at most 10 receives in this pass,
                                // and the rest wait for later passes.
                                for (Int32 i = 0; i < msgBatchSize_ && State == WmqAsyncState.Started; i++)
                                {
                                    if (!myConsumer.ReceiveAsync(0))
                                        break;

                                    nothingReceived = false;
                                    // Records the last consumer that delivered; because it is
                                    // non-null, this iteration skips the idle path.
                                    blockOnConsumer = myConsumer;
                                }
                                reset = false;
                            }
                        }
                    }
                    catch (IllegalStateException e)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, e);
                            Tr.Debug(tc, "Run() : MQException received in Asynchronous Consumer, closing");
                        }

                        // Any failure in the pass stops the whole loop, not just this consumer.
                        // The consumer is unlocked before removal so that Remove, which runs on
                        // this same thread, does not wait on itself for the lock interval.
                        // myConsumer may be null, and Remove ignores null.
                        State = WmqAsyncState.Stopped;
                        consumers_.UnlockCurrent();
                        RemoveAsyncConsumer(myConsumer);
                        myConsumer = null;

                        // Reported only while the connection is open, with false as the second
                        // argument.
                        if (!connection_.IsClosed && connection_.ExceptionListener != null)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                            }

                            connection_.DeliverException(e, false);
                        }
                    }
                    catch (MQException e)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, e);
                            Tr.Debug(tc, "Run() : MQException received in Asynchronous Consumer, removing consumer");
                        }

                        State = WmqAsyncState.Stopped;
                        consumers_.UnlockCurrent();
                        RemoveAsyncConsumer(myConsumer);
                        myConsumer = null;

                        // Now issue the exception if needed
                        if (!connection_.IsClosed && connection_.ExceptionListener != null)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                            }

                            connection_.DeliverException(e, false);
                        }
                    }
                    catch (Exception e)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, e);
                            Tr.Debug(tc, "Run() : Exception received in Asynchronous Consumer, removing consumer");
                        }

                        State = WmqAsyncState.Stopped;
                        consumers_.UnlockCurrent();
                        RemoveAsyncConsumer(myConsumer);
                        myConsumer = null;

                        // Now issue the exception if needed
                        if (connection_.ExceptionListener != null)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");

                            // Unlike the two catches above, this one reports even when the
                            // connection is closed, and passes IsClosed through.
                            connection_.DeliverException(e, connection_.IsClosed);
                        }
                    }
                    finally
                    {
                        // After a normal pass, LockNext has already released the last consumer and
                        // myConsumer is null. If the pass stopped early because State changed,
                        // myConsumer is still locked and is released here. When nothing was
                        // received, the current lock is released unconditionally.
                        if (blockOnConsumer == null)
                        {
                            consumers_.UnlockCurrent();
                        }
                        else
                        {
                            if (myConsumer != null)
                            {
                                consumers_.UnlockCurrent();
                                blockOnConsumer = null;
                            }
                        }

                        myConsumer = null;
                    }

                    if (tc.DebugEnabled) Tr.Debug(tc, "Run() : leaving the consumer polling loop, nothingReceived = " + nothingReceived);

                    // Idle path, taken only when the pass delivered nothing and the loop is still
                    // Started.
                    if (State == WmqAsyncState.Started & nothingReceived)
                    {
                        //if suspendAsyncThread_ is true then someone wants to suspend this thread. 
                        //we have to notify that we are suspended otherwise the call to suspend will hang.
                        if (suspendAsyncThread_)
                        {
                            // Wakes a ControlAsyncServices caller; an idle pass is the point at
                            // which the suspend request is acknowledged.
                            lock (suspendLock_)
                            {
                                Monitor.PulseAll(suspendLock_);
                            }
                        }

                        // A closed session ends the loop immediately.
                        if (session_.State == WmqSessionState.Closed)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Session has been closed, changing state to WmqAsyncState.Stopped");
                            State = WmqAsyncState.Stopped;
                            break; // Loop Ctrl
                        }
                        else if (session_.State == WmqSessionState.Stopped)
                        {
                            try
                            {
                                // Waits up to one polling interval for the session to restart,
                                // then re-checks the loop condition instead of receiving; any
                                // failure here stops the loop.
                                session_.WaitForSessionToStart(pollingInterval_);
                                continue;
                            }
                            catch (IllegalStateException)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Run() : Session has been closed behind us and thus the IllegalStateException. Changing state to WmqAsyncState.Stopped");
                                }

                                State = WmqAsyncState.Stopped;
                                continue;
                            }
                            catch (Exception e)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Run() : WaitForSessionToStart threw exception");
                                    Tr.Exception(tc, e);
                                }

                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Run() : WaitForSessionToStart threw exception, changing state to WmqAsyncState.Stopped");
                                }

                                State = WmqAsyncState.Stopped;
                                continue;
                            }
                        }

                        if (blockOnConsumer == null)
                        {
                            try
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Setting blockOnConsumer.");
                                // A reset scan means the blocking receive always goes to the
                                // consumer at index 0; this also covers the single-consumer case,
                                // where no batch pass ran.
                                blockOnConsumer = consumers_.LockNext(true);

                                if (blockOnConsumer == null)
                                {
                                    if (tc.DebugEnabled) Tr.Debug(tc, "Run() : No consumers registered. Not setting blockOnConsumer.");
                                }
                            }
                            catch (Exception e)
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Exception caught assigning blockOnConsumer");
                                if (tc.DebugEnabled) Tr.Exception(tc, e);
                            }
                        }

                        // With no consumer, or when the session's TimeSpace is set, the thread
                        // sleeps instead of receiving; a consumer taken by LockNext above stays
                        // marked until the next UnlockCurrent.
                        if (blockOnConsumer == null || session_.TimeSpace)
                        {
                            try
                            {
                                // TimeSpan ticks are 100 ns, so 10000 ticks make 1 ms; a
                                // pollingInterval_ of 5000 gives 50,000,000 ticks, or 5 seconds.
                                Thread.Sleep(new TimeSpan(10000L * pollingInterval_)); // Sleep for the polling interval in milliseconds
                            }
                            catch (Exception)
                            {
                                // ignore this exception
                            }
                        }
                        else
                        {
                            try
                            {
                                // A single receive with a wait of pollingInterval_ keeps the
                                // thread from spinning when every queue is empty.
                                blockOnConsumer.ReceiveAsync(pollingInterval_);
                            }
                            catch (IllegalStateException e)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Exception(tc, e);
                                    Tr.Debug(tc, "Run() : MQException received in Asynchronous Consumer, closing");
                                }

                                // Failures here follow the same rules as in the batch pass: stop,
                                // release, remove, then report.
                                State = WmqAsyncState.Stopped;
                                consumers_.UnlockCurrent();
                                RemoveAsyncConsumer(blockOnConsumer);
                                blockOnConsumer = null;

                                if (!connection_.IsClosed && connection_.ExceptionListener != null)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                                    }

                                    connection_.DeliverException(e, false);
                                }
                            }
                            catch (MQException e)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Exception(tc, e);
                                    Tr.Debug(tc, "Run() : MQException received in Asynchronous Consumer, removing blockOnConsumer");
                                }

                                State = WmqAsyncState.Stopped;
                                consumers_.UnlockCurrent();
                                RemoveAsyncConsumer(blockOnConsumer);
                                blockOnConsumer = null;

                                // Now issue the exception
                                if (!connection_.IsClosed && connection_.ExceptionListener != null)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                                    }

                                    connection_.DeliverException(e, false);
                                }
                            }
                            catch (Exception e)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Exception(tc, e);
                                    Tr.Debug(tc, "Run() : Exception received in Asynchronous Consumer, removing blockOnConsumer");
                                }

                                State = WmqAsyncState.Stopped;
                                consumers_.UnlockCurrent();
                                RemoveAsyncConsumer(blockOnConsumer);
                                blockOnConsumer = null;

                                // Now issue the exception if needed
                                if (connection_.ExceptionListener != null)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                                    }

                                    connection_.DeliverException(e, connection_.IsClosed);
                                }
                            }
                            finally
                            {
                                // Releases the consumer so a Remove waiting on it can proceed; if
                                // a catch already released it, calling this again only clears the
                                // marker and pulses.
                                consumers_.UnlockCurrent();
                                blockOnConsumer = null;
                            }

                        }
                    }

                } // End while
            }
            catch (Exception e)
            {
                // The exception is traced and rethrown; the finally still releases the consumer
                // and ends.
                if (tc.DebugEnabled) Tr.Exception(tc, e);

                throw;
            }
            finally
            {
                // Whether Run ended normally or through an exception, this releases any consumer
                // still marked, and End then sets Stopped and wakes any ControlAsyncServices
                // caller.
                consumers_.UnlockCurrent();
                End();

                if (tc.EntryEnabled) Tr.Exit(tc, "Run()");
            }
        }


        //-----------------------------------------------------------------------
        // Method: ControlAsyncServices
        //
        // A method used to control the execution of the async thread, intended
        // for use by other threads
        internal void ControlAsyncServices()
        {
            // Trace Entry
            if (tc.EntryEnabled) Tr.Entry(tc, "ControlAsyncServices()");

            // Blocks the caller until the delivery thread reaches an idle pass and pulses
            // suspendLock_, or ends through End; it returns at once if State is already Stopped.
            // The flag is set before the lock is taken so the loop can see it on its next idle
            // pass. An interrupt while waiting simply returns.
            suspendAsyncThread_ = true;

            try
            {
                lock (suspendLock_)
                {
                    if (State != WmqAsyncState.Stopped)
                    {
                        Monitor.Wait(suspendLock_);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                return;
            }
            finally
            {
                // Trace Exit
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "ControlAsyncServices()");
                }
            }

            return;
        }
    }



    /// <summary>
    /// Ordered consumer list with a scan cursor and a marker for the one consumer in use by the
    /// delivery thread; every member works under stateLock_, so the list and cursor can be changed
    /// from other threads.
    /// </summary>
    internal class AsyncMessageConsumers
    {
        private static readonly TraceComponent tc =
            Tr.Register(typeof(AsyncMessageConsumers), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Non-null while the delivery thread holds a consumer; Remove waits while this matches the
        /// consumer being removed.
        /// </summary>
        private WmqV6MessageConsumer lockedConsumer_ = null;
        private System.Collections.ArrayList consumers_ = new System.Collections.ArrayList();
        /// <summary>
        /// -1 means before the first element; LockNext pre-increments it.
        /// </summary>
        private Int32 idx_ = -1;
        private Object stateLock_ = new Object();
        /// <summary>
        /// The default is replaced by the constructor value, in milliseconds.
        /// </summary>
        private Int32 lockMaxWaitInterval_ = 10000;

        public AsyncMessageConsumers(Int32 waitInterval)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor(int)");
            lockMaxWaitInterval_ = waitInterval;
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor(int)");
        }

        // Get the next consumer to process
        public WmqV6MessageConsumer LockNext(Boolean reset)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "LockNext(bool)");

            WmqV6MessageConsumer rc = null;

            lock (stateLock_)
            {
                // Releasing the previous consumer first keeps at most one consumer marked, and it
                // wakes any Remove waiting for that consumer.
                UnlockCurrent();

                // With a reset the scan starts from index 0 again; with three
                // consumers, reset gives 0, then 1, then 2, then null once the end is passed.
                if (reset)
                    idx_ = -1;

                // Returns null without moving the cursor once the last index is reached or the
                // list is empty; for example, with two consumers and idx_ at 1, the check 1 < 1
                // fails.
                if (idx_ < (consumers_.Count - 1))
                    rc = lockedConsumer_ = (WmqV6MessageConsumer)consumers_[++idx_];
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "LockNext(bool)");

            return rc;
        }

        // Unlock that consumer
        public void UnlockCurrent()
        {
            // Clears the marker whatever it holds and pulses, so a waiting Remove re-checks;
            // calling it with nothing locked only pulses.
            if (tc.EntryEnabled) Tr.Entry(tc, "UnlockCurrent()");

            lock (stateLock_)
            {
                lockedConsumer_ = null;
                Monitor.PulseAll(stateLock_);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "UnlockCurrent()");
        }

        public void Add(WmqV6MessageConsumer consumer)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Add(WmqV6MessageConsumer)");

            if (consumer != null)
            {
                lock (stateLock_)
                {
                    // Null and already-present consumers are ignored, so the list holds each
                    // consumer once; ArrayList IndexOf compares with Equals.
                    if (consumers_.IndexOf(consumer) == -1)
                        consumers_.Add(consumer);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Add(WmqV6MessageConsumer)");
        }

        public void Remove(WmqV6MessageConsumer consumer)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Remove(WmqV6MessageConsumer)");

            if (consumer != null)
            {
                lock (stateLock_)
                {
                    // Monitor.Wait releases stateLock_ while waiting, which lets UnlockCurrent on
                    // the delivery thread run and pulse; it gives up after lockMaxWaitInterval_
                    // ms.
                    if (lockedConsumer_ == consumer)
                        Monitor.Wait(stateLock_, lockMaxWaitInterval_);

                    // After a timeout the marker is cleared anyway, so removal always completes;
                    // removing a consumer that is not in the list changes nothing else.
                    if (lockedConsumer_ == consumer)
                        lockedConsumer_ = null;

                    consumers_.Remove(consumer);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Remove(WmqV6MessageConsumer)");
        }

        public Int32 Count()
        {
            Int32 rc = 0;

            if (tc.EntryEnabled) Tr.Entry(tc, "Count()");

            lock (stateLock_)
            {
                // Read under the lock so the count matches a consistent state of the list.
                rc = consumers_.Count;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Count()");

            return rc;
        }
    }
}
