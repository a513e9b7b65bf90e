// Stand-in for a queue manager (outside code that can't be had here): get/browse, units of work, inquire/set and
// subscribe, written from what the callers need.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IBM.WMQ;
using QueueManager.Client;

namespace QueueManager
{
    sealed partial class QMgr
    {
        // ---- get / browse ----

        public WireResult Get(Conn c, int hobj, int options, int matchOptions, int waitInterval, int maxLength, WireMessage match,
                              out WireMessage msg, out int dataLength)
        {
            msg = null; dataLength = 0;
            lock (Lock)
            {
                if (c.EndedReason != 0) return Fail(c.EndedReason);
                Handle h;
                if (!c.Handles.TryGetValue(hobj, out h) || h.Kind != HandleKind.Queue) return Fail(MQC.MQRC_HOBJ_ERROR);
                bool browse = Has(options, MQC.MQGMO_BROWSE_FIRST | MQC.MQGMO_BROWSE_NEXT | MQC.MQGMO_BROWSE_MSG_UNDER_CURSOR);
                if (browse && !Has(h.Options, MQC.MQOO_BROWSE)) return Fail(MQC.MQRC_NOT_OPEN_FOR_BROWSE);
                if (!browse && !Has(h.Options, MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_INPUT_SHARED | MQC.MQOO_INPUT_EXCLUSIVE))
                    return Fail(MQC.MQRC_NOT_OPEN_FOR_INPUT);
                bool underCursor = Has(options, MQC.MQGMO_MSG_UNDER_CURSOR | MQC.MQGMO_BROWSE_MSG_UNDER_CURSOR);
                if (Has(options, MQC.MQGMO_BROWSE_FIRST)) { h.CursorSeq = -1; h.Cursor = null; }
                DateTime deadline = !Has(options, MQC.MQGMO_WAIT) || underCursor ? DateTime.MinValue
                                  : waitInterval < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(waitInterval);
                int notified = c.Notified;
                while (true)
                {
                    if (c.EndedReason != 0) return Fail(c.EndedReason);
                    if (c.Notified != notified) return Fail(c.NotifyReason);
                    if (h.Closed) return Fail(MQC.MQRC_HOBJ_ERROR);
                    LocalQueue q = h.Queue;
                    if (q.Deleted) return Fail(MQC.MQRC_Q_DELETED);
                    if (q.InhibitGet) return Fail(MQC.MQRC_GET_INHIBITED);
                    DateTime now = DateTime.UtcNow;
                    q.Messages.RemoveAll(x => x.Available && x.ExpiresAt <= now);
                    Msg m;
                    if (underCursor)
                    {
                        m = h.Cursor;
                        if (m == null || !m.Available || !q.Messages.Contains(m)) return Fail(MQC.MQRC_NO_MSG_UNDER_CURSOR);
                    }
                    else m = Find(h, q, matchOptions, match, browse);
                    if (m != null) return Deliver(c, h, q, m, options, browse, maxLength, now, out msg, out dataLength);
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return Fail(MQC.MQRC_NO_MSG_AVAILABLE);
                    Monitor.Wait(Lock, left.TotalMilliseconds > int.MaxValue ? int.MaxValue : (int)Math.Ceiling(left.TotalMilliseconds));
                }
            }
        }

        /// <summary>The first available message in priority then arrival order that matches; for browse-next, after the cursor.</summary>
        Msg Find(Handle h, LocalQueue q, int matchOptions, WireMessage match, bool browse)
        {
            Msg best = null;
            foreach (Msg m in q.Messages)
            {
                if (!m.Available) continue;
                if (browse && h.CursorSeq >= 0 && !After(m, h.CursorPriority, h.CursorSeq)) continue;
                if (best != null && !After(best, m.Md.Priority, m.Seq)) continue;
                // Only message id, correlation id and group id are matched here. Other match
                // options, such as sequence number, offset or message token, are ignored, while a
                // real queue manager applies them.
                if (match != null)
                {
                    if (Has(matchOptions, MQC.MQMO_MATCH_MSG_ID) && !IsNone(match.MsgId) && !Same(match.MsgId, m.Md.MsgId)) continue;
                    if (Has(matchOptions, MQC.MQMO_MATCH_CORREL_ID) && !IsNone(match.CorrelId) && !Same(match.CorrelId, m.Md.CorrelId)) continue;
                    if (Has(matchOptions, MQC.MQMO_MATCH_GROUP_ID) && !IsNone(match.GroupId) && !Same(match.GroupId, m.Md.GroupId)) continue;
                }
                if (h.Selector != null && !h.Selector.Matches(Properties.For(m.Md))) continue;
                best = m;
            }
            return best;
        }

