/*
 * Keeps a stream message's values in a list with a read cursor: the Write methods append,
 * ReadObject walks forward, and StepBack and Reset move the cursor back. On send, ExportBody
 * writes each value as an elt element inside a stream element and encodes the XML in the target
 * character set. On receipt, ImportBody decodes the XML, replaces the list and rewinds the cursor,
 * typing each value by its dt attribute. Clearing the body also rewinds the cursor, so reads start
 * from the first value written after it.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
    /// <summary>
    /// A message whose body is a sequence of typed values, read back in the order written.
    /// </summary>
    public class WmqStreamMessage : WmqMessage, ProviderStreamMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqStreamMessage), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        private ArrayList streamData_ = new ArrayList();
        /// <summary>
        /// Index of the next value ReadObject returns, running from 0 up to the list count.
        /// </summary>
        private int position_ = 0;

        public WmqStreamMessage()
        {
            messageClass_ = CLASS_STREAM;
        }

        public virtual ArrayList StreamData
        {
            get { return streamData_; }
        }

        /// <summary>
        /// The next value, or null once every value has been read.
        /// </summary>
        public virtual Object ReadObject()
        {
            // A null written with WriteObject also reads back as null, so a null result alone does
            // not show that the end has been reached.
            return position_ < streamData_.Count ? streamData_[position_++] : null;
        }

        /// <summary>
        /// Steps back one value, so that the last value read is read again.
        /// </summary>
        public virtual void StepBack()
        {
            // At position 0 this does nothing, so StepBack before any read cannot move the cursor
            // below 0.
            if (position_ > 0) position_--;
        }

        public virtual void Reset()
        {
            position_ = 0;
        }

        public virtual void WriteBoolean(bool value) { streamData_.Add(value); }
        public virtual void WriteByte(byte value) { streamData_.Add(value); }
        public virtual void WriteShort(Int16 value) { streamData_.Add(value); }
        public virtual void WriteChar(char value) { streamData_.Add(value); }
        public virtual void WriteInt(Int32 value) { streamData_.Add(value); }
        public virtual void WriteLong(Int64 value) { streamData_.Add(value); }
        public virtual void WriteFloat(float value) { streamData_.Add(value); }
        public virtual void WriteDouble(double value) { streamData_.Add(value); }
        public virtual void WriteString(String value) { streamData_.Add(value); }
        public virtual void WriteObject(Object value) { streamData_.Add(value); }

        public virtual void WriteBytes(byte[] value)
        {
            WriteBytes(value, 0, value.Length);
        }

        public virtual void WriteBytes(byte[] value, int offset, int length)
        {
            // The slice is copied into a new array and stored as one value, so later changes to
            // the caller's array do not alter the stream. An offset or length outside the array
            // makes BlockCopy throw.
            byte[] copy = new byte[length];
            Buffer.BlockCopy(value, offset, copy, 0, length);
            streamData_.Add(copy);
        }

        /// <summary>
        /// The values as a stream element of typed elt elements, in the order written, in the
        /// character set given.
        /// </summary>
        public override byte[] ExportBody(int encoding, int characterSet)
        {
            StringBuilder sb = new StringBuilder("<stream>");
            foreach (object value in streamData_)
            {
                WmqMarshalUtils.WriteTriplet(sb, "elt", value);
            }
            return StringToBytesForDesiredCcsid(sb.Append("</stream>").ToString(), characterSet);
        }

        public override void ImportBody(byte[] input, int startIndex, int endIndex, int encoding, int cSet)
        {
            int length = ((endIndex == -1) ? input.Length : endIndex) - startIndex;
            // The same exclusive endIndex rule holds, with -1 meaning the end. The decoded text is
            // trimmed of whitespace before parsing.
            XmlTextReader reader = CreateXmlTextReader(BytesToStringForDesiredCcsid(input, cSet, startIndex, length).Trim());
            try
            {
                // The old values are dropped only after the reader has been created, and the
                // cursor returns to the start.
                streamData_.Clear();
                position_ = 0;
                while (reader.Read())
                {
                    // Depth 1 selects each element directly under the root, and the values keep
                    // their document order.
                    if (reader.NodeType == XmlNodeType.Element && reader.Depth == 1)
                    {
                        string name;
                        streamData_.Add(ProcessXmlTextReaderNode(reader, out name, false));
                    }
                }
            }
            catch (XmlException e)
            {
                // Malformed XML becomes a MessageFormatException that names jms_stream and carries
                // the XmlException as its cause.
                throw XMSErrUtils.NewException(typeof(MessageFormatException), "MALFORMED_FOLDER_CWSMQ0271", new object[] { "jms_stream", "ImportBody" }, e, this, tc, null);
            }
            finally
            {
                reader.Close();
            }
        }

        public override void ClearBody()
        {
            streamData_.Clear();
            position_ = 0;
        }
    }
}
