using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IBM.WMQ;
using IBM.WMQ.WCF;
using IBM.WMQ.WCF.Samples;
using Xunit;

namespace Tests
{
    /// <summary>One stand-in for the tests of the class (QueueManagerFixture has two constructors, which xunit refuses).</summary>
    public sealed class WmqWcfFixture : IDisposable
    {
        /// <summary>
        /// xunit creates this once for the test class through IClassFixture and disposes it after
        /// the class's last test, so every test here talks to the same queue manager.
        /// </summary>
        public readonly QueueManagerFixture Qm = new QueueManagerFixture();
        public void Dispose() => Qm.Dispose();
    }

    /// <summary>
    /// 017's wmq:// transport under Mono's WCF against the stand-in: the samples' services (003 one-way, 010
    /// request/reply) hosted in this process on the stand-in's port, clients over WmqBinding, a custom binding of the
    /// binding/encoder elements, and 004's TestClient as a process with its config; then the URI parser's rules.
    /// </summary>
    public class WmqWcfTests : IClassFixture<WmqWcfFixture>
    {
        /// <summary>
        /// Borrowed from the fixture. A test that must break a connection makes its own
        /// QueueManagerFixture, so this shared one stays up for the rest of the class.
        /// </summary>
        readonly QueueManagerFixture qm;
        public WmqWcfTests(WmqWcfFixture f) { qm = f.Qm; }

        string Uri(string queue, string parameters = "") =>
            "wmq://" + qm.Host + ":" + qm.Port + "/msg/queue/" + queue + "?connectQueueManager=" + qm.Name + parameters;

        static ServiceHost Host(string sampleType, Type contract, Binding binding, string uri)
        {
            // With throwOnError set to true, a sample type that cannot be loaded throws here
            // instead of passing null to ServiceHost.
            var host = new ServiceHost(System.Type.GetType(sampleType, true));
            host.AddServiceEndpoint(contract, binding, uri);
            // The host is returned open, and the caller must Close it in a finally block so the
            // next test can host on the same queue.
            host.Open();
            return host;
        }

        /// <summary>Runs body with Console.Out captured (the sample services print what they got) until want appears.</summary>
        static string CaptureUntil(Action body, params string[] want) =>
            CaptureUntil(body, o => Array.TrueForAll(want, w => o.Contains(w)));

