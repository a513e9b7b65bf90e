/*
 * Abstract base for messages whose subclasses turn their body into bytes and back for a given
 * encoding and character set, with a shared read-only flag.
 */
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
    public abstract class WmqMessage : WmqMessageBase, IBM.XMS.Provider.ProviderMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessage), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        public abstract byte[] ExportBody(int encoding, int characterSet);
        /// <summary>
        /// Subclasses rebuild the body from the part of wireformat bounded by dataStart and
        /// dataEnd.
        /// </summary>
        public abstract void ImportBody(byte[] wireformat, int dataStart, int dataEnd, int encoding, int charSet);

        /// <summary>
        /// Does nothing here; subclasses with a body override it.
        /// </summary>
        public virtual void ClearBody()
        {
        }

        /**
         * Returns true if the body is read-only.
         */
        public bool BodyReadOnly
        {
            get { return bodyReadOnly_; }
            set { bodyReadOnly_ = value; }
        }
        /// <summary>
        /// Starts false, so a new body is writable.
        /// </summary>
        protected bool bodyReadOnly_ = false;

        public static readonly string CLASS_BYTES = "jms_bytes";
        public static readonly string CLASS_MAP = "jms_map";
        public static readonly string CLASS_NONE = "jms_none";
        public static readonly string CLASS_OBJECT = "jms_object";
        public static readonly string CLASS_STREAM = "jms_stream";
        public static readonly string CLASS_TEXT = "jms_text";
    }
}
