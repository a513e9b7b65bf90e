/*
 * Tracks async consumption and read-ahead queue caching for one connection handle that the
 * consumer owners share. Add/RemoveAsyncConsumer and Start/Stop change a consumer count and a
 * started flag, then call ControlAsyncService. That method issues MQCTL start or stop so that
 * async delivery runs exactly when the owner is started and has at least one async consumer.
 * Suspend and Resume pause and continue delivery only while it is running. A reference-counted
 * cache maps queue-open parameters to an open Phobj so that several consumers can share one
 * handle. A process-wide list of durable subscription names prevents a name from being used twice.
 */
using System;
using System.Collections;

using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;
using IBM.WMQ;
using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
    // class for managing consumer-wide services (currently just async which is MQCTL based)
    internal class WmqConsumerOwnerShadow
    {
        /// <summary>
        /// Every method traces entry and exit through this component, and each trace call is
        /// skipped unless the matching level is enabled.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqConsumerOwnerShadow), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Becomes true only after MQCTL start succeeds and false only after MQCTL stop succeeds.
        /// Suspend and Resume act only while it is true.
        /// </summary>
        private bool asyncRunning;
        private NmqiEnvironment environment;
        private Hconn hconn;
        private NmqiMQ mq;
        /// <summary>
        /// Changed by AddAsyncConsumer and RemoveAsyncConsumer without any bounds check.
        /// ControlAsyncService records an FFST if the count goes negative.
        /// </summary>
        private int numAsyncConsumers;
        /// <summary>
        /// Each instance owns its own lock object, which callers obtain through HconnLock.
        /// </summary>
        private readonly object hconnLock = new object();
        /// <summary>
        /// This list is static, so names registered through any instance are visible to every
        /// instance in the process. The synchronized wrapper guards each single call on the list.
        /// </summary>
        private static ArrayList subscriptionNames = ArrayList.Synchronized(new ArrayList());

        /// <summary>
        /// A plain counter that callers raise and lower through IncrementCloseCounter and
        /// DecrementCloseCounter and read through CloseCounter. Nothing else in this class uses it.
        /// </summary>
        private int closeCounter;

        // The following variables are to do with the queue cache for readAhead optimisation
        private Hashtable queueCache;
        /// <summary>
        /// Maps each cached Phobj back to its usage entry, which holds a reference count and the
        /// key under which it sits in queueCache. Both tables are created the first time any cache
        /// method runs.
        /// </summary>
        private Hashtable queueCacheUsage;
        private String queueManagerName;
        /// <summary>
        /// Set by Start and cleared by Stop. Async delivery is wanted only while this is true and
        /// numAsyncConsumers is above zero.
        /// </summary>
        private bool started;
        /// <summary>
        /// True only while an MQCTL stop is being issued. While it is set, Suspend, Resume and a
        /// second stop are skipped.
        /// </summary>
        private bool asyncStopping;

        /// <summary>
        /// Takes the environment, connection handle and MQ interface from the helper, so every
        /// MQCTL issued here targets that helper's connection.
        /// </summary>
        public WmqConsumerOwnerShadow(WmqConsumerOwner helper, String qmname)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqConsumerOwnerShadow_ctor(WmqConsumerOwner,qmname), qmname = ", qmname);
            environment = helper.NmqiEnvironment;
            hconn = helper.Hconn;
            mq = helper.NmqiMQ;
            queueManagerName = qmname;

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqConsumerOwnerShadow_ctor(WmqConsumerOwner,qmname)");
        }


        /// <summary>
        /// Example: with started true and a count of 0, adding one consumer makes the count 1, and
        /// ControlAsyncService then issues MQCTL start.
        /// </summary>
        public void AddAsyncConsumer()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AddAsynConsumer()");
            numAsyncConsumers++;
            ControlAsyncService();
            if (tc.EntryEnabled) Tr.Exit(tc, "AddAsynConsumer(), AsyncConsumer count = " + numAsyncConsumers);
        }

        /// <summary>
        /// Registers an already opened Phobj under its open parameters with a usage count of 1. It
        /// throws an ArgumentException built by XMSErrUtils if either the key or the Phobj is
        /// already cached.
        /// </summary>
        public void AddQueueToCache(Phobj phobj, String qmgrName, String queueName, String selector, int options)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AddQueueToCache(Phobj, qmgrName, queueName, selector, options)", phobj, qmgrName, queueName, selector, options);
            try
            {
                if (queueCache == null) queueCache = new Hashtable();

                if (queueCacheUsage == null) queueCacheUsage = new Hashtable();

                QueueCacheKey qck = new QueueCacheKey(qmgrName, queueName, selector, options);
                // Rejecting a duplicate key or a duplicate handle keeps the two tables in
                // one-to-one correspondence, which RemoveQueueFromCache relies on.
                if (queueCache.ContainsKey(qck) || queueCacheUsage.ContainsKey(phobj))
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "AddQueueToCache(), the queue cache already contains the key. Throwing exception...");
                    throw (Exception)XMSErrUtils.NewException(typeof(System.ArgumentException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { "WmqConsumerOwnerShadow", "AddQueueToCache(Phobj,String,String,in)" }, null, null);
                }
                else
                {
                    queueCache.Add(qck, phobj);
                    // The new usage entry starts at a count of 1, which stands for the caller that
                    // added it.
                    queueCacheUsage.Add(phobj, new QueueCacheUsageEntry(qck));
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "AddQueueToCache(Phobj, qmgrName, queueName, selector, options)");
            }
        }


        /// <summary>
        /// Brings MQCTL state in line with the started flag and the consumer count. When running,
        /// it stops if the owner is not started or has no consumers. When not running, it starts if
        /// the owner is started and has consumers. Otherwise it does nothing. Any MQCTL failure
        /// throws an IllegalStateException that links an MQException.
        /// </summary>
        private void ControlAsyncService()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ControlAsyncService()");
            if (tc.DebugEnabled) Tr.Debug(tc, "ControlAsyncService(), asyncRunning=" + asyncRunning + " started=" + started + " numAsyncConsumers=" + numAsyncConsumers);
            try
            {
                // When a stop is already in progress, control falls to the start branch. That
                // branch acts only if started is true and consumers remain.
                if (asyncRunning && !asyncStopping)
                {
                    if (!started || numAsyncConsumers <= 0)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ControlAsyncService(), inside - if (!started || (numAsyncConsumers <= 0))");
                        // Set before the call so that re-entry into Suspend, Resume or this method
                        // during the stop does not issue another MQCTL.
                        asyncStopping = true;
                        int compCode;
                        int reason;
                        MQCTLO ctlo = environment.NewMQCTLO();
                        mq.MQCTL(hconn, MQC.MQOP_STOP, ctlo, out compCode, out reason);
                        // On failure the stopping flag is cleared and asyncRunning stays true, so
                        // a later call can try the stop again.
                        if (reason != MQC.MQRC_NONE)
                        {
                            asyncStopping = false;
                            Hashtable inserts = new Hashtable();
                            inserts.Add("Reason", reason);
                            inserts.Add("Compcode", compCode);
                            inserts.Add("Queuemanager Name", queueManagerName);
                            inserts.Add("Hconn", hconn);

                            // An FFST is written only for reason codes classed as impossible. The
                            // exception below is thrown for every failure.
                            if (WmqReason.IsImpossibleReason(compCode, reason))
                            {
                                FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_ControlAsyncService()", "XN008009", null, new object[] { inserts });
                            }

                            MQException linkedException = null;

                            // Attaches the environment's last recorded exception, if there is one,
                            // as the cause inside the linked MQException.
                            if (environment.LastException != null)
                            {
                                linkedException = new MQException(compCode, reason, environment.LastException);
                            }
                            else
                            {
                                linkedException = new MQException(compCode, reason);
                            }

                            XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[] { "MQCTL" }, null, null);
                            xmse.LinkedException = linkedException;

                            if (tc.DebugEnabled) Tr.Exception(tc, xmse);

                            throw xmse;
                        }
                        // A negative count is recorded as an FFST, but the stop still completes
                        // because the count is not above zero.
                        if (numAsyncConsumers < 0)
                        {
                            Hashtable inserts = new Hashtable();
                            inserts.Add("numAsyncConsumers", numAsyncConsumers);
                            inserts.Add("queuemanager", queueManagerName);
                            FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_ControlAsyncService()", "XN00N002", null, new object[] { inserts });
                        }
                        asyncRunning = false;
                        asyncStopping = false;
                    }
                }
                else
                {
                    // Example: after Start with one async consumer, started is true and the count
                    // is 1, so MQCTL start is issued and asyncRunning becomes true.
                    if (started && numAsyncConsumers > 0)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ControlAsyncService(), inside - if (started && (numAsyncConsumers > 0))");
                        int compCode;
                        int reason;
                        MQCTLO ctlo = environment.NewMQCTLO();
                        mq.MQCTL(hconn, MQC.MQOP_START, ctlo, out compCode, out reason);
                        // If the start fails, asyncRunning stays false, so the next Add, Start or
                        // similar call tries the start again.
                        if (reason != MQC.MQRC_NONE)
                        {
                            Hashtable inserts = new Hashtable();
                            inserts.Add("Reason", reason);
                            inserts.Add("Compcode", compCode);
                            inserts.Add("Queuemanager Name", queueManagerName);
                            inserts.Add("Hconn", hconn);

                            if (WmqReason.IsImpossibleReason(compCode, reason))
                            {
                                FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_ControlAsyncService()", "XN008008", null, new object[] { inserts });
                            }


                            MQException linkedException = null;

                            if (environment.LastException != null)
                            {
                                linkedException = new MQException(compCode, reason, environment.LastException);
                            }
                            else
                            {
                                linkedException = new MQException(compCode, reason);
                            }

                            XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[] { "MQCTL" }, null, null);
                            xmse.LinkedException = linkedException;

                            if (tc.DebugEnabled) Tr.Exception(tc, xmse);

                            throw xmse;
                        }
                        asyncRunning = true;
                        asyncStopping = false;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ControlAsyncService(), returning asyncRunning = " + asyncRunning);
            }
        }

        /// <summary>
        /// Looks up a cached Phobj by its open parameters using QueueCacheKey value equality. On a
        /// hit, it raises that entry's usage count by one, so each hit must be balanced by a
        /// RemoveQueueFromCache call. On a miss it returns null.
        /// </summary>
        public Phobj GetQueueFromCache(String qmgrName, String queueName, String selector, int options)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetQueueFromCache(String, String, String, int)");
            if (queueCache == null) queueCache = new Hashtable();

            if (queueCacheUsage == null) queueCacheUsage = new Hashtable();

            // Create a QueueCacheKey for getting the PHOBJ from the queue cache
            QueueCacheKey qck = new QueueCacheKey(qmgrName, queueName, selector, options);

            // Now get the phobj from the cache
            Phobj result = (Phobj)queueCache[qck];

            // If it is non-null we must increment the usage count for that particular 
            // entry in the queueCache.
            if (result != null)
            {
                // Now get the entry in the queueCacheUsage 
                QueueCacheUsageEntry qcue = (QueueCacheUsageEntry)queueCacheUsage[result];

                // if this is null, we have a problem with our logic...
                if (qcue == null)
                {
                    Hashtable inserts = new Hashtable();
                    inserts.Add("QueueCache", queueCache);
                    inserts.Add("QueueCacheUsage", queueCacheUsage);
                    // A cached Phobj with no usage entry breaks the pairing kept by
                    // AddQueueToCache. This is recorded as an FFST, and the Phobj is still
                    // returned without counting the use.
                    FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_GetQueueFromCache(String, String,String,Int)", "XN00N003", null, new object[] { inserts });
                }
                else
                {
                    // increment the usage count
                    qcue.count++;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetQueueFromCache(String, String, String, int)");
            return result;
        }

        /// <summary>
        /// Reports the flag kept by ControlAsyncService. Suspend and Resume use it to decide
        /// whether MQCTL is called at all.
        /// </summary>
        internal bool IsAsyncRunning()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsAsyncRunning()");
            if (tc.EntryEnabled) Tr.Exit(tc, "IsAsyncRunning(), returning asyncRunning = " + asyncRunning);
            return asyncRunning;
        }

        // Check if a durable subscription name is already in use; if not, it is registered.
        internal bool IsSubscriptionInUse(String subscriptionName)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsSubscriptionInUse(subscriptionName), subscriptionName = ", subscriptionName);
            // Check and registration happen in one call. For example, the first call for "S1" adds
            // "S1" and returns false, and every later call returns true until
            // RemoveSubscription("S1") runs.
            if (!subscriptionNames.Contains(subscriptionName))
            {
                subscriptionNames.Add(subscriptionName);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsSubscriptionInUse(subscriptionName), returning false");
                return false;
            }
            else
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsSubscriptionInUse(subscriptionName), returning true");
                return true;
            }
        }

        /// <summary>
        /// Example: removing the only consumer drops the count to 0, and ControlAsyncService then
        /// stops async delivery if it is running.
        /// </summary>
        internal void RemoveAsyncConsumer()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveAsyncConsumer()");
            numAsyncConsumers--;
            ControlAsyncService();
            if (tc.EntryEnabled) Tr.Exit(tc, "RemoveAsyncConsumer(), Number of async consumer now = ", numAsyncConsumers);
        }

        /// <summary>
        /// Lowers the usage count for the given Phobj. It returns true only when the count reaches
        /// zero and the entry is removed from both tables. For example, after Add (count 1) and Get
        /// (count 2), the first Remove returns false and the second returns true. The caller then
        /// knows the handle is no longer shared.
        /// </summary>
        internal bool RemoveQueueFromCache(Phobj phobj)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveQueueFromCache(Phobj)");

            if (queueCache == null) queueCache = new Hashtable();
            if (queueCacheUsage == null) queueCacheUsage = new Hashtable();

            QueueCacheUsageEntry qcue = (QueueCacheUsageEntry)queueCacheUsage[phobj];

            // We don't throw an exception if the qcue is null since the result can be safely ignored
            if (qcue != null)
            {
                qcue.count--;
                if (qcue.count == 0)
                {
                    qcue = (QueueCacheUsageEntry)queueCacheUsage[phobj];
                    queueCacheUsage.Remove(phobj);
                    // The key stored in the usage entry locates the matching queueCache entry,
                    // because the Phobj alone cannot be used to find it there.
                    queueCache.Remove(qcue.key);
                    if (tc.EntryEnabled) Tr.Exit(tc, "RemoveQueueFromCache(Phobj)");
                    return true;
                }
                else
                {
                    // The count can only drop below zero if removals outnumber adds and gets. This
                    // is recorded as an FFST, and the method returns false.
                    if (qcue.count < 0)
                    {
                        Hashtable inserts = new Hashtable();
                        inserts.Add("usage count", qcue.count);
                        FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_RemoveQueueFromCache(Phobj)", "XN00N004", null, new object[] { inserts });
                    }
                }// count > 0 
            }
            else
            {
                // An unknown Phobj is recorded as an FFST, and the method returns false.
                Hashtable inserts = new Hashtable();
                inserts.Add("queueCacheUsage", queueCacheUsage);
                inserts.Add("usage entry", qcue);
                FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_RemoveQueueFromCache(Phobj)", "XN00N005", null, new object[] { inserts });
            }// qcue is null

            if (tc.EntryEnabled) Tr.Exit(tc, "RemoveQueueFromCache(Phobj)");
            return false;
        }

        internal void RemoveSubscription(String subscriptionName)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RemoveSubscription(subscriptionName), subscriptionName = ", subscriptionName);
            // Locking SyncRoot holds the same lock that the synchronized wrapper uses for its own
            // calls.
            lock (subscriptionNames.SyncRoot)
            {
                subscriptionNames.Remove(subscriptionName);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "RemoveSubscription(subscriptionName)");
        }

        /// <summary>
        /// Issues MQCTL resume only while async delivery is running and no stop is in progress.
        /// Otherwise it only writes a trace line. A failure throws the same linked
        /// IllegalStateException as ControlAsyncService.
        /// </summary>
        internal void ResumeAsyncService()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ResumeAsyncService()");
            try
            {
                if (IsAsyncRunning() && !asyncStopping)
                {
                    int compCode;
                    int reason;

                    // Resume all asynchronous consumption
                    MQCTLO ctlo = environment.NewMQCTLO();
                    if (tc.DebugEnabled) Tr.Debug(tc, "ResumeAsyncService(), invoking MQCTL with MQC.MQOP_RESUME");
                    mq.MQCTL(hconn, MQC.MQOP_RESUME, ctlo, out compCode, out reason);

                    if (reason != 0)
                    {
                        Hashtable inserts = new Hashtable();
                        inserts.Add("reason", reason);
                        inserts.Add("compcode", compCode);
                        inserts.Add("queuemanager", queueManagerName);
                        inserts.Add("hconn", hconn);

                        if (WmqReason.IsImpossibleReason(compCode, reason))
                        {
                            FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_ResumeAsyncService()", "XN00N006", null, new object[] { inserts });
                        }

                        MQException linkedException = null;

                        if (environment.LastException != null)
                        {
                            linkedException = new MQException(compCode, reason, environment.LastException);
                        }
                        else
                        {
                            linkedException = new MQException(compCode, reason);
                        }

                        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[] { "MQCTL" }, null, null);
                        xmse.LinkedException = linkedException;
                        throw xmse;
                    }
                }
                else
                {
                    if (tc.EntryEnabled) Tr.Debug(tc, "WMQConsumerOwnerShadow::ResumeAsyncService()", "Resume not called as async service not running");
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ResumeAsyncService()");
            }
        }

        /// <summary>
        /// Marks the owner started and lets ControlAsyncService start delivery if any async
        /// consumers exist. With none, no MQCTL is issued until AddAsyncConsumer runs.
        /// </summary>
        internal void Start()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
            started = true;
            ControlAsyncService();
            if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
        }

        /// <summary>
        /// Clearing started makes ControlAsyncService stop delivery if it is running, whatever the
        /// consumer count.
        /// </summary>
        internal void Stop()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");
            started = false;
            ControlAsyncService();
            if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
        }

        /// <summary>
        /// Pauses delivery with MQCTL suspend under the same running and not-stopping condition as
        /// ResumeAsyncService. It reports failures the same way.
        /// </summary>
        internal void SuspendAsyncService()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SuspentAsyncService()");
            try
            {
                if (IsAsyncRunning() && !asyncStopping)
                {
                    int compCode;
                    int reason;

                    // Suspend all asynchronous consumption
                    MQCTLO ctlo = environment.NewMQCTLO();
                    mq.MQCTL(hconn, MQC.MQOP_SUSPEND, ctlo, out compCode, out reason);

                    if (reason != MQC.MQRC_NONE)
                    {
                        Hashtable inserts = new Hashtable();
                        inserts.Add("Reason", reason);
                        inserts.Add("Compcode", compCode);
                        inserts.Add("Queuemanager Name", queueManagerName);
                        inserts.Add("Hconn", hconn);

                        if (WmqReason.IsImpossibleReason(compCode, reason))
                        {
                            FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_SuspendAsyncService()", "XN00N007", null, new object[] { inserts });
                        }

                        MQException linkedException = null;

                        if (environment.LastException != null)
                        {
                            linkedException = new MQException(compCode, reason, environment.LastException);
                        }
                        else
                        {
                            linkedException = new MQException(compCode, reason);
                        }

                        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[] { "MQCTL" }, null, null);
                        xmse.LinkedException = linkedException;
                        throw xmse;
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "WMQConsumerOwnerShadow", "Suspend not called as async service not running");
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SuspentAsyncService()");
            }
        }

        public void IncrementCloseCounter()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IncrementCloseCounter()");
            closeCounter++;
            if (tc.EntryEnabled) Tr.Exit(tc, "IncrementCloseCounter(), CloseCounter = " + closeCounter);
        }

        public void DecrementCloseCounter()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DecrementCloseCounter()");
            closeCounter--;
            if (tc.EntryEnabled) Tr.Exit(tc, "DecrementCloseCounter(), CloseCounter = " + closeCounter);
        }

        public int CloseCounter
        {
            get { return closeCounter; }
        }

        /// <summary>
        /// Returns this instance's lock object so callers can coordinate their use of the shared
        /// connection handle.
        /// </summary>
        public object HconnLock
        {
            get { return hconnLock; }
        }

    }//End class WMQConsumerOwnerShadow.cs


    /// <summary>
    /// Value key for the read-ahead queue cache. Two keys match when the queue manager name, queue
    /// name, selector and open options are all equal.
    /// </summary>
    internal class QueueCacheKey
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(Factories.WmqConnectionFactory), "XmsFactories", "amqmxmsstd.NLS.CWSIAXMSMessages");

        // these variables combined uniquely identify each entry in the readAhead queue 'cache'

        private int openOptions;
        private String queueName;
        private String qmgrName;
        private String selector;

        public QueueCacheKey(String qmgrName, String qName, String selector, int options)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "QueueCacheKey_ctor(qmgrName,qName,selector, options)", qmgrName, qName, selector, options);
            this.qmgrName = qmgrName;
            this.queueName = qName;
            this.selector = selector;
            this.openOptions = options;
            if (tc.EntryEnabled) Tr.Exit(tc, "QueueCacheKey_ctor(qmgrName,qName,selector, options)");

        }

        /// <summary>
        /// Returns false for any non-QueueCacheKey, including null. Equals is called on this key's
        /// queue manager and queue names, so those must be non-null on this side.
        /// </summary>
        public override bool Equals(Object obj)
        {
            bool result = true;
            if (obj is QueueCacheKey)
            {
                QueueCacheKey that = (QueueCacheKey)obj;
                result &= this.qmgrName.Equals(that.qmgrName);
                result &= this.queueName.Equals(that.queueName);

                // Two null selectors match. A null selector never matches a non-null one, because
                // string Equals returns false for null.
                if (this.selector != null)
                {
                    result &= this.selector.Equals(that.selector);
                }
                else if (that.selector != null)
                {
                    result &= that.selector.Equals(this.selector);
                }
                else if (this.selector == null && that.selector == null)
                {
                    result = result;
                }
                else
                {
                    result = false;
                }

                result &= (this.openOptions == that.openOptions);
            }
            else
            {
                result = false;
            }
            return result;
        }

        // Hash code calculated from open options + selector + queue name
        public override int GetHashCode()
        {
            int result = openOptions;

            if (this.selector != null) result += this.selector.GetHashCode();
            result += this.queueName.GetHashCode();
            return result;
        }

    }


    /// <summary>
    /// Usage record for one cached Phobj. It holds the number of current users and the key needed
    /// to remove the queueCache entry.
    /// </summary>
    internal class QueueCacheUsageEntry
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(QueueCacheUsageEntry), "XmsFactories", "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Raised by GetQueueFromCache and lowered by RemoveQueueFromCache. The entry is discarded
        /// when it reaches zero.
        /// </summary>
        internal int count;
        internal QueueCacheKey key;

        public QueueCacheUsageEntry(QueueCacheKey key)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "QueueCacheUsageEntry_ctor", key);
            this.key = key;
            count = 1;
            if (tc.EntryEnabled) Tr.Exit(tc, "QueueCacheUsageEntry_ctor", key);
        }
    }

}//end namespace IBM.XMS.Client.WMQ
