// Stand-in for a queue manager (outside code that can't be had here): the verbs, on the objects of Objects.cs,
// written from what the callers need. One lock guards everything; a waiting get waits on it and is woken by
// every change (put, commit, backout, set, close, disconnect).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using IBM.WMQ;
using QueueManager.Client;

namespace QueueManager
{
    sealed partial class QMgr
    {
        public readonly object Lock = new object();
        public string Name = "QM1";
        public string DeadLetterQueue = "";
        public int CommandLevel = 750, SharingConversations = 10, PubSubMode = MQC.MQPSM_ENABLED;
        public readonly Dictionary<string, LocalQueue> Queues = new Dictionary<string, LocalQueue>(StringComparer.Ordinal);
        public readonly Dictionary<string, TopicObject> Topics = new Dictionary<string, TopicObject>(StringComparer.Ordinal);
        readonly Dictionary<string, Subscription> durable = new Dictionary<string, Subscription>(StringComparer.Ordinal);
        readonly List<Subscription> subscriptions = new List<Subscription>();
        long seq;
        int nextHandle, nextConn;

        static WireResult Ok() { return new WireResult(); }
        static WireResult Fail(int reason) { return new WireResult { CompCode = MQC.MQCC_FAILED, Reason = reason }; }
        static WireResult Warn(int reason) { return new WireResult { CompCode = MQC.MQCC_WARNING, Reason = reason }; }
        static bool Has(int options, int flag) { return (options & flag) != 0; }

        // ---- connections ----

        public Conn Connect(string userId)
        {
            lock (Lock)
            {
                var c = new Conn { Id = ++nextConn, UserId = string.IsNullOrEmpty(userId) ? Environment.UserName : userId };
                c.ConnectionId = new byte[24];
                byte[] name = System.Text.Encoding.ASCII.GetBytes(Name.PadRight(8).Substring(0, 8));
                name.CopyTo(c.ConnectionId, 0);
                BitConverter.GetBytes(DateTime.UtcNow.Ticks).CopyTo(c.ConnectionId, 8);
                BitConverter.GetBytes((long)c.Id).CopyTo(c.ConnectionId, 16);
                return c;
            }
        }

        /// <summary>Ends a connection: commits (disconnect) or backs out (dropped link) its unit of work, closes its handles.</summary>
        public void Disconnect(Conn c, bool commit, int reason)
        {
            lock (Lock)
            {
                if (c.EndedReason != 0) return;
                if (commit) Commit(c); else Backout(c);
                foreach (Handle h in c.Handles.Values.ToList()) CloseHandle(h, MQC.MQCO_NONE);
                foreach (Subscription s in subscriptions.Where(s => !s.Durable && s.Owner == c).ToList()) RemoveSub(s);
                c.EndedReason = reason;
                Monitor.PulseAll(Lock);
            }
        }

        // ---- open / close ----

