using System;
using System.Collections;
using System.IO;
using System.Threading;
using IBM.XMS;
using Xunit;

namespace Tests
{
    /// <summary>One stand-in for the tests of the class, and a bindings file (tests/data/xms.bindings) whose connection factory names it.</summary>
    public sealed class XmsAsyncPubSubFixture : IDisposable
    {
        public readonly QueueManagerFixture Qm = new QueueManagerFixture();
        public readonly string BindingsFile;

        public XmsAsyncPubSubFixture()
        {
            // The port is part of the file name, so fixtures running at the same time on different
            // ports write different files.
            BindingsFile = Path.Combine(Path.GetTempPath(), "xms-" + Qm.Port + ".bindings");
            string text = File.ReadAllText(Path.Combine(ProgramRunner.BinDir, "..", "tests", "data", "xms.bindings"));
            // Replaces the @HOST@, @PORT@ and @QMGR@ tokens in the template with this fixture's
            // values. The tests look up SampleCF, SampleQ and SampleTopic in the result.
            File.WriteAllText(BindingsFile, text.Replace("@HOST@", Qm.Host).Replace("@PORT@", Qm.Port.ToString()).Replace("@QMGR@", Qm.Name));
        }

        public void Dispose()
        {
            File.Delete(BindingsFile);
            Qm.Dispose();
        }
    }

    /// <summary>
    /// IBM.XMS (001) on the provider-version 7 path against the queue manager stand-in, as a program uses it:
    /// asynchronous delivery and the exception listener, temporary queues and the Requestor, publish/subscribe,
    /// InitialContext lookups from a file:// bindings file.
    /// </summary>
    public class XmsAsyncPubSubTests : IClassFixture<XmsAsyncPubSubFixture>
    {
        private readonly QueueManagerFixture qm;
        private readonly string bindingsFile;

        public XmsAsyncPubSubTests(XmsAsyncPubSubFixture fixture)
        {
            qm = fixture.Qm;
            bindingsFile = fixture.BindingsFile;
        }

        /// <summary>
        /// Every connection comes from the given fixture's factory, so passing a private fixture
        /// points a test at that queue manager.
        /// </summary>
        private static IConnectionFactory Factory(QueueManagerFixture qm) => qm.XmsFactory();

        // ---- job 3: asynchronous delivery, exception listener ----

