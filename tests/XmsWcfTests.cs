/*
 * Runs WCF services and clients in this process over the XMS SOAP/JMS transport against a queue
 * manager from a shared class fixture, and checks JMS URI parsing and a level-printing program.
 * The fixture appends the extra local queues to a definitions file before it starts the queue
 * manager, and every test in the class uses that queue manager through Qm. Each service test opens
 * a ServiceHost on a queue URI built from the queue manager's port, calls it through a
 * ChannelFactory over the same binding, and closes the host in finally. The service classes report
 * what they received through static fields and events, because the tests never hold the service
 * instance.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using IBM.XMS;
using IBM.XMS.WCF;
using Xunit;

namespace Tests
{
    [ServiceContract]
    public interface IXmsWcfCalc { [OperationContract] int Add(int a, int b); }

    [ServiceContract]
    public interface IXmsWcfNote { [OperationContract(IsOneWay = true)] void Note(string text); }

    public class XmsWcfCalc : IXmsWcfCalc { public int Add(int a, int b) { return a + b; } }

    public class XmsWcfNote : IXmsWcfNote
    {
        /// <summary>
        /// Static so the test can read what the host's instance received; it is written before Got
        /// is set, so a thread released by Got sees the value.
        /// </summary>
        public static string Received;
        public static readonly ManualResetEvent Got = new ManualResetEvent(false);
        public void Note(string text) { Received = text; Got.Set(); }
    }

    /// <summary>Fails its first call, so the transacted receive is rolled back and the message comes again.</summary>
    [AssuredDelivery]
    public class XmsWcfAssuredNote : IXmsWcfNote
    {
        /// <summary>
        /// Counts deliveries across all instances with Interlocked; the first call throws and later
        /// calls set Done, so one retry leaves Calls at 2.
        /// </summary>
        public static int Calls;
        public static readonly ManualResetEvent Done = new ManualResetEvent(false);
        public void Note(string text)
        {
            if (Interlocked.Increment(ref Calls) == 1) throw new InvalidOperationException("first delivery fails");
            Done.Set();
        }
    }

    /// <summary>One stand-in for the class, with QM1's objects plus the queues these tests use.</summary>
    public sealed class XmsWcfFixture : IDisposable
    {
        public readonly QueueManagerFixture Qm;
        /// <summary>
        /// Temporary file for the combined queue definitions; Dispose deletes it only after the
        /// queue manager is disposed.
        /// </summary>
        readonly string defs = Path.GetTempFileName();

        public XmsWcfFixture()
        {
            // Adds the four local queues these tests use to QM1's definitions; the leading newline
            // keeps the first added line apart from the copied file's last line.
            File.WriteAllText(defs, File.ReadAllText(Path.Combine(ProgramRunner.BinDir, "QM1.definitions"))
                + "\nqlocal WCF.ONEWAY\nqlocal WCF.CALC\nqlocal WCF.CALC.REPLY\nqlocal WCF.ASSURED\n");
            Qm = new QueueManagerFixture(defs);
        }

        public void Dispose() { Qm.Dispose(); File.Delete(defs); }
    }

    /// <summary>
    /// IBM.XMS.WCF (015), the SOAP over JMS transport, with a service and a client in this process on
    /// the stand-in, and WMQWCFLevel (014) that prints 015's attributes.
    /// </summary>
    public class XmsWcfTests : IClassFixture<XmsWcfFixture>
    {
        readonly QueueManagerFixture qm;

        public XmsWcfTests(XmsWcfFixture f) { qm = f.Qm; }

        /// <summary>
        /// Builds a client-mode JMS URI for the queue on this queue manager's port; destination
        /// comes first, because a URI with connectionFactory before it fails with WCFCH0106 in the
        /// test below.
        /// </summary>
        string Uri(string queue)
        {
            return "jms:/queue?destination=" + queue + "&connectionFactory=connectQueueManager(QM1)binding(client)"
                + "clientChannel(SYSTEM.DEF.SVRCONN)clientConnection(127.0.0.1(" + qm.Port + "))"
                + "&initialContextFactory=com.ibm.mq.jms.Nojndi";
        }

        /// <summary>
        /// Returns a new binding on each call: text SOAP encoding over the JMS transport with a 20
        /// second send timeout; the timeout test lowers this on its own copy only.
        /// </summary>
        static Binding Binding()
        {
            return new CustomBinding(new TextMessageEncodingBindingElement(), new SoapJmsIbmTransportBindingElement())
            { SendTimeout = TimeSpan.FromSeconds(20) };
        }

        [Fact]
        public void OneWay_CallReachesTheService()
        {
            var host = new ServiceHost(typeof(XmsWcfNote));
            host.AddServiceEndpoint(typeof(IXmsWcfNote), Binding(), Uri("WCF.ONEWAY"));
            host.Open();
            try
            {
                var factory = new ChannelFactory<IXmsWcfNote>(Binding(), Uri("WCF.ONEWAY"));
                // A one-way call returns without a reply, so the test waits up to 20 s for the
                // service to set Got.
                factory.CreateChannel().Note("hello");
                Assert.True(XmsWcfNote.Got.WaitOne(20000));
                Assert.Equal("hello", XmsWcfNote.Received);
                factory.Close();
            }
            finally { host.Close(); }
        }

        [Fact]
        public void RequestReply_ClientGetsTheReplyOnTheReplyDestination()
        {
            var host = new ServiceHost(typeof(XmsWcfCalc));
            host.AddServiceEndpoint(typeof(IXmsWcfCalc), Binding(), Uri("WCF.CALC"));
            host.Open();
            try
            {
                // Adds an explicit reply queue and a 20000 timeout; two calls in a row on one
                // channel check that each reply comes back, e.g. 2 and 3 give 5.
                var factory = new ChannelFactory<IXmsWcfCalc>(Binding(), Uri("WCF.CALC") + "&replyDestination=WCF.CALC.REPLY&timeout=20000");
                IXmsWcfCalc calc = factory.CreateChannel();
                Assert.Equal(5, calc.Add(2, 3));
                Assert.Equal(9, calc.Add(4, 5));
                factory.Close();
            }
            finally { host.Close(); }
        }

        [Fact]
        public void RequestReply_ReplyLivesAsLongAsTheRequest()
        {
            // No service yet, so the request stays on the queue and the client gives up.
            Binding binding = Binding();
            // With a 1 s send timeout and no host yet, Add throws and the request stays on
            // WCF.CALC with a 600000 ms time to live.
            binding.SendTimeout = TimeSpan.FromSeconds(1);
            var factory = new ChannelFactory<IXmsWcfCalc>(binding, Uri("WCF.CALC") + "&replyDestination=WCF.CALC.REPLY&timeToLive=600000");
            Assert.ThrowsAny<Exception>(() => factory.CreateChannel().Add(2, 3));
            factory.Abort();
            var host = new ServiceHost(typeof(XmsWcfCalc));
            host.AddServiceEndpoint(typeof(IXmsWcfCalc), Binding(), Uri("WCF.CALC"));
            // Opening the host only now lets it take the waiting request and send its reply to
            // WCF.CALC.REPLY, which the test then reads directly with XMS.
            host.Open();
            try
            {
                using (IConnection connection = qm.XmsFactory().CreateConnection())
                {
                    IBM.XMS.ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                    connection.Start();
                    IMessage reply = session.CreateConsumer(session.CreateQueue("WCF.CALC.REPLY")).Receive(20000);
                    Assert.NotNull(reply);
                    // The reply's lifetime, expiration minus timestamp, must be positive and at
                    // most the request's 600000 ms; e.g. a reply stamped at T and expiring at
                    // T+600000 passes.
                    Assert.InRange(reply.JMSExpiration - reply.JMSTimestamp, 1, 600000);
                }
            }
            finally { host.Close(); }
        }

        [Fact]
        public void AssuredDelivery_RequestThatIsNotSoap_IsMovedOffTheQueue()
        {
            var host = new ServiceHost(typeof(XmsWcfCalc));
            // Assured delivery is added here as a host behavior because XmsWcfCalc carries no such
            // attribute.
            host.Description.Behaviors.Add(new AssuredDeliveryAttribute());
            host.AddServiceEndpoint(typeof(IXmsWcfCalc), Binding(), Uri("WCF.ASSURED"));
            host.Open();
            var cf = qm.XmsFactory();
            using (IConnection connection = cf.CreateConnection())
            {
                try
                {
                    IBM.XMS.ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                    IBytesMessage poison = session.CreateBytesMessage();
                    // Three raw bytes are not a SOAP message, so the service can't process them;
                    // the test expects the message on the dead-letter queue within 20 s.
                    poison.WriteBytes(new byte[] { 1, 2, 3 });
                    session.CreateProducer(session.CreateQueue("WCF.ASSURED")).Send(poison);
                    // Start comes after the send; receiving needs a started connection.
                    connection.Start();
                    Assert.NotNull(session.CreateConsumer(session.CreateQueue("SYSTEM.DEAD.LETTER.QUEUE")).Receive(20000));
                }
                finally { host.Close(); }
                // After the host is closed, a fresh session checks that the bad message was not
                // left on WCF.ASSURED.
                IBM.XMS.ISession check = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                Assert.Null(check.CreateConsumer(check.CreateQueue("WCF.ASSURED")).ReceiveNoWait());
            }
        }

        [Fact]
        public void AssuredDelivery_FaultRollsBackAndTheMessageComesAgain_ThenIsCommitted()
        {
            var host = new ServiceHost(typeof(XmsWcfAssuredNote));
            // Mono: a service behavior given as an attribute on the service class is not read (M7).
            if (host.Description.Behaviors.Find<AssuredDeliveryAttribute>() == null)
                host.Description.Behaviors.Add(new AssuredDeliveryAttribute());
            host.AddServiceEndpoint(typeof(IXmsWcfNote), Binding(), Uri("WCF.ASSURED"));
            host.Open();
            try
            {
                var factory = new ChannelFactory<IXmsWcfNote>(Binding(), Uri("WCF.ASSURED"));
                factory.CreateChannel().Note("once");
                // Done is set only on the second delivery, so this confirms that the rolled-back
                // message came again.
                Assert.True(XmsWcfAssuredNote.Done.WaitOne(20000));
                factory.Close();
            }
            finally { host.Close(); }
            // Exactly two calls: the failed first delivery and one successful redelivery, with no
            // further retries.
            Assert.Equal(2, XmsWcfAssuredNote.Calls);
            // The good delivery was committed: nothing is left on the queue once the host is closed.
            var cf = qm.XmsFactory();
            using (IConnection connection = cf.CreateConnection())
            {
                IBM.XMS.ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                connection.Start();
                Assert.Null(session.CreateConsumer(session.CreateQueue("WCF.ASSURED")).ReceiveNoWait());
            }
        }

        [Fact]
        public void AsyncResult_CompletedSynchronouslyWhileEndWaits_ReleasesTheWaiter()
        {
            // Checks that completing with completedSynchronously set to true still wakes a thread
            // that is already blocked in End.
            var ar = new AsyncResult(null, null);
            // Background thread, so a waiter that is never released doesn't keep the test process
            // alive.
            var waiter = new Thread(() => ar.End()) { IsBackground = true };
            waiter.Start();
            // Polls every 10 ms, at most 500 times (about 5 s), until the waiter is blocked, so
            // that completion happens while End is waiting.
            for (int i = 0; i < 500 && (waiter.ThreadState & ThreadState.WaitSleepJoin) == 0; i++) Thread.Sleep(10);
            ar.SetCompletedAsSuccess(null, true);
            Assert.True(waiter.Join(5000));
        }

        [Theory]
        [InlineData("", "Name:        IBM.XMS.WCF\nVersion:     1.0.0\nLevel:       1.0.0-L261213\nBuildType:   Production\n")]
        [InlineData("-b", "IBM.XMS.WCF\n1.0.0\n1.0.0-L261213\nProduction\n")]
        [InlineData("-f 5", "Name:        IBM.XMS.WCF\nLevel:       1.0.0-L261213\n")]
        public void WMQWCFLevel_PrintsTheSelectedFieldsOfIBMXMSWCF(string args, string expected)
        {
            var r = ProgramRunner.Run("WMQWCFLevel.exe", args);
            Assert.Equal(0, r.ExitCode);
            // Line endings are normalized to LF, and the output must end with one extra newline
            // after the expected fields; -b prints the values without their labels.
            Assert.Equal(expected + "\n", r.Output.Replace("\r\n", "\n"));
        }

        [Fact]
        public void BadJmsUri_DestinationNotFirst_ClientGetsTheParserError()
        {
            var factory = new ChannelFactory<IXmsWcfCalc>(Binding(),
                "jms:/queue?connectionFactory=connectQueueManager(QM1)&destination=WCF.CALC&initialContextFactory=com.ibm.mq.jms.Nojndi");
            // The error shows up when the call is made, not when the factory is built, as an
            // ArgumentException whose Data holds the code.
            var e = Assert.Throws<ArgumentException>(() => factory.CreateChannel().Add(1, 2));
            Assert.Equal("WCFCH0106", e.Data["IBM.XMS.WCF.ErrorCode"]);
        }

        [Fact]
        public void JmsUri_QueueAtQueueManager_And_AutoBinding_GiveTheDestinationAndTwoFactories()
        {
            var uri = new JmsUri(new Uri("jms:/queue?destination=Q1@QM2&connectionFactory=connectQueueManager(QM1)binding(auto)"
                + "&initialContextFactory=com.ibm.mq.jms.Nojndi"));
            // Q1@QM2 names queue Q1 on queue manager QM2; with no replyDestination given, the
            // reply queue defaults to SYSTEM.SOAP.RESPONSE.QUEUE.
            Assert.Equal("queue://QM2/Q1", uri.Destination.ToString());
            Assert.Equal("SYSTEM.SOAP.RESPONSE.QUEUE", uri.ReplyDestination.Name);
            // auto tries bindings mode first, then client mode.
            Assert.Equal(new[] { 0, 1 }, Array.ConvertAll(uri.ConnectionFactory, cf => cf.GetIntProperty("XMSC_WMQ_CONNECTION_MODE")));
        }

        /// <summary>
        /// The rows are: no connectionFactory, an initialContextFactory other than Nojndi, timeout
        /// -2, and two connectionFactory values without connectQueueManager; each must fail while
        /// the JmsUri is being built.
        /// </summary>
        [Theory]
        [InlineData("destination=Q1&initialContextFactory=com.ibm.mq.jms.Nojndi", "WCFCH0102")]
        [InlineData("destination=Q1&connectionFactory=connectQueueManager(QM1)&initialContextFactory=other", "WCFCH0103")]
        [InlineData("destination=Q1&connectionFactory=connectQueueManager(QM1)&initialContextFactory=com.ibm.mq.jms.Nojndi&timeout=-2", "WCFCH0104")]
        [InlineData("destination=Q1&connectionFactory=clientConnection(localhost(1414))&initialContextFactory=com.ibm.mq.jms.Nojndi", "WCFCH0109")]
        [InlineData("destination=Q1&connectionFactory=binding(xaclient)&initialContextFactory=com.ibm.mq.jms.Nojndi", "WCFCH0111")]
        public void JmsUri_RuleBroken_RaisesItsError(string query, string code)
        {
            var e = Assert.Throws<ArgumentException>(() => new JmsUri(new Uri("jms:/queue?" + query)));
            Assert.Equal(code, e.Data["IBM.XMS.WCF.ErrorCode"]);
        }
    }
}
