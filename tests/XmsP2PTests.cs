/*
 * Runs XMS point-to-point messaging end to end against a queue manager built from a definitions
 * file. XmsP2PFixture writes the queue definitions and owns the QueueManagerFixture, which xUnit
 * shares through IClassFixture with every test in XmsP2PTests. Each test opens its own connection
 * through Factory, builds sessions, producers, consumers and browsers, sends messages, and asserts
 * on what comes back. Queues such as P2P.BODIES and P2P.TX serve several tests, and each of those
 * tests takes off every message it puts. Some tests also read a queue with the base MQ classes, or
 * catch XMSException to check the MQ reason code it links to.
 */
using System;
using System.IO;
using IBM.XMS;
using Xunit;

namespace Tests
{
    /// <summary>The stand-in with queues of the XMS point-to-point tests (one queue per test).</summary>
    public sealed class XmsP2PFixture : IDisposable
    {
        /// <summary>
        /// The queue manager every test of XmsP2PTests uses. xUnit builds this fixture once for the
        /// class and disposes it after the last test, so queue contents carry over from one test to
        /// the next.
        /// </summary>
        public readonly QueueManagerFixture Qm;
        /// <summary>
        /// A fresh temporary file created when the fixture is built. It holds the definitions
        /// handed to QueueManagerFixture and is deleted in Dispose.
        /// </summary>
        private readonly string definitions = Path.GetTempFileName();

        public XmsP2PFixture()
        {
            // A qmgr line comes first, then one definition per line. P2P.POISON gets a backout
            // threshold of 2 and a backout queue. P2P.DLQ gets threshold 1 and no backout queue,
            // so its poison message goes to the deadq named on the qmgr line, and that queue is
            // defined here too. Queues without bothresh, such as P2P.TX, keep a threshold of zero.
            File.WriteAllText(definitions,
                "qmgr QM1 deadq=SYSTEM.DEAD.LETTER.QUEUE cmdlevel=750 sharecnv=10 psmode=enabled\n" +
                "qlocal P2P.BODIES\nqlocal P2P.EXPIRY\nqlocal P2P.SELECT\nqlocal P2P.SELECT2\nqlocal P2P.BROWSE\nqlocal P2P.TX\n" +
                "qlocal P2P.POISON bothresh=2 boqname=P2P.POISON.BACKOUT\nqlocal P2P.POISON.BACKOUT\n" +
                "qlocal P2P.DLQ bothresh=1\nqlocal P2P.FOLDERS\nqlocal P2P.BIG\nqlocal SYSTEM.DEAD.LETTER.QUEUE\n" +
                "qmodel SYSTEM.DEFAULT.MODEL.QUEUE deftype=tempdyn\n");
            // The file must be fully written before this line, because the constructor receives
            // only its path.
            Qm = new QueueManagerFixture(definitions);
        }

        /// <summary>
        /// Disposes the queue manager first, then deletes the file it was built from.
        /// </summary>
        public void Dispose()
        {
            Qm.Dispose();
            File.Delete(definitions);
        }
    }

    /// <summary>
    /// 001 (IBM.XMS) point-to-point over the queue manager stand-in on the default (provider version 7) path, as a
    /// program uses the public API: XMSFactoryFactory, a client connection factory, sessions, producers, consumers.
    /// </summary>
    public class XmsP2PTests : IClassFixture<XmsP2PFixture>
    {
        private readonly QueueManagerFixture qm;

        public XmsP2PTests(XmsP2PFixture fixture)
        {
            // Every test gets the same queue manager, so any message a test leaves on a queue is
            // still there for the next test that opens it.
            qm = fixture.Qm;
        }

        /// <summary>
        /// Passes the queue manager name through unchanged. Every test passes null except the
        /// unknown-manager case, which passes NOSUCHQM.
        /// </summary>
        private IConnectionFactory Factory(string qmName = null) => qm.XmsFactory(qmName);