        /// <summary>True when m comes after the position (priority, seq): higher priority first, then arrival.</summary>
        static bool After(Msg m, int priority, long seqNo)
        {
            if (m.Md.Priority != priority) return m.Md.Priority < priority;
            return m.Seq > seqNo;
        }

        static bool Same(byte[] a, byte[] b)
        {
            if (a == null || b == null) return IsNone(a) && IsNone(b);
            int n = Math.Max(a.Length, b.Length);
            for (int i = 0; i < n; i++)
                if ((i < a.Length ? a[i] : 0) != (i < b.Length ? b[i] : 0)) return false;
            return true;
        }

        WireResult Deliver(Conn c, Handle h, LocalQueue q, Msg m, int options, bool browse, int maxLength, DateTime now,
                           out WireMessage msg, out int dataLength)
        {
            byte[] body = m.Md.Body ?? new byte[0];
            dataLength = body.Length;
            msg = Copy(m.Md);
            if (m.ExpiresAt != DateTime.MaxValue)
                msg.Expiry = Math.Max(1, (int)((m.ExpiresAt - now).TotalMilliseconds / 100));
            bool truncated = maxLength >= 0 && body.Length > maxLength;
            if (truncated)
            {
                msg.Body = new byte[maxLength];
                Array.Copy(body, msg.Body, maxLength);
                if (!Has(options, MQC.MQGMO_ACCEPT_TRUNCATED_MSG)) return Warn(MQC.MQRC_TRUNCATED_MSG_FAILED);
            }
            if (browse)
            {
                h.Cursor = m; h.CursorPriority = m.Md.Priority; h.CursorSeq = m.Seq;
            }
            else
            {
                bool syncpoint = Has(options, MQC.MQGMO_SYNCPOINT) ||
                                 (Has(options, MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) && m.Md.Persistence == MQC.MQPER_PERSISTENT);
                if (syncpoint) { m.GotBy = c; c.UowGets.Add(m); }
                else q.Messages.Remove(m);
                if (h.Cursor == m) h.Cursor = null;
            }
            return truncated ? Warn(MQC.MQRC_TRUNCATED_MSG_ACCEPTED) : Ok();
        }

        public WireResult Notify(Conn c, int reason)
        {
            lock (Lock)
            {
                c.NotifyReason = reason;
                c.Notified++;
                Monitor.PulseAll(Lock);
                return Ok();
            }
        }

        // ---- units of work ----

        public WireResult Commit(Conn c)
        {
            lock (Lock)
            {
                foreach (Msg m in c.UowPuts) m.PutBy = null;
                foreach (Msg m in c.UowGets) m.Queue.Messages.Remove(m);
                c.UowPuts.Clear();
                c.UowGets.Clear();
                Monitor.PulseAll(Lock);
                return Ok();
            }
        }

        public WireResult Backout(Conn c)
        {
            lock (Lock)
            {
                foreach (Msg m in c.UowPuts) m.Queue.Messages.Remove(m);
                foreach (Msg m in c.UowGets) { m.GotBy = null; m.Md.BackoutCount++; }
                c.UowPuts.Clear();
                c.UowGets.Clear();
                Monitor.PulseAll(Lock);
                return Ok();
            }
        }

        // ---- inquire / set ----

        public WireResult Inquire(Conn c, int hobj, int[] selectors, out object[] values)
        {
            values = null;
            lock (Lock)
            {
                if (c.EndedReason != 0) return Fail(c.EndedReason);
                Handle h;
                if (!c.Handles.TryGetValue(hobj, out h)) return Fail(MQC.MQRC_HOBJ_ERROR);
                if (!Has(h.Options, MQC.MQOO_INQUIRE)) return Fail(MQC.MQRC_NOT_OPEN_FOR_INQUIRE);
                selectors = selectors ?? new int[0];
                values = new object[selectors.Length];
                WireResult result = Ok();
                for (int i = 0; i < selectors.Length; i++)
                {
                    // Only the selectors listed below are answered. Any other selector, including
                    // ones a real queue manager answers for this object (such as trigger or other
                    // queue attributes), and every selector on a topic handle, gets the
                    // not-applicable value and the selector-not-for-type warning here. A real
                    // queue manager returns the actual attribute in those cases.
                    object v = h.Kind == HandleKind.QueueManager ? QMgrAttribute(selectors[i])
                             : h.Kind == HandleKind.Queue ? QueueAttribute(h.Queue, selectors[i]) : null;
                    if (v == null)
                    {
                        v = selectors[i] >= MQC.MQCA_FIRST ? (object)"" : MQC.MQIAV_NOT_APPLICABLE;
                        result = Warn(MQC.MQRC_SELECTOR_NOT_FOR_TYPE);
                    }
                    values[i] = v;
                }
                return result;
            }
        }