        public WireResult Open(Conn c, string name, int type, int options, string qmName, string dynamicName, string objectString,
                               string selection, out int hobj, out string resolvedName, out string resolvedQMgr)
        {
            hobj = 0; resolvedName = null; resolvedQMgr = null;
            name = (name ?? "").Trim();
            lock (Lock)
            {
                if (c.EndedReason != 0) return Fail(c.EndedReason);
                Selector sel;
                try { sel = Selector.Parse(selection); }
                catch (FormatException) { return Fail(MQC.MQRC_SELECTOR_SYNTAX_ERROR); }
                var h = new Handle { Conn = c, Options = options, Selector = sel };
                // Only queue manager, topic and queue opens succeed here. Other object types, such
                // as namelists and process definitions, which a real queue manager can open for
                // inquire, fail with an object type error.
                if (type == MQC.MQOT_Q_MGR)
                {
                    if (sel != null) return Fail(MQC.MQRC_SELECTOR_NOT_FOR_TYPE);
                    if (name.Length > 0 && name != Name) return Fail(MQC.MQRC_UNKNOWN_OBJECT_NAME);
                    h.Kind = HandleKind.QueueManager;
                    resolvedName = Name;
                }
                else if (type == MQC.MQOT_TOPIC)
                {
                    string topic;
                    WireResult r = ResolveTopic(name, objectString, out topic);
                    if (r.CompCode != 0) return r;
                    h.Kind = HandleKind.Topic;
                    h.TopicString = topic;
                    resolvedName = name;
                }
                else if (type == MQC.MQOT_Q)
                {
                    // Any queue manager name other than this one fails here, as if no route to it
                    // existed. A real queue manager resolves such names through transmission
                    // queues or queue manager aliases.
                    if (!string.IsNullOrEmpty(qmName) && qmName.Trim().Length > 0 && qmName.Trim() != Name)
                        return Fail(MQC.MQRC_UNKNOWN_REMOTE_Q_MGR);
                    LocalQueue q;
                    if (!Queues.TryGetValue(name, out q)) return Fail(MQC.MQRC_UNKNOWN_OBJECT_NAME);
                    if (q.QType == MQC.MQQT_MODEL)
                    {
                        string dyn = DynamicName(string.IsNullOrEmpty(dynamicName) ? "AMQ.*" : dynamicName.Trim());
                        if (Queues.ContainsKey(dyn)) return Fail(MQC.MQRC_OBJECT_ALREADY_EXISTS);
                        LocalQueue made = q.CopyAs(dyn, q.ModelDefinitionType);
                        if (made.DefinitionType == MQC.MQQDT_TEMPORARY_DYNAMIC) made.Creator = h;
                        Queues[dyn] = q = made;
                    }
                    int input = MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_INPUT_SHARED | MQC.MQOO_INPUT_EXCLUSIVE;
                    if (Has(options, input))
                    {
                        if (q.Exclusive != null || (Has(options, MQC.MQOO_INPUT_EXCLUSIVE) && q.OpenInput > 0))
                            return Fail(MQC.MQRC_OBJECT_IN_USE);
                        if (Has(options, MQC.MQOO_INPUT_EXCLUSIVE)) q.Exclusive = h;
                        q.OpenInput++;
                    }
                    if (Has(options, MQC.MQOO_OUTPUT)) q.OpenOutput++;
                    h.Kind = HandleKind.Queue;
                    h.Queue = q;
                    resolvedName = q.Name;
                }
                else return Fail(MQC.MQRC_OBJECT_TYPE_ERROR);
                resolvedQMgr = Name;
                hobj = AddHandle(c, h);
                return Ok();
            }
        }

        int AddHandle(Conn c, Handle h)
        {
            h.Id = ++nextHandle;
            c.Handles[h.Id] = h;
            return h.Id;
        }

        string DynamicName(string pattern)
        {
            if (!pattern.EndsWith("*")) return pattern;
            string prefix = pattern.Substring(0, pattern.Length - 1);
            string unique = (DateTime.UtcNow.Ticks.ToString("X") + (++seq).ToString("X4"));
            string result = prefix + unique;
            return result.Length > 48 ? prefix.Substring(0, Math.Max(0, 48 - unique.Length)) + unique : result;
        }

        WireResult ResolveTopic(string topicObject, string objectString, out string topic)
        {
            topic = null;
            string baseString = "";
            if (topicObject.Length > 0)
            {
                TopicObject t;
                if (!Topics.TryGetValue(topicObject, out t)) return Fail(MQC.MQRC_UNKNOWN_OBJECT_NAME);
                baseString = t.TopicString;
            }
            string s = objectString ?? "";
            topic = baseString.Length == 0 ? s : s.Length == 0 ? baseString : baseString + "/" + s;
            if (topic.Length == 0) return Fail(MQC.MQRC_UNKNOWN_OBJECT_NAME);
            return Ok();
        }

        public WireResult Close(Conn c, int hobj, int options)
        {
            lock (Lock)
            {
                Handle h;
                if (!c.Handles.TryGetValue(hobj, out h)) return Fail(MQC.MQRC_HOBJ_ERROR);
                WireResult r = CloseHandle(h, options);
                Monitor.PulseAll(Lock);
                return r;
            }
        }

