// Stand-in for a queue manager (outside code that can't be had here): reads its plain-text object definitions.
// One object a line: a kind, a name, then key=value attributes ('#' starts a comment line):
//   qmgr   QM1 deadq=SYSTEM.DEAD.LETTER.QUEUE cmdlevel=750 sharecnv=10 psmode=enabled|compat|disabled
//   qlocal Q1 maxdepth=5000 maxmsgl=4194304 bothresh=3 boqname=Q1.BACKOUT get=enabled put=enabled defprty=0 defpsist=no
//   qmodel SYSTEM.DEFAULT.MODEL.QUEUE deftype=tempdyn|permdyn (and the qlocal attributes the dynamic queues get)
//   topic  SYSTEM.BASE.TOPIC topicstr=
using System;
using System.Globalization;
using System.IO;
using IBM.WMQ;

namespace QueueManager
{
    /// <summary>
    /// Load reads the file line by line, builds a queue, model queue or topic (or sets
    /// queue-manager fields) for each line that is not blank or a comment, and passes each
    /// key=value to the setter for that kind; an unknown kind, key or bad number throws
    /// FormatException naming the line.
    /// </summary>
    static class Definitions
    {
        public static void Load(QMgr qm, string file)
        {
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(file))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2) throw new FormatException("line " + lineNo + ": kind and name expected");
                string kind = parts[0].ToLowerInvariant(), name = parts[1];
                LocalQueue q = null;
                TopicObject t = null;
                switch (kind)
                {
                    case "qmgr": qm.Name = name; break;
                    case "qlocal": q = new LocalQueue { Name = name }; break;
                    case "qmodel": q = new LocalQueue { Name = name, QType = MQC.MQQT_MODEL }; break;
                    case "topic": t = new TopicObject { Name = name }; break;
                    default: throw new FormatException("line " + lineNo + ": unknown kind " + parts[0]);
                }
                for (int i = 2; i < parts.Length; i++)
                {
                    int eq = parts[i].IndexOf('=');
                    if (eq <= 0) throw new FormatException("line " + lineNo + ": key=value expected: " + parts[i]);
                    string key = parts[i].Substring(0, eq).ToLowerInvariant(), value = parts[i].Substring(eq + 1);
                    if (!(q != null ? SetQueue(q, key, value) : t != null ? SetTopic(t, key, value) : SetQMgr(qm, key, value)))
                        throw new FormatException("line " + lineNo + ": unknown attribute " + key);
                }
                // A later line with the same name silently replaces the earlier object, whereas a
                // real queue manager refuses to define an object that already exists unless told
                // to replace it.
                if (q != null) qm.Queues[q.Name] = q;
                if (t != null) qm.Topics[t.Name] = t;
            }
        }

        static int Int(string v) { return int.Parse(v, CultureInfo.InvariantCulture); }

        static bool Enabled(string v)
        {
            if (v.Equals("enabled", StringComparison.OrdinalIgnoreCase)) return true;
            if (v.Equals("disabled", StringComparison.OrdinalIgnoreCase)) return false;
            throw new FormatException("enabled or disabled expected: " + v);
        }

        static bool SetQMgr(QMgr qm, string key, string value)
        {
            switch (key)
            {
                case "deadq": qm.DeadLetterQueue = value; return true;
                case "cmdlevel": qm.CommandLevel = Int(value); return true;
                case "sharecnv": qm.SharingConversations = Int(value); return true;
                case "psmode":
                    qm.PubSubMode = value == "enabled" ? MQC.MQPSM_ENABLED : value == "compat" ? MQC.MQPSM_COMPAT : MQC.MQPSM_DISABLED;
                    return true;
            }
            return false;
        }

        static bool SetQueue(LocalQueue q, string key, string value)
        {
            switch (key)
            {
                case "maxdepth": q.MaxDepth = Int(value); return true;
                case "maxmsgl": q.MaxMsgLength = Int(value); return true;
                case "bothresh": q.BackoutThreshold = Int(value); return true;
                case "boqname": q.BackoutQueue = value; return true;
                case "get": q.InhibitGet = !Enabled(value); return true;
                case "put": q.InhibitPut = !Enabled(value); return true;
                case "defprty": q.DefPriority = Int(value); return true;
                case "defpsist": q.DefPersistence = value == "yes" ? MQC.MQPER_PERSISTENT : MQC.MQPER_NOT_PERSISTENT; return true;
                case "deftype":
                    if (q.QType != MQC.MQQT_MODEL) return false;
                    q.ModelDefinitionType = value == "permdyn" ? MQC.MQQDT_PERMANENT_DYNAMIC : MQC.MQQDT_TEMPORARY_DYNAMIC;
                    return true;
            }
            return false;
        }

        static bool SetTopic(TopicObject t, string key, string value)
        {
            if (key != "topicstr") return false;
            t.TopicString = value;
            return true;
        }
    }
}