        object QMgrAttribute(int selector)
        {
            switch (selector)
            {
                case MQC.MQCA_Q_MGR_NAME: return Name;
                case MQC.MQCA_DEAD_LETTER_Q_NAME: return DeadLetterQueue;
                case MQC.MQCA_QSG_NAME: return "";
                case MQC.MQIA_COMMAND_LEVEL: return CommandLevel;
                // Always reports 1208. A real queue manager reports whatever coded character set
                // it is configured with.
                case MQC.MQIA_CODED_CHAR_SET_ID: return 1208;
                case MQC.MQIA_PUBSUB_MODE: return PubSubMode;
            }
            return null;
        }

        static object QueueAttribute(LocalQueue q, int selector)
        {
            switch (selector)
            {
                case MQC.MQCA_Q_NAME: return q.Name;
                case MQC.MQCA_BACKOUT_REQ_Q_NAME: return q.BackoutQueue;
                case MQC.MQIA_BACKOUT_THRESHOLD: return q.BackoutThreshold;
                case MQC.MQIA_CURRENT_Q_DEPTH: return q.Messages.Count;
                case MQC.MQIA_MAX_Q_DEPTH: return q.MaxDepth;
                case MQC.MQIA_MAX_MSG_LENGTH: return q.MaxMsgLength;
                case MQC.MQIA_OPEN_INPUT_COUNT: return q.OpenInput;
                case MQC.MQIA_INHIBIT_GET: return q.InhibitGet ? MQC.MQQA_GET_INHIBITED : MQC.MQQA_GET_ALLOWED;
                case MQC.MQIA_INHIBIT_PUT: return q.InhibitPut ? MQC.MQQA_PUT_INHIBITED : MQC.MQQA_PUT_ALLOWED;
                case MQC.MQIA_Q_TYPE: return q.QType;
                // Always reports the normal class. A real queue has a configurable non-persistent
                // message class that can also be high.
                case MQC.MQIA_NPM_CLASS: return MQC.MQNPM_CLASS_NORMAL;
                case MQC.MQIA_DEFINITION_TYPE: return q.QType == MQC.MQQT_MODEL ? q.ModelDefinitionType : q.DefinitionType;
            }
            return null;
        }

        public WireResult Set(Conn c, int hobj, int[] selectors, object[] values)
        {
            lock (Lock)
            {
                if (c.EndedReason != 0) return Fail(c.EndedReason);
                Handle h;
                if (!c.Handles.TryGetValue(hobj, out h)) return Fail(MQC.MQRC_HOBJ_ERROR);
                if (!Has(h.Options, MQC.MQOO_SET)) return Fail(MQC.MQRC_NOT_OPEN_FOR_SET);
                if (h.Kind != HandleKind.Queue || selectors == null || values == null || values.Length < selectors.Length)
                    return Fail(MQC.MQRC_SELECTOR_ERROR);
                // Only inhibit get and inhibit put can be set here. Other attributes that a real
                // queue manager lets you set on a queue, such as trigger control, trigger type,
                // trigger depth or trigger data, fail here with a selector error.
                for (int i = 0; i < selectors.Length; i++)
                    if ((selectors[i] != MQC.MQIA_INHIBIT_GET && selectors[i] != MQC.MQIA_INHIBIT_PUT) || !(values[i] is int))
                        return Fail(MQC.MQRC_SELECTOR_ERROR);
                for (int i = 0; i < selectors.Length; i++)
                {
                    if (selectors[i] == MQC.MQIA_INHIBIT_GET) h.Queue.InhibitGet = (int)values[i] == MQC.MQQA_GET_INHIBITED;
                    else h.Queue.InhibitPut = (int)values[i] == MQC.MQQA_PUT_INHIBITED;
                }
                Monitor.PulseAll(Lock);
                return Ok();
            }
        }

