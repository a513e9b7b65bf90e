/*
 * Implements the client-side queuing verbs over a wire connection: each verb validates its
 * connection handle, turns descriptors and options into wire calls, and copies the completion
 * code, reason and results back into the caller's structures. A ManagedHconn wraps one
 * WireConnection and holds what was read at connect, a notify counter and reason that end waiting
 * gets, and asynchronous put totals that the put calls add to and MQSTAT reads and resets. A
 * handle comes only from Connect, and MQDISC stops the connection's callback dispatcher before
 * dropping the wire. Message descriptor fields pass through ToWire and FromWire, which pad or cut
 * them to fixed lengths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using QueueManager.Client;

namespace IBM.WMQ.Nmqi
{
    /// <summary>
    /// A connection of the managed client: the wire connection to the queue manager, what was read
    /// from it at connect, and the state of its asynchronous consumers (MQCB/MQCTL).
    /// </summary>
    public class ManagedHconn : Hconn
    {
        /// <summary>
        /// Shared by every connection in the process; Interlocked.Increment gives each new handle
        /// its own Value, the first being 1.
        /// </summary>
        private static int lastValue;

        /// <summary>
        /// Copies the values the wire read at connect, so later property reads never touch the
        /// wire.
        /// </summary>
        internal ManagedHconn(WireConnection wire, string userId)
        {
            Wire = wire;
            Name = wire.QueueManagerName;
            CmdLevel = wire.CommandLevel;
            SharingConversations = wire.SharingConversations;
            ConnectionId = wire.ConnectionId;
            // With no user id from the connect options, the operating-system user name of the
            // process is used.
            Uid = userId ?? Environment.UserName;
            Ccsid = 1208;
            FapLevel = 10;
            Value = Interlocked.Increment(ref lastValue);
            // Zero-filled at the tag length; nothing here fills it in.
            ConnTag = new byte[MQC.MQ_CONN_TAG_LENGTH];
            // Created before the Broken handler is attached, so the handler always finds a
            // dispatcher to forward to.
            Dispatcher = new CallbackDispatcher(this);
            // A broken wire passes its reason to the dispatcher, so consumers registered through
            // MQCB learn of it; the handler keeps this handle reachable for as long as the wire
            // holds the subscription.
            wire.Broken += reason => Dispatcher.ConnectionBroken(reason);
        }

        internal WireConnection Wire { get; private set; }
        internal CallbackDispatcher Dispatcher { get; private set; }
        /// <summary>
        /// Set by Connect to the caller's Phconn, whose HConn is in turn set to this handle.
        /// </summary>
        internal Phconn Phconn { get; set; }

        /// <summary>Raised by spiNotify: a get that is waiting on this connection ends with its reason.</summary>
        internal int NotifyCount;
        /// <summary>
        /// Written by spiNotify just before NotifyCount is bumped; Get reads it only after seeing
        /// the count change.
        /// </summary>
        internal int NotifyReason;

        // Asynchronous put status, read and reset by MQSTAT.
        internal readonly MQAsyncStatus AsyncStatus = new MQAsyncStatus();

        public string Name { get; private set; }
        public string Uid { get; private set; }
        public int Ccsid { get; private set; }
        public int CmdLevel { get; private set; }
        public int SharingConversations { get; private set; }
        public int FapLevel { get; private set; }
        public int Platform { get { return 0; } }
        public byte[] ConnTag { get; private set; }
        public byte[] ConnectionId { get; private set; }
        public int Value { get; private set; }
    }

    /// <summary>
    /// The managed-client MQI: every verb goes to the queue manager through the wire client. MQCB/MQCTL
    /// consumers are served on the client by a dispatcher thread per connection that gets and calls back.
    /// </summary>
    public class ManagedNmqiMQ : NmqiSP
    {
        // A wait longer than this is made of several wire gets so that spiNotify can end it in between.
        private const int WaitSlice = 250;

        /// <summary>
        /// Common precondition of the verbs: any Hconn that is not a ManagedHconn, null included,
        /// fails with MQRC_HCONN_ERROR, and a wire that is no longer connected fails with
        /// MQRC_CONNECTION_BROKEN; on false the caller returns at once with these codes.
        /// </summary>
        private static bool Check(Hconn hconn, out ManagedHconn h, out int compCode, out int reason)
        {
            h = hconn as ManagedHconn;
            if (h == null || !h.Wire.IsConnected)
            {
                compCode = MQC.MQCC_FAILED;
                reason = h == null ? MQC.MQRC_HCONN_ERROR : MQC.MQRC_CONNECTION_BROKEN;
                return false;
            }
            compCode = MQC.MQCC_OK;
            reason = MQC.MQRC_NONE;
            return true;
        }

        private static int HandleOf(Hobj hobj)
        {
            // A missing object maps to MQHO_NONE, so wire calls always get a handle value.
            return hobj == null ? MQC.MQHO_NONE : hobj.Handle;
        }

        // ---- connect / disconnect -------------------------------------------------------------

        public void NmqiConnect(string qMgrName, NmqiConnectOptions nmqiConnectOptions, MQConnectOptions connectOptions, Hconn parentHconn,
                                Phconn phconn, out int compCode, out int reason)
        {
            string userId = null;
            // Precedence for the user id: the security parameters first, then the NMQI identifier;
            // when both are null the handle falls back to the process user name.
            if (connectOptions != null && connectOptions.SecurityParms != null) userId = connectOptions.SecurityParms.UserId;
            if (userId == null && nmqiConnectOptions != null) userId = nmqiConnectOptions.UserIdentifier;
            Connect(qMgrName, connectOptions, userId, phconn, out compCode, out reason);
        }

        public void MQCONNX(string qMgrName, MQConnectOptions connectOptions, Phconn phconn, out int compCode, out int reason)
        {
            string userId = connectOptions != null && connectOptions.SecurityParms != null ? connectOptions.SecurityParms.UserId : null;
            Connect(qMgrName, connectOptions, userId, phconn, out compCode, out reason);
        }

        /// <summary>
        /// Picks the endpoint from the client channel definition when it has a connection name,
        /// otherwise from DefaultConnection; on failure phconn and the options are left untouched.
        /// </summary>
        private static void Connect(string qMgrName, MQConnectOptions cno, string userId, Phconn phconn, out int compCode, out int reason)
        {
            string host, channel;
            int port;
            MQChannelDefinition cd = cno != null ? cno.ClientConn : null;
            if (cd != null && !string.IsNullOrEmpty(cd.ConnectionName))
            {
                ParseConnectionName(cd.ConnectionName, out host, out port);
                channel = cd.ChannelName;
            }
            else
            {
                DefaultConnection(out host, out port, out channel);
            }
            WireResult result;
            // The queue manager name loses its surrounding spaces before it is sent; null passes
            // through as null.
            WireConnection wire = WireConnection.Connect(host, port, channel, qMgrName == null ? null : qMgrName.Trim(), userId, out result);
            compCode = result.CompCode;
            reason = result.Reason;
            if (wire == null)
            {
                // A missing wire reported as OK is turned into a failure, so the caller never sees
                // success without a handle; any failing code from the wire is returned as it came.
                if (compCode == MQC.MQCC_OK) { compCode = MQC.MQCC_FAILED; reason = MQC.MQRC_Q_MGR_NOT_AVAILABLE; }
                return;
            }
            ManagedHconn h = new ManagedHconn(wire, userId);
            h.Phconn = phconn;
            if (phconn != null) phconn.HConn = h;
            // A copy, so changes the caller makes to the returned id do not alter the handle's
            // own.
            if (cno != null) cno.ConnectionId = (byte[])h.ConnectionId.Clone();
        }

        /// <summary>"host(port)" or "host"; the port defaults to 1414.</summary>
        internal static void ParseConnectionName(string connectionName, out string host, out int port)
        {
            // Only the first entry of a comma list is used: "mqhost(1415), other(1416)" gives host
            // "mqhost", port 1415; "(1415)" gives "localhost", port 1415.
            string name = connectionName.Split(',')[0].Trim();
            int open = name.IndexOf('(');
            port = 1414;
            if (open >= 0)
            {
                int close = name.IndexOf(')', open);
                // Without a closing parenthesis the rest of the string is read as the port; a port
                // text int.Parse cannot read, such as empty "host()", throws FormatException.
                port = int.Parse(name.Substring(open + 1, (close > open ? close : name.Length) - open - 1).Trim());
                name = name.Substring(0, open).Trim();
            }
            host = name.Length == 0 ? "localhost" : name;
        }

        /// <summary>
        /// The connection when the caller names none: MQSERVER=CHANNEL/TCP/host(port) when set, else the
        /// queue manager on localhost(1414) (bindings mode reaches the queue manager there).
        /// </summary>
        internal static void DefaultConnection(out string host, out int port, out string channel)
        {
            // Example: MQSERVER "CHAN1/TCP/host(1415)" gives channel "CHAN1", host "host", port
            // 1415; the middle part is not looked at.
            string mqserver = MQClientCfg.Instance.GetStringValue(MQClientCfg.ENV_MQSERVER);
            host = "localhost";
            port = 1414;
            channel = "SYSTEM.DEF.SVRCONN";
            if (!string.IsNullOrEmpty(mqserver))
            {
                string[] parts = mqserver.Split('/');
                // With fewer than three parts every default set above is kept.
                if (parts.Length >= 3)
                {
                    channel = parts[0].Trim();
                    ParseConnectionName(parts[2], out host, out port);
                }
            }
        }

        /// <summary>
        /// Throws NmqiException instead of returning reason codes, and only when the handle is not
        /// a ManagedHconn.
        /// </summary>
        public void CheckCmdLevel(Hconn hconn)
        {
            ManagedHconn h = hconn as ManagedHconn;
            if (h == null) throw new NmqiException(MQC.MQCC_FAILED, MQC.MQRC_HCONN_ERROR);
        }

        public void MQDISC(Phconn phconn, out int compCode, out int reason)
        {
            // Check is not used here, so a handle whose wire is already broken can still be
            // disconnected.
            ManagedHconn h = phconn == null ? null : phconn.HConn as ManagedHconn;
            if (h == null)
            {
                compCode = MQC.MQCC_FAILED;
                reason = MQC.MQRC_HCONN_ERROR;
                return;
            }
            // The dispatcher stops before its wire is disconnected; phconn.HConn is left set.
            h.Dispatcher.Stop();
            h.Wire.Disconnect();
            compCode = MQC.MQCC_OK;
            reason = MQC.MQRC_NONE;
        }

        // ---- open / close ---------------------------------------------------------------------

        public void MQOPEN(Hconn hconn, ref MQObjectDescriptor mqod, int options, Phobj phobj, out int compCode, out int reason)
        {
            ManagedHconn h;
            if (!Check(hconn, out h, out compCode, out reason)) return;
            if (mqod == null) { compCode = MQC.MQCC_FAILED; reason = MQC.MQRC_OD_ERROR; return; }
            int hobj;
            string resolvedName, resolvedQMgrName;
            string objectString = mqod.ObjectString != null ? mqod.ObjectString.VSString : null;
            string selection = mqod.SelectionString != null ? mqod.SelectionString.VSString : null;
            // Names are trimmed of blanks and nulls at both ends before they are sent.
            WireResult r = h.Wire.Open(Trim(mqod.ObjectName), mqod.ObjectType, options, Trim(mqod.ObjectQMgrName), Trim(mqod.DynamicQName),
                                       objectString, selection, out hobj, out resolvedName, out resolvedQMgrName);
            compCode = r.CompCode;
            reason = r.Reason;
            // A warning still goes on to fill in the resolved names and the object handle.
            if (compCode == MQC.MQCC_FAILED) return;
            // Example: DynamicQName "APP.*" gives prefix "APP."; when the open resolves a queue to
            // "APP.X1", a name that is not the one requested, ObjectName becomes that dynamic
            // queue. A DynamicQName of only asterisks gives an empty prefix, which every resolved
            // name starts with.
            string dynamicPrefix = mqod.DynamicQName == null ? null : mqod.DynamicQName.Trim().TrimEnd('*');
            if (resolvedName != null && dynamicPrefix != null && resolvedName.StartsWith(dynamicPrefix)
                && resolvedName != Trim(mqod.ObjectName) && mqod.ObjectType == MQC.MQOT_Q)
            {
                mqod.ObjectName = resolvedName;         // a model queue: the dynamic queue made from it
            }
            mqod.ResolvedQName = resolvedName;
            mqod.ResolvedQMgrName = resolvedQMgrName;
            // Set to the object string as it was sent, not to a value returned by the wire.
            if (mqod.ResObjectString != null) mqod.ResObjectString.VSString = objectString;
            if (phobj != null) phobj.HOBJ = new HobjAdapter(hobj);
        }

        public void SpiOpen(Hconn hconn, ref MQObjectDescriptor mqod, ref SpiOpenOptions options, Phobj phobj, ref int compCode, ref int reason)
        {
            int cc, rc;
            // Null options open with 0; PropertyControl is reset to 0 afterwards whatever the
            // result.
            MQOPEN(hconn, ref mqod, options == null ? 0 : options.Options, phobj, out cc, out rc);
            compCode = cc;
            reason = rc;
            if (options != null) options.PropertyControl = 0;
        }

        public void MQCLOSE(Hconn hconn, Phobj phobj, int options, out int compCode, out int reason)
        {
            ManagedHconn h;
            if (!Check(hconn, out h, out compCode, out reason)) return;
            // A null phobj or null HOBJ closes MQHO_NONE.
            int handle = phobj == null ? MQC.MQHO_NONE : HandleOf(phobj.HOBJ);
            // The consumer for this handle is removed from the dispatcher before the close, and
            // even when the close then fails.
            h.Dispatcher.Deregister(handle);
            WireResult r = h.Wire.Close(handle, options);
            compCode = r.CompCode;
            reason = r.Reason;
            // After a successful close the handle becomes MQHO_UNUSABLE_HOBJ, so later use of the
            // same phobj fails instead of reaching a handle the wire may hand out again.
            if (compCode == MQC.MQCC_OK && phobj != null) phobj.HOBJ = new HobjAdapter(MQC.MQHO_UNUSABLE_HOBJ);
        }

        // ---- put ------------------------------------------------------------------------------

        public void MQPUT(Hconn hconn, Hobj hobj, MQMessageDescriptor mqmd, MQPutMessageOptions pmo, int bufferLength, byte[] buffer,
                          ref int compCode, ref int reason)
        {
            ManagedHconn h;
            int cc, rc;
            if (!Check(hconn, out h, out cc, out rc)) { compCode = cc; reason = rc; return; }
            // Defaults made here are local, so the caller does not see the descriptor filled in
            // when it passed null.
            if (mqmd == null) mqmd = new MQMessageDescriptor();
            if (pmo == null) pmo = new MQPutMessageOptions();
            // The body sent is the first min(bufferLength, buffer.Length) bytes.
            WireMessage msg = ToWire(mqmd, buffer, bufferLength);
            WireResult r = h.Wire.Put(HandleOf(hobj), msg, pmo.Options);
            Finish(h, mqmd, msg, pmo, r, ref compCode, ref reason);
        }

        public void MQPUT1(Hconn hconn, MQObjectDescriptor mqod, MQMessageDescriptor mqmd, MQPutMessageOptions pmo, int bufferLength,
                           byte[] buffer, ref int compCode, ref int reason)
        {
            ManagedHconn h;
            int cc, rc;
            if (!Check(hconn, out h, out cc, out rc)) { compCode = cc; reason = rc; return; }
            if (mqod == null) { compCode = MQC.MQCC_FAILED; reason = MQC.MQRC_OD_ERROR; return; }
            if (mqmd == null) mqmd = new MQMessageDescriptor();
            if (pmo == null) pmo = new MQPutMessageOptions();
            WireMessage msg = ToWire(mqmd, buffer, bufferLength);
            string resolvedName;
            WireResult r = h.Wire.Put1(Trim(mqod.ObjectName), mqod.ObjectType, Trim(mqod.ObjectQMgrName),
                                       mqod.ObjectString != null ? mqod.ObjectString.VSString : null, msg, pmo.Options, out resolvedName);
            // The resolved name is stored only when the put did not fail.
            if (r.CompCode != MQC.MQCC_FAILED) mqod.ResolvedQName = resolvedName;
            Finish(h, mqmd, msg, pmo, r, ref compCode, ref reason);
        }

        public void MQPUT(Hconn hconn, Hobj hobj, MQMessage message, MQPutMessageOptions pmo, out int compCode, out int reason)
        {
            // message.Put hands a descriptor and body to the delegate, which runs the byte-buffer
            // MQPUT and passes its codes back as a WireOutcome; compCode and reason are then set
            // by message.Put.
            message.Put((md, body) =>
            {
                int cc = 0, rc = 0;
                MQPUT(hconn, hobj, md, pmo, body.Length, body, ref cc, ref rc);
                return new WireOutcome { CompCode = cc, Reason = rc };
            }, out compCode, out reason);
        }

        /// <summary>
        /// Shared tail of both put forms: codes come from the wire result, the wire message's
        /// fields are copied back into the caller's descriptor unless the put failed, and
        /// asynchronous puts are counted for MQSTAT.
        /// </summary>
        private static void Finish(ManagedHconn h, MQMessageDescriptor mqmd, WireMessage msg, MQPutMessageOptions pmo, WireResult r,
                                   ref int compCode, ref int reason)
        {
            compCode = r.CompCode;
            reason = r.Reason;
            if (compCode != MQC.MQCC_FAILED) FromWire(msg, mqmd);
            if ((pmo.Options & MQC.MQPMO_ASYNC_RESPONSE) != 0)
            {
                // Locked because puts on several threads of one connection add to the same totals
                // that MQSTAT reads and resets.
                lock (h.AsyncStatus)
                {
                    if (compCode == MQC.MQCC_OK) h.AsyncStatus.PutSuccessCount++;
                    else if (compCode == MQC.MQCC_WARNING) h.AsyncStatus.PutWarningCount++;
                    else h.AsyncStatus.PutFailureCount++;
                    // Only the first non-OK result since the last MQSTAT is kept: puts ending OK,
                    // WARNING with reason A, then FAILED with reason B give counts 1/1/1 with
                    // WARNING and A.
                    if (compCode != MQC.MQCC_OK && h.AsyncStatus.CompCode == MQC.MQCC_OK)
                    {
                        h.AsyncStatus.CompCode = compCode;
                        h.AsyncStatus.Reason = reason;
                    }
                }
            }
        }

        public void MQSTAT(Hconn hconn, int type, MQAsyncStatus status, ref int compCode, ref int reason)
        {
            ManagedHconn h;
            int cc, rc;
            if (!Check(hconn, out h, out cc, out rc)) { compCode = cc; reason = rc; return; }
            // Read and reset under one lock, so a put counted between the copy and the reset
            // cannot be lost.
            lock (h.AsyncStatus)
            {
                status.CompCode = h.AsyncStatus.CompCode;
                status.Reason = h.AsyncStatus.Reason;
                status.PutSuccessCount = h.AsyncStatus.PutSuccessCount;
                status.PutWarningCount = h.AsyncStatus.PutWarningCount;
                status.PutFailureCount = h.AsyncStatus.PutFailureCount;
                h.AsyncStatus.CompCode = MQC.MQCC_OK;
                h.AsyncStatus.Reason = MQC.MQRC_NONE;
                h.AsyncStatus.PutSuccessCount = h.AsyncStatus.PutWarningCount = h.AsyncStatus.PutFailureCount = 0;
            }
            compCode = MQC.MQCC_OK;
            reason = MQC.MQRC_NONE;
        }

        // ---- get ------------------------------------------------------------------------------

        public void MQGET(Hconn hconn, Hobj hobj, MQMessageDescriptor mqmd, MQGetMessageOptions gmo, int bufferLength, byte[] buffer,
                          ref int dataLength, ref int compCode, ref int reason)
        {
            ManagedHconn h;
            int cc, rc;
            if (!Check(hconn, out h, out cc, out rc)) { compCode = cc; reason = rc; return; }
            if (mqmd == null) mqmd = new MQMessageDescriptor();
            if (gmo == null) gmo = new MQGetMessageOptions();
            // The get asks for no more than the caller's array can hold; a null buffer asks for
            // zero bytes.
            int maxLength = Math.Min(bufferLength, buffer == null ? 0 : buffer.Length);
            WireMessage msg;
            WireResult r = Get(h, HandleOf(hobj), mqmd, gmo, maxLength, out msg, out dataLength);
            compCode = r.CompCode;
            reason = r.Reason;
            if (msg != null)
            {
                FromWire(msg, mqmd);
                // Copies at most maxLength bytes, so a longer body cannot overrun the caller's
                // array.
                if (msg.Body != null && buffer != null) Buffer.BlockCopy(msg.Body, 0, buffer, 0, Math.Min(msg.Body.Length, maxLength));
            }
        }

        public void MQGET(Hconn hconn, Hobj hobj, MQGetMessageOptions gmo, ref MQMessage message, out int compCode, out int reason)
        {
            ManagedHconn h;
            if (!Check(hconn, out h, out compCode, out reason)) return;
            if (message == null) message = new MQMessage();
            if (gmo == null) gmo = new MQGetMessageOptions();
            // The whole message: the first get learns the length when the buffer is too small.
            int maxLength = 64 * 1024;
            // Example: a 100 KB message first fails with MQRC_TRUNCATED_MSG_FAILED and dataLength
            // 102400, more than 65536, so the get is repeated with 102400; any other result, or a
            // truncation not larger than the buffer, ends the loop.
            while (true)
            {
                WireMessage msg;
                int dataLength;
                WireResult r = Get(h, HandleOf(hobj), message.md, gmo, maxLength, out msg, out dataLength);
                if (r.Reason == MQC.MQRC_TRUNCATED_MSG_FAILED && dataLength > maxLength)
                {
                    maxLength = dataLength;
                    continue;
                }
                compCode = r.CompCode;
                reason = r.Reason;
                if (msg != null)
                {
                    FromWire(msg, message.md);
                    // A null body becomes an empty one, so the message always gets a body.
                    message.SetBody(msg.Body ?? new byte[0]);
                    // With MQGMO_PROPERTIES_IN_HANDLE the message is asked to take its properties
                    // out of the body just set.
                    if ((gmo.Options & MQC.MQGMO_PROPERTIES_IN_HANDLE) != 0) message.PropertiesFromBody();
                }
                return;
            }
        }

        /// <summary>
        /// One get. A wait is served in slices so that a spiNotify on the connection (or a broken
        /// connection) ends it with the notified reason.
        /// </summary>
        internal static WireResult Get(ManagedHconn h, int hobj, MQMessageDescriptor mqmd, MQGetMessageOptions gmo, int maxLength,
                                       out WireMessage msg, out int dataLength)
        {
            // The match values come from the caller's descriptor, which this method reads and does
            // not change.
            WireMessage match = new WireMessage { MsgId = mqmd.MsgId, CorrelId = mqmd.CorrelId, GroupId = mqmd.GroupID };
            int matchOptions = gmo.MatchOptions;
            // A null identifier matches any message.
            if (IsNone(mqmd.MsgId)) matchOptions &= ~MQC.MQMO_MATCH_MSG_ID;
            if (IsNone(mqmd.CorrelId)) matchOptions &= ~MQC.MQMO_MATCH_CORREL_ID;
            if (IsNone(mqmd.GroupID)) matchOptions &= ~MQC.MQMO_MATCH_GROUP_ID;
            // A negative WaitInterval never counts down, so such a wait goes on in slices until a
            // message, another reason, or a notify ends it.
            bool wait = (gmo.Options & MQC.MQGMO_WAIT) != 0;
            int remaining = wait ? gmo.WaitInterval : 0;
            // Snapshot taken before the first slice: only a spiNotify that comes during this call
            // ends it.
            int notified = Volatile.Read(ref h.NotifyCount);
            while (true)
            {
                // Example: WaitInterval 600 is served as slices of 250, 250 and 100; a negative
                // interval uses 250 every time; a get without wait uses 0.
                int slice = !wait ? 0 : (remaining < 0 || remaining > WaitSlice) ? WaitSlice : remaining;
                int options = wait ? gmo.Options : gmo.Options & ~MQC.MQGMO_WAIT;
                DateTime start = DateTime.UtcNow;
                WireResult r = h.Wire.Get(hobj, options, matchOptions, slice, maxLength, match, out msg, out dataLength);
                // Any result other than no message, or any get without wait, goes straight back to
                // the caller.
                if (r.Reason != MQC.MQRC_NO_MSG_AVAILABLE || !wait) return r;
                // Checked after each empty slice; msg and dataLength keep what the last wire get
                // set.
                if (Volatile.Read(ref h.NotifyCount) != notified)
                {
                    return new WireResult { CompCode = MQC.MQCC_FAILED, Reason = h.NotifyReason };
                }
                if (remaining >= 0)
                {
                    // At least the slice is counted even when the wire returns sooner, so the loop
                    // always ends: with 600 and wire gets that each return at once, three rounds
                    // are counted as 250, 250 and 100.
                    remaining -= Math.Max(slice, (int)(DateTime.UtcNow - start).TotalMilliseconds);
                    if (remaining <= 0) return r;
                }
            }
        }

        /// <summary>
        /// True for null, an empty array, or an array whose every byte is zero; any nonzero byte
        /// gives false.
        /// </summary>
        private static bool IsNone(byte[] id)
        {
            if (id == null) return true;
            foreach (byte b in id) if (b != 0) return false;
            return true;
        }

        // ---- inquire / set --------------------------------------------------------------------

        /// <summary>The length of a character attribute in the charAttrs buffer.</summary>
        internal static int CharAttrLength(int selector)
        {
            // Only two selectors have their own lengths; every other character selector is given
            // MQ_Q_NAME_LENGTH.
            switch (selector)
            {
                case MQC.MQCA_QSG_NAME: return MQC.MQ_QSG_NAME_LENGTH;
                case MQC.MQCA_Q_DESC: return MQC.MQ_Q_DESC_LENGTH;
                default: return MQC.MQ_Q_NAME_LENGTH;
            }
        }

        public void MQINQ(Hconn hconn, Hobj hobj, int selectorCount, int[] selectors, int intAttrCount, int[] intAttrs, int charAttrLength,
                          byte[] charAttrs, out int compCode, out int reason)
        {
            ManagedHconn h;
            if (!Check(hconn, out h, out compCode, out reason)) return;
            // Only the first selectorCount selectors are sent; a shorter selectors array makes
            // Array.Copy throw.
            int[] sels = new int[selectorCount];
            Array.Copy(selectors, sels, selectorCount);
            object[] values;
            WireResult r = h.Wire.Inquire(HandleOf(hobj), sels, out values);
            compCode = r.CompCode;
            reason = r.Reason;
            // With no values returned nothing is written to the caller's arrays.
            if (compCode == MQC.MQCC_FAILED || values == null) return;
            int ii = 0, cp = 0;
            // Selectors below MQCA_FIRST are integers, filled into intAttrs in order; the rest are
            // laid end to end in charAttrs. Example: selectors int, Q_DESC, int fill intAttrs[0],
            // intAttrs[1] and charAttrs bytes 0 to MQ_Q_DESC_LENGTH-1.
            for (int i = 0; i < sels.Length; i++)
            {
                if (sels[i] < MQC.MQCA_FIRST)
                {
                    // Integers past intAttrCount are counted but not stored.
                    if (ii < intAttrCount && intAttrs != null) intAttrs[ii] = Convert.ToInt32(values[i]);
                    ii++;
                }
                else
                {
                    int len = CharAttrLength(sels[i]);
                    string s = Convert.ToString(values[i]) ?? "";
                    for (int k = 0; k < len && cp + k < charAttrLength && charAttrs != null; k++)
                        charAttrs[cp + k] = (byte)(k < s.Length ? s[k] : ' ');
                    // The offset moves by the full attribute length even when the value was cut
                    // short.
                    cp += len;
                }
            }
        }

        public void MQSET(Hconn hconn, Hobj hobj, int selectorCount, int[] selectors, int intAttrCount, int[] intAttrs, int charAttrLength,
                          byte[] charAttrs, out int compCode, out int reason)
        {
            ManagedHconn h;
            if (!Check(hconn, out h, out compCode, out reason)) return;
            int[] sels = new int[selectorCount];
            object[] values = new object[selectorCount];
            int ii = 0, cp = 0;
            // Mirrors MQINQ: integers are taken from intAttrs in order and character values from
            // successive slices of charAttrs.
            for (int i = 0; i < selectorCount; i++)
            {
                sels[i] = selectors[i];
                if (sels[i] < MQC.MQCA_FIRST)
                {
                    values[i] = intAttrs[ii++];
                }
                else
                {
                    // The slice is clipped to what is left of charAttrLength; once the buffer is
                    // used up the value decodes as an empty string.
                    int len = Math.Min(CharAttrLength(sels[i]), charAttrLength - cp);
                    // Decoded as UTF-8 with trailing spaces and nulls removed, so a blank-padded
                    // "MY.Q" is sent as "MY.Q".
                    values[i] = Encoding.UTF8.GetString(charAttrs, cp, Math.Max(0, len)).TrimEnd(' ', '\0');
                    cp += len;
                }
            }
            WireResult r = h.Wire.Set(HandleOf(hobj), sels, values);
            compCode = r.CompCode;
            reason = r.Reason;
        }

        // ---- units of work --------------------------------------------------------------------

        public void MQCMIT(Hconn hconn, ref int compCode, ref int reason)
        {
            ManagedHconn h;
            int cc, rc;
            if (!Check(hconn, out h, out cc, out rc)) { compCode = cc; reason = rc; return; }
            // Commits the unit of work of this connection on the wire.
            WireResult r = h.Wire.Commit();
            compCode = r.CompCode;
            reason = r.Reason;
        }

        public void MQBACK(Hconn hconn, ref int compCode, ref int reason)
        {
            ManagedHconn h;
            int cc, rc;
            if (!Check(hconn, out h, out cc, out rc)) { compCode = cc; reason = rc; return; }
            // Backs out the unit of work of this connection on the wire.
            WireResult r = h.Wire.Backout();
            compCode = r.CompCode;
            reason = r.Reason;
        }

        // ---- subscribe / notify ---------------------------------------------------------------

        public void spiSubscribe(Hconn hconn, LpiSD spiSD, MQSubscriptionDescriptor mqsd, Phobj hobj, Phobj hsub, out int compCode, out int reason)
        {
            ManagedHconn h;
            if (!Check(hconn, out h, out compCode, out reason)) return;
            // A null subscription descriptor fails with MQRC_OPTIONS_ERROR.
            if (mqsd == null) { compCode = MQC.MQCC_FAILED; reason = MQC.MQRC_OPTIONS_ERROR; return; }
            int destination = hobj == null ? MQC.MQHO_NONE : HandleOf(hobj.HOBJ);
            int options = mqsd.Options;
            // With no destination, MQSO_MANAGED is added to the options and the handle of the
            // managed destination returned by the wire is handed back through hobj.
            if (destination == MQC.MQHO_NONE) options |= MQC.MQSO_MANAGED;
            int subHandle, managed;
            string resolved;
            WireResult r = h.Wire.Subscribe(options, Trim(mqsd.ObjectName), Str(mqsd.ObjectString), Str(mqsd.SubName), Str(mqsd.SelectionString),
                                            destination, out subHandle, out managed, out resolved);
            compCode = r.CompCode;
            reason = r.Reason;
            if (compCode == MQC.MQCC_FAILED) return;
            if (destination == MQC.MQHO_NONE && hobj != null) hobj.HOBJ = new HobjAdapter(managed);
            if (hsub != null) hsub.HOBJ = new HobjAdapter(subHandle);
            // Created when missing, so the resolved topic string always has a place to go.
            if (mqsd.ResObjectString == null) mqsd.ResObjectString = new MQCHARV();
            mqsd.ResObjectString.VSString = resolved;
        }

        public void spiNotify(Hconn hconn, ref int options, LpiNotifyDetails notifyDetails, out int compCode, out int reason)
        {
            // Check is not used, so a notify is still recorded on a connection whose wire is
            // broken.
            ManagedHconn h = hconn as ManagedHconn;
            if (h == null) { compCode = MQC.MQCC_FAILED; reason = MQC.MQRC_HCONN_ERROR; return; }
            // The reason from the notify details is used when nonzero, otherwise
            // MQRC_XWAIT_CANCELED.
            h.NotifyReason = notifyDetails != null && notifyDetails.Reason != 0 ? notifyDetails.Reason : MQC.MQRC_XWAIT_CANCELED;
            // Bumped after the reason is stored: each Get that took its snapshot earlier sees the
            // change after its next empty slice and fails with that reason; gets started later are
            // not affected.
            Interlocked.Increment(ref h.NotifyCount);
            compCode = MQC.MQCC_OK;
            reason = MQC.MQRC_NONE;
        }

        // ---- asynchronous consume -------------------------------------------------------------

        public void MQCB(Hconn hconn, int operation, MQCBD cbd, Hobj hobj, MQMessageDescriptor mqmd, MQGetMessageOptions gmo,
                         out int compCode, out int reason)
        {
            ManagedHconn h;
            if (!Check(hconn, out h, out compCode, out reason)) return;
            // Consumer registration is handled by the dispatcher, keyed by the wire handle of the
            // object.
            h.Dispatcher.Callback(operation, cbd, HandleOf(hobj), mqmd, gmo, out compCode, out reason);
        }

        public void MQCTL(Hconn hconn, int operation, MQCTLO ctlo, out int compCode, out int reason)
        {
            ManagedHconn h;
            if (!Check(hconn, out h, out compCode, out reason)) return;
            // Start, stop and similar operations go to the dispatcher thread of this connection.
            h.Dispatcher.Control(operation, out compCode, out reason);
        }

        // ---- descriptor <-> wire ----------------------------------------------------------------

        internal static string Trim(string s)
        {
            // Removes blanks and nulls from both ends; null stays null.
            return s == null ? null : s.Trim(' ', '\0');
        }

        private static string Str(MQCHARV v)
        {
            return v == null ? null : v.VSString;
        }

        internal static string Text(byte[] b)
        {
            // Decodes as UTF-8 and drops trailing spaces and nulls, so a blank-padded "REPLY.Q"
            // becomes "REPLY.Q".
            return b == null ? null : Encoding.UTF8.GetString(b).TrimEnd(' ', '\0');
        }

        internal static byte[] Field(string s, int length)
        {
            // Starts from MQMessageDescriptor.Blank(length) and copies the UTF-8 bytes in from the
            // left, cut at length; a cut can split a multi-byte character.
            byte[] b = MQMessageDescriptor.Blank(length);
            if (s != null)
            {
                byte[] t = Encoding.UTF8.GetBytes(s);
                Buffer.BlockCopy(t, 0, b, 0, Math.Min(t.Length, length));
            }
            return b;
        }

        private static byte[] Id(byte[] b, int length)
        {
            // Always exactly length bytes: shorter input is padded with zeros, longer is cut, and
            // null gives all zeros.
            byte[] id = new byte[length];
            if (b != null) Buffer.BlockCopy(b, 0, id, 0, Math.Min(b.Length, length));
            return id;
        }

        internal static WireMessage ToWire(MQMessageDescriptor md, byte[] buffer, int length)
        {
            // The body length is kept between 0 and buffer.Length, so a negative length or null
            // buffer sends an empty body.
            byte[] body = new byte[Math.Max(0, Math.Min(length, buffer == null ? 0 : buffer.Length))];
            if (body.Length > 0) Buffer.BlockCopy(buffer, 0, body, 0, body.Length);
            // Decoded as ASCII and later padded or cut to MQ_FORMAT_LENGTH.
            string format = md.Format == null ? null : Encoding.ASCII.GetString(md.Format);
            return new WireMessage
            {
                Report = md.Report, MsgType = md.MsgType, Expiry = md.Expiry, Feedback = md.Feedback, Encoding = md.Encoding,
                CodedCharSetId = md.CodedCharacterSetId, Priority = md.Priority, Persistence = md.Persistence, BackoutCount = md.BackoutCount,
                PutApplType = md.PutApplType, MsgSeqNumber = md.MsgSequenceNumber, Offset = md.Offset, MsgFlags = md.MsgFlags,
                OriginalLength = md.OriginalLength,
                Format = format == null ? null : format.PadRight(MQC.MQ_FORMAT_LENGTH).Substring(0, MQC.MQ_FORMAT_LENGTH),
                ReplyToQ = Text(md.ReplyToQueue), ReplyToQMgr = Text(md.ReplyToQueueMgr), UserIdentifier = Text(md.UserID),
                ApplIdentityData = Text(md.ApplIdentityData), PutApplName = Text(md.PutApplName), PutDate = Text(md.PutDate),
                PutTime = Text(md.PutTime), ApplOriginData = Text(md.ApplOriginData),
                MsgId = Id(md.MsgId, MQC.MQ_MSG_ID_LENGTH), CorrelId = Id(md.CorrelId, MQC.MQ_CORREL_ID_LENGTH),
                AccountingToken = Id(md.AccountingToken, MQC.MQ_ACCOUNTING_TOKEN_LENGTH), GroupId = Id(md.GroupID, MQC.MQ_GROUP_ID_LENGTH),
                Body = body
            };
        }

        /// <summary>
        /// Every descriptor field is overwritten; strings go through Field and ids through Id, so
        /// each array in the descriptor ends up at its fixed length.
        /// </summary>
        internal static void FromWire(WireMessage m, MQMessageDescriptor md)
        {
            md.Report = m.Report; md.MsgType = m.MsgType; md.Expiry = m.Expiry; md.Feedback = m.Feedback; md.Encoding = m.Encoding;
            md.CodedCharacterSetId = m.CodedCharSetId; md.Priority = m.Priority; md.Persistence = m.Persistence; md.BackoutCount = m.BackoutCount;
            md.PutApplType = m.PutApplType; md.MsgSequenceNumber = m.MsgSeqNumber; md.Offset = m.Offset; md.MsgFlags = m.MsgFlags;
            md.OriginalLength = m.OriginalLength;
            md.Format = Field(m.Format, MQC.MQ_FORMAT_LENGTH);
            md.ReplyToQueue = Field(m.ReplyToQ, MQC.MQ_Q_NAME_LENGTH);
            md.ReplyToQueueMgr = Field(m.ReplyToQMgr, MQC.MQ_Q_MGR_NAME_LENGTH);
            md.UserID = Field(m.UserIdentifier, MQC.MQ_USER_ID_LENGTH);
            md.ApplIdentityData = Field(m.ApplIdentityData, MQC.MQ_APPL_IDENTITY_DATA_LENGTH);
            md.PutApplName = Field(m.PutApplName, MQC.MQ_PUT_APPL_NAME_LENGTH);
            md.PutDate = Field(m.PutDate, MQC.MQ_PUT_DATE_LENGTH);
            md.PutTime = Field(m.PutTime, MQC.MQ_PUT_TIME_LENGTH);
            md.ApplOriginData = Field(m.ApplOriginData, MQC.MQ_APPL_ORIGIN_DATA_LENGTH);
            md.MsgId = Id(m.MsgId, MQC.MQ_MSG_ID_LENGTH);
            md.CorrelId = Id(m.CorrelId, MQC.MQ_CORREL_ID_LENGTH);
            md.AccountingToken = Id(m.AccountingToken, MQC.MQ_ACCOUNTING_TOKEN_LENGTH);
            md.GroupID = Id(m.GroupId, MQC.MQ_GROUP_ID_LENGTH);
        }
    }
}
