// Stand-in for a queue manager (outside code that can't be had here): the client half of the stand-in's own wire.
// Written from what the callers (021's Nmqi layer) need; no real protocol is imitated.
// Frames: int length + payload; requests carry an id so one connection serves several threads at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace QueueManager.Client
{
    public struct WireResult { public int CompCode; public int Reason; }

    public sealed class WireMessage
    {
        public int Report, MsgType, Expiry, Feedback, Encoding, CodedCharSetId, Priority, Persistence,
                   BackoutCount, PutApplType, MsgSeqNumber, Offset, MsgFlags, OriginalLength;
        public string Format, ReplyToQ, ReplyToQMgr, UserIdentifier, ApplIdentityData, PutApplName,
                      PutDate, PutTime, ApplOriginData;
        public byte[] MsgId, CorrelId, AccountingToken, GroupId;
        public byte[] Body;
    }

    /// <summary>The operations of the wire; shared with the server by source link.</summary>
    public enum WireOp : byte
    {
        Connect = 1, Open, Close, Put, Put1, Get, Inquire, Set, Subscribe, Commit, Backout, InquireInDoubt, Disconnect, Notify
    }

    /// <summary>Reading and writing the wire's values; shared with the server by source link.</summary>
    public static class Wire
    {
        public static void WriteString(BinaryWriter w, string s)
        {
            w.Write(s != null);
            if (s != null) w.Write(s);
        }

        public static string ReadString(BinaryReader r) { return r.ReadBoolean() ? r.ReadString() : null; }

        public static void WriteBytes(BinaryWriter w, byte[] b)
        {
            w.Write(b == null ? -1 : b.Length);
            if (b != null) w.Write(b);
        }

        public static byte[] ReadBytes(BinaryReader r)
        {
            int n = r.ReadInt32();
            return n < 0 ? null : r.ReadBytes(n);
        }

        public static void WriteResult(BinaryWriter w, WireResult res) { w.Write(res.CompCode); w.Write(res.Reason); }

        public static WireResult ReadResult(BinaryReader r) { return new WireResult { CompCode = r.ReadInt32(), Reason = r.ReadInt32() }; }

        public static void WriteMessage(BinaryWriter w, WireMessage m)
        {
            w.Write(m != null);
            if (m == null) return;
            foreach (int i in new[] { m.Report, m.MsgType, m.Expiry, m.Feedback, m.Encoding, m.CodedCharSetId, m.Priority,
                                      m.Persistence, m.BackoutCount, m.PutApplType, m.MsgSeqNumber, m.Offset, m.MsgFlags, m.OriginalLength })
                w.Write(i);
            foreach (string s in new[] { m.Format, m.ReplyToQ, m.ReplyToQMgr, m.UserIdentifier, m.ApplIdentityData, m.PutApplName,
                                         m.PutDate, m.PutTime, m.ApplOriginData })
                WriteString(w, s);
            WriteBytes(w, m.MsgId); WriteBytes(w, m.CorrelId); WriteBytes(w, m.AccountingToken); WriteBytes(w, m.GroupId);
            WriteBytes(w, m.Body);
        }

        public static WireMessage ReadMessage(BinaryReader r)
        {
            if (!r.ReadBoolean()) return null;
            var m = new WireMessage();
            m.Report = r.ReadInt32(); m.MsgType = r.ReadInt32(); m.Expiry = r.ReadInt32(); m.Feedback = r.ReadInt32();
            m.Encoding = r.ReadInt32(); m.CodedCharSetId = r.ReadInt32(); m.Priority = r.ReadInt32(); m.Persistence = r.ReadInt32();
            m.BackoutCount = r.ReadInt32(); m.PutApplType = r.ReadInt32(); m.MsgSeqNumber = r.ReadInt32(); m.Offset = r.ReadInt32();
            m.MsgFlags = r.ReadInt32(); m.OriginalLength = r.ReadInt32();
            m.Format = ReadString(r); m.ReplyToQ = ReadString(r); m.ReplyToQMgr = ReadString(r); m.UserIdentifier = ReadString(r);
            m.ApplIdentityData = ReadString(r); m.PutApplName = ReadString(r); m.PutDate = ReadString(r); m.PutTime = ReadString(r);
            m.ApplOriginData = ReadString(r);
            m.MsgId = ReadBytes(r); m.CorrelId = ReadBytes(r); m.AccountingToken = ReadBytes(r); m.GroupId = ReadBytes(r);
            m.Body = ReadBytes(r);
            return m;
        }

        public static void WriteValues(BinaryWriter w, object[] values)
        {
            w.Write(values == null ? -1 : values.Length);
            if (values == null) return;
            foreach (object v in values)
            {
                if (v is string) { w.Write((byte)1); w.Write((string)v); }
                else { w.Write((byte)0); w.Write(v == null ? 0 : Convert.ToInt32(v)); }
            }
        }

        public static object[] ReadValues(BinaryReader r)
        {
            int n = r.ReadInt32();
            if (n < 0) return null;
            var values = new object[n];
            for (int i = 0; i < n; i++) values[i] = r.ReadByte() == 1 ? (object)r.ReadString() : r.ReadInt32();
            return values;
        }

        public static void WriteInts(BinaryWriter w, int[] a)
        {
            w.Write(a == null ? -1 : a.Length);
            if (a != null) foreach (int i in a) w.Write(i);
        }

        public static int[] ReadInts(BinaryReader r)
        {
            int n = r.ReadInt32();
            if (n < 0) return null;
            var a = new int[n];
            for (int i = 0; i < n; i++) a[i] = r.ReadInt32();
            return a;
        }

        /// <summary>Writes one frame (length + payload) in a single write.</summary>
        public static void WriteFrame(Stream s, byte[] payload)
        {
            var frame = new byte[payload.Length + 4];
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
            payload.CopyTo(frame, 4);
            s.Write(frame, 0, frame.Length);
            s.Flush();
        }

        /// <summary>Reads one frame's payload; null at the end of the stream.</summary>
        public static byte[] ReadFrame(Stream s)
        {
            byte[] len = ReadFully(s, 4);
            if (len == null) return null;
            return ReadFully(s, BitConverter.ToInt32(len, 0));
        }

        static byte[] ReadFully(Stream s, int n)
        {
            var b = new byte[n];
            int got = 0;
            while (got < n)
            {
                int k = s.Read(b, got, n - got);
                if (k <= 0) return null;
                got += k;
            }
            return b;
        }
    }

    public sealed class WireConnection : IDisposable
    {
        const int MQCC_FAILED = 2;
        const int MQRC_CONNECTION_BROKEN = 2009;
        const int MQRC_Q_MGR_NOT_AVAILABLE = 2059;

        sealed class Pending { public byte[] Reply; public bool Done; }

        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly object writeLock = new object();
        readonly Dictionary<int, Pending> pending = new Dictionary<int, Pending>();
        int nextId;
        volatile bool connected;
        volatile bool disconnecting;
        int dropped;

        public string QueueManagerName { get; private set; }
        public int CommandLevel { get; private set; }
        public int SharingConversations { get; private set; }
        public byte[] ConnectionId { get; private set; }
        public bool IsConnected { get { return connected; } }
        public event Action<int> Broken;

        WireConnection(TcpClient tcp)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
            connected = true;
            var reader = new Thread(ReadLoop) { IsBackground = true, Name = "QueueManager.Client reader" };
            reader.Start();
        }

        public static WireConnection Connect(string host, int port, string channel, string qmName, string userId, out WireResult result)
        {
            TcpClient tcp;
            try
            {
                tcp = new TcpClient();
                tcp.Connect(string.IsNullOrEmpty(host) ? "localhost" : host, port);
            }
            catch (Exception)
            {
                result = new WireResult { CompCode = MQCC_FAILED, Reason = MQRC_Q_MGR_NOT_AVAILABLE };
                return null;
            }
            var conn = new WireConnection(tcp);
            BinaryReader r = conn.Call(WireOp.Connect, w => { Wire.WriteString(w, channel); Wire.WriteString(w, qmName); Wire.WriteString(w, userId); });
            if (r == null)
            {
                conn.Close();
                result = new WireResult { CompCode = MQCC_FAILED, Reason = MQRC_Q_MGR_NOT_AVAILABLE };
                return null;
            }
            result = Wire.ReadResult(r);
            if (result.CompCode == MQCC_FAILED)
            {
                conn.Close();
                return null;
            }
            conn.QueueManagerName = r.ReadString();
            conn.CommandLevel = r.ReadInt32();
            conn.SharingConversations = r.ReadInt32();
            conn.ConnectionId = Wire.ReadBytes(r);
            return conn;
        }

        public WireResult Open(string objectName, int objectType, int openOptions, string objectQMgrName, string dynamicQName,
                               string objectString, string selectionString,
                               out int hobj, out string resolvedName, out string resolvedQMgrName)
        {
            hobj = 0; resolvedName = null; resolvedQMgrName = null;
            BinaryReader r = Call(WireOp.Open, w =>
            {
                Wire.WriteString(w, objectName); w.Write(objectType); w.Write(openOptions); Wire.WriteString(w, objectQMgrName);
                Wire.WriteString(w, dynamicQName); Wire.WriteString(w, objectString); Wire.WriteString(w, selectionString);
            });
            if (r == null) return BrokenResult();
            WireResult res = Wire.ReadResult(r);
            hobj = r.ReadInt32(); resolvedName = Wire.ReadString(r); resolvedQMgrName = Wire.ReadString(r);
            return res;
        }

        public WireResult Close(int hobj, int closeOptions)
        {
            BinaryReader r = Call(WireOp.Close, w => { w.Write(hobj); w.Write(closeOptions); });
            return r == null ? BrokenResult() : Wire.ReadResult(r);
        }

        public WireResult Put(int hobj, WireMessage msg, int putOptions)
        {
            BinaryReader r = Call(WireOp.Put, w => { w.Write(hobj); Wire.WriteMessage(w, msg); w.Write(putOptions); });
            if (r == null) return BrokenResult();
            WireResult res = Wire.ReadResult(r);
            CopyDescriptor(Wire.ReadMessage(r), msg);
            return res;
        }

        public WireResult Put1(string objectName, int objectType, string objectQMgrName, string objectString,
                               WireMessage msg, int putOptions, out string resolvedName)
        {
            resolvedName = null;
            BinaryReader r = Call(WireOp.Put1, w =>
            {
                Wire.WriteString(w, objectName); w.Write(objectType); Wire.WriteString(w, objectQMgrName); Wire.WriteString(w, objectString);
                Wire.WriteMessage(w, msg); w.Write(putOptions);
            });
            if (r == null) return BrokenResult();
            WireResult res = Wire.ReadResult(r);
            CopyDescriptor(Wire.ReadMessage(r), msg);
            resolvedName = Wire.ReadString(r);
            return res;
        }

        public WireResult Get(int hobj, int getOptions, int matchOptions, int waitInterval, int maxLength, WireMessage match,
                              out WireMessage msg, out int dataLength)
        {
            msg = null; dataLength = 0;
            BinaryReader r = Call(WireOp.Get, w =>
            {
                w.Write(hobj); w.Write(getOptions); w.Write(matchOptions); w.Write(waitInterval); w.Write(maxLength);
                Wire.WriteMessage(w, match);
            });
            if (r == null) return BrokenResult();
            WireResult res = Wire.ReadResult(r);
            msg = Wire.ReadMessage(r);
            dataLength = r.ReadInt32();
            return res;
        }

        public WireResult Inquire(int hobj, int[] selectors, out object[] values)
        {
            values = null;
            BinaryReader r = Call(WireOp.Inquire, w => { w.Write(hobj); Wire.WriteInts(w, selectors); });
            if (r == null) return BrokenResult();
            WireResult res = Wire.ReadResult(r);
            values = Wire.ReadValues(r);
            return res;
        }

        public WireResult Set(int hobj, int[] selectors, object[] values)
        {
            BinaryReader r = Call(WireOp.Set, w => { w.Write(hobj); Wire.WriteInts(w, selectors); Wire.WriteValues(w, values); });
            return r == null ? BrokenResult() : Wire.ReadResult(r);
        }

        public WireResult Subscribe(int options, string objectName, string objectString, string subName, string selectionString,
                                    int hobjDestination, out int hsub, out int hobjManaged, out string resolvedObjectString)
        {
            hsub = 0; hobjManaged = 0; resolvedObjectString = null;
            BinaryReader r = Call(WireOp.Subscribe, w =>
            {
                w.Write(options); Wire.WriteString(w, objectName); Wire.WriteString(w, objectString); Wire.WriteString(w, subName);
                Wire.WriteString(w, selectionString); w.Write(hobjDestination);
            });
            if (r == null) return BrokenResult();
            WireResult res = Wire.ReadResult(r);
            hsub = r.ReadInt32(); hobjManaged = r.ReadInt32(); resolvedObjectString = Wire.ReadString(r);
            return res;
        }

        public WireResult Commit()
        {
            BinaryReader r = Call(WireOp.Commit, w => { });
            return r == null ? BrokenResult() : Wire.ReadResult(r);
        }

        public WireResult Backout()
        {
            BinaryReader r = Call(WireOp.Backout, w => { });
            return r == null ? BrokenResult() : Wire.ReadResult(r);
        }

        public WireResult InquireInDoubt(out byte[][] unitIds)
        {
            unitIds = new byte[0][];
            BinaryReader r = Call(WireOp.InquireInDoubt, w => { });
            if (r == null) return BrokenResult();
            WireResult res = Wire.ReadResult(r);
            int n = r.ReadInt32();
            unitIds = new byte[n][];
            for (int i = 0; i < n; i++) unitIds[i] = Wire.ReadBytes(r);
            return res;
        }

        /// <summary>Ends the gets waiting on this connection now (MQCC_FAILED with the reason given, e.g. 2107 for spiNotify).</summary>
        public WireResult Notify(int reason)
        {
            BinaryReader r = Call(WireOp.Notify, w => w.Write(reason));
            return r == null ? BrokenResult() : Wire.ReadResult(r);
        }

        public void Disconnect()
        {
            if (!connected) return;
            disconnecting = true;
            Call(WireOp.Disconnect, w => { });
            Close();
        }

        public void Dispose() { Disconnect(); }

        static WireResult BrokenResult() { return new WireResult { CompCode = MQCC_FAILED, Reason = MQRC_CONNECTION_BROKEN }; }

        static void CopyDescriptor(WireMessage from, WireMessage to)
        {
            if (from == null || to == null) return;
            byte[] body = to.Body;
            foreach (var f in typeof(WireMessage).GetFields()) f.SetValue(to, f.GetValue(from));
            to.Body = body;
        }

        void Close()
        {
            disconnecting = true;
            connected = false;
            try { tcp.Close(); } catch (Exception) { }
        }

        /// <summary>Sends one request and waits for its answer; null when the link is gone.</summary>
        BinaryReader Call(WireOp op, Action<BinaryWriter> args)
        {
            var p = new Pending();
            int id;
            lock (pending)
            {
                if (!connected) return null;
                id = ++nextId;
                pending[id] = p;
            }
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(id); w.Write((byte)op);
            args(w);
            w.Flush();
            try
            {
                lock (writeLock) Wire.WriteFrame(stream, ms.ToArray());
            }
            catch (Exception)
            {
                lock (pending) pending.Remove(id);
                LinkDropped();
                return null;
            }
            lock (p)
            {
                while (!p.Done) Monitor.Wait(p);
            }
            return p.Reply == null ? null : new BinaryReader(new MemoryStream(p.Reply, 4, p.Reply.Length - 4));
        }

        void ReadLoop()
        {
            try
            {
                while (true)
                {
                    byte[] frame = Wire.ReadFrame(stream);
                    if (frame == null) break;
                    int id = BitConverter.ToInt32(frame, 0);
                    Pending p;
                    lock (pending) { if (pending.TryGetValue(id, out p)) pending.Remove(id); }
                    if (p == null) continue;
                    lock (p) { p.Reply = frame; p.Done = true; Monitor.PulseAll(p); }
                }
            }
            catch (Exception) { }
            LinkDropped();
        }

        void LinkDropped()
        {
            bool first = Interlocked.Exchange(ref dropped, 1) == 0;
            connected = false;
            List<Pending> waiting;
            lock (pending) { waiting = new List<Pending>(pending.Values); pending.Clear(); }
            foreach (Pending p in waiting) lock (p) { p.Done = true; Monitor.PulseAll(p); }
            try { tcp.Close(); } catch (Exception) { }
            if (first && !disconnecting)
            {
                Action<int> broken = Broken;
                if (broken != null) broken(MQRC_CONNECTION_BROKEN);
            }
        }
    }
}
