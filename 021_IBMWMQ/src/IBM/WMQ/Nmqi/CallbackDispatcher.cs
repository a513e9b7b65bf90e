/*
 * Keeps consumers keyed by object handle, plus one event handler, which Callback and Deregister
 * change under a shared lock. Control starts a background thread whose Run loop picks the next
 * unsuspended consumer in turn. Deliver then does a waiting get and passes the message or failure
 * to the consumer outside the lock. The lock also serves as a monitor: registration, start, resume
 * and stop pulse it to wake the idle loop. A broken connection stops the loop and is reported
 * once, on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QueueManager.Client;

namespace IBM.WMQ.Nmqi
{
    /// <summary>
    /// The MQCB/MQCTL consumers of one connection, served on the client: once started, a thread gets
    /// for each registered consumer in turn and calls it back with the message. The event handler is
    /// called when the connection breaks.
    /// </summary>
    internal class CallbackDispatcher
    {
        /// <summary>
        /// One consumer's entry: Md and Gmo are templates copied for each get, and Suspended pauses
        /// only this consumer.
        /// </summary>
        private sealed class Registration
        {
            public int Hobj;
            public MQCBD Cbd;
            public MQMessageDescriptor Md;
            public MQGetMessageOptions Gmo;
            public bool Suspended;
        }

        private readonly ManagedHconn hconn;
        private readonly object sync = new object();
        private readonly List<Registration> consumers = new List<Registration>();
        private MQCBD eventHandler;
        private Thread thread;
        /// <summary>
        /// The dispatcher loop reads this without the lock; Stop and ConnectionBroken clear it to
        /// end the loop.
        /// </summary>
        private volatile bool running;
        private volatile bool suspended;
        /// <summary>
        /// This flag is never reset, so this dispatcher reports a broken connection at most once.
        /// </summary>
        private bool brokenReported;

        internal CallbackDispatcher(ManagedHconn hconn)
        {
            this.hconn = hconn;
        }

        /// <summary>
        /// Operation is a bit set tested in the order register, deregister, then suspend/resume, so
        /// a value holding both register and deregister bits registers. Failures return before the
        /// pulse, while successes and unknown operations reach it.
        /// </summary>
        internal void Callback(int operation, MQCBD cbd, int hobj, MQMessageDescriptor md, MQGetMessageOptions gmo, out int compCode, out int reason)
        {
            compCode = MQC.MQCC_OK;
            reason = MQC.MQRC_NONE;
            lock (sync)
            {
                bool isEvent = cbd != null && cbd.CallbackType == MQC.MQCBT_EVENT_HANDLER;
                Registration reg = consumers.Find(c => c.Hobj == hobj);
                if ((operation & MQC.MQOP_REGISTER) != 0)
                {
                    if (cbd == null || cbd.mqConsumer == null)
                    {
                        compCode = MQC.MQCC_FAILED;
                        reason = MQC.MQRC_CBD_ERROR;
                        return;
                    }
                    // Only one event handler is kept; registering another replaces it, and no
                    // object handle is needed.
                    if (isEvent)
                    {
                        eventHandler = cbd;
                        return;
                    }
                    if (hobj == MQC.MQHO_NONE || hobj == MQC.MQHO_UNUSABLE_HOBJ)
                    {
                        compCode = MQC.MQCC_FAILED;
                        reason = MQC.MQRC_HOBJ_ERROR;
                        return;
                    }
                    // Registering a handle again updates its entry in place and resumes it.
                    if (reg == null)
                    {
                        reg = new Registration { Hobj = hobj };
                        consumers.Add(reg);
                    }
                    reg.Cbd = cbd;
                    // A missing descriptor or missing options become defaults, so Deliver can copy
                    // from them without null checks.
                    reg.Md = md ?? new MQMessageDescriptor();
                    reg.Gmo = gmo ?? new MQGetMessageOptions();
                    reg.Suspended = false;
                }
                else if ((operation & MQC.MQOP_DEREGISTER) != 0)
                {
                    if (isEvent) eventHandler = null;
                    else if (reg != null) consumers.Remove(reg);
                }
                else if ((operation & (MQC.MQOP_SUSPEND | MQC.MQOP_RESUME)) != 0)
                {
                    if (reg == null)
                    {
                        compCode = MQC.MQCC_FAILED;
                        reason = MQC.MQRC_HOBJ_ERROR;
                        return;
                    }
                    // If both bits are set, suspend wins.
                    reg.Suspended = (operation & MQC.MQOP_SUSPEND) != 0;
                }
                else
                {
                    compCode = MQC.MQCC_FAILED;
                    reason = MQC.MQRC_OPERATION_ERROR;
                }
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>Drops the consumer of a handle that is being closed.</summary>
        internal void Deregister(int hobj)
        {
            lock (sync)
            {
                consumers.RemoveAll(c => c.Hobj == hobj);
            }
        }

        internal void Control(int operation, out int compCode, out int reason)
        {
            compCode = MQC.MQCC_OK;
            reason = MQC.MQRC_NONE;
            switch (operation)
            {
                case MQC.MQOP_START:
                case MQC.MQOP_START_WAIT:
                    lock (sync)
                    {
                        // Starting also clears a connection-wide suspend; a start while the thread
                        // already runs only wakes it.
                        suspended = false;
                        if (!running)
                        {
                            running = true;
                            thread = new Thread(Run) { IsBackground = true, Name = "MQ callback dispatcher" };
                            thread.Start();
                        }
                        Monitor.PulseAll(sync);
                    }
                    // MQOP_START_WAIT blocks the caller until dispatch ends through Stop or a
                    // broken connection. The thread check keeps a consumer calling this from its
                    // callback from joining itself.
                    if (operation == MQC.MQOP_START_WAIT && Thread.CurrentThread != thread) thread.Join();
                    break;
                case MQC.MQOP_STOP:
                    Stop();
                    break;
                case MQC.MQOP_SUSPEND:
                    // This is set without a pulse, so the loop sees it on its next pass, after any
                    // get already waiting.
                    suspended = true;
                    break;
                case MQC.MQOP_RESUME:
                    lock (sync)
                    {
                        suspended = false;
                        Monitor.PulseAll(sync);
                    }
                    break;
                default:
                    compCode = MQC.MQCC_FAILED;
                    reason = MQC.MQRC_OPERATION_ERROR;
                    break;
            }
        }

        /// <summary>Stops the dispatcher; waits for its thread unless called back on it.</summary>
        internal void Stop()
        {
            Thread t;
            lock (sync)
            {
                running = false;
                t = thread;
                thread = null;
                Monitor.PulseAll(sync);
            }
            // A consumer calling Stop from its callback runs on the dispatcher thread and cannot
            // join itself. Any other caller waits for the get and callback in progress.
            if (t != null && t != Thread.CurrentThread) t.Join();
        }

        private void Run()
        {
            Phconn phconn = hconn.Phconn ?? new Phconn { HConn = hconn };
            int next = 0;
            while (running)
            {
                Registration reg = null;
                int count;
                lock (sync)
                {
                    // The active list is rebuilt on each pass, so registrations take effect at
                    // once. With none active, the loop waits up to 200 ms or until pulsed, then
                    // rechecks running.
                    List<Registration> active = suspended ? new List<Registration>() : consumers.FindAll(c => !c.Suspended);
                    count = active.Count;
                    if (count == 0)
                    {
                        Monitor.Wait(sync, 200);
                        continue;
                    }
                    // Round-robin over the current list: with 3 active consumers, next runs
                    // 0,1,2,3 and gives indices 0,1,2,0.
                    reg = active[next++ % count];
                }
                // A lone consumer may wait 200 ms on its queue; with several, each waits 20 ms so
                // an empty queue holds up the others only briefly.
                Deliver(phconn, reg, count == 1 ? 200 : 20);
            }
        }

        private void Deliver(Phconn phconn, Registration reg, int wait)
        {
            // Waiting is forced and truncation acceptance removed, so an oversized message is
            // reported as MQRC_TRUNCATED_MSG_FAILED instead of being cut.
            MQGetMessageOptions gmo = new MQGetMessageOptions
            {
                Version = reg.Gmo.Version,
                Options = (reg.Gmo.Options | MQC.MQGMO_WAIT) & ~MQC.MQGMO_ACCEPT_TRUNCATED_MSG,
                WaitInterval = wait,
                MatchOptions = reg.Gmo.MatchOptions
            };
            // The match fields are cloned because the get fills the descriptor, which would
            // otherwise overwrite the registered values used by later gets.
            MQMessageDescriptor md = new MQMessageDescriptor
            {
                MsgId = (byte[])reg.Md.MsgId.Clone(),
                CorrelId = (byte[])reg.Md.CorrelId.Clone(),
                GroupID = (byte[])reg.Md.GroupID.Clone()
            };
            // Without a consumer limit, the first get allows 64 KiB. A 100000-byte message then
            // fails with dataLength 100000 and is fetched again at that size. With a limit set,
            // the truncation failure reaches the consumer as an event.
            int maxLength = reg.Cbd.MaxMsgLength > 0 ? reg.Cbd.MaxMsgLength : 64 * 1024;
            WireMessage msg;
            int dataLength;
            WireResult r = ManagedNmqiMQ.Get(hconn, reg.Hobj, md, gmo, maxLength, out msg, out dataLength);
            if (r.Reason == MQC.MQRC_TRUNCATED_MSG_FAILED && reg.Cbd.MaxMsgLength <= 0)
            {
                r = ManagedNmqiMQ.Get(hconn, reg.Hobj, md, gmo, dataLength, out msg, out dataLength);
            }
            // Nothing yet, or a spiNotify meant for the connection's synchronous gets: try again later.
            if (r.Reason == MQC.MQRC_NO_MSG_AVAILABLE || (msg == null && r.Reason == hconn.NotifyReason)) return;
            MQCBC cbc = new MQCBC { Hobj = new HobjAdapter(reg.Hobj), CompCode = r.CompCode, Reason = r.Reason, CallbackArea = reg.Cbd.CallbackArea };
            byte[] buffer = null;
            if (msg != null)
            {
                ManagedNmqiMQ.FromWire(msg, md);
                buffer = msg.Body ?? new byte[0];
                bool browse = (gmo.Options & (MQC.MQGMO_BROWSE_FIRST | MQC.MQGMO_BROWSE_NEXT | MQC.MQGMO_BROWSE_MSG_UNDER_CURSOR)) != 0;
                cbc.CallType = browse ? MQC.MQCBCT_MSG_NOT_REMOVED : MQC.MQCBCT_MSG_REMOVED;
                cbc.DataLength = dataLength;
                cbc.BufferLength = buffer.Length;
            }
            else
            {
                // A failure of this consumer's get: told to it as an event, and the consumer is suspended.
                cbc.CallType = MQC.MQCBCT_EVENT_CALL;
                lock (sync)
                {
                    if (!consumers.Contains(reg)) return;     // deregistered (its handle closed) meanwhile
                    reg.Suspended = true;
                }
                // A broken connection goes to ConnectionBroken instead, which tells the handler
                // and every consumer.
                if (r.Reason == MQC.MQRC_CONNECTION_BROKEN || !hconn.Wire.IsConnected)
                {
                    ConnectionBroken(MQC.MQRC_CONNECTION_BROKEN);
                    return;
                }
            }
            // The consumer runs without the lock held, so other threads can register or control
            // the dispatcher meanwhile.
            Call(reg.Cbd, phconn, md, gmo, buffer, cbc);
        }

        private static void Call(MQCBD cbd, Phconn phconn, MQMessageDescriptor md, MQGetMessageOptions gmo, byte[] buffer, MQCBC cbc)
        {
            try
            {
                cbd.mqConsumer.Consumer(phconn, md, gmo, buffer, cbc);
            }
            catch (Exception)
            {
                // A consumer's own failure does not stop the others.
            }
        }

        /// <summary>The connection dropped: the event handler and every consumer hear it once, then dispatch stops.</summary>
        internal void ConnectionBroken(int reason)
        {
            MQCBD handler;
            List<Registration> all;
            lock (sync)
            {
                if (brokenReported) return;
                brokenReported = true;
                handler = eventHandler;
                all = new List<Registration>(consumers);
                running = false;
                Monitor.PulseAll(sync);
            }
            Phconn phconn = hconn.Phconn ?? new Phconn { HConn = hconn };
            // Notifications run on a pool thread so the caller returns and the stopped loop can
            // exit. The handler hears first, then each consumer in the snapshot taken under the
            // lock.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (handler != null)
                {
                    Call(handler, phconn, new MQMessageDescriptor(), new MQGetMessageOptions(), null,
                         new MQCBC { CallType = MQC.MQCBCT_EVENT_CALL, CompCode = MQC.MQCC_FAILED, Reason = reason, CallbackArea = handler.CallbackArea });
                }
                foreach (Registration reg in all)
                {
                    Call(reg.Cbd, phconn, new MQMessageDescriptor(), new MQGetMessageOptions(), null,
                         new MQCBC { CallType = MQC.MQCBCT_EVENT_CALL, CompCode = MQC.MQCC_FAILED, Reason = reason, Hobj = new HobjAdapter(reg.Hobj) });
                }
            });
        }
    }
}
