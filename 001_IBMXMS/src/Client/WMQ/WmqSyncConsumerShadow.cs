/*
 * Receives messages synchronously for a consumer built on WmqConsumerShadow. ReceiveInternal asks
 * ComputeGMO for get options and calls GetMsg, looping until a message arrives, the consumer stops
 * running, or an error ends the call. A second, token-matched no-wait Receive shares its rule for
 * telling the session, through OperationPerformed, about a GET done under syncpoint.
 * SetRunning(false) sends an spiNotify carrying reason 2107 on the connection, and ReceiveInternal
 * treats a failed get with reason 2107 as a cue to retry until its deadline. CloseInternal closes
 * the subscription handle before the destination handle.
 */
namespace IBM.XMS.Client.WMQ
{
    using System;
    using IBM.XMS;
    using MQC = IBM.XMS.MQC;
    using IBM.XMS.Client.WMQ.Common;
    using IBM.XMS.Provider;
    using IBM.XMS.Util;
    using IBM.WMQ;
    using IBM.WMQ.Nmqi;
    using System.Collections;

    /// <summary>
    /// Represents the consumer for a synchronous consumer
    /// </summary>
    internal class WmqSyncConsumerShadow : WmqConsumerShadow
    {
        /// <summary>
        /// Shared by every instance; all trace output below is guarded by its enabled flags.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(
            typeof(WmqSyncConsumerShadow),
            "WMQClient",
            "amqmxmsstd.NLS.CWSMQMessages");

        // Wait interval for message in async callbacks
        private const Int32 CHUNKTIME = 5000;
        /// <summary>
        /// Kept for the no-local check, which needs the connection id, and for OperationPerformed
        /// calls that record synchronous gets.
        /// </summary>
        private WmqSession session;

