// Stand-in for a queue manager (outside code that can't be had here): the queued publish/subscribe broker that
// the XMS provider-version 6 path talks to, written from the command messages that code sends. It reads the
// broker control queue and the stream queues: RegSub / DeregSub register and remove subscribers, Publish copies
// the publication to the queues of the subscribers whose topic matches, and a request gets a reply on its
// reply-to queue (with the command's own fields echoed back when it asks for a full response). Commands travel
// in an MQRFH header (name/value string) or an MQRFH2 header (<psc> folder); replies use the same header kind.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using IBM.WMQ;
using QueueManager.Client;

namespace QueueManager
{
    sealed partial class QMgr
    {
        const string ControlQueue = "SYSTEM.BROKER.CONTROL.QUEUE", DefaultStream = "SYSTEM.BROKER.DEFAULT.STREAM";
        // Registration options (MQPSRegOpts bits, as the V6 code sets them).
        const int CorrelAsId = 1, DeregAll = 64, NonPers = 1024, Pers = 2048, NoAlter = 32768, FullResp = 65536, LeaveOnly = 524288;
        const int NotRegistered = 3073;

        sealed class BrokerSub
        {
            public string Stream, Topic, QMgr, QName, SubName, UserData;
            public byte[] CorrelId;     // set when the subscriber asked for CorrelAsId
            public int Options;
        }

        readonly List<BrokerSub> brokerSubs = new List<BrokerSub>();

        public void StartBroker()
        {
            new Thread(BrokerLoop) { IsBackground = true, Name = "broker" }.Start();
        }

        void BrokerLoop()
        {
            lock (Lock)
            {
                while (true)
                {
                    var streams = new HashSet<string>(brokerSubs.Select(s => s.Stream)) { ControlQueue, DefaultStream };
                    // Commands and publications are taken in the order they were put.
                    Msg next = streams.Where(Queues.ContainsKey).SelectMany(n => Queues[n].Messages.Where(m => m.Available))
                                      .OrderBy(m => m.Seq).FirstOrDefault();
                    if (next == null)
                    {
                        Monitor.Wait(Lock);
                        continue;
                    }
                    next.Queue.Messages.Remove(next);
                    try { Command(next.Queue.Name, next.Md); }
                    catch (Exception e) when (e is FormatException || e is ArgumentException) { }   // not a broker message: dropped
                }
            }
        }

        void Command(string queue, WireMessage md)
        {
            int headerLength;
            bool rfh2;
            Dictionary<string, string> f = ReadCommand(md, out headerLength, out rfh2);
            string cmd = Field(f, "MQPSCommand");
            // Of the registration options, only CorrelAsId, DeregAll, NonPers, Pers, NoAlter,
            // FullResp and LeaveOnly change what this stub does. The rest, such as PubOnReqOnly,
            // NewPubsOnly or PersAsQueue, are acted on by the real broker, but here they are only
            // stored and echoed back in replies.
            int options = Options(Field(f, "MQPSRegOpts"));
            int reason = 0;
            // Only Publish, RegSub and DeregSub are carried out. Other broker commands, such as
            // RegPub, DeregPub, DeletePub and ReqUpdate, which the real broker handles, get
            // MQRC_FUNCTION_NOT_SUPPORTED here. So does a Publish sent to the control queue rather
            // than to a stream queue.
            if (cmd == "Publish" && queue != ControlQueue)
            {
                Publish(queue, Field(f, "MQPSTopic"), md);
            }
            else if (cmd == "RegSub" || cmd == "DeregSub")
            {
                var sub = new BrokerSub
                {
                    Stream = Field(f, "MQPSStreamName") ?? DefaultStream, Topic = Field(f, "MQPSTopic"),
                    QMgr = Field(f, "MQPSQMgrName") ?? Name, QName = Field(f, "MQPSQName") ?? md.ReplyToQ.Trim(),
                    SubName = Field(f, "MQPSSubName"), UserData = Field(f, "MQPSSubUserData"), Options = options,
                    CorrelId = (options & CorrelAsId) != 0 ? md.CorrelId : null
                };
                List<BrokerSub> same = brokerSubs.Where(s => Same(s, sub, cmd == "DeregSub" && (options & DeregAll) != 0)).ToList();
                BrokerSub known = same.FirstOrDefault();
                if (cmd == "RegSub")
                {
                    // NoAlter keeps a subscription that stands as it is (a durable one being resumed).
                    if (known == null || (options & NoAlter) == 0)
                    {
                        brokerSubs.RemoveAll(same.Contains);
                        brokerSubs.Add(known = sub);
                    }
                    // The reply tells the registration as it now stands.
                    f["MQPSTopic"] = known.Topic;
                    f["MQPSQName"] = known.QName;
                    f["MQPSQMgrName"] = known.QMgr;
                    f["MQPSSubUserData"] = known.UserData ?? "";
                    f["MQPSRegOpts"] = known.Options.ToString();
                }
                else if (known == null) reason = NotRegistered;
                else if ((options & LeaveOnly) == 0) brokerSubs.RemoveAll(same.Contains);   // LeaveOnly: the registration stays
                if (known != null && known.CorrelId != null) f["MQPSCorrelId"] = BitConverter.ToString(known.CorrelId).Replace("-", "");
            }
            else reason = MQC.MQRC_FUNCTION_NOT_SUPPORTED;
            // A request gets a reply; a message asking for action notifications (PAN/NAN) gets a report.
            int feedback = (md.Report & (reason == 0 ? MQC.MQRO_PAN : MQC.MQRO_NAN)) != 0 ? (reason == 0 ? MQC.MQFB_PAN : MQC.MQFB_NAN) : 0;
            if ((md.MsgType == MQC.MQMT_REQUEST || feedback != 0) && !string.IsNullOrEmpty(md.ReplyToQ))
                Reply(md, f, options, reason, rfh2, feedback);
        }