        [Fact]
        public void SendAndReceive_AllBodies_WithPropertiesPriorityAndPersistence()
        {
            // The using disposes the connection even when an assert throws, and its sessions,
            // producers and consumers close with it.
            using (IConnection conn = Factory().CreateConnection())
            {
                // Non-transacted and auto-acknowledge, so each successful Receive removes its
                // message from the queue at once.
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BODIES");
                IMessageProducer producer = session.CreateProducer(q);
                IMessageConsumer consumer = session.CreateConsumer(q);
                // Delivery to consumers begins at Start. Producers can put before it, as the
                // Selectors test does.
                conn.Start();

                ITextMessage text = session.CreateTextMessage("hello <world> & all");
                text.SetStringProperty("s", "a'b\"c");
                text.SetIntProperty("i", -7);
                // The arguments are mode, priority 7 and time to live 0, and a time to live of 0
                // means the message never expires.
                producer.Send(text, DeliveryMode.Persistent, 7, 0);

                IBytesMessage bytes = session.CreateBytesMessage();
                bytes.WriteInt(42);
                bytes.WriteBytes(new byte[] { 1, 2, 3 });
                // A producer with no destination of its own puts each message with MQPUT1.
                session.CreateProducer(null).Send(q, bytes, DeliveryMode.NonPersistent, 2, 0);

                // Sent below with a plain Send, so it takes the producer's default priority of 4,
                // the same as the stream message. That puts it between the text message (7) and
                // the bytes message (2).
                IMapMessage map = session.CreateMapMessage();
                map.SetString("name", "x<y");
                map.SetInt("count", 3);
                // 0.1 + 0.2 is 0.30000000000000004, not 0.3, so the exact comparison when it is
                // read back shows every bit of the double survived.
                map.SetDouble("d", 0.1 + 0.2);
                map.SetBytes("b", new byte[] { 0xff, 0 });
                map.SetBoolean("flag", true);
                producer.Send(map);

                IStreamMessage stream = session.CreateStreamMessage();
                stream.WriteString("first");
                stream.WriteLong(long.MinValue);
                stream.WriteFloat(1.1f);
                stream.WriteChar('&');
                stream.WriteBoolean(false);
                producer.Send(stream);

                // Priority first: the text (7) comes before the bytes message (2), FIFO within 4.
                var gotText = (ITextMessage)consumer.Receive(5000);
                // The body with markup characters and the property with both kinds of quote must
                // come back exactly as they were sent.
                Assert.Equal("hello <world> & all", gotText.Text);
                Assert.Equal("a'b\"c", gotText.GetStringProperty("s"));
                Assert.Equal(-7, gotText.GetIntProperty("i"));
                Assert.Equal(7, gotText.JMSPriority);
                Assert.Equal(DeliveryMode.Persistent, gotText.JMSDeliveryMode);
                // Message IDs are read as "ID:" followed by the hex form of the 24-byte MQ message
                // id.
                Assert.StartsWith("ID:", gotText.JMSMessageID);
                Assert.False(gotText.JMSRedelivered);

                // The map and stream messages are both priority 4, so they arrive in the order
                // they were sent.
                var gotMap = (IMapMessage)consumer.Receive(5000);
                Assert.Equal("x<y", gotMap.GetString("name"));
                Assert.Equal(3, gotMap.GetInt("count"));
                Assert.Equal(0.1 + 0.2, gotMap.GetDouble("d"));
                Assert.Equal(new byte[] { 0xff, 0 }, gotMap.GetBytes("b"));
                Assert.True(gotMap.GetBoolean("flag"));

                var gotStream = (IStreamMessage)consumer.Receive(5000);
                Assert.Equal("first", gotStream.ReadString());
                Assert.Equal(long.MinValue, gotStream.ReadLong());
                Assert.Equal(1.1f, gotStream.ReadFloat());
                Assert.Equal('&', gotStream.ReadChar());
                Assert.False(gotStream.ReadBoolean());

                var gotBytes = (IBytesMessage)consumer.Receive(5000);
                Assert.Equal(42, gotBytes.ReadInt());
                var rest = new byte[3];
                // ReadBytes returns the number of bytes copied: the three that follow the
                // four-byte int.
                Assert.Equal(3, gotBytes.ReadBytes(rest));
                Assert.Equal(new byte[] { 1, 2, 3 }, rest);
                Assert.Equal(2, gotBytes.JMSPriority);
                Assert.Equal(DeliveryMode.NonPersistent, gotBytes.JMSDeliveryMode);

                // The queue must now be empty. This leaves P2P.BODIES clean for the other tests
                // that use it.
                Assert.Null(consumer.ReceiveNoWait());
            }
        }

        [Fact]
        public void BytesMessage_ShortStringBeforeLargePayload_ReadsBackBoth()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BODIES");
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();

