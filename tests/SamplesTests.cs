using System;
using System.IO;
using IBM.XMS;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The XMS samples (002, 005, 007, 008, 012) through their Main, run from bin/ as a user would.
    /// This version's XMSFactoryFactory accepts only the WMQ connection type, so the RTT (2) and
    /// WPM (3) samples end with its XMSException, which they print.
    /// </summary>
    public class SamplesTests
    {
        [Theory]
        [InlineData("SimpleMessageSelector.exe", "-d TopicA", "Usage: SimpleMessageSelector")]
        [InlineData("SimpleAsyncConsumer.exe", "", "Usage: SimpleAsyncConsumer")]
        [InlineData("SimpleRequestor.exe", "-b myBus", "Usage: SimpleRequestor")]
        [InlineData("SimpleRequestorServer.exe", "-b myPMBus", "Usage: SimpleRequestorServer")]
        [InlineData("SampleProducer.exe", "-?", "Usage: Produces messages to a topic/queue")]
        public void ShortCommandLine_PrintsUsage(string exe, string args, string usage)
        {
            // No "caught" in the output means usage came from argument checking and not from an
            // exception handler.
            var r = ProgramRunner.Run(exe, args);
            Assert.Contains(usage, r.Output);
            Assert.DoesNotContain("caught", r.Output);
        }

        [Theory]
        [InlineData("SimpleMessageSelector.exe", "-d topic://TopicA -h localhost -p 1506", 2)]
        [InlineData("SimpleAsyncConsumer.exe", "-d TopicA", 2)]
        [InlineData("SimpleRequestor.exe", "-b myBus -d queue://QA", 3)]
        [InlineData("SimpleRequestorServer.exe", "-b myPMBus -d QA", 3)]
        public void FullCommandLine_GetInstanceRefusesTheConnectionType(string exe, string args, int connectionType)
        {
            var r = ProgramRunner.Run(exe, args);
            // The sample catches the factory's exception and prints its own failure. The two
            // spaces before FAILED must match exactly.
            Assert.Contains("XMSException caught", r.Output);
            Assert.Contains("Connection type " + connectionType + " is not supported", r.Output);
            Assert.Contains("Sample execution  FAILED!", r.Output);
        }

        [Fact]
        public void SampleProducer_SendsTheMessagesToTheQueue_AndRecordsTheAnswers()
        {
            using (var qm = new QueueManagerFixture())
            {
                string dir = Path.Combine(Path.GetTempPath(), "SampleProducer" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                // Each \n ends one answer to one prompt, in the order the sample asks. An empty
                // line is an empty answer.
                string answers = "advanced\n\nwmq\nclient\nQM1\nlocalhost\n" + qm.Port + "\n\nqueue:///Q1\n\n\ntext\nhello\n2\n0\n";

                var r = ProgramRunner.Run("SampleProducer.exe", "", dir, answers);

                Assert.Contains("Sample execution SUCCESSFUL.", r.Output);
                // The sample writes the answers it received to wmq-producer.rsp verbatim, and CRLF
                // is normalised before comparing.
                Assert.Equal(answers, File.ReadAllText(Path.Combine(dir, "wmq-producer.rsp")).Replace("\r\n", "\n"));

                // A consumer through the 001 library reads what the sample sent.
                IConnectionFactory cf = qm.XmsFactory();
                using (IConnection connection = cf.CreateConnection())
                using (ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge))
                using (IMessageConsumer consumer = session.CreateConsumer(session.CreateQueue("queue:///Q1")))
                {
                    connection.Start();
                    // Exactly two messages are expected. ReceiveNoWait returning null afterwards
                    // rules out a third.
                    for (int n = 1; n <= 2; n++)
                    {
                        var message = (ITextMessage)consumer.Receive(5000);
                        Assert.Equal("[This is message " + n + " in this sample run] hello", message.Text);
                        // Each message must carry the int property set to 2005.
                        Assert.Equal(2005, message.GetIntProperty("MyIntProperty"));
                    }
                    Assert.Null(consumer.ReceiveNoWait());
                }
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SampleProducer_BadAnswer_GetsTheSamplesOwnMessage()
        {
            string dir = Path.Combine(Path.GetTempPath(), "SampleProducer" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The bad answer must stop the sample before a connection factory is created.
            var r = ProgramRunner.Run("SampleProducer.exe", "", dir, "simple\nmqtt\n");
            Assert.Contains("Invalid arguments!", r.Output);
            Assert.Contains("'mqtt' is not an answer", r.Output);
            Assert.DoesNotContain("Connection Factory created", r.Output);
            Directory.Delete(dir, true);
        }
    }
}
