using System;
using System.Collections;
using System.Text;
using System.Threading;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The MQ classes (021, amqmdnetstd) against the queue manager stand-in: the classic objects as the tools
    /// (016-019) use them and the Nmqi verbs as XMS (001) and the WCF channel (017) use them.
    /// </summary>
    /// <summary>One stand-in for the tests of the class (QueueManagerFixture has two constructors, which xunit refuses).</summary>
    public sealed class MqClassesFixture : IDisposable
    {
        /// <summary>
        /// Created once for all tests of MqClassesTests and disposed after the last of them, so
        /// every test talks to the same queue manager.
        /// </summary>
        public readonly QueueManagerFixture Qm = new QueueManagerFixture();
        public void Dispose() { Qm.Dispose(); }
    }

    public class MqClassesTests : IClassFixture<MqClassesFixture>
    {
        private readonly QueueManagerFixture qm;

        public MqClassesTests(MqClassesFixture fixture)
        {
            qm = fixture.Qm;
        }

        private MQQueueManager Connect() => qm.Connect();

        /// <summary>A temporary dynamic queue of its own for a test (deleted at disconnect).</summary>
        private static MQQueue TempQueue(MQQueueManager mgr)
        {
            // Opening the model queue with a DynamicQName of TEST.* makes the queue manager create
            // a queue whose name starts with TEST.; the options allow get, put, inquire and set on
            // it.
            return mgr.AccessQueue("SYSTEM.DEFAULT.MODEL.QUEUE",
                MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_OUTPUT | MQC.MQOO_INQUIRE | MQC.MQOO_SET, null, "TEST.*", null);
        }

        private static MQMessage Text(string s)
        {
            // MQFMT_STRING marks the body as text, and the tests check that this format comes back
            // on the message they get.
            var m = new MQMessage { Format = MQC.MQFMT_STRING };
            m.WriteString(s);
            return m;
        }

        [Fact]
        public void WaitingGet_WakesOnPut_AndReadsTheBody()
        {
            MQQueueManager mgr = Connect();
            try
            {
                MQQueue q = TempQueue(mgr);
                Assert.StartsWith("TEST.", q.Name);
                // The put comes 300 ms after Get has started, so Get must block under MQGMO_WAIT
                // until it arrives; the 10000 ms WaitInterval bounds the wait if it never does.
                var putter = new Thread(() => { Thread.Sleep(300); q.Put(Text("late")); });
                putter.Start();
                var got = new MQMessage();
                q.Get(got, new MQGetMessageOptions { Options = MQC.MQGMO_WAIT, WaitInterval = 10000 });
                // Joining ensures the putter thread has finished before the connection is closed
                // in finally.
                putter.Join();
                Assert.Equal("late", got.ReadString(got.MessageLength));
                Assert.Equal(MQC.MQFMT_STRING, got.Format);
                // PutDateTime must have been set by the put rather than left at its default.
                Assert.NotEqual(DateTime.MinValue, got.PutDateTime);
            }
            finally
            {
                mgr.Disconnect();
            }
        }

        [Fact]
        public void Get_MatchesTheCorrelationId()
        {
            MQQueueManager mgr = Connect();
            try
            {
                MQQueue q = TempQueue(mgr);
                // Padding to 24 characters gives 24 ASCII bytes, the length of an MQ correlation
                // id.
                byte[] wanted = Encoding.ASCII.GetBytes("CORREL-TWO".PadRight(24));
                MQMessage first = Text("one");
                first.CorrelationId = Encoding.ASCII.GetBytes("CORREL-ONE".PadRight(24));
                q.Put(first);
                MQMessage second = Text("two");
                second.CorrelationId = wanted;
                q.Put(second);

                // The wanted id goes on the receiving message and MQMO_MATCH_CORREL_ID makes Get
                // match on it, so the second message comes back although the first was put
                // earlier.
                var got = new MQMessage { CorrelationId = wanted };
                q.Get(got, new MQGetMessageOptions { MatchOptions = MQC.MQMO_MATCH_CORREL_ID });
                Assert.Equal("two", got.ReadString());
                // Put writes the generated MessageId back into second, so this proves the very
                // message put second was returned.
                Assert.Equal(second.MessageId, got.MessageId);
            }
            finally
            {
                mgr.Disconnect();
            }
        }

        [Fact]
        public void Backout_ReturnsTheMessage_WithItsBackoutCountRaised()
        {
            MQQueueManager mgr = Connect();
            try
            {
                MQQueue q = TempQueue(mgr);
                // Under syncpoint the put only becomes visible to gets once Commit runs.
                q.Put(Text("unit"), new MQPutMessageOptions { Options = MQC.MQPMO_SYNCPOINT });
                mgr.Commit();
                // This get is also under syncpoint, so Backout undoes it and the message returns
                // to the queue with its backout count raised.
                q.Get(new MQMessage(), new MQGetMessageOptions { Options = MQC.MQGMO_SYNCPOINT });
                mgr.Backout();

                var again = new MQMessage();
                q.Get(again, new MQGetMessageOptions { Options = MQC.MQGMO_SYNCPOINT });
                // One backout so far gives BackoutCount 1.
                Assert.Equal(1, again.BackoutCount);
                // Commit makes the second get final, leaving the queue empty; with no wait option
                // the plain Get fails at once with MQRC_NO_MSG_AVAILABLE.
                mgr.Commit();
                MQException empty = Assert.Throws<MQException>(() => q.Get(new MQMessage()));
                Assert.Equal(MQC.MQRC_NO_MSG_AVAILABLE, empty.ReasonCode);
            }
            finally
            {
                mgr.Disconnect();
            }
        }

        [Fact]
        public void SetInhibitGet_MakesGetFail_AndInquireReadsTheQueueAttributes()
        {
            MQQueueManager mgr = Connect();
            try
            {
                MQQueue q = mgr.AccessQueue("Q1", MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_INQUIRE | MQC.MQOO_SET | MQC.MQOO_FAIL_IF_QUIESCING);
                int[] ints = new int[2];
                byte[] chars = new byte[MQC.MQ_Q_NAME_LENGTH];
                // Integer selectors fill ints in order (backout threshold to ints[0], queue type
                // to ints[1]) and the character selector fills chars with the backout queue name,
                // blank-padded to MQ_Q_NAME_LENGTH (48), hence the TrimEnd below.
                q.Inquire(new[] { MQC.MQIA_BACKOUT_THRESHOLD, MQC.MQCA_BACKOUT_REQ_Q_NAME, MQC.MQIA_Q_TYPE }, ints, chars);
                Assert.Equal(3, ints[0]);
                Assert.Equal(MQC.MQQT_LOCAL, ints[1]);
                Assert.Equal("Q1.BACKOUT", Encoding.ASCII.GetString(chars).TrimEnd());

                q.Set(new[] { MQC.MQIA_INHIBIT_GET }, new[] { MQC.MQQA_GET_INHIBITED }, null);
                try
                {
                    MQException e = Assert.Throws<MQException>(() => q.Get(new MQMessage()));
                    Assert.Equal(MQC.MQRC_GET_INHIBITED, e.ReasonCode);
                }
                finally
                {
                    // Gets are allowed again in finally, because Q1 outlives this test and other
                    // tests on the shared queue manager would otherwise find it inhibited.
                    q.Set(new[] { MQC.MQIA_INHIBIT_GET }, new[] { MQC.MQQA_GET_ALLOWED }, null);
                }
            }
            finally
            {
                mgr.Disconnect();
            }
        }

        [Fact]
        public void UnknownQueueAndQueueManager_FailWithTheReasonsTheToolsSwitchOn()
        {
            MQQueueManager mgr = Connect();
            try
            {
                MQException e = Assert.Throws<MQException>(() => mgr.AccessQueue("NO.SUCH.QUEUE", MQC.MQOO_OUTPUT));
                Assert.Equal(MQC.MQRC_UNKNOWN_OBJECT_NAME, e.ReasonCode);
            }
            finally
            {
                mgr.Disconnect();
            }
            // A client connection from host and port properties whose queue manager name differs
            // from the fixture's by a NOT prefix must fail with MQRC_UNKNOWN_Q_MGR rather than
            // connect.
            var props = new Hashtable { { MQC.HOST_NAME_PROPERTY, qm.Host }, { MQC.PORT_PROPERTY, qm.Port } };
            MQException q = Assert.Throws<MQException>(() => new MQQueueManager("NOT" + qm.Name, props));
            Assert.Equal(MQC.MQRC_UNKNOWN_Q_MGR, q.ReasonCode);
        }

        [Fact]
        public void BindingsMode_ReachesTheQueueManagerThatMqserverNames()
        {
            // MQSERVER is process-wide, so its old value is saved here and put back in finally;
            // otherwise later tests in the process would see the fixture's channel definition.
            string old = Environment.GetEnvironmentVariable("MQSERVER");
            Environment.SetEnvironmentVariable("MQSERVER", qm.MQSERVER);
            try
            {
                // Given only a name, the constructor takes its connection details from MQSERVER.
                var mgr = new MQQueueManager(qm.Name);
                Assert.Equal(qm.Name, mgr.Name);
                Assert.True(mgr.CommandLevel >= MQC.MQCMDL_LEVEL_700);
                mgr.Disconnect();
                Assert.False(mgr.IsConnected);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MQSERVER", old);
            }
        }

        [Fact]
        public void MessageProperties_TravelWithTheMessage()
        {
            MQQueueManager mgr = Connect();
            try
            {
                MQQueue q = TempQueue(mgr);
                MQMessage m = Text("<soap/>");
                // Both properties are set before Put and must come back on the message got.
                m.SetStringProperty("soapAction", "urn:act");
                m.SetIntProperty("MSG_PAYLOAD_TYPE", 2);
                q.Put(m);
                // Putting properties leaves the body format as MQFMT_STRING.
                Assert.Equal(MQC.MQFMT_STRING, m.Format);

                var got = new MQMessage();
                // MQGMO_PROPERTIES_IN_HANDLE returns the properties through the property getters
                // instead of in the body, so the body still reads as the bare text.
                q.Get(got, new MQGetMessageOptions { Options = MQC.MQGMO_PROPERTIES_IN_HANDLE });
                Assert.Equal("urn:act", got.GetStringProperty("soapAction"));
                Assert.Equal(2, got.GetIntProperty("MSG_PAYLOAD_TYPE"));
                Assert.Equal(MQC.MQFMT_STRING, got.Format);
                Assert.Equal("<soap/>", got.ReadString(got.MessageLength));
            }
            finally
            {
                mgr.Disconnect();
            }
        }

        [Fact]
        public void PassAllContext_CarriesTheContextOfTheMessageGotThroughTheReferenceQueue()
        {
            MQQueueManager mgr = Connect();
            try
            {
                MQQueue input = TempQueue(mgr);
                MQQueue output = TempQueue(mgr);
                MQMessage original = Text("ctx");
                original.ApplicationIdData = "identity";
                // MQPMO_SET_IDENTITY_CONTEXT lets the put keep the ApplicationIdData set on the
                // message.
                input.Put(original, new MQPutMessageOptions { Options = MQC.MQPMO_SET_IDENTITY_CONTEXT });
                var got = new MQMessage();
                // This get is what gives input a message context that a later put can pass on.
                input.Get(got);

                var moved = Text("moved");
                // MQPMO_PASS_ALL_CONTEXT with input as ContextReference copies the context of the
                // message last got through input onto moved, so back must carry got's
                // ApplicationIdData, PutApplicationName and PutDateTime.
                output.Put(moved, new MQPutMessageOptions { Options = MQC.MQPMO_PASS_ALL_CONTEXT, ContextReference = input });
                var back = new MQMessage();
                output.Get(back);
                Assert.Equal("identity", back.ApplicationIdData);
                Assert.Equal(got.PutApplicationName, back.PutApplicationName);
                Assert.Equal(got.PutDateTime, back.PutDateTime);

                // No get has been done through this queue, so it has no context to pass, and the
                // put fails with MQRC_CONTEXT_HANDLE_ERROR.
                MQQueue nothingGot = TempQueue(mgr);
                MQException none = Assert.Throws<MQException>(() =>
                    output.Put(Text("x"), new MQPutMessageOptions { Options = MQC.MQPMO_PASS_ALL_CONTEXT, ContextReference = nothingGot }));
                Assert.Equal(MQC.MQRC_CONTEXT_HANDLE_ERROR, none.ReasonCode);
            }
            finally
            {
                mgr.Disconnect();
            }
        }

        // ---- the Nmqi verbs -------------------------------------------------------------------------

        private NmqiEnvironment env;
        /// <summary>
        /// env and mq are set by NmqiConnect, or directly by the event handler test, and used by
        /// the helpers and tests below.
        /// </summary>
        private NmqiSP mq;

        private Phconn NmqiConnect()
        {
            env = NmqiFactory.GetInstance(null);
            // The cast to NmqiSP gives the spi verbs (spiSubscribe, spiNotify) used below as well
            // as the MQI verbs.
            mq = (NmqiSP)env.GetMQI(2);
            MQConnectOptions cno = env.NewMQCNO();
            cno.ClientConn = env.NewMQCD();
            // The connection name takes the form host(port).
            cno.ClientConn.ConnectionName = qm.Host + "(" + qm.Port + ")";
            Phconn phconn = env.NewPhconn();
            int cc, rc;
            mq.NmqiConnect(qm.Name, env.NewNmqiConnectOptions(), cno, null, phconn, out cc, out rc);
            Assert.Equal(MQC.MQCC_OK, cc);
            // After a successful connect the connection id has been filled into the MQCNO and must
            // be 24 bytes long.
            Assert.Equal(24, ((byte[])cno.StructMQCNO.connectionId).Length);
            return phconn;
        }

        private Phobj OpenTemp(Hconn hconn)
        {
            MQObjectDescriptor od = env.NewMQOD();
            od.ObjectName = "SYSTEM.DEFAULT.MODEL.QUEUE";
            od.DynamicQName = "NMQI.*";
            Phobj phobj = env.NewPhobj();
            int cc, rc;
            // MQOPEN replaces od.ObjectName with the name of the dynamic queue it created, which
            // the next assert checks.
            mq.MQOPEN(hconn, ref od, MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_OUTPUT, phobj, out cc, out rc);
            Assert.Equal(MQC.MQCC_OK, cc);
            Assert.StartsWith("NMQI.", od.ObjectName);
            return phobj;
        }

        private void Put(Hconn hconn, Hobj hobj, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            int cc = 0, rc = 0;
            // A fresh MQMD and MQPMO give default descriptor and options; cc and rc are ref
            // parameters, so they must start set.
            mq.MQPUT(hconn, hobj, env.NewMQMD(), env.NewMQPMO(), body.Length, body, ref cc, ref rc);
            Assert.Equal(MQC.MQCC_OK, cc);
        }

        [Fact]
        public void MqGet_WithTooSmallABuffer_FailsTruncated_AndLeavesTheMessage()
        {
            Phconn ph = NmqiConnect();
            Phobj po = OpenTemp(ph.HConn);
            Put(ph.HConn, po.HOBJ, "0123456789");

            byte[] small = new byte[4];
            int dataLength = 0, cc = 0, rc = 0;
            // A 4-byte buffer for the 10-byte message, without an option to accept truncation,
            // fails with MQRC_TRUNCATED_MSG_FAILED and reports the full length in dataLength while
            // the message stays on the queue.
            mq.MQGET(ph.HConn, po.HOBJ, env.NewMQMD(), env.NewMQGMO(), small.Length, small, ref dataLength, ref cc, ref rc);
            Assert.Equal(MQC.MQRC_TRUNCATED_MSG_FAILED, rc);
            Assert.Equal(10, dataLength);

            // A buffer sized from that dataLength (10) then takes the whole message on the second
            // get.
            byte[] buffer = new byte[dataLength];
            mq.MQGET(ph.HConn, po.HOBJ, env.NewMQMD(), env.NewMQGMO(), buffer.Length, buffer, ref dataLength, ref cc, ref rc);
            Assert.Equal(MQC.MQCC_OK, cc);
            Assert.Equal("0123456789", Encoding.UTF8.GetString(buffer));
            mq.MQDISC(ph, out cc, out rc);
        }

        [Fact]
        public void MqStat_CountsTheAsynchronousPuts_AndStartsAgainAfterReading()
        {
            Phconn ph = NmqiConnect();
            Phobj po = OpenTemp(ph.HConn);
            byte[] body = Encoding.UTF8.GetBytes("a");
            MQPutMessageOptions pmo = env.NewMQPMO();
            // Puts with MQPMO_ASYNC_RESPONSE are tallied for MQSTAT, so the two puts below should
            // show as PutSuccessCount 2.
            pmo.Options = MQC.MQPMO_ASYNC_RESPONSE;
            int cc = 0, rc = 0;
            mq.MQPUT(ph.HConn, po.HOBJ, env.NewMQMD(), pmo, body.Length, body, ref cc, ref rc);
            mq.MQPUT(ph.HConn, po.HOBJ, env.NewMQMD(), pmo, body.Length, body, ref cc, ref rc);

            MQAsyncStatus status = env.NewMQSTS();
            mq.MQSTAT(ph.HConn, MQC.MQSTAT_TYPE_ASYNC_ERROR, status, ref cc, ref rc);
            Assert.Equal(2, status.PutSuccessCount);
            Assert.Equal(MQC.MQCC_OK, status.CompCode);
            // Reading the status resets the counts, so a second MQSTAT with no puts in between
            // gives 0.
            mq.MQSTAT(ph.HConn, MQC.MQSTAT_TYPE_ASYNC_ERROR, status, ref cc, ref rc);
            Assert.Equal(0, status.PutSuccessCount);
            mq.MQDISC(ph, out cc, out rc);
        }

        /// <summary>
        /// Serves both as message consumer and as event handler: it keeps the context and body of
        /// the last callback and sets Called so the test thread can wait for the call.
        /// </summary>
        private sealed class Recorder : MQConsumer
        {
            public readonly ManualResetEventSlim Called = new ManualResetEventSlim();
            public MQCBC Context;
            public string Body;

            public void Consumer(Phconn hconn, MQMessageDescriptor mqmd, MQGetMessageOptions mqgmo, byte[] pBuffer, MQCBC mqcbc)
            {
                Context = mqcbc;
                // A callback may come with no buffer, in which case Body is left null.
                Body = pBuffer == null ? null : Encoding.UTF8.GetString(pBuffer);
                Called.Set();
            }
        }

        [Fact]
        public void MqcbConsumer_IsCalledBack_OnceMqctlStarts()
        {
            Phconn ph = NmqiConnect();
            Phobj po = OpenTemp(ph.HConn);
            var consumer = new Recorder();
            MQCBD cbd = env.NewMQCBD();
            cbd.CallbackType = MQC.MQCBT_MESSAGE_CONSUMER;
            cbd.mqConsumer = consumer;
            int cc, rc;
            mq.MQCB(ph.HConn, MQC.MQOP_REGISTER, cbd, po.HOBJ, env.NewMQMD(), env.NewMQGMO(), out cc, out rc);
            Assert.Equal(MQC.MQCC_OK, cc);
            Put(ph.HConn, po.HOBJ, "async");
            // Half a second with no callback shows that a registered consumer is not called before
            // MQCTL starts, even with a message waiting on its queue.
            Assert.False(consumer.Called.Wait(500));

            // Once MQOP_START is given, the waiting message is delivered to the consumer with call
            // type MQCBCT_MSG_REMOVED.
            mq.MQCTL(ph.HConn, MQC.MQOP_START, env.NewMQCTLO(), out cc, out rc);
            Assert.True(consumer.Called.Wait(5000));
            Assert.Equal(MQC.MQCBCT_MSG_REMOVED, consumer.Context.CallType);
            Assert.Equal("async", consumer.Body);
            mq.MQCTL(ph.HConn, MQC.MQOP_STOP, env.NewMQCTLO(), out cc, out rc);
            mq.MQDISC(ph, out cc, out rc);
        }

        [Fact]
        public void Subscription_ReceivesWhatIsPublishedOnItsTopic()
        {
            Phconn ph = NmqiConnect();
            int cc, rc;
            MQSubscriptionDescriptor sd = env.NewMQSD();
            // A managed non-durable subscription: the queue manager supplies the queue and returns
            // its handle in subQueue, which is why subQueue.HOBJ starts as MQHO_NONE.
            sd.Options = MQC.MQSO_CREATE | MQC.MQSO_NON_DURABLE | MQC.MQSO_MANAGED;
            sd.ObjectString.VSString = "tests/prices";
            Phobj subQueue = env.NewPhobj();
            subQueue.HOBJ = new HobjAdapter(MQC.MQHO_NONE);
            Phobj sub = env.NewPhobj();
            mq.spiSubscribe(ph.HConn, env.NewSpiSD(), sd, subQueue, sub, out cc, out rc);
            Assert.Equal(MQC.MQCC_OK, cc);

            MQObjectDescriptor od = env.NewMQOD();
            // MQOD version 4 is needed for ObjectString, which names the topic by its topic string
            // instead of an object name.
            od.Version = MQC.MQOD_VERSION_4;
            od.ObjectType = MQC.MQOT_TOPIC;
            od.ObjectString.VSString = "tests/prices";
            Phobj topic = env.NewPhobj();
            mq.MQOPEN(ph.HConn, ref od, MQC.MQOO_OUTPUT, topic, out cc, out rc);
            Assert.Equal(MQC.MQCC_OK, cc);
            Put(ph.HConn, topic.HOBJ, "42");

            // Sixteen bytes hold the two-byte publication; the text is decoded only up to
            // dataLength, not the whole buffer.
            byte[] buffer = new byte[16];
            int dataLength = 0;
            MQGetMessageOptions gmo = env.NewMQGMO();
            gmo.Options = MQC.MQGMO_WAIT;
            gmo.WaitInterval = 5000;
            cc = rc = 0;
            mq.MQGET(ph.HConn, subQueue.HOBJ, env.NewMQMD(), gmo, buffer.Length, buffer, ref dataLength, ref cc, ref rc);
            Assert.Equal(MQC.MQCC_OK, cc);
            Assert.Equal("42", Encoding.UTF8.GetString(buffer, 0, dataLength));
            mq.MQDISC(ph, out cc, out rc);
        }

        [Fact]
        public void SpiNotify_EndsAWaitingGet_WithTheNotifiedReason()
        {
            Phconn ph = NmqiConnect();
            Phobj po = OpenTemp(ph.HConn);
            // After 300 ms, with the Get below already waiting, spiNotify sends
            // MQRC_XWAIT_CANCELED to the same connection.
            var notifier = new Thread(() =>
            {
                Thread.Sleep(300);
                int options = 1, c, r;
                LpiNotifyDetails details = env.NewLpiND();
                details.Reason = MQC.MQRC_XWAIT_CANCELED;
                // The details name the connection by its id so the notification reaches that
                // connection's waiting Get.
                details.ConnectionId = ph.HConn.ConnectionId;
                mq.spiNotify(ph.HConn, ref options, details, out c, out r);
            });
            notifier.Start();
            MQGetMessageOptions gmo = env.NewMQGMO();
            gmo.Options = MQC.MQGMO_WAIT;
            // With an unlimited wait only the notification can end this Get, so the test hangs if
            // the notification is never delivered.
            gmo.WaitInterval = MQC.MQWI_UNLIMITED;
            byte[] buffer = new byte[16];
            int dataLength = 0, cc = 0, rc = 0;
            mq.MQGET(ph.HConn, po.HOBJ, env.NewMQMD(), gmo, buffer.Length, buffer, ref dataLength, ref cc, ref rc);
            notifier.Join();
            Assert.Equal(MQC.MQCC_FAILED, cc);
            Assert.Equal(MQC.MQRC_XWAIT_CANCELED, rc);
            mq.MQDISC(ph, out cc, out rc);
        }

        [Fact]
        public void EventHandler_HearsConnectionBroken_WhenTheQueueManagerGoes()
        {
            // A queue manager of its own, so that disposing it breaks only this test's connection
            // and leaves the shared fixture running.
            var own = new QueueManagerFixture();
            var events = new Recorder();
            try
            {
                env = NmqiFactory.GetInstance(null);
                mq = (NmqiSP)env.GetMQI(2);
                MQConnectOptions cno = env.NewMQCNO();
                cno.ClientConn = env.NewMQCD();
                cno.ClientConn.ConnectionName = own.Host + "(" + own.Port + ")";
                Phconn ph = env.NewPhconn();
                int cc, rc;
                mq.NmqiConnect(own.Name, env.NewNmqiConnectOptions(), cno, null, ph, out cc, out rc);
                Assert.Equal(MQC.MQCC_OK, cc);
                MQCBD cbd = env.NewMQCBD();
                cbd.CallbackType = MQC.MQCBT_EVENT_HANDLER;
                cbd.Options = MQC.MQCBDO_EVENT_CALL | MQC.MQCBDO_FAIL_IF_QUIESCING;
                cbd.mqConsumer = events;
                // An event handler is not tied to an object, so a fresh Phobj's HOBJ is passed.
                mq.MQCB(ph.HConn, MQC.MQOP_REGISTER, cbd, env.NewPhobj().HOBJ, env.NewMQMD(), env.NewMQGMO(), out cc, out rc);
                Assert.Equal(MQC.MQCC_OK, cc);
            }
            finally
            {
                // Disposing the fixture takes the queue manager away, which is the event the
                // handler must report with MQRC_CONNECTION_BROKEN.
                own.Dispose();
            }
            // The callback runs on another thread, so the test waits up to 10 seconds for Called
            // before reading the recorded context.
            Assert.True(events.Called.Wait(10000));
            Assert.Equal(MQC.MQCBCT_EVENT_CALL, events.Context.CallType);
            Assert.Equal(MQC.MQRC_CONNECTION_BROKEN, events.Context.Reason);
        }
    }
}
