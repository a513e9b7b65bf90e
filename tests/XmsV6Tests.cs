/*
 * Runs the XMS client in provider-version 6 mode end to end against a queue manager. Each test
 * opens a connection, builds sessions, producers and consumers on it, and asserts on what comes
 * back. xUnit creates one XmsV6Fixture for the class and passes its QueueManagerFixture to every
 * test instance, so all tests share one queue manager and its queues, such as Q2. For that reason
 * the tests read back what they put on Q2, since a message left there would reach a later test's
 * consumer. Some tests also go through the classic IBM.WMQ classes, either to put a message that
 * has no JMS headers or to inhibit gets on a queue.
 */
using System;
using IBM.XMS;
using Xunit;

namespace Tests
{
    /// <summary>The stand-in with its shipped definitions (QM1.definitions), for the V6 tests.</summary>
    public sealed class XmsV6Fixture : IDisposable
    {
        /// <summary>
        /// Created along with the fixture, so the queue manager is running before the first test
        /// and lasts until xUnit disposes the fixture after the last one. The no-argument
        /// constructor uses the default definitions, unlike the one that takes a definitions file
        /// path in QueueManagerBelowCommandLevel700_ConnectsInV6Mode.
        /// </summary>
        public readonly QueueManagerFixture Qm = new QueueManagerFixture();

        /// <summary>
        /// xUnit calls this once, after every test of XmsV6Tests has run, so the shared queue
        /// manager is shut down only then.
        /// </summary>
        public void Dispose()
        {
            Qm.Dispose();
        }
    }

    /// <summary>
    /// 001 (IBM.XMS) in provider-version 6 mode (Client/WMQ/MqV6Impl over the classic MQ classes of 021) against the
    /// queue manager stand-in, through the public API as a program uses it.
    /// </summary>
    public class XmsV6Tests : IClassFixture<XmsV6Fixture>
    {
        /// <summary>
        /// Taken from the class fixture rather than created here, because xUnit builds a new
        /// XmsV6Tests for each test and the queue manager must outlive them all.
        /// </summary>
        private readonly QueueManagerFixture qm;

        public XmsV6Tests(XmsV6Fixture fixture)
        {
            qm = fixture.Qm;
        }

        /// <summary>
        /// Sets provider version "6" explicitly, so the client takes the V6 path whatever command
        /// level the queue manager reports. brokerVersion chooses how publish/subscribe commands
        /// are sent to the queued broker; only the publish/subscribe theory passes a value other
        /// than the default V1. The caller owns the returned connection and must dispose it.
        /// </summary>
        private IConnection Connect(int brokerVersion = XMSC.WMQ_BROKER_V1)
        {
            IConnectionFactory cf = qm.XmsFactory();
            cf.SetStringProperty(XMSC.WMQ_PROVIDER_VERSION, "6");
            cf.SetIntProperty(XMSC.WMQ_BROKER_VERSION, brokerVersion);
            return cf.CreateConnection();
        }

        [Fact]
        public void PointToPoint_SendAndReceive()
        {
            using (IConnection conn = Connect())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("Q2");
                IMessageProducer producer = session.CreateProducer(q);
                IMessageConsumer consumer = session.CreateConsumer(q);
                // No message is delivered until the connection is started, so Start has to come
                // before Receive.
                conn.Start();
                ITextMessage sent = session.CreateTextMessage("hello v6");
                sent.SetStringProperty("colour", "blue");
                producer.Send(sent);
                // Receive waits up to 5000 ms and returns null on timeout; the cast keeps that
                // null, and NotNull then reports it.
                ITextMessage got = (ITextMessage)consumer.Receive(5000);
                Assert.NotNull(got);
                Assert.Equal("hello v6", got.Text);
                Assert.Equal("blue", got.GetStringProperty("colour"));
                // Send assigns JMSMessageID on the sent object, so matching ids show that the same
                // message made the round trip.
                Assert.Equal(sent.JMSMessageID, got.JMSMessageID);
                // Confirms that exactly one message arrived, which also leaves Q2 empty.
                Assert.Null(consumer.ReceiveNoWait());
            }
        }