        /// <summary>
        /// Polls instead of waiting on a signal because the services print on their own threads.
        /// done is checked every 100 ms for up to 30 seconds, and the text is returned whether or
        /// not done became true, so the caller's Assert reports a miss.
        /// </summary>
        static string CaptureUntil(Action body, Func<string, bool> done)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            // The Synchronized wrapper is used because service threads write into sw while this
            // thread keeps reading it.
            Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                // body runs after the capture is in place, so output printed during the call
                // itself is kept.
                body();
                var until = DateTime.Now.AddSeconds(30);
                while (DateTime.Now < until && !done(sw.ToString())) Thread.Sleep(100);
                return sw.ToString();
            }
            finally { Console.SetOut(old); }
        }

        [Fact]
        public void OneWay_CustomBindingOfTheElements_ReachesThe003Service()
        {
            // The encoder element comes first and the transport element last, because a
            // CustomBinding expects its transport to be the final element.
            var binding = new CustomBinding(new WmqMsgEncodingBindingElement(), new WmqIbmTransportBindingElement());
            string uri = Uri("Q1");
            var host = Host("IBM.WMQ.WCF.Samples.TestService, TestService", typeof(IWMQSampleContract), binding, uri);
            var cf = new ChannelFactory<IWMQSampleContract>(binding, new EndpointAddress(uri));
            try
            {
                // Waits until both lines are printed, because the one-way calls return before the
                // service has handled the messages.
                string output = CaptureUntil(() =>
                {
                    IWMQSampleContract client = cf.CreateChannel();
                    // Both operations are one-way and return no reply, so the service's console
                    // output is the only sign that the messages arrived.
                    client.printStringPayLoad(new WmqStringMessage { Data = "one way" });
                    client.printBytePayLoad(new WmqBytesMessage { Data = Encoding.ASCII.GetBytes("some bytes") });
                    ((IClientChannel)client).Close();
                }, "printStrigPayLoad:one way", "printBytePayLoad is:some bytes");
                Assert.Contains("printStrigPayLoad:one way", output);
                Assert.Contains("printBytePayLoad is:some bytes", output);
            }
            finally { cf.Close(); host.Close(); }
        }

        [Fact]
        public void OneWay_SecondSendOnAChannel_DoesNotKeepTheFirstsCorrelationId()
        {
            var mgr = qm.Connect();
            try
            {
                // Opening the model queue creates a dynamic queue whose name comes from the TEST.*
                // prefix. The queue is opened for input and output, so the test can read back
                // exactly what the client put, with no service consuming it.
                MQQueue q = mgr.AccessQueue("SYSTEM.DEFAULT.MODEL.QUEUE", MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_OUTPUT, null, "TEST.*", null);
                // q.Name is padded with blanks, so it is trimmed before it goes into the URI.
                var cf = new ChannelFactory<IWMQSampleContract>(new WmqBinding(), new EndpointAddress(Uri(q.Name.Trim())));
                IWMQSampleContract client = cf.CreateChannel();
                // Two sends on the same channel: the first carries an explicit correlation id and
                // the second sets none. A value left over from the first send would therefore show
                // up on the second message.
                client.printStringPayLoad(new WmqStringMessage { Data = "one", CorrelationId = Encoding.ASCII.GetBytes("FIRST") });
                client.printStringPayLoad(new WmqStringMessage { Data = "two" });
                cf.Close();
                // The two messages are read back in the order they were put, so first and second
                // match the two sends.
                MQMessage first = new MQMessage(), second = new MQMessage();
                q.Get(first);
                q.Get(second);
                // Text strips the padding of the fixed-length MQMD field, so FIRST compares equal
                // as plain text.
                Assert.Equal("FIRST", Text(first.CorrelationId));
                // The second message must carry MQCI_NONE, not the FIRST id from the previous
                // call.
                Assert.Equal(MQC.MQCI_NONE, second.CorrelationId);
            }
            finally { mgr.Disconnect(); }
        }

        [Fact]
        public void RequestReply_WmqBinding_GetsThe010CalculatorsReplies()
        {
            // replyTo=Q2 makes this a request/reply endpoint. One URI serves both the host and the
            // client: requests travel on Q1 and replies on Q2.
            string uri = Uri("Q1", "&replyTo=Q2");
            var host = Host("IBM.WMQ.WCF.Samples.TestCalculatorService, TestCalculatorService", typeof(IWMQSampleCalculatorContract), new WmqBinding(), uri);
            var cf = new ChannelFactory<IWMQSampleCalculatorContract>(new WmqBinding(), new EndpointAddress(uri));
            try
            {
                IWMQSampleCalculatorContract client = cf.CreateChannel();
                // The payload contains &, < and >, and it must reach the service unchanged. The
                // service prints what it received and answers Hi.
                string output = CaptureUntil(() => Assert.Equal("Hi", client.printWmqStringMessage(new WmqStringMessage { Data = "tea & toast <hot>" }).Data),
                    "received from client : tea & toast <hot>");
                Assert.Contains("received from client : tea & toast <hot>", output);
                // The bytes operation is checked after the capture has ended, and its reply is
                // decoded as ASCII.
                Assert.Equal("Hi", Encoding.ASCII.GetString(client.printWmqBytesMessage(new WmqBytesMessage { Data = Encoding.ASCII.GetBytes("bytes") }).Data));
                ((IClientChannel)client).Close();
            }
            finally { cf.Close(); host.Close(); }
        }

        [Fact]
        public void SamplePair_004TestClient_SendsItsFifteenMessagesTo003()
        {
            // 004's config names localhost:1414; its copy here names the stand-in's port.
            string dir = Path.Combine(Path.GetTempPath(), "wmqwcf-" + Guid.NewGuid().ToString("N"));
            // A private temporary directory holds a copy of TestClient.exe next to an edited
            // config, because a .NET executable reads its .exe.config from its own directory.
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(ProgramRunner.BinDir, "TestClient.exe"), Path.Combine(dir, "TestClient.exe"));
            File.WriteAllText(Path.Combine(dir, "TestClient.exe.config"),
                File.ReadAllText(Path.Combine(ProgramRunner.BinDir, "TestClient.exe.config")).Replace("localhost:1414", qm.Host + ":" + qm.Port));
            // The service listens on Q1 before the client process starts, and it is closed only
            // after the outputs have been counted.
            var host = Host("IBM.WMQ.WCF.Samples.TestService, TestService", typeof(IWMQSampleContract), new WmqBinding(), Uri("Q1"));
            try
            {
                string clientOutput = null;
                // The capture ends when five printXMLPayLoad lines have appeared. The counts of
                // the string and byte lines are checked afterwards.
                string output = CaptureUntil(() =>
                {
                    // The client runs under mono with MONO_PATH set to the build output, so the
                    // copied executable finds its assemblies there and not in dir.
                    var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "TestClient.exe") + "\"")
                    {
                        UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir,
                    };
                    psi.EnvironmentVariables["MONO_PATH"] = ProgramRunner.BinDir;
                    using (var p = Process.Start(psi))
                    {
                        p.StandardInput.WriteLine();
                        // Standard error is read asynchronously while standard output is read to
                        // the end. This way neither pipe can fill up and block the child while the
                        // other one is being drained.
                        var err = p.StandardError.ReadToEndAsync();
                        clientOutput = p.StandardOutput.ReadToEnd() + err.Result;
                        // WaitForExit is given 60 seconds, and the assertion fails the test if the
                        // client has not exited by then.
                        Assert.True(p.WaitForExit(60000));
                    }
                }, o => Count(o, "printXMLPayLoad:") == 5);
                Assert.Contains("Calling service...", clientOutput);
                Assert.DoesNotContain("Exception", clientOutput);
                Assert.Equal(5, Count(output, "printStrigPayLoad:Hello World"));
                Assert.Equal(5, Count(output, "printBytePayLoad is:Message in the form of bytes"));
                Assert.Equal(5, Count(output, "printXMLPayLoad:child & content #1child & content #2"));
            }
            finally { host.Close(); Directory.Delete(dir, true); }
        }

        /// <summary>
        /// Counts occurrences that do not overlap by restarting the search just past each match.
        /// For example, Count("aaaa", "aa") is 2, not 3. what must not be empty, because an empty
        /// match never moves i forward.
        /// </summary>
        static int Count(string s, string what)
        {
            int n = 0;
            for (int i = s.IndexOf(what); i >= 0; i = s.IndexOf(what, i + what.Length)) n++;
            return n;
        }

        /// <summary>
        /// Each row gives a URI that the client call must reject and text that must appear in the
        /// exception's full ToString, inner exceptions included.
        /// </summary>
        [Theory]
        [InlineData("Q1", "&noSuchParameter=1", "The wmq: URI is not in the expected format")]
        [InlineData("", "", "System.ArgumentNullException: The value of")] // empty queue name: the send's own null-object error
        public void BadUri_FailsTheClientCall(string queue, string parameters, string text)
        {
            var cf = new ChannelFactory<IWMQSampleContract>(new WmqBinding(), new EndpointAddress(Uri(queue, parameters)));
            var e = Assert.ThrowsAny<Exception>(() => { cf.CreateChannel().printStringPayLoad(new WmqStringMessage { Data = "x" }); });
            Assert.Contains(text, e.ToString());
            // Abort is used instead of Close: it tears the factory down without the graceful close
            // sequence after a call has failed.
            cf.Abort();
        }

        [Fact]
        public void UnknownQueue_FailsTheClientOpenWithTheQueueManagersReason()
        {
            var cf = new ChannelFactory<IWMQSampleContract>(new WmqBinding(), new EndpointAddress(Uri("NO.SUCH.QUEUE")));
            var e = Assert.ThrowsAny<Exception>(() => { cf.CreateChannel().printStringPayLoad(new WmqStringMessage { Data = "x" }); });
            // The queue manager's reason code must appear somewhere in the exception's ToString,
            // inner exceptions included.
            Assert.Contains("2085", e.ToString());
            cf.Abort();
        }

        [Fact]
        public void OutputChannel_OpenWithATimeout_QueueManagerSilent_TimesOut()
        {
            // Port 0 lets the system pick a free port. The listener's backlog accepts the TCP
            // connection, but nothing ever reads or answers, so the client's connect waits until
            // the open timeout stops it.
            var silent = new TcpListener(IPAddress.Loopback, 0); // accepts the connection, never answers
            silent.Start();
            // The factory is built straight from the binding, below ChannelFactory<T>, so the
            // output channel can be opened with an explicit timeout.
            IChannelFactory<IOutputChannel> factory = new WmqBinding().BuildChannelFactory<IOutputChannel>();
            try
            {
                factory.Open();
                IOutputChannel channel = factory.CreateChannel(new EndpointAddress(
                    "wmq://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/msg/queue/Q1?connectQueueManager=" + qm.Name));
                // Open runs on a task, so a hang shows up as WaitOne returning false after 20
                // seconds instead of a test that never ends.
                Task open = Task.Run(() => channel.Open(TimeSpan.FromSeconds(1)));
                Assert.True(((IAsyncResult)open).AsyncWaitHandle.WaitOne(20000));
                // open.Exception is the task's AggregateException, and its InnerException is what
                // Open threw. It must be a TimeoutException.
                Assert.IsType<TimeoutException>(open.Exception.InnerException);
            }
            finally { silent.Stop(); factory.Abort(); }
        }

        [Fact]
        public void InputChannel_ReceiveOnABrokenConnectionThenAbort_ClosesTheChannelsConnection()
        {
            // A private queue manager, because this test shuts it down while the channel is open.
            // The shared one must outlive the class.
            var own = new QueueManagerFixture();
            IChannelListener<IInputChannel> listener = new WmqBinding().BuildChannelListener<IInputChannel>(
                new Uri("wmq://" + own.Host + ":" + own.Port + "/msg/queue/Q1?connectQueueManager=" + own.Name), new BindingParameterCollection());
            try
            {
                listener.Open();
                IInputChannel channel = listener.AcceptChannel();
                channel.Open();
                // Disposing the fixture breaks the connection that the open channel holds, so the
                // next Receive fails.
                own.Dispose();
                Assert.ThrowsAny<CommunicationException>(() => channel.Receive(TimeSpan.FromSeconds(10)));
                channel.Abort();
                // Reads the private flag wmqConnectionManagerActive_ by reflection. After Abort it
                // must be false, which shows that Abort released the connection even though
                // Receive had already failed. Renaming the field makes GetField return null and
                // breaks this test.
                Assert.False((bool)typeof(WmqInputChannel).GetField("wmqConnectionManagerActive_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(channel));
            }
            finally { listener.Abort(); own.Dispose(); }
        }

        [Fact]
        public void EncodingElement_ConfiguredMessageVersionOtherThanNone_IsRejected()
        {
            // Soap12 asks for a message version other than None, which ApplyConfiguration must
            // refuse with ArgumentException.
            var element = new WmqMsgEncodingElement { SerializationFormt = "Soap12" };
            Assert.Throws<ArgumentException>(() => element.ApplyConfiguration(new WmqMsgEncodingBindingElement()));
        }

        [Fact]
        public void AsyncResult_CompletedSynchronouslyWhileEndWaits_ReleasesTheWaiter()
        {
            // Completion is signalled from this thread while End blocks on another thread. The
            // loop below waits up to 500 × 10 ms for the waiter to enter WaitSleepJoin. Only then
            // is success set with completedSynchronously true, and a Join that times out after 5
            // seconds means End never woke.
            var ar = new AsyncResult(null, null);
            var waiter = new Thread(() => ar.End()) { IsBackground = true };
            waiter.Start();
            for (int i = 0; i < 500 && (waiter.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == 0; i++) Thread.Sleep(10);
            ar.SetCompletedAsSuccess(null, true);
            Assert.True(waiter.Join(5000));
        }

        /// <summary>
        /// MQMD fields are fixed-length and padded. Trailing NULs and spaces are stripped, so a
        /// padded "RQ" compares equal to "RQ".
        /// </summary>
        static string Text(byte[] field) => Encoding.ASCII.GetString(field).TrimEnd('\0', ' ');

        [Fact]
        public void WmqUri_PathAndParameters_FillTheConnectionAndTheDescriptor()
        {
            // One URI exercises the path and the query together: the path names queue REQ.Q at
            // QMA, and the query sets the queue manager, the reply queue and several MQMD fields.
            var u = new WmqUri(new Uri("wmq://host1:1500/msg/queue/REQ.Q@QMA?connectQueueManager=QMB&replyTo=RQ&persistence=MQPER_PERSISTENT&priority=7&msgId=ABC&waitInterval=250"));
            Assert.Equal("REQ.Q", u.Destination);
            Assert.Equal(WmqUri.DestinationType_.Queue, u.DestinationType);
            Assert.Equal("QMB", u.QueueManager);            // the parameter overrides the path's @QMA
            // Host and port are turned into the host(port) form of a connection name, here host1
            // and 1500 giving host1(1500).
            Assert.Equal("host1(1500)", u.ConnectionName);
            Assert.Equal("RQ", u.ReplyDestination);
            Assert.Equal("RQ", Text(u.UriParsedMQMD.ReplyToQueue));
            Assert.Equal(MQC.MQPER_PERSISTENT, u.UriParsedMQMD.Persistence);
            Assert.Equal(7, u.UriParsedMQMD.Priority);
            Assert.Equal("ABC", Text(u.UriParsedMQMD.MsgId)); // names match in any case
            Assert.Equal(250, u.WaitInterval);
        }

        [Fact]
        public void WmqUri_Defaults_NoHostAndTheSoapResponseQueue()
        {
            // wmq:/ with a single slash has no authority, so ConnectionName stays null, and
            // /msg/topic/ makes the destination a topic.
            var u = new WmqUri(new Uri("wmq:/msg/topic/prices"));
            Assert.Equal("prices", u.Destination);
            Assert.Equal(WmqUri.DestinationType_.Topic, u.DestinationType);
            Assert.Null(u.ConnectionName);
            // With no replyTo, the reply destination defaults to SYSTEM.SOAP.RESPONSE.QUEUE, and
            // the MQMD's ReplyToQueue is given the same value.
            Assert.Equal("SYSTEM.SOAP.RESPONSE.QUEUE", u.ReplyDestination);
            Assert.Equal("SYSTEM.SOAP.RESPONSE.QUEUE", Text(u.UriParsedMQMD.ReplyToQueue));
        }

        [Fact]
        public void WmqUri_ReplyToWithQueueManager_SplitsQueueAndQueueManager()
        {
            // replyTo may be a full msg/queue/Q@QM path. The part before @ becomes the reply queue
            // and the part after it goes into ReplyToQueueMgr.
            var u = new WmqUri(new Uri("wmq://localhost:1414/msg/queue/Q1?replyTo=msg/queue/Q2@QM9"));
            Assert.Equal("Q2", u.ReplyDestination);
            Assert.Equal("Q2", Text(u.UriParsedMQMD.ReplyToQueue));
            Assert.Equal("QM9", Text(u.UriParsedMQMD.ReplyToQueueMgr));
        }

        [Fact]
        public void WmqUri_DebugTraceOn_MasksThePassword()
        {
            // Runs TraceHelper's static constructor first, so the private static trace source
            // exists before reflection reads it.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(IBM.XMS.WCF.TraceHelper).TypeHandle);
            var source = (TraceSource)typeof(IBM.XMS.WCF.TraceHelper).GetField("wcfTraceSource_", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            FieldInfo debugOn = typeof(IBM.XMS.WCF.TraceHelper).GetField("wcfDebugTraceEnabled", BindingFlags.NonPublic | BindingFlags.Static);
            object wasOn = debugOn.GetValue(null);
            SourceLevels level = source.Switch.Level;
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(TextWriter.Synchronized(trace));
            source.Listeners.Add(listener);
            source.Switch.Level = SourceLevels.Information;
            // Debug tracing, the switch level and the listener are changed through private statics
            // and all restored in finally, so other tests see the original state. Parsing a URI
            // with a pwd parameter must log that value only as asterisks.
            debugOn.SetValue(null, true);
            try { new WmqUri(new Uri("wmq://localhost:1414/msg/queue/Q1?user=app&pwd=s3cret&priority=1")); }
            finally { debugOn.SetValue(null, wasOn); source.Switch.Level = level; source.Listeners.Remove(listener); }
            Assert.Contains("Param value: ********", trace.ToString());
            Assert.DoesNotContain("s3cret", trace.ToString());
        }

        /// <summary>
        /// The rows cover an unknown parameter, an empty pair between &amp;&amp;, a parameter with
        /// no value, an unknown path kind after /msg/ with and without a host, the same kind inside
        /// replyTo, and a scheme other than wmq. Two rows expect the full URI to be echoed after
        /// the message.
        /// </summary>
        [Theory]
        [InlineData("wmq://localhost:1414/msg/queue/Q1?noSuchParameter=1", "The wmq: URI is not in the expected format")]
        [InlineData("wmq://localhost:1414/msg/queue/Q1?priority=1&&expiry=2", "The wmq: URI is not in the expected format")]
        [InlineData("wmq://localhost:1414/msg/queue/Q1?persistence", "The wmq: URI is not in the expected format")]
        [InlineData("wmq://localhost:1414/msg/q/Q1?connectQueueManager=QM1", "The wmq: URI is not in the expected format: wmq://localhost:1414/msg/q/Q1?connectQueueManager=QM1")]
        [InlineData("wmq:/msg/box/Q1", "The wmq: URI is not in the expected format: wmq:/msg/box/Q1")]
        [InlineData("wmq://localhost:1414/msg/queue/Q1?replyTo=msg/box/Q2@QM1", "The wmq: URI is not in the expected format")]
        [InlineData("jms:/queue?destination=Q1", "does not start with")]
        public void WmqUri_Rejects(string uri, string text)
        {
            // ThrowsAny also accepts subclasses of ArgumentException. Message is checked, not
            // ToString, so the text must be in the top-level exception.
            var e = Assert.ThrowsAny<ArgumentException>(() => new WmqUri(new Uri(uri)));
            Assert.Contains(text, e.Message);
        }
    }
}
