/*
 * Collects fixed strings for the jms transport and one shared encoder factory for SOAP 1.1 text in
 * UTF-8. XmsChannelFactory uses that factory whenever a binding supplies no encoding element.
 */
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IBM.XMS.WCF
{
    internal static class XmsConstants
    {
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsConstants));

        internal const string EventLogSourceName = "IBM.XMS.WCF";
        /// <summary>
        /// This matches the "jms:" prefix of Constants.BaseURI.
        /// </summary>
        internal const string Scheme = "jms";
        internal const string XmsBindingSectionName = "system.serviceModel/bindings/sampleProfileXmsBinding";
        internal const string XmsTransportSectionName = "xmsTransport";
        internal const string ReplyMsgFomatBytes = "";
        internal const string ReplyMsgFormatText = "MQSTR";

        // The resulting message is guaranteed to 
        // be Soap1.1 with UTF8 encoding
        private static MessageEncoderFactory messageEncoderFactory =
            new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8).CreateMessageEncoderFactory();

        /// <summary>
        /// MessageVersion is read from the shared default encoder, so it is always the SOAP 1.1
        /// version that encoder was built with.
        /// </summary>
        internal static MessageVersion MessageVersion
        {
            get { return messageEncoderFactory.MessageVersion; }
        }

        internal static MessageEncoderFactory DefaultMessageEncoderFactory
        {
            get { return messageEncoderFactory; }
        }
    }

    /// <summary>
    /// Base of every jms URI; JmsUri requires the query to follow it directly.
    /// </summary>
    internal static class Constants
    {
        internal const string BaseURI = "jms:/queue";
    }
}
