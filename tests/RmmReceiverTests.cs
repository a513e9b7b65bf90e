/*
 * Drives the multicast receiver in process. Each test takes a free UDP port, starts an RMReceiver
 * on it through Start, attaches a Listener to a topic or stream-set receiver, and sends hand-built
 * PTP or PGM packets at it over loopback. The Listener records deliveries and events under its own
 * monitor, and WaitFor blocks until a condition holds or a deadline passes; this is how the tests
 * synchronise with the receiver's threads. Short sleeps give an unwanted delivery time to appear
 * before an exact list is checked. Senders are disposed by their using blocks before the receiver
 * is stopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com_ibm_rmm_receiver;
using RmmSender;
using Xunit;

namespace Tests
{
    /// <summary>The multicast receiver 009 fed by the stand-in sender (stubs/RmmSender) on this host.</summary>
    public class RmmReceiverTests
    {
        /// <summary>Collects what the receiver hands the application: messages, events, log lines.</summary>
        private class Listener : MessageListener, LogEventListener
        {
            /// <summary>
            /// Messages holds the UTF-8 decodings and Raw the exact bytes, in the same order. Raw
            /// serves payloads that are not valid UTF-8. Messages, Raw and Events are all guarded
            /// by lock(this).
            /// </summary>
            public readonly List<string> Messages = new List<string>();
            public readonly List<byte[]> Raw = new List<byte[]>();
            public readonly List<(int Type, string Desc, int Int, int Port)> Events = new List<(int, string, int, int)>();
            public readonly List<string> Log = new List<string>();

            public void onMessage(byte[] message)
            {
                // PulseAll wakes any WaitFor blocked on this instance so it re-checks its
                // condition at once, instead of waiting out its 50 ms slice.
                lock (this) { Raw.Add(message); Messages.Add(Encoding.UTF8.GetString(message)); Monitor.PulseAll(this); }
            }

            public void onEvent(Event ev)
            {
                // For type-6 events the port is recorded as 0 and getSourcePort is not called.
                // Every other event keeps the source port, which tests compare with a sender's
                // LocalPort.
                int port = ev.getType() == 6 ? 0 : ev.getSourcePort();
                lock (this) { Events.Add((ev.getType(), ev.getDescription(), ev.getIntField(), port)); Monitor.PulseAll(this); }
            }

            public void onLogEvent(int key, object[] p, Exception ex, string module)
            {
                // Log has its own lock and sends no pulse. A null parameter array leaves nothing
                // after the colon.
                lock (Log) Log.Add(key + " " + module + ":" + string.Join("|", p ?? new object[0]));
            }

            public void onDebugEvent(int key, object[] p, object caller, string module) { }

            /// <summary>
            /// Waits under lock(this), in slices of at most 50 ms, until cond holds, and returns
            /// false once ms have passed. Because cond runs with the lock held, the callbacks
            /// cannot change the lists while it reads them. For example, with ms 5000 and a
            /// delivery after 120 ms, the pulse from onMessage ends the wait and it returns true.
            /// </summary>
            public bool WaitFor(Func<bool> cond, int ms = 5000)
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
                lock (this)
                {
                    while (!cond())
                    {
                        // The remaining time is recomputed on every pass, so unrelated wakeups
                        // never extend the deadline.
                        int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                        if (left <= 0) return false;
                        Monitor.Wait(this, Math.Min(left, 50));
                    }
                    return true;
                }
            }

            /// <summary>
            /// The count includes everything delivered so far, so n is a total rather than a number
            /// of new messages.
            /// </summary>
            public bool WaitMessages(int n, int ms = 5000) => WaitFor(() => Messages.Count >= n, ms);
            /// <summary>
            /// Passes as soon as any recorded event has the type, including one recorded before the
            /// call.
            /// </summary>
            public bool WaitEvent(int type, int ms = 5000) => WaitFor(() => Events.Any(e => e.Type == type), ms);
        }

        private class Selector : StreamSelector
        {
            public readonly List<(string Tag, int Port)> Asked = new List<(string, int)>();
            public string Accept;

            /// <summary>
            /// Records every tag and port it is offered. It accepts only when the tag, decoded from
            /// its first len bytes, equals Accept exactly; a null Accept refuses all streams.
            /// </summary>
            public bool acceptStream(byte[] tag, int len, long id, IPAddress addr, int port)
            {
                string t = Encoding.UTF8.GetString(tag, 0, len);
                lock (Asked) Asked.Add((t, port));
                return t == Accept;
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused loopback port. The port is read back and
        /// released when the socket is disposed, so the receiver can bind it afterwards.
        /// </summary>
        private static int FreePort()
        {
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// Sets the protocol, the data port and statistics off, then copies extra name/value pairs
        /// from more, two at a time. A later pair overwrites an earlier key, and an odd final
        /// element is skipped because i + 1 must stay inside the array. getInstance can return
        /// null, as the loopback-interface test shows.
        /// </summary>
        private static RMReceiver Start(string protocol, int port, Listener l, params string[] more)
        {
            var cfg = new NameValueCollection { { "PROTOCOL", protocol }, { "DATAPORT", port.ToString() }, { "CollectStats", "false" } };
            for (int i = 0; i + 1 < more.Length; i += 2) cfg[more[i]] = more[i + 1];
            return RMReceiver.getInstance(cfg, l);
        }

        /// <summary>An advanced config file (HEARTBEATTIMEOUTSEC and friends) for ADVANCECONFIGFILE.</summary>
        private static string AdvancedConfig(string text)
        {
            // The caller owns the returned file and deletes it after stopping the receiver.
            string f = Path.GetTempFileName();
            File.WriteAllText(f, text);
            return f;
        }

        private static IPEndPoint Loop(int port) => new IPEndPoint(IPAddress.Loopback, port);

        // ---- jobs

        [Fact]
        public void PtpTopicReceivesMessagesInOrder()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PTP_UDP", port, l);
            Assert.NotNull(r);
            try
            {
                TopicR t = r.createTopicReceiver("prices", true);
                Assert.True(t.setMessageListener(l));
                using (var s = new PtpSender(Loop(port), "prices"))
                {
                    s.Send("hello");
                    // Two payloads in one call must still arrive as two separate messages, after
                    // hello and before m3.
                    s.Send("m1", "m2");
                    s.Send("m3");
                    // WaitMessages(4) waits for all four; their exact order is checked once the
                    // sender is disposed.
                    Assert.True(l.WaitMessages(4));
                }
                // The list is read without the listener's lock, which is fine only because all
                // four deliveries have already been waited for.
                Assert.Equal(new[] { "hello", "m1", "m2", "m3" }, l.Messages);
            }
            finally { r.stop(); }
        }

        [Fact]
        public void PgmUdpLostPacketIsNakedAndRepaired()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PGM_UDP", port, l);
            Assert.NotNull(r);
            try
            {
                Assert.True(r.createTopicReceiver("pgm", true).setMessageListener(l));
                using (var s = new PgmSender(Loop(port), "pgm"))
                {
                    s.Send("pgm-1");
                    // DropNext = 1 keeps the next packet off the wire. Send still returns its
                    // sequence number, which is the one the receiver must NAK, and pgm-3 then
                    // exposes the gap.
                    s.DropNext = 1;
                    uint lost = s.Send("pgm-2");
                    s.Send("pgm-3");
                    Assert.True(s.WaitForNak(lost, 5000));
                    Assert.True(l.WaitMessages(3));
                    // Exactly one repair was sent for the one missing packet.
                    Assert.Equal(1, s.Repairs);
                }
                Assert.Equal(new[] { "pgm-1", "pgm-2", "pgm-3" }, l.Messages);
            }
            finally { r.stop(); }
        }

        [Fact]
        public void StreamSetReceiverTakesTheStreamsItsSelectorAccepts()
        {
            int port = FreePort();
            var l = new Listener();
            var sel = new Selector { Accept = "a" };
            RMReceiver r = Start("PTP_UDP", port, l);
            try
            {
                // The selector is consulted for each new stream, and only streams it accepts reach
                // the listener.
                StreamSetR ss = r.createStreamSetReceiver(sel, true);
                Assert.True(ss.setMessageListener(l));
                using (var a = new PtpSender(Loop(port), "a", shortId: 1))
                using (var b = new PtpSender(Loop(port), "b", shortId: 2))
                {
                    // b sends first and is refused. Waiting for a single message is enough because
                    // only a is accepted.
                    b.Send("from-b");
                    a.Send("from-a");
                    Assert.True(l.WaitMessages(1));
                    // The port given to the selector is the sending socket's local port, for both
                    // the refused stream and the accepted one.
                    Assert.Contains(("a", a.LocalPort), sel.Asked);
                    Assert.Contains(("b", b.LocalPort), sel.Asked);

                    // asked again for the streams it holds, it sees the same port; a refusal drops the stream
                    sel.Accept = "none";
                    Assert.True(ss.refreshStreamList());
                    Assert.Equal(("a", a.LocalPort), sel.Asked.Last());
                    a.Send("after-refresh");
                    // The sleep gives after-refresh time to be delivered if the refused stream
                    // were still taken. The final check expects only from-a.
                    Thread.Sleep(300);
                }
                Assert.Equal(new[] { "from-a" }, l.Messages);
            }
            finally { r.stop(); }
        }

        [Theory]
        [InlineData("PTP_UDP")]
        [InlineData("PGM_UDP")]
        public void EventsOnNewStreamSourceShutdownAndClose(string protocol)
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start(protocol, port, l);
            // One receiver holds two topics with separate listeners: l receives the ev traffic and
            // its events, and l2 receives the news traffic.
            TopicR t = r.createTopicReceiver("ev", true);
            Assert.True(t.setMessageListener(l));
            var l2 = new Listener();
            Assert.True(r.createTopicReceiver("news", true).setMessageListener(l2));
            // Sender is the common base of both kinds, so a single code path serves the PTP and
            // PGM cases.
            Sender s = protocol == "PTP_UDP" ? (Sender)new PtpSender(Loop(port), "ev") : new PgmSender(Loop(port), "ev");
            Sender s2 = protocol == "PTP_UDP" ? (Sender)new PtpSender(Loop(port), "news") : new PgmSender(Loop(port), "news");
            s.Send("x");
            s2.Send("y");
            Assert.True(l.WaitEvent(10));
            Assert.True(l2.WaitMessages(1));
            // The type-10 event carries the sending socket's port, which must equal s.LocalPort.
            Assert.Equal(s.LocalPort, l.Events.First(e => e.Type == 10).Port);
            s.Close();
            s2.Close();
            Assert.True(l.WaitEvent(5));
            // stop returns true on its first call. The type-6 events are then read, and each
            // listener must hold exactly one whose description mentions closing.
            Assert.True(r.stop());
            var closing = l.Events.Single(e => e.Type == 6);
            Assert.Contains("closing", closing.Desc);
            Assert.Contains("closing", l2.Events.Single(e => e.Type == 6).Desc);
        }

        /// <summary>
        /// Runs ip(8). The group test joins on one end of a veth pair made for it, so the group's join
        /// reports go to the other end, on this machine, and nothing reaches the network.
        /// </summary>
        private static void Ip(string args)
        {
            // With UseShellExecute false, ip runs directly, and a non-zero exit fails the test
            // with the command in the message. Adding and deleting links needs network-admin
            // rights on the host.
            using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ip", args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, "ip " + args);
            }
        }

        [Fact]
        public void PtpOnMulticastGroupJoinedOnAnInterface()
        {
            // The names are built from a free port number, for example rmm40123 and rmm40123p, so
            // they differ between runs and stay under the 15-character Linux interface name limit.
            string a = "rmm" + FreePort(), b = a + "p";
            // The pair is deleted in the outer finally. Deleting one veth end also removes its
            // peer.
            Ip("link add " + a + " type veth peer name " + b);
            try
            {
                Ip("addr add 169.254.77.1/24 dev " + a);
                Ip("link set " + b + " up");
                Ip("link set " + a + " up");
                IPAddress local = IPAddress.Parse("169.254.77.1");
                int port = FreePort();
                var l = new Listener();
                // MULTICASTINTERFACE must be a local non-loopback address, which end a now is.
                RMReceiver r = Start("PTP_UDP", port, l, "MULTICASTINTERFACE", local.ToString());
                try
                {
                    Assert.True(r.joinMulticastGroup("239.1.2.3"));
                    Assert.True(r.createTopicReceiver("mc", true).setMessageListener(l));
                    // TTL 0: the group's packets loop back to this host and go no further
                    using (var s = new PtpSender(new IPEndPoint(IPAddress.Parse("239.1.2.3"), port), "mc", local))
                    {
                        s.Send("g1");
                        s.DropNext = 1;
                        uint lost = s.Send("g2");
                        s.Send("g3");
                        Assert.True(s.WaitForNak(lost, 5000));
                        Assert.True(l.WaitMessages(3));
                        // After leaving the group, after-leave must not be delivered; the sleep
                        // gives it time to show up if it were.
                        Assert.True(r.leaveMulticastGroup("239.1.2.3"));
                        s.Send("after-leave");
                        Thread.Sleep(300);
                    }
                    Assert.Equal(new[] { "g1", "g2", "g3" }, l.Messages);
                }
                finally { r.stop(); }
            }
            finally { Ip("link del " + a); }
        }

        [Fact]
        public void PgmOverRawIpIsNakedAndRepaired()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PGM_IP", port, l);
            Assert.NotNull(r);
            try
            {
                Assert.True(r.createTopicReceiver("pgm-ip", true).setMessageListener(l));
                // rawIpPort is computed as 40000 + port % 20000, which keeps it between 40000 and
                // 59999. For data port 33333 it is 53333.
                using (var s = new PgmSender(Loop(port), "pgm-ip", rawIpPort: 40000 + port % 20000))
                {
                    s.Send("ip-1");
                    s.DropNext = 1;
                    uint lost = s.Send("ip-2");
                    s.Send("ip-3");
                    Assert.True(s.WaitForNak(lost, 5000));
                    Assert.True(l.WaitMessages(3));
                }
                Assert.Equal(new[] { "ip-1", "ip-2", "ip-3" }, l.Messages);
            }
            finally { r.stop(); }
        }

        // ---- receive-window rules

        /// <summary>Runs one PTP stream on a fresh receiver: packets 1 and 3 arrive, 2 is lost on the wire.</summary>
        private static void WithGap(bool reliable, bool ordered, Action<PtpSender, Listener, uint> then, params string[] cfg)
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PTP_UDP", port, l, cfg);
            try
            {
                Assert.True(r.createTopicReceiver("w", reliable, ordered).setMessageListener(l));
                // AnswerNaks = false leaves packet 2 missing, so each test decides whether to
                // Resend it or give it up.
                using (var s = new PtpSender(Loop(port), "w") { AnswerNaks = false })
                {
                    s.Send("1");
                    s.DropNext = 1;
                    uint lost = s.Send("2");
                    s.Send("3");
                    // then runs while the sender is still open and the receiver still running, and
                    // it receives the sequence number of packet 2.
                    then(s, l, lost);
                }
            }
            finally { r.stop(); }
        }

        [Fact]
        public void DuplicatePacketIsDeliveredOnce()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PTP_UDP", port, l);
            try
            {
                Assert.True(r.createTopicReceiver("dup", true).setMessageListener(l));
                using (var s = new PtpSender(Loop(port), "dup"))
                {
                    uint first = s.Send("once");
                    // Resend sends the same sequence number again. The sleep gives a second copy
                    // of once time to appear before the exact list is checked.
                    s.Resend(first);
                    s.Send("next");
                    Assert.True(l.WaitMessages(2));
                    Thread.Sleep(200);
                }
                Assert.Equal(new[] { "once", "next" }, l.Messages);
            }
            finally { r.stop(); }
        }

        [Fact]
        public void OrderedTopicHoldsBackPacketsAfterAGapUntilItIsFilled()
        {
            WithGap(true, true, (s, l, lost) =>
            {
                Assert.True(s.WaitForNak(lost, 5000));
                // Packet 3 has arrived but is held back, so after a 200 ms pause only 1 has been
                // delivered.
                Assert.True(l.WaitMessages(1));
                Thread.Sleep(200);
                Assert.Equal(new[] { "1" }, l.Messages);
                s.Resend(lost); // arrives after 3
                Assert.True(l.WaitMessages(3));
                Assert.Equal(new[] { "1", "2", "3" }, l.Messages);
            });
        }

        [Fact]
        public void UnorderedTopicDeliversInArrivalOrder()
        {
            // Reliable but unordered: 3 is delivered before the gap is filled and the late 2
            // follows, giving 1, 3, 2.
            WithGap(true, false, (s, l, lost) =>
            {
                Assert.True(s.WaitForNak(lost, 5000));
                Assert.True(l.WaitMessages(2));
                s.Resend(lost);
                Assert.True(l.WaitMessages(3));
                Thread.Sleep(200);
                Assert.Equal(new[] { "1", "3", "2" }, l.Messages);
            });
        }

        [Fact]
        public void GapTheSenderGivesUpIsReportedAsLoss()
        {
            WithGap(true, true, (s, l, lost) =>
            {
                Assert.True(s.WaitForNak(lost, 5000));
                // After the heartbeat is sent with the trail past the lost number, the receiver
                // must raise a type-1 event whose int field is 1 and then release 3. The result is
                // 1, 3.
                s.Trail = lost + 1; // no longer repairable
                s.SendHeartbeat();
                Assert.True(l.WaitEvent(1));
                Assert.Equal(1, l.Events.First(e => e.Type == 1).Int);
                Assert.True(l.WaitMessages(2));
                Assert.Equal(new[] { "1", "3" }, l.Messages);
            });
        }

        [Fact]
        public void UnreliableTopicAsksForNoRepair()
        {
            WithGap(false, false, (s, l, lost) =>
            {
                // With reliable false, no NAK is expected. After a heartbeat and 500 ms, the
                // sender has recorded no NAKed numbers and 2 never appears.
                Assert.True(l.WaitMessages(2));
                s.SendHeartbeat();
                Thread.Sleep(500);
                Assert.Empty(s.Naked);
                Assert.Equal(new[] { "1", "3" }, l.Messages);
            });
        }

        [Theory]
        [InlineData("PTP_UDP")]
        [InlineData("PGM_UDP")]
        public void FragmentedMessageIsReassembled(string protocol)
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start(protocol, port, l);
            try
            {
                Assert.True(r.createTopicReceiver("big", true).setMessageListener(l));
                // The payload is 5000 bytes of i * 7 truncated to a byte; for example, i = 40
                // gives 280, which becomes 24. Many of these bytes are not valid UTF-8, which is
                // why the check below uses Raw.
                byte[] big = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
                using (Sender s = protocol == "PTP_UDP" ? (Sender)new PtpSender(Loop(port), "big") : new PgmSender(Loop(port), "big"))
                {
                    // 1200 is the fragment size handed to the sender. small follows so the test
                    // can show the stream keeps flowing after reassembly.
                    s.SendFragmented(big, 1200);
                    s.Send("small");
                    Assert.True(l.WaitMessages(2));
                }
                // A byte-for-byte comparison, so a lost or misplaced fragment fails the test.
                Assert.Equal(big, l.Raw[0]);
                Assert.Equal("small", l.Messages[1]);
            }
            finally { r.stop(); }
        }

        [Fact]
        public void ReliableTopicReportsAnUnreliableStream()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PTP_UDP", port, l);
            try
            {
                Assert.True(r.createTopicReceiver("rel", true).setMessageListener(l));
                // The topic was created reliable but the sender is not, so the receiver must
                // report a type-4 event.
                using (var s = new PtpSender(Loop(port), "rel") { Reliable = false })
                {
                    s.Send("x");
                    Assert.True(l.WaitEvent(4));
                }
            }
            finally { r.stop(); }
        }

        [Fact]
        public void SilentStreamIsDroppedAfterTheHeartbeatTimeout()
        {
            int port = FreePort();
            var l = new Listener();
            // The advanced file sets a one-second heartbeat timeout. The sender's Heartbeat is 1,
            // and the wait allows 6000 ms for the type-2 event.
            string adv = AdvancedConfig("HEARTBEATTIMEOUTSEC=1\n");
            RMReceiver r = Start("PTP_UDP", port, l, "ADVANCECONFIGFILE", adv);
            try
            {
                Assert.True(r.createTopicReceiver("hb", true).setMessageListener(l));
                using (var s = new PtpSender(Loop(port), "hb") { Heartbeat = 1 })
                {
                    s.Send("x");
                    Assert.True(l.WaitEvent(2, 6000));
                }
            }
            finally { r.stop(); File.Delete(adv); }
        }

        [Fact]
        public void StreamRefusedBeforeTheListenerIsSetIsTakenAfterwards()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PTP_UDP", port, l);
            try
            {
                TopicR t = r.createTopicReceiver("late", true);
                using (var s = new PtpSender(Loop(port), "late"))
                {
                    // early goes out before any listener is set, and the 300 ms sleep lets the
                    // receiver see the stream first. After setMessageListener, later must be
                    // delivered and early never.
                    s.Send("early");
                    Thread.Sleep(300);
                    Assert.True(t.setMessageListener(l));
                    s.Send("later");
                    Assert.True(l.WaitMessages(1));
                    Thread.Sleep(200);
                }
                Assert.Equal(new[] { "later" }, l.Messages);
            }
            finally { r.stop(); }
        }

        [Fact]
        public void PgmRfcOptionBitIsRequiredWhenConfigured()
        {
            int port = FreePort();
            var l = new Listener();
            // With PGMOPTIONSET set to pgmrfc, only the sender built with optionPresentBit 0x80
            // gets through; the one with gsi 1 is expected to be ignored.
            RMReceiver r = Start("PGM_UDP", port, l, "PGMOPTIONSET", "pgmrfc");
            try
            {
                Assert.True(r.createTopicReceiver("rfc", true).setMessageListener(l));
                using (var csc = new PgmSender(Loop(port), "rfc", gsi: 1))
                using (var rfc = new PgmSender(Loop(port), "rfc", gsi: 2, optionPresentBit: 0x80))
                {
                    csc.Send("csc");
                    rfc.Send("rfc");
                    // After the first message, the 300 ms sleep gives the csc packet time to be
                    // delivered if it were accepted.
                    Assert.True(l.WaitMessages(1));
                    Thread.Sleep(300);
                }
                Assert.Equal(new[] { "rfc" }, l.Messages);
            }
            finally { r.stop(); }
        }

        /// <summary>PGM sender whose first data packets carry OPT_NAMES where OPT_LENGTH belongs.</summary>
        private class BadFirstOptionSender : PgmSender
        {
            public int Bad = 1;
            public BadFirstOptionSender(IPEndPoint d, string t) : base(d, t) { }
            protected override byte[] DataPacket(uint sqn, byte[] mtl)
            {
                byte[] p = base.DataPacket(sqn, mtl);
                // Bad starts at 1 and the post-decrement leaves it at 0, so only the first data
                // packet is altered at byte 24 and later packets pass unchanged.
                if (Bad-- > 0) p[24] = OPT_NAMES;
                return p;
            }
        }

        [Fact]
        public void PgmFirstDataPacketWithoutLengthOptionIsDroppedAndLaterOnesAreTaken()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PGM_UDP", port, l);
            try
            {
                // The topic is unreliable, so the dropped first packet is never NAKed and good is
                // delivered on its own.
                Assert.True(r.createTopicReceiver("opt", false).setMessageListener(l));
                using (var s = new BadFirstOptionSender(Loop(port), "opt"))
                {
                    s.Send("bad");
                    s.Send("good");
                    Assert.True(l.WaitMessages(1));
                    Thread.Sleep(200);
                }
                Assert.Equal(new[] { "good" }, l.Messages);
            }
            finally { r.stop(); }
        }

        /// <summary>PGM sender that also sends a NAK for its own stream carrying several full OPT_NAK_LIST options.</summary>
        private class NakListSender : PgmSender
        {
            public NakListSender(IPEndPoint d, string t) : base(d, t, gsi: 7) { }
            public void SendNak(int lists)
            {
                var b = new List<byte>();
                // The header goes out field by field through Put16 and Put32. The 7 matches the
                // gsi given to the base constructor and LocalPort appears twice, so the NAK names
                // this sender's own stream.
                Put16(b, 9); Put16(b, LocalPort); b.Add(NAK); b.Add(0x01); b.Add(0); b.Add(0);
                Put32(b, 7); Put16(b, LocalPort); Put16(b, 0);
                Put32(b, 1); b.AddRange(new byte[16]);
                // The length option's total covers its own 4 bytes plus 252 per list, since 62
                // values of 4 bytes make 248 and each list adds a 4-byte header. With 3 lists the
                // total is 760.
                b.Add(OPT_LENGTH); b.Add(4); Put16(b, 4 + lists * 252);
                for (int k = 0; k < lists; k++)
                {
                    // Only the last list option has the 0x80 bit set. Each list holds sequence
                    // numbers 100 to 161.
                    b.Add((byte)(OPT_NAK_LIST | (k == lists - 1 ? 0x80 : 0))); b.Add(252); b.Add(0); b.Add(0);
                    for (uint i = 0; i < 62; i++) Put32(b, 100 + i);
                }
                sock.SendTo(b.ToArray(), dest);
            }
        }

        [Fact]
        public void PgmNakWithSeveralSequenceListsLeavesLaterPacketsFlowing()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PGM_UDP", port, l);
            try
            {
                Assert.True(r.createTopicReceiver("naks", true).setMessageListener(l));
                using (var s = new NakListSender(Loop(port), "naks"))
                {
                    s.Send("before");
                    Assert.True(l.WaitMessages(1));
                    // Three full lists arrive between the two data packets, and after must still
                    // be delivered.
                    s.SendNak(3);
                    s.Send("after");
                    Assert.True(l.WaitMessages(2));
                }
                Assert.Equal(new[] { "before", "after" }, l.Messages);
            }
            finally { r.stop(); }
        }

        /// <summary>PGM sender whose heartbeats, once asked, end their options with a zero-length topic option not flagged last.</summary>
        private class ZeroLengthOptionSender : PgmSender
        {
            public bool Bad;
            public ZeroLengthOptionSender(IPEndPoint d, string t) : base(d, t) { }
            protected override byte[] HeartbeatPacket(bool end)
            {
                byte[] p = base.HeartbeatPacket(end);
                // Bad is switched on only after before has been delivered, so the stream is
                // already known when a heartbeat with a zero-length option at bytes 52 and 53
                // arrives.
                if (Bad) { p[52] = OPT_NAMES; p[53] = 0; }
                return p;
            }
        }

        [Fact]
        public void PgmSpmWithZeroLengthOptionLeavesLaterPacketsFlowing()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PGM_UDP", port, l);
            try
            {
                Assert.True(r.createTopicReceiver("spm", true).setMessageListener(l));
                using (var s = new ZeroLengthOptionSender(Loop(port), "spm"))
                {
                    s.Send("before");
                    Assert.True(l.WaitMessages(1));
                    s.Bad = true;
                    s.SendHeartbeat();
                    s.Send("after");
                    Assert.True(l.WaitMessages(2));
                }
                Assert.Equal(new[] { "before", "after" }, l.Messages);
            }
            finally { r.stop(); }
        }

        /// <summary>PTP sender that also sends a NAK for its own stream: (start, count) pairs.</summary>
        private class PtpNakSender : PtpSender
        {
            public PtpNakSender(IPEndPoint d, string t) : base(d, t) { }
            public void SendNak(params uint[] pairs)
            {
                // The fixed leading bytes come first, then the sender's address and port, then
                // each value as 32 bits in the order given.
                var b = new List<byte> { 5, 3, 0, 1 };
                b.AddRange(localAddr); Put16(b, LocalPort);
                foreach (uint v in pairs) Put32(b, v);
                sock.SendTo(b.ToArray(), dest);
            }
        }

        [Fact]
        public void PtpNakWithHugeCountLeavesLaterPacketsFlowing()
        {
            int port = FreePort();
            var l = new Listener();
            RMReceiver r = Start("PTP_UDP", port, l);
            try
            {
                Assert.True(r.createTopicReceiver("count", true).setMessageListener(l));
                using (var s = new PtpNakSender(Loop(port), "count"))
                {
                    s.Send("before");
                    Assert.True(l.WaitMessages(1));
                    // Each start is paired with a count of uint.MaxValue, so start plus count goes
                    // past 2^32. The test only requires that after still arrives.
                    s.SendNak(1, uint.MaxValue, 2, uint.MaxValue);
                    s.Send("after");
                    Assert.True(l.WaitMessages(2));
                }
                Assert.Equal(new[] { "before", "after" }, l.Messages);
            }
            finally { r.stop(); }
        }

        // ---- error paths

        [Fact]
        public void MulticastInterfaceMustBeANonLoopbackAddressOfThisMachine()
        {
            var l = new Listener();
            // Loopback is refused: getInstance returns null and logs a line containing not one of
            // the local ip addresses.
            Assert.Null(Start("PTP_UDP", FreePort(), l, "MULTICASTINTERFACE", "127.0.0.1"));
            Assert.Contains(l.Log, x => x.Contains("not one of the local ip addresses"));
        }

        [Fact]
        public void CallsOnAStoppedOrMisusedReceiverFail()
        {
            var l = new Listener();
            RMReceiver r = Start("PTP_UDP", FreePort(), l);
            Assert.NotNull(r.createTopicReceiver("t", true));
            // A second topic receiver with the same name gives null, and an unparsable group
            // address gives false rather than an exception.
            Assert.Null(r.createTopicReceiver("t", true));
            Assert.False(r.joinMulticastGroup("not-an-address"));
            Assert.True(r.stop());
            // A second stop returns false, and after stop, creating receivers gives null and
            // joining groups gives false.
            Assert.False(r.stop());
            Assert.Null(r.createTopicReceiver("u", true));
            Assert.False(r.joinMulticastGroup("239.1.2.3"));
        }
    }
}