        // A subscription is known by its stream, topic and queue (and correlation id); DeregAll takes every topic.
        static bool Same(BrokerSub a, BrokerSub b, bool allTopics)
        {
            if (a.SubName != null || b.SubName != null) return a.SubName == b.SubName;
            return a.Stream == b.Stream && (allTopics || a.Topic == b.Topic) && a.QName == b.QName && a.QMgr == b.QMgr
                   && (a.CorrelId == null) == (b.CorrelId == null) && (a.CorrelId == null || a.CorrelId.SequenceEqual(b.CorrelId));
        }

        /// <summary>
        /// Publications go only to the subscribers registered at that moment. Publish options such
        /// as RetainPub, which the real broker honours, are not read, so nothing is kept for
        /// subscribers that register later.
        /// </summary>
        void Publish(string stream, string topic, WireMessage md)
        {
            DateTime now = DateTime.UtcNow;
            foreach (BrokerSub s in brokerSubs)
            {
                LocalQueue q;
                if (s.Stream != stream || topic == null || !TopicMatches(new Subscription { TopicString = s.Topic, CharWildcards = true }, topic)) continue;
                // A subscriber on another queue manager gets nothing here, although the real
                // broker puts to the subscriber's queue and queue manager wherever they are. A
                // local queue that is put-inhibited or already at its maximum depth is also
                // skipped, with no error or report.
                if (s.QMgr != Name || !Queues.TryGetValue(s.QName, out q) || q.InhibitPut || q.Messages.Count >= q.MaxDepth) continue;
                WireMessage copy = Copy(md);
                copy.MsgType = MQC.MQMT_DATAGRAM;
                copy.Report = MQC.MQRO_NONE;
                copy.MsgId = NewId();
                copy.CorrelId = s.CorrelId ?? new byte[24];
                if ((s.Options & NonPers) != 0) copy.Persistence = MQC.MQPER_NOT_PERSISTENT;
                if ((s.Options & Pers) != 0) copy.Persistence = MQC.MQPER_PERSISTENT;
                Enqueue(null, q, copy, false, now);
            }
        }

