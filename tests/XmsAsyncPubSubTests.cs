using System;
using System.Collections;
using System.IO;
using System.Threading;
using IBM.XMS;
using Xunit;

namespace Tests
{
    /// <summary>One stand-in for the tests of the class.</summary>
    public sealed class XmsAsyncPubSubFixture : IDisposable
    {
        public readonly QueueManagerFixture Qm = new QueueManagerFixture();
        public void Dispose() { Qm.Dispose(); }
    }

    /// <summary>
    /// IBM.XMS (001) on the provider-version 7 path against the queue manager stand-in, as a program uses it:
    /// asynchronous delivery and the exception listener, temporary queues and the Requestor, publish/subscribe,
    /// InitialContext lookups from a file:// bindings file.
    /// </summary>
    public class XmsAsyncPubSubTests : IClassFixture<XmsAsyncPubSubFixture>
    {
        private readonly QueueManagerFixture qm;

        public XmsAsyncPubSubTests(XmsAsyncPubSubFixture fixture)
        {
            qm = fixture.Qm;
        }

        private static IConnectionFactory Factory(QueueManagerFixture qm)
        {
            IConnectionFactory cf = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ).CreateConnectionFactory();
            cf.SetStringProperty(XMSC.WMQ_HOST_NAME, qm.Host);
            cf.SetIntProperty(XMSC.WMQ_PORT, qm.Port);
            cf.SetStringProperty(XMSC.WMQ_CHANNEL, "SYSTEM.DEF.SVRCONN");
            cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, qm.Name);
            return cf;
        }

        /// <summary>A JNDI file-context bindings file naming a connection factory for this stand-in, a queue and a topic.</summary>
        private string BindingsFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "xms-" + qm.Port + ".bindings");
            string text = File.ReadAllText(Path.Combine(ProgramRunner.BinDir, "..", "tests", "data", "xms.bindings"))
                .Replace("@HOST@", qm.Host).Replace("@PORT@", qm.Port.ToString()).Replace("@QMGR@", qm.Name);
            File.WriteAllText(file, text);
            return file;
        }

        // ---- job 3: exception listener ----

        [Fact]
        public void ExceptionListener_HearsBrokenConnection()
        {
            using (var own = new QueueManagerFixture())
            using (IConnection conn = Factory(own).CreateConnection())
            {
                var heard = new ManualResetEventSlim();
                Exception seen = null;
                conn.ExceptionListener = e => { seen = e; heard.Set(); };
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                session.CreateConsumer(session.CreateQueue("Q2")).MessageListener = m => { };
                conn.Start();
                own.Dispose();
                Assert.True(heard.Wait(20000), "the exception listener heard nothing");
                var mqe = Assert.IsType<IBM.WMQ.MQException>(((XMSException)seen).LinkedException);
                Assert.Equal(IBM.WMQ.MQC.MQRC_CONNECTION_BROKEN, mqe.Reason);
            }
        }

        [Fact]
        public void ExceptionListener_NotToldOfAnOrderlyClose()
        {
            IConnection conn = Factory(qm).CreateConnection();
            int heard = 0;
            conn.ExceptionListener = e => Interlocked.Increment(ref heard);
            ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
            session.CreateConsumer(session.CreateQueue("Q2")).MessageListener = m => { };
            conn.Start();
            conn.Close();
            Thread.Sleep(1000);
            Assert.Equal(0, heard);
        }

        // ---- job 6: temporary queues ----

        [Fact]
        public void TemporaryQueue_NotDeletedWhileConsumed_ThenGone()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination temp = session.CreateTemporaryQueue();
                IMessageConsumer consumer = session.CreateConsumer(temp);
                Assert.ThrowsAny<XMSException>(() => temp.Dispose());
                consumer.Close();
                temp.Dispose();
                var e = Assert.ThrowsAny<XMSException>(() => session.CreateConsumer(session.CreateQueue(temp.Name)));
                Assert.Equal(IBM.WMQ.MQC.MQRC_UNKNOWN_OBJECT_NAME, ((IBM.WMQ.MQException)e.LinkedException).Reason);
            }
        }

        // ---- job 7: durable subscriptions ----

        [Fact]
        public void Unsubscribe_RefusedWhileActive_AndForAnUnknownName()
        {
            using (IConnection conn = Factory(qm).CreateConnection())
            {
                conn.ClientID = "unsub";
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageConsumer sub = session.CreateDurableSubscriber(session.CreateTopic("news/unsub"), "s1");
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
            var ctx = new InitialContext(new Hashtable { { XMSC.IC_URL, "file://" + BindingsFile() } });
            var cf = (IConnectionFactory)ctx.Lookup("SampleCF");
            var queue = (IDestination)ctx.Lookup("SampleQ");
            var topic = (IDestination)ctx.Lookup("SampleTopic");
            Assert.Equal(DestinationType.Queue, queue.TypeId);
            Assert.Equal("Q2", queue.Name);
            Assert.Equal(DestinationType.Topic, topic.TypeId);
            Assert.Equal("news/sport", topic.Name);
            using (IConnection conn = cf.CreateConnection())
            {
                ISession session = conn.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                session.CreateConsumer(queue).Close();
            }
        }

        [Fact]
        public void InitialContext_UnknownNameIsNull()
        {
            var ctx = new InitialContext(new Hashtable { { XMSC.IC_URL, "file://" + BindingsFile() } });
            Assert.Null(ctx.Lookup("NoSuchObject"));
        }
    }
}
