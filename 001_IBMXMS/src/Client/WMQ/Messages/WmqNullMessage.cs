/*
 * A message of class CLASS_NONE that carries only headers and properties: it exports no body bytes
 * and ignores any body handed to it on import.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
    /// <summary>
    /// A message with headers and properties only, no body.
    /// </summary>
    public class WmqNullMessage : WmqMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqNullMessage), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        public WmqNullMessage()
        {
            messageClass_ = CLASS_NONE;
        }

        public override byte[] ExportBody(int encoding, int characterSet)
        {
            // Returns null rather than an empty array, because there is no body.
            return null;
        }

        /// <summary>
        /// The input bytes are ignored, so nothing of a received body is kept.
        /// </summary>
        public override void ImportBody(byte[] input, int startIndex, int endIndex, int encoding, int cSet)
        {
        }
    }
}
