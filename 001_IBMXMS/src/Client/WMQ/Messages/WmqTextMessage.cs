/*
 * Holds a text message's body as one string, encoded into and decoded from the message's coded
 * character set, with UTF-8 used when that CCSID has no .NET encoding.
 */
using System;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
    /// <summary>
    /// A message whose body is one string, carried in the message's character set.
    /// </summary>
    public class WmqTextMessage : WmqMessage, ProviderTextMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqTextMessage), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        private string text_ = null;

        public WmqTextMessage()
        {
            messageClass_ = CLASS_TEXT;
        }

        public virtual string Text
        {
            get { return text_; }
            set { text_ = value; }
        }

        public override byte[] ExportBody(int encoding, int characterSet)
        {
            // A null text exports no body at all, unlike an empty string, which exports zero
            // bytes.
            return text_ == null ? null : StringToBytesForDesiredCcsid(text_, characterSet);
        }

        public override void ImportBody(byte[] input, int startIndex, int endIndex, int encoding, int cSet)
        {
            // endIndex -1 means the rest of input. For example, an 8-byte buffer read from
            // startIndex 2 decodes 6 bytes.
            int length = ((endIndex == -1) ? input.Length : endIndex) - startIndex;
            text_ = BytesToStringForDesiredCcsid(input, cSet, startIndex, length);
        }

        public override void ClearBody()
        {
            text_ = null;
        }
    }
}