        void Reply(WireMessage request, Dictionary<string, string> f, int options, int reason, bool rfh2, int feedback)
        {
            LocalQueue q;
            if (!Queues.TryGetValue(request.ReplyToQ.Trim(), out q)) return;
            var reply = new Dictionary<string, string>();
            if ((options & FullResp) != 0) foreach (var kv in f) reply[kv.Key] = kv.Value;
            reply["MQPSCompCode"] = (reason == 0 ? MQC.MQCC_OK : MQC.MQCC_FAILED).ToString();
            reply["MQPSReason"] = reason.ToString();
            reply["MQPSReasonText"] = reason == 0 ? "MQRC_NONE" : reason == NotRegistered ? "MQRCCF_NOT_REGISTERED" : "MQRC_FUNCTION_NOT_SUPPORTED";
            var md = new WireMessage
            {
                MsgType = feedback != 0 ? MQC.MQMT_REPORT : MQC.MQMT_REPLY, Feedback = feedback,
                MsgId = (request.Report & MQC.MQRO_PASS_MSG_ID) != 0 ? request.MsgId : NewId(),
                CorrelId = (request.Report & MQC.MQRO_PASS_CORREL_ID) != 0 ? request.CorrelId : request.MsgId, Encoding = request.Encoding,
                CodedCharSetId = 819, Format = rfh2 ? "MQHRF2  " : "MQHRF   ", Priority = request.Priority,
                Persistence = request.Persistence, PutApplName = "broker", UserIdentifier = request.UserIdentifier,
                PutDate = DateTime.UtcNow.ToString("yyyyMMdd"), PutTime = DateTime.UtcNow.ToString("HHmmssff"),
                ReplyToQ = "", ReplyToQMgr = Name, ApplIdentityData = "", ApplOriginData = "",
                GroupId = new byte[24], AccountingToken = new byte[32],
                Body = rfh2 ? Rfh2(request.Encoding, reply) : Rfh1(request.Encoding, reply)
            };
            Enqueue(null, q, md, false, DateTime.UtcNow);
        }

        static string Field(Dictionary<string, string> f, string name)
        {
            string v;
            return f.TryGetValue(name, out v) ? v : null;
        }

        // Option fields hold a number (the flags as decimal) or option names, one name a value; replies use the names.
        static readonly string[] RegOptNames =
        {
            "CorrelAsId", "Anon", "Local", "DirectReq", "NewPubsOnly", "PubOnReqOnly", "DeregAll", "InclStreamName",
            "InformIfRet", "DupsOK", "NonPers", "Pers", "PersAsPub", "PersAsQueue", "AddName", "NoAlter", "FullResp",
            "JoinShared", "JoinExcl", "LeaveOnly", "VariableUserId", "Locked"
        };
        static readonly Dictionary<string, int> OptionNames =
            RegOptNames.Select((n, i) => new KeyValuePair<string, int>(n, 1 << i)).ToDictionary(kv => kv.Key, kv => kv.Value);

        static IEnumerable<string> OptionNamesOf(int flags)
        {
            return RegOptNames.Where((n, i) => (flags & (1 << i)) != 0);
        }

        static int Options(string value)
        {
            int flags = 0, n;
            foreach (string o in (value ?? "").Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries))
                flags |= int.TryParse(o, out n) ? n : OptionNames.TryGetValue(o, out n) ? n : 0;
            return flags;
        }

        // ---- the MQRFH and MQRFH2 headers ----

        static int ReadInt(byte[] b, int at, int encoding)
        {
            byte[] v = b.Skip(at).Take(4).ToArray();
            if ((encoding & MQC.MQENC_INTEGER_MASK) == MQC.MQENC_INTEGER_NORMAL) Array.Reverse(v);
            return BitConverter.ToInt32(v, 0);
        }

        static byte[] Int(int value, int encoding)
        {
            byte[] v = BitConverter.GetBytes(value);
            if ((encoding & MQC.MQENC_INTEGER_MASK) == MQC.MQENC_INTEGER_NORMAL) Array.Reverse(v);
            return v;
        }

        static Dictionary<string, string> ReadCommand(WireMessage md, out int length, out bool rfh2)
        {
            byte[] b = md.Body;
            if (b.Length < 36 || Encoding.ASCII.GetString(b, 0, 4) != "RFH ") throw new FormatException();
            rfh2 = ReadInt(b, 4, md.Encoding) == 2;
            length = ReadInt(b, 8, md.Encoding);
            if (length > b.Length) throw new FormatException();
            var f = new Dictionary<string, string>();
            if (!rfh2)
            {
                ParseNameValues(Encoding.UTF8.GetString(b, 32, length - 32), f);
                return f;
            }
            // MQRFH2: 36 fixed bytes, then folders, each a length and that many bytes of XML.
            for (int at = 36; at + 4 <= length; )
            {
                int len = ReadInt(b, at, md.Encoding);
                string folder = Encoding.UTF8.GetString(b, at + 4, len).TrimEnd(' ', '\0');
                at += 4 + len;
                if (!folder.StartsWith("<psc>")) continue;
                foreach (var e in System.Xml.Linq.XElement.Parse(folder).Elements())
                {
                    string name = "MQPS" + (e.Name.LocalName == "RegOpt" ? "RegOpts" : e.Name.LocalName == "Command" ? "Command" : e.Name.LocalName);
                    f[name] = f.ContainsKey(name) ? f[name] + " " + e.Value : e.Value;
                }
            }
            return f;
        }

