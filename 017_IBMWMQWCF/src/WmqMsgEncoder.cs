/*
 * Turns WCF messages into XML bytes on write. On read, it ignores the bytes it receives and wraps
 * an object handed in earlier by SetWmqMessage. That object and its action are kept in fields, so
 * SetWmqMessage must run before a read, and every read returns the last object set until the next
 * call. The buffer read overload copies the bytes, gives the pooled buffer back, and goes through
 * the base class to the stream overload, which builds the message. The message version is None
 * throughout, so no SOAP envelope is added.
 */
using System;
using System.ServiceModel.Channels;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace IBM.WMQ.WCF
{
    public class WmqMsgEncoder : MessageEncoder
    {
        /// <summary>
        /// Body object for the next ReadMessage; it is null until SetWmqMessage runs.
        /// </summary>
        Object wmqMsg;
        string soapAction_;
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqMsgEncoder));

        public override string ContentType
        {
            get { return "WmqMessage"; }
        }

        public override string MediaType
        {
            get { return null; }
        }

        public override MessageVersion MessageVersion
        {
            // We will always return .NET None message version since
            //we don't use any XML constructs
            get { return MessageVersion.None; }
        }

        // Mono's MessageEncoder.GetProperty<T> throws NotImplementedException; the channels and Mono's dispatcher ask it.
        public override T GetProperty<T>()
        {
            // Only MessageVersion is answered; any other property type gets null.
            return typeof(T) == typeof(MessageVersion) ? (T)(object)MessageVersion : null;
        }

        internal void SetWmqMessage(Object msg, String action)
        {
            if (trace_.EntryEnabled) trace_.Entry("SetWmqMessage(Object,String)", new Object[] { msg,  action});
            
            soapAction_ = action;
            wmqMsg = msg;

            if (trace_.EntryEnabled) trace_.Exit("SetWmqMessage(Object,String)");
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager,
                                    string contentType)
        {
            if (trace_.EntryEnabled) trace_.Entry("ReadMessage(ArraySegment<byte>,BufferManager,string)",
                                                  new Object [] { buffer, bufferManager, contentType});

            byte[] msgContents = new byte[buffer.Count];
            // The data is copied out before the buffer goes back to the pool, because the pool may
            // hand the buffer out again and overwrite it.
            Array.Copy(buffer.Array, buffer.Offset, msgContents, 0, msgContents.Length);
            bufferManager.ReturnBuffer(buffer.Array);
            MemoryStream stream = new MemoryStream(msgContents);
            

            if (trace_.EntryEnabled) trace_.Exit("ReadMessage(ArraySegment<byte>,BufferManager,string)", (Object)null);
            
            return base.ReadMessage(stream, Int32.MaxValue);
        }

        public override Message ReadMessage(System.IO.Stream stream, int maxSizeOfHeaders,
                                            string contentType)
        { 
            if (trace_.EntryEnabled) trace_.Entry("ReadMessage(System.IO.Stream,int,string)",
                                                  new Object[] { stream, maxSizeOfHeaders, contentType });

            // CreateMessage with an object body wraps it as a body serialized with the data
            // contract serializer; the stream content plays no part.
            Message temp = Message.CreateMessage(MessageVersion.None, soapAction_, wmqMsg);

            if (trace_.EntryEnabled) trace_.Exit("ReadMessage(System.IO.Stream,int,string)", temp);
            return temp; 
        }

        public override ArraySegment<byte> WriteMessage(Message message,
                int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            if (trace_.EntryEnabled) trace_.Entry("WriteMessage(Message,int,BufferManager,int)",
                                                  new Object[] { message, maxMessageSize, bufferManager, messageOffset});

            XmlWriterSettings settings = new XmlWriterSettings();
            MemoryStream stream = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(stream, settings);
            message.WriteMessage(writer);
            writer.Close();

            byte[] messageBytes = stream.GetBuffer();
            // GetBuffer returns the whole backing array, which can be longer than the data, so the
            // length comes from Position; closing the writer has already flushed it into the
            // stream.
            int messageLength = (int)stream.Position;
            stream.Close();

            int totalLength = messageLength + messageOffset;
            byte[] totalBytes = bufferManager.TakeBuffer(totalLength);
            // The first messageOffset bytes are left free for the caller. With an offset of 4 and
            // 100 bytes of XML, the buffer holds at least 104 bytes, the data sits at positions 4
            // to 103, and the segment is (4, 100).
            Array.Copy(messageBytes, 0, totalBytes, messageOffset, messageLength);

            ArraySegment<byte> byteArray = new ArraySegment<byte>(totalBytes,
                    messageOffset, messageLength);

            if (trace_.EntryEnabled) trace_.Exit("WriteMessage(Message,int,BufferManager,int)", byteArray);

            return byteArray;
        }

        public override void WriteMessage(Message message, System.IO.Stream stream)
        {
            if (trace_.EntryEnabled) trace_.Entry("WriteMessage(Message,System.IO.Stream)",
                                                  new Object[] { message, stream });
            if (trace_.EntryEnabled) trace_.Exit("WriteMessage(Message,System.IO.Stream)");
        }
    }
}
