using IBM.XMS;
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace IBM.XMS.WCF
{
    internal class XmsMessageEncoder
    {
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsMessageEncoder));

        internal static void WriteSoapJMSRequestMessageContents(IBytesMessage msg, byte[] msgBody, int msgOffset, int msgLength, IDestination jmsRepyTo, String endpointURL, String targetService, String soapAction, byte[] msgId, String correlId, bool oneWay)
        {
            // stash the some of the MQMD values in the message properties.
            // Note: we do not copy the msgId or the correlId as these are
            // copied by XMS because we send the message via the JMS Queue

            msg.SetStringProperty("endpointURL", endpointURL);
            msg.SetStringProperty("targetService", targetService);
            msg.SetStringProperty("contentType", "text/xml; charset=utf-8");
            msg.SetStringProperty("transportVersion", "1");

            msg.SetStringProperty("soapAction", soapAction);

            // MQ's JMS provider doesn't look at the CCSID field in the MQMD, presumably because
            // of performance. So we have to explicitly set the JMS_IBM_Character_Set property.

            msg.SetIntProperty("JMS_IBM_Character_Set", 1208);

            // MQ will look at the Report property in the MQMD, bit of a shame it can't look
            // at the JMS_IBM_Report_Discard_Msg property that we can use with XMS ...

            msg.SetIntProperty("JMS_IBM_Report_Discard_Msg", 134217728);

            // Set the message type property to differentiate between request and one-ways.
            // 8 = datagram, 1 = request

            msg.SetIntProperty("JMS_IBM_MsgType", (oneWay) ? 8 : 1);

            // The report-exception and report-expiration options are only set when there is a
            // reply-to destination.
            if (jmsRepyTo != null)
            {
                msg.JMSReplyTo = jmsRepyTo;

                // Bizarely XMS raises an exception if we attempt to set the Report
                // Exception and Report Expiration properties unless we have a reply-to
                // destination ...

                msg.SetIntProperty("JMS_IBM_Report_Exception", MQC.MQRO_EXCEPTION_WITH_FULL_DATA);
                msg.SetIntProperty("JMS_IBM_Report_Expiration", MQC.MQRO_EXPIRATION_WITH_FULL_DATA);
            }

            // set the MQMD message ID and correlation ID if appropriate

            if (msgId != null)
            {
                // The supplied msgId bytes are used as they are.
                msg.SetBytesProperty("JMS_IBM_MQMD_MsgId", msgId);
            }

            if (correlId != null)
            {
                msg.JMSCorrelationID = correlId;
            }

            // A null body sends a message with properties only; msgOffset and msgLength are then
            // ignored.
            if (msgBody != null)
            {
                // If we fail to write the whole buffer we raise an exception
                msg.WriteBytes(msgBody, msgOffset, msgLength);
            }
        }

        internal static void WriteSoapJMSReplyMessageContents(IBytesMessage msg, ArraySegment<byte> msgBody, byte[] msgId, String correlId)
        {
            if (msgId != null)
            {
                msg.SetBytesProperty("JMS_IBM_MQMD_MsgId", msgId);
            }

            // Always set, even when null.
            msg.JMSCorrelationID = correlId;

            msg.SetStringProperty("contentType", "text/xml; charset=utf-8");
            msg.SetStringProperty("transportVersion", "1");
            msg.SetIntProperty("JMS_IBM_Character_Set", 1208);
            // 2 = reply
            msg.SetIntProperty("JMS_IBM_MsgType", 2);

            // If we fail to write the whole buffer we raise an exception
            msg.WriteBytes(msgBody.Array, msgBody.Offset, msgBody.Count);
        }

        internal static void WriteSoapJMSReplyMessageContents(ITextMessage msg, ArraySegment<byte> msgBody, byte[] msgId, String correlId)
        {
            if (msgId != null)
            {
                msg.SetBytesProperty("JMS_IBM_MQMD_MsgId", msgId);
            }

            msg.JMSCorrelationID = correlId;

            msg.SetStringProperty("contentType", "text/xml; charset=utf-8");
            msg.SetStringProperty("transportVersion", "1");
            msg.SetIntProperty("JMS_IBM_Character_Set", 1208);
            // 2 = reply
            msg.SetIntProperty("JMS_IBM_MsgType", 2);

            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            // The body is decoded as UTF-8, matching the 1208 character set set above.
            msg.Text = enc.GetString(msgBody.Array, msgBody.Offset, msgBody.Count);
        }

        internal static Message ConvertToWCFMessage(IMessage msg, MessageEncoder encoder, BufferManager bufferManager)
        {
            // Type check the argument

            if (msg == null) FFDCHelper.WriteFFST("XmsChannelHelper.ConvertToWCFMessage", "WCF002001", null, null);

            // Create a buffer for the message body

            byte[] messageBodyBuffer = null;
            Message result = null;

            try
            {
                // Convert the message payload
                if (msg is IBytesMessage)
                {
                    // if we are dealing with a Bytes message, just read the bytes into a
                    // message of a buffer length
                    IBytesMessage bm = (IBytesMessage)msg;

                    if (trace_.DebugEnabled) trace_.Debug("Processing as a IBytesMessage");

                    // An empty bytes or text body leaves result null, and null is returned instead
                    // of an error.
                    if (bm.BodyLength > 0)
                    {
                        // TakeBuffer may hand back a larger pooled buffer, so the segment uses the
                        // length actually read.
                        messageBodyBuffer = bufferManager.TakeBuffer((int)bm.BodyLength);
                        int length = (int)bm.ReadBytes(messageBodyBuffer);
                        result = encoder.ReadMessage(new ArraySegment<byte>(messageBodyBuffer, 0, length), bufferManager);
                    }
                }
                else if (msg is ITextMessage)
                {
                    // if we are dealing with a JMS Text message, just read the bytes into a
                    // message of a buffer length (message body already in UTF encoding)
                    ITextMessage tm = (ITextMessage)msg;

                    String body = tm.Text;

                    if (trace_.DebugEnabled) trace_.Debug("Processing as a ITextMessage");
                    if (body != null && body.Length > 0)
                    {
                        byte[] buffer = new UTF8Encoding().GetBytes(body);
                        if (trace_.DebugEnabled) trace_.Debug(" - tempBuffer.GetLength(0): ", buffer.GetLength(0));
                        messageBodyBuffer = bufferManager.TakeBuffer(buffer.GetLength(0));
                        Buffer.BlockCopy(buffer, 0, messageBodyBuffer, 0, buffer.GetLength(0));
                        result = encoder.ReadMessage(new ArraySegment<byte>(messageBodyBuffer, 0, buffer.GetLength(0)), bufferManager);
                    }
                }
                else
                {
                    // Only bytes and text messages are accepted; any other type is a communication
                    // error.
                    Exception e = ExceptionHelper.Create(typeof(CommunicationException), "COMMS_ERROR_WCFCH0302", new object[] { msg.JMSMessageID }, trace_, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("ConvertToWCFMessage(IMessage,MessageEncoder,BufferManager)", e, 1);
                    throw e;
                }

                // Without WS-Addressing, Action and To come from the transport properties set by
                // the sender.
                if (result != null && encoder.MessageVersion.Addressing == AddressingVersion.None)
                {
                    // set the action from the soapaction
                    String soapaction = msg.GetStringProperty("soapAction");
                    if (soapaction != null && soapaction.Length > 0)
                        result.Headers.Action = soapaction;
                    // set the endpoints from the endpointurl
                    String endpointurl = msg.GetStringProperty("endpointURL");
                    if (endpointurl != null && endpointurl.Length > 0)
                        result.Headers.To = new Uri(endpointurl);
                }

            }
            catch (Exception caughtException)
            {
                // Every failure, including the unsupported-type error above, is rethrown wrapped
                // as BAD_MESSAGE.
                Exception e = ExceptionHelper.Create(typeof(CommunicationException), "BAD_MESSAGE_WCFCH0314", new object[] { msg.JMSMessageID }, trace_, null, caughtException);
                if (trace_.EntryEnabled) trace_.throwBlock("ConvertToWCFMessage(IMessage,MessageEncoder,BufferManager)", e, 2);
                throw e;
            }

            return result;

        }

        internal static ArraySegment<byte> EncodeWCFMessage(Message message, EndpointAddress remoteAddress, MessageEncoder encoder, BufferManager bufferManager)
        {
            try
            {
                // With addressing, the remote address headers are written into the message;
                // without it, Action is cleared because soapAction travels as a property instead.
                if (message.Version.Addressing != AddressingVersion.None)
                {
                    if (remoteAddress != null)
                    {
                        try { remoteAddress.ApplyTo(message); }
                        catch (NotImplementedException)
                        {
                            // Mono: EndpointAddress.ApplyTo is not implemented; write its To and headers.
                            message.Headers.To = remoteAddress.Uri;
                            foreach (AddressHeader header in remoteAddress.Headers) message.Headers.Add(header.ToMessageHeader());
                        }
                    }
                }
                else
                {
                    message.Headers.Action = null;
                }

                // Mono's WriteMessage(message, max, bufferManager) returns a buffer of max bytes, so the
                // message is written to a stream and copied into a pooled buffer of its own length.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                encoder.WriteMessage(message, stream);
                byte[] buffer = bufferManager.TakeBuffer((int)stream.Length);
                Buffer.BlockCopy(stream.GetBuffer(), 0, buffer, 0, (int)stream.Length);
                return new ArraySegment<byte>(buffer, 0, (int)stream.Length);
            }
            finally
            {
                // The message is closed even when encoding fails, so it cannot be reused
                // afterwards.
                message.Close();
            }
        }

        internal static void ValidateXMSReplyMessage(IMessage msg, String endpointURI)
        {
            if (msg != null)
            {
                // If this is a report error then we have to reject it and pass an error
                // in the message reply ... (4 = report)

                if (4.ToString().Equals(msg.GetStringProperty("JMS_IBM_MsgType")))
                {

                    Exception e = ExceptionHelper.Create(typeof(CommunicationException), "REPORT_MSG_RETURNED_WCFCH0317", new object[] { endpointURI }, trace_, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("ValidateXMSReplyMessage(IMessage,String)", e);
                    throw e;

                }
            }
        }
    }
}