                // The string is followed by more than 32767 bytes: only its own length is read.
                IBytesMessage bytes = session.CreateBytesMessage();
                // WriteUTF puts a two-byte length in front of the string, and the 40000 payload
                // bytes follow it.
                bytes.WriteUTF("head");
                bytes.WriteBytes(new byte[40000]);
                session.CreateProducer(q).Send(bytes);

                var got = (IBytesMessage)consumer.Receive(5000);
                Assert.Equal("head", got.ReadUTF());
                // The buffer is larger than what remains, so ReadBytes returns the 40000 bytes
                // left, not the buffer size of 50000.
                Assert.Equal(40000, got.ReadBytes(new byte[50000]));
            }
        }

        [Fact]
        public void MapMessage_SetSameNameTwice_SendsTheLastValue()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BODIES");
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();

                IMapMessage map = session.CreateMapMessage();
                map.SetString("name", "first");
                // The second SetString with the same name replaces the first; the map does not
                // keep both values.
                map.SetString("name", "second");
                session.CreateProducer(q).Send(map);

                Assert.Equal("second", ((IMapMessage)consumer.Receive(5000)).GetString("name"));
            }
        }

        [Fact]
        public void MqmdWriteEnabled_SecondSendKeepsItsOwnMessageId()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BODIES");
                // Set on the destination before the producer is created from it. This lets the
                // producer take MQMD fields from JMS_IBM_MQMD_* properties on a message.
                q.SetBooleanProperty(XMSC.WMQ_MQMD_WRITE_ENABLED, true);
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();

                IMessageProducer producer = session.CreateProducer(q);
                producer.Send(session.CreateTextMessage("one"));
                ITextMessage two = session.CreateTextMessage("two");
                // 24 bytes is the length of an MQ message id. Here the first byte is 0x4d and the
                // other 23 are zero.
                byte[] id = new byte[24];
                id[0] = 0x4d;
                two.SetBytesProperty("JMS_IBM_MQMD_MsgId", id);
                producer.Send(two);

                Assert.Equal("one", ((ITextMessage)consumer.Receive(5000)).Text);
                // The first message carries no id property and keeps its own id. The second
                // arrives with the 24 bytes shown as 48 hex digits: "4d" followed by 46 zeros,
                // after "ID:".
                Assert.Equal("ID:4d" + new string('0', 46), consumer.Receive(5000).JMSMessageID);
            }
        }

        [Fact]
        public void DestinationPriority4_OverridesTheProducerPriority()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BODIES");
                // The priority property on the destination takes effect even though the producer's
                // own Priority is set to 7 below.
                q.SetIntProperty(XMSC.PRIORITY, 4);
                IMessageProducer producer = session.CreateProducer(q);
                producer.Priority = 7;
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();

                producer.Send(session.CreateTextMessage("four"));
                Assert.Equal(4, consumer.Receive(5000).JMSPriority);
            }
        }

        [Fact]
        public void TwoSendsInDifferentEncodings_BothBodiesReadBack()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BODIES");
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();

                // The first message in big-endian integers, the next in the default (little-endian) ones.
                IMessageProducer producer = session.CreateProducer(q);
                ITextMessage one = session.CreateTextMessage("one");
                // Only this message carries the encoding property. The next message is sent
                // without it, and both must still decode.
                one.SetIntProperty(XMSC.JMS_IBM_ENCODING, 273);
                producer.Send(one);
                producer.Send(session.CreateTextMessage("two"));

                Assert.Equal("one", ((ITextMessage)consumer.Receive(5000)).Text);
                Assert.Equal("two", ((ITextMessage)consumer.Receive(5000)).Text);
            }
        }

        [Fact]
        public void SendAndReceive_ObjectMessage_WithUserProperty()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BODIES");
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();

                // As the sample producer (012) fills it: a serialized byte[] through SetObject.
                IObjectMessage obj = session.CreateObjectMessage();
                // The byte array comes back from GetObject and is decoded with the same UTF-8
                // encoding it was encoded with.
                obj.SetObject(System.Text.Encoding.UTF8.GetBytes("an object body"));
                obj.SetStringProperty("MyStringProperty", "My Year Of Birth");
                session.CreateProducer(q).Send(obj);

                var got = (IObjectMessage)consumer.Receive(5000);
                Assert.Equal("an object body", System.Text.Encoding.UTF8.GetString(got.GetObject()));
                Assert.Equal("My Year Of Birth", got.GetStringProperty("MyStringProperty"));
            }
        }

        [Fact]
        public void TimeToLive_ExpiredMessageIsNotDelivered()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.EXPIRY");
                IMessageProducer producer = session.CreateProducer(q);
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();
                // This message lives 300 ms and the next one 60000 ms. The 800 ms sleep lets only
                // the first one expire before the consumer asks.
                producer.Send(session.CreateTextMessage("short"), DeliveryMode.NonPersistent, 4, 300);
                producer.Send(session.CreateTextMessage("long"), DeliveryMode.NonPersistent, 4, 60000);
                System.Threading.Thread.Sleep(800);
                var got = (ITextMessage)consumer.Receive(2000);
                Assert.Equal("long", got.Text);
                // With a 60000 ms time to live, the expiration falls about 60000 ms after the send
                // timestamp. The check only requires a gap larger than 50000.
                Assert.True(got.JMSExpiration > got.JMSTimestamp + 50000);
                Assert.Null(consumer.ReceiveNoWait());
            }
        }

        [Fact]
        public void Selectors_PropertyAndCorrelationId()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.SELECT");
                IMessageProducer producer = session.CreateProducer(q);
                // Sends m0 to m3 with n = i, colour red for even i and blue for odd i, and
                // correlation id corr-i.
                for (int i = 0; i < 4; i++)
                {
                    ITextMessage m = session.CreateTextMessage("m" + i);
                    m.SetIntProperty("n", i);
                    m.SetStringProperty("colour", i % 2 == 0 ? "red" : "blue");
                    m.JMSCorrelationID = "corr-" + i;
                    producer.Send(m);
                }
                // All four messages were put before Start, and the consumers created below still
                // find them.
                conn.Start();
                // m1 and m3 are blue, but only m3 has n > 1, so exactly one message matches.
                using (IMessageConsumer blue = session.CreateConsumer(q, "colour = 'blue' AND n > 1"))
                {
                    Assert.Equal("m3", ((ITextMessage)blue.Receive(2000)).Text);
                    Assert.Null(blue.ReceiveNoWait());
                }
                // With m3 gone, the correlation id selects m2 out of m0, m1 and m2.
                using (IMessageConsumer byCorrel = session.CreateConsumer(q, "JMSCorrelationID = 'corr-2'"))
                {
                    var got = (ITextMessage)byCorrel.Receive(2000);
                    Assert.Equal("m2", got.Text);
                    Assert.Equal("corr-2", got.JMSCorrelationID);
                }
                string id;
                // m0 and m1 remain. The browser's first message is m0, the oldest, and browsing
                // does not take it.
                using (IQueueBrowser browser = session.CreateBrowser(q))
                {
                    var e = browser.GetEnumerator();
                    Assert.True(e.MoveNext());
                    id = ((IMessage)e.Current).JMSMessageID;
                }
                // The id read by the browser is quoted into the selector as a string literal.
                using (IMessageConsumer byId = session.CreateConsumer(q, "JMSMessageID = '" + id + "'"))
                {
                    // This removes m0 and leaves m1 on P2P.SELECT. No other test reads that queue.
                    Assert.Equal(id, byId.Receive(2000).JMSMessageID);
                }
            }
        }

        [Fact]
        public void QueueBrowser_SeesMessagesWithoutTakingThem()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BROWSE");
                IMessageProducer producer = session.CreateProducer(q);
                foreach (string t in new[] { "a", "b", "c" })
                {
                    ITextMessage m = session.CreateTextMessage(t);
                    // keep is true for a and c and false for b.
                    m.SetBooleanProperty("keep", t != "b");
                    producer.Send(m);
                }
                var seen = new System.Collections.Generic.List<string>();
                using (IQueueBrowser browser = session.CreateBrowser(q))
                {
                    foreach (IMessage m in browser) seen.Add(((ITextMessage)m).Text);
                }
                // The browser saw all three messages in the order they were sent, and all three
                // are still on the queue.
                Assert.Equal(new[] { "a", "b", "c" }, seen);
                seen.Clear();
                using (IQueueBrowser browser = session.CreateBrowser(q, "keep = TRUE"))
                {
                    foreach (IMessage m in browser) seen.Add(((ITextMessage)m).Text);
                }
                Assert.Equal(new[] { "a", "c" }, seen);
                // Both browsers ran before Start. The consumer still gets a first, which shows
                // browsing removed nothing.
                conn.Start();
                IMessageConsumer consumer = session.CreateConsumer(q);
                Assert.Equal("a", ((ITextMessage)consumer.Receive(2000)).Text);
            }
        }

        [Fact]
        public void TransactedSession_CommitDelivers_RollbackRedelivers()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                // In a transacted session, puts and gets take effect only at Commit. Rollback
                // returns the messages received since the last Commit to the queue.
                ISession tx = conn.CreateSession(true, AcknowledgeMode.SessionTransacted);
                ISession plain = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = tx.CreateQueue("P2P.TX");
                IMessageProducer producer = tx.CreateProducer(q);
                IMessageConsumer txConsumer = tx.CreateConsumer(q);
                // The watcher uses a separate non-transacted session on the same connection, so it
                // sees only committed messages.
                IMessageConsumer watcher = plain.CreateConsumer(q);
                conn.Start();

                producer.Send(tx.CreateTextMessage("one"));
                // The put is not yet committed, so the watcher finds nothing.
                Assert.Null(watcher.ReceiveNoWait());
                tx.Commit();

                var first = (ITextMessage)txConsumer.Receive(2000);
                Assert.Equal("one", first.Text);
                Assert.False(first.JMSRedelivered);
                // The rollback returns "one" to the queue, and its backout count goes up.
                tx.Rollback();

                var again = (ITextMessage)txConsumer.Receive(2000);
                Assert.Equal("one", again.Text);
                Assert.True(again.JMSRedelivered);
                // After one rollback this is the second delivery, so JMSXDeliveryCount is 2.
                Assert.Equal(2, again.GetIntProperty("JMSXDeliveryCount"));
                tx.Commit();
                // The commit completed the get, so no message is left for the watcher.
                Assert.Null(watcher.ReceiveNoWait());
            }
        }

        [Fact]
        public void PoisonMessage_GoesToBackoutQueuePastTheThreshold()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession tx = conn.CreateSession(true, AcknowledgeMode.SessionTransacted);
                ISession plain = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = tx.CreateQueue("P2P.POISON");
                IMessageConsumer consumer = tx.CreateConsumer(q);
                IMessageConsumer backout = plain.CreateConsumer(plain.CreateQueue("P2P.POISON.BACKOUT"));
                // The poison message is sent through the non-transacted session, so it is on the
                // queue at once.
                plain.CreateProducer(q).Send(plain.CreateTextMessage("bad"));
                conn.Start();

                // Threshold 2: delivered with backout counts 0 and 1, then moved.
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal("bad", ((ITextMessage)consumer.Receive(2000)).Text);
                    tx.Rollback();
                }
                // After two backouts the threshold of 2 is reached and the message is no longer
                // offered here. The wait is limited to 500 ms.
                Assert.Null(consumer.Receive(500));
                // Ends the unit of work opened by the empty receive.
                tx.Commit();
                var moved = (ITextMessage)backout.Receive(2000);
                Assert.Equal("bad", moved.Text);
                // JMSXDeliveryCount is the backout count plus one, so a count of 3 means the
                // message was backed out twice.
                Assert.Equal(2, moved.GetIntProperty("JMSXDeliveryCount") - 1);
            }
        }

        [Fact]
        public void PoisonMessage_WithoutBackoutQueue_GoesToTheDeadLetterQueueWithItsHeader()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession tx = conn.CreateSession(true, AcknowledgeMode.SessionTransacted);
                ISession plain = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // P2P.DLQ has threshold 1 and no backout queue, so a single rollback sends the
                // message to the dead-letter queue.
                IDestination q = tx.CreateQueue("P2P.DLQ");
                IMessageConsumer consumer = tx.CreateConsumer(q);
                ITextMessage m = plain.CreateTextMessage("dead");
                m.SetStringProperty("why", "test");
                plain.CreateProducer(q).Send(m);
                conn.Start();

                Assert.Equal("dead", ((ITextMessage)consumer.Receive(2000)).Text);
                tx.Rollback();
                // After one backout the message has left P2P.DLQ.
                Assert.Null(consumer.Receive(500));
                tx.Commit();

                // Opens a second connection with the base MQ classes, using the fixture's host,
                // port and server-connection channel, to read the raw dead-letter message.
                var mgr = new IBM.WMQ.MQQueueManager(qm.Name, new System.Collections.Hashtable {
                    { IBM.WMQ.MQC.HOST_NAME_PROPERTY, qm.Host }, { IBM.WMQ.MQC.PORT_PROPERTY, qm.Port },
                    { IBM.WMQ.MQC.CHANNEL_PROPERTY, "SYSTEM.DEF.SVRCONN" } });
                try
                {
                    // MQOO_INPUT_AS_Q_DEF opens the queue for input with its default sharing.
                    IBM.WMQ.MQQueue dlq = mgr.AccessQueue("SYSTEM.DEAD.LETTER.QUEUE", IBM.WMQ.MQC.MQOO_INPUT_AS_Q_DEF);
                    var msg = new IBM.WMQ.MQMessage();
                    // Default get options do not wait, so the message must already be on the
                    // dead-letter queue when this runs.
                    dlq.Get(msg, new IBM.WMQ.MQGetMessageOptions());
                    Assert.Equal(IBM.WMQ.MQC.MQFMT_DEAD_LETTER_HEADER, msg.Format);
                    // Reads the whole message as bytes: the dead-letter header, anything after it,
                    // and the body.
                    byte[] all = msg.ReadBytes(msg.MessageLength);
                    string raw = System.Text.Encoding.UTF8.GetString(all);
                    Assert.StartsWith("DLH ", raw);
                    // The eight bytes at offset 156 of the header, read as ASCII, must equal
                    // today's UTC date in yyyyMMdd form.
                    Assert.Equal(DateTime.UtcNow.ToString("yyyyMMdd"), System.Text.Encoding.ASCII.GetString(all, 156, 8));
                    // The header names the queue the message failed to reach.
                    Assert.Contains("P2P.DLQ", raw);
                    // The user property travels as an XML element with the property name as its
                    // tag.
                    Assert.Contains("<why>test</why>", raw);
                    // The body comes last in the message.
                    Assert.EndsWith("dead", raw);
                }
                finally
                {
                    // Disconnects even when an assert fails.
                    mgr.Disconnect();
                }
            }
        }

        [Fact]
        public void MetaData_AndTheErrorsForUnknownQueueManagerAndQueue()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                IConnectionMetaData md = conn.MetaData;
                Assert.False(string.IsNullOrEmpty(md.GetStringProperty("XMSC_PROVIDER_NAME")));
                // The metadata reports a provider name and a JMS major version of at least 1.
                Assert.True(md.GetIntProperty("XMSC_JMS_MAJOR_VERSION") >= 1);

                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // ThrowsAny also accepts subclasses of XMSException. The exception comes from
                // creating the queue and a consumer on it.
                var noQueue = Assert.ThrowsAny<XMSException>(() => session.CreateConsumer(session.CreateQueue("NO.SUCH.QUEUE")));
                // The linked MQException carries the MQ reason code, and 2085 is expected for the
                // unknown queue.
                Assert.Equal(2085, ((IBM.WMQ.MQException)noQueue.LinkedException).ReasonCode);
            }
            // Runs outside the using with a new factory that names a queue manager that does not
            // exist. Connecting throws with reason 2058.
            var noQm = Assert.ThrowsAny<XMSException>(() => Factory("NOSUCHQM").CreateConnection());
            Assert.Equal(2058, ((IBM.WMQ.MQException)noQm.LinkedException).ReasonCode);
        }

        // An IMessage of another implementation: properties from a table, header fields at their defaults.
        private class ForeignMessage : System.Runtime.Remoting.Proxies.RealProxy
        {
            /// <summary>
            /// Maps property names to values. It serves both PropertyNames and GetObjectProperty.
            /// </summary>
            private readonly System.Collections.Hashtable props;
            /// <summary>
            /// Passing typeof(IMessage) lets GetTransparentProxy return an object that can be cast
            /// to IMessage.
            /// </summary>
            public ForeignMessage(System.Collections.Hashtable props) : base(typeof(IMessage)) { this.props = props; }
            /// <summary>
            /// Every call on the transparent proxy arrives here as a method-call message, and the
            /// method name decides the answer.
            /// </summary>
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                object ret = null;
                // PropertyNames yields an enumerator over the table keys, and GetObjectProperty
                // looks up its first argument. The header getters return fixed values:
                // non-persistent, priority 4, zero expiration and timestamp, not redelivered. Any
                // other member gets null.
                if (call.MethodName == "get_PropertyNames") ret = props.Keys.GetEnumerator();
                else if (call.MethodName == "GetObjectProperty") ret = props[call.GetArg(0)];
                else if (call.MethodName == "get_JMSDeliveryMode") ret = DeliveryMode.NonPersistent;
                else if (call.MethodName == "get_JMSPriority") ret = 4;
                else if (call.MethodName == "get_JMSExpiration" || call.MethodName == "get_JMSTimestamp") ret = 0L;
                else if (call.MethodName == "get_JMSRedelivered") ret = false;
                // Wraps the answer with no out arguments, reusing the caller's call context.
                return new System.Runtime.Remoting.Messaging.ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void Folders_RoundTripEveryPropertyTypeAndHeaderField()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.FOLDERS");
                IMessageProducer producer = session.CreateProducer(q);
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();

                // A plain message with no body, used to carry only properties and header fields.
                IMessage m = session.CreateMessage();
                m.SetBooleanProperty("bool", true);
                m.SetByteProperty("byte", 200);
                m.SetShortProperty("short", short.MinValue);
                m.SetIntProperty("int", int.MaxValue);
                m.SetLongProperty("long", long.MinValue);
                m.SetFloatProperty("float", 3.14159274f);
                m.SetDoubleProperty("double", 1.0 / 3);
                m.SetStringProperty("string", "<&>'\" \u00e9");
                m.SetStringProperty("empty", "");
                // A null string value still creates the property. It reads back as existing, with
                // a null value.
                m.SetStringProperty("nothing", null);
                m.SetStringProperty("JMS_IBM_ArmCorrelator", "arm-1");
                // Object properties must keep their .NET type. The assert compares boxed values
                // with Equals, so 31 passes only if it comes back as an int and 31L only if it
                // comes back as a long.
                m.SetObjectProperty("objInt", 31);
                m.SetObjectProperty("objLong", 31L);
                m.SetObjectProperty("objDouble", 2.5);
                m.SetCharProperty("char", 'x');
                m.JMSType = "order";
                // "ID:" followed by 48 hex digits, the form of a 24-byte id.
                m.JMSCorrelationID = "ID:00112233445566778899aabbccddeeff0011223344556677";
                // The reply-to destination comes back as a destination and is checked by its name.
                m.JMSReplyTo = session.CreateQueue("P2P.BIG");
                producer.Send(m);

                IMessage got = consumer.Receive(5000);
                Assert.True(got.GetBooleanProperty("bool"));
                Assert.Equal((byte)200, got.GetByteProperty("byte"));
                Assert.Equal(short.MinValue, got.GetShortProperty("short"));
                Assert.Equal(int.MaxValue, got.GetIntProperty("int"));
                Assert.Equal(long.MinValue, got.GetLongProperty("long"));
                Assert.Equal(3.14159274f, got.GetFloatProperty("float"));
                Assert.Equal(1.0 / 3, got.GetDoubleProperty("double"));
                Assert.Equal("<&>'\" \u00e9", got.GetStringProperty("string"));
                Assert.Equal("", got.GetStringProperty("empty"));
                Assert.True(got.PropertyExists("nothing"));
                Assert.Null(got.GetStringProperty("nothing"));
                Assert.Equal("arm-1", got.GetStringProperty("JMS_IBM_ArmCorrelator"));
                Assert.Equal(31, got.GetObjectProperty("objInt"));
                Assert.Equal(31L, got.GetObjectProperty("objLong"));
                Assert.Equal(2.5, got.GetObjectProperty("objDouble"));
                Assert.Equal('x', got.GetCharProperty("char"));
                Assert.Equal("order", got.JMSType);
                Assert.Equal("ID:00112233445566778899aabbccddeeff0011223344556677", got.JMSCorrelationID);
                Assert.Equal("P2P.BIG", got.JMSReplyTo.Name);
                Assert.Equal("P2P.FOLDERS", got.JMSDestination.Name);
                // The timestamp is set when the message is sent, so it is nonzero on receipt.
                Assert.True(got.JMSTimestamp > 0);

                // A text message typed by an mcd:// URI carries domain, set, type and format in the mcd folder.
                ITextMessage typed = session.CreateTextMessage("<x/>");
                typed.JMSType = "mcd://xml/set1/type1?format=XML";
                producer.Send(typed);
                var gotTyped = (ITextMessage)consumer.Receive(5000);
                Assert.Equal("<x/>", gotTyped.Text);
                Assert.Equal("mcd://xml/set1/type1?format=XML", gotTyped.JMSType);

                // A message of another IMessage implementation is copied property by property.
                producer.Send((IMessage)new ForeignMessage(new System.Collections.Hashtable { { "n", 31 }, { "d", 2.5 } }).GetTransparentProxy());
                IMessage gotForeign = consumer.Receive(5000);
                Assert.Equal(31, gotForeign.GetIntProperty("n"));
                Assert.Equal(2.5, gotForeign.GetDoubleProperty("d"));

                // To an MQ target client the body goes without an MQRFH2: the text arrives, the properties do not.
                ITextMessage plain = session.CreateTextMessage("plain");
                plain.SetIntProperty("lost", 1);
                // The queue URI with targetClient=1 marks the receiver as an MQ client.
                session.CreateProducer(session.CreateQueue("queue:///P2P.FOLDERS?targetClient=1")).Send(plain);
                var gotPlain = (ITextMessage)consumer.Receive(5000);
                Assert.Equal("plain", gotPlain.Text);
                Assert.False(gotPlain.PropertyExists("lost"));
            }
        }

        [Fact]
        public void Selector_MatchesValuesWithMarkupCharacters()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.SELECT2");
                IMessageProducer producer = session.CreateProducer(q);
                // Three values that differ only in escaping or a trailing space. Only the first
                // equals the selector literal exactly.
                foreach (string v in new[] { "a<b", "a&lt;b", "a<b " })
                {
                    ITextMessage m = session.CreateTextMessage(v);
                    m.SetStringProperty("v", v);
                    // d is 0.30000000000000004, which is greater than 0.3, so this condition does
                    // not exclude any message.
                    m.SetDoubleProperty("d", 0.1 + 0.2);
                    producer.Send(m);
                }
                conn.Start();
                // "a&lt;b" is literal text and "a<b " has a trailing space, so only the message
                // with v equal to "a<b" matches.
                using (IMessageConsumer c = session.CreateConsumer(q, "v = 'a<b' AND d > 0.3"))
                {
                    Assert.Equal("a<b", ((ITextMessage)c.Receive(2000)).Text);
                    Assert.Null(c.ReceiveNoWait());
                }
                using (IMessageConsumer rest = session.CreateConsumer(q))
                {
                    // The two messages the selector skipped are drained, leaving P2P.SELECT2
                    // empty.
                    Assert.NotNull(rest.Receive(2000));
                    Assert.NotNull(rest.Receive(2000));
                }
            }
        }

        [Fact]
        public void LargeMessage_IsReceivedWhole()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("P2P.BIG");
                IMessageProducer producer = session.CreateProducer(q);
                IMessageConsumer consumer = session.CreateConsumer(q);
                conn.Start();
                // 300003 characters, ending in "end", so full equality also checks the tail.
                string big = new string('x', 300000) + "end";
                producer.Send(session.CreateTextMessage("small"));
                producer.Send(session.CreateTextMessage(big));
                producer.Send(session.CreateTextMessage("small again"));
                // The small messages on either side of the large one arrive whole and in the order
                // they were sent.
                Assert.Equal("small", ((ITextMessage)consumer.Receive(2000)).Text);
                Assert.Equal(big, ((ITextMessage)consumer.Receive(2000)).Text);
                Assert.Equal("small again", ((ITextMessage)consumer.Receive(2000)).Text);
            }
        }

        [Fact]
        public void BackoutThresholdZero_NeverMovesTheMessage()
        {
            using (IConnection conn = Factory().CreateConnection())
            {
                ISession tx = conn.CreateSession(true, AcknowledgeMode.SessionTransacted);
                IDestination q = tx.CreateQueue("P2P.TX");
                IMessageConsumer consumer = tx.CreateConsumer(q);
                // Sent through the transacted session, so the message is put only at the Commit
                // that follows.
                tx.CreateProducer(q).Send(tx.CreateTextMessage("again"));
                tx.Commit();
                // The message is committed before Start, so it is waiting when the loop begins.
                conn.Start();
                // P2P.TX has no bothresh, so its threshold is zero. Each rollback raises the
                // delivery count, which runs 1 to 4 over the loop.
                for (int i = 0; i < 4; i++)
                {
                    IMessage m = consumer.Receive(2000);
                    Assert.Equal(i + 1, m.GetIntProperty("JMSXDeliveryCount"));
                    tx.Rollback();
                }
                // After four rollbacks the message is still delivered. The commit then removes it,
                // leaving P2P.TX empty.
                Assert.NotNull(consumer.Receive(2000));
                tx.Commit();
            }
        }
    }
}
