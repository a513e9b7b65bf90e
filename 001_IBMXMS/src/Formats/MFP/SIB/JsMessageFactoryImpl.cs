/*
 * Decodes inbound raw message bytes into message objects. CreateInboundJsMessage wraps the byte
 * range in a JsMsgObject built with the header and payload schemas, then reads header fields to
 * choose the result. API messages of type JMS go to a lazily obtained JsJmsMessageFactoryImpl,
 * other API messages are rejected, and anything else becomes a JsMessageImpl. RestoreJsMessage
 * does not decode and always throws NotSupportedException.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using IBM.XMS;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
  //JMF Message
  sealed class JsMessageFactoryImpl : JsMessageFactory
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(JsMessageFactoryImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
    private static JsJmsMessageFactoryImpl jmsFactory_ = null;
    /// <summary>
    /// Fetched lazily from JsJmsMessageFactory.GetInstance for WPM and cached in the static field.
    /// If that call throws, the exception is recorded through FFDCFilter and null is returned; the
    /// next access tries again because the field is still null.
    /// </summary>
    private static JsJmsMessageFactoryImpl JmsFactoryInstance
    {
      get 
      {
        if (jmsFactory_ == null)
        {
          try
          {
            jmsFactory_ = (JsJmsMessageFactoryImpl)JsJmsMessageFactory.GetInstance(ConnectionType.WPM);
          }
          catch (Exception e)
          {
            FFDCFilter.ProcessException( e, "IBM.XMS.Formats.MFP.WPM.JsMessageFactoryImpl.JmsFactoryInstance", "XMS_MFP_10");
          }
        }
        return jmsFactory_;
      }
    }

    public override IJsMessage CreateInboundJsMessage( byte[] rawMessage, int offset, int length )
    {
      return CreateInboundJsMessage (rawMessage, offset, length, (object)null);
    }

    public override IJsMessage CreateInboundJsMessage( byte[] rawMessage, int offset, int length, object conn)
    {
      //Here, we need to check the subtype and create the correct message.
      if (tc.DebugEnabled)
        Tr.Debug(tc, "CreateInboundJsMessage");

      ICommsConnection icc = null;
      // A conn that is not an ICommsConnection makes the cast throw. The failure is recorded with
      // the buffer details, and decoding goes on with icc null.
      if (conn != null) {
        try {
          icc = (ICommsConnection) conn;
        }
        catch (Exception exc) {
          FFDCFilter.ProcessException(exc, "IBM.XMS.Formats.MFP.Impl.JsMessageFactoryImpl.CreateInboundJsMessage",
                                      "XMS_MFP_56",
                                      this,
                                      new object[] { MfpConstants.DM_BUFFER, rawMessage, offset, length, conn});
        }
      }

      JMFSchema hdrAccess = JsHdrAccess.schema;
      JMFSchema payloadAccess = JsPayloadAccess.schema;
      JsMsgObject jmo = new JsMsgObject(hdrAccess, payloadAccess, rawMessage, offset, length, icc);

      // Choice 1 at field 10 marks an API message; field 6 then holds its message type and field 7
      // the JMS body type passed to the JMS factory.
      if (jmo.GetChoiceField(10) == 1) {
        if (((MessageType)jmo.GetField(6)) == MessageType.JMS) {
            return JmsFactoryInstance.CreateInboundJmsMessage(jmo, (JmsBodyType)jmo.GetField(7));
          }    
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateInboundJsMessage(): The only API message supported is JMS.");
        throw new System.InvalidOperationException();
      }
      // Any other choice at field 10 gives a general JsMessageImpl over the same decoded object.
      return new JsMessageImpl(jmo);
    }            

    public override IJsMessage RestoreJsMessage( byte[] buffer )
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "RestoreJsMessage()");

      if (tc.EntryEnabled)
        Tr.Exit(tc, "RestoreJsMessage()");

      //Better to not provide an implementation now than have one that works but is inefficient
      throw new NotSupportedException();
    }
  }
}