        // ---- subscribe ----

        public WireResult Subscribe(Conn c, int options, string objectName, string objectString, string subName, string selection,
                                    int hobjDestination, out int hsub, out int hobjManaged, out string resolvedTopic)
        {
            hsub = 0; hobjManaged = 0; resolvedTopic = null;
            objectName = (objectName ?? "").Trim();
            subName = subName == null || subName.Trim().Length == 0 ? null : subName;
            lock (Lock)
            {
                if (c.EndedReason != 0) return Fail(c.EndedReason);
                Subscription existing = null;
                if (subName != null) durable.TryGetValue(subName, out existing);
                Subscription s;
                if (Has(options, MQC.MQSO_RESUME) && !Has(options, MQC.MQSO_CREATE))
                {
                    if (existing == null) return Fail(MQC.MQRC_NO_SUBSCRIPTION);
                    if (existing.Handles > 0) return Fail(MQC.MQRC_SUBSCRIPTION_IN_USE);
                    s = existing;
                }
                else
                {
                    string topic;
                    WireResult r = ResolveTopic(objectName, objectString, out topic);
                    if (r.CompCode != 0) return r;
                    Selector sel;
                    try { sel = Selector.Parse(selection); }
                    catch (FormatException) { return Fail(MQC.MQRC_SELECTOR_SYNTAX_ERROR); }
                    if (existing != null)
                    {
                        if (!Has(options, MQC.MQSO_RESUME | MQC.MQSO_ALTER)) return Fail(MQC.MQRC_SUB_ALREADY_EXISTS);
                        if (existing.Handles > 0) return Fail(MQC.MQRC_SUBSCRIPTION_IN_USE);
                        // A durable subscription resumed with another topic or selector: the caller deletes it and subscribes again.
                        if (existing.TopicString != topic) return Fail(MQC.MQRC_DURABLE_SUB_TOPIC_CHANGED);
                        if ((existing.Selector == null ? null : existing.Selector.Text) != (sel == null ? null : sel.Text))
                            return Fail(MQC.MQRC_DURABLE_SUB_SELECTOR_CHANGED);
                        s = existing;
                    }
                    else
                    {
                        bool isDurable = Has(options, MQC.MQSO_DURABLE);
                        if (isDurable && subName == null) return Fail(MQC.MQRC_OPTIONS_ERROR);
                        s = new Subscription
                        {
                            Name = subName, TopicString = topic, Selector = sel, Durable = isDurable,
                            CharWildcards = Has(options, MQC.MQSO_WILDCARD_CHAR), Owner = isDurable ? null : c
                        };
                        if (hobjDestination == 0)
                        {
                            if (!Has(options, MQC.MQSO_MANAGED)) return Fail(MQC.MQRC_HOBJ_ERROR);
                            string qname = DynamicName(isDurable ? "SYSTEM.MANAGED.DURABLE.*" : "SYSTEM.MANAGED.NDURABLE.*");
                            LocalQueue model;
                            Queues.TryGetValue(isDurable ? "SYSTEM.DURABLE.MODEL.QUEUE" : "SYSTEM.NDURABLE.MODEL.QUEUE", out model);
                            int defType = isDurable ? MQC.MQQDT_PERMANENT_DYNAMIC : MQC.MQQDT_TEMPORARY_DYNAMIC;
                            s.Destination = model != null ? model.CopyAs(qname, defType) : new LocalQueue { Name = qname, DefinitionType = defType };
                            Queues[qname] = s.Destination;
                            s.Managed = true;
                        }
                        else
                        {
                            Handle d;
                            if (!c.Handles.TryGetValue(hobjDestination, out d) || d.Kind != HandleKind.Queue) return Fail(MQC.MQRC_HOBJ_ERROR);
                            s.Destination = d.Queue;
                        }
                        subscriptions.Add(s);
                        if (isDurable) durable[subName] = s;
                    }
                }
                if (s.Managed)
                {
                    var hq = new Handle { Conn = c, Kind = HandleKind.Queue, Queue = s.Destination,
                                          Options = MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_BROWSE | MQC.MQOO_INQUIRE };
                    s.Destination.OpenInput++;
                    hobjManaged = AddHandle(c, hq);
                }
                s.Handles++;
                hsub = AddHandle(c, new Handle { Conn = c, Kind = HandleKind.Subscription, Sub = s });
                resolvedTopic = s.TopicString;
                return Ok();
            }
        }
    }
}
