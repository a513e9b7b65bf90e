/*
 * Receives messages for one consumer from an MQ queue or topic subscription through the NMQI
 * layer, while subclasses supply the close, receive and listener behaviour. The constructor copies
 * connection state from the owning helper. Initialize then opens the queue, sharing open handles
 * through the helper's cache, or subscribes to the topic, and stores the resulting object handle
 * in hobj. ComputeGMO, ResetMQMD and SetReceiveCCSID prepare the descriptors that GetMsg passes to
 * MQGET; GetMsg grows its buffer on truncation, retries failed conversions, sends backed-out or
 * unparseable messages to poison handling and marshals the rest into provider messages. Close and
 * GetMsg coordinate through the helper's HconnLock and close counter, so a get waits while any
 * close is in progress.
 */
using System;
using System.Text;
using System.Threading;
using System.Diagnostics;


using IBM.XMS;
using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Provider;
using IBM.WMQ.Nmqi;
using System.Collections;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Wmq Consumer shadow base class containing the implementation.
    /// 
    /// </summary>
    public abstract class WmqConsumerShadow
    {
        // int used to hold the CCSID to use to perform conversion
        int receiveCCSID;
        /// <summary>
        /// Used when receive conversion is not requested; SetReceiveCCSID casts it to int and pairs
        /// it with a zero GMO convert option.
        /// </summary>
        private const long defaultCCSID = 1208; // UTF-8
        private const long MIN_VALID_CCSID = -1;
        private const long MAX_VALID_CCSID = 9223372036854775807L;

        // Boolean value used to keep track if the shadow is in a running state or not
        private bool running = true;

        // Default the GMO convert option to non convert. SetReceiveCCSID updates it
        // when receive conversion is requested
        protected int gmoConvertOption = 0;

        /// <summary>
        /// Close calls this while holding HconnLock. For queues it is called only when
        /// RemoveQueueFromCache reports that the handle should really be closed; for topics it is
        /// called every time.
        /// </summary>
        public abstract void CloseInternal();
        /// <summary>
        /// Receive delegates to this and passes the timeout through unchanged, so timeout handling
        /// belongs to the subclass.
        /// </summary>
        internal abstract ProviderMessage ReceiveInternal(long timeOut);
        internal abstract ProviderMessageListener MessageListener { set; }

        /// <summary>
        /// Close the shadow 
        /// </summary>
        internal void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
            try
            {
                String nlsKey = null;
                // The close counter is raised before anything else, so any GetMsg that takes
                // HconnLock afterwards spins in its wait loop until the counter drops. The
                // helper's and connection's async services are suspended here and resumed below in
                // reverse order, both when the notify check fails and in the finally block.
                helper.IncrementCloseCounter();
                helper.SuspendAsyncService();
                helper.GetConnection().SuspendAsyncService();
                // The notify details carry this connection's ID, version 1 and reason 2107, and
                // are handed to spiNotify below.
                LpiNotifyDetails notifyDets = env.NewLpiND();
                byte[] connectionId = helper.Hconn.ConnectionId;
                notifyDets.ConnectionId = connectionId;
                notifyDets.Version = 1;
                notifyDets.Reason = 2107;
                Hconn hconnToUse = null;
                // With MQFAP or the managed NMQI implementation, the helper's own Hconn is the one
                // notified. Any other NmqiMQ gets the Hconn of the helper's connection object.
                if (mq is IBM.WMQ.MQFAP || mq is IBM.WMQ.Nmqi.ManagedNmqiMQ)
                {
                    hconnToUse = helper.Hconn;
                }
                else
                {
                    hconnToUse = helper.GetConnection().GetHconn();
                }
                // tmpCompCode is only an input to spiNotify. The call's actual result comes back
                // in the shared compCode and reason fields.
                int tmpCompCode = MQC.MQCC_WARNING;
                ((NmqiSP)mq).spiNotify(hconnToUse, ref tmpCompCode, notifyDets, out compCode, out reason);

                if (destination.IsTopic)
                {
                    nlsKey = "XMSWMQ2003";
                }
                else
                {
                    nlsKey = "XMSWMQ2000";
                }

                // If spiNotify returns reason 2107, no check is made. Any other reason goes
                // through CheckNmqiCallSuccess. If that throws, the counter and async services are
                // restored before the exception is rethrown, so the consumer does not stay
                // suspended.
                if (reason != 2107)
                {
                    try
                    {
                        WmqMessageConsumer.CheckNmqiCallSuccess(nlsKey,
                            destination.Name, "XMSC_DESTINATION_NAME", compCode, reason,
                            env, "XN00P001", helper.GetConnection(), hconn);
                    }
                    catch (XMSException)
                    {
                        helper.DecrementCloseCounter();
                        helper.GetConnection().ResumeAsyncService();
                        helper.ResumeAsyncService();
                        throw;
                    }
                }

                // Holds the first XMSException raised while closing or resuming. It is thrown only
                // after the lock is released and the counter, async services and subscription
                // record have been handled.
                XMSException closeException = null;
                lock (helper.HconnLock)
                {
                    try
                    {
                        // These are reset so that the check after the lock sees success, unless
                        // CloseInternal changes them or the queue branch below keeps them.
                        compCode = MQC.MQCC_OK;
                        reason = MQC.MQRC_NONE;
                        if (destination.IsQueue)
                        {
                            // Queue handles are shared through the helper's cache, so the handle
                            // is closed only when RemoveQueueFromCache returns true. Otherwise
                            // this consumer's close counts as a success without touching the
                            // handle.
                            if (helper.RemoveQueueFromCache(phobj))
                            {
                                CloseInternal();
                            }
                            else
                            {
                                reason = MQC.MQRC_NONE;
                                compCode = MQC.MQCC_OK;
                            }
                        }
                        else
                        {
                            // Topic subscriptions do not go through the queue cache, so they are
                            // closed directly.
                            CloseInternal();
                        }
                    }
                    catch (XMSException xe)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xe);
                        closeException = xe;
                    }
                    finally
                    {
                        try
                        {
                            helper.DecrementCloseCounter();
                            helper.GetConnection().ResumeAsyncService();
                            helper.ResumeAsyncService();
                        }
                        catch (XMSException xe)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, xe);
                            // A failure while resuming is recorded only if closing itself did not
                            // fail, so the earlier error is the one thrown.
                            if (closeException == null)
                                closeException = xe;
                        }
                        try
                        {
                            // Wakes GetMsg threads that are waiting on HconnLock in their
                            // close-counter loop, so they re-check the counter now rather than
                            // after their 1 ms timeout. A SynchronizationLockException here is
                            // ignored.
                            Monitor.PulseAll(helper.HconnLock);
                        }
                        catch (SynchronizationLockException)
                        {
                        }
                        // The helper's record of a named subscription is removed whether or not
                        // the close succeeded.
                        if (subscriptionName != null)
                        {
                            helper.RemoveSubscription(subscriptionName);
                        }
                    }
                }

                if (destination.IsTopic)
                {
                    nlsKey = "XMSWMQ2003";
                }
                else
                {
                    nlsKey = "XMSWMQ2000";
                }
                // Reports any failure left in compCode and reason after the lock. It runs before
                // closeException is thrown, so if this check throws, its exception takes
                // precedence over a stored one.
                WmqMessageConsumer.CheckNmqiCallSuccess(nlsKey,
                    destination.Name, "XMSC_DESTINATION_NAME", compCode, reason,
                    env, "XN00400A", helper.GetConnection(), hconn);

                if (closeException != null)
                {
                    throw closeException;
                }

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
            }
        }


        /// <summary>
        /// hconn, mq and env come from the helper, or from a previous shadow. hobj is set from
        /// phobj.HOBJ at the end of Initialize; GetMsg reads from it, and it is the key for the
        /// poison handler cache.
        /// </summary>
        protected Hconn hconn;
        internal Hobj hobj;
        protected NmqiMQ mq;
        /// <summary>
        /// phobj holds the opened queue, or the managed queue of a subscription. phsub holds the
        /// subscription handle and is set only on the subscribe and resume paths.
        /// </summary>
        protected Phobj phobj;
        protected Phobj phsub;

        /// <summary>
        /// receiveMarshal is created lazily by GetMsg on the first message. helper supplies the
        /// connection, cache, lock and close counter shared by all shadows of one owner.
        /// </summary>
        protected WmqReceiveMarshal receiveMarshal;
        protected WmqConsumerOwner helper;

        /// <summary>
        /// mqmd is created once in Initialize and reset before each get. mqgmo is built on the
        /// first ComputeGMO call and reused after that.
        /// </summary>
        protected MQMessageDescriptor mqmd;
        protected MQGetMessageOptions mqgmo;


        protected WmqDestination destination;
        protected NmqiEnvironment env;
        /// <summary>
        /// Shared outputs of the last NMQI call. Close, Initialize and GetMsg all write them, so
        /// they only describe the call that ran just before they are read.
        /// </summary>
        protected int compCode;
        protected int reason;

        /// <summary>
        /// For topics the selector becomes the subscription selection string. For queues it goes
        /// into the MQOD and is part of the queue cache key.
        /// </summary>
        protected string selector;
        protected string subscriptionName;
        protected bool transacted;

        protected AcknowledgeMode ackMode;
        protected bool nolocal;
        protected XmsPropertyContext xmsProps;

        /// <summary>
        /// poison is the handler for the current hobj, set by InitialisePoison. spisd is the
        /// subscription descriptor from subscribe or resume, and GetSubscriptionQueue reads it.
        /// </summary>
        protected WmqPoison poison;
        protected LpiSD spisd;

        #region implementation

        /// <summary>
        /// Get the running flag used for closing the subscription
        /// </summary>
        /// <returns></returns>
        internal bool IsRunning()
        {

            // The flag starts true and is copied across when a shadow takes over from a previous
            // one.
            return running;
        }

        /// <summary>
        /// Set the state of the running field
        /// </summary>
        internal virtual void SetRunning(bool running)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsRunning()");
            // The flag is a plain field and is written without locking.
            this.running = running;
            if (tc.EntryEnabled) Tr.Exit(tc, "IsRunning()");
        }

        /// <summary>
        /// Construct the shadow
        /// </summary>
        /// <param name="xmsProps"></param>
        /// <param name="helper"></param>
        /// <param name="destination"></param>
        /// <param name="selector"></param>
        /// <param name="nolocal"></param>
        /// <param name="subscriptionName"></param>
        /// <param name="subID"></param>
        public WmqConsumerShadow(XmsPropertyContext xmsProps,
                WmqConsumerOwner helper, WmqDestination destination,
                string selector, bool nolocal,
                string subscriptionName, byte[] subID)
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "WmqConsumerShadow_ctor()");
            // initialise local fields from helper
            this.helper = helper;
            // Only references are stored here; no queue is opened and no subscription is made
            // until Initialize runs.
            this.destination = destination;
            this.selector = selector;
            this.subscriptionName = subscriptionName;

            // Connection state is copied from the helper at construction.
            // Initialize(previousShadow) may overwrite these copies with the previous shadow's
            // values.
            env = helper.NmqiEnvironment;
            hconn = helper.Hconn;
            mq = helper.NmqiMQ;
            transacted = helper.Transacted;
            ackMode = helper.AcknowledgeMode;
            this.xmsProps = xmsProps;
            this.nolocal = nolocal;
            // A non-null subID makes Initialize's queue path try to resume an existing
            // subscription by ID before it falls back to a plain open.
            this.subID = subID;
            if (tc.EntryEnabled) Tr.Exit(tc, "WmqConsumerShadow_ctor()");
        }

        /// <summary>
        /// Compute the LPI subscription descriptor
        /// </summary>
        /// <returns></returns>
        public LpiSD ComputeLpiSD()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ComputeLpiSD()");
            LpiSD descriptor = env.NewSpiSD();
            // The descriptor's DestOpenOptions reuse the queue open options, so the destination's
            // fail-if-quiesce and read-ahead settings also apply here.
            int openOptions = ComputeQueueOpenOptions();
            descriptor.DestOpenOptions = openOptions;

            LpiSDSubProps subProps = new LpiSDSubProps();
            // Asks for publication properties to be delivered as message properties.
            subProps.PSPropertyStyle = MQC.MQPSPROP_MSGPROP;
            descriptor.LpiSubProps = subProps.StructLpiSDSubProps;

            // Base options are 0x40000000. When XMSC_WMQ_CLONE_SUPPORT is exactly 1, 0x10 is
            // added, giving 0x40000010; any other value leaves the base unchanged.
            int options = 0x40000000;
            if (xmsProps.GetIntProperty("XMSC_WMQ_CLONE_SUPPORT") == 1)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "CLONE ENABLED");
                options |= 0x10;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "ComputeLpiSD()");
            descriptor.Options = options;
            return descriptor;
        }

        /// <summary>
        /// compute the GetMessageOptions to use to receive a message
        /// </summary>
        /// <param name="waitTime"></param>
        /// <returns></returns>
        internal virtual MQGetMessageOptions ComputeGMO(int waitTime)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ComputeGMO(int)", waitTime);
            // If we already have a GMO we reuse it and only update the wait interval
            if (mqgmo == null)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "Creating a new MQGMO");

                // Options are computed only on the first call and stored in mqgmo. Later changes
                // to transacted, ack mode, the sync-all property or gmoConvertOption do not reach
                // a GMO that is already cached.
                mqgmo = env.NewMQGMO();

                int options = 0;

                bool useSyncGet = xmsProps.GetBooleanProperty("XMSC_WMQ_SYNCPOINT_ALL_GETS");

                // Examples: a transacted session or client acknowledge gets MQGMO_SYNCPOINT. A
                // non-transacted auto-ack queue consumer or durable subscriber gets
                // SYNCPOINT_IF_PERSISTENT. A non-durable topic consumer gets NO_SYNCPOINT.
                if (transacted || useSyncGet || ackMode == AcknowledgeMode.ClientAcknowledge)
                {
                    options |= MQC.MQGMO_SYNCPOINT;
                }
                else if (subscriptionName != null || destination.IsQueue)
                {
                    options |= MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
                }
                else
                {
                    options |= MQC.MQGMO_NO_SYNCPOINT;
                }

                // fail-if-quiesce is taken from the destination
                try
                {
                    // Only a destination value of exactly 1 adds fail-if-quiescing; any other
                    // value takes the else branch.
                    if (destination.failIfQuiesce_ == 1)
                    {
                        // Debug Trace
                        if (tc.DebugEnabled) Tr.Debug(tc, "Get fail-if-quiesce = yes");
                        options |= (MQC.MQGMO_FAIL_IF_QUIESCING);
                    }
                    else
                    {
                        // Debug Trace
                        if (tc.DebugEnabled) Tr.Debug(tc, "Get fail-if-quiesce = no");
                        options &= ~(MQC.MQGMO_FAIL_IF_QUIESCING);
                    }
                }
                catch (XMSException xmse)
                {
                    if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                    if (tc.EntryEnabled) Tr.Exit(tc, "ComputeGMO via Exception");
                    throw;
                }

                // MQGMO_WAIT is set on every new GMO, and WaitInterval below decides how long
                // MQGET blocks.
                options |= MQC.MQGMO_WAIT;

                // Command level 700 and above
                if ((null != hconn) && (hconn.CmdLevel >= 700))
                {
                    options |= MQC.MQGMO_PROPERTIES_FORCE_MQRFH2;
                }

                // Adds MQGMO_CONVERT when SetReceiveCCSID, called from Initialize before any get,
                // selected receive conversion.
                options |= gmoConvertOption;

                mqgmo.Options = options;
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "Using cached MQGMO");
            }

            // The wait interval is updated on every call, including when the cached GMO is reused.
            mqgmo.WaitInterval = waitTime;
            if (tc.EntryEnabled) Tr.Exit(tc, "ComputeGMO(int)", waitTime);
            return mqgmo;
        }


        /// <summary>
        /// Compute the SPI open options wrapping the given queue open options
        /// </summary>
        /// <param name="queueOpenOptions"></param>
        /// <returns></returns>
        internal virtual SpiOpenOptions ComputeSpiOpenOptions(int queueOpenOptions)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ComputeSpiOpenOptions(int)");
            if (tc.DebugEnabled) Tr.Debug(tc, "Queue Open Options = " + queueOpenOptions.ToString());

            int lpiOptions = 0;
            SpiOpenOptions spiOpenOptions = env.NewSpiOpenOptions();
            // The LPI options are 0x1 | 0x2 = 0x3 whatever queue options are passed in. The queue
            // options themselves are copied unchanged into Options.
            lpiOptions |= 0x1;
            lpiOptions |= 0x2;
            spiOpenOptions.Options = queueOpenOptions;
            spiOpenOptions.LpiOpts = lpiOptions;

            if (tc.EntryEnabled) Tr.Exit(tc, "ComputeSpiOpenOptions(int)");
            return spiOpenOptions;
        }


        /// <summary>
        /// Compute the open options to use to open a queue
        /// </summary>
        /// <returns></returns>
        internal virtual int ComputeQueueOpenOptions()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ComputeQueueOpenOptions()");
            // Every queue open asks for input with the queue's default sharing and for inquire
            // access. Fail-if-quiescing and read-ahead are added from the destination.
            int openOptions = MQBase.MQOO_INPUT_AS_Q_DEF |
                      MQBase.MQOO_INQUIRE;

            // determine fail if quiesce
            if (IsFiq())
            {
                openOptions |= MQBase.MQOO_FAIL_IF_QUIESCING;
            }

            try
            {
                // Values 1 and 0 map to explicit read-ahead and no-read-ahead options. Any other
                // value sets neither, so the queue definition decides.
                int queueReadAheadAllowed = destination.readAheadAllowed_;

                // If readAheadAllowed not set, then let the queue sort it out
                if (queueReadAheadAllowed == 1)
                {
                    // Debug Trace
                    if (tc.DebugEnabled) Tr.Debug(tc, "Open read-ahead-allowed = enabled", null);

                    openOptions |= MQBase.MQOO_READ_AHEAD;
                }
                else if (queueReadAheadAllowed == 0)
                {
                    // Debug Trace
                    if (tc.DebugEnabled) Tr.Debug(tc, "Open read-ahead-allowed = disabled", null);

                    openOptions |= MQBase.MQOO_NO_READ_AHEAD;
                }
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                // The exception is traced and rethrown unchanged. The finally block still writes
                // the exit trace.
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ComputeQueueOpenOptions()");
            }

            return openOptions;
        }


        /// <summary>
        /// Compute the subscription options required to subscribe to a topic
        /// </summary>
        /// <returns></returns>
        internal int ComputeSubscriptionOptions()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ComputeSubscriptionOptions()");
            // Every subscription is created as a managed subscription, so the queue manager
            // supplies the queue that publications arrive on.
            int subscriptionOptions = MQConstants.MQSO_CREATE |
                    MQConstants.MQSO_MANAGED;

            // determine fail if quiesce
            if (IsFiq())
            {
                subscriptionOptions |=
                      MQConstants.MQSO_FAIL_IF_QUIESCING;
            }
            else
            {
                subscriptionOptions &=
                    ~(MQConstants.MQSO_FAIL_IF_QUIESCING);
            }

            // Do we have a subscription name
            if (subscriptionName != null)
            {
                // A named subscription is made durable, can be resumed by any user ID and may be
                // altered. A null name leaves all three off, so the subscription is non-durable.
                subscriptionOptions |= (MQConstants.MQSO_ANY_USERID |
                        MQConstants.MQSO_DURABLE |
                        MQConstants.MQSO_ALTER);
            }

            // A destination value of 0 is treated as unset and the connection factory's
            // wildcardFormat is used instead. Example: destination 0 and factory 1 gives
            // MQSO_WILDCARD_CHAR; both 0 gives MQSO_WILDCARD_TOPIC; any other result adds neither.
            int wildcardOpt = destination.wildCardFormat_;
            if (wildcardOpt == 0)
            {
                //This destination property has not yet been
                // set.    So look at ConnectionFactory property.
                wildcardOpt = xmsProps.GetIntProperty("wildcardFormat");
            }

            if (wildcardOpt == 0)
            {
                subscriptionOptions |= MQConstants.MQSO_WILDCARD_TOPIC;
            }
            else if (wildcardOpt == 1)
            {
                subscriptionOptions |= MQConstants.MQSO_WILDCARD_CHAR;
            }


            // Queue read ahead
            int readAhead = destination.readAheadAllowed_;
            // The read-ahead mapping is the same as in ComputeQueueOpenOptions: 1 enables it, 0
            // disables it, and anything else leaves it to the queue.
            if (readAhead == 1)
            {
                subscriptionOptions |= MQConstants.MQSO_READ_AHEAD;
            }
            else if (readAhead == 0)
            {
                subscriptionOptions |= MQConstants.MQSO_NO_READ_AHEAD;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ComputeSubscriptionOptions()");
            return subscriptionOptions;
        }



        /// <summary>
        /// Initialize the shadow by subscribing to the topic or opening the queue
        /// </summary>
        internal virtual void Initialize()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Initialize()");

            // This will create a MQMD and set its version

            mqmd = env.NewMQMD();
            // A version 2 MQMD is requested for every get through this shadow.
            mqmd.Version = MQConstants.MQMD_VERSION_2;

            // Sets receiveCCSID and gmoConvertOption before any GMO is built, so the first
            // ComputeGMO call picks up the convert option.
            SetReceiveCCSID();
            mqmd.CodedCharacterSetId = receiveCCSID;


            try
            {

                int openOptions;
                if (destination.IsTopic)
                {
                    // On the topic path, openOptions holds MQSO subscription options, not MQOO
                    // queue options.
                    openOptions = ComputeSubscriptionOptions();

                    phobj = env.NewPhobj();
                    phsub = env.NewPhobj();
                    MQSubscriptionDescriptor subDescriptor = env.NewMQSD();

                    // Fill in the spisd
                    spisd = ComputeLpiSD();

                    // The resolved topic string gets a 10240-byte buffer. The StringBuilder only
                    // sets a capacity, so VSString starts as an empty string.
                    subDescriptor.ResObjectString.VSBufSize = 10240;
                    StringBuilder resOSStringBuilder =
                                new StringBuilder(10240);

                    subDescriptor.ResObjectString.VSString = resOSStringBuilder.ToString();

                    subDescriptor.ObjectString.VSString = destination.Name;
                    // The topic string is sent as CCSID 1208, with its buffer size set to the
                    // name's character count.
                    subDescriptor.ObjectString.VSCCSID = 1208; // UTF-8
                    subDescriptor.ObjectString.VSBufSize = destination.Name.Length;

                    // Setting pub stream
                    string stream = helper.GetConnection().GetStringProperty("XMSC_WMQ_BROKER_PUBQ");

                    // The stream name is compared exactly. Only a stream other than the default
                    // sets ObjectName on the descriptor.
                    if (!stream.Equals("SYSTEM.BROKER.DEFAULT.STREAM"))
                    {
                        subDescriptor.ObjectName = stream;
                    }

                    // An empty selector is treated the same as no selector, and no selection
                    // string is sent.
                    if ((selector != null) && (selector.Length > 0))
                    {
                        subDescriptor.SelectionString.VSString = selector;
                        subDescriptor.SelectionString.VSBufSize = selector.Length;
                    }
                    else
                    {
                        // No selector provided
                        subDescriptor.SelectionString.VSString = null;
                    }

                    if (subscriptionName != null)
                    {
                        subDescriptor.SubName.VSString = subscriptionName;
                        subDescriptor.SubName.VSBufSize = subscriptionName.Length;
                    }

                    subDescriptor.Options = openOptions;

                    // Both handles start as MQHO_NONE. Because MQSO_MANAGED is set, spiSubscribe
                    // returns the managed queue handle in phobj and the subscription handle in
                    // phsub.
                    phobj.HOBJ = new HobjAdapter(MQConstants.MQHO_NONE);
                    phsub.HOBJ = new HobjAdapter(MQConstants.MQHO_NONE);

                    ((NmqiSP)mq).spiSubscribe(hconn, spisd,
                        subDescriptor, phobj, phsub, out compCode, out reason);

                    // Trace all the info
                    if (tc.EntryEnabled)
                    {
                        // The trace dumps the requested values next to those returned in the
                        // descriptor, together with the completion and reason codes.
                        StringBuilder buffer = new StringBuilder();

                        buffer.Append("Requested subscription details:\n");

                        if (subscriptionName != null)
                        {
                            buffer.Append("Requested SubscriptionName: ");
                            buffer.Append(subscriptionName);
                            buffer.Append('\n');
                        }

                        buffer.Append("Requested TopicString:      ");
                        buffer.Append(destination.Name);
                        buffer.Append('\n');

                        buffer.Append("Requested Stream Name:      ");
                        buffer.Append(stream);
                        buffer.Append('\n');

                        buffer.Append("Requested selector:         ");
                        buffer.Append(selector);
                        buffer.Append('\n');

                        buffer.Append("Using subscriptionOptions:  ");
                        buffer.Append(openOptions);
                        buffer.Append('\n');

                        // Useful to know what we actually got.
                        string subName = subDescriptor.SubName.VSString;
                        string fullTopicStr = subDescriptor.ResObjectString.VSString;
                        string returnedStream = subDescriptor.ObjectName;
                        string returnedSelector = subDescriptor.SelectionString.VSString;

                        buffer.Append("Returned subscription details:\n");

                        if (subscriptionName != null)
                        {
                            buffer.Append("Returned SubscriptionName: ");
                            buffer.Append(subName);
                            buffer.Append('\n');
                        }

                        buffer.Append("Returned full TopicString: ");
                        buffer.Append(fullTopicStr);
                        buffer.Append('\n');

                        buffer.Append("Returned Stream Name:      ");
                        buffer.Append(returnedStream);
                        buffer.Append('\n');

                        buffer.Append("Returned selector:         ");
                        buffer.Append(selector);
                        buffer.Append('\n');

                        buffer.Append("Returned subscriptionOptions:  ");
                        buffer.Append(returnedSelector);
                        buffer.Append('\n');

                        // CompCode, Reason
                        buffer.Append("CompletionCode = ");
                        buffer.Append(compCode);
                        buffer.Append('\n');

                        buffer.Append("ReasonnCode = ");
                        buffer.Append(reason);
                        buffer.Append('\n');

                        Tr.Dump(tc, "Initialize", buffer.ToString());
                    }


                    if (subscriptionName != null)
                    {
                        bool resumeSubscription = false;

                        // For a named subscription, reasons 2510 and 2524 lead to
                        // delete-and-recreate. Reason 2429 is checked with probe XMSWMQ0026, and
                        // any other reason with XN00400B.
                        if (reason == 2510 ||
                            reason == 2524)
                        {
                            resumeSubscription = true;
                        }
                        else if (reason == 2429)
                        {
                            WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0026",
                              destination.Name, "XMSC_DESTINATION_NAME", compCode, reason,
                              env, "XMSWMQ0026", helper.GetConnection(), hconn);
                        }
                        else
                        {
                            WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0026",
                              destination.Name, "XMSC_DESTINATION_NAME", compCode, reason,
                              env, "XN00400B", helper.GetConnection(), hconn);
                        }

                        if (resumeSubscription)
                        {
                            // The existing durable subscription is deleted first. It is then
                            // subscribed again with a fresh descriptor built from the same topic,
                            // selector, name, options and stream, and the second result is checked
                            // with probe XN00400B.
                            WmqMessageConsumer.DeleteDurableSubscription(
                                helper, subscriptionName);

                            // Only phobj is reset before the second subscribe; phsub keeps
                            // whatever the first call returned.
                            phobj.HOBJ = new HobjAdapter(MQConstants.MQHO_NONE);

                            subDescriptor = env.NewMQSD();

                            subDescriptor.ResObjectString.VSBufSize = 10240;
                            resOSStringBuilder =
                                        new StringBuilder(10240);

                            subDescriptor.ResObjectString.VSString = resOSStringBuilder.ToString();

                            subDescriptor.ObjectString.VSString = destination.Name;
                            if ((selector != null) && (selector.Length > 0))
                            {
                                subDescriptor.SelectionString.VSString = selector;
                            }
                            else
                            {
                                // No selector provided
                                subDescriptor.SelectionString.VSString = null;
                            }

                            if (subscriptionName != null)
                            {
                                subDescriptor.SubName.VSString = subscriptionName;
                            }

                            subDescriptor.Options = openOptions;

                            // Pub Stream
                            if (!stream.Equals("SYSTEM.BROKER.DEFAULT.STREAM"))
                            {
                                subDescriptor.ObjectName = stream;
                            }

                            ((NmqiSP)mq).spiSubscribe(hconn, spisd,
                                subDescriptor, phobj, phsub, out compCode, out reason);

                            WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0026",
                              destination.Name, "XMSC_DESTINATION_NAME", compCode, reason,
                              env, "XN00400B", helper.GetConnection(), hconn);
                        }
                    }
                    else // Temporary sub
                    {
                        // A non-durable subscription has no retry path, so any failure is reported
                        // straight away.
                        WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0026",
                            destination.Name, "XMSC_DESTINATION_NAME", compCode, reason,
                            env, "XN00400B", helper.GetConnection(), hconn);
                    }

                    // Messages for the subscription are read from the managed queue handle.
                    hobj = phobj.HOBJ;

                }
                else
                {
                    openOptions = ComputeQueueOpenOptions();

                    // A missing queue manager name, or "*", is replaced by the resolved queue
                    // manager from the connection properties.
                    string qmgr = (string)destination.GetCachedValue("XMSC_WMQ_QUEUE_MANAGER");
                    if (qmgr == null || qmgr == "*")
                    {
                        // Use the resolved name
                        qmgr = xmsProps.GetStringProperty(
                            "XMSC_WMQ_RESOLVED_QUEUE_MANAGER");
                    }

                    // The cache key is queue manager, queue name, selector and open options. A hit
                    // reuses the existing handle and skips both open and subscribe.
                    phobj = helper.GetQueueFromCache(qmgr, destination.Name,
                            selector, openOptions);

                    if (phobj == null)
                    {
                        // If subID is set, then this is a durable subscription
                        if (subID != null)
                        {
                            // Resuming by ID adds LPI option 0x20000 and the stored SubId to a
                            // fresh descriptor. The MQSD carries only MQSO_RESUME | MQSO_MANAGED.
                            spisd = ComputeLpiSD();
                            int sdOptions = spisd.Options;
                            sdOptions |= 0x20000;
                            spisd.Options = sdOptions;
                            spisd.SubId = subID;

                            phobj = env.NewPhobj();
                            phsub = env.NewPhobj();
                            MQSubscriptionDescriptor tmpSubDescriptor = env.NewMQSD();
                            int subscriptionOptions = MQConstants.MQSO_RESUME | MQConstants.MQSO_MANAGED;
                            tmpSubDescriptor.Options = subscriptionOptions;

                            ((NmqiSP)mq).spiSubscribe(hconn, spisd,
                                    tmpSubDescriptor, phobj, phsub, out compCode, out reason);
                        }

                        // Either there is no subID meaning this is not a durable subscription, or
                        // the resume of the durable subscription returned reason 2440

                        if ((subID == null) || (reason == 2440))
                        {
                            // Reached when there is no subID, or when the resume returned reason
                            // 2440. A fresh phobj replaces any handle from the resume attempt, and
                            // the queue is opened normally.
                            phobj = env.NewPhobj();
                            MQObjectDescriptor objDesc = env.NewMQOD();
                            objDesc.ObjectName = destination.Name;
                            objDesc.ObjectQMgrName = qmgr;

                            if (selector != null)
                            {
                                // A selection string in the MQOD needs version 4. Without a
                                // selector the descriptor keeps its default version.
                                objDesc.Version = MQConstants.MQOD_VERSION_4;
                                objDesc.SelectionString.VSString = selector;
                            }
                            SpiOpenOptions spiOpenOptions = ComputeSpiOpenOptions(openOptions);
                            ((NmqiSP)mq).SpiOpen(hconn,
                                    ref objDesc,
                                    ref spiOpenOptions,
                                    phobj,
                                    ref compCode,
                                    ref reason);

                            // After a successful open, a returned object name that differs from
                            // the requested one means another object was opened. It is closed with
                            // MQCO_DELETE_PURGE, and exception XMSWMQ2022 is thrown.
                            if (reason == MQConstants.MQRC_NONE && compCode == MQConstants.MQCC_OK &&
                                destination.Name != null &&
                                !destination.Name.Equals(objDesc.ObjectName))
                            {
                                mq.MQCLOSE(hconn, phobj, MQConstants.MQCO_DELETE_PURGE,
                                           out compCode, out reason);
                                throw (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ2022", new Object[] { destination.Name });
                            }
                        }

                        // MQRC_OPTION_NOT_VALID_FOR_TYPE gets its own message key. Every other
                        // reason uses XMSWMQ2008.
                        string nlsKey = "XMSWMQ2008";
                        if (reason == MQConstants.MQRC_OPTION_NOT_VALID_FOR_TYPE)
                        {
                            nlsKey = "XMSWMQ1017";
                        }

                        // Checks the codes of whichever call ran last. That is the open, or the
                        // resume when its reason was anything other than 2440.
                        WmqMessageConsumer.CheckNmqiCallSuccess(nlsKey,
                            destination.Name, "XMSC_DESTINATION_NAME", compCode, reason,
                            env, "XN00400C", helper.GetConnection(), hconn);


                        // A handle is cached only after the check has returned, so a failed open
                        // or resume is never added to the cache.
                        helper.AddQueueToCache(phobj, qmgr, destination.Name,
                            selector, openOptions);
                    }
                    // On a cache hit, hobj comes from the cached handle, and the resume and open
                    // calls are skipped.
                    hobj = phobj.HOBJ;
                }

            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Initialize()");
            }
        }


        /// <summary>
        /// Initialize the shadow 
        /// </summary>
        /// <param name="previousShadow"></param>
        internal void Initialize(WmqConsumerShadow previousShadow)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Initialize(WmqConsumerShadow)");
            if (previousShadow == null)
            {
                // With no previous shadow, the full open or subscribe path runs.
                Initialize();
            }
            else
            {
                // Take over the resources of the previous shadow

                this.destination = previousShadow.destination;
                // The previous shadow's handles and descriptors are shared rather than reopened,
                // so both shadows use the same hobj, phobj and phsub. mqgmo, spisd, poison,
                // ackMode, nolocal and subID are not copied, so GetSubscriptionQueue returns null
                // on this shadow.
                this.env = previousShadow.env;
                this.hconn = previousShadow.hconn;
                this.helper = previousShadow.helper;
                this.hobj = previousShadow.hobj;
                this.xmsProps = previousShadow.xmsProps;
                this.mq = previousShadow.mq;
                this.phobj = previousShadow.phobj;
                this.phsub = previousShadow.phsub;
                this.mqmd = previousShadow.mqmd;
                this.receiveMarshal = previousShadow.receiveMarshal;
                this.running = previousShadow.running;
                this.selector = previousShadow.selector;
                this.subscriptionName = previousShadow.subscriptionName;
                this.transacted = previousShadow.transacted;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Initialize(WmqConsumerShadow)");
        }




        /// <summary>
        /// Set the required message descriptor parameters for a receive
        /// </summary>
        internal void ResetMQMD()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ResetMQMD()");
            // The CCSID is refreshed before every get from the destination's current properties.
            SetReceiveCCSID();   // so we set here since a message can change it
            mqmd.CodedCharacterSetId = receiveCCSID;

            // The encoding is set back to native because MQGET writes the received message's
            // encoding into mqmd.
            mqmd.Encoding = IBM.WMQ.MQC.MQENC_NATIVE;
            // MQGET also writes the received message and correlation IDs into mqmd. Clearing them
            // stops a later get from matching only those IDs.
            IBM.WMQ.MQC.MQMI_NONE.CopyTo(mqmd.MsgId, 0);
            IBM.WMQ.MQC.MQMI_NONE.CopyTo(mqmd.CorrelId, 0);
            if (tc.EntryEnabled) Tr.Exit(tc, "ResetMQMD()");

        }

        // int used to hold the current size of the msgBuffer
        // Any attempt to receive a larger message than this will result in a resize of this
        // and the msgBuffer - this should be reasonably infrequent
        private int MSG_SIZE = 5 * 1024;

        // byte[] used to hold incoming messages
        private byte[] msgBuffer;

        // int used to hold the length of the actual message in the msgBuffer
        private int dataLength = WmqConsumerShadow.MSG_LENGTH_NOT_KNOWN_IN_ADVANCE;

        // int constant to test if we know the length of the incoming message in advance - on this version
        // of the client we never know in advance, but statically defined here to make future development easier
        internal const int MSG_LENGTH_NOT_KNOWN_IN_ADVANCE = -1;

        // Hash table used to hold poison handles used by shadows
        private Hashtable posionHanldesForHobj = Hashtable.Synchronized(new Hashtable(10));


        /// <summary>
        /// receive the next message matching the selector and waitTime
        /// </summary>
        /// <param name="timeOut"> the maximum time to wait for a message
        /// in milliseconds
        /// </param>
        /// <returns></returns>
        internal ProviderMessage Receive(long timeOut)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Receive(long)");
            if (tc.DebugEnabled) Tr.Debug(tc, "WaitIntervale = " + timeOut);

            // Receive adds no logic of its own beyond tracing; the subclass's ReceiveInternal does
            // the work.
            ProviderMessage providerMessage = ReceiveInternal(timeOut);
            if (tc.EntryEnabled) Tr.Exit(tc, "Receive(long)");
            return providerMessage;
        }

        private const string JMSCORRELATIONID = "JMSCorrelationID";
        private const string JMSMESSAGEID = "JMSMessageID";
        /// <summary>
        /// A match ID is 24 bytes, which is 48 hexadecimal characters in the selector text.
        /// </summary>
        private const int ID_LENGTH = 24;

        private byte[] correlationID;
        private byte[] messageID;
        private byte[] subID;

        /// <summary>
        /// Only an exact value of 1 counts as fail-if-quiescing.
        /// </summary>
        private bool IsFiq()
        {
            if (destination.failIfQuiesce_ == 1)
                return true;
            return false;
        }


        internal IBM.XMS.Provider.ProviderMessage GetMsg(
              MQGetMessageOptions gmo, int msgLength, bool throwExceptionForNoMsg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetMsg(MQGetMessageOptions, int, Boolean)");
            // Create buffer to hold incoming message - make sure it is large enough
            if (!(helper is WmqSession))
            {
                // The marshal below needs a WmqSession. The check runs before any buffer or MQGET
                // work, so a helper of another type fails at once.
                throw new ArgumentException("Given instance is not an instance of WmqSession", "helper");
            }

            // Example: MSG_SIZE starts at 5 * 1024 = 5120. A msgLength of 8000 grows the buffer
            // and MSG_SIZE to 8000. The value -1 (length not known in advance) only allocates the
            // current size when there is no buffer yet.
            if (msgBuffer == null || msgLength > MSG_SIZE)
            {
                MSG_SIZE = (msgLength > MSG_SIZE) ? msgLength : MSG_SIZE;
                msgBuffer = null;
                msgBuffer = new byte[MSG_SIZE];
            }

            try
            {
                ResetMQMD();

                // MQGET overwrites the MQMD CCSID with the message's own CCSID, so the requested
                // CCSID is saved for the conversion fallback below.
                int originalCcsid = mqmd.CodedCharacterSetId;

                XMSException getException = null;
                lock (helper.HconnLock)
                {
                    // Wait while a close is in progress
                    while (helper.CloseCounter > 0)
                    {
                        try
                        {
                            // Each wait lasts 1 ms and releases HconnLock, so Close can take the
                            // lock. Close's PulseAll can end the wait early.
                            Monitor.Wait(helper.HconnLock, 1, false);
                        }
                        catch (ThreadInterruptedException tie)
                        {
                            // An interrupt is traced and the loop keeps waiting while the close
                            // counter is above zero.
                            if (tc.DebugEnabled) Tr.Exception(tc, tie);
                        }
                    }

                    try
                    {
                        // Get the message
                        mq.MQGET(hconn, hobj, mqmd, gmo,
                             msgBuffer.Length, msgBuffer, ref dataLength,
                             ref compCode, ref reason);

                        // When MQRC_TRUNCATED_MSG_FAILED is returned, dataLength holds the full
                        // message length. Example: a 12000-byte message into a 5120-byte buffer
                        // leads to a 12000-byte buffer, and MSG_SIZE becomes 12000 for later gets.
                        while (MQConstants.MQCC_OK != compCode && MQConstants.MQRC_TRUNCATED_MSG_FAILED == reason)
                        {
                            // The buffer wasn't big enough, allocate a bigger one 
                            msgBuffer = null;
                            msgBuffer = new byte[dataLength];
                            MSG_SIZE = dataLength;

                            // Remove the truncated option - always looking to get the whole message 
                            gmo.Options = gmo.Options & ~MQConstants.MQGMO_ACCEPT_TRUNCATED_MSG;

                            // Reset our MQMD and try again
                            ResetMQMD();

                            mq.MQGET(hconn, hobj, mqmd, gmo,
                                 msgBuffer.Length, msgBuffer, ref dataLength,
                                 ref compCode, ref reason);
                        }
                        // When the queue manager cannot convert because the converted data would
                        // not fit, the raw data is converted locally instead.
                        if (MQConstants.MQRC_CONVERTED_MSG_TOO_BIG == reason || MQConstants.MQRC_CONVERTED_STRING_TOO_BIG == reason)
                        {
                            string customSource = "Server Binding convert message";
                            byte[] returnData = null;
                            int returnDataLength = 0;
                            uint returnDataConversionStatus = 0;

                            // The conversion goes from the CCSID reported in the returned MQMD to
                            // the CCSID that was requested before the get.
                            uint convRC = IBM.WMQ.CommonServices.ConvertString(
                                customSource,
                                mqmd.StructMQMD.CodedCharacterSetId,
                                originalCcsid,
                                msgBuffer,
                                dataLength,
                                ref returnData,
                                ref returnDataLength,
                                0,
                                ref returnDataConversionStatus);


                            // Only a zero return replaces the buffer and clears the codes.
                            // Otherwise the reason stays as it was and is reported by the switch
                            // below.
                            if (convRC == 0)
                            {
                                msgBuffer = returnData;
                                dataLength = returnDataLength;
                                compCode = MQConstants.MQCC_OK;
                                reason = MQConstants.MQRC_NONE;
                            }
                        }
                    }
                    catch (XMSException xe)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, xe);
                        // The exception is stored so that HconnLock is released before it is
                        // thrown.
                        getException = xe;
                    }
                }

                if (getException != null)
                {
                    throw getException;
                }

                if (compCode != MQConstants.MQCC_FAILED &&
                  tc.DebugEnabled) Tr.Debug(tc, "GetMsg(MQGetMessageOptions, int, Boolean), Message Size is : " + dataLength,
                        dataLength, compCode, reason);



                switch (reason)
                {
                    // These three reasons still deliver the message data. With a format or
                    // not-converted reason, the data is passed on as it arrived.
                    case MQConstants.MQRC_NONE:
                    case MQConstants.MQRC_FORMAT_ERROR:
                    case MQConstants.MQRC_NOT_CONVERTED:
                        // This is ok drop through and get the message
                        break;
                    default:
                        // A DBCS conversion error on a message that has been backed out, when not
                        // browsing, first goes to the poison handler.
                        if (reason == MQConstants.MQRC_DBCS_ERROR)
                        {
                            // Check to see if we got a poison message
                            if ((mqmd.BackoutCount > 0) && ((gmo.Options & MQConstants.MQGMO_BROWSE_NEXT) == 0))
                            {
                                // initialize the poison message handling for the current hobj if this a new
                                // hobj
                                InitialisePoison();

                                // The handler decides from the backout count. The data is copied
                                // to its exact length because the buffer may be longer than the
                                // message.
                                if (poison.ShouldMessageBeRequeued(mqmd.BackoutCount))
                                {
                                    byte[] myChar = new byte[dataLength];
                                    System.Buffer.BlockCopy(msgBuffer, 0, myChar, 0, dataLength);

                                    return (poison.HandlePoisonMessage(mqmd, myChar));
                                }
                            }
                        }

                        // These are exceptions
                        if (throwExceptionForNoMsg == false &&
                            reason == MQBase.MQRC_NO_MSG_AVAILABLE)
                        {
                            // A null message should be taken to mean that the receive has
                            // timed out
                            return null;
                        }
                        // Every other reason goes to CheckNmqiCallSuccess with probe XN004008,
                        // including no message when throwExceptionForNoMsg is true. If that call
                        // returns, processing continues below.
                        WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ2002", // Receive failed for destination
                            destination.Name, "XMSC_DESTINATION_NAME", compCode, reason,
                            env, "XN004008", helper.GetConnection(), hconn);
                        break;
                }

                // Check whether the message has been backed out
                if ((mqmd.BackoutCount > 0) && ((gmo.Options & MQConstants.MQGMO_BROWSE_NEXT) == 0))
                {
                    // initialize the poison message handling for the current hobj if this a new
                    // hobj
                    InitialisePoison();

                    // Example: a message fetched destructively with BackoutCount 3 is passed to
                    // ShouldMessageBeRequeued(3). A browse never reaches poison handling.
                    if (poison.ShouldMessageBeRequeued(mqmd.BackoutCount))
                    {
                        byte[] myChar = new byte[dataLength];
                        System.Buffer.BlockCopy(msgBuffer, 0, myChar, 0, dataLength);

                        return (poison.HandlePoisonMessage(mqmd, myChar));
                    }
                }

                // Wrap it in a try catch block, so we can move the malformed message to DLQ
                // Pretend that this was a poison message
                try
                {
                    // Create our receiveMarshal if we haven't already
                    if (receiveMarshal == null)
                    {
                        // The marshal is created on the first message and reused for later ones.
                        receiveMarshal = new WmqReceiveMarshal((WmqSession)helper, destination);
                    }

                    // Only the first dataLength bytes are imported; anything after them in the
                    // buffer is ignored.
                    receiveMarshal.ImportMQMDMesageBuffer(mqmd, msgBuffer, 0, dataLength);

                    ProviderMessage providerMessage = receiveMarshal.ExportProviderMessage();

                    return providerMessage;
                }
                catch (XMSException xmse)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetMsg(MQGetMessageOptions, int, Boolean), " +
                        "Failed to construct the provider message"+xmse.ToString());

                    ProviderMessage providerMessage = null;

                    // When building the provider message fails, a destructive get hands the raw
                    // message to the poison handler. A browse returns null and leaves the message
                    // on the queue.
                    if ((gmo.Options & MQConstants.MQGMO_BROWSE_NEXT) == 0)
                    {
                        //handle the poison message
                        InitialisePoison();

                        byte[] myChar = new byte[dataLength];
                        System.Buffer.BlockCopy(msgBuffer, 0, myChar, 0, dataLength);

                        if (tc.DebugEnabled) Tr.Debug(tc, "GetMsg(MQGetMessageOptions, int, Boolean), " +
                            "Invoking poison message to move the malformed message to DLQ");


                        providerMessage = poison.HandlePoisonMessage(mqmd, myChar);

                    }

                    return providerMessage;

                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetMsg(MQGetMessageOptions, int, Boolean)");
            }
        }

        private void SetMatchOptions(string selector, MQGetMessageOptions gmo)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetMatchOptions(String, MQGetMessageOptions)");

            // A null or blank selector does nothing.
            if ((selector != null) && (selector.Trim().Length != 0))
            {
                string tempString = new string(selector.Trim().ToCharArray());
                byte[] matchOption;
                int temporaryMatchOptionLength = 0;
                bool isIdMatched = false;
                int tempMatchOptions = 0;
                if (tempString.StartsWith(JMSCORRELATIONID))

                {
                    tempString = tempString.Substring(JMSCORRELATIONID.Length).Trim();
                    temporaryMatchOptionLength = ID_LENGTH;
                    isIdMatched = true;
                    correlationID = new byte[temporaryMatchOptionLength];
                    matchOption = correlationID;
                    if (gmo != null) { tempMatchOptions |= MQBase.MQMO_MATCH_CORREL_ID; }
                }
                if (tempString.StartsWith(JMSMESSAGEID))
                {
                    tempString = tempString.Substring(JMSMESSAGEID.Length).Trim();
                    temporaryMatchOptionLength = ID_LENGTH;
                    isIdMatched = true;
                    messageID = new byte[temporaryMatchOptionLength];
                    matchOption = messageID;
                    if (gmo != null) { tempMatchOptions |= MQBase.MQMO_MATCH_MSG_ID; }
                }
                if (isIdMatched == true)
                {
                    matchOption = new byte[ID_LENGTH];
                    if (tempString.ToCharArray()[0] == '=')
                    {
                        tempString = tempString.Substring(1).Trim();
                        if (tempString.StartsWith("\'ID:"))
                        {
                            // The text after "'ID:" is lower-cased, so upper-case hex digits are
                            // accepted.
                            tempString = tempString.Substring(4).ToLower();
                            // The remaining text must be exactly 48 hex characters followed by a
                            // closing quote, 49 characters in all.
                            if ((tempString.Length == (temporaryMatchOptionLength * 2) + 1) && tempString.ToCharArray()[temporaryMatchOptionLength * 2] == '\'')
                            {
                                // Each pair of characters becomes one byte, high nibble first.
                                // Example: "1f" gives 1 * 16 + 15 = 31. A character outside 0-9
                                // and a-f adds 0 to its nibble.
                                for (int i = 0; i < ID_LENGTH; i++)
                                {
                                    int byteValue = 0;
                                    char hexValue = tempString.ToCharArray()[i * 2];
                                    if (hexValue >= '0' && hexValue <= '9')
                                    {
                                        byteValue += hexValue - '0';
                                    }
                                    else if (hexValue >= 'a' && hexValue <= 'f')
                                    {
                                        byteValue += hexValue - 'a' + 10;
                                    }
                                    byteValue *= 16;
                                    hexValue = tempString.ToCharArray()[i * 2 + 1];
                                    if (hexValue >= '0' && hexValue <= '9')
                                    {
                                        byteValue += hexValue - '0';
                                    }
                                    else if (hexValue >= 'a' && hexValue <= 'f')
                                    {
                                        byteValue += hexValue - 'a' + 10;
                                    }
                                    matchOption[i] = (byte)byteValue;
                                }
                            }
                        }
                    }
                }

            }
            if (tc.EntryEnabled) Tr.Exit(tc, "SetMatchOptions(String, MQGetMessageOptions)");
        }

        protected void InitialisePoison()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "InitialisePoison()");

            // Look up the poison handle cached for this hobj
            poison = (WmqPoison)posionHanldesForHobj[hobj];
            // Poison handlers are cached per hobj, so shadows that share a cached queue handle in
            // this table reuse one handler. A new handler gets the subscription queue name, which
            // is null for plain queue opens.
            if (poison == null)
            {
                string queueName = GetSubscriptionQueue();

                // Make a new poison handle
                WmqPoison newPoisonHandle = new WmqPoison(helper, destination, hobj, queueName);

                // And cache it
                posionHanldesForHobj.Add(hobj, newPoisonHandle);

                //Set the poison handle we will continue to use 
                poison = newPoisonHandle;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "InitialisePoison()");

        }

        //method to get the subscription queue name
        internal string GetSubscriptionQueue()
        {
            string subscriptionQueue = null;
            if (tc.EntryEnabled) Tr.Entry(tc, "GetSubscriptionQueue()");
            //if we are dealing with topics    
            if (spisd != null)
            {
                // The queue name bytes are decoded as ASCII. The result is null when there is no
                // subscription descriptor or no name in it.
                if (spisd.LpiSubProps.DestinationQName != null)
                {
                    subscriptionQueue =
                         System.Text.Encoding.ASCII.GetString(spisd.LpiSubProps.DestinationQName);
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetSubscriptionQueue()");
            return subscriptionQueue;
        }

        #endregion

        #region private fields
        /// <summary>
        /// Set the CCSID to receive messages in and the matching GMO convert option.
        /// When receive conversion is requested, the destination's receive CCSID is used,
        /// or the environment's CCSID if it is undefined. Otherwise UTF-8 is used
        /// and no conversion is requested.
        /// </summary>
        public void SetReceiveCCSID()
        {
            int conversionMode = destination.GetIntProperty("receiveConversion");

            // Only receiveConversion 2 turns on MQGMO_CONVERT. Example: mode 2 with receiveCCSID 0
            // uses env.CCSID; any other mode gives 1208 with no convert option.
            if (conversionMode == 2)
            {
                receiveCCSID = destination.GetIntProperty("receiveCCSID");
                gmoConvertOption = MQBase.MQGMO_CONVERT;
                if (receiveCCSID == 0) // Use platform default
                {
                    // A receiveCCSID of 0 means the platform default, taken from the NMQI
                    // environment.
                    receiveCCSID = env.CCSID;
                }
                else                          // Force conversion - but get integer representation of ccsid
                {
                    // Any non-zero value is mapped through WmqCcsid.GetMqCcsid before it is used.
                    receiveCCSID = WmqCcsid.GetMqCcsid(receiveCCSID);
                }
            }
            else
            {
                receiveCCSID = (int)defaultCCSID;
                gmoConvertOption = 0;
            }
        }

        /// <summary>
        /// All instances share one trace component. Entry, exit and debug calls in this class check
        /// its enabled flags before tracing.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqConsumerShadow), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
        #endregion
    }
}
