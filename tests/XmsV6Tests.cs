using System;
using IBM.XMS;
using Xunit;

namespace Tests
{
    /// <summary>The stand-in with its shipped definitions (QM1.definitions), for the V6 tests.</summary>
    public sealed class XmsV6Fixture : IDisposable
    {
        public readonly QueueManagerFixture Qm = new QueueManagerFixture();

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
        private readonly QueueManagerFixture qm;

        public XmsV6Tests(XmsV6Fixture fixture)
        {
            qm = fixture.Qm;
        }

        private IConnection Connect()
        {
            IConnectionFactory cf = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ).CreateConnectionFactory();
            cf.SetStringProperty(XMSC.WMQ_HOST_NAME, qm.Host);
            cf.SetIntProperty(XMSC.WMQ_PORT, qm.Port);
            cf.SetStringProperty(XMSC.WMQ_CHANNEL, "SYSTEM.DEF.SVRCONN");
            cf.SetIntProperty(XMSC.WMQ_CONNECTION_MODE, XMSC.WMQ_CM_CLIENT);
            cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, qm.Name);
            cf.SetStringProperty(XMSC.WMQ_PROVIDER_VERSION, "6");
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
                conn.Start();
                ITextMessage sent = session.CreateTextMessage("hello v6");
                sent.SetStringProperty("colour", "blue");
                producer.Send(sent);
                ITextMessage got = (ITextMessage)consumer.Receive(5000);
                Assert.NotNull(got);
                Assert.Equal("hello v6", got.Text);
                Assert.Equal("blue", got.GetStringProperty("colour"));
                Assert.Equal(sent.JMSMessageID, got.JMSMessageID);
                Assert.Null(consumer.ReceiveNoWait());
            }
        }
    }
}
