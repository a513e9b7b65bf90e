/*
 * Checks that each failure here shows the resolved message text rather than its lookup key. The
 * failures are a bad connection type, a closed connection, a malformed context file, a lookup
 * without a context URL, and malformed wmq: and jms: URIs. Most tests trigger the failure in
 * process and pass the exception message to AssertText. One test instead runs two programs through
 * ProgramRunner with an unparsable trace-size variable and searches their combined output. The
 * closed-connection test depends on QueueManagerFixture, and the context-file test owns a
 * temporary file that it deletes whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ServiceModel;
using System.ServiceModel.Channels;
using IBM.XMS;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The message bundles (001's amqmxmsstd.NLS.*, the API bundle, 013's WCFCHMessages) give the user a text,
    /// its explanation and user action, not the bare key.
    /// </summary>
    public class MessageTextsTests
    {
        /// <summary>
        /// Four checks together tell a resolved message from a raw one. The text must come first,
        /// the key must not appear anywhere, and both the explanation phrase and the user-action
        /// phrase must be present. So a message that carries the text but lacks its explanation
        /// also fails.
        /// </summary>
        static void AssertText(string message, string text, string key)
        {
            Assert.StartsWith(text, message);
            Assert.DoesNotContain(key, message);
            Assert.Contains("See the linked exception", message);
            Assert.Contains("Correct the problem described above", message);
        }

        [Fact]
        public void UnsupportedConnectionTypeShowsTheClientText()
        {
            // The expected text ends with the 99 that was passed in, so the test also confirms
            // that the argument is inserted into the message.
            var e = Assert.Throws<XMSException>(() => XMSFactoryFactory.GetInstance(99));
            AssertText(e.Message, "This function or setting is not supported: 99", "UNSUPPORTED_FUNC_CWSMQ0008");
        }

        [Fact]
        public void NonNumericTraceFileSizeInTheEnvironmentStillShowsTheClientText()
        {
            // Tracing stays off; the library still starts and gives its own text.
            var env = new Dictionary<string, string> { { "XMS_TRACE_FILE_SIZE", "abc" } };
            // The captured output is stdout followed by stderr, so the expected text may come from
            // either stream. Finding it shows the library got past reading the unparsable size.
            var r = ProgramRunner.Run("SimpleMessageSelector.exe", "-d topic://TopicA -h localhost -p 1506", env: env);
            Assert.Contains("This function or setting is not supported: 2", r.Output);
            // The WCF channel's trace start reads the same setting.
            r = ProgramRunner.Run("TestClient.exe", "", stdin: "\n", env: env);
            Assert.Contains("Calling service...", r.Output);
        }

        [Fact]
        public void StartingAClosedConnectionShowsTheStateText()
        {
            // Close must come before Start. The fixture is disposed when the block exits, even if
            // an assertion fails.
            using (var qm = new QueueManagerFixture())
            {
                var cf = qm.XmsFactory();
                var connection = cf.CreateConnection();
                connection.Close();
                var e = Assert.Throws<IllegalStateException>(() => connection.Start());
                AssertText(e.Message, "The connection is closed.", "XMSCC0008");
            }
        }

        [Fact]
        public void BadContextFileLineShowsTheAdminText()
        {
            // GetTempFileName creates an empty file on disk, so the finally block deletes it even
            // when the constructor or an assertion throws.
            string file = System.IO.Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(file, "no equals sign");
                var env = new Hashtable { { "XMSC_IC_URL", "file://" + file } };
                var e = Assert.Throws<FormatException>(() => new InitialContext(env));
                AssertText(e.Message, "The line \"no equals sign\" (line index 0) of file " + file, "BAD_FILE_FORMAT_XMSAO0003");
            }
            finally { System.IO.File.Delete(file); }
        }

        [Fact]
        public void LookupWithoutContextShowsTheApiText()
        {
            // Both the constructor and Lookup run inside the lambda, so the IllegalStateException
            // may come from either one. Only its type and text are checked.
            var e = Assert.Throws<IllegalStateException>(() => new InitialContext(new Hashtable()).Lookup("Q1"));
            AssertText(e.Message, "The initial context needs a URL in XMSC_IC_URL", "NO_INITIAL_CONTEXT_URL_XMSAP0002");
        }

        [Fact]
        public void BadWmqUriShowsTheWcfText()
        {
            var factory = new IBM.WMQ.WCF.WmqBinding().BuildChannelFactory<IRequestChannel>();
            // The factory is opened before CreateChannel, as WCF channel factories require, so any
            // failure comes from the address.
            factory.Open();
            // ThrowsAny accepts any exception type, because only the text matters here. The query
            // part noequals has no '=' and therefore no value.
            var e = Assert.ThrowsAny<Exception>(() => factory.CreateChannel(new EndpointAddress("wmq:/msg/queue/Q1?noequals")));
            AssertText(e.Message, "The wmq: URI is not in the expected format", "BAD_WMQ_URI_FORMAT_WCFCH0112");
        }

        [Fact]
        public void JmsUriWithoutConnectionFactoryShowsTheWcfText()
        {
            // The custom binding puts the encoder first and the transport element last, as a WCF
            // binding stack requires. The jms address names a destination but no connection
            // factory parameter.
            var binding = new CustomBinding(new TextMessageEncodingBindingElement(), new IBM.XMS.WCF.SoapJmsIbmTransportBindingElement());
            var factory = binding.BuildChannelFactory<IRequestChannel>();
            factory.Open();
            var e = Assert.ThrowsAny<Exception>(() => factory.CreateChannel(new EndpointAddress("jms:/queue?destination=Q1")));
            AssertText(e.Message, "The URI jms:/queue?destination=Q1 has no value for parameter", "NO_PARM_VALUE_WCFCH0102");
        }
    }
}
