// Stand-in sender for the multicast receiver 009 (com_ibm_rmm_receiver): no sender is part of the
// project. Written from the receiver's parsing code (PacketProcessor_ptp/_pgm, parseMTL_ptp/_pgm,
// buildNsendNAK_ptp/_pgm); it sends what the receiver parses over UDP (PTP_UDP and PGM_UDP) or raw
// IP protocol 113 (PGM_IP, needs root) and answers the NAKs it gets with repairs. All multi-byte
// fields are big-endian unless noted raw.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RmmSender
{
    /// <summary>One stream on one topic: sends data packets with consecutive sequence numbers,
    /// keeps them for repair, and listens on its own socket for the receivers' NAKs.</summary>
    public abstract class Sender : IDisposable
    {
        protected readonly Socket sock;
        protected readonly IPEndPoint dest;
        protected readonly byte[] topic;
        protected readonly byte[] localAddr;
        protected readonly Dictionary<uint, byte[]> history = new Dictionary<uint, byte[]>();
        private readonly List<uint> naked = new List<uint>();
        private readonly Thread nakThread;
        private bool announced;
        private volatile bool closed;
        private readonly int rawPort;
        private ushort fragId;

        /// <summary>Sequence number the next data packet gets.</summary>
        public uint NextSqn { get; protected set; } = 1;
        /// <summary>Oldest sequence number still repairable, advertised in every packet.</summary>
        public uint Trail { get; set; } = 1;
        /// <summary>The next this-many data packets are kept for repair but not put on the wire.</summary>
        public int DropNext { get; set; }
        /// <summary>Answer NAKs with repairs (false: only record them).</summary>
        public bool AnswerNaks { get; set; } = true;
        /// <summary>Reliable flag announced in heartbeats.</summary>
        public bool Reliable { get; set; } = true;
        /// <summary>Heartbeat announced to the receiver (seconds for PTP, milliseconds for PGM, as each receiver reads it).</summary>
        public ushort Heartbeat { get; set; } = 20;
        /// <summary>Local UDP port: source port of all packets and the port NAKs are expected on.</summary>
        public int LocalPort => rawPort != 0 ? rawPort : ((IPEndPoint)sock.LocalEndPoint).Port;
        public int Repairs { get; private set; }

        /// <param name="destination">127.0.0.1:DataPort, or group:DataPort</param>
        /// <param name="topicName">topic carried in every packet</param>
        /// <param name="local">local address to send from (and, for a group, the interface); default 127.0.0.1</param>
        /// <param name="rawPgmPort">non-zero: a raw IP protocol 113 socket, with this number as its PGM port</param>
        protected Sender(IPEndPoint destination, string topicName, IPAddress local, int rawPgmPort = 0)
        {
            rawPort = rawPgmPort;
            dest = destination;
            topic = Encoding.UTF8.GetBytes(topicName);
            local = local ?? IPAddress.Loopback;
            localAddr = local.GetAddressBytes();
            sock = rawPort != 0 ? RawPgmSocket() : new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sock.Bind(new IPEndPoint(local, 0));
            if (IsMulticast(destination.Address))
            {
                sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localAddr);
                sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
                sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0); // stays on this host
            }
            nakThread = new Thread(NakListener) { IsBackground = true, Name = "RmmSender NAK listener" };
            nakThread.Start();
        }

        [DllImport("libc", EntryPoint = "socket", SetLastError = true)] private static extern int libc_socket(int domain, int type, int protocol);
        [DllImport("libc", EntryPoint = "dup2", SetLastError = true)] private static extern int libc_dup2(int oldfd, int newfd);
        [DllImport("libc", EntryPoint = "close")] private static extern int libc_close(int fd);

        // Mono refuses raw protocol 113: a libc PGM raw socket is put on the descriptor of a Mono raw socket.
        private static Socket RawPgmSocket()
        {
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.IP);
            int fd = libc_socket(2, 3, 113);
            if (fd < 0 || libc_dup2(fd, (int)s.Handle) < 0) throw new SocketException(Marshal.GetLastWin32Error());
            libc_close(fd);
            return s;
        }

        private static bool IsMulticast(IPAddress a)
        {
            byte b = a.GetAddressBytes()[0];
            return b >= 224 && b <= 239;
        }

        /// <summary>Sends one data packet carrying these messages; returns its sequence number.</summary>
        public uint Send(params string[] messages)
        {
            var bytes = new byte[messages.Length][];
            for (int i = 0; i < messages.Length; i++) bytes[i] = Encoding.UTF8.GetBytes(messages[i]);
            return Send(bytes);
        }

        public uint Send(params byte[][] messages)
        {
            return SendData(Messages(messages));
        }

        /// <summary>Sends one message split over as many packets as fragmentSize needs; returns the last sequence number.</summary>
        public uint SendFragmented(byte[] message, int fragmentSize)
        {
            ushort id = ++fragId;
            uint sqn = 0;
            for (int off = 0; off < message.Length; off += fragmentSize)
            {
                int len = Math.Min(fragmentSize, message.Length - off);
                var part = new byte[len];
                Buffer.BlockCopy(message, off, part, 0, len);
                sqn = SendData(Fragment(id, message.Length, off, part));
            }
            return sqn;
        }

        private uint SendData(byte[] mtl)
        {
            if (!announced) { announced = true; SendHeartbeat(); }
            uint sqn = NextSqn++;
            byte[] pkt = DataPacket(sqn, mtl);
            lock (history) history[sqn] = pkt;
            if (DropNext > 0) DropNext--;
            else sock.SendTo(pkt, dest);
            return sqn;
        }

        /// <summary>Sends a kept data packet again, as it was (duplicates, out-of-order arrival).</summary>
        public void Resend(uint sqn)
        {
            byte[] pkt;
            lock (history) pkt = history[sqn];
            sock.SendTo(pkt, dest);
        }

        /// <summary>Announces the stream (lead, trail, reliability, heartbeat); PTP control packet or PGM SPM.</summary>
        public void SendHeartbeat()
        {
            sock.SendTo(HeartbeatPacket(false), dest);
        }

        /// <summary>Tells the receivers the stream is about to end, then closes the socket.</summary>
        public void Close()
        {
            sock.SendTo(HeartbeatPacket(true), dest);
            Dispose();
        }

        public void Dispose()
        {
            closed = true;
            sock.Close();
            nakThread.Join(2000);
        }

        /// <summary>Sequence numbers asked for by NAKs so far.</summary>
        public List<uint> Naked
        {
            get { lock (naked) return new List<uint>(naked); }
        }

        /// <summary>Waits until a NAK for sqn arrived.</summary>
        public bool WaitForNak(uint sqn, int timeoutMs)
        {
            lock (naked)
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (!naked.Contains(sqn))
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(naked, left)) return naked.Contains(sqn);
                }
                return true;
            }
        }

        private void NakListener()
        {
            var buf = new byte[65536];
            while (true)
            {
                int n;
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                try { n = sock.ReceiveFrom(buf, ref from); }
                catch (Exception) { if (closed) return; continue; }
                List<uint> sqns = ParseNak(buf, n);
                if (sqns == null) continue;
                lock (naked) { naked.AddRange(sqns); Monitor.PulseAll(naked); }
                if (!AnswerNaks) continue;
                foreach (uint s in sqns)
                {
                    byte[] pkt;
                    lock (history) { if (!history.TryGetValue(s, out pkt) || (int)(s - Trail) < 0) continue; }
                    try { SendRepair(s, pkt); Repairs++; } catch (Exception) { if (closed) return; }
                }
            }
        }

        protected abstract byte[] Messages(byte[][] messages);
        protected abstract byte[] Fragment(ushort id, int totalLength, int offset, byte[] part);
        protected abstract byte[] DataPacket(uint sqn, byte[] mtl);
        protected abstract byte[] HeartbeatPacket(bool end);
        protected abstract List<uint> ParseNak(byte[] buf, int len);
        protected abstract void SendRepair(uint sqn, byte[] original);

        // ---- big-endian helpers
        protected static void Put16(List<byte> b, int v) { b.Add((byte)(v >> 8)); b.Add((byte)v); }
        protected static void Put32(List<byte> b, uint v) { b.Add((byte)(v >> 24)); b.Add((byte)(v >> 16)); b.Add((byte)(v >> 8)); b.Add((byte)v); }
        protected static uint Get32(byte[] b, int i) { return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]); }
        protected static int Get16(byte[] b, int i) { return b[i] << 8 | b[i + 1]; }
    }

    /// <summary>PTP over UDP (version byte 5), the receiver's default protocol.</summary>
    public class PtpSender : Sender
    {
        /// <summary>Control packet type byte announcing the end of the stream (receiver's cpType.CP_END).</summary>
        public const byte CP_END = 1;
        private readonly ushort shortId;
        /// <summary>Group written in control packets; the receiver also multicasts its NAKs there ("0.0.0.0": none).</summary>
        public string NakGroup { get; set; } = "0.0.0.0";

        public PtpSender(IPEndPoint destination, string topicName, IPAddress local = null, ushort shortId = 1)
            : base(destination, topicName, local)
        {
            this.shortId = shortId;
        }

        // [0] 5, [1] type, [2..3] short id (raw), [4..7] source IP (raw), [8..9] NAK port
        private List<byte> Header(byte type)
        {
            var b = new List<byte> { 5, type, (byte)(shortId >> 8), (byte)shortId };
            b.AddRange(localAddr);
            Put16(b, LocalPort);
            return b;
        }

        // [Nmsgs] [Nmsgs+1 offsets: start,end1,end2...] [contOn] [newOn] [messages]
        protected override byte[] Messages(byte[][] messages)
        {
            var b = new List<byte> { (byte)messages.Length };
            int end = 0;
            Put16(b, end);
            foreach (byte[] m in messages) { end += m.Length; Put16(b, end); }
            b.Add(0); b.Add(0);
            foreach (byte[] m in messages) b.AddRange(m);
            return b.ToArray();
        }

        // First part: one message slot started by newOn (id, total length); later parts: contOn (id, total, offset).
        protected override byte[] Fragment(ushort id, int totalLength, int offset, byte[] part)
        {
            var b = new List<byte>();
            if (offset == 0)
            {
                b.Add(1); Put16(b, 0); Put16(b, part.Length);
                b.Add(0); b.Add(1);
                Put16(b, id); Put32(b, (uint)totalLength);
            }
            else
            {
                b.Add(0); Put16(b, 0);
                b.Add(1); b.Add(0);
                Put16(b, id); Put32(b, (uint)totalLength); Put32(b, (uint)offset);
            }
            b.AddRange(part);
            return b.ToArray();
        }

        // header(1) [10..13] sqn [14..17] trail [18] n_options=0 [19..20] topic length, topic, MTL
        protected override byte[] DataPacket(uint sqn, byte[] mtl)
        {
            var b = Header(1);
            Put32(b, sqn); Put32(b, Trail); b.Add(0);
            Put16(b, topic.Length); b.AddRange(topic);
            b.AddRange(mtl);
            return b.ToArray();
        }

        // header(2) [10..13] lead [14..17] trail [18] urgent=0 [19..20] topic length, topic,
        // heartbeat (s), reliable, cp_type, group length, group as dotted text
        protected override byte[] HeartbeatPacket(bool end)
        {
            var b = Header(2);
            Put32(b, NextSqn - 1); Put32(b, Trail); b.Add(0);
            Put16(b, topic.Length); b.AddRange(topic);
            Put16(b, Heartbeat); b.Add((byte)(Reliable ? 1 : 0)); b.Add(end ? CP_END : (byte)0);
            byte[] g = Encoding.ASCII.GetBytes(NakGroup);
            Put16(b, g.Length); b.AddRange(g);
            return b.ToArray();
        }

        // 5 3 [2..9 as in our header] (start, count)*
        protected override List<uint> ParseNak(byte[] buf, int len)
        {
            if (len < 18 || buf[0] != 5 || (buf[1] & 0x0F) != 3) return null;
            List<byte> h = Header(3);
            for (int i = 2; i < 10; i++) if (buf[i] != h[i]) return null;
            var sqns = new List<uint>();
            for (int p = 10; p + 8 <= len; p += 8)
            {
                uint start = Get32(buf, p), count = Get32(buf, p + 4);
                for (uint k = 0; k < count; k++) sqns.Add(start + k);
            }
            return sqns;
        }

        // PTP has no repair type: the kept packet goes out again.
        protected override void SendRepair(uint sqn, byte[] original)
        {
            sock.SendTo(original, dest);
        }
    }

    /// <summary>PGM carried as UDP payload (receiver protocol PGM_UDP).</summary>
    public class PgmSender : Sender
    {
        public const byte SPM = 0x00, ODATA = 0x04, RDATA = 0x05, NAK = 0x08, NCF = 0x0A;
        public const byte OPT_LENGTH = 0x00, OPT_NAK_LIST = 0x02, OPT_JOIN = 0x03, OPT_END = 0x0E, OPT_NAMES = 0x22;
        private const byte OPT_LAST = 0x80;
        private readonly byte optPresent;
        private readonly uint gsiHigh;
        private uint spmSqn;
        private readonly bool raw;
        /// <summary>Group announced in the SPM join option (0.0.0.0: none).</summary>
        public IPAddress Group { get; set; } = IPAddress.Any;

        /// <param name="optionPresentBit">0x01, or 0x80 for a receiver configured with PGMOPTIONSET=pgmrfc</param>
        /// <param name="rawIpPort">non-zero: PGM over raw IP (receiver protocol PGM_IP) with this source port</param>
        public PgmSender(IPEndPoint destination, string topicName, IPAddress local = null, uint gsi = 0x0A0B0C0D, byte optionPresentBit = 0x01, int rawIpPort = 0)
            : base(destination, topicName, local, rawIpPort)
        {
            raw = rawIpPort != 0;
            gsiHigh = gsi;
            optPresent = optionPresentBit;
            Heartbeat = 20000;
        }

        // [0..1] source port [2..3] destination port (the receiver's DataPort) [4] type [5] options
        // [6..7] checksum [8..13] GSI (last two bytes: the port NAKs go to) [14..15] TSDU length
        private List<byte> Header(byte type, byte options)
        {
            var b = new List<byte>();
            Put16(b, LocalPort); Put16(b, dest.Port);
            b.Add(type); b.Add(options); b.Add(0); b.Add(0);
            Put32(b, gsiHigh); Put16(b, LocalPort);
            Put16(b, 0);
            return b;
        }

        // [Nmsgs u16] [mtag=0] ([len u16] [bytes])*
        protected override byte[] Messages(byte[][] messages)
        {
            var b = new List<byte>();
            Put16(b, messages.Length); b.Add(0);
            foreach (byte[] m in messages) { Put16(b, m.Length); b.AddRange(m); }
            return b.ToArray();
        }

        // [1 u16] [mtag=1] [msgID u32] [total u32] [offset u32] [len u16] [bytes]
        protected override byte[] Fragment(ushort id, int totalLength, int offset, byte[] part)
        {
            var b = new List<byte>();
            Put16(b, 1); b.Add(1);
            Put32(b, id); Put32(b, (uint)totalLength); Put32(b, (uint)offset);
            Put16(b, part.Length); b.AddRange(part);
            return b.ToArray();
        }

        private void TopicOption(List<byte> b, bool last)
        {
            b.Add((byte)(OPT_NAMES | (last ? OPT_LAST : 0))); b.Add((byte)(4 + topic.Length)); b.Add(0); b.Add(0);
            b.AddRange(topic);
        }

        // header(ODATA) [16..19] sqn [20..23] trail, OPT_LENGTH, OPT_NAMES (topic), version 0, MTL
        protected override byte[] DataPacket(uint sqn, byte[] mtl)
        {
            var b = Header(ODATA, optPresent);
            Put32(b, sqn); Put32(b, Trail);
            b.Add(OPT_LENGTH); b.Add(4); Put16(b, 4 + 4 + topic.Length);
            TopicOption(b, true);
            b.Add(0);
            b.AddRange(mtl);
            return Sum(b.ToArray());
        }

        // header(SPM) [16..19] spm sqn [20..23] trail [24..27] lead [28..29] AFI 1 [32..35] path NLA,
        // OPT_LENGTH, OPT_JOIN (group, reliable, heartbeat), [OPT_END], OPT_NAMES (topic, last)
        protected override byte[] HeartbeatPacket(bool end)
        {
            var b = Header(SPM, optPresent);
            Put32(b, ++spmSqn); Put32(b, Trail); Put32(b, NextSqn - 1);
            Put16(b, 1); Put16(b, 0); b.AddRange(localAddr);
            int optLen = 4 + 12 + (end ? 4 : 0) + 4 + topic.Length;
            b.Add(OPT_LENGTH); b.Add(4); Put16(b, optLen);
            b.Add(OPT_JOIN); b.Add(12); b.Add(0); b.Add(0);
            b.Add(4); b.AddRange(Group.GetAddressBytes()); b.Add((byte)(Reliable ? 1 : 0)); Put16(b, Heartbeat);
            if (end) { b.Add(OPT_END); b.Add(4); b.Add(0); b.Add(0); }
            TopicOption(b, true);
            return Sum(b.ToArray());
        }

        // PGM over IP carries the Internet checksum of the PGM packet at [6..7]; over UDP it stays 0.
        private byte[] Sum(byte[] p)
        {
            if (!raw) return p;
            p[6] = 0; p[7] = 0;
            uint sum = 0;
            for (int i = 0; i < p.Length; i += 2) sum += (uint)(p[i] << 8 | (i + 1 < p.Length ? p[i + 1] : 0));
            while ((sum >> 16) != 0) sum = (sum >> 16) + (sum & 0xFFFF);
            p[6] = (byte)(~sum >> 8); p[7] = (byte)~sum;
            return p;
        }

        // type NAK, GSI ours, [16..19] first sqn, then (options present) OPT_LENGTH and OPT_NAK_LIST at 36
        protected override List<uint> ParseNak(byte[] buf, int len)
        {
            if (raw)
            {
                // a raw socket gets the IP header too, and every PGM packet of the host
                int ihl = (buf[0] & 0x0F) * 4;
                if (len < ihl || buf[9] != 113) return null;
                len -= ihl;
                Buffer.BlockCopy(buf, ihl, buf, 0, len);
            }
            if (len < 36 || (buf[4] & 0x0F) != NAK) return null;
            List<byte> h = Header(NAK, 0);
            for (int i = 8; i < 14; i++) if (buf[i] != h[i]) return null;
            var sqns = new List<uint> { Get32(buf, 16) };
            if ((buf[5] & optPresent) != 0 && len >= 44 && buf[36] == OPT_LENGTH)
            {
                int p = 36 + buf[37];
                if ((buf[p] & 0x7F) == OPT_NAK_LIST)
                    for (int q = p + 4; q + 4 <= p + buf[p + 1] && q + 4 <= len; q += 4) sqns.Add(Get32(buf, q));
            }
            return sqns;
        }

        // NCF for the sequence number (the receiver then waits for data), then the packet as RDATA.
        protected override void SendRepair(uint sqn, byte[] original)
        {
            var ncf = Header(NCF, 0);
            Put32(ncf, sqn); Put16(ncf, 1); Put16(ncf, 0); ncf.AddRange(localAddr); Put16(ncf, 1); Put16(ncf, 0);
            ncf.AddRange(dest.Address.GetAddressBytes());
            sock.SendTo(Sum(ncf.ToArray()), dest);
            var rdata = (byte[])original.Clone();
            rdata[4] = RDATA;
            sock.SendTo(Sum(rdata), dest);
        }
    }
}
