using System;
using System.Diagnostics;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
    /// <summary>
    /// Class WmqBytesMessage
    /// </summary>
    public class WmqBytesMessage : WmqMessage, ProviderBytesMessage
    {
        /// <summary> Standard v5 trace </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqBytesMessage), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary> Buffer holding data of this message </summary>
        private byte[] dataBuffer = null;

        /// <summary> Start of the data within dataBuffer </summary>
        private int dataStart = 0;

        /// <summary> End of the data within dataBuffer </summary>
        private int dataEnd = -1;

        /// <summary>
        /// Message constructor
        /// </summary>
        public WmqBytesMessage()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqBytesMessage_ctor()");
            // The body starts null, so Bytes and ExportBody return null until data is imported or
            // set.
            ClearBody();
            messageClass_ = CLASS_BYTES;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqBytesMessage_ctor()");
        }

        /// <summary>
        /// Export message body to a byte array
        /// </summary>
        /// <param name="encoding"> The encoding of the data in the array </param>
        /// <param name="characterSet"> The character set for the data in the array </param>
        /// <returns> byte[] The exported message body </returns>
        public override byte[] ExportBody(int encoding, int characterSet)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ExportBody()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ExportBody() : Encoding = " + encoding);
                Tr.Debug(tc, "ExportBody() : CharecterSer = " + characterSet);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ExportBody()");
            return GetBodyByteArray();
        }

        /// <summary>
        /// Set the message body from the supplied byte array.
        /// </summary>
        /// <param name="input"> The source byte array </param>
        /// <param name="startIndex"> The offset into the byte array to start from </param>
        /// <param name="endIndex"> The offset into the byte array to end at, or -1 to indicate the end of the array </param>
        /// <param name="encoding"> The encoding of the data in the array </param>
        /// <param name="cSet"> The character set of the data in the array </param>
        public override void ImportBody(byte[] input, int startIndex, int endIndex, int encoding, int cSet)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ImportBody()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
                Tr.Debug(tc, "ImportBody() : CharacterSet = " + cSet);
                // When the end index is -1 the traced length is negative, since it is taken before
                // -1 is resolved to the array length.
                Tr.Bytes(tc, input, startIndex, endIndex - startIndex, "ImportBody() input byte[]");
            }
            try
            {
                // An end index of -1 means copy to the end of the input; for example start 4 on a
                // 20 byte array copies 16 bytes.
                int length = ((endIndex == -1) ? input.Length : endIndex) - startIndex;
                dataBuffer = new byte[length];
                Buffer.BlockCopy(input, startIndex, dataBuffer, 0, length);
                // The new array is never null, so dataEnd always becomes the copied length here.
                if (dataBuffer != null)
                {
                    dataEnd = dataBuffer.Length;
                }
                else
                {
                    dataEnd = -1;
                }
                dataStart = 0;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ImportBody()");
            }
        }

        /// <summary>
        /// Gets a byte array that represents the message body in an unsent message. 
        /// </summary>
        /// <returns></returns>
		private byte[] GetBodyByteArray()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetBodyByteArray()");

            // If the buffer indexes have been changed from their original values then
            // reset the indexes to cover the whole buffer.
            if (dataStart != 0 || dataEnd != -1)
            {

                if (dataBuffer != null)
                {
                    dataEnd = dataBuffer.Length;
                }
                else
                {
                    dataEnd = -1;
                }
                dataStart = 0;
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ExportBody()");
            return dataBuffer;
        }

        /// <summary>
		/// Clear the message body
		/// </summary>
		public override void ClearBody()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ClearBody()");
            dataBuffer = null;
            // dataEnd is left as it was, so a later export with a null buffer moves it to -1.
            dataStart = 0;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ClearBody()");
        }

        /// <summary>
		/// Get/Set the byte array which defines the raw data of the message
		/// </summary>
		public virtual byte[] Bytes
        {
            get
            {
                return GetBodyByteArray();
            }
            set
            {
                dataBuffer = value;
                dataStart = 0;
                // A null value makes this line throw after the buffer has already been cleared.
                dataEnd = dataBuffer.Length;
            }
        }

    }
}
