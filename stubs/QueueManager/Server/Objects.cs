// Stand-in for a queue manager (outside code that can't be had here): its objects (queues, topics,
// subscriptions, messages, connections and their handles), written from what the callers need.
using System;
using System.Collections.Generic;
using IBM.WMQ;
using QueueManager.Client;

namespace QueueManager
{
    sealed class Msg
    {
        public WireMessage Md;
        public LocalQueue Queue;
        public long Seq;
        public DateTime ExpiresAt = DateTime.MaxValue;
        public Conn PutBy;     // put in a unit of work not yet committed
        public Conn GotBy;     // got in a unit of work not yet committed
        public bool Available { get { return PutBy == null && GotBy == null; } }
    }

    sealed class LocalQueue
    {
        public string Name;
        public int QType = MQC.MQQT_LOCAL;
        public int DefinitionType = MQC.MQQDT_PREDEFINED;
        public int ModelDefinitionType = MQC.MQQDT_TEMPORARY_DYNAMIC;   // for a model: what it makes
        public int MaxDepth = 5000, MaxMsgLength = 4194304, BackoutThreshold, DefPriority, DefPersistence;
        public string BackoutQueue = "";
        public bool InhibitGet, InhibitPut;
        public readonly List<Msg> Messages = new List<Msg>();
        public int OpenInput, OpenOutput;
        public Handle Exclusive;
        public bool Deleted;
        public Handle Creator;   // the handle whose open made a temporary dynamic queue

        public LocalQueue CopyAs(string name, int definitionType)
        {
            return new LocalQueue
            {
                Name = name, DefinitionType = definitionType, MaxDepth = MaxDepth,
                MaxMsgLength = MaxMsgLength, BackoutThreshold = BackoutThreshold, DefPriority = DefPriority,
                DefPersistence = DefPersistence, BackoutQueue = BackoutQueue, InhibitGet = InhibitGet, InhibitPut = InhibitPut
            };
        }
    }

    sealed class TopicObject { public string Name, TopicString = ""; }

    sealed class Subscription
    {
        public string Name;               // durable subscriptions are found by it
        public string TopicString;        // may hold wildcards
        public bool CharWildcards;        // MQSO_WILDCARD_CHAR: '*' and '?'; else topic levels '#' and '+'
        public Selector Selector;
        public LocalQueue Destination;
        public bool Managed, Durable;
        public Conn Owner;                // non-durable: the connection it ends with
        public int Handles;               // open subscription handles; a durable one is in use while > 0
    }

    enum HandleKind { Queue, QueueManager, Topic, Subscription }

    sealed class Handle
    {
        public int Id;
        public HandleKind Kind;
        public Conn Conn;
        public int Options;
        public LocalQueue Queue;
        public Selector Selector;
        public string TopicString;
        public Subscription Sub;
        public Msg Cursor;                 // the message under the browse cursor
        public int CursorPriority; public long CursorSeq = -1;
        public bool Closed;
    }

    sealed class Conn
    {
        public int Id;
        public byte[] ConnectionId;
        public string UserId;
        public readonly Dictionary<int, Handle> Handles = new Dictionary<int, Handle>();
        public readonly List<Msg> UowPuts = new List<Msg>();
        public readonly List<Msg> UowGets = new List<Msg>();
        public int EndedReason;            // != 0 once the connection is gone
        public int Notified, NotifyReason; // Notify ends the gets waiting at the time with NotifyReason
    }
}