        [Fact]
        public void MessageFromAnMqApplication_TakesItsDeliveryModeFromTheDescriptor()
        {
            // A plain MQ application's connection over SYSTEM.DEF.SVRCONN, used to put a
            // string-format message that carries no JMS header folder.
            var mgr = new IBM.WMQ.MQQueueManager(qm.Name, new System.Collections.Hashtable {
                { IBM.WMQ.MQC.HOST_NAME_PROPERTY, qm.Host }, { IBM.WMQ.MQC.PORT_PROPERTY, qm.Port },
                { IBM.WMQ.MQC.CHANNEL_PROPERTY, "SYSTEM.DEF.SVRCONN" } });
            // Disconnect sits in finally so that a failed put or open does not leave this
            // connection behind.
            try
            {
                var m = new IBM.WMQ.MQMessage();
                m.Format = IBM.WMQ.MQC.MQFMT_STRING;
                // Persistence is set only in the message descriptor; nothing else in the message
                // carries a delivery mode.
                m.Persistence = IBM.WMQ.MQC.MQPER_PERSISTENT;
                m.WriteString("no jms folder");
                IBM.WMQ.MQQueue q2 = mgr.AccessQueue("Q2", IBM.WMQ.MQC.MQOO_OUTPUT);
                q2.Put(m);
                q2.Close();
            }
            finally
            {
                mgr.Disconnect();
            }
            using (IConnection conn = Connect())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageConsumer consumer = session.CreateConsumer(session.CreateQueue("Q2"));
                conn.Start();
                ITextMessage got = (ITextMessage)consumer.Receive(5000);
                Assert.Equal("no jms folder", got.Text);
                // The client has to derive JMSDeliveryMode from the descriptor's MQPER_PERSISTENT
                // value, because the message has no JMS folder.
                Assert.Equal(DeliveryMode.Persistent, got.JMSDeliveryMode);
            }
        }

        [Fact]
        public void Selector_EvaluatedInTheClient()
        {
            using (IConnection conn = Connect())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("Q2");
                IMessageProducer producer = session.CreateProducer(q);
                // Message ids in send order: ids[3] belongs to "white".
                var ids = new System.Collections.Generic.List<string>();
                foreach (string colour in new[] { "red", "blue", "green", "white" })
                {
                    ITextMessage m = session.CreateTextMessage(colour);
                    m.SetStringProperty("colour", colour);
                    // size is the text length, so red is 3, blue 4, green 5 and white 5.
                    m.SetIntProperty("size", colour.Length);
                    producer.Send(m);
                    ids.Add(m.JMSMessageID);
                }
                // Trace: red fails LIKE 'b%', blue matches 'b%' with size 4 in 3..4, and green and
                // white fail the colour test. Only blue is taken, so red, green and white stay on
                // Q2.
                IMessageConsumer blue = session.CreateConsumer(q, "colour LIKE 'b%' AND size BETWEEN 3 AND 4");
                conn.Start();
                Assert.Equal("blue", ((ITextMessage)blue.Receive(5000)).Text);
                // Null here shows that the unmatched messages were skipped, not delivered to this
                // consumer.
                Assert.Null(blue.ReceiveNoWait());
                blue.Close();
                // Of red, green and white this takes red and then green, in send order, leaving
                // only white.
                IMessageConsumer rest = session.CreateConsumer(q, "colour IN ('red', 'green')");
                Assert.Equal("red", ((ITextMessage)rest.Receive(5000)).Text);
                Assert.Equal("green", ((ITextMessage)rest.Receive(5000)).Text);
                Assert.Null(rest.ReceiveNoWait());
                rest.Close();
                // A selector on the message id alone is matched by the get itself.
                IMessageConsumer byId = session.CreateConsumer(q, "JMSMessageID = '" + ids[3] + "'");
                Assert.Equal("white", ((ITextMessage)byId.Receive(5000)).Text);
                byId.Close();
                // Both ends wild; the delivery mode compares as text, as the queue manager compares it on V7.
                foreach (string colour in new[] { "gold", "white" })
                {
                    ITextMessage m = session.CreateTextMessage(colour);
                    m.SetStringProperty("colour", colour);
                    // Sends with an explicit delivery mode, priority 4 and time-to-live 0: white
                    // is persistent and gold non-persistent.
                    producer.Send(m, colour == "white" ? DeliveryMode.Persistent : DeliveryMode.NonPersistent, 4, 0);
                }
                // Trace: "gold" has no 'e', while "white" has one and is persistent, so only white
                // matches.
                IMessageConsumer persistentE = session.CreateConsumer(q, "colour LIKE '%e%' AND JMSDeliveryMode = 'PERSISTENT'");
                Assert.Equal("white", ((ITextMessage)persistentE.Receive(5000)).Text);
                persistentE.Close();
                // Only gold is left at this point, and it is non-persistent, so this selector must
                // take nothing and leave gold on Q2.
                IMessageConsumer numeric = session.CreateConsumer(q, "JMSDeliveryMode = 2");
                Assert.Null(numeric.ReceiveNoWait());
                numeric.Close();
                // Gold has no 'e', so NOT LIKE '%e%' takes it and empties Q2. This consumer is not
                // closed here; it is closed when the connection is disposed.
                Assert.Equal("gold", ((ITextMessage)session.CreateConsumer(q, "colour NOT LIKE '%e%'").Receive(5000)).Text);
                // A comparison with no right-hand operand is rejected as soon as the consumer is
                // created.
                Assert.Throws<InvalidSelectorException>(() => session.CreateConsumer(q, "colour = "));
            }
        }

        [Fact]
        public void Browser_LeavesMessagesOnTheQueue()
        {
            using (IConnection conn = Connect())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("Q2");
                IMessageProducer producer = session.CreateProducer(q);
                // Sending does not need a started connection; only delivery to consumers waits for
                // Start.
                producer.Send(session.CreateTextMessage("one"));
                producer.Send(session.CreateTextMessage("two"));
                conn.Start();
                var seen = new System.Collections.Generic.List<string>();
                IQueueBrowser browser = session.CreateBrowser(q);
                // Enumerating the browser yields the messages in queue order without removing
                // them.
                foreach (IMessage m in browser)
                    seen.Add(((ITextMessage)m).Text);
                browser.Close();
                Assert.Equal(new[] { "one", "two" }, seen);
                // A consumer created after the browse still gets both messages, which shows the
                // browse left them in place; these receives also empty Q2.
                IMessageConsumer consumer = session.CreateConsumer(q);
                Assert.Equal("one", ((ITextMessage)consumer.Receive(5000)).Text);
                Assert.Equal("two", ((ITextMessage)consumer.Receive(5000)).Text);
            }
        }

        [Fact]
        public void Transactions_CommitAndRollback()
        {
            using (IConnection conn = Connect())
            {
                // In a transacted session, sends take effect only on Commit, and messages received
                // since the last Commit are returned to the queue on Rollback.
                ISession tx = conn.CreateSession(true, AcknowledgeMode.SessionTransacted);
                IDestination q = tx.CreateQueue("Q2");
                IMessageProducer producer = tx.CreateProducer(q);
                IMessageConsumer consumer = tx.CreateConsumer(q);
                conn.Start();
                producer.Send(tx.CreateTextMessage("rolled back"));
                // The rollback discards the uncommitted send, so nothing reaches the queue.
                tx.Rollback();
                Assert.Null(consumer.ReceiveNoWait());
                producer.Send(tx.CreateTextMessage("kept"));
                tx.Commit();
                IMessage got = consumer.Receive(5000);
                Assert.Equal("kept", ((ITextMessage)got).Text);
                // Rolling back the receive puts "kept" back on the queue; it arrives again with
                // JMSRedelivered set to true.
                tx.Rollback();
                got = consumer.Receive(5000);
                Assert.Equal("kept", ((ITextMessage)got).Text);
                Assert.True(got.JMSRedelivered);
                // This commit makes the second receive final, so the queue ends up empty.
                tx.Commit();
                Assert.Null(consumer.ReceiveNoWait());
            }
        }

        [Fact]
        public void TemporaryQueue_RequestReply()
        {
            using (IConnection conn = Connect())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // The test expects the generated name of the temporary queue to begin with "AMQ".
                IDestination temp = session.CreateTemporaryQueue();
                Assert.StartsWith("AMQ", temp.Name);
                IMessageConsumer consumer = session.CreateConsumer(temp);
                conn.Start();
                ITextMessage request = session.CreateTextMessage("ping");
                // The request names its own destination as the reply queue; the check on
                // JMSReplyTo below shows that the setting survived the send.
                request.JMSReplyTo = temp;
                session.CreateProducer(temp).Send(request);
                IMessage got = consumer.Receive(5000);
                Assert.Equal("ping", ((ITextMessage)got).Text);
                Assert.Equal(temp.Name, got.JMSReplyTo.Name);
                consumer.Close();
                // The name is saved before Dispose so the deleted queue can be addressed by name
                // again; a send to it must then throw an XMSException.
                string name = temp.Name;
                temp.Dispose();
                Assert.ThrowsAny<XMSException>(() => session.CreateProducer(session.CreateQueue(name)).Send(session.CreateTextMessage("gone")));
            }
        }

        /// <summary>
        /// Runs once for each broker version, with the same expectations for both.
        /// </summary>
        [Theory]
        [InlineData(XMSC.WMQ_BROKER_V1)]   // commands in MQRFH name/value strings
        [InlineData(XMSC.WMQ_BROKER_V2)]   // commands in the MQRFH2 <psc> folder
        public void PublishSubscribe_ThroughTheQueuedBroker(int brokerVersion)
        {
            using (IConnection conn = Connect(brokerVersion))
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination news = session.CreateTopic("news/sport");
                // The wildcard subscription matches news/sport but not weather.
                IMessageConsumer all = session.CreateConsumer(session.CreateTopic("news/*"));
                IMessageConsumer sport = session.CreateConsumer(news, "team = 'blue'");
                conn.Start();
                IMessageProducer producer = session.CreateProducer(news);
                foreach (string team in new[] { "red", "blue" })
                {
                    ITextMessage m = session.CreateTextMessage("goal " + team);
                    m.SetStringProperty("team", team);
                    producer.Send(m);
                }
                // "weather" matches neither subscription, which is why the Receive(500) below
                // returns null.
                session.CreateProducer(session.CreateTopic("weather")).Send(session.CreateTextMessage("rain"));
                // The wildcard subscriber gets both publications in the order they were published.
                Assert.Equal("goal red", ((ITextMessage)all.Receive(5000)).Text);
                Assert.Equal("goal blue", ((ITextMessage)all.Receive(5000)).Text);
                Assert.Null(all.Receive(500));
                // The selector lets only the blue publication through to this subscriber.
                Assert.Equal("goal blue", ((ITextMessage)sport.Receive(5000)).Text);
                Assert.Null(sport.ReceiveNoWait());
                // Closing a subscriber removes what it left unread from the shared subscriber queue,
                // and deregisters it: a publication after that reaches no one.
                producer.Send(session.CreateTextMessage("unread"));
                sport.Close();
                all.Close();
                producer.Send(session.CreateTextMessage("late"));
                // SYSTEM.JMS.ND.SUBSCRIBER.QUEUE is the shared subscriber queue named in the
                // comment above. Finding it empty shows both that "unread" was removed when the
                // subscribers closed and that "late" was never delivered.
                Assert.Null(session.CreateConsumer(session.CreateQueue("SYSTEM.JMS.ND.SUBSCRIBER.QUEUE")).Receive(500));
            }
        }

        [Fact]
        public void DurableSubscription_KeepsPublicationsWhileClosed()
        {
            using (IConnection conn = Connect())
            {
                // The client id together with the name "gold" identifies the durable subscription,
                // so it is set before the subscriber is created.
                conn.ClientID = "v6client";
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("prices/gold");
                IMessageConsumer durable = session.CreateDurableSubscriber(topic, "gold");
                conn.Start();
                IMessageProducer producer = session.CreateProducer(topic);
                producer.Send(session.CreateTextMessage("100"));
                Assert.Equal("100", ((ITextMessage)durable.Receive(5000)).Text);
                // Closing does not end the subscription: "101", published while it is closed, is
                // held and delivered when a subscriber reopens with the same topic and name.
                durable.Close();
                producer.Send(session.CreateTextMessage("101"));
                durable = session.CreateDurableSubscriber(topic, "gold");
                Assert.Equal("101", ((ITextMessage)durable.Receive(5000)).Text);
                durable.Close();
                // Once unsubscribed, "102" reaches no subscriber, so the shared durable queue
                // stays empty, and a second Unsubscribe of the same name throws.
                session.Unsubscribe("gold");
                producer.Send(session.CreateTextMessage("102"));
                Assert.Null(session.CreateConsumer(session.CreateQueue("SYSTEM.JMS.D.SUBSCRIBER.QUEUE")).Receive(500));
                Assert.ThrowsAny<XMSException>(() => session.Unsubscribe("gold"));
            }
        }

        [Fact]
        public void DurableSubscription_OnItsOwnSubscriberQueue_KeepsPublicationsWhileClosed()
        {
            using (IConnection conn = Connect())
            {
                conn.ClientID = "v6own";
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("prices/silver");
                // A name ending in '*' asks for a subscriber queue of the subscription's own (not shared).
                topic.SetStringProperty(XMSC.WMQ_BROKER_DUR_SUBQ, "SYSTEM.JMS.D.OWN.*");
                IMessageConsumer durable = session.CreateDurableSubscriber(topic, "silver");
                conn.Start();
                // Closed at once, so "20" is published while no subscriber is open.
                durable.Close();
                IMessageProducer producer = session.CreateProducer(topic);
                producer.Send(session.CreateTextMessage("20"));
                durable = session.CreateDurableSubscriber(topic, "silver");
                // The broker answered the reopen after it took the publication: it is not on the shared queue.
                IQueueBrowser shared = session.CreateBrowser(session.CreateQueue("SYSTEM.JMS.D.SUBSCRIBER.QUEUE"));
                // MoveNext returning false shows the shared durable queue holds nothing.
                Assert.False(shared.GetEnumerator().MoveNext());
                shared.Close();
                Assert.Equal("20", ((ITextMessage)durable.Receive(5000)).Text);
                durable.Close();
                // Removes the subscription so it does not persist in the queue manager the fixture
                // shares with the other tests.
                session.Unsubscribe("silver");
            }
        }

        [Fact]
        public void BlankSubscriberQueueName_GetsASubscriberQueueOfItsOwn()
        {
            IConnectionFactory cf = qm.XmsFactory();
            cf.SetStringProperty(XMSC.WMQ_PROVIDER_VERSION, "6");
            // An empty name for the non-durable subscriber queue; the test only checks that a
            // subscriber set up this way still receives its publication.
            cf.SetStringProperty(XMSC.WMQ_BROKER_SUBQ, "");
            using (IConnection conn = cf.CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("prices/copper");
                IMessageConsumer consumer = session.CreateConsumer(topic);
                conn.Start();
                session.CreateProducer(topic).Send(session.CreateTextMessage("5"));
                Assert.Equal("5", ((ITextMessage)consumer.Receive(5000)).Text);
                consumer.Close();
            }
        }

        /// <summary>
        /// Sets the queue's get-inhibited attribute through a separate classic MQ connection,
        /// opened with MQOO_SET and disconnected in finally. The null argument means no character
        /// attributes are changed.
        /// </summary>
        private void InhibitGet(string queue, bool inhibit)
        {
            var mgr = qm.Connect();
            try
            {
                IBM.WMQ.MQQueue q = mgr.AccessQueue(queue, IBM.WMQ.MQC.MQOO_SET);
                q.Set(new[] { IBM.WMQ.MQC.MQIA_INHIBIT_GET },
                      new[] { inhibit ? IBM.WMQ.MQC.MQQA_GET_INHIBITED : IBM.WMQ.MQC.MQQA_GET_ALLOWED }, null);
                q.Close();
            }
            finally
            {
                mgr.Disconnect();
            }
        }

        [Theory]
        [InlineData("SYSTEM.JMS.REPORT.QUEUE")]          // the broker's reply to the deregister can't be read
        [InlineData("SYSTEM.JMS.ND.SUBSCRIBER.QUEUE")]   // the subscriber's leftover messages can't be removed
        public void SubscriberClose_CleanupFails_CloseFails(string inhibited)
        {
            using (IConnection conn = Connect())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageConsumer consumer = session.CreateConsumer(session.CreateTopic("prices/tin"));
                conn.Start();
                // Inhibited after the subscription is in place, so that only the cleanup done by
                // Close can fail.
                InhibitGet(inhibited, true);
                try
                {
                    Assert.ThrowsAny<XMSException>(() => consumer.Close());
                }
                finally
                {
                    // Allowed again in finally; otherwise the queue would stay get-inhibited for
                    // every later test sharing the queue manager.
                    InhibitGet(inhibited, false);
                }
            }
        }

        [Fact]
        public void QueueManagerBelowCommandLevel700_ConnectsInV6Mode()
        {
            // A temporary definitions file for a second queue manager at command level 600 with
            // only Q2 defined; it is deleted in finally.
            string definitions = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(definitions, "qmgr QM1 cmdlevel=600\nqlocal Q2\n");
            try
            {
                // This queue manager is disposed before its definitions file is deleted.
                using (var old = new QueueManagerFixture(definitions))
                {
                    using (IConnection conn = old.XmsFactory().CreateConnection())
                    {
                        // No provider version is set on this factory, so "6" here shows the client
                        // chose V6 from the queue manager's command level.
                        Assert.Equal("6", conn.GetStringProperty(XMSC.WMQ_PROVIDER_VERSION));
                        ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                        IDestination q = session.CreateQueue("Q2");
                        session.CreateProducer(q).Send(session.CreateTextMessage("to an older queue manager"));
                        conn.Start();
                        Assert.Equal("to an older queue manager", ((ITextMessage)session.CreateConsumer(q).Receive(5000)).Text);
                    }
                }
            }
            finally
            {
                System.IO.File.Delete(definitions);
            }
        }

        [Fact]
        public void MessageListener_FailingOnASelectedMessage_GetsItBackWhole()
        {
            using (IConnection conn = Connect())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("Q2");
                // Counts every delivery attempt, failed ones included.
                int calls = 0;
                string text = null;
                var got = new System.Threading.ManualResetEvent(false);
                // A selector makes the consumer browse, then remove the message it selected.
                IMessageConsumer consumer = session.CreateConsumer(q, "colour = 'red'");
                // The listener runs on the client's delivery thread; text is read only after
                // WaitOne has seen the event set.
                consumer.MessageListener = m =>
                {
                    // Five failed attempts put the message back on the queue; the next delivery succeeds.
                    if (++calls <= 5) throw new InvalidOperationException("listener failure");
                    text = ((ITextMessage)m).Text;
                    got.Set();
                };
                conn.Start();
                // The message is sent from a second session, because the first one belongs to its
                // asynchronous listener once the connection starts.
                ISession sender = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                ITextMessage sent = sender.CreateTextMessage("put back whole");
                sent.SetStringProperty("colour", "red");
                sender.CreateProducer(q).Send(sent);
                // Waits up to 10 s, longer than the other tests, to allow for the five failed
                // deliveries before the successful one.
                Assert.True(got.WaitOne(10000));
                // The text matches what was sent, which shows the message came back with its body
                // intact after the failures.
                Assert.Equal("put back whole", text);
            }
        }

        [Fact]
        public void MessageListener_DeliversAsynchronously()
        {
            using (IConnection conn = Connect())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination q = session.CreateQueue("Q2");
                string text = null;
                var got = new System.Threading.ManualResetEvent(false);
                // The consumer is kept only through its listener; it is closed along with the
                // connection.
                session.CreateConsumer(q).MessageListener = m => { text = ((ITextMessage)m).Text; got.Set(); };
                conn.Start();
                ISession sender = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                sender.CreateProducer(q).Send(sender.CreateTextMessage("async"));
                Assert.True(got.WaitOne(5000));
                Assert.Equal("async", text);
            }
        }
    }
}
