/*
 * Builds JMS messages of each body type, either blank for sending or wrapped around an already
 * decoded JsMsgObject for receiving. The Create* methods call each class's flag constructor with
 * 0, so the base constructor fills in default header fields. In most of them, a
 * MessageDecodeFailedException raised while building is traced and rethrown wrapped in
 * MessageCreateFailedException. CreateInboundJmsMessage is reached from JsMessageFactoryImpl after
 * it has read the body type from the message header, and it uses the JsMsgObject constructors.
 */
using System;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
  sealed class JsJmsMessageFactoryImpl : JsJmsMessageFactory
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(JsJmsMessageFactoryImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

	public override IJsJmsMessage CreateJmsMessage( )
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateJmsMessage");
      try 
      {
        // Flag 0 is not 1, so the base constructor sets persistent delivery, expiration 0 and null
        // destination, reply-to and type, with body type Null.
        return new JsJmsMessageImpl(0);
      }
      catch (MessageDecodeFailedException e) 
      { 
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateJmsMessage(): Exception caught " + e.ToString());
        // Turns the decode failure into a creation failure for callers of the factory, passing the
        // original exception along.
        throw new MessageCreateFailedException(e);
      }
      finally 
      { 
        // Being in finally, the exit trace is written both on a normal return and when an
        // exception leaves the method.
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateJmsMessage");
      }
    }

    public override IJsJmsBytesMessage CreateJmsBytesMessage( )
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateJmsBytesMessage");
      try 
      {
        return new JsJmsBytesMessageImpl(0);
      }
      catch (MessageDecodeFailedException e)
      { 
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateJmsBytesMessage(): Exception caught " + e.ToString());
        throw new MessageCreateFailedException(e);
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateJmsBytesMessage");
      }
    }

    public override IJsJmsMapMessage CreateJmsMapMessage( )
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateJmsMapMessage");
      try 
      {
        return new JsJmsMapMessageImpl(0);
      }
      catch (MessageDecodeFailedException e)
      { 
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateJmsMapMessage(): Exception caught " + e.ToString());
        throw;
      }
      finally 
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateJmsMapMessage");
      }
    }
    
    public override IJsJmsObjectMessage CreateJmsObjectMessage( )
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateJmsObjectMessage");
      try 
      { 
        // After the base defaults, the object subclass sets format "JMS:object", attaches the
        // object body schema to the payload part, switches the body type to Object and clears the
        // body.
        return new JsJmsObjectMessageImpl(0);
      }
      catch (MessageDecodeFailedException e)
      { 
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateJmsObjectMessage(): Exception caught " + e.ToString());
        throw new MessageCreateFailedException(e);
      }
      finally 
      { 
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateJmsObjectMessage");
      }
    }
    
    public override IJsJmsStreamMessage CreateJmsStreamMessage( )
    { 
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateJmsStreamMessage");
      try 
      {
        // Besides the schema and body type, the stream subclass's ClearBody drops any cached body
        // list and resets the read index, so ReadObject starts at element 0.
        return new JsJmsStreamMessageImpl(0);
      }
      catch (MessageDecodeFailedException e) 
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateJmsStreamMessage(): Exception caught " + e.ToString());
        throw new MessageCreateFailedException(e);
      }
      finally 
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateJmsStreamMessage");
      }
    }

    public override IJsJmsTextMessage CreateJmsTextMessage( )
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateJmsTextMessage");
      try 
      {
        return new JsJmsTextMessageImpl(0);
      }
      catch (MessageDecodeFailedException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateJmsTextMessage(): Exception caught " + e.ToString());
        throw new MessageCreateFailedException(e);
      }
      finally 
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateJmsTextMessage");
      }
    }
    
    //this method only called from factory!
    internal IJsJmsMessage CreateInboundJmsMessage(JsMsgObject jmo, JmsBodyType messageType)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateInboundJmsMessage()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "CreateInboundJmsMessage(): messageType = " + messageType.ToString());

      // The base JsMsgObject constructor only traces and hands jmo on, so header values come from
      // the decoded message rather than the outbound defaults.
      IJsJmsMessage message = null;
      // Any body type other than the five listed, such as Null, falls to default and yields a
      // plain JsJmsMessageImpl.
      switch (messageType) {
        case JmsBodyType.Bytes:
          message = new JsJmsBytesMessageImpl(jmo);
          break;
        case JmsBodyType.Map:
          message = new JsJmsMapMessageImpl(jmo);
          break;
        case JmsBodyType.Object:
          message = new JsJmsObjectMessageImpl(jmo);
          break;
        case JmsBodyType.Stream:
          message = new JsJmsStreamMessageImpl(jmo);
          break;
        case JmsBodyType.Text:
          message = new JsJmsTextMessageImpl(jmo);
          break;
        default:
          message = new JsJmsMessageImpl(jmo);
          break;
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "CreateInboundJmsMessage()");
      return message;
    }
  }
}
