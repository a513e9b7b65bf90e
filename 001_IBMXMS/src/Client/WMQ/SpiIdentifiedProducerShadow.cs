/*
 * Producer shadow bound to one destination. Initialise opens the destination once with MQOPEN and
 * keeps the object handle, each SendInternal puts on that handle with MQPUT, and Close releases it
 * with MQCLOSE. Initialise must therefore run before the first send.
 */
using System;
using System.Threading;

using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;


using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
    class SpiIdentifiedProducerShadow : ProducerShadow
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageProducer),
                                                                "WMQClient",
                                                                "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Handle from the successful MQOPEN in Initialise; every MQPUT and the Close call use it.
        /// </summary>
        Hobj destinationHobj;

        public SpiIdentifiedProducerShadow(WmqDestination dest, NmqiEnvironment env, WmqSession session, NmqiMQ mq, Hconn hconn)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SpiIdentifiedProducerShadow_ctor(WmqDestination)");
            }

            // Marks the producer as fixed to dest, so Send rejects any other non-null destination.
            identified = true;
            destination = dest;
            environment = env;
            this.session = session;
            this.mq = mq;
            this.hconn = hconn;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "SpiIdentifiedProducerShadow_ctor(WmqDestination)");
            }
        }

        /// <summary>Close() closes the destination queue that has been opened.
        /// </summary>
        ///
        internal override void Close()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Close()");
            }

            int cmpCode = 0;
            int reason = 0;

            try
            {
                int closeOptions = 0;

                // first make an object descriptor pointing to the
                // destination queue.  Note that the address of the
                // object descriptor will be != the address of
                // the receiver mod desc

                Phobj objDesc = environment.NewPhobj();
                objDesc.HOBJ = destinationHobj;

                // The close counter is raised before HconnLock is taken and lowered in the finally
                // below, whatever MQCLOSE returns.
                session.IncrementCloseCounter();

                lock (session.HconnLock)
                {
                    // before closing the destination, make sure
                    // the async dispatch thread is not waiting on a
                    // get

                    session.SuspendAsyncService();

                    try
                    {

                        //Close the Destination...
                        mq.MQCLOSE(hconn, objDesc, closeOptions, out cmpCode, out reason);
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Close(), MQCLOSE() returned with rc =" + reason + ", cc = " + cmpCode, null);
                        }
                    }
                    finally
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Close()");
                        }
                        // decrement close counter and release
                        // the async dispatch thread
                        session.DecrementCloseCounter();
                        session.ResumeAsyncService();
                        try
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Close(), Notifying the hConnLock to make a waiting receive wake up using Monitor.Pulse(session.HconnLock)", null);
                            }
                            // Wakes a thread waiting on HconnLock; a SynchronizationLockException
                            // from Pulse is ignored so it cannot replace the close result.
                            System.Threading.Monitor.Pulse(session.HconnLock);
                        }
                        catch (SynchronizationLockException) { }

                    }
                }

                // Checked after the lock is released, so a failed close throws without holding
                // HconnLock, and the outer finally still drops sendMarshal.
                CheckNmqiCallSuccess(((destination.IsQueue) ? "XMSWMQ2000" : "XMSWMQ2003"), destination, "XN005002", cmpCode, reason);
            }
            finally
            {
                sendMarshal = null;
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Close()");
                }
            }
        } // close


        internal override void Initialise()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Initialise()");
            }

            // A fresh descriptor is built for each open, since UpdateMQOD needs one to exist.
            mqod = environment.NewMQOD();
            UpdateMQOD();

            int openOptions = MQC.MQOO_OUTPUT;

            // Read from the destination's failIfQuiesce property; only the value 1 adds
            // fail-if-quiescing to the open.
            if (destination.GetIntProperty("failIfQuiesce") == 1)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Open fail-if-quiesce = yes", null);
                }
                openOptions |= MQC.MQOO_FAIL_IF_QUIESCING;
            }
            else
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "initialise()", "Open fail-if-quiesce = no", null);
                }
                openOptions &= ~MQC.MQOO_FAIL_IF_QUIESCING;
            }

            // Context options are requested at open time so the put can set or pass message
            // context.
            int mcOptions = ComputeMessageContextOptions();
            openOptions |= mcOptions;

            Phobj objDesc = environment.NewPhobj();

            // The requested name is saved because MQOPEN can rewrite ObjectName in mqod.
            string mqodBefore = mqod.ObjectName;

            mq.MQOPEN(hconn, ref mqod, openOptions, objDesc, out cc, out rc);
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Initialise(), MQOPEN() returned with rc =" + rc + ", cc = " + cc, null);
            }

            CheckNmqiCallSuccess(((destination.IsQueue) ? "XMSWMQ2008" : "XMSWMQ2006"), destination, "XN005003", cc, rc);

            // If the queue manager returned a different object name, a model queue
            // was opened rather than the intended queue: close it and report an error.
            if ((mqodBefore != null) && !(mqodBefore.Equals(mqod.ObjectName)))
            {
                // Delete-purge removes the queue that was created, along with any messages, before
                // the error is thrown; the codes from this close are not checked.
                mq.MQCLOSE(hconn, objDesc, MQC.MQCO_DELETE_PURGE, out cc, out rc);
                XMSException e = ((XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ2022", new object[] { mqodBefore }));

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Initialise(), Tried to open the model queue. Throwing exception : ", e);
                }

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Initialise() via Exception");
                }

                throw e;
            }

            // Stored only after both checks pass, so a failed open never replaces the handle.
            destinationHobj = objDesc.HOBJ;

            WmqMessageProducer.EnsureNonNull("initialise", "Destination hobj after MQOPEN", destinationHobj);
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Initialise()", null);
            }

        } // initialise


        internal override void SendInternal(MQMessageDescriptor md, byte[] buffers, int msgLength)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SendInternal(md, buffers, msgLength)");
            }

            try
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SendInternal(), Invoking MQPUT() with msgLength = " + msgLength + ", buffers.Length = " + buffers.Length, null);
                }

                // Uses the put options that ComputePMO built in Send, which runs before this call.
                mq.MQPUT(hconn, destinationHobj, md, pmo, msgLength, buffers, ref cc, ref rc);
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SendInternal(), MQPUT() returned with rc =" + rc + ", cc = " + cc, null);
                }
                CheckNmqiCallSuccess("XMSWMQ2007", destination, "XN005004", cc, rc);
            }
            catch (NmqiException nex)
            {
                XMSException e = ((XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSWMQ2007", new object[] { destination.Name }));
                e.LinkedException = nex;

                throw e;
            }
            catch (MQException mqex)
            {
                XMSException e = ((XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSWMQ2007", new object[] { destination.Name }));
                e.LinkedException = mqex;

                throw e;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "SendInternal(md, buffers, msgLength)");
                }
            }
        }
    }
}
