// Stand-in for a queue manager (outside code that can't be had here): one client link on the stand-in's own wire.
// Each request runs on its own thread and is answered independently, so a waiting get never blocks the link.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using IBM.WMQ;
using QueueManager.Client;

namespace QueueManager
{
    sealed class Session
    {
        readonly QMgr qm;
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly object writeLock = new object();
        Conn conn;
        volatile bool ended;

        public Session(QMgr qm, TcpClient tcp)
        {
            this.qm = qm;
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
        }

        public void Run()
        {
            try
            {
                while (!ended)
                {
                    byte[] frame = Wire.ReadFrame(stream);
                    if (frame == null) break;
                    var r = new BinaryReader(new MemoryStream(frame));
                    int id = r.ReadInt32();
                    var op = (WireOp)r.ReadByte();
                    if (op == WireOp.Connect || op == WireOp.Disconnect) Handle(id, op, r);
                    else new Thread(() => Handle(id, op, r)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
            // The link dropped without a disconnect: the unit of work is backed out.
            if (conn != null) qm.Disconnect(conn, false, MQC.MQRC_CONNECTION_BROKEN);
            try { tcp.Close(); } catch (Exception) { }
        }

        void Handle(int id, WireOp op, BinaryReader r)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(id);
            try
            {
                Execute(op, r, w);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("QueueManager: " + op + " failed: " + e);
                ms.SetLength(0);
                w.Write(id);
                Wire.WriteResult(w, new WireResult { CompCode = MQC.MQCC_FAILED, Reason = MQC.MQRC_UNEXPECTED_ERROR });
            }
            w.Flush();
            try
            {
                lock (writeLock) Wire.WriteFrame(stream, ms.ToArray());
            }
            catch (Exception) { }
            if (op == WireOp.Disconnect || (op == WireOp.Connect && conn == null))
            {
                ended = true;
                try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            }
        }

        static WireResult NotConnected() { return new WireResult { CompCode = MQC.MQCC_FAILED, Reason = MQC.MQRC_HCONN_ERROR }; }

        void Execute(WireOp op, BinaryReader r, BinaryWriter w)
        {
            if (op != WireOp.Connect && conn == null) { Wire.WriteResult(w, NotConnected()); return; }
            switch (op)
            {
                case WireOp.Connect:
                {
                    string channel = Wire.ReadString(r), qmName = Wire.ReadString(r), userId = Wire.ReadString(r);
                    string wanted = (qmName ?? "").Trim();
                    if (wanted.Length > 0 && wanted != qm.Name)
                    {
                        Wire.WriteResult(w, new WireResult { CompCode = MQC.MQCC_FAILED, Reason = MQC.MQRC_Q_MGR_NAME_ERROR });
                        return;
                    }
                    conn = qm.Connect(userId);
                    Wire.WriteResult(w, new WireResult());
                    w.Write(qm.Name); w.Write(qm.CommandLevel); w.Write(qm.SharingConversations);
                    Wire.WriteBytes(w, conn.ConnectionId);
                    return;
                }
                case WireOp.Open:
                {
                    string name = Wire.ReadString(r); int type = r.ReadInt32(); int options = r.ReadInt32();
                    string qmName = Wire.ReadString(r), dyn = Wire.ReadString(r), os = Wire.ReadString(r), sel = Wire.ReadString(r);
                    int hobj; string resolved, resolvedQm;
                    Wire.WriteResult(w, qm.Open(conn, name, type, options, qmName, dyn, os, sel, out hobj, out resolved, out resolvedQm));
                    w.Write(hobj); Wire.WriteString(w, resolved); Wire.WriteString(w, resolvedQm);
                    return;
                }
                case WireOp.Close:
                {
                    int hobj = r.ReadInt32(), options = r.ReadInt32();
                    Wire.WriteResult(w, qm.Close(conn, hobj, options));
                    return;
                }
                case WireOp.Put:
                {
                    int hobj = r.ReadInt32(); WireMessage msg = Wire.ReadMessage(r); int options = r.ReadInt32();
                    Wire.WriteResult(w, qm.Put(conn, hobj, msg, options));
                    WriteDescriptor(w, msg);
                    return;
                }
                case WireOp.Put1:
                {
                    string name = Wire.ReadString(r); int type = r.ReadInt32(); string qmName = Wire.ReadString(r), os = Wire.ReadString(r);
                    WireMessage msg = Wire.ReadMessage(r); int options = r.ReadInt32();
                    string resolved;
                    Wire.WriteResult(w, qm.Put1(conn, name, type, qmName, os, msg, options, out resolved));
                    WriteDescriptor(w, msg);
                    Wire.WriteString(w, resolved);
                    return;
                }
                case WireOp.Get:
                {
                    int hobj = r.ReadInt32(), options = r.ReadInt32(), match = r.ReadInt32(), wait = r.ReadInt32(), max = r.ReadInt32();
                    WireMessage md = Wire.ReadMessage(r);
                    WireMessage msg; int dataLength;
                    Wire.WriteResult(w, qm.Get(conn, hobj, options, match, wait, max, md, out msg, out dataLength));
                    Wire.WriteMessage(w, msg);
                    w.Write(dataLength);
                    return;
                }
                case WireOp.Inquire:
                {
                    int hobj = r.ReadInt32(); int[] selectors = Wire.ReadInts(r);
                    object[] values;
                    Wire.WriteResult(w, qm.Inquire(conn, hobj, selectors, out values));
                    Wire.WriteValues(w, values);
                    return;
                }
                case WireOp.Set:
                {
                    int hobj = r.ReadInt32(); int[] selectors = Wire.ReadInts(r); object[] values = Wire.ReadValues(r);
                    Wire.WriteResult(w, qm.Set(conn, hobj, selectors, values));
                    return;
                }
                case WireOp.Subscribe:
                {
                    int options = r.ReadInt32(); string name = Wire.ReadString(r), os = Wire.ReadString(r), subName = Wire.ReadString(r),
                        sel = Wire.ReadString(r);
                    int dest = r.ReadInt32();
                    int hsub, hobj; string resolved;
                    Wire.WriteResult(w, qm.Subscribe(conn, options, name, os, subName, sel, dest, out hsub, out hobj, out resolved));
                    w.Write(hsub); w.Write(hobj); Wire.WriteString(w, resolved);
                    return;
                }
                case WireOp.Commit: Wire.WriteResult(w, qm.Commit(conn)); return;
                case WireOp.Backout: Wire.WriteResult(w, qm.Backout(conn)); return;
                case WireOp.InquireInDoubt:
                    Wire.WriteResult(w, new WireResult());
                    w.Write(0);   // the stand-in holds no units of work in doubt
                    return;
                case WireOp.Notify: Wire.WriteResult(w, qm.Notify(conn, r.ReadInt32())); return;
                case WireOp.Disconnect:
                    qm.Disconnect(conn, true, MQC.MQRC_HCONN_ERROR);
                    Wire.WriteResult(w, new WireResult());
                    return;
            }
            Wire.WriteResult(w, new WireResult { CompCode = MQC.MQCC_FAILED, Reason = MQC.MQRC_FUNCTION_NOT_SUPPORTED });
        }

        /// <summary>The descriptor as the put left it, without the body the caller already holds.</summary>
        static void WriteDescriptor(BinaryWriter w, WireMessage msg)
        {
            if (msg == null) { Wire.WriteMessage(w, null); return; }
            byte[] body = msg.Body;
            msg.Body = null;
            Wire.WriteMessage(w, msg);
            msg.Body = body;
        }
    }
}