        WireResult CloseHandle(Handle h, int options)
        {
            LocalQueue q = h.Queue;
            if (h.Kind == HandleKind.Queue && q != null && !q.Deleted)
            {
                bool delete = q.DefinitionType == MQC.MQQDT_TEMPORARY_DYNAMIC && q.Creator == h;
                if (Has(options, MQC.MQCO_DELETE | MQC.MQCO_DELETE_PURGE))
                {
                    if (q.DefinitionType == MQC.MQQDT_PREDEFINED) return Fail(MQC.MQRC_OPTION_NOT_VALID_FOR_TYPE);
                    if (!Has(options, MQC.MQCO_DELETE_PURGE) && q.Messages.Count > 0 && q.DefinitionType != MQC.MQQDT_TEMPORARY_DYNAMIC)
                        return Fail(MQC.MQRC_Q_NOT_EMPTY);
                    delete = true;
                }
                Release(h);
                if (delete) DeleteQueue(q);
            }
            else if (h.Kind == HandleKind.Subscription && h.Sub != null)
            {
                h.Sub.Handles--;
                if (!h.Sub.Durable || Has(options, MQC.MQCO_REMOVE_SUB)) RemoveSub(h.Sub);
            }
            h.Closed = true;
            h.Conn.Handles.Remove(h.Id);
            return Ok();
        }

        void Release(Handle h)
        {
            LocalQueue q = h.Queue;
            if (Has(h.Options, MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_INPUT_SHARED | MQC.MQOO_INPUT_EXCLUSIVE)) q.OpenInput--;
            if (Has(h.Options, MQC.MQOO_OUTPUT)) q.OpenOutput--;
            if (q.Exclusive == h) q.Exclusive = null;
        }

        void DeleteQueue(LocalQueue q)
        {
            q.Deleted = true;
            foreach (Msg m in q.Messages)
            {
                if (m.PutBy != null) m.PutBy.UowPuts.Remove(m);
                if (m.GotBy != null) m.GotBy.UowGets.Remove(m);
            }
            q.Messages.Clear();
            LocalQueue current;
            if (Queues.TryGetValue(q.Name, out current) && current == q) Queues.Remove(q.Name);
        }

        void RemoveSub(Subscription s)
        {
            subscriptions.Remove(s);
            if (s.Durable) durable.Remove(s.Name);
            if (s.Managed && !s.Destination.Deleted) DeleteQueue(s.Destination);
        }

        // ---- put ----

        public WireResult Put(Conn c, int hobj, WireMessage msg, int options)
        {
            lock (Lock)
            {
                if (c.EndedReason != 0) return Fail(c.EndedReason);
                Handle h;
                if (!c.Handles.TryGetValue(hobj, out h)) return Fail(MQC.MQRC_HOBJ_ERROR);
                if (h.Kind != HandleKind.Queue && h.Kind != HandleKind.Topic) return Fail(MQC.MQRC_HOBJ_ERROR);
                if (!Has(h.Options, MQC.MQOO_OUTPUT)) return Fail(MQC.MQRC_NOT_OPEN_FOR_OUTPUT);
                return PutTo(c, h, msg, options);
            }
        }

        public WireResult Put1(Conn c, string name, int type, string qmName, string objectString, WireMessage msg, int options,
                               out string resolvedName)
        {
            lock (Lock)
            {
                int hobj; string rq;
                WireResult r = Open(c, name, type, MQC.MQOO_OUTPUT, qmName, null, objectString, null, out hobj, out resolvedName, out rq);
                if (r.CompCode == MQC.MQCC_FAILED) return r;
                r = PutTo(c, c.Handles[hobj], msg, options);
                CloseHandle(c.Handles[hobj], MQC.MQCO_NONE);
                return r;
            }
        }

