/*
 * Holds an object message's body as an opaque byte array, passed out unchanged on export and
 * copied from the received buffer on import.
 */
using System;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
    /// <summary>
    /// A message whose body is a serialized object, carried as bytes.
    /// </summary>
    public class WmqObjectMessage : WmqMessage, ProviderObjectMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqObjectMessage), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        private byte[] serializedObject_ = null;

        public WmqObjectMessage()
        {
            messageClass_ = CLASS_OBJECT;
        }

        /// <summary>
        /// The setter keeps the caller's array itself, and ExportBody returns that same array
        /// without copying it.
        /// </summary>
        public virtual byte[] SerializedObject
        {
            get { return serializedObject_; }
            set { serializedObject_ = value; }
        }

        public override byte[] ExportBody(int encoding, int characterSet)
        {
            return serializedObject_;
        }

        public override void ImportBody(byte[] input, int startIndex, int endIndex, int encoding, int cSet)
        {
            // endIndex is exclusive and -1 means the end of input. For example, a 10-byte buffer
            // with startIndex 4 and endIndex -1 gives 6 bytes.
            int length = ((endIndex == -1) ? input.Length : endIndex) - startIndex;
            serializedObject_ = new byte[length];
            Buffer.BlockCopy(input, startIndex, serializedObject_, 0, length);
        }

        public override void ClearBody()
        {
            serializedObject_ = null;
        }
    }
}