        // name value name "quoted value" ..., a quote inside quotes doubled.
        static void ParseNameValues(string s, Dictionary<string, string> f)
        {
            var tokens = new List<string>();
            for (int i = 0; i < s.Length; )
            {
                if (s[i] == ' ' || s[i] == '\0') { i++; continue; }
                var t = new StringBuilder();
                if (s[i] == '"')
                {
                    for (i++; i < s.Length; i++)
                    {
                        if (s[i] == '"' && i + 1 < s.Length && s[i + 1] == '"') { t.Append('"'); i++; }
                        else if (s[i] == '"') { i++; break; }
                        else t.Append(s[i]);
                    }
                }
                else while (i < s.Length && s[i] != ' ' && s[i] != '\0') t.Append(s[i++]);
                tokens.Add(t.ToString());
            }
            for (int i = 0; i + 1 < tokens.Count; i += 2)
                f[tokens[i]] = f.ContainsKey(tokens[i]) ? f[tokens[i]] + " " + tokens[i + 1] : tokens[i + 1];
        }

        static byte[] Rfh1(int encoding, Dictionary<string, string> f)
        {
            var pairs = new List<string>();
            foreach (var kv in f)
            {
                if (kv.Key == "MQPSRegOpts")
                    pairs.AddRange(OptionNamesOf(Options(kv.Value)).Select(n => kv.Key + " " + n));
                else
                    pairs.Add(kv.Key + " " + (kv.Value.Length == 0 || kv.Value.Contains(" ") || kv.Value.Contains("\"")
                                              ? "\"" + kv.Value.Replace("\"", "\"\"") + "\"" : kv.Value));
            }
            string nvs = string.Join(" ", pairs);
            while (nvs.Length % 4 != 0) nvs += " ";
            var b = new List<byte>(Encoding.ASCII.GetBytes("RFH "));
            b.AddRange(Int(1, encoding));
            b.AddRange(Int(32 + nvs.Length, encoding));
            b.AddRange(Int(encoding, encoding));
            b.AddRange(Int(819, encoding));
            b.AddRange(Encoding.ASCII.GetBytes("        "));
            b.AddRange(Int(0, encoding));
            b.AddRange(Encoding.ASCII.GetBytes(nvs));
            return b.ToArray();
        }

        static byte[] Rfh2(int encoding, Dictionary<string, string> f)
        {
            var folders = new List<string>();
            folders.Add("<pscr><Completion>" + (f["MQPSCompCode"] == "0" ? "ok" : "error") + "</Completion><Response><Reason>"
                        + f["MQPSReason"] + "</Reason></Response></pscr>");
            if (f.ContainsKey("MQPSCommand"))
            {
                // A full response: the command's fields again, in a <psc> folder.
                var x = new StringBuilder("<psc>");
                foreach (var kv in f.Where(kv => !kv.Key.StartsWith("MQPSComp") && !kv.Key.StartsWith("MQPSReason")))
                {
                    string name = kv.Key.StartsWith("MQPS") ? kv.Key.Substring(4) : kv.Key;
                    if (kv.Key == "MQPSRegOpts")
                        foreach (string n in OptionNamesOf(Options(kv.Value))) x.Append("<RegOpt>" + n + "</RegOpt>");
                    else
                        x.Append("<" + name + ">" + System.Security.SecurityElement.Escape(kv.Value) + "</" + name + ">");
                }
                folders.Add(x.Append("</psc>").ToString());
            }
            var data = new List<byte>();
            foreach (string folder in folders)
            {
                string padded = folder.PadRight((folder.Length + 3) / 4 * 4);
                data.AddRange(Int(padded.Length, encoding));
                data.AddRange(Encoding.UTF8.GetBytes(padded));
            }
            var b = new List<byte>(Encoding.ASCII.GetBytes("RFH "));
            b.AddRange(Int(2, encoding));
            b.AddRange(Int(36 + data.Count, encoding));
            b.AddRange(Int(encoding, encoding));
            b.AddRange(Int(819, encoding));
            b.AddRange(Encoding.ASCII.GetBytes("        "));
            b.AddRange(Int(0, encoding));
            b.AddRange(Int(1208, encoding));
            b.AddRange(data);
            return b.ToArray();
        }
    }
}
