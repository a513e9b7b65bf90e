/*
 * Supplies WCF with a single WmqMsgEncoder per factory instance, with message version None.
 */
using System.Text;
using System.ServiceModel.Channels;

namespace IBM.WMQ.WCF
{
    public sealed class WmqMsgEncoderFactory : MessageEncoderFactory
    {
        WmqMsgEncoder encoder;
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqMsgEncoderFactory));

        public WmqMsgEncoderFactory()
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>WmqMsgEncoderFactory()");

            // The encoder is made once here and returned by every Encoder read, so all channels
            // built from this factory share the message set through SetWmqMessage.
            encoder = new WmqMsgEncoder();

            if (trace_.EntryEnabled) trace_.Exit("<init>WmqMsgEncoderFactory()");
        }

        public override MessageEncoder Encoder
        {
            get {
                return encoder;
            }
        }

        public override MessageVersion MessageVersion
        {
            // We will always return .NET None message version since
            //we don't use any XML message elements.  
            get { return MessageVersion.None; }
        }
    }
}
