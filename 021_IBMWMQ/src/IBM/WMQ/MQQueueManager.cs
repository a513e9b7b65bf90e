/*
 * Implements the classic connection, queue and message-transfer objects on top of one shared
 * ManagedNmqiMQ instance. MQQueueManager connects in its constructor, choosing client or bindings
 * mode from a per-call property table and then from MQEnvironment's static settings. Every
 * MQManagedObject records each call's codes through Outcome, which throws on anything but MQCC_OK.
 * MQQueue opens in its constructor and gets or puts through MQMessage, and it keeps the last got
 * descriptor so a later put can pass that context. Deferred puts from MQSPIQueue are held on the
 * connection as message/queue pairs and are put when Disconnect runs, unless first cancelled by
 * message id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IBM.WMQ.Nmqi;

namespace IBM.WMQ
{
    /// <summary>
    /// Connection defaults of the classic objects: the properties table (keys MQC.*_PROPERTY) and the
    /// host, channel and port fields. With no host named, a connection is made in bindings mode.
    /// </summary>
    public class MQEnvironment
    {
        /// <summary>
        /// Static and shared by every connection in the process; Connect reads a key here only when
        /// the per-call table lacks it.
        /// </summary>
        public static Hashtable properties = new Hashtable();
        public static string Hostname;
        public static string Channel;
        /// <summary>
        /// Used as the client port when neither table holds PORT_PROPERTY.
        /// </summary>
        public static int Port = 1414;
        public static string UserId;
        public static string Password;
    }

    /// <summary>An opened object (queue or queue manager) of a queue manager connection.</summary>
    public class MQManagedObject
    {
        /// <summary>
        /// The connection this object belongs to; for MQQueueManager it is the object itself.
        /// </summary>
        internal MQQueueManager qMgr;
        /// <summary>
        /// Null while the object is not open; IsOpen, Close and OpenHandle all test this.
        /// </summary>
        internal Hobj hobj;

        public string Name { get; protected set; }
        public int OpenOptions { get; protected set; }
        public int CloseOptions { get; set; }
        public bool IsOpen { get { return hobj != null; } }
        public int CompletionCode { get; protected set; }
        public int ReasonCode { get; protected set; }

        internal ManagedNmqiMQ Mqi { get { return MQQueueManager.mqi; } }
        internal Hconn Hconn { get { return qMgr.hconn; } }

        /// <summary>Records a call's outcome; a warning or a failure is thrown (what a warning delivered stays delivered).</summary>
        internal void Outcome(int compCode, int reason)
        {
            // Codes are stored before any throw, so they remain readable on the object after the
            // exception is caught.
            CompletionCode = compCode;
            ReasonCode = reason;
            if (compCode != MQC.MQCC_OK) throw new MQException(compCode, reason);
        }

        protected void Open(MQObjectDescriptor od, int options)
        {
            Phobj phobj = new Phobj();
            int cc, rc;
            // The descriptor goes by reference, and Name is read from it after the open, so Name
            // reflects whatever the open wrote back.
            Mqi.MQOPEN(Hconn, ref od, options, phobj, out cc, out rc);
            // A failed open throws here, before hobj is set, so the object stays closed.
            Outcome(cc, rc);
            hobj = phobj.HOBJ;
            OpenOptions = options;
            Name = od.ObjectName;
        }

        public virtual void Close()
        {
            // A second Close returns at once.
            if (hobj == null) return;
            int cc, rc;
            Mqi.MQCLOSE(Hconn, new Phobj { HOBJ = hobj }, CloseOptions, out cc, out rc);
            // The handle is dropped before the outcome is checked, so even a failed close leaves
            // the object closed.
            hobj = null;
            Outcome(cc, rc);
        }

        private Hobj OpenHandle()
        {
            if (hobj == null) throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HOBJ_ERROR);
            return hobj;
        }

        /// <summary>Inquires attributes: integer ones into intAttrs in selector order, character ones into charAttrs.</summary>
        public void Inquire(int[] selectors, int[] intAttrs, byte[] charAttrs)
        {
            int cc, rc;
            // Buffer sizes come from the array lengths, with a null array counting as zero;
            // results go into the caller's arrays.
            Mqi.MQINQ(Hconn, OpenHandle(), selectors.Length, selectors, intAttrs == null ? 0 : intAttrs.Length, intAttrs,
                      charAttrs == null ? 0 : charAttrs.Length, charAttrs, out cc, out rc);
            Outcome(cc, rc);
        }

        public void Set(int[] selectors, int[] intAttrs, byte[] charAttrs)
        {
            int cc, rc;
            Mqi.MQSET(Hconn, OpenHandle(), selectors.Length, selectors, intAttrs == null ? 0 : intAttrs.Length, intAttrs,
                      charAttrs == null ? 0 : charAttrs.Length, charAttrs, out cc, out rc);
            Outcome(cc, rc);
        }

        internal int InquireInt(int selector)
        {
            int[] ints = new int[1];
            Inquire(new[] { selector }, ints, null);
            return ints[0];
        }

        internal string InquireString(int selector)
        {
            // Sized by CharAttrLength for that one selector, so the single attribute fills the
            // buffer.
            byte[] chars = new byte[ManagedNmqiMQ.CharAttrLength(selector)];
            Inquire(new[] { selector }, null, chars);
            return ManagedNmqiMQ.Text(chars);
        }
    }

    /// <summary>
    /// A connection to a queue manager. Client mode when a host is named (in the properties table or
    /// MQEnvironment), else bindings mode: the queue manager by name on localhost(1414), or where
    /// MQSERVER=CHANNEL/TCP/host(port) says.
    /// </summary>
    public class MQQueueManager : MQManagedObject
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by every connection and object.
        /// </summary>
        internal static readonly ManagedNmqiMQ mqi = (ManagedNmqiMQ)new NmqiEnvironment(null).GetMQI(2);
        internal Hconn hconn;
        /// <summary>
        /// deferred and deferredQueues are parallel lists: the message at index i goes to the queue
        /// at index i. Both change only under the lock on deferred, and always together.
        /// </summary>
        private readonly List<MQMessage> deferred = new List<MQMessage>();
        private readonly List<MQQueue> deferredQueues = new List<MQQueue>();

        /// <summary>
        /// An empty name leaves the choice of queue manager to MQCONNX.
        /// </summary>
        public MQQueueManager() : this("", (Hashtable)null) { }

        public MQQueueManager(string queueManagerName) : this(queueManagerName, (Hashtable)null) { }

        public MQQueueManager(string queueManagerName, Hashtable properties)
        {
            // Pointing qMgr at itself lets inherited members such as Hconn work on this
            // connection.
            qMgr = this;
            Connect(queueManagerName, properties);
        }

        private static object Value(Hashtable table, string key)
        {
            // A key present in the per-call table wins even when its value is null.
            // MQEnvironment.properties is consulted only when the key is absent, and a key missing
            // from both gives null.
            if (table != null && table.ContainsKey(key)) return table[key];
            return MQEnvironment.properties.ContainsKey(key) ? MQEnvironment.properties[key] : null;
        }

        private void Connect(string queueManagerName, Hashtable properties)
        {
            string transport = Value(properties, MQC.TRANSPORT_PROPERTY) as string;
            string host = (Value(properties, MQC.HOST_NAME_PROPERTY) as string) ?? MQEnvironment.Hostname;
            object port = Value(properties, MQC.PORT_PROPERTY);
            string channel = (Value(properties, MQC.CHANNEL_PROPERTY) as string) ?? MQEnvironment.Channel;
            string userId = (Value(properties, MQC.USER_ID_PROPERTY) as string) ?? MQEnvironment.UserId;
            MQConnectOptions cno = new MQConnectOptions();
            // Client mode needs a non-empty host and a transport other than bindings; otherwise
            // cno carries no channel definition.
            if (transport != MQC.TRANSPORT_MQSERIES_BINDINGS && !string.IsNullOrEmpty(host))
            {
                MQChannelDefinition cd = new MQChannelDefinition();
                // Builds host(port) with the host's surrounding blanks trimmed: " hostA " with
                // port 1415 gives "hostA(1415)". The port may be any value Convert.ToInt32
                // accepts, such as the string "1415".
                cd.ConnectionName = host.Trim() + "(" + (port != null ? Convert.ToInt32(port) : MQEnvironment.Port) + ")";
                if (channel != null) cd.ChannelName = channel;
                cno.ClientConn = cd;
            }
            // Credentials are sent only when a user id is found; the password comes from
            // PASSWORD_PROPERTY in the two tables.
            if (userId != null) cno.SecurityParms = new MQConnectionSecurityParameters { UserId = userId, Password = Value(properties, MQC.PASSWORD_PROPERTY) as string };
            Phconn phconn = new Phconn();
            int cc, rc;
            mqi.MQCONNX(queueManagerName, cno, phconn, out cc, out rc);
            // A failed connect throws from the constructor, with hconn still null.
            Outcome(cc, rc);
            hconn = phconn.HConn;
            Name = hconn.Name;
        }

        /// <summary>
        /// False once Disconnect has cleared hconn; otherwise it asks the underlying wire.
        /// </summary>
        public bool IsConnected { get { return hconn != null && ((ManagedHconn)hconn).Wire.IsConnected; } }
        public int CommandLevel { get { return hconn.CmdLevel; } }
        /// <summary>
        /// The reason code as its decimal digits.
        /// </summary>
        public string ReasonName { get { return ReasonCode.ToString(); } }

        /// <summary>The queue manager's coded character set.</summary>
        public int CharacterSet { get { return QueueManagerObject().InquireInt(MQC.MQIA_CODED_CHAR_SET_ID); } }

        /// <summary>
        /// Opened on first need for inquiries and cached until Disconnect drops it.
        /// </summary>
        private MQManagedObject qmObject;

        private MQManagedObject QueueManagerObject()
        {
            if (qmObject == null)
            {
                // Opened lazily, once per connection, with inquire access only.
                MQObjectDescriptor od = new MQObjectDescriptor { ObjectType = MQC.MQOT_Q_MGR };
                QueueManagerObjectHandle h = new QueueManagerObjectHandle(this);
                h.OpenQmgr(od);
                qmObject = h;
            }
            return qmObject;
        }

        /// <summary>
        /// Open is protected, so the connection cannot call it on a separate MQManagedObject; a
        /// nested subclass can call it on itself.
        /// </summary>
        private sealed class QueueManagerObjectHandle : MQManagedObject
        {
            internal QueueManagerObjectHandle(MQQueueManager q) { qMgr = q; }
            internal void OpenQmgr(MQObjectDescriptor od) { Open(od, MQC.MQOO_INQUIRE); }
        }

        /// <summary>Inquires the queue manager's own attributes.</summary>
        public new void Inquire(int[] selectors, int[] intAttrs, byte[] charAttrs)
        {
            // Hides the base Inquire, which would use this connection's own hobj; Connect sets
            // none, so the call goes to the cached queue manager object. Calls made through an
            // MQManagedObject reference still reach the base version.
            QueueManagerObject().Inquire(selectors, intAttrs, charAttrs);
        }

        public MQQueue AccessQueue(string queueName, int openOptions)
        {
            // The queue opens in its constructor, so an open failure throws here.
            return new MQQueue(this, queueName, openOptions, null, null, null);
        }

        public MQQueue AccessQueue(string queueName, int openOptions, string queueManagerName, string dynamicQueueName, string alternateUserId)
        {
            return new MQQueue(this, queueName, openOptions, queueManagerName, dynamicQueueName, alternateUserId);
        }

        /// <summary>Puts one message to a queue without keeping it open (MQPUT1).</summary>
        public void Put(string queueName, string queueManagerName, MQMessage message, MQPutMessageOptions pmo)
        {
            MQObjectDescriptor od = new MQObjectDescriptor { ObjectName = queueName, ObjectQMgrName = queueManagerName };
            int cc, rc;
            // MQPUT1 opens, puts and closes in one call. message.Put adds any MQRFH2 and updates
            // the message's descriptor from the result. A null pmo becomes default options.
            message.Put((md, body) =>
            {
                int c = 0, r = 0;
                mqi.MQPUT1(hconn, od, md, pmo ?? new MQPutMessageOptions(), body.Length, body, ref c, ref r);
                return new WireOutcome { CompCode = c, Reason = r };
            }, out cc, out rc);
            // The outcome is recorded on the connection object, not on any queue.
            Outcome(cc, rc);
        }

        public void Commit()
        {
            int cc = 0, rc = 0;
            mqi.MQCMIT(hconn, ref cc, ref rc);
            Outcome(cc, rc);
        }

        public void Backout()
        {
            int cc = 0, rc = 0;
            mqi.MQBACK(hconn, ref cc, ref rc);
            Outcome(cc, rc);
        }

        /// <summary>Ends the connection: deferred messages not cancelled are put first.</summary>
        public void Disconnect()
        {
            // Disconnecting twice does nothing the second time.
            if (hconn == null) return;
            lock (deferred)
            {
                // Deferred puts run before MQDISC, while hconn is still set, because each put uses
                // its queue's connection handle. They use no-syncpoint so no unit of work holds
                // them. An MQException from one is dropped so the rest still go.
                for (int i = 0; i < deferred.Count; i++)
                {
                    try { deferredQueues[i].Put(deferred[i], new MQPutMessageOptions { Options = MQC.MQPMO_NO_SYNCPOINT }); }
                    catch (MQException) { }
                }
                deferred.Clear();
                deferredQueues.Clear();
            }
            int cc, rc;
            mqi.MQDISC(new Phconn { HConn = hconn }, out cc, out rc);
            // The handle and the cached queue manager object are cleared before the outcome check,
            // so a failed MQDISC still leaves the object disconnected.
            hconn = null;
            qmObject = null;
            Outcome(cc, rc);
        }

        public override void Close()
        {
            // Closing a connection means disconnecting it.
            Disconnect();
        }

        internal void Defer(MQQueue queue, MQMessage message)
        {
            lock (deferred)
            {
                deferred.Add(message);
                deferredQueues.Add(queue);
            }
        }

        internal void CancelDeferred(byte[] messageId)
        {
            lock (deferred)
            {
                // Walks backwards so that RemoveAt does not skip the entry after a removed one.
                // Every entry with that id is cancelled; a null or unmatched id cancels nothing.
                for (int i = deferred.Count - 1; i >= 0; i--)
                {
                    if (Equal(deferred[i].MessageId, messageId))
                    {
                        deferred.RemoveAt(i);
                        deferredQueues.RemoveAt(i);
                    }
                }
            }
        }

        private static bool Equal(byte[] a, byte[] b)
        {
            // Compares byte by byte; null on either side never matches.
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }
    }

    /// <summary>The queue manager connection the XMS V6 path uses: with service-provider queues and deferred puts.</summary>
    public class MQSPIQueueManager : MQQueueManager
    {
        public MQSPIQueueManager(string queueManagerName, Hashtable properties) : base(queueManagerName, properties) { }

        public MQSPIQueue AccessSPIQueue(string queueName, int openOptions, string queueManagerName, string dynamicQueueName, string alternateUserId)
        {
            return new MQSPIQueue(this, queueName, openOptions, queueManagerName, dynamicQueueName, alternateUserId);
        }

        /// <summary>Cancels a deferred put by the message id it was given.</summary>
        public void SPICancelDeferred(byte[] messageId)
        {
            CancelDeferred(messageId);
        }
    }

    /// <summary>An open queue.</summary>
    public class MQQueue : MQManagedObject
    {
        /// <summary>
        /// Starting buffer for gets with no size limit; a longer message is retried at its reported
        /// length.
        /// </summary>
        private const int InitialBuffer = 64 * 1024;
        /// <summary>
        /// Descriptor of the last get on this queue that did not fail. A put on another queue reads
        /// it through ContextReference to pass context.
        /// </summary>
        internal MQMessageDescriptor lastGot;

        /// <summary>
        /// Leaves the queue unopened and with no connection.
        /// </summary>
        public MQQueue() { }

        public MQQueue(MQQueueManager qMgr, string queueName, int openOptions, string queueManagerName, string dynamicQueueName, string alternateUserId)
        {
            this.qMgr = qMgr;
            MQObjectDescriptor od = new MQObjectDescriptor
            {
                ObjectType = MQC.MQOT_Q,
                ObjectName = queueName,
                ObjectQMgrName = queueManagerName,
                AlternateUserId = alternateUserId
            };
            // The dynamic name is set only when given; otherwise the descriptor keeps its default.
            if (dynamicQueueName != null) od.DynamicQName = dynamicQueueName;
            Open(od, openOptions);
        }

        /// <summary>
        /// Each of these properties makes a fresh inquiry on every read.
        /// </summary>
        public int QueueType { get { return InquireInt(MQC.MQIA_Q_TYPE); } }
        public int DefinitionType { get { return InquireInt(MQC.MQIA_DEFINITION_TYPE); } }
        public int CurrentDepth { get { return InquireInt(MQC.MQIA_CURRENT_Q_DEPTH); } }
        public int BackoutThreshold { get { return InquireInt(MQC.MQIA_BACKOUT_THRESHOLD); } }
        public string BackoutRequeueName { get { return InquireString(MQC.MQCA_BACKOUT_REQ_Q_NAME); } }

        public void Get(MQMessage message)
        {
            Get(message, new MQGetMessageOptions(), -1);
        }

        public void Get(MQMessage message, MQGetMessageOptions gmo)
        {
            Get(message, gmo, -1);
        }

        /// <summary>
        /// Gets a message into the message object (descriptor and body). With maxMsgSize, a longer message
        /// fails with MQRC_TRUNCATED_MSG_FAILED unless truncation is accepted; without, the whole message is got.
        /// The message's ids are matched as the options say (null ids match any message).
        /// </summary>
        public void Get(MQMessage message, MQGetMessageOptions gmo, int maxMsgSize)
        {
            if (hobj == null) throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HOBJ_ERROR);
            if (gmo == null) gmo = new MQGetMessageOptions();
            // A negative maxMsgSize means no limit, and the buffer starts at 64 KiB.
            int size = maxMsgSize >= 0 ? maxMsgSize : InitialBuffer;
            while (true)
            {
                // Each attempt starts from a fresh clone of the message's descriptor, because
                // MQGET writes into the descriptor it is given and a retry must match with the
                // caller's original ids.
                MQMessageDescriptor md = (MQMessageDescriptor)message.md.Clone();
                byte[] buffer = new byte[size];
                int dataLength = 0, cc = 0, rc = 0;
                Mqi.MQGET(Hconn, hobj, md, gmo, size, buffer, ref dataLength, ref cc, ref rc);
                // With no limit, a message longer than the buffer fails as truncated and reports
                // its full length, and the buffer is then reallocated to exactly that size. A
                // 100000-byte message fails at 65536 and succeeds on the second pass at 100000.
                if (rc == MQC.MQRC_TRUNCATED_MSG_FAILED && maxMsgSize < 0 && dataLength > size)
                {
                    size = dataLength;
                    continue;
                }
                // The descriptor is copied back on success or warning, and also on a truncated
                // failure so the caller can see the message's details.
                if (cc != MQC.MQCC_FAILED || rc == MQC.MQRC_TRUNCATED_MSG_FAILED)
                {
                    message.md = md;
                }
                if (cc != MQC.MQCC_FAILED)
                {
                    // With accepted truncation, dataLength can exceed the buffer, so the body is
                    // cut to the buffer size. The warning that results is thrown by Outcome only
                    // after the body is stored.
                    byte[] body = new byte[Math.Min(dataLength, size)];
                    Buffer.BlockCopy(buffer, 0, body, 0, body.Length);
                    message.SetBody(body);
                    lastGot = md;
                    // Properties are extracted only when the options ask for them in the handle;
                    // otherwise any MQRFH2 stays in the body.
                    if ((gmo.Options & MQC.MQGMO_PROPERTIES_IN_HANDLE) != 0) message.PropertiesFromBody();
                }
                Outcome(cc, rc);
                return;
            }
        }

        public void Put(MQMessage message)
        {
            Put(message, new MQPutMessageOptions());
        }

        /// <summary>
        /// Puts the message. With a pass-context option, the context of the last message got through the
        /// options' ContextReference queue is carried over.
        /// </summary>
        public void Put(MQMessage message, MQPutMessageOptions pmo)
        {
            if (hobj == null) throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HOBJ_ERROR);
            if (pmo == null) pmo = new MQPutMessageOptions();
            MQPutMessageOptions options = pmo;
            // The pass-context options are carried out here. The context of ContextReference's
            // last got descriptor is copied into this message, and the put is sent with the
            // matching set-context option instead.
            if ((pmo.Options & (MQC.MQPMO_PASS_ALL_CONTEXT | MQC.MQPMO_PASS_IDENTITY_CONTEXT)) != 0)
            {
                MQQueue from = pmo.ContextReference;
                // A missing reference queue, or one that has not yet got a message, fails with
                // MQRC_CONTEXT_HANDLE_ERROR before anything is sent.
                if (from == null || from.lastGot == null) throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_CONTEXT_HANDLE_ERROR);
                MQMessageDescriptor c = from.lastGot;
                bool all = (pmo.Options & MQC.MQPMO_PASS_ALL_CONTEXT) != 0;
                // These writes change the caller's message descriptor and remain after the put.
                message.md.UserID = c.UserID;
                message.md.AccountingToken = c.AccountingToken;
                message.md.ApplIdentityData = c.ApplIdentityData;
                int setOption = MQC.MQPMO_SET_IDENTITY_CONTEXT;
                if (all)
                {
                    message.md.PutApplType = c.PutApplType;
                    message.md.PutApplName = c.PutApplName;
                    message.md.PutDate = c.PutDate;
                    message.md.PutTime = c.PutTime;
                    message.md.ApplOriginData = c.ApplOriginData;
                    setOption = MQC.MQPMO_SET_ALL_CONTEXT;
                }
                // A new options object is built so the caller's pmo is left unchanged; only
                // Version, Options and Context are carried over.
                options = new MQPutMessageOptions
                {
                    Version = pmo.Version,
                    Options = (pmo.Options & ~(MQC.MQPMO_PASS_ALL_CONTEXT | MQC.MQPMO_PASS_IDENTITY_CONTEXT)) | setOption,
                    Context = pmo.Context
                };
            }
            int cc, rc;
            // The lambda captures options, so the substituted set-context options are the ones
            // sent.
            message.Put((md, body) =>
            {
                int c = 0, r = 0;
                Mqi.MQPUT(Hconn, hobj, md, options, body.Length, body, ref c, ref r);
                return new WireOutcome { CompCode = c, Reason = r };
            }, out cc, out rc);
            Outcome(cc, rc);
        }
    }

    /// <summary>A queue of MQSPIQueueManager: puts can be deferred (made at disconnect unless cancelled).</summary>
    public class MQSPIQueue : MQQueue
    {
        public MQSPIQueue(MQQueueManager qMgr, string queueName, int openOptions, string queueManagerName, string dynamicQueueName, string alternateUserId)
            : base(qMgr, queueName, openOptions, queueManagerName, dynamicQueueName, alternateUserId)
        {
        }

        /// <summary>
        /// Defers a put: the message gets its message id (the handle to cancel it by) and is put to this
        /// queue's destination when the connection ends, unless cancelled with SPICancelDeferred.
        /// </summary>
        public void SPIDeferredPut(MQMessage message, MQPutMessageOptions pmo)
        {
            // The id is a fresh Guid's 16 bytes at the start of an otherwise zero id, which gives
            // the caller a unique handle to cancel by.
            byte[] id = Guid.NewGuid().ToByteArray();
            byte[] msgId = new byte[MQC.MQ_MSG_ID_LENGTH];
            Buffer.BlockCopy(id, 0, msgId, 0, id.Length);
            message.MessageId = msgId;
            // A new correlation id is given now too, since the caller reads it back at once.
            if (pmo != null && (pmo.Options & MQC.MQPMO_NEW_CORREL_ID) != 0)
                message.CorrelationId = (byte[])msgId.Clone();
            // A separate output handle to the same queue name is opened now, so an open failure
            // throws here. The put itself happens in Disconnect with no-syncpoint options, so
            // pmo's other options are not applied.
            MQQueue target = qMgr.AccessQueue(Name, MQC.MQOO_OUTPUT);
            // The message object is stored by reference, so changes made to it before disconnect
            // are what gets put.
            qMgr.Defer(target, message);
        }
    }
}