        WireResult PutTo(Conn c, Handle h, WireMessage msg, int options)
        {
            if (msg == null) return Fail(MQC.MQRC_MD_ERROR);
            DateTime now = DateTime.UtcNow;
            if (Has(options, MQC.MQPMO_NEW_MSG_ID) || IsNone(msg.MsgId)) msg.MsgId = NewId();
            if (Has(options, MQC.MQPMO_NEW_CORREL_ID)) msg.CorrelId = NewId();
            if (msg.CorrelId == null) msg.CorrelId = new byte[24];
            if (msg.GroupId == null) msg.GroupId = new byte[24];
            if (msg.AccountingToken == null) msg.AccountingToken = new byte[32];
            bool setAll = Has(options, MQC.MQPMO_SET_ALL_CONTEXT | MQC.MQPMO_PASS_ALL_CONTEXT);
            bool setIdentity = setAll || Has(options, MQC.MQPMO_SET_IDENTITY_CONTEXT | MQC.MQPMO_PASS_IDENTITY_CONTEXT);
            if (!setAll)
            {
                msg.PutDate = now.ToString("yyyyMMdd");
                msg.PutTime = now.ToString("HHmmssff");
                if (msg.PutApplName == null) msg.PutApplName = "";
                msg.ApplOriginData = "";
            }
            if (!setIdentity)
            {
                msg.UserIdentifier = c.UserId;
                msg.ApplIdentityData = "";
            }
            if (msg.Format == null) msg.Format = "        ";
            if (msg.Body == null) msg.Body = new byte[0];
            bool syncpoint = Has(options, MQC.MQPMO_SYNCPOINT);
            // Publishing here ignores the retain option, so later subscribers never see the
            // publication. It also ignores the warn-if-no-subscribers option, so the result is OK
            // even when nothing matched. A real queue manager keeps retained publications and,
            // with that option, warns that no subscriptions matched.
            if (h.Kind == HandleKind.Topic)
            {
                foreach (Subscription s in subscriptions.ToList())
                {
                    if (!TopicMatches(s, h.TopicString)) continue;
                    if (s.Selector != null && !s.Selector.Matches(Properties.For(msg))) continue;
                    if (s.Destination.Deleted || s.Destination.InhibitPut || s.Destination.Messages.Count >= s.Destination.MaxDepth) continue;
                    Enqueue(c, s.Destination, Properties.WithTopic(Copy(msg), h.TopicString), syncpoint, now);
                }
                return Ok();
            }
            LocalQueue q = h.Queue;
            if (q.Deleted) return Fail(MQC.MQRC_Q_DELETED);
            if (q.InhibitPut) return Fail(MQC.MQRC_PUT_INHIBITED);
            if (q.Messages.Count >= q.MaxDepth) return Fail(MQC.MQRC_Q_FULL);
            if (msg.Body.Length > q.MaxMsgLength) return Fail(MQC.MQRC_MSG_TOO_BIG_FOR_Q);
            if (msg.Priority == MQC.MQPRI_PRIORITY_AS_Q_DEF) msg.Priority = q.DefPriority;
            if (msg.Persistence == MQC.MQPER_PERSISTENCE_AS_Q_DEF) msg.Persistence = q.DefPersistence;
            Enqueue(c, q, Copy(msg), syncpoint, now);
            return Ok();
        }

        void Enqueue(Conn c, LocalQueue q, WireMessage md, bool syncpoint, DateTime now)
        {
            var m = new Msg { Md = md, Seq = ++seq, Queue = q };
            if (md.Expiry > 0) m.ExpiresAt = now.AddMilliseconds(md.Expiry * 100.0);
            if (syncpoint) { m.PutBy = c; c.UowPuts.Add(m); }
            q.Messages.Add(m);
            Monitor.PulseAll(Lock);
        }

        static WireMessage Copy(WireMessage m)
        {
            var copy = (WireMessage)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(m, null);
            foreach (var f in typeof(WireMessage).GetFields())
                if (f.FieldType == typeof(byte[]) && f.GetValue(copy) != null) f.SetValue(copy, ((byte[])f.GetValue(copy)).Clone());
            return copy;
        }

        static bool IsNone(byte[] b)
        {
            if (b == null) return true;
            foreach (byte x in b) if (x != 0) return false;
            return true;
        }

        byte[] NewId()
        {
            var id = new byte[24];
            System.Text.Encoding.ASCII.GetBytes("AMQ " + Name.PadRight(8).Substring(0, 8)).CopyTo(id, 0);
            BitConverter.GetBytes(DateTime.UtcNow.Ticks ^ (++seq << 40)).CopyTo(id, 12);
            BitConverter.GetBytes((int)seq).CopyTo(id, 20);
            return id;
        }

        static bool TopicMatches(Subscription s, string topic)
        {
            if (s.CharWildcards)
            {
                string re = "^" + Regex.Escape(s.TopicString).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                return Regex.IsMatch(topic, re);
            }
            return LevelsMatch(s.TopicString.Split('/'), 0, topic.Split('/'), 0);
        }

        static bool LevelsMatch(string[] p, int i, string[] t, int j)
        {
            if (i == p.Length) return j == t.Length;
            if (p[i] == "#")
            {
                for (int k = j; k <= t.Length; k++) if (LevelsMatch(p, i + 1, t, k)) return true;
                return false;
            }
            if (j == t.Length) return false;
            if (p[i] != "+" && p[i] != t[j]) return false;
            return LevelsMatch(p, i + 1, t, j + 1);
        }
    }
}
