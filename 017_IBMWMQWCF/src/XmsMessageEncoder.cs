/*
 * Converts between WCF messages and XMS messages for a SOAP exchange over JMS. The write methods
 * fill an XMS message with SOAP properties and a body for a request or a reply.
 * ConvertToWCFMessage decodes a received bytes or text message through the WCF encoder and
 * restores the Action and To headers when the encoder uses no WS-Addressing. EncodeWCFMessage
 * serializes an outgoing WCF message, and ValidateXMSReplyMessage rejects a reply that carries one
 * particular message type.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using IBM.XMS;

namespace IBM.WMQ.WCF {
  internal class XmsMessageEncoder {
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsMessageEncoder));

    /// <summary>
    /// Properties are set before the body is written. The exception and expiration report options
    /// are added only when a reply destination is given, and the message ID and correlation ID only
    /// when non-null. The body, when present, is msgLength bytes starting at msgOffset, and oneWay
    /// selects between two JMS_IBM_MsgType values.
    /// </summary>
    internal static void WriteSoapJMSRequestMessageContents(IBytesMessage msg, byte[] msgBody, int msgOffset, int msgLength,
                                                                                  IDestination jmsRepyTo, string endpointURL, string targetService,
                                                                                  string soapAction, byte[] msgId, string correlId, bool oneWay) {
      ((IPropertyContext)msg).SetStringProperty("endpointURL", endpointURL);
      ((IPropertyContext)msg).SetStringProperty("targetService", targetService);
      ((IPropertyContext)msg).SetStringProperty("contentType", "text/xml; charset=utf-8");
      ((IPropertyContext)msg).SetStringProperty("transportVersion", "1");
      ((IPropertyContext)msg).SetStringProperty("soapAction", soapAction);
      ((IPropertyContext)msg).SetIntProperty("JMS_IBM_Character_Set", 1208);
      ((IPropertyContext)msg).SetIntProperty("JMS_IBM_Report_Discard_Msg", 134217728);
      ((IPropertyContext)msg).SetIntProperty("JMS_IBM_MsgType", oneWay ? 8 : 1);
      if(jmsRepyTo != null) {
        msg.JMSReplyTo = jmsRepyTo;
        ((IPropertyContext)msg).SetIntProperty("JMS_IBM_Report_Exception", 117440512);
        ((IPropertyContext)msg).SetIntProperty("JMS_IBM_Report_Expiration", 14680064);
      }
      if(msgId != null) {
        ((IPropertyContext)msg).SetBytesProperty("JMS_IBM_MQMD_MsgId", msgId);
      }
      if(correlId != null) {
        msg.JMSCorrelationID = correlId;
      }
      if(msgBody != null) {
        msg.WriteBytes(msgBody, msgOffset, msgLength);
      }
    }

    /// <summary>
    /// The correlation ID is assigned unconditionally, even when null, and the whole segment is
    /// written as bytes.
    /// </summary>
    internal static void WriteSoapJMSReplyMessageContents(IBytesMessage msg, ArraySegment<byte> msgBody, byte[] msgId, string correlId) {
      if(msgId != null) {
        ((IPropertyContext)msg).SetBytesProperty("JMS_IBM_MQMD_MsgId", msgId);
      }
      msg.JMSCorrelationID = correlId;
      ((IPropertyContext)msg).SetStringProperty("contentType", "text/xml; charset=utf-8");
      ((IPropertyContext)msg).SetStringProperty("transportVersion", "1");
      ((IPropertyContext)msg).SetIntProperty("JMS_IBM_Character_Set", 1208);
      ((IPropertyContext)msg).SetIntProperty("JMS_IBM_MsgType", 2);
      msg.WriteBytes(msgBody.Array, msgBody.Offset, msgBody.Count);
    }

    /// <summary>
    /// Sets the same properties as the bytes variant, but the segment is decoded as UTF-8 into the
    /// message text to match the declared charset.
    /// </summary>
    internal static void WriteSoapJMSReplyMessageContents(ITextMessage msg, ArraySegment<byte> msgBody, byte[] msgId, string correlId) {
      if(msgId != null) {
        ((IPropertyContext)msg).SetBytesProperty("JMS_IBM_MQMD_MsgId", msgId);
      }
      msg.JMSCorrelationID = correlId;
      ((IPropertyContext)msg).SetStringProperty("contentType", "text/xml; charset=utf-8");
      ((IPropertyContext)msg).SetStringProperty("transportVersion", "1");
      ((IPropertyContext)msg).SetIntProperty("JMS_IBM_Character_Set", 1208);
      ((IPropertyContext)msg).SetIntProperty("JMS_IBM_MsgType", 2);
        msg.Text = System.Text.Encoding.UTF8.GetString(msgBody.Array, msgBody.Offset, (int)msgBody.Count);
    }

    /// <summary>
    /// Returns null when there is no body: a bytes message of length zero, or a text message that
    /// is null or empty, yields no WCF message.
    /// </summary>
    internal static Message ConvertToWCFMessage(IMessage msg, MessageEncoder encoder, BufferManager bufferManager) {
      if(msg == null) FFDCHelper.WriteFFST("XmsChannelHelper.ConvertToWCFMessage", "WCF002001", null, null);
      byte[] buffer = null;
      Message wcfMessage = null;
      try {
        if(msg is IBytesMessage) {
          IBytesMessage bMsg = (IBytesMessage)msg;
          if(trace_.DebugEnabled) {
            trace_.Debug("Processing as a IBytesMessage");
          }
          if(bMsg.BodyLength > 0) {
            // TakeBuffer can return a larger pooled array, so the segment uses the byte count
            // actually read. For example, a 100-byte body in a 128-byte buffer is decoded from
            // bytes 0 to 99.
            buffer = bufferManager.TakeBuffer((int)bMsg.BodyLength);
            int count = bMsg.ReadBytes(buffer);
            wcfMessage = encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, count), bufferManager);
          }
        } else if(msg is ITextMessage) {
          string txt = ((ITextMessage)msg).Text;
          if(trace_.DebugEnabled) {
            trace_.Debug("Processing as a ITextMessage");
          }
          if(txt != null && txt.Length > 0) {
            // The text is re-encoded as UTF-8 and copied into a pooled buffer, so both message
            // kinds reach the encoder the same way.
            byte[] array = new System.Text.UTF8Encoding().GetBytes(txt);
            if(trace_.DebugEnabled) {
              trace_.Debug(" - tempBuffer.GetLength(0): ", array.GetLength(0));
            }
            buffer = bufferManager.TakeBuffer(array.GetLength(0));
            System.Buffer.BlockCopy(array, 0, buffer, 0, array.GetLength(0));

            wcfMessage = encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, array.GetLength(0)), bufferManager);
          }
        } else {
          // This throw happens inside the try, so the catch below wraps it in the bad-message
          // CommunicationException like any other failure.
          Exception ex = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "COMMS_ERROR_WCFCH0302", new object[] { msg.JMSMessageID }, trace_, null);
          if(trace_.EntryEnabled) { trace_.throwBlock(nameof(ConvertToWCFMessage) + "(IMessage,MessageEncoder,BufferManager)", ex, 1); }
          throw ex;
        }

        // Without WS-Addressing the encoder supplies no Action or To header, so both are restored
        // from the soapAction and endpointURL properties; empty or missing values leave the
        // headers as decoded.
        if(wcfMessage != null && (encoder.MessageVersion.Addressing == AddressingVersion.None)) {
          String action = ((IPropertyContext)msg).GetStringProperty("soapAction");
          if(action != null && action.Length > 0) {
            wcfMessage.Headers.Action = action;
          }
          String epurl = ((IPropertyContext)msg).GetStringProperty("endpointURL");
          if(epurl != null && epurl.Length > 0) {
            // A malformed endpointURL makes the Uri constructor throw, which also ends in the
            // bad-message exception.
            wcfMessage.Headers.To = new Uri(epurl);
          }
        }
      } catch(Exception ex) {
        Exception ex2 = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "BAD_MESSAGE_WCFCH0314", new object[] { msg.JMSMessageID }, trace_, null, ex);
        if(trace_.EntryEnabled) { trace_.throwBlock(nameof(ConvertToWCFMessage) + "(IMessage,MessageEncoder,BufferManager)", ex2, 2); }
        throw ex2;
      }
      return wcfMessage;
    }
    /// <summary>
    /// With WS-Addressing the remote address, when given, is applied to the message headers;
    /// without it the Action header is cleared before encoding. The message is closed in finally,
    /// so it cannot be reused afterwards, even when encoding fails.
    /// </summary>
    internal static ArraySegment<byte> EncodeWCFMessage(Message message,
        System.ServiceModel.EndpointAddress remoteAddress, MessageEncoder encoder, BufferManager bufferManager) {
      try {
        if(message.Version.Addressing != AddressingVersion.None) {
          if(remoteAddress != null) {
            remoteAddress.ApplyTo(message);
          }
        } else {
          message.Headers.Action = null;
        }

        // Int32.MaxValue places no practical limit on the encoded size.
        return encoder.WriteMessage(message, Int32.MaxValue, bufferManager);
      } finally {
        message.Close();
      }
    }

    /// <summary>
    /// A null message passes. The type is read as a string and compared with the text "4", so a
    /// missing or different value passes too.
    /// </summary>
    internal static void ValidateXMSReplyMessage(IMessage msg, string endpointURI) {
      if(msg != null) {
        String mt = ((IPropertyContext)msg).GetStringProperty("JMS_IBM_MsgType");
        if(4.ToString().Equals(mt)) {
          Exception ex = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "REPORT_MSG_RETURNED_WCFCH0317", new object[] { endpointURI }, trace_, null);
          if(trace_.EntryEnabled) { trace_.throwBlock(nameof(ValidateXMSReplyMessage) + "(IMessage,String)", ex); }
          throw ex;
        }
      }
    }
  }
}