        [Fact]
        public void MessageListener_ReceivesSentMessagesInOrder()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q2");
                var got = new System.Collections.Concurrent.BlockingCollection<string>();
                // The listener joins the text and the colour property, for example one/red, so one
                // check covers both the body and the properties. Results go through a
                // BlockingCollection because the listener runs on the delivery thread.
                session.CreateConsumer(queue).MessageListener = m => got.Add(((ITextMessage)m).Text + "/" + m.GetStringProperty("colour"));
                conn.Start();
                // A session with a running listener is its delivery thread's; the program sends on another.
                ISession sender = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageProducer producer = sender.CreateProducer(queue);
                // Three sends in a fixed order, and the expected list requires them to arrive in
                // that same order.
                foreach (string text in new[] { "one", "two", "three" })
                {
                    ITextMessage m = sender.CreateTextMessage(text);
                    m.SetStringProperty("colour", "red");
                    producer.Send(m);
                }
                string item;
                foreach (string expected in new[] { "one/red", "two/red", "three/red" })
                {
                    // TryTake with a 10-second limit turns a lost message into a failed assertion
                    // instead of a hang.
                    Assert.True(got.TryTake(out item, 10000), "no message for " + expected);
                    Assert.Equal(expected, item);
                }
            }
        }

        [Fact]
        public void ListenerConsumerClosed_NextListenerOnTheSessionStillDelivered()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // A listener is set, delivery is started and that consumer is closed while
                // running. The session must still deliver to a listener added afterwards on
                // another queue.
                IMessageConsumer first = session.CreateConsumer(session.CreateQueue("Q1"));
                first.MessageListener = m => { };
                conn.Start();
                first.Close();
                var got = new System.Collections.Concurrent.BlockingCollection<string>();
                session.CreateConsumer(session.CreateQueue("Q2")).MessageListener = m => got.Add(((ITextMessage)m).Text);
                // Sent from a separate session, because the listening session belongs to its
                // delivery thread.
                ISession sender = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                sender.CreateProducer(sender.CreateQueue("Q2")).Send(sender.CreateTextMessage("still here"));
                string item;
                Assert.True(got.TryTake(out item, 10000), "the next listener got nothing");
                Assert.Equal("still here", item);
            }
        }

        [Fact]
        public void ExceptionListener_HearsBrokenConnection()
        {
            // A private queue manager, so disposing it below breaks only this connection.
            using (var own = new QueueManagerFixture())
            using (IConnection conn = Factory(own).CreateConnection())
            {
                var heard = new ManualResetEventSlim();
                Exception seen = null;
                // The listener records the exception and sets the event. The test waits up to 20
                // seconds for it.
                conn.ExceptionListener = e => { seen = e; heard.Set(); };
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // A started consumer with a listener keeps the connection in use when the queue
                // manager goes away.
                session.CreateConsumer(session.CreateQueue("Q2")).MessageListener = m => { };
                conn.Start();
                own.Dispose();
                Assert.True(heard.Wait(20000), "the exception listener heard nothing");
                // The XMSException must link the underlying MQException, and that exception must
                // carry MQRC_CONNECTION_BROKEN.
                var mqe = Assert.IsType<IBM.WMQ.MQException>(((XMSException)seen).LinkedException);
                Assert.Equal(IBM.WMQ.MQC.MQRC_CONNECTION_BROKEN, mqe.Reason);
            }
        }

        [Fact]
        public void ListenerFailure_ReportedToExceptionListener_AndMessageRedelivered()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                Exception reported = null;
                conn.ExceptionListener = e => reported = e;
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q2");
                // One exception instance, so Assert.Same can prove that the connection's listener
                // got exactly what the message listener threw.
                var failure = new XMSException("listener failed");
                var deliveries = new System.Collections.Concurrent.BlockingCollection<bool>();
                // Throws only on the first delivery. With auto-acknowledge, the failed message
                // must come back with JMSRedelivered true, and it is accepted on that second
                // delivery.
                session.CreateConsumer(queue).MessageListener = m =>
                {
                    deliveries.Add(m.JMSRedelivered);
                    if (!m.JMSRedelivered) throw failure;
                };
                ISession sender = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // Sent before Start, so the message is already waiting when delivery begins.
                sender.CreateProducer(queue).Send(sender.CreateTextMessage("fragile"));
                conn.Start();
                bool redelivered;
                Assert.True(deliveries.TryTake(out redelivered, 10000));
                Assert.False(redelivered);
                Assert.True(deliveries.TryTake(out redelivered, 10000), "not redelivered");
                Assert.True(redelivered);
                Assert.Same(failure, reported);
                // Once the redelivery has been handled without throwing, no third delivery may
                // arrive within 500 ms.
                Assert.False(deliveries.TryTake(out redelivered, 500));
            }
        }

        [Fact]
        public void ExceptionListener_ReplacedFromItsOwnCallback_ReturnsAtOnce()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                var swapped = new ManualResetEventSlim();
                ExceptionListener second = e => { };
                // The first exception listener replaces itself with second from inside its own
                // callback. If setting ExceptionListener waited for the running callback to
                // finish, it would wait on itself and swapped would never be set.
                conn.ExceptionListener = e => { conn.ExceptionListener = second; swapped.Set(); };
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q2");
                var deliveries = new System.Collections.Concurrent.BlockingCollection<bool>();
                session.CreateConsumer(queue).MessageListener = m =>
                {
                    deliveries.Add(m.JMSRedelivered);
                    if (!m.JMSRedelivered) throw new XMSException("listener failed");
                };
                ISession sender = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                sender.CreateProducer(queue).Send(sender.CreateTextMessage("fragile"));
                conn.Start();
                bool redelivered;
                Assert.True(deliveries.TryTake(out redelivered, 10000));
                Assert.True(swapped.Wait(5000), "the swap inside the callback stalled");
                // The redelivery must still arrive after the swap.
                Assert.True(deliveries.TryTake(out redelivered, 10000));
            }
        }

        [Fact]
        public void ExceptionListener_NotToldOfAnOrderlyClose()
        {
            // No using block here: the test closes the connection explicitly and then checks that
            // nothing was reported.
            IConnection conn = Factory(qm).CreateConnection();
            int heard = 0;
            conn.ExceptionListener = e => Interlocked.Increment(ref heard);
            ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
            session.CreateConsumer(session.CreateQueue("Q2")).MessageListener = m => { };
            conn.Start();
            conn.Close();
            // Gives a late callback from the delivery thread one second to arrive after Close
            // before heard is checked.
            Thread.Sleep(1000);
            Assert.Equal(0, heard);
        }

        // ---- job 6: temporary queues and the Requestor ----

        [Fact]
        public void Requestor_GetsTheReplyOnItsTemporaryQueue()
        {
            using (IConnection server = Factory(qm).CreateConnection())
            using (IConnection client = Factory(qm).CreateConnection())
            {
                ISession serverSession = server.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // A producer with no destination, so each reply can go to the request's own
                // JMSReplyTo.
                IMessageProducer replies = serverSession.CreateProducer(null);
                serverSession.CreateConsumer(serverSession.CreateQueue("Q1")).MessageListener = request =>
                {
                    ITextMessage reply = serverSession.CreateTextMessage("re: " + ((ITextMessage)request).Text);
                    // Copies the request's message id into the reply's correlation id, which the
                    // last assertion compares.
                    reply.JMSCorrelationID = request.JMSMessageID;
                    replies.Send(request.JMSReplyTo, reply);
                };
                server.Start();
                ISession session = client.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                client.Start();
                // The Requestor sends to Q1 with a temporary queue as JMSReplyTo and blocks in
                // Request until the reply arrives. client.Start comes first because a stopped
                // connection delivers nothing to receive.
                using (var requestor = new Requestor(session, session.CreateQueue("Q1")))
                {
                    ITextMessage request = session.CreateTextMessage("ping");
                    var reply = (ITextMessage)requestor.Request(request);
                    Assert.Equal("re: ping", reply.Text);
                    Assert.Equal(request.JMSMessageID, reply.JMSCorrelationID);
                }
            }
        }

        [Fact]
        public void TemporaryQueue_NotDeletedWhileConsumed_ThenGone()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination temp = session.CreateTemporaryQueue();
                IMessageConsumer consumer = session.CreateConsumer(temp);
                // Deleting a temporary queue that still has a consumer must fail. Once the
                // consumer is closed, the delete succeeds.
                Assert.ThrowsAny<XMSException>(() => temp.Dispose());
                consumer.Close();
                temp.Dispose();
                // After the delete the queue no longer exists, so opening it by name fails with
                // MQRC_UNKNOWN_OBJECT_NAME in the linked MQException.
                var e = Assert.ThrowsAny<XMSException>(() => session.CreateConsumer(session.CreateQueue(temp.Name)));
                Assert.Equal(IBM.WMQ.MQC.MQRC_UNKNOWN_OBJECT_NAME, ((IBM.WMQ.MQException)e.LinkedException).Reason);
            }
        }

        // ---- job 7: publish/subscribe ----

        [Fact]
        public void PubSub_NonDurableAndDurableAcrossReconnect_ThenUnsubscribe()
        {
            IConnectionFactory cf = Factory(qm);
            using (IConnection conn = cf.CreateConnection())
            {
                // A durable subscription is found by client id and name together, so the later
                // connection sets the same ClientID to resume weather.
                conn.ClientID = "pubsub";
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("news/weather");
                // Two non-durable consumers and one durable consumer on one topic, and each gets
                // its own copy of the publication.
                IMessageConsumer first = session.CreateConsumer(topic);
                IMessageConsumer second = session.CreateConsumer(topic);
                IMessageConsumer durable = session.CreateDurableSubscriber(topic, "weather");
                conn.Start();
                session.CreateProducer(topic).Send(session.CreateTextMessage("sunny"));
                Assert.Equal("sunny", ((ITextMessage)first.Receive(5000)).Text);
                Assert.Equal("sunny", ((ITextMessage)second.Receive(5000)).Text);
                Assert.Equal("sunny", ((ITextMessage)durable.Receive(5000)).Text);
            }
            // rain is published while no connection with client id pubsub exists, so only the
            // durable subscription can keep it.
            using (IConnection publisher = cf.CreateConnection())
            {
                ISession session = publisher.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                session.CreateProducer(session.CreateTopic("news/weather")).Send(session.CreateTextMessage("rain"));
            }
            using (IConnection conn = cf.CreateConnection())
            {
                conn.ClientID = "pubsub";
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("news/weather");
                IMessageConsumer durable = session.CreateDurableSubscriber(topic, "weather");
                conn.Start();
                Assert.Equal("rain", ((ITextMessage)durable.Receive(5000)).Text);
                // Only rain was kept, and nothing else is waiting for the subscription.
                Assert.Null(durable.ReceiveNoWait());
                durable.Close();
                // Unsubscribe after the close deletes the subscription. snow is published while no
                // subscription exists, so the newly created one of the same name starts empty and
                // receives nothing.
                session.Unsubscribe("weather");
                session.CreateProducer(topic).Send(session.CreateTextMessage("snow"));
                IMessageConsumer again = session.CreateDurableSubscriber(topic, "weather");
                Assert.Null(again.Receive(500));
                again.Close();
                // Removes the durable name again, so it does not remain on the shared queue
                // manager for other tests.
                session.Unsubscribe("weather");
            }
        }

        [Fact]
        public void DurableSubscription_ResumedWithAnotherSelector_StartsAfresh()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                conn.ClientID = "selector";
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("news/traffic");
                IMessageProducer producer = session.CreateProducer(topic);
                // Creates the subscription with no selector and closes it, so jam is kept for it.
                session.CreateDurableSubscriber(topic, "traffic").Close();
                ITextMessage kept = session.CreateTextMessage("jam");
                kept.SetStringProperty("road", "A1");
                producer.Send(kept);
                // Resuming the name with a different selector starts the subscription afresh. The
                // kept jam is dropped, and from then on only road = 'M4' matches, so clear arrives
                // and the second A1 message does not.
                IMessageConsumer resumed = session.CreateDurableSubscriber(topic, "traffic", "road = 'M4'", false);
                conn.Start();
                Assert.Null(resumed.Receive(500));
                ITextMessage matching = session.CreateTextMessage("clear");
                matching.SetStringProperty("road", "M4");
                producer.Send(matching);
                producer.Send(kept);
                Assert.Equal("clear", ((ITextMessage)resumed.Receive(5000)).Text);
                Assert.Null(resumed.Receive(500));
                resumed.Close();
                session.Unsubscribe("traffic");
            }
        }


        [Fact]
        public void Unsubscribe_RefusedWhileActive_AndForAnUnknownName()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                conn.ClientID = "unsub";
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageConsumer sub = session.CreateDurableSubscriber(session.CreateTopic("news/unsub"), "s1");
                // Unsubscribe while the subscriber is open throws IllegalStateException linking
                // MQRC_SUBSCRIPTION_IN_USE. After the close it succeeds, and a repeat links
                // MQRC_NO_SUBSCRIPTION.
                var active = Assert.Throws<IllegalStateException>(() => session.Unsubscribe("s1"));
                Assert.Equal(IBM.WMQ.MQC.MQRC_SUBSCRIPTION_IN_USE, ((IBM.WMQ.MQException)active.LinkedException).Reason);
                sub.Close();
                session.Unsubscribe("s1");
                var gone = Assert.Throws<IllegalStateException>(() => session.Unsubscribe("s1"));
                Assert.Equal(IBM.WMQ.MQC.MQRC_NO_SUBSCRIPTION, ((IBM.WMQ.MQException)gone.LinkedException).Reason);
            }
        }

        // ---- job 9: InitialContext ----

        [Fact]
        public void InitialContext_LooksUpFactoryQueueAndTopic()
        {
            var ctx = new InitialContext(new Hashtable { { XMSC.IC_URL, "file://" + bindingsFile } });
            var cf = (IConnectionFactory)ctx.Lookup("SampleCF");
            var queue = (IDestination)ctx.Lookup("SampleQ");
            var topic = (IDestination)ctx.Lookup("SampleTopic");
            Assert.Equal(DestinationType.Queue, queue.TypeId);
            Assert.Equal("Q2", queue.Name);
            Assert.Equal(DestinationType.Topic, topic.TypeId);
            Assert.Equal("news/sport", topic.Name);
            // A connection from the looked-up factory reaches the fixture. Opening and closing a
            // consumer on the looked-up queue shows that Q2 can be opened there.
            using (IConnection conn = cf.CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                session.CreateConsumer(queue).Close();
            }
        }

        [Fact]
        public void InitialContext_QueueLookedUpBeforeAnyFactory()
        {
            // A fresh application domain: no connection factory has been made there yet.
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Values cross the domain boundary as data slots. The callback is static, so no
                // test instance has to travel into the fresh domain.
                domain.SetData("bindings", bindingsFile);
                domain.DoCallBack(LookUpSampleQ);
                Assert.Equal("Q2", domain.GetData("name"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the fresh domain. It looks up SampleQ where no factory has been created yet
        /// and stores either the name or the exception text in the domain's data for the test to
        /// read.
        /// </summary>
        private static void LookUpSampleQ()
        {
            var ctx = new InitialContext(new Hashtable { { XMSC.IC_URL, "file://" + AppDomain.CurrentDomain.GetData("bindings") } });
            string result;
            try { result = ((IDestination)ctx.Lookup("SampleQ")).Name; }
            catch (Exception e) { result = e.ToString(); } // as text: the exception need not cross domains
            AppDomain.CurrentDomain.SetData("name", result);
        }

        [Fact]
        public void InitialContext_UnknownNameIsNull()
        {
            var ctx = new InitialContext(new Hashtable { { XMSC.IC_URL, "file://" + bindingsFile } });
            // A name that the bindings file does not define gives null instead of an exception.
            Assert.Null(ctx.Lookup("NoSuchObject"));
        }
    }
}
