/*
 * Holds the transport's fixed names, such as the wmq scheme the request channel checks, and one
 * encoder factory built once for the process.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

using IBM.XMS;
using WMQConstants = IBM.WMQ.MQC;

namespace IBM.WMQ.WCF {
    internal static class WmqConstants {
        internal const string EventLogSourceName = "IBM.WMQ.WCF";
        internal const string Scheme = "wmq";
        internal const string EndPointURL = "endpointURL";
        internal const string MsgPayLoadType = "MSG_PAYLOAD_TYPE";
        internal const string SoapAction = "soapAction";

        private static WmqMsgEncoderFactory messageEncoderFactory; // static init shared across all transport bindings.

        /// <summary>
        /// Builds one default WmqMsgEncodingBindingElement and keeps its factory, which must be a
        /// WmqMsgEncoderFactory for the cast to succeed. WmqChannelFactory uses this instance when
        /// the binding has no encoding element.
        /// </summary>
        static WmqConstants() {
            WmqMsgEncodingBindingElement msgEncodeElement = new WmqMsgEncodingBindingElement();
            messageEncoderFactory = (WmqMsgEncoderFactory)msgEncodeElement.CreateMessageEncoderFactory();
        }

        internal static WmqMsgEncoderFactory DefaultMessageEncoderFactory {
            get { return messageEncoderFactory; }
        }
    }
}