        /// <summary>
        /// Chains to the full constructor with a null subID, so the session field is set there;
        /// this body adds only tracing.
        /// </summary>
        public WmqSyncConsumerShadow(
            XmsPropertyContext xmsProps,
            WmqSession session,
            WmqDestination destination,
            String selector,
            Boolean nolocal,
            String subscriptionName)
            : this(xmsProps,
                   session,
                   destination,
                   selector,
                   nolocal,
                   subscriptionName,
                   null)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc,
                         "WmqSyncConsumerShadow_ctor()");


            // No additional work needed in Synch constructor

            if (tc.EntryEnabled)
                Tr.Exit(tc,
                         "WmqSyncConsumerShadow_ctor()");
        }



        /// <summary>
        /// Passes every argument, subID included, to the base consumer, then keeps the session for
        /// later receives.
        /// </summary>
        public WmqSyncConsumerShadow(
            XmsPropertyContext xmsProps,
            WmqSession session,
            WmqDestination destination,
            String selector,
            Boolean nolocal,
            String subscriptionName,
            byte[] subID)
            : base(xmsProps,
                   session,
                   destination,
                   selector,
                   nolocal,
                   subscriptionName,
                   subID)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc,
                         "WmqSyncConsumerShadow_ctor()");

            this.session = session;

            // No additional work needed in Synch constructor

            if (tc.EntryEnabled)
                Tr.Exit(tc,
                         "WmqSyncConsumerShadow_ctor()");
        }


        /// <summary>
        /// Only wraps base.Initialize() in trace calls.
        /// </summary>
        internal override void Initialize()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Initialize()");

            base.Initialize();



            if (tc.EntryEnabled)
                Tr.Exit(tc, "Initialize()");
        }

        /// <summary>
        /// timeOut is in milliseconds: -1 passes the range check, 0 means do not wait, and any
        /// other negative value throws an XMSException built as IllegalStateException. Returns a
        /// message, or null when none is available, when the deadline after reason 2107 has passed,
        /// or when the consumer stopped without one.
        /// </summary>
        internal override ProviderMessage ReceiveInternal(Int64 timeOut)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc,
                         "ReceiveInternal(long)",
                         timeOut);

            ProviderMessage newMessage = null;
            MQGetMessageOptions gmo = null;

            if (timeOut != -1L)
            {
                // check for invalid timeout values
                if (timeOut > Int64.MaxValue || timeOut < 0)
                    throw (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                                                 XMSWMQ_Messages.MQXMS_E_BAD_TIMEOUT,
                                                                 new object[] { timeOut },
                                                                 null,
                                                                 null);
            }

            // A zero timeout takes the no-wait branch on every pass, which hands ComputeGMO -1
            // rather than 0.
            bool nulltimeout = (timeOut == 0L);

            // timeout ticking down whilst no msg available
            Int64 remainingTimeout = 0;
            // Absolute deadline in milliseconds, reset on each pass until reason 2107 is first
            // seen and fixed after that.
            Int64 goalTimeout = 0;
            bool getInhibitEncountered = false;
            // Set once the deadline has already passed before the current get, so a further 2107
            // then ends the call with null.
            bool doneWaiting = false;


            do
            {
                /*
                 * NO WAIT
                 */
                if (nulltimeout)
                {
                    remainingTimeout = -1L;

                }
                else if (getInhibitEncountered)
                {
                    // Example: timeOut 5000 with the deadline at 1,005,000 ms; a pass at 1,003,000
                    // gets 2000 ms; at or past 1,005,000 the clamp gives 0, doneWaiting is set,
                    // and one last get is still tried.
                    remainingTimeout = Math.Max(goalTimeout - (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond), (Int64)0);
                    if (remainingTimeout == 0)
                    {
                        doneWaiting = true;
                    }
                }
                else
                {
                    // Before any 2107, each pass waits the whole timeOut again and moves the
                    // deadline to now plus timeOut.
                    remainingTimeout = Math.Max(timeOut, (Int64)0);

                    // goal time is in the future
                    goalTimeout = (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond) + timeOut;
                }


                try
                {

                    /* Get MQGetMessageOptions for this Receive attempt*/
                    gmo = ComputeGMO((int)remainingTimeout);


                    /*
                     * Did we succeed in getting a message?
                     */
                    if (nolocal == true)
                    {
                        // Repeats the get with the same options until a message's
                        // JMS_IBM_ConnectionID differs from this connection's id; matching
                        // messages are passed over by getting the next one. A null result also
                        // ends this loop, because the own id never equals null, and the outer loop
                        // then decides whether to retry.
                        bool messageReceived = false;
                        do
                        {
                            newMessage = GetMsg(gmo,
                            -1,
                            true);

                            // now check if the message in NoLocal.
                            // i.e. if the ConnectionID is the same as ours then we have produced this message 
                            String thisConnId = session.GetConnection().ConnectionId;
                            String msgConnId = null;

                            if (newMessage != null)
                            {
                                msgConnId = newMessage.GetStringProperty("JMS_IBM_ConnectionID");
                            }

                            if (!thisConnId.Equals(msgConnId))
                            {
                                messageReceived = true;
                            }
                            else
                            {
                                if (tc.EntryEnabled)
                                {
                                    Tr.Debug(tc, "WmqSyncConsumerShadow_ReceiveInternal, noLocal Message disgarded as ConnectionID matched our ConnectioID");
                                }
                            }
                        } while (!messageReceived);

                    }
                    else
                        newMessage = GetMsg(gmo,
                                            -1,
                                            true);

                }
                catch (XMSException ex)
                {
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, ex);

                    // reason and compCode are read as they stand after the failed get. A 2107 with
                    // a non-OK completion code does not end the call unless doneWaiting is set, so
                    // control reaches the loop condition and tries again while running.
                    if (reason == 2107 && compCode != MQC.MQCC_OK)
                    {
                        getInhibitEncountered = true;
                        if (doneWaiting == true)
                        {
                            if (tc.EntryEnabled)
                                Tr.Exit(tc,
                                "ReceiveInternal(long)");

                            return null;
                        }

                    }
                    else
                    if (reason == MQC.MQRC_NO_MSG_AVAILABLE)
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc,
                            "ReceiveInternal(long)",
                            timeOut);

                        // A browser shadow receives the no-message exception itself; a plain
                        // consumer sees a null result.
                        if (this is WmqSyncBrowserShadow)
                        {
                            throw;
                        }
                        return null;
                    }
                    else
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc,
                                   "ReceiveInternal(long)");

                        throw;
                    }
                }
            } while (newMessage == null && IsRunning());

            // It has been stopped so there is no point in returning a message.
            if ((!IsRunning()) && newMessage == null)
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc,
                            "ReceiveInternal(long)",
                            timeOut);
                return null;
            }

            // If the get was not outside syncpoint then record the operation for this session as it is synchronous
            if ((newMessage != null) &&
                ((gmo.Options & MQC.MQGMO_NO_SYNCPOINT) != MQC.MQGMO_NO_SYNCPOINT))
            {
                // With NO_SYNCPOINT nothing is recorded; with SYNCPOINT_IF_PERSISTENT a
                // non-persistent message is skipped, as only persistent ones were under syncpoint.
                // A persistent message, or any message when neither flag is set, is recorded.
                if ((newMessage.JMSDeliveryMode != DeliveryMode.NonPersistent) || ((gmo.Options & MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != MQC.MQGMO_SYNCPOINT_IF_PERSISTENT))
                    session.OperationPerformed(Operation.GET, true);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReceiveInternal(long)");

            return newMessage;
        }

        /// <summary>
        /// Setting a listener on this synchronous consumer stores nothing; the setter only writes
        /// trace lines, labelled _get.
        /// </summary>
        internal override ProviderMessageListener MessageListener
        {
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "MessageListener_get");

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "MessageListener_get");
            }
        }

        /// <summary>
        /// Fetches, without waiting, the message identified by a message token, passing msgLength
        /// to GetMsg, and returns whatever GetMsg returns.
        /// </summary>
        ProviderMessage Receive(byte[] token, Int32 msgLength)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Receive(byte[] , int)");

            ProviderMessage newMessage = null;
            MQGetMessageOptions gmo = ComputeGMO(0);

            // Now select the message with the correct token
            gmo.MatchOptions = MQC.MQMO_MATCH_MSG_TOKEN;
            gmo.MsgToken = token;
            // set the version to v3 so the gmo.MsgToken is respected
            gmo.Version = MQC.MQGMO_VERSION_3;

            // don't wait -  if it's not already there it will not be. we should have already waited for the remote response.
            int gmoOptions = gmo.Options;
            // remove wait option
            gmoOptions &= ~MQC.MQGMO_WAIT;
            // Example: options WAIT|SYNCPOINT become SYNCPOINT after the mask, so the get returns
            // at once.
            gmo.Options = gmoOptions;

            newMessage = GetMsg(gmo, msgLength, false);

            // If the get was not outside syncpoint then record the operation for this session as it is synchronous
            if ((newMessage != null) &&
                ((gmo.Options & MQC.MQGMO_NO_SYNCPOINT) != MQC.MQGMO_NO_SYNCPOINT))
            {
                // Same rule as in ReceiveInternal: a non-persistent message got under
                // SYNCPOINT_IF_PERSISTENT is not recorded.
                if ((newMessage.JMSDeliveryMode != DeliveryMode.NonPersistent) || ((gmo.Options & MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != MQC.MQGMO_SYNCPOINT_IF_PERSISTENT))
                    session.OperationPerformed(Operation.GET, true);

            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Receive(byte[] , int)");

            return newMessage;
        }



        // Close everything that has been opened.
        public override void CloseInternal()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CloseInternal()");



            // Close subscription
            if (destination.IsTopic)
            {
                // The subscription handle is closed first and its codes are passed to
                // CheckNmqiCallSuccess with the UNSUBSCRIBE_FAILED message, destination name and
                // probe id.
                mq.MQCLOSE(hconn,
                           phsub,
                           MQC.MQCO_NONE,
                           out compCode,
                           out reason);

                WmqMessageConsumer.CheckNmqiCallSuccess(XMSWMQ_Messages.UNSUBSCRIBE_FAILED,
                                                        destination.Name,
                                                        "XMSC_DESTINATION_NAME",
                                                        compCode,
                                                        reason,
                                                        env,
                                                        "XN004009",
                                                        helper.GetConnection(),
                                                        hconn);
            }

            // Close destination

            if (phobj.HOBJ.Handle != -1)
            {
                // The destination object is closed only when its handle is not -1.
                mq.MQCLOSE(hconn,
                           phobj,
                           MQC.MQCO_NONE,
                           out compCode,
                           out reason);


            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CloseInternal()");

        }

        /// <summary>
        /// The base running state is updated before any notify, which only happens when stopping.
        /// </summary>
        internal override void SetRunning(bool running)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetRunning(Boolean)");


            // Set running to true/false
            base.SetRunning(running);


            /*
             * If setting running to FALSE
             */
            if (!running)
            {
                // Version 1 notify details carrying reason 2107 for the helper's connection id.
                LpiNotifyDetails notifyDetails = env.NewLpiNotifyDetails();
                // The hc.connectionid identitifies all shared connections to the queue manager.
                byte[] cid = helper.Hconn.ConnectionId;

                notifyDetails.ConnectionId = cid;
                notifyDetails.Version = 1;
                notifyDetails.Reason = 2107;

                Hconn nmqiHconn = null;
                // For MQFAP or ManagedNmqiMQ the helper's own Hconn is used; for any other
                // implementation it comes from the helper's connection.
                if ((mq is MQFAP) || (mq is ManagedNmqiMQ))
                {
                    nmqiHconn = helper.Hconn;
                }
                else
                {
                    nmqiHconn = this.helper.GetConnection().GetHconn();
                }

                int notifyReason;
                int notifyCompCode;
                // Passed by reference, so spiNotify may change it; mq must be an NmqiSP here, or
                // the cast throws InvalidCastException.
                int notifyOptions = 1;
                ((NmqiSP)mq).spiNotify(nmqiHconn,
                             ref notifyOptions,
                             notifyDetails,
                             out notifyCompCode,
                             out notifyReason);


                // Nothing happens when the reason is 2107 or the completion code is OK; otherwise
                // an FFST is written if WmqReason calls the pair impossible, else the codes are
                // only traced. Nothing is thrown to the caller either way.
                if (notifyReason != 2107 && notifyCompCode != MQC.MQCC_OK)
                {
                    if (WmqReason.IsImpossibleReason(notifyCompCode, notifyReason))
                    {
                        // The FFST records the running flag, both notify codes and the consumer's
                        // hconn under probe XN00T001.
                        Hashtable properties = new Hashtable();
                        properties.Add("Running", running);
                        properties.Add("Reason",
                                       notifyReason);
                        properties.Add("Compcode",
                                       notifyCompCode);
                        properties.Add("hconn",
                                       hconn);
                        FFDCFilter.WriteFFST(
                            "WmqSyncConsumerShadow_SetRunning(Boolean)",
                            "XN00T001",
                            null,
                            new object[] { properties });
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "WmqSyncConsumerShadow_SetRunning(Boolean)");
                            Tr.Debug(tc, "Method: spiNotify");
                            Tr.Debug(tc, "CompCode: " +
                                         notifyCompCode);
                            Tr.Debug(tc, "Reason: " +
                                          notifyReason);
                        }
                    }
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc,
                      "SetRunning(Boolean)",
                      running);
        }
    }
}
